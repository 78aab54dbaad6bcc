using Xunit;

[Collection("booted game")]
public class BootTests
{
    readonly BootedGame mGame;
    public BootTests(BootedGame iGame) { mGame = iGame; }

    [Fact]
    public void StartReachesTheMenuWithANewProfileOwningTheFreeCharacters()
    {
        Assert.Equal(GameManager.GameState.Menu, mGame.state);
        Assert.Equal(TutorialController.TutorialState.Controls, mGame.startTutorialState);
        Assert.True(ProfileManager.GetCharacterPurchased(ProfileManager.profile.activeCharacterAvatar));
        Assert.True(ProfileManager.GetCharacterPurchased(ProfileManager.profile.activeMonsterAvatar));
    }
}
