/*
 * Serializable per-character numbers plus one special ability, kept inside CharacterData.
 */
using System;

[Serializable]
public class DefaultStats
{
	public enum Ability
	{
		None = 0,
		StartRunFrom500 = 1,
		StartRunFrom1500 = 2,
		StartRunFrom3000 = 3,
		DoubleEyeResource = 4,
		DoubleBrainResource = 5,
		DoubleIgorReward = 6,
		EasyMonsterTransform = 7,
		FirstResurrectionIsFree = 8,
		ProtectionFromTwoObstacles = 9,
		ProtectionFromThreeObstacles = 10,
		AutoTurn = 11,
		FloatsOverFallObstacles = 12,
		TypeCount = 13
	}

	public int magnet;

	public int shield;

	public int potionEnchanter;

	public int scoreBoost;

	public int lifeTime;

	/// <summary>
	/// Starts at 1, while the other counters start at 0.
	/// </summary>
	public int scoreMultiplier = 1;

	public Ability ability;
}
