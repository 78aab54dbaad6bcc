/*
 * Turns one runner-obstacle collision into a CollisionResult that says how to move, animate and
 * knock out the runner and how the obstacle should respond. ProcessCollision reads the Obstacle
 * component from the hit object and branches on the runner state in a ProcessCollisionRequest:
 * knocked out, monster mode, or normal play, where Slip and generic impacts go to their own
 * builders. The generic path checks the shield boost and protection charge first, then
 * obstacle-specific scenarios keyed on subtype, then per-impact-type builders. Each builder fills
 * and returns the CollisionResult instance it is given, so later steps can overwrite fields set by
 * earlier ones. Several paths return null instead of a result, for example harmless impacts or
 * debug immortality.
 */
using UnityEngine;

/// <summary>
/// Holds no fields; decisions come from the request, the obstacle and, in two places, the shared
/// CommonObjects controllers, plus Unity's random generator for barriers.
/// </summary>
public class CollisionLogicComponent {

	/// <summary>
	/// Order matters: a knocked-out runner ignores everything but Fall obstacles, and monster mode
	/// is checked before the Harmless test, so in monster mode even a Harmless obstacle gets
	/// punched.
	/// </summary>
	public CollisionResult ProcessCollision(ProcessCollisionRequest iRequest) {
		// GameObject.GetComponent looks only on the hit object itself, so an Obstacle placed on a
		// parent or child is not found and the collision is logged and dropped.
		Obstacle lObstacle = iRequest.collision.gameObject.GetComponent<Obstacle>();
		if (lObstacle == null) {
			Debug.LogError("Runner: Unexpected obstacle collision. Unable to get obstacle data from " + iRequest.collision.gameObject.name + " " + iRequest.collision.transform.parent.name);
			return null;
		}
		if (iRequest.runnerIsKnockedOut) {
			if (lObstacle.impact == Obstacle.ImpactType.Fall) {
				return new CollisionResult() {
					obstacle = lObstacle,
					obstacleResponse = Obstacle.CollisionRespounce.DisableCollisions
				};
			}
			// Any non-Fall obstacle hit while knocked out yields no result at all.
			return null;
		} else if (iRequest.runnerInMonsterMode) {
			return ProcessCollisionMonster(iRequest, lObstacle);
		} else {
			if (lObstacle.impact == Obstacle.ImpactType.Harmless) {
				return null;
			}
			// Slip skips the generic path, so debug immortality, shield boost and protection
			// charges have no effect on it.
			if (lObstacle.impact == Obstacle.ImpactType.Slip) {
				return ProcessCollisionSlip(iRequest, lObstacle);
			}
			
			return ProcessCollisionGeneric(iRequest, lObstacle);
		}
	}

	/// <summary>
	/// Only the two rail-bump types are accepted; the result carries just a side-step override,
	/// Left for LeftRailBump and Right for RightRailBump, with every other field at its default.
	/// The request is not read.
	/// </summary>
	public CollisionResult ProcessRailBump(ProcessCollisionRequest iRequest, Obstacle.ImpactType iImpact) {
		if (iImpact != Obstacle.ImpactType.RightRailBump && iImpact != Obstacle.ImpactType.LeftRailBump) {
			Debug.LogError("Collision Logic: Unable to process rail bump with impact type " + iImpact.ToString());
			return null;
		}

		return new CollisionResult() {
			sideStepOverride = (iImpact == Obstacle.ImpactType.LeftRailBump)? RoadRunner.SideStepOverride.Left : RoadRunner.SideStepOverride.Right
		};
	}

	/// <summary>
	/// Reaching the end of a tile is handled like hitting a wall, with resetMonster set first; the
	/// obstacle passed is null, which the wall builder never reads, so the result's obstacle field
	/// stays null.
	/// </summary>
	public CollisionResult ProcessEndOfTileCollision(ProcessCollisionRequest iRequest) {
		CollisionResult lCollisionResult = new CollisionResult();
		lCollisionResult.resetMonster = true;		

		return GenerateWallCollisionResult(iRequest, null, lCollisionResult);
	}

	//--------------------------------------------------------------------------
	// METHOD DEFINITION

