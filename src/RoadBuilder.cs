/*
 * Drives an endless road: each Update builds tiles from PathDesigner until the runner's avatar is
 * far enough from the build head, releases tiles that fall behind, and ticks the rest, all held in
 * a 25-entry QueueTilePath. A turn tile stops building: BuildTile adds it on its main rail, then a
 * duplicate entry holding a randomly picked turn rail, and marks a turn pending. While pending,
 * GetTile blocks the duplicate's index; GetTurnTile or ContinueBuildingRoadAfterTurn settle the
 * direction, swapping the duplicate through ReconstructTurn if needed, move the build head to the
 * end of the chosen rail and clear the turn so building resumes.
 */
using System.Linq;
using UnityEngine;

public class RoadBuilder
{
	public delegate void ReleaseMenuEnviromentHandler(Tile iTile);
	public delegate void PathHeadCutHandler(RailTurn iTurn);
	public delegate void TileBuildHandler(Tile iTile, BezierCurve iRail, PickupSpawn[] iSpawns, int iIndex);

	public event TileBuildHandler TileBuilded;
	public event PathHeadCutHandler PathHeadCuted;

	public enum RailTurn
	{
		None,
		Left,
		Right,
		Any,
	}

	public enum TileRequestResult
	{
		Ok,
		PathNotBuilt,
		TileAlreadyReleased,
		TurnPendingBlock
	}

	// Constant
	private const float BuildSqrDistance = 270f;
	/// <summary>
	/// A tile is released once its end point has a runner-local x below this value.
	/// </summary>
	private const float ReleaseDistance = -10;
	private const int TilePathSize = 25;

	// Fields
	private readonly RoadRunner mRunnerController;
	private readonly QueueTilePath mTilePath;
	private readonly PathDesigner mPathDesigner;
	private readonly ReleaseMenuEnviromentHandler ReleaseMenuEnviroment;

	// Logic
	public RoadBuilder(RoadRunner iRunnerController, ReleaseMenuEnviromentHandler iReleaseMenuEnviromentHandler, PathDesigner iPathDesigner)
	{
		mPathDesigner = iPathDesigner;
		mRunnerController = iRunnerController;
		ReleaseMenuEnviroment = iReleaseMenuEnviromentHandler;
		// Entries leaving the queue come back through ReleaseTile below.
		mTilePath = new QueueTilePath(TilePathSize, ReleaseTile);
	}

	public string nextPendingTileset { get; private set; }
	public string activeTileset { get { return mPathDesigner.activeTileSet; } }
	
	// Turn fields
	public bool turnPending { get; private set; }
	public bool leftTurnAvalible { get; private set; }		
	public bool rightTurnAvalible { get; private set; }		
	public Vector3 leftTurnPosition { get; private set; }	
	public Vector3 rightTurnPosition { get; private set; }	
	public BezierCurve leftTurnRail { get; private set; }	
	public BezierCurve rightTurnRail { get; private set; }
	public Tile turnTile { get; private set; }
	/// <summary>
	/// Logical index of the duplicate entry, one past the turn tile itself, which sits at
	/// turnTileIndex - 1.
	/// </summary>
	public int turnTileIndex { get; private set; }
	/// <summary>
	/// Which turn rail the duplicate currently holds; None when no turn is pending or the turn tile
	/// had no turn rails.
	/// </summary>
	public RailTurn pathContinuedWithTurn { get; private set; }
	
	public int pathHeadIndex { get { return mTilePath.headIndex; } }
	
	public void InitializePath(Tile iStartTile = null)
	{
		ClearPath();
		if (iStartTile != null) AddTileToPath(iStartTile, iStartTile.mainRail);
		// BuildTile goes through the designer, so one designed tile always follows the optional
		// start tile.
		BuildTile();
	}

	public void Update(float iDeltaTime)
	{
		UpdatePath(iDeltaTime);
	}

	public void Shutdown()
	{
		ClearPath();
	}

	public int GetSetLoopCount(string iLocation)
	{
		return mPathDesigner.GetSetLoopCount(iLocation);
	}
	
