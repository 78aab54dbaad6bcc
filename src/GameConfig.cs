/*
 * Holds the game's tuning values as static fields and maps upgrade levels to durations and prices.
 * The two duration methods ease a level into a fraction and interpolate between a minimum and a
 * maximum. The two price methods index fixed tables with the level clamped to the table bounds.
 */
using UnityEngine;

public static class GameConfig
{
	public const int maxBoostLevel = 10;
	public const int maxMonsterLifetimeLevel = 15;
    
    public static int[]     boostUpgradePrice = new[] { 10, 40, 70, 100, 130, 160, 190, 220, 250, 280 };
    public static int[]     multiplyUpgradePrice = new[] { 100, 500, 1000, 2500, 5000, 10000, 20000, 30000, 40000, 50000 };
    public static float     boostTimeMin      = 2.5f;
    public static float     boostTimeMax      = 15.0f;
    public static float     monsterLifetimeMin = 10.0f;
    public static float     monsterLifetimeMax = 30.0f;
    
	public static float	GemDropTime		= 60.0f;
	public static float	BoostDropTime	= 10.0f;
	
    public static float     CoinsPerLengthUnit = 0.8f;
    public static int       MonsterChargeGemPrice = 3;
    public static int       KeyChestPrice = 5;
    public static int GoldChestPrice = 260;
    
    public static int       InitialScoreMultiplier = 0;
    
    public static float GetBoostDuration(int iBoostLevel)
    {
        // Level 1 gives 0 and level 10 gives 1 as the easing input. Mathf.Lerp clamps its factor,
        // so the duration always stays between boostTimeMin and boostTimeMax.
        float lBoostLevelNormal = Easing.Ease(Easing.EaseType.SinusoidalOut, (iBoostLevel -1) / 9.0f);
        float lBoostDuration = Mathf.Lerp(boostTimeMin, boostTimeMax, lBoostLevelNormal);
        return lBoostDuration;
    }

    public static float GetMonsterEffectDuration(int iMonsterLifeTimeLevel)
    {
        // This uses the same divisor of 9 as the boost duration, so level 15 gives an easing input
        // of 14/9. Lerp still clamps the result to the lifetime range.
        float lMonsterLOfeTimeLevelNormal = Easing.Ease(Easing.EaseType.SinusoidalOut, (iMonsterLifeTimeLevel - 1) / 9.0f);
        float lMonsterDuration = Mathf.Lerp(monsterLifetimeMin, monsterLifetimeMax, lMonsterLOfeTimeLevelNormal);
        return lMonsterDuration;
    }

    public static int GetBoostUpgradePrice(int iBoostLevel)
    {
        int lMax = boostUpgradePrice.Length - 1;
        // The level is used directly as the index, so level 0 reads the first price and any level
        // from 9 upward reads the last, 280.
        int lIndex = Mathf.Clamp(iBoostLevel, 0, lMax);
        return boostUpgradePrice[lIndex];
    }

    public static int GetScoreMultiplierPrice(int iMultiplierLevel)
    {
        // The index is clamped with the boost table's length, which equals the multiplier table's
        // length of 10, so it stays in range.
        int lMax = boostUpgradePrice.Length - 1;
        int lIndex = Mathf.Clamp(iMultiplierLevel, 0, lMax);
        return multiplyUpgradePrice[lIndex];
    }

    public static int monsterPotionCharge = 500;
    public static int monsterPotionChargeAbility = 400;
    public static int monsterPotionChargeTutorial = 30;
    
    public static int SuperCoinValue = 3;

	public static void Initialize()
    {

    }

}
