/// <summary>
/// The backplate texture of a GuiComplexButton.
/// </summary>
public enum ButtonTexture
{
    Green,
    GreenWide,
    GreenExtraWide,
    GreenExtraSuperWide,
    GreenBig,
    GreenLocked,
    Blue,
    BlueWide,
    BlueExtraWide,
    DarkBlueExtraWide,
    OrangeWide,
    OrangeExtraWide,
    OrangeSuperWide,
    OrangeExtraSuperWide,
    Pink,
    Red,
    DisabledWide,
    GrayBig
}
