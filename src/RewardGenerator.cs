/*
 * Builds reward lists as arrays of CastleManager.PriceConstructor. Chests use fixed tables chosen
 * by chest type. A capture reward draws distinct resources with a weighted die, and bag pickups
 * and obstacle destruction give fixed single-item rewards. ProfileManager.SaveResources can add
 * any of these arrays to the profile.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RewardGenerator {
    private const int IgorCaptureRewardSlots = 3;
    private const int IgorCaptureRewardStack = 1;

    /// <summary>
    /// Each entry pairs a die weight with a resource. All four weights are 25, so each resource is
    /// equally likely on a single draw.
    /// </summary>
    private readonly KeyValuePair<int, Resource>[] mIgorCaptureReward = new[] {new KeyValuePair<int, Resource>(25, Resource.Magnet), new KeyValuePair<int, Resource>(25, Resource.PotionEnchanter), new KeyValuePair<int, Resource>(25, Resource.Shield), new KeyValuePair<int, Resource>(25, Resource.ScoreBoost)};

    private readonly LoadedDie mIgorCaptureRewardDie;

    public RewardGenerator() {
        // The weights are passed in array order, and the die's result is used as an index back
        // into mIgorCaptureReward.
        mIgorCaptureRewardDie = new LoadedDie(mIgorCaptureReward.Select(_item => _item.Key));
    }

    public CastleManager.PriceConstructor[] GetChestReward(ChestType iType) {
        CastleManager.PriceConstructor[] _reward;
        // Wood and Gift chests share the same table.
        if (iType == ChestType.Wood || iType == ChestType.Gift) {
            _reward = new[] {new CastleManager.PriceConstructor(Resource.Coins, 600), new CastleManager.PriceConstructor(Resource.Magnet, 30), new CastleManager.PriceConstructor(Resource.PotionEnchanter, 30), new CastleManager.PriceConstructor(Resource.Shield, 30), new CastleManager.PriceConstructor(Resource.ScoreBoost, 30)};
        } else if (iType == ChestType.Silver) {
            _reward = new[] {new CastleManager.PriceConstructor(Resource.Gems, 10), new CastleManager.PriceConstructor(Resource.Magnet, 60), new CastleManager.PriceConstructor(Resource.Shield, 60), new CastleManager.PriceConstructor(Resource.Brain, 25), new CastleManager.PriceConstructor(Resource.Eye, 30)};
        } else if (iType == ChestType.Gold) {
            _reward = new[] {new CastleManager.PriceConstructor(Resource.Coins, 10000), new CastleManager.PriceConstructor(Resource.PotionEnchanter, 100), new CastleManager.PriceConstructor(Resource.ScoreBoost, 100), new CastleManager.PriceConstructor(Resource.Brain, 600), new CastleManager.PriceConstructor(Resource.Eye, 600)};
        } else {
            Debug.LogError("RewardGenerator: Unable to provide reward for chest type " + iType);
            // An unknown chest type gives an empty array instead of throwing, so adding it to the
            // profile changes nothing.
            _reward = new CastleManager.PriceConstructor[0];
        }
        return _reward;
    }

    public CastleManager.PriceConstructor[] GenerateIgorCaptureReward(string iSetName, int iSetLoop) {
        int _size = mIgorCaptureReward.Length;
        // Each slot needs a different resource, and the redraw loop below could not end if there
        // were more slots than entries. Here there are 3 slots and 4 entries.
        if (IgorCaptureRewardSlots > _size) {
            Debug.LogError("RewardGenerator: There is more reward slots than rewards! Can't provide unique rewards for each slot.");
            return new CastleManager.PriceConstructor[0];
        }

        CastleManager.PriceConstructor[] _rewards = new CastleManager.PriceConstructor[IgorCaptureRewardSlots];

        for (int i = 0; i < IgorCaptureRewardSlots; i++) {
            Resource _rewardType;
            // Draws are repeated until the resource is not already in an earlier slot. Empty slots
            // are still null, so they are skipped. For example, with two resources already taken,
            // each draw for the third slot is accepted with chance 2 in 4.
            do {
                int _index = mIgorCaptureRewardDie.NextValue();
                _rewardType = mIgorCaptureReward[_index].Value;
            } while (_rewards.Any(_reward => _reward != null && _reward.resourceType == _rewardType));

            // Every slot holds a stack of exactly one of its resource.
            _rewards[i] = new CastleManager.PriceConstructor(_rewardType, IgorCaptureRewardStack);
        }

        return _rewards;
    }

    public CastleManager.PriceConstructor[] GetBagPickupReward(int iMilestone) {
        // A new one-element array with two Eye is built on each call.
        CastleManager.PriceConstructor[] _reward = {new CastleManager.PriceConstructor(Resource.Eye, 2)};
        return _reward;
    }

    public CastleManager.PriceConstructor[] GetObstacleDestructionReward() {
        // A new one-element array with two Brain is built on each call.
        CastleManager.PriceConstructor[] _reward = {new CastleManager.PriceConstructor(Resource.Brain, 2)};
        return _reward;
    }
}
