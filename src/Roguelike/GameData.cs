/*
 * Holds game-wide settings, the current state and the current map in a lazily created singleton,
 * and loads race and class text on a background thread. Instance builds the object on first access
 * and fills the tile-number-to-picture table; Reset drops it so the next access starts over.
 * Generate replaces the map, hooks the caller's tile-item callback to it and shuffles potions once
 * per process before generating, and IsValidPosition relies on that map existing. LoadAssets
 * starts a worker that reads three data files and advances a shared percentage, while static flags
 * let other code see whether loading has begun and whether it is still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;

namespace Roguelike
{
	class GameData
	{
		#region GameState
		/// <summary>
		/// The game starts in GS_GENERATING, the default of gameState.
		/// </summary>
		public enum GameStates
		{
			GS_PLAYING,
			GS_GENERATING,
			GS_VIEWINVENTORY,
			GS_DEAD,
			GS_WON
		}
		#endregion

		#region Private fields
		private static GameData _instance;
		private bool debugOn = false;
		private bool drawMiniMap = false;

		private int infoViewWidth = 250;
		private int messageViewHeight = 170;
		private int chanceDoorIsLocked = 20;
		private int keyDelay = 200;

		private int mapWidth = 170;
		private int mapHeight = 170;

		private GameMap gameMap;
		private Dictionary<int, int> levelSeeds = new Dictionary<int, int>();

		public const int tileWidth = 32;
		public const int maxLevel = 10;

		private GameStates gameState = GameStates.GS_GENERATING;

		private Dictionary<int, string> tileMapping = new Dictionary<int, string>();	//mapping tileNum to picture name
		#endregion

		private System.Random rnd = new System.Random();

		#region GameData Singelton
		public GameData()
		{
		}

		public static GameData Instance
		{
			get {
				// After Reset, the next access builds a new instance with default settings, no map
				// and a new Random. Static fields such as the loaded names, the load progress and
				// potionsRandomized are not touched by Reset.
				if(_instance == null) {
					_instance = new GameData();
					_instance.Initialize();
				}

				return _instance;
			}
		}

		public static void Reset()
		{
			_instance = null;
		}
		#endregion

		#region Properties
		public bool DebugOn
		{
		    get { return debugOn; }
		    set { debugOn = value; }
		}

		public bool DrawMiniMap
		{
		    get { return drawMiniMap; }
		    set { drawMiniMap = value; }
		}

		public int InfoViewWidth
		{
			get { return infoViewWidth; }
			set { infoViewWidth = value; }
		}

		public int MessageViewHeight
		{
			get { return messageViewHeight; }
			set { messageViewHeight = value; }
		}

		public int ChanceDoorIsLocked
		{
			get { return chanceDoorIsLocked; }
			set { chanceDoorIsLocked= value; }
		}

		public int KeyDelay
		{
			get { return keyDelay; }
			set { keyDelay = value; }
		}

		public int MapWidth
		{
		    get { return mapWidth; }
		    set { mapWidth = value; }
		}

		public int MapHeight
		{
		    get { return mapHeight; }
		    set { mapHeight = value; }
		}

		public GameMap GameMap
		{
			get { return gameMap; }
		}

		public Dictionary<int, int> LevelSeeds
		{
			// Returns the dictionary itself, so callers change the stored seeds directly.
			get { return levelSeeds; }
		}

		public void Generate(GameMap.OnTileItemChanged callback)
		{
			gameMap = new GameMap();
			// The callback is attached before gameMap.Generate runs, so it is in place for any
			// item change raised during generation.
			gameMap.TileItemChanged += callback;

			// potionsRandomized is static, so it survives Reset, and randomizePotions runs at most
			// once per process.
			if (!potionsRandomized)
			{
				InventoryItem.randomizePotions();
				potionsRandomized = true;
			}

			gameMap.Generate(false);
		}

		public bool IsValidPosition(int x, int y)
		{
			// Bounds are checked first; with a width of 170, x = 170 is rejected before the map is
			// asked. Otherwise walkability comes from gameMap, so Generate must have run.
			if (x<0 || y<0 || x > mapWidth-1 || y>mapHeight-1)
				return false;

			return gameMap.IsWalkablePosition(x, y);
		}

		public GameStates GameState
		{
			get { return gameState; }
			set { gameState = value; }
		}

		public string GetTileString(int tileNum)
		{
			// A tile number with no mapping gives string.Empty instead of throwing.
			if(tileMapping.Keys.Contains(tileNum))
				return tileMapping[tileNum];
			
			return string.Empty;
		}

		public void AddTileMapping(int tileNum, string pictureName)
		{
			tileMapping[tileNum] = pictureName;
		}

		public void InitializeTileMapping()
		{
			AddTileMapping(Tile.TYPE_FLOOR, "Floor");
			AddTileMapping(Tile.TYPE_WALL, "Wall");
			
			AddTileMapping(Tile.TYPE_DOOR, "Door");
			// Locked doors use the same picture as ordinary doors.
			AddTileMapping(Tile.TYPE_LOCKED_DOOR, "Door");
			
			// Secret doors and passages are drawn with the wall picture.
			AddTileMapping(Tile.TYPE_SECRET_DOOR, "Wall");
			AddTileMapping(Tile.TYPE_SECRET_PASSAGE, "Wall");

			AddTileMapping(Tile.TYPE_STAIRS_UP, "StairsUp");
			AddTileMapping(Tile.TYPE_STAIRS_DOWN, "StairsDown");

			AddTileMapping(Tile.TYPE_OPEN_DOOR, "OpenDoor");
			AddTileMapping(Tile.TYPE_ALTAR, "Altar");
		}

		public System.Random Random
		{
			get { return rnd; }
		}

		public int RandomSeed
		{
			// Setter only: it replaces the generator, so later draws through Random follow the
			// given seed. Code that kept the earlier Random instance still draws from the old
			// sequence.
			set { rnd = new System.Random(value); }
		}

		#endregion

		public void Initialize()
		{
			InitializeTileMapping();
		}

		#region Load Assets
		/****************
		 * LOADING CODE *
		 ****************/
		private static int TasksToBeCompleted = 4;
		/// <summary>
		/// Counts finished steps of loadAssets against TasksToBeCompleted (4), so the percentage
		/// moves 0, 25, 50, 75, 100.
		/// </summary>
		private static int TasksCompleted = 0;
		/// <summary>
		/// These built-in lists stay in use until loadAssets replaces them with the contents of
		/// Classes.txt and Races.txt.
		/// </summary>
		public static string[] ClassNames = new string[]
        { "Warrior", "Wizard", "Thief" };
      	public static string[] ClassDescriptions = new string[] 
   	    {	"A warrior is a strong fighter and receives bonuses to his/her strength.",
			"A wizard has strong magic abilities and receives a bonus to intelligence.",
			"A thief is nimble and receives an additional lockpicking skill. This skill is useful to the thief when encountering doors to which the key has not been found. Few doors are permanently closed to a high level thief.\n\nThe nimbleness of a thief is shown in a bonus to agility. This bonus, however, is smaller than the bonuses granted to wizards and warriors."
   	    };
		public static string[] RaceNames = new string[]
    	{"Dwarf", "Elf", "Gnome", "Halfling", "Human"};
		public static string[] RaceDescriptions = new string[]
        {"Dwarves...",
        "Elves...",
        "Gnomes...",
        "Halflings...",
        "Humans..."};
      	public static string[] GenderNames = new string[]
    	{"Male", "Female"};
	    /// <summary>
	    /// LoadThreadRunning is written only inside a lock on LoadThreadLocker.
	    /// </summary>
	    public static bool LoadThreadRunning = false;
	    public static bool LoadThreadStarted = false;

	    public static int LoadPercentComplete = 0;

	    public static object LoadThreadLocker = new object();

	    static bool potionsRandomized = false;

	    public static void LoadAssets()
	    {
	        ThreadStart ts = new ThreadStart(loadAssets);    // new thread pointer will call loadAssets() function
	        Thread thd = new Thread(ts);                         // attach the pointer to the thread

	        // Start returns at once, and loadAssets continues on the new thread.
	        thd.Start();

	        // Reports the progress reached so far; on the first run that is 0 of 4, which gives 0.
	        LoadPercentComplete = (int)(((float)TasksCompleted / TasksToBeCompleted) * 100);
		    LoadThreadStarted = true;
	    }

	    // Be sure you close all connections here, all files, streams, http requests, etc.
	    private static void loadAssets()
	    {
	        // initialize the player's name - this sets up the player to be ready to be filled in
	        Player.Instance.Name = string.Empty;

	        lock(LoadThreadLocker)
	        {
	            LoadThreadRunning = true;   // Mark the fact that this thread is running
	        }
	        // The first step covers the name reset and the running flag: (int)((1f / 4) * 100) =
	        // 25.
	        TasksCompleted++;               // percentages are fun! 
	        LoadPercentComplete = (int)(((float)TasksCompleted / TasksToBeCompleted) * 100);

	        // Read the text file containing the list of pictures
	        loadImages();
	        TasksCompleted++;
	        LoadPercentComplete = (int)(((float)TasksCompleted / TasksToBeCompleted) * 100);
	        
			List<string> desc = new List<string>();
			List<string> name = new List<string>();
			// Each non-empty line is read as Name=Description. A line with no '=' or with more
			// than one is skipped, and a literal backslash-n in the description becomes a real
			// newline.
			string text = File.ReadAllText("DataFiles/Races.txt");
			string[] split = text.Split("\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			foreach (string el in split)
			{
				string[] race = el.Split(new char[] { '=' });
				if(race.Length==2) {
					name.Add(race[0]);
					desc.Add(race[1].Replace("\\n", "\n"));
				}
			}
			// Both arrays are built from the same kept lines, so index i of RaceNames matches
			// index i of RaceDescriptions, and the file decides how many entries there are.
			RaceNames = name.ToArray();
			RaceDescriptions = desc.ToArray();

			TasksCompleted++;
	        LoadPercentComplete = (int)(((float)TasksCompleted / TasksToBeCompleted) * 100);
			
			// The lists are reused for classes. ToArray already copied the race entries, so
			// clearing the lists leaves RaceNames and RaceDescriptions intact.
			desc.Clear();
			name.Clear();
			text = File.ReadAllText("DataFiles/Classes.txt");
			split = text.Split("\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			foreach (string el in split)
			{
				string[] classname = el.Split(new char[] { '=' });
				if(classname.Length==2) {
					name.Add(classname[0]);
					desc.Add(classname[1].Replace("\\n", "\n"));
				}
			}
			ClassNames = name.ToArray();
			ClassDescriptions = desc.ToArray();

			TasksCompleted++;
	        LoadPercentComplete = (int)(((float)TasksCompleted / TasksToBeCompleted) * 100);

	        // End thread here
	        lock(LoadThreadLocker)
	        {
	            // The flag drops only after the last step has set the percentage to 100.
	            LoadThreadRunning = false;                                           // Signal that the thread is done
	        }
	        Console.WriteLine("Exiting Thread.");
	    }

	    private static void loadImages()
	    {
	        string text = File.ReadAllText("DataFiles/Images.txt");

	        // Splits on both carriage return and line feed with RemoveEmptyEntries, so CRLF line
	        // breaks give no blank entries.
	        string[] lines = text.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

	        foreach(string line in lines)
	        {
				// Each line is broken into comma-separated fields, and empty fields are removed.
				string[] split = line.Split(",".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
			}
		}
		#endregion
	}
}