	private CollisionResult ProcessCollisionMonster(ProcessCollisionRequest iRequest, Obstacle iObstacle) {
		// A Fall obstacle is either floated over, when monsterCanFloatOverFallObstacles is set, or
		// kills the runner as in normal play; every other impact type is punched and its collider
		// reported destroyed without knocking out the runner.
		CollisionResult lCollisionResult = new CollisionResult();
		lCollisionResult.obstacle = iObstacle;
		if (iObstacle.impact == Obstacle.ImpactType.Fall) {
			if (iRequest.monsterCanFloatOverFallObstacles) {
				lCollisionResult.animateMonsterFallNegation = true;
				return lCollisionResult;
			} else {
				return GenerateFallCollisionResult(iRequest, iObstacle, lCollisionResult);
			}			
		} else {
			lCollisionResult.animateMonsterPunch = true;
			lCollisionResult.obstacleResponse = Obstacle.CollisionRespounce.DestroyedCollider;
			return lCollisionResult;
		}
	}

	/// <summary>
	/// Both arguments are ignored; only animateAvatar is set, so knockOutRunner stays false and
	/// obstacle stays null.
	/// </summary>
	private CollisionResult ProcessCollisionSlip(ProcessCollisionRequest iRequest, Obstacle iObstacle) {
		return new CollisionResult() {
			animateAvatar = CharacterAvatar.DeadAnimationType.Slip
		};
	}

	private CollisionResult ProcessCollisionGeneric(ProcessCollisionRequest iRequest, Obstacle iObstacle) {
		// Checked before anything else, so debug immortality also keeps the shield boost and
		// protection charge from being used up.
		if (iRequest.debugImmortality) {
			return null;
		}

		Obstacle.ImpactType lImpactType = iObstacle.impact;
		// Rail bumps go through ProcessRailBump; these three types are logged and dropped here.
		if (lImpactType == Obstacle.ImpactType.LeftRailBump ||
			lImpactType == Obstacle.ImpactType.RightRailBump ||
			lImpactType == Obstacle.ImpactType.RoadEnd) {
			Debug.LogError("Collision Logic: Unable to solve collision of type " + lImpactType + " as generic collision.");
			return null;
		}

		// A Slide obstacle is passed only while sliding; a jumping or running runner continues
		// down this path.
		if (lImpactType == Obstacle.ImpactType.Slide && iRequest.runnerIsSliding) {
			return null;
		}

		CollisionResult lCollisionResult = new CollisionResult();
		lCollisionResult.obstacle = iObstacle;
		// The shield boost is checked before the protection charge, so one hit uses up at most one
		// of them; neither protects against Fall, which continues to the checks below.
		if (iRequest.runnerHasShieldBoost && lImpactType != Obstacle.ImpactType.Fall) {
			lCollisionResult.disableShieldBoost = true;
			lCollisionResult.obstacleResponse = Obstacle.CollisionRespounce.DestroyedCollider;
			return lCollisionResult;
		} else if (iRequest.runnerHasObstacleProtectionCharge && lImpactType != Obstacle.ImpactType.Fall) {
			lCollisionResult.removeObstacleProtectionCharge = true;
			lCollisionResult.obstacleResponse = Obstacle.CollisionRespounce.DestroyedCollider;
			return lCollisionResult;
		}

		// The tutorial's InstantBlink override comes before the specific scenarios, so every
		// impact type reaching here, Fall included, gets an instant-death knockout with no
		// animation or movement override.
		if (CommonObjects.tutorialController.resurrectionOverride == TutorialController.ResurrectionOverride.InstantBlink) {
			lCollisionResult.knockOutRunner = true;
			lCollisionResult.forceInstantDeath = true;
			return lCollisionResult;
		}

		// A null return means no obstacle-specific handler matched, since each handler returns a
		// result; the same lCollisionResult is then reused by the impact-type builders below.
		CollisionResult lAttemptComplexScenario = TryGetSpecificScenario(iRequest, iObstacle, lCollisionResult);
		if (lAttemptComplexScenario != null) {
			return lAttemptComplexScenario;
		}

		if (lImpactType == Obstacle.ImpactType.Wall || lImpactType == Obstacle.ImpactType.RoadEnd) {
			return GenerateWallCollisionResult(iRequest, iObstacle, lCollisionResult);
		} else if (lImpactType == Obstacle.ImpactType.Barrier) {
			return GenerateBarrierCollisionResult(iRequest, iObstacle, lCollisionResult);
		} else if (lImpactType == Obstacle.ImpactType.Slide) {
			return GenerateSlideCollisionResult(iRequest, iObstacle, lCollisionResult);
		} else if (lImpactType == Obstacle.ImpactType.Fall) {
			return GenerateFallCollisionResult(iRequest, iObstacle, lCollisionResult);
		} else {
			Debug.LogError("Collision Logic: Unable to solve collision of type " + lImpactType);
			return null;
		}
	}

