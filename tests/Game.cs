using System;
using System.Collections.Generic;
using System.Linq;
using Roguelike;
using UnityEngine;
using Xunit;

// The tests share the game's singletons, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A scene built the way stubs/Host builds it, with a fixed seed, and ways to find places on its level.
class Game
{
    public readonly Host Host = Host.Build();
    public static readonly (int dx, int dy, string command)[] Directions = { (0, 1, "up"), (0, -1, "down"), (-1, 0, "left"), (1, 0, "right") };

    public Game(bool play = true, int seed = 1)
    {
        GameData.Instance.RandomSeed = seed;
        if (play)
        {
            Host.Run("play");
        }
    }

    public static GameMap Map => GameData.Instance.GameMap;
    public static Player Player => Player.Instance;
    public string Messages => Host.MessageText.text;

    public static (int x, int y) Find(Func<int, int, bool> match)
    {
        for (int x = 1; x < GameData.Instance.MapWidth - 1; x++)
        {
            for (int y = 1; y < GameData.Instance.MapHeight - 1; y++)
            {
                if (match(x, y))
                {
                    return (x, y);
                }
            }
        }
        throw new InvalidOperationException("No such tile on this level.");
    }

    // An item that is neither gold, a key nor a caged sacrifice.
    public static (int x, int y) FindItem() => Find((x, y) => Map.HasItem(x, y) && !Map.IsGold(x, y) && Map.ItemDescription(x, y) != string.Empty);

    public static Monster FindMonster()
    {
        var (x, y) = Find(Map.MonsterAt);
        return Map.GetMonster(x, y);
    }

    public static IEnumerable<Transform> Children(GameObject holder) => Enumerable.Range(0, holder.transform.childCount).Select(holder.transform.GetChild);

    public static void Teleport(int x, int y) => Player.PlayerPos = new Vector2(x, y);

    // Puts the player on a free walkable tile next to (x, y) and sends the command towards it.
    public string Into(int x, int y, string command = "")
    {
        foreach (var (dx, dy, direction) in Directions)
        {
            int fromX = x - dx, fromY = y - dy;
            if (Map.IsWalkablePosition(fromX, fromY) && !Map.MonsterAt(fromX, fromY))
            {
                Teleport(fromX, fromY);
                return Host.Run((command + " " + direction).Trim());
            }
        }
        throw new InvalidOperationException("Nothing free beside the tile.");
    }
}