	public TileRequestResult GetTile(int iTileIndex, out BezierCurve outRail, out Tile outTile, out PickupSpawn[] outPickupSpawns)
	{
		outRail = null;
		outTile = null;
		outPickupSpawns = null;

		// Checks run in order: an index past the head is not built yet, then a null from the queue
		// means it has aged out of the window.
		if (mTilePath.headIndex < iTileIndex)
		{
			return TileRequestResult.PathNotBuilt;
		}

		QueueTilePath.TileRailPair _pair = mTilePath.GetTile(iTileIndex);

		if (_pair == null)
		{
			return TileRequestResult.TileAlreadyReleased;
		}

		outRail = _pair.rail;
		outTile = _pair.tile;
		outPickupSpawns = _pair.pickupSpawns;

		// The out values are already filled, so a caller getting TurnPendingBlock still sees the
		// duplicate entry's tile and rail.
		if (turnPending)
		{
			if (turnTileIndex == iTileIndex)
			{
				return TileRequestResult.TurnPendingBlock;
			}
		}

		return TileRequestResult.Ok;
	}

	public TileRequestResult GetTile(int iTileIndex, out BezierCurve outRail, out Tile outTile)
	{
		return GetTile(iTileIndex, out outRail, out outTile, out _);
	}

	public TileRequestResult GetTilePair(int iTileIndex, out QueueTilePath.TileRailPair outPair)
	{
		outPair = null;

		if (mTilePath.headIndex < iTileIndex)
		{
			return TileRequestResult.PathNotBuilt;
		}

		outPair = mTilePath.GetTile(iTileIndex);

		if (outPair == null)
		{
			return TileRequestResult.TileAlreadyReleased;
		}

		if (turnPending)
		{
			if (turnTileIndex == iTileIndex)
			{
				return TileRequestResult.TurnPendingBlock;
			}
		}

		return TileRequestResult.Ok;
	}

	public TileRequestResult GetTurnTile(RailTurn iTurnIntention, out BezierCurve outRail, out Tile outTile)
	{
		outRail = null;
		outTile = null;

		if (!turnPending)
		{
			Debug.LogError("PathController: Request for turn tile while no turn pending.");
			return TileRequestResult.TurnPendingBlock;
		}

		if (iTurnIntention == RailTurn.Left && !leftTurnAvalible)
		{
			Debug.LogError("PathController: Request for turn left while there is no turn available.");
			return TileRequestResult.TurnPendingBlock;
		}

		if (iTurnIntention == RailTurn.Right && !rightTurnAvalible)
		{
			Debug.LogError("PathController: Request for turn right while there is no turn available.");
			return TileRequestResult.TurnPendingBlock;
		}

		// Reconstruct path if needed
		if (iTurnIntention != pathContinuedWithTurn)
		{
			ReconstructTurn(iTurnIntention);
		}

		// Override build position and angle
		float _angle;
		// After any reconstruct pathContinuedWithTurn equals the intention, so the end point and
		// angle of that turn rail, transformed by the turn tile, become where the next tile is
		// built.
		Vector3 _position = pathContinuedWithTurn == RailTurn.Left ?
							turnTile.TransformRail(leftTurnRail, leftTurnRail.mLength, out _angle) :
							turnTile.TransformRail(rightTurnRail, rightTurnRail.mLength, out _angle);
		mTilePath.OverrideBuildPosition(_position, _angle);

		// Release everything up to turn tile because it will be replaced with duplicate.
		QueueTilePath.TileRailPair _pair = mTilePath.GetTile(turnTileIndex);

		if (_pair == null)
		{
			Debug.LogError("PathController: Unable to get turn tile. Something gone wrong.");
			return TileRequestResult.TurnPendingBlock;
		}

		outRail = _pair.rail;
		outTile = _pair.tile;

		// Releases indices below turnTileIndex - 1, so both the turn tile and its duplicate stay
		// on the path.
		mTilePath.ReleasTilesUpToIndex(turnTileIndex - 1);

		// Clear turn data
		ClearTurnData();

		// Return requested tile
		return TileRequestResult.Ok;
	}

