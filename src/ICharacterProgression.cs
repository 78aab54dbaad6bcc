/// <summary>
/// Upgrade levels of one owned character, as the run and the character windows read them.
/// </summary>
public interface ICharacterProgression
{
    int magnet { get; }

    int shield { get; }

    int potionEnchanter { get; }

    int scoreBoost { get; }

    int scoreMultiplier { get; }

    int monsterLifetime { get; }
}
