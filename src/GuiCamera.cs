/// <summary>
/// Settings shared by the GUI cameras.
/// </summary>
public static class GuiCamera
{
    /// <summary>
    /// Layer 5, Unity's built-in UI layer: the only layer the GUI cameras render.
    /// </summary>
    public const int GuiLayerIdx = 5;
}
