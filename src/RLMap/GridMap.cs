/*
 * Carves a room-and-corridor layout into the inherited map array. It divides the area into square
 * grid cells, places at most one randomly sized room centred in each chosen cell, and links every
 * room to the one created before it. Generate must be called after construction: it computes the
 * cell counts, resets the map to walls through InitMap, fills the rooms dictionary, then carves
 * floor tiles. Rooms keeps its contents after generation, keyed by creation order from 0, and both
 * PlaceRooms and CreateCorridor read it.
 */
using System.Collections.Generic;

namespace RLMap {
    public class GridMap : Map {
        private int gridX;
        private int gridY;
        private int xBorder;
        private int yBorder;
        /// <summary>
        /// Cell size in tiles. With the default 17 and rooms at most 15 wide, a room stays inside
        /// its cell and leaves at least two wall columns between neighbours.
        /// </summary>
        private int gridSizeX = 17;
        private int gridSizeY = 17;

        private int roomMaxX = 15;
        private int roomMaxY = 15;
        private int roomMinX = 5;
        private int roomMinY = 5;

        private int numRooms = 50;
        private Dictionary<int, IntRectangle> rooms = new Dictionary<int, IntRectangle>();

        public GridMap(int width, int height, int randomSeed = -1) : base(width, height, randomSeed) {

        }

        public int GridSizeX { get { return gridSizeX; } set { gridSizeX = value; } }
        public int GridSizeY { get { return gridSizeY; } set { gridSizeY = value; } }
        public Dictionary<int, IntRectangle> Rooms { get { return rooms; } }

        public override void Generate() {
            // calculate gridSize
            gridX = width / gridSizeX;
            // Integer division drops any leftover strip: a 240-wide map with 17-tile cells gives
            // 14 columns, and the last 2 tiles never hold a room.
            gridY = height / gridSizeY;

            // numRooms must be less than the  total amount of grid spots.  If greater, then only use possible spots
            int spots = (gridX - (2 * xBorder)) * (gridY - (2 * yBorder));
            // Capping the request at the number of cells keeps the free-cell search in CreateRooms
            // from running on once every cell holds a room.
            int rms = numRooms > spots ? spots : numRooms;

            InitMap();
            CreateRooms(rms);
            PlaceRooms();
        }

        /// <summary>
        /// fill the rooms Dictionary with IntRectangles representing rooms in the Map
        /// </summary>
        private void CreateRooms(int num) {
            // Each entry holds -1 for a free cell or the key of the room placed there, so a cell
            // receives at most one room.
            int[,] grid = new int[gridX, gridY];
            int roomX, roomY;
            int x, y, w, h;

            // initialize the grid
            for (int a = 0; a < gridX; a++) {
                for (int b = 0; b < gridY; b++) {
                    grid[a, b] = -1;
                }
            }
            // iterate until set number of rooms is met
            while (rooms.Count < num) {
                roomX = rnd.Next(xBorder, gridX - xBorder);
                roomY = rnd.Next(xBorder, gridY - xBorder);
                // Redraws until an unused cell turns up, which takes more tries as the grid fills.
                while (grid[roomX, roomY] != -1) {
                    roomX = rnd.Next(xBorder, gridX - xBorder);
                    roomY = rnd.Next(xBorder, gridY - xBorder);
                }

                grid[roomX, roomY] = rooms.Count;

                w = rnd.Next(roomMinX, roomMaxX + 1);
                h = rnd.Next(roomMinY, roomMaxY + 1);

                // Centres the room in its cell. For cell (3,2) with w 9 and h 7, x = 51 + 8 - 4 =
                // 55 and y = 34 + 8 - 3 = 39, so the room spans columns 55..63 around centre
                // column 59.
                x = gridSizeX * roomX + gridSizeX / 2 - w / 2;
                y = gridSizeY * roomY + gridSizeY / 2 - h / 2;
                // Using the current count as the key gives consecutive keys 0, 1, 2..., which
                // PlaceRooms relies on when it reads rooms[c] and rooms[c - 1].
                rooms.Add(rooms.Count, new IntRectangle(x, y, w, h));
            }
        }

        /// <summary>
        /// place rooms generated in CreateRooms() and corridors connecting those rooms
        /// </summary>
        private void PlaceRooms() {
            // place first room
            for (int a = rooms[0].Left; a <= rooms[0].Right; a++) {
                for (int b = rooms[0].Top; b <= rooms[0].Bottom; b++) {
                    map[a, b] = 0;
                }
            }

            // Each room after the first is joined to its predecessor, so corridors follow creation
            // order.
            for (int c = 1; c < rooms.Count; c++) {
                for (int a = rooms[c].Left; a <= rooms[c].Right; a++) {
                    for (int b = rooms[c].Top; b <= rooms[c].Bottom; b++) {
                        map[a, b] = 0;
                    }
                }
                // connect corridoors
                CreateCorridor(rooms[c], rooms[c - 1]);
            }
        }

        /// <summary>
        /// create a horizontal and a vertical corridor from room to room
        /// </summary>
        private void CreateCorridor(IntRectangle r1, IntRectangle r2) {
            int r1x, r1y, r2x, r2y;
            int stepx, stepy;
            // Corridors run between room centres: first along the row of r1's centre to r2's
            // centre column, then along that column to r2's centre row, forming an L.
            r1x = r1.Left + r1.Width / 2;
            r1y = r1.Top + r1.Height / 2;
            r2x = r2.Left + r2.Width / 2;
            r2y = r2.Top + r2.Height / 2;

            stepx = r1x < r2x ? 1 : -1;
            stepy = r1y < r2y ? 1 : -1;

            // create horizontal corridor
            while (r1x != r2x) {
                // A tile that is already floor but lies outside every room belongs to an earlier
                // corridor, so the corridor ends there, joined to the existing network. Wall and
                // room tiles are carved or passed through.
                if (map[r1x, r1y] != 1 && !InRoom(r1x, r1y)) {
                    return;
                }
                map[r1x, r1y] = 0;
                r1x += stepx;
            }
            // create vertical corridor
            while (r1y != r2y) {
                if (map[r1x, r1y] != 1 && !InRoom(r1x, r1y)) {
                    return;
                }
                map[r1x, r1y] = 0;
                r1y += stepy;
            }
        }

        /// <summary>
        /// Scans every room with inclusive bounds; this runs for each corridor step, so its cost
        /// grows with the room count.
        /// </summary>
        private bool InRoom(int x, int y) {
            IntPoint p = new IntPoint(x, y);
            foreach (IntRectangle r in rooms.Values) {
                if (r.Contains(p)) {
                    return true;
                }
            }
            return false;

        }


    }
}
