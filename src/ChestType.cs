/// <summary>
/// The chests of the shop: Wood is the free chest, Silver costs keys, Gold costs gems, and Gift is
/// the chest a pack bought in the store contains.
/// </summary>
public enum ChestType
{
    Wood,
    Silver,
    Gold,
    Gift
}