	private CollisionResult GenerateFallCollisionResult(ProcessCollisionRequest iRequest, Obstacle iObstacle, CollisionResult iCollisionResult) {
		// A ColliderObstacle can stop the runner dead: with maxTileLengthAllowedInertia 2 and
		// runnerTileLength 3 the state is Stopped, with runnerTileLength 1.5 it is
		// ImpactInertiaFront; a limit of 0.01 or less turns the check off.
		if (iObstacle is ColliderObstacle) {
			ColliderObstacle lColliderObstacle = (ColliderObstacle)iObstacle;
			if (lColliderObstacle.maxTileLengthAllowedInertia > 0.01f && iRequest.runnerTileLength > lColliderObstacle.maxTileLengthAllowedInertia) {
				iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.Stopped;
			} else {
				iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaFront;
			}
		} else {
			iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaFront;
		}
		iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.Fall;
		// This is the only builder that sets enableKnockOutFalling.
		iCollisionResult.enableKnockOutFalling = true;
		iCollisionResult.knockOutRunner = true;
		iCollisionResult.obstacleResponse = Obstacle.CollisionRespounce.KnockedOut;
		return iCollisionResult;
	}

	/// <summary>
	/// The runner is thrown backwards with FallBack. Neither iRequest nor iObstacle is read, which
	/// is why ProcessEndOfTileCollision can pass a null obstacle.
	/// </summary>
	private CollisionResult GenerateWallCollisionResult(ProcessCollisionRequest iRequest, Obstacle iObstacle, CollisionResult iCollisionResult) {
		iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaBack;
		iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.FallBack;
		iCollisionResult.knockOutRunner = true;
		iCollisionResult.obstacleResponse = Obstacle.CollisionRespounce.KnockedOut;
		return iCollisionResult;
	}

	private CollisionResult GenerateBarrierCollisionResult(ProcessCollisionRequest iRequest, Obstacle iObstacle, CollisionResult iCollisionResult) {
		// A runner who is not sliding trips forwards over the barrier; integer Random.Range
		// excludes its upper bound and returns 0 to 4, so SaltoFront is picked one time in five
		// and TripFallFront otherwise.
		if (!iRequest.runnerIsSliding) {
			iCollisionResult.animateBarrierJump = true;
			iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaFront;
			if (Random.Range(0, 5) != 0) {
				iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.TripFallFront;
			} else {
				iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.SaltoFront;
			}
		} else {
			// A sliding runner hits the barrier and falls back instead.
			iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaBack;
			iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.FallBack;
		}
		iCollisionResult.knockOutRunner = true;
		iCollisionResult.obstacleResponse = Obstacle.CollisionRespounce.KnockedOut;
		return iCollisionResult;
	}

	/// <summary>
	/// Jumping into a slide obstacle throws the runner back with SaltoBack; otherwise the runner
	/// keeps forward inertia but plays FallBack. MineUnderpass, SwingAxe and SwingLog start from
	/// this result and then override fields.
	/// </summary>
	private CollisionResult GenerateSlideCollisionResult(ProcessCollisionRequest iRequest, Obstacle iObstacle, CollisionResult iCollisionResult) {
		if (iRequest.runnerIsJumping) {
			iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaBack;
			iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.SaltoBack;
		} else {
			iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaFront;
			iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.FallBack;
		}		
		iCollisionResult.knockOutRunner = true;
		iCollisionResult.obstacleResponse = Obstacle.CollisionRespounce.KnockedOut;
		return iCollisionResult;
	}

	//--------------------------------------------------------------------------
	// SPECIFIC ANIMATIONS

