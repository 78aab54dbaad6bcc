/// <summary>
/// The player's sound switches, stored in the profile; both are on for a new player.
/// </summary>
public class AudioOptions
{
    public bool sfxEnabled = true;

    public bool musicEnabled = true;
}
