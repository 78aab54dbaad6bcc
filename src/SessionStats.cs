/*
 * Accumulates one run's statistics and derives its score. Record adds to counters by target: coins
 * and distance take a value and can also add to a score-boosted total, while other targets add
 * one. SaveResources merges collected resources by type and recomputes the resource score.
 * totalScore sums the distance, coin and resource scores, each scaled by the multiplier given at
 * construction, and the constructor grants a distance head start when the session config has a
 * matching ability.
 */
using System.Collections.Generic;
using System.Linq;
using CastleManager.Reward;
using UnityEngine;

public class SessionStats
{
    /// <summary>
    /// Record doubles the raw distance it receives before storing it.
    /// </summary>
    public const float DistanceMultiplier = 2F;
    private const int ScorePerDistance = 5;
    private const int ScorePerCoin = 100;

    public readonly int scoreMultilayer;
    public readonly int profileScoreRecord;

    public Challenge[] sessionChallenges;
    public int mutations;

    public int coins { get; private set; }
    public int gems { get; private set; }
    /// <summary>
    /// The part of coins collected under score boost. coinScore adds it on top of coins, so boosted
    /// coins score twice.
    /// </summary>
    public int scoreBoostedCoins { get; set; }
    public float distance { get; private set; }
    public float scoreBoostedDistance { get; set; }
    public int destroyedObstacles { get; private set; }
    public int resurrections { get; private set; }
    public int resurrectionsRV { get; private set; }
    
    public int igorCatch;

    public int milestoneBag;
	public int destroyedCars;
	public int bounceOffCar;
	public int pickUpSuperCoin;
	public int pickUps;
	public int pickUpCoinEnchanter;
	public int pickUpCoinMagnet;
	public int pickUpShield;
	public int pickUpScoreBoost;
    public int totalResources;

    public List<CastleManager.PriceConstructor> resources { get; private set; }
	
	public bool isTutorialRun;

    private int mResourcesScore;
    
    /// <summary>
    /// Example with multiplier 2: distance 100 plus boosted 20 gives 120 × 5 × 2 = 1200, and coins
    /// 10 plus boosted 4 give 14 × 100 × 2 = 2800. A stored resource score of 1900 gives 3800, for
    /// a total of 7800.
    /// </summary>
    public int totalScore
    {
        get
        {
            return distanceScore + coinScore + resourcesScore;
        }
    }

    public int distanceScore
    {
        get
        {
            // The cast truncates after multiplying, so a fractional distance counts only once the
            // product passes a whole number.
            return (int)((distance + scoreBoostedDistance) * ScorePerDistance * scoreMultilayer);
        }
    }

    public int coinScore
    {
        get
        {
            return (coins + scoreBoostedCoins) * ScorePerCoin * scoreMultilayer;
        }
    }
	
	public int resourcesScore
	{
		get
		{
			// mResourcesScore is stored unscaled, and the multiplier is applied on read.
			return mResourcesScore * scoreMultilayer;
		}
        private set
        {
            mResourcesScore = value;
        }
	}

    public SessionStats(int iScoreMultilayer, int iProfileScoreRecord, SessionConfig iSessionConfig)
    {
        scoreMultilayer = iScoreMultilayer;
        profileScoreRecord = iProfileScoreRecord;
        TryAddHeadstart(iSessionConfig);
    }
	
	public enum RecordTarget
    {
        Coins,
        Gems,
        Distance,
        Resurrection,
		ResurrectionRV,
        DestroyedObstacles,
		DestroyedCars,
        BounceOffCar,
		PickUpSuperCoin,
		PickUpCoinEnchanter,
		PickUpCoinMagnet,
		PickUpShield,
        PickUpScoreBoost,
        Mutations
    }
    
	public enum RecordType
	{
		Normal,
		ScoreBoosted
	}