	/// <summary>
	/// If the path is empty the oldest index is one past the head, GetTile answers PathNotBuilt and
	/// the returned tile is null.
	/// </summary>
	public Tile GetOldestAvalibeTile(out int outIndex, out BezierCurve outRail)
	{
		Tile _tile;
		int _index = mTilePath.GetOldestTileIndex();

		GetTile(_index, out outRail, out _tile);

		outIndex = _index;
		return _tile;
	}

	/// <summary>
	/// Unlike GetTurnTile this does not check turnPending and hands back no tile.
	/// </summary>
	public void ContinueBuildingRoadAfterTurn(RailTurn iTurn)
	{
		if (iTurn == RailTurn.Left && !leftTurnAvalible)
		{
			Debug.LogError("RoadController: Turn request of unavalible turn (left).");
			return;
		}

		if (iTurn == RailTurn.Right && !rightTurnAvalible)
		{
			Debug.LogError("RoadController: Turn request of unavalible turn (right).");
			return;
		}

		// Reconstruct path if needed
		if (iTurn != pathContinuedWithTurn)
		{
			ReconstructTurn(iTurn);
		}

		// Override build position and angle
		float _angle;
		Vector3 _position = iTurn == RailTurn.Left ?
							turnTile.TransformRail(leftTurnRail, leftTurnRail.mLength, out _angle) :
							turnTile.TransformRail(rightTurnRail, rightTurnRail.mLength, out _angle);
		mTilePath.OverrideBuildPosition(_position, _angle);

		// Releases indices below turnTileIndex, which includes the original turn tile entry; its
		// Tile is still held by the duplicate, so the queue does not pass it to ReleaseTile.
		mTilePath.ReleasTilesUpToIndex(turnTileIndex);

		// Clear turn data
		ClearTurnData();
	}

	public void GetTileAtDistanceFrom(int iFromTileIndex, BezierCurve iFromRail, float iFromLength, float iDistance, out Tile outTile, out BezierCurve outRail, out float outDistance, out int outIndex, out bool outSampleOutOfBounds)
	{
		int _index = iFromTileIndex;
		// Distance is counted from the start of the source tile, so iFromLength is the offset
		// already covered on it.
		float _distanceLeft = iDistance + iFromLength;

		while (_distanceLeft > 0)
		{
			QueueTilePath.TileRailPair _pair = mTilePath.GetTile(_index);
			if (_pair == null)
			{
				break;
			}

			float _length = _pair.rail.mLength;

			// While a turn is pending the turn tile only counts up to where the chosen turn rail
			// branches off its main rail.
			if (turnPending && turnTileIndex - 1 == _index)
			{
				_length = pathContinuedWithTurn == RailTurn.Left ? _pair.tile.leftTurnIntersectionLength : _pair.tile.rightTurnIntersectionLength;
			}

			// Example: from tile 5 at length 2 asking 10 ahead gives 12; if tile 5 is 8 long, 4
			// remain, and a tile 6 of length 6 returns tile 6 at distance 4.
			if (_length >= _distanceLeft)
			{
				// We are inside requested tile!
				outTile = _pair.tile;
				outRail = _pair.rail;
				outDistance = _distanceLeft;
				outIndex = _index;
				outSampleOutOfBounds = false;
				return;
			}

			_distanceLeft -= _length;
			_index++;

			// Index should never be much greater than tile path head index.
			if (_index > mTilePath.headIndex)
			{
				outTile = _pair.tile;
				outRail = _pair.rail;
				outDistance = _length;
				outIndex = _index;
				outSampleOutOfBounds = true;
				return;
			}
		}

		// Fallback when the requested tile is no longer on the path.
		QueueTilePath.TileRailPair _checkPair = mTilePath.GetTile(iFromTileIndex);

		if (_checkPair == null)
		{
			// The source tile was already released (e.g. while the path is reset).
			// Each tile has guaranteed at least one rail (Main rail).
			outSampleOutOfBounds = true;
			// Falls back to the oldest tile still held, at the end of its main rail.
			outTile = mTilePath.GetTile(mTilePath.GetOldestTileIndex()).tile;
			outRail = outTile.mainRail;
			outDistance = outTile.length;
			outIndex = iFromTileIndex;
		}
		else
		{
			outSampleOutOfBounds = false;
			outTile = mTilePath.GetTile(iFromTileIndex).tile;
			outRail = outTile.mainRail;
			outDistance = outTile.length;
			outIndex = iFromTileIndex;
		}
	}

