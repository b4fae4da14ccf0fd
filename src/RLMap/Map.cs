/*
 * Base map holding a fixed 240 by 240 tile array, where 1 is wall and 0 is floor, along with a
 * random generator and a text dump; subclasses override Generate to fill it.
 */
using System;

namespace RLMap {
    public class Map {
        protected int width;
        protected int height;
        protected System.Random rnd;
        /// <summary>
        /// Allocated at a fixed size regardless of width and height, so both must be at most 240.
        /// </summary>
        protected int[,] map = new int[240, 240];

        public Map(int Width, int Height, int randomSeed = -1) {
            width = Width;
            height = Height;
            // -1 selects the default time-based seed; any other value reproduces the same
            // sequence.
            if (randomSeed == -1) {
                rnd = new System.Random();
            }
            else {
                rnd = new System.Random(randomSeed);
            }
        }
        public int[,] MapData { get { return map; } }
        /// <summary>
        /// Each read advances rnd and returns a fresh value, which can seed a following map.
        /// </summary>
        public int ContinuingSeed { get { return rnd.Next(); } }
        public override string ToString() {
            string glyphs = " #";
            string output = string.Empty;
            for (int y = 0; y < height; y++) {
                for (int x = 0; x < width; x++) {
                    // Tile values index the glyph string, so 0 prints a space and 1 prints '#'.
                    output += glyphs[map[x, y]];
                }
                output += "\n";
            }
            return output;
        }
        public virtual void InitMap() {
            for (int x = 0; x < width; x++) {
                for (int y = 0; y < height; y++) {
                    map[x, y] = 1;
                }
            }
        }

        public virtual void Generate() {

        }
    }
}
