using UnityEngine;
using Xunit;

[Collection("booted game")]
public class SoundTests
{
    public SoundTests(BootedGame iGame) { }

    [Fact]
    public void AMusicLoopPlaysWhileEnabledAndFollowsTheMusicOption()
    {
        SoundLooperSource lLoop = SoundSystem.CreateSoundLoop("Music", SoundLooperSource.Type.Music);
        AudioSource lSource = lLoop.GetComponent<AudioSource>();
        Assert.NotNull(lSource.clip);
        Assert.False(lSource.isPlaying);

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