	// Turn logic
	private void ClearTurnData()
	{
		turnPending = false;
		turnTile = null;
		leftTurnAvalible = false;
		rightTurnAvalible = false;
		leftTurnPosition = Vector3.zero;
		rightTurnPosition = Vector3.zero;
		leftTurnRail = null;
		rightTurnRail = null;
		turnTileIndex = 0;
		pathContinuedWithTurn = RailTurn.None;
	}

	/// <summary>
	/// Returns false only when a turn is pending, which stops the build loop in UpdatePath.
	/// </summary>
	private bool BuildTile()
	{
		if (turnPending)
		{
			Debug.LogError("RoadController: Unexpected request to build new tile while turn is pending.");
			return false;
		}

		PathDesigner.DesignIdInstructions _design = mPathDesigner.GetNextDesignInstruction();
		Tile _tile = TilePool.GetTile(_design.Id);

		_tile.instructions = _design.Instructions;

		ChangeTilesetInstruction _changeTilesetInstruction = _design.Instructions != null ? _design.Instructions.FirstOrDefault(_inst => { return _inst.type == Instruction.Type.ChangeTilesetInstruction; }) as ChangeTilesetInstruction : null;
		if (_changeTilesetInstruction != null)
		{
			// Theoretically new tileset could be already set as activeTileSet
			// then we have to postpone set to ensure enviroment change at right tile.
			nextPendingTileset = _changeTilesetInstruction.TilesetName;
		}

		if (_tile.type != Tile.TileType.Turn)
		{
			AddTileToPath(_tile, _tile.mainRail);
		}
		else
		{
			// Designe turn!
			RailTurn _turnDirection = RailTurn.None;

			if (_tile.turnLeftRail != null && _tile.turnRightRail != null)
			{
				// Random.Range with integer bounds excludes the upper bound, so this yields 0 or
				// 1.
				int _dir = Random.Range(0, 2);
				_turnDirection = _dir == 0 ? RailTurn.Left : RailTurn.Right;
			}
			else if (_tile.turnLeftRail != null)
			{
				_turnDirection = RailTurn.Left;
			}
			else if (_tile.turnRightRail != null)
			{
				_turnDirection = RailTurn.Right;
			}

			// The turn tile is laid on its main rail, moving the build head to that rail's end;
			// the turn direction only shapes its spawns.
			AddTurnTileToPath(_tile, _tile.mainRail, _turnDirection);

			if (_tile.turnLeftRail != null)
			{
				leftTurnAvalible = true;

				float _angle;
				leftTurnPosition = _tile.GetRailPoint(Tile.RailType.Main, _tile.leftTurnIntersectionLength, out _angle);
				leftTurnRail = _tile.turnLeftRail;
			}

			if (_tile.turnRightRail != null)
			{
				rightTurnAvalible = true;

				float _angle;
				rightTurnPosition = _tile.GetRailPoint(Tile.RailType.Main, _tile.rightTurnIntersectionLength, out _angle);
				rightTurnRail = _tile.turnRightRail;
			}

			// Wait untill it has to be desided which path could be progressed.
			turnPending = true;
			turnTile = _tile;
			// headIndex now points at the turn tile, so turnTileIndex is the next index, which the
			// duplicate below takes.
			turnTileIndex = mTilePath.headIndex + 1;
			pathContinuedWithTurn = _turnDirection;

			// With no turn rails the direction stays None and no duplicate is added, yet the turn
			// still stays pending.
			if (pathContinuedWithTurn == RailTurn.Left)
			{
				AddDuplicateTileToPath(_tile, leftTurnRail);
			}
			else if (pathContinuedWithTurn == RailTurn.Right)
			{
				AddDuplicateTileToPath(_tile, rightTurnRail);
			}
		}

		return true;
	}