	private CollisionResult TryGetSpecificScenario(ProcessCollisionRequest iRequest, Obstacle iObstacle, CollisionResult iCollisionResult) {
		// Each cast assumes the obstacle's concrete class matches its genericType; a mismatch
		// throws InvalidCastException. Rock and both FaceRocks fall back on a front hit and are
		// safe on top, SidePipes and SandMound trip forwards on both, and Combine cars and
		// unlisted subtypes fall through to null.
		if (iObstacle.genericType == Obstacle.ObstacleType.Static) {
			StaticObstacle lObstacle = (StaticObstacle)iObstacle;
			if (lObstacle.type == StaticObstacle.ObstacleType.Rock) {
				return GenerateComplexBarrierResult(iRequest, iObstacle, iCollisionResult, true, true);
			} else if (lObstacle.type == StaticObstacle.ObstacleType.MineUnderpass) {
				return GenerateMineUnderpassResult(iRequest, iObstacle, iCollisionResult);
			} else if (lObstacle.type == StaticObstacle.ObstacleType.WoodenWall) {
				return GenerateWoodenWallResult(iRequest, iObstacle, iCollisionResult);
			} else if (lObstacle.type == StaticObstacle.ObstacleType.SidePipes || lObstacle.type == StaticObstacle.ObstacleType.SandMound) {
				return GenerateComplexBarrierResult(iRequest, iObstacle, iCollisionResult, false, false);
			} else if (lObstacle.type == StaticObstacle.ObstacleType.FaceRock1 || lObstacle.type == StaticObstacle.ObstacleType.FaceRock2) {
				return GenerateComplexBarrierResult(iRequest, iObstacle, iCollisionResult, true, true);
			}
		} else if (iObstacle.genericType == Obstacle.ObstacleType.TriggeredObstacle) {
			TriggeredObstacle lObstacle = (TriggeredObstacle)iObstacle;
			if (lObstacle.type == TriggeredObstacle.ObstacleType.SRTrap) {
				return GenerateSrTrapResult(iRequest, iObstacle, iCollisionResult);
			} else if (lObstacle.type == TriggeredObstacle.ObstacleType.Thorns) {
				return GenerateThornsResult(iRequest, iObstacle, iCollisionResult);
			} else if (lObstacle.type == TriggeredObstacle.ObstacleType.Press) {
				return GeneratePressResult(iRequest, iObstacle, iCollisionResult);
			}
		} else if (iObstacle.genericType == Obstacle.ObstacleType.Synchronized) {
			SynchronizedObstacle lObstacle = (SynchronizedObstacle)iObstacle;
			if (lObstacle.type == SynchronizedObstacle.ObstacleType.SwingAxe) {
				return GenerateSwingAxeResult(iRequest, lObstacle, iCollisionResult);
			} else if (lObstacle.type == SynchronizedObstacle.ObstacleType.SwingLog) {
				return GenerateSwingLogResult(iRequest, lObstacle, iCollisionResult);
			} else if (lObstacle.type == SynchronizedObstacle.ObstacleType.SatansWheel) {
				return GenerateSatansWheelResult(iRequest, lObstacle, iCollisionResult);
			}
		} else if (iObstacle.genericType == Obstacle.ObstacleType.CarObstacle) {
			CarObstacle lObstacle = (CarObstacle)iObstacle;
			if (lObstacle.type != CarObstacle.CarType.Combine) {
				return GenerateCarGenericObstacleResult(iRequest, lObstacle, iCollisionResult);
			}
		}
		return null;
	}

