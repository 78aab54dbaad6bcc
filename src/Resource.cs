/// <summary>
/// What a price, a reward or the profile counts: the three currencies (coins are the potions shown
/// in the game), then the castle resources from 3 on.
/// </summary>
public enum Resource
{
    Coins,
    Gems,
    Keys,
    Magnet,
    PotionEnchanter,
    Shield,
    ScoreBoost,
    Eye,
    Brain
}
