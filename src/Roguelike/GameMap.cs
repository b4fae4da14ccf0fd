/*
 * Turns a generated RLMap.GridMap into the playable level, then answers the game's questions about
 * it tile by tile. Generate switches GameData to the generating state and moves Player.WorldLevel.
 * It then starts build on a new thread, which reuses or records the level's seed, copies the grid
 * into Tile objects and places stairs or the amulet, doors, an altar, keys, items and monsters.
 * Build puts the player on the stair of arrival and only then sets the playing state. Items and
 * doors report changes through TileItemChanged and DoorOpened. UpdateVisible remembers the tiles
 * it lit, and GenerateNoiseMap stores step counts that Monster.TakeTurn reads through NoiseAt.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RLMap;
using UnityEngine;

namespace Roguelike
{
	// The dungeon level the game runs on: the tiles of an RLMap.GridMap with doors, stairs, an
	// altar, the items lying on them and the monsters.

	class GameMap
	{
		/// <summary>
		/// Raised by place with the new item and by takeItem with null, so a listener learns of a
		/// tile being emptied as well as filled.
		/// </summary>
		public delegate void OnTileItemChanged(int x, int y, InventoryItem item);
		public event OnTileItemChanged TileItemChanged;
		public event Action<int, int> DoorOpened;

		// The four neighbours of a tile, for noise and for monsters' steps.
		internal static readonly IntPoint[] Steps = { new IntPoint(1, 0), new IntPoint(-1, 0), new IntPoint(0, 1), new IntPoint(0, -1) };

		/// <summary>
		/// Indexed [x, y] over MapWidth by MapHeight; it stays null until build has run, so every
		/// tile query needs a generated level.
		/// </summary>
		private Tile[,] tiles;
		/// <summary>
		/// Keys are treated as 0 to Count - 1 (freeTile draws rnd.Next(rooms.Count)); room 0 holds
		/// the up stairs and the last room holds the down stairs or the amulet.
		/// </summary>
		private Dictionary<int, IntRectangle> rooms;
		/// <summary>
		/// Maps each locked door's position to the id of its key, numbered in locking order: the
		/// first locked door gets 0 and the third gets 2. Entries stay after the door is unlocked.
		/// </summary>
		private Dictionary<IntPoint, int> doorIDs = new Dictionary<IntPoint, int>();
		/// <summary>
		/// Holds only the tiles lit by the last UpdateVisible, so the next call can unlight them
		/// without walking the whole map.
		/// </summary>
		private List<Tile> visible = new List<Tile>();
		private List<Monster> monsters = new List<Monster>();
		private System.Random rnd;

		#region Generation
		// Sets the generating state and the new floor, then builds it on a worker thread that ends
		// by setting the playing state.
		public void Generate(bool ascending)
		{
			// Both changes happen on the caller's thread before the worker starts, so build reads
			// the new WorldLevel. Generate returns at once, and the level is ready only when
			// GameState turns to GS_PLAYING.
			GameData.Instance.GameState = GameData.GameStates.GS_GENERATING;
			// Going up lowers the number: from level 3, ascending leads to 2 and descending to 4.
			Player.Instance.WorldLevel += ascending ? -1 : 1;
			new Thread(() => build(ascending)).Start();
		}

		private void build(bool ascending)
		{
			int level = Player.Instance.WorldLevel;
			int seed;
			// The first visit to a level draws its seed from the shared Random and stores it, so a
			// later visit builds the GridMap from the same seed.
			if (!GameData.Instance.LevelSeeds.TryGetValue(level, out seed))
			{
				seed = GameData.Instance.Random.Next();
				GameData.Instance.LevelSeeds[level] = seed;
			}
			GridMap grid = new GridMap(GameData.Instance.MapWidth, GameData.Instance.MapHeight, seed);
			grid.Generate();
			// All later random choices in build, from door locks to the altar and monster kinds,
			// come from this generator rather than from GameData's Random.
			rnd = new System.Random(grid.ContinuingSeed);
			rooms = grid.Rooms;

			tiles = new Tile[GameData.Instance.MapWidth, GameData.Instance.MapHeight];
			for (int x = 0; x < tiles.GetLength(0); x++)
			{
				for (int y = 0; y < tiles.GetLength(1); y++)
				{
					tiles[x, y] = new Tile(x, y, grid.MapData[x, y]);
				}
			}
			// The same GameMap serves every level, so the previous level's doors, lit tiles and
			// monsters must go before new ones are added.
			doorIDs.Clear();
			visible.Clear();
			monsters.Clear();

			IntPoint up = centre(rooms[0]);
			IntPoint down = centre(rooms[rooms.Count - 1]);
			tiles[up.X, up.Y].TileType = Tile.TYPE_STAIRS_UP;
			// The deepest level has no down stairs; the Amulet lies where they would be.
			if (level == GameData.maxLevel)
			{
				place(down, InventoryItem.CreateItem(InventoryItem.ItemType.Amulet));
			}
			else
			{
				tiles[down.X, down.Y].TileType = Tile.TYPE_STAIRS_DOWN;
			}

			// Walks the ring of tiles just outside each room, without its corners. Above and below
			// the room, a door needs walls to its left and right (dx 1); beside the room, it needs
			// walls above and below (dy 1).
			foreach (IntRectangle room in rooms.Values)
			{
				for (int x = room.Left; x <= room.Right; x++)
				{
					placeDoor(x, room.Top - 1, 1, 0);
					placeDoor(x, room.Bottom + 1, 1, 0);
				}
				for (int y = room.Top; y <= room.Bottom; y++)
				{
					placeDoor(room.Left - 1, y, 0, 1);
					placeDoor(room.Right + 1, y, 0, 1);
				}
			}

			// rnd.Next excludes its upper bound, so with 5 rooms the altar room is room 1, 2 or 3,
			// never a stair room. This needs at least three rooms: with two, it falls to the last
			// room, and with one, rnd.Next throws.
			IntRectangle altarRoom = rooms[rnd.Next(1, rooms.Count - 1)];
			// Two coin flips choose one of the room's four corner tiles.
			tiles[rnd.Next(2) == 0 ? altarRoom.Left : altarRoom.Right, rnd.Next(2) == 0 ? altarRoom.Top : altarRoom.Bottom].TileType = Tile.TYPE_ALTAR;

			// Each locked door gets one key somewhere on the level; -1 matches no room, so any
			// room may hold it.
			foreach (int id in doorIDs.Values)
			{
				place(freeTile(-1), InventoryItem.CreateKey(id));
			}
			// Random items grow with depth: level 2 gets 7.
			for (int i = 0; i < 5 + level; i++)
			{
				place(freeTile(-1), InventoryItem.RandomItem());
			}
			for (int i = 0; i < 3; i++)
			{
				place(freeTile(-1), InventoryItem.CreateItem(InventoryItem.ItemType.Gold));
			}
			for (int i = 0; i < 2; i++)
			{
				place(freeTile(-1), InventoryItem.CreateItem(InventoryItem.ItemType.Sacrifice));
			}
			// The room with the stairs the player arrives on (ascending means arriving on the down
			// stairs in the last room); no monster starts there.
			int arrivalRoom = ascending ? rooms.Count - 1 : 0;
			// 3 + level monsters, so level 4 gets 7.
			for (int i = 0; i < 3 + level; i++)
			{
				IntPoint p = freeTile(arrivalRoom);
				monsters.Add(new Monster(p.X, p.Y, level, rnd));
			}

			IntPoint start = ascending ? down : up;
			Player.Instance.PlayerPos = new Vector2(start.X, start.Y);
			// Sacrifices the player carries move to the arrival tile with them.
			foreach (Sacrifice sacrifice in Player.Instance.Sacrifices)
			{
				sacrifice.Location = start;
			}
			// Set last, so nothing sees the playing state before the level is complete.
			GameData.Instance.GameState = GameData.GameStates.GS_PLAYING;
		}

		private static IntPoint centre(IntRectangle room)
		{
			// Integer division rounds down: Left 4 and Width 5 give x 4 + 2 = 6.
			return new IntPoint(room.Left + room.Width / 2, room.Top + room.Height / 2);
		}

		// A floor tile just outside a room where a corridor comes in, with wall on both sides of it
		// along the room's edge (dx, dy), becomes a door, or a locked door with a key of its own.
		private void placeDoor(int x, int y, int dx, int dy)
		{
			if (!tiles[x, y].IsFloor || !tiles[x - dx, y - dy].IsWall || !tiles[x + dx, y + dy].IsWall)
				return;
			// ChanceDoorIsLocked works as a percentage: rnd.Next(100) gives 0 to 99, so a value of
			// 25 locks about a quarter of the doors.
			if (rnd.Next(100) < GameData.Instance.ChanceDoorIsLocked)
			{
				tiles[x, y].TileType = Tile.TYPE_LOCKED_DOOR;
				doorIDs[new IntPoint(x, y)] = doorIDs.Count;
			}
			else
			{
				tiles[x, y].TileType = Tile.TYPE_DOOR;
			}
		}

		// A floor tile inside a room, other than room skipRoom, with no item and no monster.
		private IntPoint freeTile(int skipRoom)
		{
			// Draws random spots until one fits, so it needs at least one free floor tile outside
			// skipRoom.
			while (true)
			{
				int r = rnd.Next(rooms.Count);
				// The upper bounds get + 1 because rnd.Next excludes them; this lets Right and
				// Bottom themselves be drawn.
				int x = rnd.Next(rooms[r].Left, rooms[r].Right + 1);
				int y = rnd.Next(rooms[r].Top, rooms[r].Bottom + 1);
				// MonsterAt sees the monsters added so far in build, so no two monsters start on
				// one tile.
				if (r != skipRoom && tiles[x, y].IsFloor && !tiles[x, y].HasItem && !MonsterAt(x, y))
					return new IntPoint(x, y);
			}
		}

		private void place(IntPoint p, InventoryItem item)
		{
			tiles[p.X, p.Y].Item = item;
			if (TileItemChanged != null)
				TileItemChanged(p.X, p.Y, item);
		}
		#endregion

		#region Tiles
		public bool IsWalkablePosition(int x, int y)
		{
			return tiles[x, y].IsWalkable;
		}

		public int TileType(int x, int y)
		{
			return tiles[x, y].TileType;
		}

		public bool TileVisible(int x, int y)
		{
			return tiles[x, y].IsVisible;
		}

		public bool TileSeen(int x, int y)
		{
			return tiles[x, y].WasSeen;
		}

		public bool IsStairsUp(int x, int y)
		{
			return tiles[x, y].IsStairsUp;
		}

		public bool IsStairsDown(int x, int y)
		{
			return tiles[x, y].IsStairsDown;
		}

		// Tiles within the player's Visibility with a straight line of sight over transparent tiles
		// are visible; seen tiles stay seen.
		public void UpdateVisible()
		{
			// Tiles lit by the previous call go dark first, and the list then starts empty.
			foreach (Tile tile in visible)
			{
				tile.IsVisible = false;
			}
			visible.Clear();

			int px = Player.Instance.X;
			int py = Player.Instance.Y;
			int range = Player.Instance.Skill("Visibility");
			// The square around the player is clipped to the map edges before the disc test below.
			for (int x = Math.Max(0, px - range); x <= Math.Min(tiles.GetLength(0) - 1, px + range); x++)
			{
				for (int y = Math.Max(0, py - range); y <= Math.Min(tiles.GetLength(1) - 1, py + range); y++)
				{
					// Squared distances keep the test in integers: with range 3, a tile (2, 2)
					// away gives 8 and is inside, while one (3, 1) away gives 10 and is outside.
					if ((x - px) * (x - px) + (y - py) * (y - py) <= range * range && inSight(px, py, x, y))
					{
						tiles[x, y].IsVisible = true;
						visible.Add(tiles[x, y]);
					}
				}
			}
		}

		// Walks the line from (x0, y0) to (x1, y1); every tile between the two ends must be transparent.
		private bool inSight(int x0, int y0, int x1, int y1)
		{
			int dx = Math.Abs(x1 - x0);
			// dy is kept negative so that err = dx + dy balances the two axes in a single error
			// term.
			int dy = -Math.Abs(y1 - y0);
			int sx = x0 < x1 ? 1 : -1;
			int sy = y0 < y1 ? 1 : -1;
			int err = dx + dy;
			// The player's own tile is skipped, and the loop stops on reaching the target before
			// checking it, so a wall at the end of a clear line is itself visible.
			bool start = true;
			while (x0 != x1 || y0 != y1)
			{
				if (!start && !tiles[x0, y0].IsTransparent)
					return false;
				start = false;
				// When both tests hold, x and y step together. From (0, 0) to (2, 2), err starts
				// at 0, both tests pass, and the line checks only (1, 1) between its ends.
				int e2 = 2 * err;
				if (e2 >= dy)
				{
					err += dy;
					x0 += sx;
				}
				if (e2 <= dx)
				{
					err += dx;
					y0 += sy;
				}
			}
			return true;
		}

		// Each tile's NoiseValue becomes its number of steps over walkable tiles from (x, y), up to
		// maxDistance; -1 where the noise does not reach.
		public void GenerateNoiseMap(int x, int y, int maxDistance)
		{
			// Every tile starts at -1, the mark for not reached.
			foreach (Tile tile in tiles)
			{
				tile.NoiseValue = -1;
			}
			Queue<IntPoint> open = new Queue<IntPoint>();
			tiles[x, y].NoiseValue = 0;
			open.Enqueue(new IntPoint(x, y));
			while (open.Count > 0)
			{
				IntPoint p = open.Dequeue();
				int steps = tiles[p.X, p.Y].NoiseValue;
				// A tile at maxDistance is kept but not expanded. With maxDistance 2, the source
				// has 0, its neighbours 1 and theirs 2, and nothing further is marked.
				if (steps == maxDistance)
					continue;
				foreach (IntPoint step in Steps)
				{
					Tile next = tiles[p.X + step.X, p.Y + step.Y];
					// Breadth-first order means the first value a tile gets is its shortest step
					// count, so it is never overwritten.
					if (next.IsWalkable && next.NoiseValue == -1)
					{
						next.NoiseValue = steps + 1;
						open.Enqueue(new IntPoint(p.X + step.X, p.Y + step.Y));
					}
				}
			}
		}

		internal int NoiseAt(int x, int y)
		{
			return tiles[x, y].NoiseValue;
		}
		#endregion

		#region Doors
		public void OpenDoor(int x, int y)
		{
			// Only plain doors open here; locked ones need UnlockDoor, and both end in open.
			if (tiles[x, y].IsDoor)
				open(x, y);
		}

		public bool IsLockedDoor(int x, int y)
		{
			return tiles[x, y].IsLockedDoor;
		}

		public int DoorIDAt(int x, int y)
		{
			int id;
			// Gives -1 for a position that never held a locked door.
			return doorIDs.TryGetValue(new IntPoint(x, y), out id) ? id : -1;
		}

		public void UnlockDoor(int x, int y)
		{
			if (tiles[x, y].IsLockedDoor)
				open(x, y);
		}

		private void open(int x, int y)
		{
			// An opened door of either kind becomes TYPE_OPEN_DOOR, and listeners get its
			// position.
			tiles[x, y].TileType = Tile.TYPE_OPEN_DOOR;
			if (DoorOpened != null)
				DoorOpened(x, y);
		}
		#endregion

		#region Items
		public bool HasItem(int x, int y)
		{
			return tiles[x, y].HasItem;
		}

		public bool IsGold(int x, int y)
		{
			return tiles[x, y].ItemIsGold;
		}

		public string ItemDescription(int x, int y)
		{
			// The tile must hold an item, so callers check HasItem first.
			return tiles[x, y].Item.Description;
		}

		public void PickupItem(int x, int y)
		{
			if (!tiles[x, y].HasItem)
			{
				MessageSystem.AddMessage("There is nothing here to pick up.", "yellow");
				return;
			}
			// takeItem clears the tile and tells listeners before the item goes to the player.
			Player.Instance.AddItem(takeItem(x, y));
		}

		public void PickupKey(int x, int y)
		{
			// Anything else on the tile is left there, with no message.
			if (tiles[x, y].HasItem && tiles[x, y].Item.Type == InventoryItem.ItemType.Key)
			{
				Player.Instance.AddItem(takeItem(x, y));
			}
		}

		public bool PickupSacrifice(int x, int y)
		{
			// The sacrifice leaves the map but is not added to the inventory; the true result
			// tells the caller one was taken.
			if (tiles[x, y].HasItem && tiles[x, y].Item.Type == InventoryItem.ItemType.Sacrifice)
			{
				takeItem(x, y);
				return true;
			}
			return false;
		}

		private InventoryItem takeItem(int x, int y)
		{
			InventoryItem item = tiles[x, y].Item;
			tiles[x, y].Item = null;
			if (TileItemChanged != null)
				TileItemChanged(x, y, null);
			return item;
		}

		// An altar on one of the eight tiles around (x, y).
		public bool CanSacrifice(int x, int y)
		{
			// The loops also cover (x, y) itself, nine tiles in all.
			for (int i = x - 1; i <= x + 1; i++)
			{
				for (int j = y - 1; j <= y + 1; j++)
				{
					if (tiles[i, j].TileType == Tile.TYPE_ALTAR)
						return true;
				}
			}
			return false;
		}
		#endregion

		#region Monsters
		public bool MonsterAt(int x, int y)
		{
			return GetMonster(x, y) != null;
		}

		public Monster GetMonster(int x, int y)
		{
			// Returns the first monster found at the position, or null when there is none.
			return monsters.Find(m => m.X == x && m.Y == y);
		}

		public void ClearMonsters()
		{
			monsters.Clear();
		}

		internal void RemoveMonster(Monster monster)
		{
			monsters.Remove(monster);
		}

		public void UpdateMonsters()
		{
			// Turns run over a copy, so the list can change during them without breaking the loop.
			foreach (Monster monster in monsters.ToArray())
			{
				monster.TakeTurn();
			}
		}
		#endregion
	}
}
