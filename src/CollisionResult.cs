/*
 * Carries the outcome of one collision from the collision logic to the code that applies it:
 * movement and side-step overrides, the death animation, knockout and effect flags, and the
 * obstacle's response. Unset fields keep their defaults; inertialMultiplier starts at 1.
 */
using UnityEngine;

public class CollisionResult {
	public RoadRunner.SideStepOverride sideStepOverride;
	public RoadRunner.RailMovementState movementStateOverride;
	public CharacterAvatar.DeadAnimationType animateAvatar;
	public float inertialMultiplier = 1f;
	public Obstacle obstacle;
	public Obstacle.CollisionRespounce obstacleResponse;

	public bool knockOutRunner;
	public bool disableShieldBoost;
	public bool animateBarrierJump;

	public bool enableKnockOutFalling;
	public bool forceInstantDeath;

	public bool animateObstacleBounce;
	public bool knockOutBouncing;

	public bool centerRunnerSidestep;

	public bool resetMonster;
	public bool animateMonsterPunch;

	public bool removeObstacleProtectionCharge;
	public bool animateMonsterFallNegation;
}
