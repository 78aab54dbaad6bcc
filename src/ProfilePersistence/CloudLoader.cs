namespace ProfilePersistence
{
    /// <summary>
    /// Cloud side of profile persistence. The cloud text arrives through
    /// PlatformGameService.CloudSaveFileStringLoaded and is saved with PlatformGameService.TrySaveGame,
    /// so this loader holds nothing itself.
    /// </summary>
    public class CloudLoader
    {
    }
}
