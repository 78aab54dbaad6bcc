/*
 * Captures per-run settings at construction from the character and monster progressions and data:
 * boost levels, score boost, multiplier, monster lifetime, and one ability from each side.
 * GetHasAbility reports whether either side holds a given ability.
 */
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class SessionConfig
{
    public readonly bool superCoinEnabled = true;

    /// <summary>
    /// Data
    /// </summary>
    public readonly int scoreMultiplier;

    /// <summary>
    /// Boost
    /// </summary>
    public readonly int magnetBoostLevel;
    public readonly int enchanterBoostLevel;
    public readonly int shieldBoostLevel;
    public readonly int scoreBoost;
    public readonly int monsterLifeTime;
    /// <summary>
    /// Writable after construction; it starts true only when the character or the monster has
    /// FirstResurrectionIsFree.
    /// </summary>
    public bool freeResurrectionToken;
    private readonly DefaultStats.Ability mCharacterAbility;
    private readonly DefaultStats.Ability mMonsterAbility;

    public SessionConfig(ICharacterProgression iCharacterProgression,
        CharacterData iCharacterData,
        ICharacterProgression iMonsterProgression,
        CharacterData iMonsterData,
        int iScoreMultiplier)
    {
        magnetBoostLevel = iCharacterProgression.magnet;
        enchanterBoostLevel = iCharacterProgression.potionEnchanter;
        shieldBoostLevel = iCharacterProgression.shield;
        scoreBoost = iCharacterProgression.scoreBoost;
        mCharacterAbility = iCharacterData.defaultStats.ability;
        scoreMultiplier = iScoreMultiplier;
        monsterLifeTime = iMonsterProgression.monsterLifetime;
        mMonsterAbility = iMonsterData.defaultStats.ability;
        // Both ability fields must be set before this call, because GetHasAbility reads them.
        freeResurrectionToken = this.GetHasAbility(DefaultStats.Ability.FirstResurrectionIsFree);
    }

    /// <summary>
    /// Each side holds a single ability value, so each side can match at most one ability.
    /// </summary>
    public bool GetHasAbility(DefaultStats.Ability iAbility)
    {
        return (mCharacterAbility == iAbility || mMonsterAbility == iAbility);
    }
}
