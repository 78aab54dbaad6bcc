/*
 * A menu window that does nothing itself: it passes its constructor arguments to MenuWindow and
 * leaves every override empty.
 */
using UnityEngine;
using System;

public class NoneWindow : MenuWindow
{
    public NoneWindow( Action<MainMenuGui.State> iStateSwitch, MainMenuGui iMainMenuGui )
        : base( iStateSwitch, iMainMenuGui ) {}


    public override void Update( float iDeltaTime ) {}
    public override void UpdateGuiPositions() {}
    protected override void OnDisable() {}
    protected override void OnEnable() {}
}
