using System.Collections.Generic;

namespace Roguelike
{
    /// <summary>
    /// Named ints, such as the player's stats, skills and bonuses; a name never set reads 0.
    /// </summary>
    internal class IntCollection
    {
        private Dictionary<string, int> values = new Dictionary<string, int>();

        public int this[string name]
        {
            get => values.TryGetValue(name, out var value) ? value : 0;
            set => values[name] = value;
        }

        /// <summary>
        /// The names set so far.
        /// </summary>
        public List<string> KeyList => new List<string>(values.Keys);
    }
}
