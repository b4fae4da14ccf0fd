using System.Collections.Generic;

namespace Roguelike
{
    /// <summary>
    /// Timed amounts by name: each Add is one more entry, the indexer sums the live amounts for a
    /// name, and Update counts their time down, dropping those that run out.
    /// </summary>
    internal class MultiIntCollection
    {
        private class Entry
        {
            public string Name;
            public int Amount;
            public int Remaining;
        }

        private List<Entry> entries = new List<Entry>();

        public void Add(string name, int amount, int duration)
        {
            entries.Add(new Entry { Name = name, Amount = amount, Remaining = duration });
        }

        public int this[string name]
        {
            get
            {
                var sum = 0;
                foreach (var entry in entries)
                {
                    if (entry.Name == name)
                    {
                        sum += entry.Amount;
                    }
                }
                return sum;
            }
        }

        public void Update(int timeStep)
        {
            foreach (var entry in entries)
            {
                entry.Remaining -= timeStep;
            }
            entries.RemoveAll(entry => entry.Remaining <= 0);
        }
    }
}
