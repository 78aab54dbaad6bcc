/*
 * Accumulates per-session path totals: RecordTile adds each tile's length to the total and
 * current-tileset distances, and setting activeTileSet to a new name resets the tileset distance
 * and bumps that set's loop count. The headstart is fixed once from the session config.
 */
using System.Collections.Generic;

public class SessionPathStats
{
	// Constructor
	public SessionPathStats(SessionConfig iSessionConfig)
	{
		mHeadstart = GetHeadstart(iSessionConfig);
	}

	// Fields
	private int mTotalTiles = 0;
	private float mTotalDistance = 0;
	private float mTilesetDistance = 0;
	private float mHeadstart = 0;
	public string mActiveTileSet;

	public int totalMaileStones = 0;
	public float lastMilestoneGeneratedTimestamp = 0;
	private Dictionary<string, int> mSetsLoopCount = new Dictionary<string, int>();

	// Properties
	public float totalDistance { get { return mTotalDistance; } }
	public float tilesetDistance { get { return mTilesetDistance; } }
	public string activeTileSet
	{
		get
		{
			return mActiveTileSet;
		}
		set
		{
			// Assigning the current name again changes nothing, so the loop count grows only on an
			// actual switch; the first switch to a name gives it a count of 1.
			if (value.Equals(mActiveTileSet))
			{
				return;
			}

			mActiveTileSet = value;

			mTilesetDistance = 0f;

			if (!mSetsLoopCount.ContainsKey(mActiveTileSet))
			{
				mSetsLoopCount.Add(mActiveTileSet, 0);
			}

			mSetsLoopCount[mActiveTileSet]++;
		}
	}

	public float headstart { get { return mHeadstart; } }

	// Methods
	public void RecordTile(Tile iTile)
	{
		mTotalTiles++;
		mTotalDistance += iTile.length;
		mTilesetDistance += iTile.length;
	}

	public int GetSetLoopCount(string iSetName)
	{
		if (!mSetsLoopCount.ContainsKey(iSetName))
		{
			// Sets never entered report 0.
			return 0;
		}
		
		return mSetsLoopCount[iSetName];
	}

	private float GetHeadstart(SessionConfig iSessionConfig)
	{
		// Can have only one ability
		if (iSessionConfig.GetHasAbility(DefaultStats.Ability.StartRunFrom3000))
		{
			// Checks run in this order and the first ability found decides, so 1500 wins over 750
			// and 250; none gives 0.
			return 1500f;
		}
		else if (iSessionConfig.GetHasAbility(DefaultStats.Ability.StartRunFrom1500))
		{
			return 750f;
		}
		else if (iSessionConfig.GetHasAbility(DefaultStats.Ability.StartRunFrom500))
		{
			return 250f;
		}

		return 0;
	}
}