    /// <summary>
    /// Coins and Distance use iValue and iType; every other target ignores both and adds one. Coins
    /// truncates the value to int, so 2.9 adds 2.
    /// </summary>
    public void Record(RecordTarget iRecordTarget, float iValue, RecordType iType = RecordType.Normal)
    {
        if (iRecordTarget == RecordTarget.Coins)
        {
            coins += (int)iValue;
            if (iType == RecordType.ScoreBoosted)
            {
                scoreBoostedCoins += (int)iValue;
            }
        }
        else if (iRecordTarget == RecordTarget.Distance)
        {
            // Example: Record(Distance, 1.5) adds 3 to distance.
            distance += iValue * DistanceMultiplier;
            if (iType == RecordType.ScoreBoosted)
            {
                scoreBoostedDistance += iValue * DistanceMultiplier;
            }
        }
        else if (iRecordTarget == RecordTarget.Resurrection)
        {
			resurrections += 1;
        }
		else if(iRecordTarget == RecordTarget.ResurrectionRV)
		{
			resurrectionsRV += 1;
		}
        else if (iRecordTarget == RecordTarget.DestroyedObstacles)
        {
            destroyedObstacles += 1;
        }
        else if (iRecordTarget == RecordTarget.DestroyedCars)
        {
            destroyedCars += 1;
        }
		else if (iRecordTarget == RecordTarget.Gems)
        {
			gems += 1;
        }
		else if (iRecordTarget == RecordTarget.BounceOffCar)
		{
			bounceOffCar += 1;
		}
		
		else if (iRecordTarget == RecordTarget.PickUpSuperCoin)
		{
			// Each pickup target also increments the shared pickUps counter.
			pickUpSuperCoin += 1;
			pickUps++;
		}
		else if (iRecordTarget == RecordTarget.PickUpCoinEnchanter)
		{
			pickUpCoinEnchanter += 1;
			pickUps++;
		}
		else if (iRecordTarget == RecordTarget.PickUpCoinMagnet)
		{
			pickUpCoinMagnet += 1;
			pickUps++;
		}
		else if (iRecordTarget == RecordTarget.PickUpShield)
		{
			pickUpShield += 1;
			pickUps++;
		}
		else if (iRecordTarget == RecordTarget.PickUpScoreBoost)
		{
			pickUpScoreBoost += 1;
			pickUps++;
		}
		else if (iRecordTarget == RecordTarget.Mutations)
		{
			mutations++;
		}
	}

    /// <summary>
    /// Null input is ignored. The first call copies each entry into a new PriceConstructor; later
    /// calls add to the first stored entry of the same type or append a new copy.
    /// </summary>
    public void SaveResources(IEnumerable<CastleManager.PriceConstructor> iResources)
    {
        if (iResources == null)
        {
            return;
        }

        if (resources == null)
        {
            resources = new List<CastleManager.PriceConstructor>(iResources.Count());
            foreach (CastleManager.PriceConstructor _resource in iResources)
            {
                resources.Add(new CastleManager.PriceConstructor(_resource.resourceType, _resource.value));
            }
        }
        else
        {
            foreach (CastleManager.PriceConstructor _resource in iResources)
            {
                CastleManager.PriceConstructor _sessionResource = resources.FirstOrDefault(_res => _res.resourceType == _resource.resourceType);
                if (_sessionResource == null)
                {
                    resources.Add(new CastleManager.PriceConstructor(_resource.resourceType, _resource.value));
                }
                else
                {
                    _sessionResource.value += _resource.value;
                }
            }
        }
        
        // totalResources counts every unit passed in, across all types; for example, 3 Eye and 2
        // Shield add 5.
        totalResources += iResources.Sum(_item => _item.value);
        UpdateResourceScore();
    }

    /// <summary>
    /// Only coins is checked and clamped to the spawned count; scoreBoostedCoins is left as
    /// recorded.
    /// </summary>
    public void ValidateStatsArePossible(SessionPathStats iActivePathStats, int iTotalCoinsSpawned)
    {
        if (coins > iTotalCoinsSpawned)
        {
            Debug.LogWarning("Coins Hack detected. Reducing collected coins to a total coins spawned");
            coins = iTotalCoinsSpawned;
        }
    }
    
    /// <summary>
    /// Only the first matching ability applies, checked from the largest head start down. Example:
    /// StartRunFrom3000 records 2 × 375 = 750, which Record doubles to 1500 distance.
    /// </summary>
    private void TryAddHeadstart(SessionConfig iSessionConfig)
    {
        if (iSessionConfig.GetHasAbility(DefaultStats.Ability.StartRunFrom3000))
        {
            Record(RecordTarget.Distance, DistanceMultiplier * 375/*750m*/);
        }
        else if (iSessionConfig.GetHasAbility(DefaultStats.Ability.StartRunFrom1500))
        {
             Record(RecordTarget.Distance, DistanceMultiplier * 125/*250m*/);
        }
        else if (iSessionConfig.GetHasAbility(DefaultStats.Ability.StartRunFrom500))
        {
             Record(RecordTarget.Distance, DistanceMultiplier * 12.5f/*25m*/);
        }
    }

    /// <summary>
    /// The score is rebuilt from the whole list on each call; for example, 3 Eye and 2 Shield give
    /// 3 × 500 + 2 × 200 = 1900 before the multiplier.
    /// </summary>
    private void UpdateResourceScore()
    {
        int _score = 0;
        if (resources != null && resources.Count > 0)
        {
            foreach (CastleManager.PriceConstructor res in resources)
            {
                int resourceBasicScore;
                switch (res.resourceType)
                {
                    case Resource.Magnet:
                    case Resource.PotionEnchanter:
                    case Resource.Shield:
                    case Resource.ScoreBoost:
                        resourceBasicScore = 200;
                        break;

                    case Resource.Eye:
                    case Resource.Brain:
                        resourceBasicScore = 500;
                        break;

                    default:
                        Debug.LogError("SessionStats: Unable to calculate score price for resource " + res.resourceType);
                        // continue moves on to the next resource, so an unknown type adds nothing
                        // to the score.
                        continue;
                }
                _score += resourceBasicScore * res.value;
            }
        }
        mResourcesScore = _score;
    }
}
