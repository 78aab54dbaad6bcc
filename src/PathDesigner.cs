/*
 * Builds the running path as a FIFO queue of tile Ids, each with optional instructions, and hands
 * them out one at a time through GetNextDesignInstruction. When the queue runs dry, DesignPath
 * refills it with one block. Which block it builds depends, in order, on the debug sequence
 * option, then any tutorial override, then a due tileset change, then a due milestone, and
 * otherwise a basic path. InitializeSession must run before any tile is pulled, because it creates
 * the SessionPathStats that holds the active tileset and distances and records every queued tile.
 * mLastSpawnedTileID is shared by the two random pickers to avoid repeating the previous tile of
 * each type, and pickup placement is passed on to PickUpDesigner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PathDesigner
{
    /// <summary>
    /// One queued path entry. Instructions stays null for plain tiles and carries a
    /// ChangeTilesetInstruction, MileStonePickup or NoPickups where a block needs one.
    /// </summary>
    public struct DesignIdInstructions
    {
        public int Id;
        public Instruction[] Instructions;
    }

    public enum DesignerMode
    {
        Release,
        Debug,
        /// <summary>
        /// EnumCount follows the real modes, so its integer value equals their count.
        /// </summary>
        EnumCount
    }

    /// <summary>
    /// Catalog key of the menu tileset. It is never picked as the initial set or as a transition
    /// target, and it blocks tileset changes while it is active.
    /// </summary>
    public const string MenuSetName = "Menu Enviroment";

    /// <summary>
    /// Milestone n+1 becomes due once totalDistance reaches (n+1) * 200; for example, after 2
    /// milestones the next one needs 600.
    /// </summary>
    private const int DistancePerMilestone = 200;
    /// <summary>
    /// Compared against tilesetDistance in IsShouldChangeTilesets.
    /// </summary>
    private const int DistancePerTilesetChange = 150;

    /// <summary>
    /// The 6 is only the starting capacity; the queue grows as blocks of up to ten tiles are added.
    /// </summary>
    readonly Queue<DesignIdInstructions> mPathQueue = new Queue<DesignIdInstructions>(6);

    readonly TileCatalog mTileCatalog;
    readonly PickUpDesigner mPickUpDesigner;
    readonly PathDesignerOptions mLoadedOptions;

    /// <summary>
    /// The last Id returned by the non-repeat pickers for each tile type, indexed by the type cast
    /// to int. Every slot starts at -1.
    /// </summary>
    int[] mLastSpawnedTileID;
    /// <summary>
    /// Created in InitializeSession and set to null in Shutdown; activeTileSet reads and writes
    /// through it.
    /// </summary>
    SessionPathStats mActivePathStats;

    DesignerMode mMode;
    SessionConfig mSessionConfig;
    SessionStats mSessionStats;

    public string activeTileSet
    {
        get
        {
            return mActivePathStats.activeTileSet;
        }
        private set
        {
            mActivePathStats.activeTileSet = value;
        }
    }

    public SessionPathStats activePathStats
    {
        get
        {
            return mActivePathStats;
        }
    }

    /// <summary>
    /// Options are loaded once here and reused for every session this instance serves.
    /// </summary>
    public PathDesigner(TileCatalog iTileCatalog)
    {
        mTileCatalog = iTileCatalog;
        mPickUpDesigner = new PickUpDesigner();
        mLoadedOptions = PathDesignerOptions.Load();
        mLastSpawnedTileID = Enumerable.Repeat(-1, 5).ToArray();
    }

    public void InitializeSession(SessionConfig iSessionConfig, SessionStats iSessionStats)
    {
        mSessionConfig = iSessionConfig;
        mSessionStats = iSessionStats;

        // Must come before the activeTileSet assignment below, because that setter writes into the
        // stats object.
        mActivePathStats = new SessionPathStats(iSessionConfig);

        activeTileSet = GetInitialTileset(mLoadedOptions);
        mPickUpDesigner.InitializeSession(iSessionConfig, iSessionStats);

        //Design first blocks only in 'Release' mode when tutorial is disabled
        if (mLoadedOptions.mMode == PathDesignerOptions.Mode.Release && !(CommonObjects.tutorialController.enabled))
        {
            DesignInitialPath();
        }
    }

    public void ResurrectionReset(bool iSpawnFillerTiles = true)
    {
        // Tiles already designed before death are discarded, so the path restarts from whatever is
        // queued here.
        mPathQueue.Clear();
        mPickUpDesigner.Reset();

        //after resurrection - set to clear tile; so that player could not be pushed into ground;
        if (iSpawnFillerTiles)
        {
            Tile tile = mTileCatalog.sets[activeTileSet].Random(Tile.TileType.Clean);
            // Goes through EnqueueTile, so a null from Random is logged and skipped rather than
            // queued.
            EnqueueTile(tile);

            //2 tiles to make him 100% to stop; and not to get pushed
            tile = mTileCatalog.sets[activeTileSet].Random(Tile.TileType.Clean);
            EnqueueTile(tile);
        }
    }

    public void Shutdown()
    {
        // After this, InitializeSession has to run again before designing, since the path stats
        // are gone.
        mPathQueue.Clear();
        mActivePathStats = null;
    }

    public DesignIdInstructions GetNextDesignInstruction()
    {
        // The queue is refilled only when empty, one designed block at a time. If DesignPath
        // queues nothing, Dequeue throws InvalidOperationException.
        if (mPathQueue.Count == 0)
        {
            DesignPath(mActivePathStats);
        }

        return mPathQueue.Dequeue();
    }

    public PickupSpawn[] DesignSpawns(Tile iTile, BezierCurve iRail, RoadBuilder.RailTurn iTurn = RoadBuilder.RailTurn.None)
    {
        return mPickUpDesigner.DesignSpawns(iTile, iRail, iTurn);
    }

    public int GetSetLoopCount(string iLocation)
    {
        return mActivePathStats.GetSetLoopCount(iLocation);
    }

    private void DesignInitialPath()
    {
        // Needs to be a Clean tile that may sit next to a transition; if none comes back, any tile
        // of the active set is used, whatever its type.
        Tile tile = GetRandomNonRepeatingTransitionValidTile(this.activeTileSet, Tile.TileType.Clean);
        if (tile == null)
        {
            KeyValuePair<int, Tile>[] tiles = mTileCatalog.TilesDictionary.Where(_pair => _pair.Value.Set.Equals(activeTileSet)).ToArray();
            tile = tiles[UnityEngine.Random.Range(0, tiles.Length)].Value;
        }

        EnqueueTile(tile);
    }

    private void DesignPath(SessionPathStats iPathStats)
    {
        // The predefined sequence takes precedence over the tutorial, but only outside Release
        // mode and when the option is on.
        if (mLoadedOptions.mMode != PathDesignerOptions.Mode.Release && mLoadedOptions.mEnableSequenceGenerator)
        {
            GeneratePredefinedSequence();
            return;
        }

        if (CommonObjects.tutorialController.pathDesignerOverride != TutorialController.PathDesignerOverride.None)
        {
            //this is the tutorial area
            CommonObjects.tutorialController.GenerateTutorialPathBlock(mTileCatalog, EnqueueTile);
            return;
        }

        bool isShouldTransitionTilesets = IsShouldChangeTilesets(iPathStats);
        if (isShouldTransitionTilesets)
        {
            // The candidates exclude the menu set and any set whose unlock distance has not been
            // reached; the active set itself can be among them.
            List<string> avalibleAvalibleTilesetNames = GetTilesetsAvalibleForTranzition(iPathStats);
            string tilesetToTransitionName;

            if (avalibleAvalibleTilesetNames.Count > 1)
            {
                // Catalog keys are unique, so with two or more names at least one differs from the
                // active set and this reroll loop can finish.
                do
                {
                    tilesetToTransitionName = avalibleAvalibleTilesetNames[UnityEngine.Random.Range(0, avalibleAvalibleTilesetNames.Count)];
                } 
                while (tilesetToTransitionName.Equals(activeTileSet));
            }
            else if(avalibleAvalibleTilesetNames.Count == 1)
            {
                tilesetToTransitionName = avalibleAvalibleTilesetNames[0];
            }
            else
            {
                Debug.LogError("PathDesigner unable to get any sets that are available for transition.");
                // With no candidates, the active set is kept, so the test below fails and a
                // milestone or basic path is built instead.
                tilesetToTransitionName = activeTileSet;
            }

            // A single candidate equal to the active set also ends up here, skipping the
            // transition.
            if (!tilesetToTransitionName.Equals(activeTileSet))
            {
                GenerateTilesetTransition(tilesetToTransitionName);
                // Switched only after GenerateTilesetTransition, because that method uses
                // activeTileSet as the set being left.
                activeTileSet = tilesetToTransitionName;
                return;
            }
        }
        bool isShouldGenerateMilestone = IsShouldSpawnMilestone();

        if (isShouldGenerateMilestone)
        {
            GenerateMileStone();
        }
        else
        {
            GenerateBasicPath();
        }
    }

    /// <summary>
    /// True only when transitions are enabled, the menu set is not active and tilesetDistance has
    /// reached 150.
    /// </summary>
    private bool IsShouldChangeTilesets(SessionPathStats iPathStats)
    {
        if (mLoadedOptions.disableTilesetTransitions)
        {
            return false;
        }

        if (activeTileSet.Equals(MenuSetName))
        {
            return false;
        }

        if (iPathStats.tilesetDistance < DistancePerTilesetChange)
        {
            return false;
        }

        return true;
    }

    private bool IsShouldSpawnMilestone()
    {
        // For example, with totalMaileStones = 2 the milestone is due once totalDistance is at
        // least 600 and more than 5 seconds have passed since the last one.
        float distanceUntilStartAwardDistance = (mActivePathStats.totalMaileStones + 1) * DistancePerMilestone;
        float timestamp = Time.fixedUnscaledTime - mActivePathStats.lastMilestoneGeneratedTimestamp;

        if (mActivePathStats.totalDistance >= distanceUntilStartAwardDistance && timestamp > 5)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Release mode or the Default type both use the options' initialTileset. Random draws from the
    /// catalog, and Overriden uses the override name when the catalog has it. Any other combination
    /// leaves string.Empty.
    /// </summary>
    private string GetInitialTileset(PathDesignerOptions iLoadedOptions)
    {
        String initialSet = string.Empty;
        if (iLoadedOptions.mMode == PathDesignerOptions.Mode.Release 
            || iLoadedOptions.mInitialTileset == PathDesignerOptions.InitialTilesetType.Default)
        {
            initialSet = iLoadedOptions.initialTileset;
        }
        else if(iLoadedOptions.mInitialTileset == PathDesignerOptions.InitialTilesetType.Random)
        {
            Debug.Log("Randomize Initial tileset");
            //skip index zero, because it is expected to be a menu tileset
            initialSet = mTileCatalog.sets.ElementAt(UnityEngine.Random.Range(1, mTileCatalog.sets.Count)).Key;
        }
        else if(iLoadedOptions.mInitialTileset == PathDesignerOptions.InitialTilesetType.Overriden)
        {
            if(!mTileCatalog.sets.ContainsKey(iLoadedOptions.mInitialTilesetOverride))
            {
                Debug.LogError("PathDesigner: Unable to override initial tileset to " + iLoadedOptions.mInitialTilesetOverride + " - its missing from tileset dictionaty.");
                // An override name missing from the catalog falls back to the configured default.
                initialSet = iLoadedOptions.initialTileset;
            }
            else
            {
                initialSet = iLoadedOptions.mInitialTilesetOverride;
            }
        }

        //menu tileset is not allowed as initial tileset. Try to override with any other avalible tileset;
        if(initialSet.Equals(PathDesigner.MenuSetName))
        {
            // The first non-menu catalog entry found. A null Value means none exists, and the menu
            // name is then returned with an error.
            var firstSetForFallback = mTileCatalog.sets.FirstOrDefault(_set => !_set.Key.Equals(MenuSetName));
            if (firstSetForFallback.Value != null)
            {
                initialSet = firstSetForFallback.Key;
                Debug.LogError("PathDesigner: Initial TileSet is " + MenuSetName +". This is not allowed. Falling back to " + initialSet);
            }
            else
            {
                Debug.LogError("PathDesigner: Initial TileSet is " + MenuSetName + ". This is not allowed. Unable to get fallback set.");
            }
        }

        return initialSet;
    }

    private List<string> GetTilesetsAvalibleForTranzition(SessionPathStats iPathStats)
    {
        // Keys of sets that may be transitioned into: every non-menu set whose
        // generationAvailableAfterDistance has been reached.
        List<string> result = new List<string>(2);

        foreach (var set in mTileCatalog.sets)
        {
            //skip menu set
            if(set.Key.Equals(MenuSetName))
            {
                continue;
            }

            // The headstart counts toward unlocking. For example, a set available after 1000
            // qualifies at totalDistance 800 with headstart 300, since 1100 >= 1000.
            if (set.Value.data.generationAvailableAfterDistance <= (iPathStats.totalDistance + iPathStats.headstart))
            {
                result.Add(set.Key);
            }
        }

        return result;
    }

    private void GenerateBasicPath()
    {
        // Range(3, 10) gives 3 to 9 tiles. They alternate by index: index 0 and other even indices
        // are Clean, odd indices are Obstacle. For example, 4 gives Clean, Obstacle, Clean,
        // Obstacle.
        int rand = UnityEngine.Random.Range(3, 10);
        for (int i = 0; i < rand; i++)
        {
            Tile tile;

            if (i == 0)
            {
                tile = GetRandomNonRepeatingTile(activeTileSet, Tile.TileType.Clean);
            }
            else if (i % 2 != 0)
            {
                tile = GetRandomNonRepeatingTile(activeTileSet, Tile.TileType.Obsticle);
            }
            else
            {
                tile = GetRandomNonRepeatingTile(activeTileSet, Tile.TileType.Clean);
            }

            // When the picker returns null, any tile of the active set is used, whatever its type.
            if (tile == null)
            {
                KeyValuePair<int, Tile>[] tiles = mTileCatalog.TilesDictionary.Where(_pair => _pair.Value.Set.Equals(activeTileSet)).ToArray();
                tile = tiles[UnityEngine.Random.Range(0, tiles.Length)].Value;
            }

            EnqueueTile(tile);
        }

        // A Turn tile closes the block only if the set has one, so each block queues 3 to 10
        // entries.
        Tile turnaroundTile = mTileCatalog.sets[activeTileSet].Random(Tile.TileType.Turn);

        if (turnaroundTile != null)
        {
            EnqueueTile(turnaroundTile);
        }
    }

    /// <summary>
    /// Queues five entries: a Clean and an Obstacle tile of the current set, then a Clean tile
    /// allowed beside a transition, then the current set's Transition tile with a
    /// ChangeTilesetInstruction, then a transition-valid Clean tile of the next set. The caller
    /// must update activeTileSet afterwards.
    /// </summary>
    private void GenerateTilesetTransition(string iNextTilesetName)
    {
        int max = 2;
        for (int i = 0; i < max; i++)
        {
            Tile tile;

            if (i == 0)
            {
                tile = GetRandomNonRepeatingTile(activeTileSet, Tile.TileType.Clean);
            }
            else if (i % 2 != 0)
            {
                tile = GetRandomNonRepeatingTile(activeTileSet, Tile.TileType.Obsticle);
            }
            else
            {
                tile = GetRandomNonRepeatingTile(activeTileSet, Tile.TileType.Clean);
            }

            if (tile == null)
            {
                KeyValuePair<int, Tile>[] tiles = mTileCatalog.TilesDictionary.Where(_pair => _pair.Value.Set.Equals(activeTileSet)).ToArray();
                tile = tiles[UnityEngine.Random.Range(0, tiles.Length)].Value;
            }

            EnqueueTile(tile);
        }

        // This tile sits just before the Transition tile, so it is drawn from tiles not flagged
        // shouldNotSpawnWithTransition.
        Tile clear = GetRandomNonRepeatingTransitionValidTile(activeTileSet, Tile.TileType.Clean);

        if (clear == null)
        {
            KeyValuePair<int, Tile>[] tiles = mTileCatalog.TilesDictionary.Where(_pair => _pair.Value.Set.Equals(activeTileSet)).ToArray();
            clear = tiles[UnityEngine.Random.Range(0, tiles.Length)].Value;
        }

        EnqueueTile(clear);


        Tile transitionTile = mTileCatalog.sets[activeTileSet].Random(Tile.TileType.Transition);

        if (transitionTile == null)
        {
            Debug.Log("Unable to get transition tile for " + activeTileSet);
            KeyValuePair<int, Tile>[] tiles = mTileCatalog.TilesDictionary.Where(_pair => _pair.Value.Set.Equals(activeTileSet)).ToArray();
            transitionTile = tiles[UnityEngine.Random.Range(0, tiles.Length)].Value;
        }

        // The ChangeTilesetInstruction rides on the Transition tile itself, so the change applies
        // when that tile is consumed.
        EnqueueTile(transitionTile, new Instruction[] { new ChangeTilesetInstruction(iNextTilesetName) });

        // Drawn from the destination set, so this first tile after the transition already belongs
        // to the new tileset.
        Tile nextTile = GetRandomNonRepeatingTransitionValidTile(iNextTilesetName, Tile.TileType.Clean);

        if (nextTile == null)
        {
            KeyValuePair<int, Tile>[] tiles = mTileCatalog.TilesDictionary.Where(_pair => _pair.Value.Set.Equals(iNextTilesetName)).ToArray();
            nextTile = tiles[UnityEngine.Random.Range(0, tiles.Length)].Value;
        }
        EnqueueTile(nextTile);
    }

    /// <summary>
    /// Walks every entry of the configured sequence once per refill. "Random" queues any
    /// non-Transition tile of the active set. An entry containing "tileset:" builds chunks of basic
    /// path and then a transition. Any other entry is looked up as an exact tile name.
    /// </summary>
    private void GeneratePredefinedSequence()
    {
        //rule for simple 'empty' sequences
        if (mLoadedOptions.mPredefinedSequence == null || mLoadedOptions.mPredefinedSequence.Length == 0)
        {
            Debug.LogError("PathDesigner Unable to generate predefined sequence: Sequence is null.");
            // With no sequence, three random tiles are queued from every set except the menu,
            // skipping Transition tiles, so play can continue.
            KeyValuePair<int, Tile>[] tiles = mTileCatalog.TilesDictionary.Where(_tile => !_tile.Value.Set.Equals(MenuSetName) && !(_tile.Value.type == Tile.TileType.Transition)).ToArray();
            EnqueueTile(tiles[UnityEngine.Random.Range(0, tiles.Length)].Value);
            EnqueueTile(tiles[UnityEngine.Random.Range(0, tiles.Length)].Value);
            EnqueueTile(tiles[UnityEngine.Random.Range(0, tiles.Length)].Value);
            return;
        }

        for(int _index = 0; _index < mLoadedOptions.mPredefinedSequence.Length; _index++)
        {
            string _sequenceString = mLoadedOptions.mPredefinedSequence[_index];

            // The match ignores case, and continue skips the tile-name lookup further down for
            // this entry.
            if(_sequenceString.Equals("Random", StringComparison.OrdinalIgnoreCase))
            {
                KeyValuePair<int, Tile>[] tiles = mTileCatalog.TilesDictionary.Where(_tile => _tile.Value.Set.Equals(activeTileSet) && !(_tile.Value.type == Tile.TileType.Transition)).ToArray();
                EnqueueTile(tiles[UnityEngine.Random.Range(0, tiles.Length)].Value);
                continue;
            }
            else if (_sequenceString.ToLower().Contains("tileset:"))
            {
                // Splitting "tileset:Name:3" on "tileset:" gives an empty first part and "Name:3"
                // as the second.
                string[] instructionParams = _sequenceString.Split(new string[] { "tileset:" }, StringSplitOptions.None);
                if (instructionParams.Length == 2)
                {
                    string secondPart = instructionParams[1];

                    int chunkLenght;
                    string tilesetName;
                    GetTilesetGenerationParametersFromSequenceString(secondPart, out tilesetName, out chunkLenght);

                    //transition check.
                    string transitionToSetName = null;
                    // The index wraps to 0 after the last entry, since the sequence is replayed
                    // from the start when the queue empties again.
                    int nextIndex = _index + 1 < mLoadedOptions.mPredefinedSequence.Length ? _index + 1 : 0;

                    // The transition target is the set of the next entry's tile, or else the set
                    // named in the next "tileset:" entry.
                    Tile tileCheck = mTileCatalog.TilesDictionary.Values.FirstOrDefault(
                        _tile => _tile.name.Equals(mLoadedOptions.mPredefinedSequence[nextIndex]));

                    if (tileCheck != null)
                    {
                        transitionToSetName = tileCheck.Set;
                    }
                    else if (mLoadedOptions.mPredefinedSequence[nextIndex].ToLower().Contains("tileset:"))
                    {
                        //other tileset
                        string[] tsInstructionParams = mLoadedOptions.mPredefinedSequence[nextIndex].Split(new string[] { "tileset:" }, StringSplitOptions.None);

                        if (tsInstructionParams.Length == 2)
                        {
                            string tsSecondPart = tsInstructionParams[1];

                            int tsChunkLenght;
                            string tsTilesetName;
                            GetTilesetGenerationParametersFromSequenceString(tsSecondPart, out tsTilesetName, out tsChunkLenght);

                            if(!string.IsNullOrEmpty(tsTilesetName))
                            {
                                transitionToSetName = tsTilesetName;
                            }
                        }
                    }

                    // Chunks are built only for a name that is a catalog key. activeTileSet is set
                    // first because GenerateBasicPath and GenerateTilesetTransition read it.
                    if(!string.IsNullOrEmpty(tilesetName) 
                        && mTileCatalog.sets.ContainsKey(tilesetName))
                    {
                        activeTileSet = tilesetName;
                        for (int chunkIndex = 0; chunkIndex < chunkLenght; chunkIndex++)
                        {
                            GenerateBasicPath();
                        }

                        GenerateTilesetTransition(transitionToSetName);
                    }
                }
            }

            //generate specific tile from Catalog
            Tile tile = mTileCatalog.TilesDictionary.Values.FirstOrDefault(_tile => _tile.name.Equals(_sequenceString));

            if (tile != null)
            {
                Instruction[] instructions = null;
                // A named Transition tile needs a destination: the next entry's tile set if that
                // entry names a tile, otherwise the first entry's tile set, matching the replay
                // from the start.
                if (tile.type == Tile.TileType.Transition)
                {
                    //find next trasition
                    string nextTransitionSetName = null;
                    if (_index + 1 < mLoadedOptions.mPredefinedSequence.Length)
                    {
                        Tile nextTransitionTile = mTileCatalog.TilesDictionary.Values.FirstOrDefault(
                            _tile => _tile.name.Equals(mLoadedOptions.mPredefinedSequence[_index + 1]));
                        if (nextTransitionTile != null)
                        {
                            nextTransitionSetName = nextTransitionTile.Set;
                        }
                    }

                    //didnt find pre-defined next transition - get first tile;
                    if (string.IsNullOrEmpty(nextTransitionSetName))
                    {
                        Tile nextTransitionTile = mTileCatalog.TilesDictionary.Values.FirstOrDefault(
                            _tile => _tile.name.Equals(mLoadedOptions.mPredefinedSequence[0]));
                        if (nextTransitionTile != null)
                        {
                            nextTransitionSetName = nextTransitionTile.Set;
                        }
                    }

                    instructions = new Instruction[]
                    {
                        new ChangeTilesetInstruction(nextTransitionSetName)
                    };
                }

                EnqueueTile(tile, instructions);

                // Later "Random" entries and tileset chunks draw from the set of the last named
                // tile.
                activeTileSet = tile.Set;
            }
        }

        //if we got here something went wrong!
        //sequence is badly designed. Need to generate any valid tile to save the game;
        if (mPathQueue.Count == 0)
        {
            Debug.LogError("PathDesigner Unable to generate predefined sequence: No valid tiles located.");
            KeyValuePair<int, Tile>[] tiles = mTileCatalog.TilesDictionary.Where(_tile => !_tile.Value.Set.Equals(MenuSetName) && !(_tile.Value.type == Tile.TileType.Transition)).ToArray();
            EnqueueTile(tiles[UnityEngine.Random.Range(0, tiles.Length)].Value);
        }
    }

    /// <summary>
    /// "Name:3" gives Name and 3. "Name" alone, or "Name:x" and "Name:0", gives a random length of
    /// 2 to 4. A string with two colons is taken whole as the name. A negative count such as
    /// "Name:-1" is kept, so no chunks are built.
    /// </summary>
    private void GetTilesetGenerationParametersFromSequenceString(string iSequenceString, out string outTilesetName, out int outChunkLength)
    {
        outChunkLength = 0;
        string[] tilesetInstructionParams = iSequenceString.Split(new string[] { ":" }, StringSplitOptions.None);

        //1st step - find out if tileset generation length is set.
        if (tilesetInstructionParams.Length == 2)
        {
            outTilesetName = tilesetInstructionParams[0];
            string tilesetLengthString = tilesetInstructionParams[1];

            int tilesetLength;
            if (int.TryParse(tilesetLengthString, out tilesetLength))
            {
                outChunkLength = tilesetLength;
            }
        }
        else
        {
            outTilesetName = iSequenceString;
        }

        //2nd step. If tileset length by some reasston was not set - assign one
        if (outChunkLength == 0)
        {
            outChunkLength = UnityEngine.Random.Range(2, 5);
        }
    }

    /// <summary>
    /// Queues two Clean tiles. The first carries NoPickups and the second MileStonePickup, then the
    /// milestone counter and timestamp are updated so IsShouldSpawnMilestone moves on to the next
    /// threshold.
    /// </summary>
    private void GenerateMileStone()
    {
        for (int i = 0; i < 2; i++)
        {
            Tile tile;

            tile = mTileCatalog.sets[activeTileSet].Random(Tile.TileType.Clean);

            if (tile == null)
            {
                KeyValuePair<int, Tile>[] tiles = mTileCatalog.TilesDictionary.Where(_pair => _pair.Value.Set.Equals(activeTileSet)).ToArray();
                tile = tiles[UnityEngine.Random.Range(0, tiles.Length)].Value;
            }

            //instruction to spawn mile stone
            Instruction[] instructions;

            if (i == 1)
            {
                instructions = new Instruction[]
	            { 
		            new MileStonePickup()
	            };
            }
            else
            {
                instructions = new Instruction[]
	            { 
		            new NoPickups()
	            };
            }

            EnqueueTile(tile, instructions);
        }

        // Raising the count moves the next threshold up by DistancePerMilestone.
        mActivePathStats.totalMaileStones++;
        mActivePathStats.lastMilestoneGeneratedTimestamp = Time.unscaledTime;
    }

    /// <summary>
    /// Every designed tile goes through here. A null tile is logged and dropped, and stats are
    /// recorded only while the tutorial controller is disabled.
    /// </summary>
    private void EnqueueTile(Tile iTile, Instruction[] iInstructions = null)
    {
        if (iTile == null)
        {
            Debug.LogError("Path Designer: Can't Enqueue null tile!");

            return;
        }

        if (!CommonObjects.tutorialController.enabled)
        {
            mActivePathStats.RecordTile(iTile);
        }

        mPathQueue.Enqueue(new DesignIdInstructions()
        {
            Id = iTile.Id,
            Instructions = iInstructions
        });
    }

    private Tile GetRandomNonRepeatingTile(string iActiveTileSet, Tile.TileType iType)
    {
        // Tile types with fewer than two tiles in the set return the first draw as is, and the
        // last-Id slot is left unchanged.
        Tile tile = mTileCatalog.sets[iActiveTileSet].Random(iType);

        if (mTileCatalog.sets[iActiveTileSet][iType].Length < 2)
        {
            //set has only one of this type of tile. No point in continueing.
            return tile;
        }

        // Redraws until the Id differs from the last one of this type. The slot is per type, not
        // per set, so it carries over across tilesets.
        while (mLastSpawnedTileID[(int)iType] == tile.Id)
        {
            tile = mTileCatalog.sets[iActiveTileSet].Random(iType);
        }

        mLastSpawnedTileID[(int)iType] = tile.Id;

        return tile;
    }

    /// <summary>
    /// Works like GetRandomNonRepeatingTile but also redraws tiles flagged
    /// shouldNotSpawnWithTransition. With fewer than two tiles of the type, the single draw is
    /// returned without that check.
    /// </summary>
    private Tile GetRandomNonRepeatingTransitionValidTile(string iActiveTileSet, Tile.TileType iType)
    {
        Tile tile = mTileCatalog.sets[iActiveTileSet].Random(iType);

        if (mTileCatalog.sets[iActiveTileSet][iType].Length < 2)
        {
            //set has only one of this type of tile. No point in continueing.
            return tile;
        }

        while (mLastSpawnedTileID[(int)iType] == tile.Id || tile.shouldNotSpawnWithTransition == true)
        {
            tile = mTileCatalog.sets[iActiveTileSet].Random(iType);
        }

        mLastSpawnedTileID[(int)iType] = tile.Id;

        return tile;
    }
}