	/// <summary>
	/// The hit direction decides the outcome: a grounded front hit falls back, a jumping front hit
	/// clears or fails by height, top or back hits bounce, and side hits twist. With no direction
	/// the error is logged and FallBack is used with the movement override left at its default.
	/// </summary>
	private CollisionResult GenerateCarGenericObstacleResult(ProcessCollisionRequest iRequest, CarObstacle iCarObstacle, CollisionResult iCollisionResult) {
		CollisionDirection lCollisionDirection = GetCollisionDirection(iRequest.collision);
		if (lCollisionDirection != CollisionDirection.None) {
			if (lCollisionDirection == CollisionDirection.Front) {
				if (!iRequest.runnerIsJumping) {
					iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.FallBack;
					iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaBack;
				} else {
					// Minimum jump height to clear the car's front. Small needs 0.3, Truck 0.6, any
					// other car 0, so any jump clears it.
					float lJumpHeightMinimum = 0f;
					if (iCarObstacle.type == CarObstacle.CarType.Small) {
						lJumpHeightMinimum = 0.3f;
					} else if (iCarObstacle.type == CarObstacle.CarType.Truck) {
						lJumpHeightMinimum = 0.6f;
					}
					// Example: a Truck hit at jump height 0.5 gives 0.5 < 0.6, so SaltoBack with
					// backward inertia; at 0.6 or more it becomes SaltoFront moving forward.
					if (iRequest.runnerJumpHeight < lJumpHeightMinimum) {
						iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.SaltoBack;
						iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaBack;
					} else {
						iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.SaltoFront;
						iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaFront;
					}
					// Set for any jump, whether it clears the car or not.
					iCollisionResult.animateBarrierJump = true;
				}
			} else if (lCollisionDirection == CollisionDirection.Top || lCollisionDirection == CollisionDirection.Back) {
				iCollisionResult.animateObstacleBounce = true;
			} else if (lCollisionDirection == CollisionDirection.Left) {
				iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.TwistLeft;
				iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaFront;
			} else if (lCollisionDirection == CollisionDirection.Right) {
				iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.TwistRight;
				iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaFront;
			}
		} else {
			Debug.LogError("Unable to get collision direction for CarObstacle " + iCarObstacle.name);
			iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.FallBack;
		}

		// Only top and back hits spare the runner; an unresolved direction counts as a knockout,
		// and obstacleResponse is KnockedOut even for a bounce.
		if (lCollisionDirection == CollisionDirection.Top || lCollisionDirection == CollisionDirection.Back) {
			iCollisionResult.knockOutRunner = false;
		} else {
			iCollisionResult.knockOutRunner = true;
		}
		iCollisionResult.obstacleResponse = Obstacle.CollisionRespounce.KnockedOut;
		return iCollisionResult;
	}

	/// <summary>
	/// Only a jumping runner hitting the top keeps forward motion with SaltoFront; a jump hitting
	/// any other face falls back, and a grounded runner is Stopped. obstacleResponse is not set
	/// here, so it keeps the CollisionResult default.
	/// </summary>
	private CollisionResult GeneratePressResult(ProcessCollisionRequest iRequest, Obstacle iObstacle, CollisionResult iCollisionResult) {
		CollisionDirection lCollisionDirection = GetCollisionDirection(iRequest.collision);
		if (iRequest.runnerIsJumping && lCollisionDirection == CollisionDirection.Top) {
			iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.SaltoFront;
			iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaFront;
		} else if (iRequest.runnerIsJumping) {
			iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.FallBack;
			iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaBack;
		} else {
			iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.Stopped;
			iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.FallBack;
		}
		iCollisionResult.knockOutRunner = true;
		return iCollisionResult;
	}

	private CollisionResult GenerateSatansWheelResult(ProcessCollisionRequest iRequest, SynchronizedObstacle iSynchronizedObstacle, CollisionResult iCollisionResult) {
		// GenerateWallCollisionResult returns the same object it was given, so changes written to
		// iCollisionResult below also appear in lResult.
		CollisionResult lResult = GenerateWallCollisionResult(iRequest, iSynchronizedObstacle, iCollisionResult);
		CollisionDirection lCollisionDirection = GetCollisionDirection(iRequest.collision);
		// A hit from above replaces the wall's backward fall with a forward SaltoFront; the
		// knockout and KnockedOut response from the wall builder stay.
		if (lCollisionDirection == CollisionDirection.Top && lCollisionDirection == CollisionDirection.Top) {
			iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.SaltoFront;
			iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaFront;
		}
		return lResult;
	}

