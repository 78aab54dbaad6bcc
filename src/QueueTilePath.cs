/*
 * Keeps a fixed-size window of placed tiles, newest in slot 0 and oldest at the highest occupied
 * slot, while mHeadIndex counts every entry added since Reset so callers address tiles by a
 * growing logical index. Add places a tile at the build head and advances the head past it;
 * AddDuplicate stores another rail of an already placed tile without moving the head. Releasing
 * hands an entry to the owner's callback only when no other slot still holds the same tile
 * instance.
 */
using System.Linq;
using UnityEngine;

public class QueueTilePath
{
	public delegate void OverflowHandler(TileRailPair iTile);
	public class TileRailPair
	{
		public readonly Tile tile;
		public readonly BezierCurve rail;
		public readonly PickupSpawn[] pickupSpawns;
		public int nextSpawnIndex;

		public TileRailPair(Tile iTile, BezierCurve iRail, PickupSpawn[] iPickupSpawns)
		{
			tile = iTile;
			rail = iRail;
			pickupSpawns = iPickupSpawns;
		}
	}

	
	// Fields and properties
	private readonly TileRailPair[] mTiles;
	private readonly OverflowHandler ReleaseCallBack;
	/// <summary>
	/// Count of entries added since Reset; logical index L lives in slot mHeadIndex - L - 1.
	/// </summary>
	private int mHeadIndex;
	private Vector3 mHeadPosition;
	private float mHeadAngle;
	private Vector3 mOldestHeadPosition;

	
	// Constructor
	public QueueTilePath(int iSize, OverflowHandler iReleaseHandler)
	{
		mTiles = new TileRailPair[iSize];
		ReleaseCallBack = iReleaseHandler;
	}

	// Tile path
	public int headIndex { get { return mHeadIndex - 1; } }
	public Vector3 headPosition { get { return mHeadPosition; } }
	public Vector3 oldestHeadPosition { get { return mOldestHeadPosition; } }


	// Tile path interface
	public void UpdateTiles(float iDeltaTime)
	{
		foreach (TileRailPair _pair in mTiles)
		{
			if (_pair != null && _pair.tile != null)
			{
				_pair.tile.TileUpdate(iDeltaTime);
			}
		}
	}

	public void Add(Tile iTile, BezierCurve iRail, PickupSpawn[] iPickupSpawns)
	{
		// Release overflow if path overflows.
		if (mTiles[mTiles.Length - 1] != null)
		{
			ReleaseTile(mTiles.Length - 1);
		}

		// Shift array
		System.Array.Copy(mTiles, 0, mTiles, 1, mTiles.Length - 1);
		mTiles[0] = new TileRailPair(iTile, iRail, iPickupSpawns);

		// Head tile built
		iTile.position = mHeadPosition;
		iTile.rotation = new Vector3(0, mHeadAngle, 0);
		// The tile gets mHeadIndex before the increment below, which equals headIndex once Add
		// returns.
		iTile.onPathPlacement(mHeadIndex);

		// Update head.
		mHeadPosition = iTile.GetTileEndPosition(out mHeadAngle);
		mOldestHeadPosition = GetOldestHeadPosition();
		mHeadIndex++;
	}

	public void AddDuplicate(Tile iTile, BezierCurve iRail, PickupSpawn[] iPickupSpawns)
	{
		// Release overflow if path overflows.
		if (mTiles[mTiles.Length - 1] != null)
		{
			ReleaseTile(mTiles.Length - 1);
		}

		// Shift array
		System.Array.Copy(mTiles, 0, mTiles, 1, mTiles.Length - 1);
		mTiles[0] = new TileRailPair(iTile, iRail, iPickupSpawns);

		// No tile head updates
		mHeadIndex++;
	}

	public TileRailPair GetTile(int iIndex)
	{
		// Example: after 10 adds mHeadIndex is 10, so index 9 maps to slot 0 and index 0 to slot
		// 9; indices older than the array length return null as already released.
		int _arrIndex = mHeadIndex - iIndex - 1;
		if (_arrIndex < 0)
		{
			if (Application.isEditor) Debug.LogWarning("Tile Path: Tile request of not yet build index.");
			return null;
		}

		if (_arrIndex >= mTiles.Length)
		{
			return null;
		}

		return mTiles[_arrIndex];
	}

	public int GetOldestTileIndex()
	{
		for (int _i = mTiles.Length - 1; _i >= 0; _i--)
		{
			if (mTiles[_i] != null)
			{
				return mHeadIndex - _i - 1;
			}
		}

		// With every slot empty this returns one past the head, which GetTile treats as not yet
		// built.
		return mHeadIndex;
	}

	public bool ReleaseOldestTile()
	{
		for (int _i = mTiles.Length - 1; _i >= 0; _i--)
		{
			if (mTiles[_i] != null)
			{
				// The newest entry is never released this way, so the path keeps at least one
				// tile.
				if (_i == 0)
				{
					return false;
				}
				else
				{
					ReleaseTile(_i);
					mOldestHeadPosition = GetOldestHeadPosition();
					return true;
				}
			}
		}

		return false;
	}

	public void OverrideBuildPosition(Vector3 iPosition, float iAngle)
	{
		mHeadPosition = iPosition;
		mHeadAngle = iAngle;
	}
	
	public void ReleasTilesUpToIndex(int iIndex)
	{
		for (int _i = 0; _i < mTiles.Length; _i++)
		{
			// Releases every entry whose logical index is below iIndex and keeps iIndex itself;
			// with mHeadIndex 10 and iIndex 7 the threshold is slot 2, so slots 3 and up (indices
			// 6 and older) go.
			int _tileIndex = mHeadIndex - iIndex - 1;

			if (_tileIndex < _i)
			{
				if (mTiles[_i] != null)
				{
					ReleaseTile(_i);
				}
			}
		}
	}

	public void Reset()
	{
		for (int _i = mTiles.Length - 1; _i >= 0; _i--)
		{
			if (mTiles[_i] != null)
			{
				ReleaseTile(_i);
			}
		}

		mHeadIndex = 0;
		mHeadAngle = 0;
		mHeadPosition = Vector3.zero;
		mOldestHeadPosition = Vector3.zero;
	}
	
	private void ReleaseTile(int iArrayIndex)
	{
		TileRailPair _tileRailPair = mTiles[iArrayIndex];

		mTiles[iArrayIndex] = null;

		// Do not release tile instance if it was duplicated (in case of turns)
		bool _isTrueOverflow = mTiles.FirstOrDefault(_pair => { return _pair != null && _pair.tile == _tileRailPair.tile; }) == null;

		if (_isTrueOverflow)
		{
			ReleaseCallBack(_tileRailPair);
		}
	}
	
	public void CutHead()
	{
		// Drops the newest entry by shifting toward slot 0 without calling the release callback,
		// which suits removing a duplicate whose tile still sits in slot 1.
		System.Array.Copy(mTiles, 1, mTiles, 0, mTiles.Length - 1);
		mHeadIndex--;
	}

	private Vector3 GetOldestHeadPosition()
	{
		// With no entries the build head itself is used.
		for (int _i = mTiles.Length - 1; _i >= 0; _i--)
		{
			if (mTiles[_i] != null)
			{
				return mTiles[_i].tile.tileEndPosition();
			}
		}

		return mHeadPosition;
	}
}
