using System.Linq;

namespace CastleManager
{
    /// <summary>
    /// A price made of amounts of one or more resources.
    /// </summary>
    public class Price
    {
        private readonly PriceConstructor[] mConstructors;

        public Price(params PriceConstructor[] iConstructors)
        {
            mConstructors = iConstructors;
        }

        public int coins => GetValue(Resource.Coins);

        public int gems => GetValue(Resource.Gems);

        public int keys => GetValue(Resource.Keys);

        /// <summary>
        /// True when the price asks for a castle resource, anything but coins, gems and keys.
        /// </summary>
        public bool isContainsResources => mConstructors.Any(_part => _part.resourceType != Resource.Coins && _part.resourceType != Resource.Gems && _part.resourceType != Resource.Keys);

        /// <summary>
        /// The amounts of the price, in a new array.
        /// </summary>
        public PriceConstructor[] DeconstructToArray()
        {
            return mConstructors.ToArray();
        }

        private int GetValue(Resource iResource)
        {
            return mConstructors.Where(_part => _part.resourceType == iResource).Sum(_part => _part.value);
        }
    }

    /// <summary>
    /// An amount of one resource: part of a price, a reward or a shortfall.
    /// </summary>
    public class PriceConstructor
    {
        public readonly Resource resourceType;
        public int value;

        public PriceConstructor(Resource iResourceType, int iValue)
        {
            resourceType = iResourceType;
            value = iValue;
        }
    }
}

namespace CastleManager.Reward
{
}