	/// <summary>
	/// iFrontCollisionFallback picks FallBack over TripFallFront for front hits, and Back hits are
	/// handled like Left hits. iSafelyJumpOnObstacle lets a top hit bounce without knockout; every
	/// other case, an unresolved direction included, knocks out.
	/// </summary>
	private CollisionResult GenerateComplexBarrierResult(ProcessCollisionRequest iRequest, Obstacle iObstacle, CollisionResult iCollisionResult, bool iFrontCollisionFallback, bool iSafelyJumpOnObstacle = false) {
		CollisionDirection lCollisionDirection = GetCollisionDirection(iRequest.collision);
		if (lCollisionDirection != CollisionDirection.None) {
			if (lCollisionDirection == CollisionDirection.Front) {
				if (iFrontCollisionFallback) {
					iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.FallBack;
					iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaBack;
				} else {
					iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.TripFallFront;
					iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaFront;
				}
			} else if (lCollisionDirection == CollisionDirection.Left || lCollisionDirection == CollisionDirection.Back) {
				iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.TwistLeft;
				iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaFront;
			} else if (lCollisionDirection == CollisionDirection.Right) {
				iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.TwistRight;
				iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaFront;
			} else if (lCollisionDirection == CollisionDirection.Top) {
				if (iSafelyJumpOnObstacle) {
					iCollisionResult.animateObstacleBounce = true;
				} else {
					iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.TripFallFront;
					iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaFront;
				}
			}
		} else {
			Debug.LogError("Unable to get collision direction for ComplexBarrier " + iObstacle.name);
			iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.FallBack;
		}

		if (iSafelyJumpOnObstacle && lCollisionDirection == CollisionDirection.Top) {
			iCollisionResult.knockOutRunner = false;
		} else {
			iCollisionResult.knockOutRunner = true;
		}
		iCollisionResult.obstacleResponse = Obstacle.CollisionRespounce.KnockedOut;
		return iCollisionResult;
	}

	private CollisionResult GenerateMineUnderpassResult(ProcessCollisionRequest iRequest, Obstacle iObstacle, CollisionResult iCollisionResult) {
		CollisionResult lResult = GenerateSlideCollisionResult(iRequest, iObstacle, iCollisionResult);
		// knockOutRunner is always true after the slide builder, so only the jump matters: a jump
		// above 1 turns the backward SaltoBack into a forward SaltoFront, for example height 1.2
		// goes forward and 0.8 stays back.
		if (lResult.knockOutRunner && iRequest.runnerIsJumping && iRequest.runnerJumpHeight > 1f) {
			lResult.animateAvatar = CharacterAvatar.DeadAnimationType.SaltoFront;
			lResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaFront;
		}
		return lResult;
	}

	/// <summary>
	/// Stops the runner outright, centres its sidestep, and reports DisableCollisions rather than
	/// KnockedOut.
	/// </summary>
	private CollisionResult GenerateSrTrapResult(ProcessCollisionRequest iRequest, Obstacle iObstacle, CollisionResult iCollisionResult) {
		iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.Stopped;
		iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.TripFallFront;
		iCollisionResult.knockOutRunner = true;
		iCollisionResult.obstacleResponse = Obstacle.CollisionRespounce.DisableCollisions;
		iCollisionResult.centerRunnerSidestep = true;
		return iCollisionResult;
	}

	/// <summary>
	/// A grounded runner twists to the side given by axeSwingDirection, true for right and false
	/// for left, while moving forward; a jumping runner plays SaltoBack and keeps the slide
	/// builder's backward inertia.
	/// </summary>
	private CollisionResult GenerateSwingAxeResult(ProcessCollisionRequest iRequest, SynchronizedObstacle iObstacle, CollisionResult iCollisionResult) {
		CollisionResult lResult = GenerateSlideCollisionResult(iRequest, iObstacle, iCollisionResult);
		if (!iRequest.runnerIsJumping) {
			if (iObstacle.axeSwingDirection) {
				lResult.animateAvatar = CharacterAvatar.DeadAnimationType.TwistRight;
			} else {
				lResult.animateAvatar = CharacterAvatar.DeadAnimationType.TwistLeft;
			}
			lResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaFront;
		} else {
			lResult.animateAvatar = CharacterAvatar.DeadAnimationType.SaltoBack;
		}
		return lResult;
	}

	/// <summary>
	/// Same as the axe except that a grounded runner gets backward inertia, replacing the slide
	/// builder's ImpactInertiaFront.
	/// </summary>
	private CollisionResult GenerateSwingLogResult(ProcessCollisionRequest iRequest, SynchronizedObstacle iObstacle, CollisionResult iCollisionResult) {
		CollisionResult lResult = GenerateSlideCollisionResult(iRequest, iObstacle, iCollisionResult);
		if (!iRequest.runnerIsJumping) {
			if (iObstacle.axeSwingDirection) {
				lResult.animateAvatar = CharacterAvatar.DeadAnimationType.TwistRight;
			} else {
				lResult.animateAvatar = CharacterAvatar.DeadAnimationType.TwistLeft;
			}
			lResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaBack;
		} else {
			lResult.animateAvatar = CharacterAvatar.DeadAnimationType.SaltoBack;
		}
		return lResult;
	}

