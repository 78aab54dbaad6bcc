namespace CharacterWindowUI
{
    /// <summary>
    /// The upgradable stats of a character; MonsterLifetime belongs to monsters, the rest to
    /// player characters.
    /// </summary>
    public enum BoostType
    {
        Magnet,
        Shield,
        PotionEnchanter,
        ScoreMultiplier,
        ScoreBoost,
        MonsterLifetime
    }
}
