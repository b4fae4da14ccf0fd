/*
 * Represents one map cell with its type code, visibility state, an optional item and a numeric
 * value exposed as NoiseValue. The constructor rejects type numbers that GameData cannot map to a
 * string. The Is properties derive movement and sight rules from the type code.
 */
using System;
using UnityEngine;

namespace Roguelike
{
	// An individual tile on the level map.

	class Tile
	{
		public const int TYPE_FLOOR = 0;
		public const int TYPE_WALL = 1;
		public const int TYPE_DOOR = 2;
		public const int TYPE_LOCKED_DOOR = 3;
		public const int TYPE_SECRET_DOOR = 4;
		public const int TYPE_SECRET_PASSAGE = 5;
		public const int TYPE_STAIRS_UP = 6;
		public const int TYPE_STAIRS_DOWN = 7;
		public const int TYPE_OPEN_DOOR = 8;
		public const int TYPE_ALTAR = 9;

		int x, y;
		static int centerX, centerY;
		int tileType = TYPE_WALL;
		/// <summary>
		/// Starts at -1 and changes only through the NoiseValue setter.
		/// </summary>
		int wavePropValue = -1;
		Texture2D tileSprite;
		bool isVisible;
		bool wasSeen;
		InventoryItem item;

		public Tile (int x, int y, int tileNum)
		{
			this.x = x;
			this.y = y;

			// Raise an error if it wasn't a value we could set.  
			string foundTileStr = GameData.Instance.GetTileString (tileNum);
			// The type is stored before the check, but if the check fails the throw means no tile
			// is created.
			tileType = tileNum;
			if (foundTileStr == string.Empty) {
				throw new Exception ("Tried to use an unmapped tile number when creating a tile.");
			}
		}

		public int NoiseValue {
			get { return wavePropValue; }
			set { wavePropValue = value; }
		}

		public bool IsVisible {
			get { return isVisible; }
			// Setting this to true also marks the tile as seen. Setting it to false leaves wasSeen
			// unchanged, so the tile remembers that it was once visible.
			set {
				isVisible = value;
				if (isVisible) {
					wasSeen = true;
				}
			}
		}

		public bool WasSeen {
			get { return wasSeen; }
			set { wasSeen = value; }
		}

		public bool IsLockedDoor {
			get { return tileType == TYPE_LOCKED_DOOR; }
		}

		public bool IsDoor {
			get { return tileType == TYPE_DOOR; }
		}

		public bool IsFloor {
			get { return tileType == TYPE_FLOOR; }
		}

		/// <summary>
		/// A closed door is walkable but blocks sight, and an open door is both walkable and
		/// transparent. Walls, locked and secret doors, secret passages and altars are neither.
		/// </summary>
		public bool IsTransparent {
			get { return tileType == TYPE_FLOOR || tileType == TYPE_STAIRS_UP || tileType == TYPE_STAIRS_DOWN
				|| tileType == TYPE_OPEN_DOOR; }
		}

		public bool IsWalkable {
			get {
				return tileType == TYPE_FLOOR || tileType == TYPE_DOOR
					|| tileType == TYPE_STAIRS_UP || tileType == TYPE_STAIRS_DOWN
					|| tileType == TYPE_OPEN_DOOR;
			}
		}

		public bool IsWall {
			get { return tileType == TYPE_WALL; }
		}

        public bool IsStairsUp
        {
            get { return tileType == TYPE_STAIRS_UP; }
        }

        public bool IsStairsDown
        {
            get { return tileType == TYPE_STAIRS_DOWN; }
        }

		public InventoryItem Item {
			get { return item; }
			set { item = value; }
		}

		public bool HasItem {
			get { return item != null; }
		}

		/// <summary>
		/// This reads item without a null check, so call it only when HasItem is true.
		/// </summary>
		public bool ItemIsGold {
			get { return item.Type == InventoryItem.ItemType.Gold; }
		}
		/// <summary>
		/// The setter accepts any number and skips the mapping check that the constructor performs.
		/// </summary>
		public int TileType { get { return tileType; } set { tileType = value; } }
	}
}