	/// <summary>
	/// With runnerSidestep below 0.1, for example 0 or any negative value, the wall outcome becomes
	/// a right twist with forward inertia; lResult and iCollisionResult are the same object.
	/// </summary>
	private CollisionResult GenerateWoodenWallResult(ProcessCollisionRequest iRequest, Obstacle iObstacle, CollisionResult iCollisionResult) {
		CollisionResult lResult = GenerateWallCollisionResult(iRequest, iObstacle, iCollisionResult);
		if (iRequest.runnerSidestep < 0.1f) {
			iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.TwistRight;
			iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaFront;
		}
		return lResult;
	}

	/// <summary>
	/// Stops the runner with the trip-forward and barrier-jump animations and disables the thorns'
	/// collisions.
	/// </summary>
	private CollisionResult GenerateThornsResult(ProcessCollisionRequest iRequest, Obstacle iObstacle, CollisionResult iCollisionResult) {
		iCollisionResult.movementStateOverride = RoadRunner.RailMovementState.Stopped;
		iCollisionResult.animateBarrierJump = true;
		iCollisionResult.knockOutRunner = true;
		iCollisionResult.animateAvatar = CharacterAvatar.DeadAnimationType.TripFallFront;
		iCollisionResult.obstacleResponse = Obstacle.CollisionRespounce.DisableCollisions;		
		return iCollisionResult;
	}

	//--------------------------------------------------------------------------
	// UTILITY METHODS

	public static CollisionDirection GetCollisionDirection(UnityEngine.Collision iCollision) {
		// Only the first contact is used. Its normal is converted through runnerController's
		// InverseTransformDirection and then classified in a fixed order: a vertical part beyond
		// 0.6 either way is Top, then x below -0.5 is Front and x above 0.5 is Back, and the rest
		// splits by z into Left (z at or above 0) and Right. Example: local normal (-0.7, 0.3,
		// 0.1) fails the Top test, and x = -0.7 gives Front.
		if (iCollision.contacts != null && iCollision.contacts.Length > 0) {
			ContactPoint lContact = iCollision.contacts[0];
			Vector3 lRelativeNormal = CommonObjects.runnerController.InverseTransformDirection(lContact.normal);
			CollisionDirection lDirection = CollisionDirection.None;
			if (Mathf.Abs(lRelativeNormal.y) > 0.6f) {
				lDirection = CollisionDirection.Top;
			} else if (lRelativeNormal.x < -0.5f) {
				lDirection = CollisionDirection.Front;
			} else if (lRelativeNormal.x > 0.5f) {
				lDirection = CollisionDirection.Back;
			} else if (lRelativeNormal.z >= 0.0f) {
				lDirection = CollisionDirection.Left;
			} else {
				lDirection = CollisionDirection.Right;
			}
			return lDirection;
		} else {
			// Without contacts the direction is None, which the builders treat as an unresolved
			// hit.
			return CollisionDirection.None;
		}
	}

	//--------------------------------------------------------------------------
	// INTERNAL DATA STRUCTURE

	public enum CollisionDirection {
		/// <summary>
		/// None is 0, so a default CollisionDirection means no direction.
		/// </summary>
		None = 0,
		Front,
		Left,
		Right,
		Top,
		Back
	}

	/// <summary>
	/// Runner state for one collision, filled by the caller; collision must be set because its
	/// gameObject and contacts are read above.
	/// </summary>
	public class ProcessCollisionRequest {
		public Collision collision;
		public bool runnerInMonsterMode;
		public bool runnerIsKnockedOut;
		public bool runnerHasShieldBoost;
		public bool debugImmortality;

		public bool runnerIsSliding;
		public bool runnerIsJumping;
		public bool runnerHasBeenJumpingBeforeCollision;
		/// <summary>
		/// Compared against 0.3 and 0.6 for cars and against 1 for the mine underpass.
		/// </summary>
		public float runnerJumpHeight;
		public float runnerSidestep;
		/// <summary>
		/// Compared with a ColliderObstacle's maxTileLengthAllowedInertia to choose between Stopped
		/// and forward inertia on a fall.
		/// </summary>
		public float runnerTileLength;
		public bool runnerHasObstacleProtectionCharge;
		public bool monsterCanFloatOverFallObstacles;
	}
}
