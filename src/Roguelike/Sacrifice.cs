/*
 * Holds a map location and a current hit point value, both set at construction.
 */
using UnityEngine;

namespace Roguelike
{
	class Sacrifice
	{
		public RLMap.IntPoint Location;
		public int CurrHP;

		public Sacrifice(int x, int y, int currHP)
		{
			Location = new RLMap.IntPoint(x, y);
			CurrHP = currHP;
		}
	}
}
