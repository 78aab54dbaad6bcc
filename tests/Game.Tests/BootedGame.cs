// Test helper: the game booted once through RootGameScript, as the host starts it, for the tests
// of the jobs that run on a started game.
using System.Reflection;
using UnityEngine;
using Xunit;

public class BootedGame
{
    public readonly RootGameScript root;
    /// <summary>The profile's tutorial state when the menu was first reached.</summary>
    public readonly TutorialController.TutorialState startTutorialState;

    public BootedGame()
    {
        TestGame.NewDevice();
        root = new GameObject("Root").AddComponent<RootGameScript>();
        TestGame.RunUntil(() => state == GameManager.GameState.Menu, 1200);
        startTutorialState = ProfileManager.tutorialState;
    }

    public GameManager gameManager => (GameManager)typeof(RootGameScript).GetField("mGameManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(root);

    public GameManager.GameState state => gameManager.currentGameState;

    /// <summary>The menu's windows, while the game is in the Menu state.</summary>
    public MainMenuGui menu => (MainMenuGui)typeof(MenuSuperState).GetField("mMainMenuGui", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gameManager.gameState);

    /// <summary>The profile as the next start would load it from the device.</summary>
    public static PlayerProfile savedProfile
    {
        get { new ProfilePersistence.ProfilePersistenceController().LoadProfile(out ProfilePersistence.ProfileLoadRequest lRequest); return lRequest.profile; }
    }
}

[CollectionDefinition("booted game")]
public class BootedGameCollection : ICollectionFixture<BootedGame> { }