	/// <summary>
	/// The three add helpers differ only in the turn passed to DesignSpawns and in whether the
	/// queue moves the build head; each raises TileBuilded with the new head index.
	/// </summary>
	private void AddTileToPath(Tile iTile, BezierCurve iRail)
	{
		PickupSpawn[] _spawns = mPathDesigner.DesignSpawns(iTile, iRail, RailTurn.None);
		mTilePath.Add(iTile, iRail, _spawns);

		if (TileBuilded != null)
		{
			TileBuilded(iTile, iRail, _spawns, mTilePath.headIndex);
		}
	}

	private void AddTurnTileToPath(Tile iTile, BezierCurve iRail, RailTurn iTurn)
	{
		PickupSpawn[] _spawns = mPathDesigner.DesignSpawns(iTile, iRail, iTurn);
		mTilePath.Add(iTile, iRail, _spawns);

		if (TileBuilded != null)
		{
			TileBuilded(iTile, iRail, _spawns, mTilePath.headIndex);
		}
	}

	private void AddDuplicateTileToPath(Tile iTile, BezierCurve iRail)
	{
		PickupSpawn[] _spawns = mPathDesigner.DesignSpawns(iTile, iRail, RailTurn.None);
		mTilePath.AddDuplicate(iTile, iRail, _spawns);

		if (TileBuilded != null)
		{
			TileBuilded(iTile, iRail, _spawns, mTilePath.headIndex);
		}
	}

	private void ReleaseTile(QueueTilePath.TileRailPair iTileRailPair)
	{		
		if (iTileRailPair.tile.type == Tile.TileType.MenuEnviroment)
		{
			// Without the handler the menu tile is logged and left unreleased.
			if (ReleaseMenuEnviroment == null)
			{
				Debug.LogError("PathController: Unable to release Menu enviroment - handler is missing!");
				return;
			}
			
			ReleaseMenuEnviroment(iTileRailPair.tile);
		}
		else
		{
			// onRelease runs before the tile goes back to the pool.
			iTileRailPair.tile.onRelease();
			TilePool.ReturnTile(iTileRailPair.tile);
		}
	}
	
	
	// Update
	private void UpdatePath(float iDeltaTime)
	{
		// Build tiles
		while (!turnPending && (mRunnerController.avatarPosition - mTilePath.headPosition).sqrMagnitude < BuildSqrDistance)
		{
			if (!BuildTile()) break;
		}

		// Release tiles
		while (mRunnerController.InverseTransformPoint(mTilePath.oldestHeadPosition).x < ReleaseDistance)
		{
			// ReleaseOldestTile refuses to release the newest entry, which ends this loop.
			if (!mTilePath.ReleaseOldestTile()) break;
		}

		// Update tiles
		mTilePath.UpdateTiles(iDeltaTime);
	}

	private void ClearPath()
	{
		ClearTurnData();
		mTilePath.Reset();
	}

	private void ReconstructTurn(RailTurn iTurnIntention)
	{
		// The head entry is the duplicate, whose tile is also at the turn tile's index, so
		// dropping it without a release keeps the instance alive; the new duplicate then takes the
		// same index.
		mTilePath.CutHead();

		if (iTurnIntention == RailTurn.Left)
		{
			AddDuplicateTileToPath(turnTile, leftTurnRail);
		}
		else if (iTurnIntention == RailTurn.Right)
		{
			AddDuplicateTileToPath(turnTile, rightTurnRail);
		}

		pathContinuedWithTurn = iTurnIntention;

		// Listeners learn the direction the duplicate now holds.
		if (PathHeadCuted != null)
		{
			PathHeadCuted(pathContinuedWithTurn);
		}
	}
}
