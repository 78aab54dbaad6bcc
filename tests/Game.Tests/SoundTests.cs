/*
 * Drives the booted game's menu and sound system through simulated taps and frames, then checks
 * the player profile and a music loop. All tests share one booted game through the "booted game"
 * collection, so each test puts back the profile switches and menu state it changed.
 */
using UnityEngine;
using Xunit;

[Collection("booted game")]
public class SoundTests
{
    readonly BootedGame mGame;
    public SoundTests(BootedGame iGame) { mGame = iGame; }

    /// <summary>
    /// Each tap is followed by 30 frames before the next input arrives. At the 1/60 s frame time
    /// that is half a second of game time.
    /// </summary>
    static void Tap(float iX, float iY)
    {
        TestGame.Tap(iX, iY);
        TestGame.Frames(30);
    }

    [Fact]
    public void TheOptionsSwitchesAreSavedWithTheProfile()
    {
        PlayerProfile lProfile = ProfileManager.profile;
        (bool, bool, bool) lBefore = (lProfile.controlOption, lProfile.audioOptions.musicEnabled, lProfile.audioOptions.sfxEnabled);
        mGame.menu.state = MainMenuGui.State.Main;
        Tap(75, 1205);
        Tap(608, 720);
        Tap(608, 573);
        Tap(608, 445);
        Tap(662, 1222);
        PlayerProfile lSaved = BootedGame.savedProfile;
        // Each of the three switches must come back inverted in the saved copy, compared against
        // the values read before the taps.
        Assert.Equal((!lBefore.Item1, !lBefore.Item2, !lBefore.Item3), (lSaved.controlOption, lSaved.audioOptions.musicEnabled, lSaved.audioOptions.sfxEnabled));
        (lProfile.controlOption, lProfile.audioOptions.musicEnabled, lProfile.audioOptions.sfxEnabled) = lBefore;
    }

    [Fact]
    public void TwoQuickTapsOnTwoOptionsSwitchesToggleBoth()
    {
        PlayerProfile lProfile = ProfileManager.profile;
        (bool, bool) lBefore = (lProfile.controlOption, lProfile.audioOptions.musicEnabled);
        // Setting the state directly skips the taps that reach the options screen. The 30 frames
        // run before the first tap.
        mGame.menu.state = MainMenuGui.State.Options;
        TestGame.Frames(30);
        TestGame.Tap(608, 720);
        TestGame.Tap(608, 573); // the next finger comes down on the frame after the first lifts
        Assert.Equal((!lBefore.Item1, !lBefore.Item2), (lProfile.controlOption, lProfile.audioOptions.musicEnabled));
        (lProfile.controlOption, lProfile.audioOptions.musicEnabled) = lBefore;
        mGame.menu.state = MainMenuGui.State.Main;
    }

    [Fact]
    public void AMusicLoopPlaysWhileEnabledAndFollowsTheMusicOption()
    {
        SoundLooperSource lLoop = SoundSystem.CreateSoundLoop("Music", SoundLooperSource.Type.Music);
        AudioSource lSource = lLoop.GetComponent<AudioSource>();
        Assert.NotNull(lSource.clip);
        Assert.False(lSource.isPlaying);

        // With music switched off, the loop still starts playing and is only muted. Switching
        // music on unmutes it one frame later, and disabling the component stops playback.
        lLoop.enabled = true;
        ProfileManager.profile.audioOptions.musicEnabled = false;
        TestGame.Frames(1);
        Assert.True(lSource.isPlaying);
        Assert.True(lSource.mute);

        ProfileManager.profile.audioOptions.musicEnabled = true;
        TestGame.Frames(1);
        Assert.False(lSource.mute);
        lLoop.enabled = false;
        Assert.False(lSource.isPlaying);
    }
}
