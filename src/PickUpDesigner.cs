/*
 * Plans where coins, gems, boosts and milestone bags go on each rail the road builder passes in,
 * one tile at a time. DesignSpawns picks one placement routine per call from the tile's
 * instructions, the previous call's result and the tile type. Each routine fills a fresh
 * SpawnConfiguration with spawns, lane and leftover step. That configuration then becomes the
 * "last" one for the next call, so a coin line keeps its lane and spacing across tile borders. A
 * shared coin budget grows by rail length after every call and drops by one per placed pickup.
 * InitializeSession sets which boosts may appear, and Reset clears the budget, timers and carried
 * state.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class PickUpDesigner {
	/// <summary>
	/// Resource path of the jump curve loaded in the constructor; its keys give extra coin height
	/// by distance past an obstacle's start.
	/// </summary>
	private const string JumpConfigLocation = "Configs/CoinObsticleJump";
	/// <summary>
	/// Distance between consecutive pickups along a rail, in the same units as the rail's mLength.
	/// </summary>
	private const float PickupStep = 0.35f;
	private const float PickupYOffset = 0.3f;
	/// <summary>
	/// Budget floor: below this many available coins, tiles without an instruction or a pending
	/// turn end are skipped.
	/// </summary>
	private const int MinimumSpawnQuantity = 7;
	/// <summary>
	/// Longest run in one lane; a longer run forces a lane change or is trimmed.
	/// </summary>
	private const int MaximumSpawnInLineQuantity = 13;
	/// <summary>
	/// Start offset used after a lane change, leaving a gap before the first coin in the new lane.
	/// </summary>
	private const float MinimumLaneSwitchStep = 1.1f;

	private AnimationCurve mJumpingAnimationCurve;
	/// <summary>
	/// Starts with null tile and rail, default result TileSkipped (the first enum value), lane Left
	/// and leftover 0.
	/// </summary>
	private SpawnConfiguration mLastSpawnConfiguration = new SpawnConfiguration(null, null);
	/// <summary>
	/// Coin budget; nothing in the routines checks it before placing, so it can go below zero.
	/// </summary>
	private int mAvalibeCoinsForSpawn;
	private SessionConfig mSessionConfig;
	private SessionStats mSessionStats;
	/// <summary>
	/// Allowed boost types stored as ints, filled by UpdatePossiblePickUpTypes and read by
	/// GetRandomPickUpType.
	/// </summary>
	private int[] mPossiblePickUpTypes;
	/// <summary>
	/// Time.time of the last boost handed out, compared against GameConfig.BoostDropTime.
	/// </summary>
	private float mBoostSpawnTimestamp;
	/// <summary>
	/// Time.time of the last gem handed out, compared against GameConfig.GemDropTime.
	/// </summary>
	private float mGemSpawnTimestamp;
	/// <summary>
	/// Last boost given, so the same boost is not given twice in a row; Coin means none.
	/// </summary>
	private PickUp.Type mLastBoostSpawnType;

	public PickUpDesigner() {
		mJumpingAnimationCurve = CurveConfig.LoadCurveConfig(JumpConfigLocation);
	}

	/// <summary>
	/// Returns the spawns for one rail and stores the outcome for the next call. Skipped tiles
	/// return null, because spawns is never set. So does a case no branch handles, such as a Turn
	/// tile's side rail with no pending turn end, which keeps result TileSkipped.
	/// </summary>
	public PickupSpawn[] DesignSpawns( Tile iTile, BezierCurve iRail, RoadBuilder.RailTurn iTurn = RoadBuilder.RailTurn.None) {
		// Computed now but added only at the end, so this rail's length never pays for its own
		// coins.
		int coinsToSpawn = Mathf.FloorToInt( iRail.mLength * GameConfig.CoinsPerLengthUnit );

		SpawnConfiguration newSpawnConfiguration = new SpawnConfiguration(iTile, iRail);

		// The run count carries over unless the previous rail was skipped; e.g. 5 earlier plus 8
		// placed last time gives 13 here.
		if ( mLastSpawnConfiguration.result != SpawnResult.TileSkipped && mLastSpawnConfiguration.spawns != null ) {
			newSpawnConfiguration.spawnedInPreviousSequence = mLastSpawnConfiguration.spawnedInPreviousSequence + mLastSpawnConfiguration.spawns.Length;
		}
		
		// Precedence is NoPickups, ForcePickups, MileStonePickup, pending turn end, budget check,
		// then tile type, so instructed tiles ignore the budget.
		if (iTile.instructions != null && iTile.instructions.FirstOrDefault((_instruction) => _instruction.type == Instruction.Type.NoPickups) != null) {
			newSpawnConfiguration.leftowerStep = 0;
			newSpawnConfiguration.result = SpawnResult.TileSkipped;
		} else if(iTile.instructions != null && iTile.instructions.FirstOrDefault((_instruction) => _instruction.type == Instruction.Type.ForcePickups) != null) {
			ForcePickups fp = iTile.instructions.FirstOrDefault((_instruction) => _instruction.type == Instruction.Type.ForcePickups) as ForcePickups;
			// The as-cast yields null for an instruction of a different class, so Center is used
			// then.
			var lane = fp != null ? fp.lane : ForcePickups.Lane.Center;
			SpawnForced(mLastSpawnConfiguration, ref newSpawnConfiguration, lane);
		} else if(iTile.instructions != null && iTile.instructions.FirstOrDefault((_instruction) => _instruction.type == Instruction.Type.MileStonePickup) != null) {
			SpawnMileStone(mLastSpawnConfiguration, ref newSpawnConfiguration);
		} else if ( mLastSpawnConfiguration.result == SpawnResult.TurnStartSpawn ) {
			SpawnTurnEnd(mLastSpawnConfiguration, ref newSpawnConfiguration);
		} else if ( mAvalibeCoinsForSpawn < MinimumSpawnQuantity ) {
            newSpawnConfiguration.leftowerStep = 0;
            newSpawnConfiguration.result = SpawnResult.TileSkipped;
		} else if ( iTile.type == Tile.TileType.Turn && iTile.mainRail == iRail  ) {
			// controlOption selects the swipe layout, which fixes the lane to the turn side.
			if(!ProfileManager.profile.controlOption)
				SpawnTurnStart(mLastSpawnConfiguration, ref newSpawnConfiguration, iTurn);
			else
				SpawnTurnStartSwipe(mLastSpawnConfiguration, ref newSpawnConfiguration, iTurn);
		} else if ( iTile.type == Tile.TileType.Clean ) {
			// Range(0,4) gives 0–3, so one clean tile in four is skipped.
			bool skip = UnityEngine.Random.Range(0,4) == 0;
			if ( !skip ) {
				SpawnClean(mLastSpawnConfiguration, ref newSpawnConfiguration);
			} else {
				newSpawnConfiguration.leftowerStep = 0;
				newSpawnConfiguration.result = SpawnResult.TileSkipped;
			}
		} else if ( iTile.type == Tile.TileType.Obsticle) {
			SpawnObstacle(mLastSpawnConfiguration, ref newSpawnConfiguration);
		}
		
		// A lane change restarts the run count used by the MaximumSpawnInLineQuantity checks.
		if ( mLastSpawnConfiguration.lane != newSpawnConfiguration.lane ) {
			newSpawnConfiguration.spawnedInPreviousSequence = 0;
		}

	mAvalibeCoinsForSpawn += coinsToSpawn;
	
        mLastSpawnConfiguration = newSpawnConfiguration;

        return newSpawnConfiguration.spawns;
    }

	public void Reset() {
		mLastBoostSpawnType = PickUp.Type.Coin;
		mBoostSpawnTimestamp = Time.time;
		mGemSpawnTimestamp = Time.time;

		mAvalibeCoinsForSpawn = 0;
		mLastSpawnConfiguration = new SpawnConfiguration(null, null);
	}

	public void InitializeSession( SessionConfig iSessionConfig, SessionStats iSessionStats ) {
		mSessionConfig = iSessionConfig;
		mSessionStats = iSessionStats;

		UpdatePossiblePickUpTypes( iSessionConfig );
	}

	private void UpdatePossiblePickUpTypes( SessionConfig iSessionConfig ) {
		List<int> lPossibleTypes = new List<int>();

		if ( iSessionConfig.superCoinEnabled ) {
			lPossibleTypes.Add( (int)PickUp.Type.SuperCoin );
		}
		
		if ( iSessionConfig.enchanterBoostLevel > 0 ) {
			lPossibleTypes.Add( (int)PickUp.Type.CoinEnchanter );
		}

		if ( iSessionConfig.magnetBoostLevel > 0 ) {
			lPossibleTypes.Add( (int)PickUp.Type.Magnet );
		}

		if ( iSessionConfig.shieldBoostLevel > 0 ) {
			lPossibleTypes.Add( (int)PickUp.Type.Shield );
		}

		if ( iSessionConfig.scoreBoost > 0 ) {
			lPossibleTypes.Add( (int)PickUp.Type.ScoreBoost );
		}

		mPossiblePickUpTypes = lPossibleTypes.ToArray();
	}

	/// <summary>
	/// Lays a coin line on the approach to a turn, up to a lane-dependent stop point. Result
	/// TurnStartSpawn makes the next call run SpawnTurnEnd. After a skipped tile the lane is
	/// random; otherwise the previous lane continues.
	/// </summary>
	private void SpawnTurnStart( SpawnConfiguration iLastSpawnConfiguration, ref SpawnConfiguration outConfiguration, RoadBuilder.RailTurn  iTurn ) {
		if ( iTurn == RoadBuilder.RailTurn.None || iTurn == RoadBuilder.RailTurn.Any ) {
			Debug.LogError( "PickUpDesigner: SpawnTurnStart recived turn " + iTurn + ". This should not happen." );
		}

		PickupSpawn.Lane lNextLane;

		if ( iLastSpawnConfiguration.result == SpawnResult.TileSkipped ) {
			lNextLane = (PickupSpawn.Lane)UnityEngine.Random.Range(0,3);
		} else {
			lNextLane = iLastSpawnConfiguration.lane;
		}


		float lNextStep;

		// Staying in the lane starts at the carried leftover, which keeps the 0.35 spacing even
		// across the tile border.
		if ( iLastSpawnConfiguration.lane != lNextLane ) {
			lNextStep = MinimumLaneSwitchStep;
		} else {
			lNextStep = iLastSpawnConfiguration.leftowerStep;
		}


		float lIncersectionPosition = 0;

        // The lane on the turn's inner side stops 0.215 plus one step early, and the outer lane
        // 0.215 late; e.g. intersection 5.0 gives Left 4.435, Middle 5.0 and Right 5.215 for a
        // left turn.
        if ( iTurn == RoadBuilder.RailTurn.Left ) {
            switch ( lNextLane ) {
                case PickupSpawn.Lane.Left:
                    lIncersectionPosition = outConfiguration.tile.leftTurnIntersectionLength - 0.215f - PickupStep;
                    break;
                case PickupSpawn.Lane.Middle:
                    lIncersectionPosition = outConfiguration.tile.leftTurnIntersectionLength;
                    break;
                case PickupSpawn.Lane.Right:
                    lIncersectionPosition = outConfiguration.tile.leftTurnIntersectionLength + 0.215f;
                    break;
            }
        } else if ( iTurn == RoadBuilder.RailTurn.Right ) {
            switch ( lNextLane ) {
                case PickupSpawn.Lane.Left:
                    lIncersectionPosition = outConfiguration.tile.rightTurnIntersectionLength + 0.215f;
                    break;
                case PickupSpawn.Lane.Middle:
                    lIncersectionPosition = outConfiguration.tile.rightTurnIntersectionLength;
                    break;
                case PickupSpawn.Lane.Right:
                    lIncersectionPosition = outConfiguration.tile.rightTurnIntersectionLength - 0.215f - PickupStep;
                    break;
            }
        } else {
			// None or Any (already logged above) falls back to the tile length minus 0.215.
			lIncersectionPosition = outConfiguration.tile.length - 0.215f;
		}


		// Only a capacity hint; the while loop decides how many coins are placed.
		int lNewSpawnsCount = Mathf.CeilToInt( ( outConfiguration.rail.mLength ) / PickupStep );

		List<PickupSpawn> lNewSpawns = new List<PickupSpawn>( lNewSpawnsCount );

		PickUp.Type lType = PickUp.Type.Coin;

		while ( lNextStep < lIncersectionPosition ) {
			lNewSpawns.Add( new PickupSpawn( lType, lNextLane, lNextStep, PickupYOffset, GetPickUpXOffset(lType)));

			lNextStep += PickupStep;

			mAvalibeCoinsForSpawn--;
		}

		outConfiguration.result = SpawnResult.TurnStartSpawn;
		outConfiguration.lane = lNextLane;

		// The leftover is how far past the stop point the next coin would fall; e.g. stop 4.435
		// from step 0 places coins up to 4.2, and the next at 4.55 leaves 0.115.
		if ( lNextStep - lIncersectionPosition > 0.0f ) {
			outConfiguration.leftowerStep = lNextStep - lIncersectionPosition;
		} else {
			outConfiguration.leftowerStep = 0.0f;
		}

		outConfiguration.spawns = lNewSpawns.ToArray();

		// Logs when the start step is already past the stop point and no coin fits.
		if ( outConfiguration.spawns.Length == 0 ) {
			Debug.Log( "WTF " + lIncersectionPosition + " " + outConfiguration.tile.leftTurnIntersectionLength + " " + outConfiguration.tile.rightTurnIntersectionLength );		
		}
	}

	/// <summary>
	/// Same layout as SpawnTurnStart, but the lane is forced to Left for a left turn and Right for
	/// any other turn. So with a real turn the line always uses the inner-lane stop point.
	/// </summary>
	private void SpawnTurnStartSwipe( SpawnConfiguration iLastSpawnConfiguration, ref SpawnConfiguration outConfiguration, RoadBuilder.RailTurn  iTurn ) {
		if ( iTurn == RoadBuilder.RailTurn.None || iTurn == RoadBuilder.RailTurn.Any ) {
			Debug.LogError( "PickUpDesigner: SpawnTurnStart recived turn " + iTurn + ". This should not happen." );
		}

		PickupSpawn.Lane lNextLane;
		if (iTurn == RoadBuilder.RailTurn.Left)
			lNextLane = PickupSpawn.Lane.Left;
		else
			lNextLane = PickupSpawn.Lane.Right;


		float lNextStep;

		if ( iLastSpawnConfiguration.lane != lNextLane ) {
			lNextStep = MinimumLaneSwitchStep;
		} else {
			lNextStep = iLastSpawnConfiguration.leftowerStep;
		}
		
		
		float lIncersectionPosition = 0;

        if ( iTurn == RoadBuilder.RailTurn.Left ) {
            switch ( lNextLane ) {
                case PickupSpawn.Lane.Left:
                    lIncersectionPosition = outConfiguration.tile.leftTurnIntersectionLength - 0.215f - PickupStep;
                    break;
                case PickupSpawn.Lane.Middle:
                    lIncersectionPosition = outConfiguration.tile.leftTurnIntersectionLength;
                    break;
                case PickupSpawn.Lane.Right:
                    lIncersectionPosition = outConfiguration.tile.leftTurnIntersectionLength + 0.215f;
                    break;
            }
        } else if ( iTurn == RoadBuilder.RailTurn.Right ) {
            switch ( lNextLane ) {
                case PickupSpawn.Lane.Left:
                    lIncersectionPosition = outConfiguration.tile.rightTurnIntersectionLength + 0.215f;
                    break;
                case PickupSpawn.Lane.Middle:
                    lIncersectionPosition = outConfiguration.tile.rightTurnIntersectionLength;
                    break;
                case PickupSpawn.Lane.Right:
                    lIncersectionPosition = outConfiguration.tile.rightTurnIntersectionLength - 0.215f - PickupStep;
                    break;
            }
        } else {
			lIncersectionPosition = outConfiguration.tile.length - 0.215f;
		}


		int lNewSpawnsCount = Mathf.CeilToInt( ( outConfiguration.rail.mLength ) / PickupStep );

		List<PickupSpawn> lNewSpawns = new List<PickupSpawn>( lNewSpawnsCount );

		PickUp.Type lType = PickUp.Type.Coin;

		while ( lNextStep < lIncersectionPosition) {
			lNewSpawns.Add( new PickupSpawn( lType, lNextLane, lNextStep, PickupYOffset , GetPickUpXOffset(lType)));
			lNextStep += PickupStep;
			mAvalibeCoinsForSpawn--;
		}

		outConfiguration.result = SpawnResult.TurnStartSpawn;
		outConfiguration.lane = lNextLane;

		if ( lNextStep - lIncersectionPosition > 0.0f ) {
			outConfiguration.leftowerStep = lNextStep - lIncersectionPosition;
		} else {
			outConfiguration.leftowerStep = 0.0f;
		}

		outConfiguration.spawns = lNewSpawns.ToArray();

		if ( outConfiguration.spawns.Length == 0 ) {
			Debug.Log( "WTF " + lIncersectionPosition + " " + outConfiguration.tile.leftTurnIntersectionLength + " " + outConfiguration.tile.rightTurnIntersectionLength );		
		}
	}


	/// <summary>
	/// Continues the turn-start line on the turning rail in the same lane. The carried leftover is
	/// replaced by a fixed start per lane: 0.78 for the turn's outer lane, 0.2625 for Middle and
	/// −0.1675 for the inner lane. If the rail is neither turn rail, the start is 0.
	/// </summary>
	private void SpawnTurnEnd( SpawnConfiguration iLastSpawnConfiguration, ref SpawnConfiguration outConfiguration ) {
		float lNextStep = 0;

		if ( outConfiguration.tile.turnLeftRail == outConfiguration.rail ) {
			switch ( iLastSpawnConfiguration.lane ) {
				case PickupSpawn.Lane.Left:
					lNextStep = 0.78f;
					break;
				case PickupSpawn.Lane.Middle:
					lNextStep = 0.2625f;
					break;
				case PickupSpawn.Lane.Right:
					lNextStep = -0.16750002f;
					break;
				default:
					// Lanes outside the three enum values throw.
					throw new ArgumentOutOfRangeException( "iLane", iLastSpawnConfiguration.lane, null );
			}
		} else if ( outConfiguration.tile.turnRightRail == outConfiguration.rail ) {
			switch ( iLastSpawnConfiguration.lane ) {
				case PickupSpawn.Lane.Left:
					lNextStep = -0.16750002f;
					break;
				case PickupSpawn.Lane.Middle:
					lNextStep = 0.2625f;
					break;
				case PickupSpawn.Lane.Right:
					lNextStep = 0.78f;
					break;
				default:
					throw new ArgumentOutOfRangeException( "iLane", iLastSpawnConfiguration.lane, null );
			}
		}

		PickupSpawn.Lane lEndSpawnLane = iLastSpawnConfiguration.lane;
		float lEndSpawnStep = lNextStep;


		float lEndSpawnPosition = outConfiguration.rail.mLength;

		// Stops 0.6 before the rail end.
		lEndSpawnPosition -= 0.6f;

		int lNewSpawnsCount = Mathf.CeilToInt( ( outConfiguration.rail.mLength) / PickupStep );

		List<PickupSpawn> lNewSpawns = new List<PickupSpawn>( lNewSpawnsCount );

		PickUp.Type lType = PickUp.Type.Coin;

		while ( lEndSpawnStep < lEndSpawnPosition) {
			lNewSpawns.Add( new PickupSpawn( lType, lEndSpawnLane, lEndSpawnStep, PickupYOffset, GetPickUpXOffset(lType)));
			lEndSpawnStep += PickupStep;
			mAvalibeCoinsForSpawn--;
		}

		// NormalSpawn hands the next tile back to the ordinary type-based routing.
		outConfiguration.result = SpawnResult.NormalSpawn;
		outConfiguration.lane = lEndSpawnLane;

		if ( lEndSpawnStep - lEndSpawnPosition > 0.0f ) {
			outConfiguration.leftowerStep = lEndSpawnStep - lEndSpawnPosition;
		} else {
			outConfiguration.leftowerStep = 0.0f;
		}

		outConfiguration.spawns = lNewSpawns.ToArray();
	}

	/// <summary>
	/// Fills a clean rail with one straight coin line. It changes lanes when the previous rail was
	/// an obstacle run or a turn tile, or when the run passed 13. Long runs are trimmed at both
	/// ends.
	/// </summary>
	private void SpawnClean( SpawnConfiguration iLastSpawnConfiguration, ref SpawnConfiguration outConfiguration ) {
		float lNewStartStep = iLastSpawnConfiguration.leftowerStep;

		int lNewSpawnsCount;

		float lNewEndStep = outConfiguration.rail.mLength;

		bool lNeedChangeLane = iLastSpawnConfiguration.result == SpawnResult.ObstacleSpawn || iLastSpawnConfiguration.tile.type == Tile.TileType.Turn || iLastSpawnConfiguration.spawnedInPreviousSequence > MaximumSpawnInLineQuantity;

		// Lane switching is allowed only when rail length minus 2.45 exceeds 1.1, i.e. on rails
		// longer than 3.55.
		float lLaneSwitchMinimumRailLength = lNewEndStep - 2.45f;

		PickupSpawn.Lane lSelectedLane;

		// If a change is required but the rail is too short, the tile is skipped instead.
		if ( lNeedChangeLane ) {
			if ( lLaneSwitchMinimumRailLength > MinimumLaneSwitchStep ) {
				lSelectedLane = GetRandomLane( iLastSpawnConfiguration.lane );
				lNewStartStep += MinimumLaneSwitchStep;
			} else {
				outConfiguration.leftowerStep = 0.0f;
				outConfiguration.result = SpawnResult.TileSkipped;
				return;
			}
		} else {
			if ( lLaneSwitchMinimumRailLength > MinimumLaneSwitchStep ) {
				// The random lane may match the previous one; the switch gap is added only when it
				// differs and the previous rail was not skipped.
				lSelectedLane = GetRandomLane();

				if ( iLastSpawnConfiguration.result != SpawnResult.TileSkipped && lSelectedLane != iLastSpawnConfiguration.lane ) {
					lNewStartStep += MinimumLaneSwitchStep;
				}
			} else {
				// A short rail with no forced change keeps the previous lane and spacing, or picks
				// randomly after a skip.
				if ( iLastSpawnConfiguration.result == SpawnResult.TileSkipped ) {
					lSelectedLane = GetRandomLane();						
				} else {
					lSelectedLane = iLastSpawnConfiguration.lane;
				}
			}
		}

		lNewSpawnsCount = Mathf.CeilToInt( ( lNewEndStep - lNewStartStep) / PickupStep );

		// An excess of one to three coins is kept. A larger one trims half its length from each
		// end; e.g. rail 7.0 from 0 gives 20 coins, excess 7, and 1.225 cut per side leaves about
		// 13.
		if ( lNewSpawnsCount > MaximumSpawnInLineQuantity ) {
			int lRemoveSpawns = lNewSpawnsCount - MaximumSpawnInLineQuantity;
			float lRailSpace = lRemoveSpawns * PickupStep * 0.5f;

			if ( lRemoveSpawns > 3 ) {
				lNewEndStep -= lRailSpace;
				lNewStartStep += lRailSpace;
				lNewSpawnsCount -= lRemoveSpawns;
			}
		}

		List<PickupSpawn> lNewSpawns = new List<PickupSpawn>( lNewSpawnsCount );

		PickUp.Type lType = PickUp.Type.Coin;

		while ( lNewStartStep < lNewEndStep ) {
			lNewSpawns.Add( new PickupSpawn( lType, lSelectedLane, lNewStartStep, PickupYOffset, GetPickUpXOffset(lType)));
			lNewStartStep += PickupStep;
			mAvalibeCoinsForSpawn--;
		}

		outConfiguration.result = SpawnResult.NormalSpawn;
		outConfiguration.lane = lSelectedLane;

		// Carries how far past the rail end the next coin would land into the next rail's start.
		if ( lNewStartStep - lNewEndStep > 0.0f ) {
			outConfiguration.leftowerStep = lNewStartStep - lNewEndStep;
		} else {
			outConfiguration.leftowerStep = 0.0f;
		}

		outConfiguration.spawns = lNewSpawns.ToArray();
	}

	/// <summary>
	/// Fills the whole rail in the instructed lane from the carried leftover, with no lane-change
	/// gap or run limit. The lane cast maps ForcePickups.Lane to PickupSpawn.Lane by underlying
	/// value.
	/// </summary>
	private void SpawnForced( SpawnConfiguration iLastSpawnConfiguration, ref SpawnConfiguration outConfiguration, ForcePickups.Lane iLane) {
		float lNewStartStep = iLastSpawnConfiguration.leftowerStep;

		float lNewEndStep = outConfiguration.rail.mLength;

		PickupSpawn.Lane lSelectedLane = (PickupSpawn.Lane)iLane;

		int lNewSpawnsCount = Mathf.CeilToInt( ( lNewEndStep - lNewStartStep) / PickupStep );

		List<PickupSpawn> lNewSpawns = new List<PickupSpawn>( lNewSpawnsCount );
		PickUp.Type lType = PickUp.Type.Coin;

		while ( lNewStartStep < lNewEndStep ) {
			lNewSpawns.Add( new PickupSpawn( lType, lSelectedLane, lNewStartStep, PickupYOffset, GetPickUpXOffset(lType)));
			lNewStartStep += PickupStep;
			mAvalibeCoinsForSpawn--;
		}

		outConfiguration.result = SpawnResult.NormalSpawn;
		outConfiguration.lane = lSelectedLane;

		if ( lNewStartStep - lNewEndStep > 0.0f ) {
			outConfiguration.leftowerStep = lNewStartStep - lNewEndStep;
		} else {
			outConfiguration.leftowerStep = 0.0f;
		}

		outConfiguration.spawns = lNewSpawns.ToArray();
	}

	/// <summary>
	/// Lays coins that run up to an obstacle and over it, rising along the jump curve when the
	/// chosen lane needs a jump. The last slot of a jump line becomes a random pickup. A lane is
	/// excluded if it held the over-long previous run or is JumpBlocked, and the tile is skipped
	/// when no lane remains.
	/// </summary>
	private void SpawnObstacle( SpawnConfiguration iLastSpawnConfiguration, ref SpawnConfiguration outConfiguration ) {
		// Until the jump end is computed below, the approach ends at the obstacle start.
		float lNewEndStep = outConfiguration.tile.obstacleStartPoint;

		bool lNewGappedTooBig = outConfiguration.spawnedInPreviousSequence > MaximumSpawnInLineQuantity;

		bool[] lPossibleLanes = { true, true, true };

		if ( lNewGappedTooBig ) {
			lPossibleLanes[ (int)iLastSpawnConfiguration.lane ] = false;
		}

		// obstacleConfiguration is indexed by lane: 0 Left, 1 Middle, 2 Right.
		if ( outConfiguration.tile.obstacleConfiguration[ 0 ] == Tile.ObstacleConfiguration.JumpBlocked ) {
			lPossibleLanes[ 0 ] = false;
		}

		if ( outConfiguration.tile.obstacleConfiguration[ 1 ] == Tile.ObstacleConfiguration.JumpBlocked ) {
			lPossibleLanes[ 1 ] = false;
		}

		if ( outConfiguration.tile.obstacleConfiguration[ 2 ] == Tile.ObstacleConfiguration.JumpBlocked ) {
			lPossibleLanes[ 2 ] = false;
		}

		bool lHasValidLane = lPossibleLanes[ 0 ] || lPossibleLanes[ 1 ] || lPossibleLanes[ 2 ];

		if ( !lHasValidLane ) {
			outConfiguration.leftowerStep = 0.0f;
			outConfiguration.result = SpawnResult.TileSkipped;
			return;
		}

		// Redraws until it hits an allowed lane; the check above guarantees at least one.
		Func<PickupSpawn.Lane> lGetRngLane = () => {
			int rngLane;

			do {
				rngLane = UnityEngine.Random.Range( 0, 3 );
			} while ( !lPossibleLanes[ rngLane ] );

			return (PickupSpawn.Lane)rngLane;
		};

		PickupSpawn.Lane lSelectedLane;
		float lNewStartStep;

		if ( lNewGappedTooBig ) {
			// The obstacle must start beyond the switch gap, or there is no room for a lane
			// change.
			if ( lNewEndStep > MinimumLaneSwitchStep ) {
				lSelectedLane = lGetRngLane();
				lNewStartStep = MinimumLaneSwitchStep;
			} else {
				outConfiguration.leftowerStep = 0.0f;
				outConfiguration.result = SpawnResult.TileSkipped;
				return;
			}
		} else {
			if ( lNewEndStep > MinimumLaneSwitchStep ) {
				lSelectedLane = lGetRngLane();

				if ( iLastSpawnConfiguration.result != SpawnResult.TileSkipped && lSelectedLane != iLastSpawnConfiguration.lane ) {
					lNewStartStep = MinimumLaneSwitchStep;
				} else {
					lNewStartStep = iLastSpawnConfiguration.leftowerStep;
				}
			} else {
				// When the approach is too short for a switch, the previous lane and leftover
				// spacing continue.
				lSelectedLane = iLastSpawnConfiguration.lane;
				lNewStartStep = iLastSpawnConfiguration.leftowerStep;
			}
		}


		int lNewSpawnsCount = Mathf.CeilToInt( ( lNewEndStep - lNewStartStep) / PickupStep );

		// Too many approach coins move the start forward by the excess; e.g. obstacle at 6.0 from
		// 0 gives 18 coins, and a cut of 5 starts at 1.75.
		if ( lNewSpawnsCount > MaximumSpawnInLineQuantity ) {
			int lCutCoins = lNewSpawnsCount - MaximumSpawnInLineQuantity;
			float lCutLength = lCutCoins * PickupStep;

			lNewStartStep += lCutLength;
		}


		// Any obstacle other than Free or Slide in the chosen lane counts as a jump.
		bool lHasJump = outConfiguration.tile.obstacleConfiguration != null && outConfiguration.tile.obstacleConfiguration.Length == 3 && outConfiguration.tile.obstacleConfiguration[ (int)lSelectedLane ] != Tile.ObstacleConfiguration.Free && outConfiguration.tile.obstacleConfiguration[ (int)lSelectedLane ] != Tile.ObstacleConfiguration.Slide;

		float lJumpAnimationEnd;

		// With a jump, the line ends where the curve's last key ends past the obstacle start;
		// otherwise it ends 1.0 past it. Both are clamped to the rail.
		if ( lHasJump ) {
			lJumpAnimationEnd = outConfiguration.tile.obstacleStartPoint + mJumpingAnimationCurve[ mJumpingAnimationCurve.length - 1 ].time;
		} else {
			const float jDistanceAfterObsticle = 1.0f;
			lJumpAnimationEnd = outConfiguration.tile.obstacleStartPoint + jDistanceAfterObsticle;
		}

		lNewEndStep = Mathf.Clamp( lJumpAnimationEnd, 0, outConfiguration.rail.mLength);

		lNewSpawnsCount = Mathf.CeilToInt((lNewEndStep - lNewStartStep) / PickupStep);

		float lCurrentPosition = lNewStartStep;

		float lJumpStartingPosition = outConfiguration.tile.obstacleStartPoint;

		List<PickupSpawn> lNewSpawns = new List<PickupSpawn>( lNewSpawnsCount );

		bool lLastPickupSpawned = false;

		while ( lCurrentPosition < lNewEndStep ) {
			
			// Negative before the obstacle; the curve is evaluated at this distance.
			float lCurrentDistanceFromStart = lCurrentPosition - lJumpStartingPosition;

			float lYPositionOffset;

			if ( lHasJump ) {
				lYPositionOffset = mJumpingAnimationCurve.Evaluate( lCurrentDistanceFromStart );
			} else {
				lYPositionOffset = 0.0f;
			}

			PickUp.Type lType;

			// The slot whose next step would pass the end gets a random pickup. Any result but
			// SuperCoin is pushed one more step forward. The extra advance below then ends the
			// loop.
			if ( lHasJump && lCurrentPosition + PickupStep > lNewEndStep ) {
				lType = GetRandomPickUpType();
				
				if ( lType != PickUp.Type.SuperCoin ) {
					lCurrentPosition += PickupStep;
				}

				lLastPickupSpawned = true;
			} else {
				lType = PickUp.Type.Coin;
			}

			PickupSpawn lSpawn = new PickupSpawn( 
				lType, 
				lSelectedLane, 
				lCurrentPosition, 
				PickupYOffset + lYPositionOffset,
				GetPickUpXOffset(lType)
			);

			lNewSpawns.Add( lSpawn );

			lCurrentPosition += PickupStep;

			mAvalibeCoinsForSpawn--;
		}

		// Going back from the coin just before the final pickup, x offsets are multiplied by 0,
		// 0.25, 0.5, 0.75, 1, 1.25 and so on, rising by 0.25 per coin. The final pickup keeps its
		// own offset.
		if ( lLastPickupSpawned && lNewSpawns.Count > 1 ) {
			int shifter = 0;
			for ( int i = lNewSpawns.Count - 2; i >= 0; i-- ) {
				float multi = 1f - (( 4 - shifter ) * 0.25f);
				if ( multi < 0 ) {
					multi = 0;
				}

				lNewSpawns[ i ].xOffset *= multi;
				shifter++;
			}
		}

		outConfiguration.result = SpawnResult.ObstacleSpawn;
		outConfiguration.lane = lSelectedLane;

		// Same leftover rule as the other routines, measured from the clamped end.
		if ( lCurrentPosition - lNewEndStep > 0.0f ) {
			outConfiguration.leftowerStep = lCurrentPosition - lNewEndStep;
		} else {
			outConfiguration.leftowerStep = 0.0f;
		}

		outConfiguration.spawns = lNewSpawns.ToArray();
	}

	/// <summary>
	/// For adding random offsets to certain pickups
	/// </summary>
	private float GetPickUpXOffset(PickUp.Type iType) {
		// Coins and super coins get random jitter within ±0.035; gems, boosts and TypeCount get a
		// fixed −0.01; any other type gets 0.
		switch (iType) {
		
			case PickUp.Type.Coin:
			case PickUp.Type.SuperCoin:
				return UnityEngine.Random.Range(-0.035f, 0.035f);

			case PickUp.Type.Gem:
			case PickUp.Type.CoinEnchanter:
			case PickUp.Type.Magnet:
			case PickUp.Type.Shield:
			case PickUp.Type.ScoreBoost:
			case PickUp.Type.TypeCount:
				return -0.01f;		
			default:		
				return 0.0f;
		}
	}

	/// <summary>
	/// The gem check runs first: a one-in-three chance once GemDropTime has passed since the last
	/// gem. Otherwise the result is Coin when no boosts are allowed or BoostDropTime has not
	/// passed. A single allowed boost alternates with Coin, and the boost timer restarts on both
	/// outcomes. With several boosts, one is drawn at random, excluding the last one given.
	/// </summary>
	private PickUp.Type GetRandomPickUpType() {
		if ( UnityEngine.Random.Range( 0, 3 ) == 0 && ( Time.time - mGemSpawnTimestamp ) >= GameConfig.GemDropTime ) {
			mGemSpawnTimestamp = Time.time;

			return PickUp.Type.Gem;
		}

		if ( mPossiblePickUpTypes.Length == 0 ) {
			return PickUp.Type.Coin;
		}

		if ( ( Time.time - mBoostSpawnTimestamp ) < GameConfig.BoostDropTime ) {
			return PickUp.Type.Coin;
		}

		if ( mPossiblePickUpTypes.Length == 1 ) {
			mBoostSpawnTimestamp = Time.time;
			PickUp.Type lType = (PickUp.Type)mPossiblePickUpTypes[ 0 ];

			if ( mLastBoostSpawnType == lType ) {
				mLastBoostSpawnType = PickUp.Type.Coin;
				return PickUp.Type.Coin;
			}

			mLastBoostSpawnType = lType;

			return lType;
		}

		PickUp.Type lRandomPickType;
		
		// Each type is added at most once, so with two or more entries a different type exists and
		// the loop ends.
		do {
			lRandomPickType = (PickUp.Type)mPossiblePickUpTypes[UnityEngine.Random.Range( 0, mPossiblePickUpTypes.Length )];
		} while ( mLastBoostSpawnType == lRandomPickType );

		mBoostSpawnTimestamp = Time.time;
		mLastBoostSpawnType = lRandomPickType;

		return lRandomPickType;
	}

	/// <summary>
	/// Places one milestone bag in the middle lane, 0.4 before the tile's midpoint, with an x
	/// offset drawn as for a SuperCoin. Result TileSkipped keeps the next rail from continuing a
	/// run count, and the leftover stays 0.
	/// </summary>
	private void SpawnMileStone( SpawnConfiguration iLastSpawnConfiguration, ref SpawnConfiguration outConfiguration ) {
		List<PickupSpawn> lNewSpawns = new List<PickupSpawn>( 1 );

		lNewSpawns.Add( new PickupSpawn( PickUp.Type.MilestoneBag, PickupSpawn.Lane.Middle, outConfiguration.tile.length * 0.5f - 0.4f, PickupYOffset, GetPickUpXOffset(PickUp.Type.SuperCoin)));

		outConfiguration.result = SpawnResult.TileSkipped;
		outConfiguration.lane = PickupSpawn.Lane.Middle;

		outConfiguration.spawns = lNewSpawns.ToArray();
	}

	/// <summary>
	/// Picks one of the two other lanes: excluding Left gives Middle or Right, Middle gives Left or
	/// Right, and Right gives Left or Middle.
	/// </summary>
	private PickupSpawn.Lane GetRandomLane( PickupSpawn.Lane iExclusion ) {
		int exclusion = (int)iExclusion;

		int left = exclusion != (int)PickupSpawn.Lane.Left ? 0 : 1;
		int right = left != 1 && iExclusion != PickupSpawn.Lane.Middle ? 1 : 2;

		int result = 0 == UnityEngine.Random.Range(0, 2) ? left : right;

		return (PickupSpawn.Lane)result;
	}

	private PickupSpawn.Lane GetRandomLane () {
		return (PickupSpawn.Lane)UnityEngine.Random.Range(0,3);
	}

	/// <summary>
	/// The outcome of one DesignSpawns call, read by the next call. leftowerStep is the start
	/// offset for the next rail. spawnedInPreviousSequence counts coins already in the current lane
	/// run before this rail.
	/// </summary>
	private class SpawnConfiguration {
		public Tile tile;
		public BezierCurve rail;
		public float leftowerStep;
		public PickupSpawn[] spawns;
		public PickupSpawn.Lane lane;
		public SpawnResult result;
		public int spawnedInPreviousSequence;

		public SpawnConfiguration( Tile iTile, BezierCurve iRail) {
			tile = iTile;
			rail = iRail;
		}
	}

	/// <summary>
	/// TurnStartSpawn routes the next call to SpawnTurnEnd, ObstacleSpawn forces a lane change in
	/// SpawnClean, and TileSkipped breaks run counting.
	/// </summary>
	private enum SpawnResult {
		TileSkipped,
		NormalSpawn,
		ObstacleSpawn,
		TurnStartSpawn
	}
}
