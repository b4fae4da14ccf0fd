/*
 * Tests rules for timed food bonuses, locked doors, noise-driven monster movement and the deepest
 * level. Each test drives the real game singleton through a fresh Game, finds tiles with
 * Game.Find, and then checks both the screen text and the map or player state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Roguelike;
using RLMap;
using Xunit;

// The rules beneath hunger, locked doors, monsters' steps and the deepest level, through the game's own code.
public class RuleTests
{
    [Fact]
    public void TimedFoodBonusDrainsWhileItLastsAndNotOnTheTurnItEnds()
    {
        new Game();
        Game.Player.MetabolismUp();
        // Records the fullness lost on each single turn, so the bonus turns and the normal turns
        // can be counted apart.
        var drains = new List<int>();
        for (int i = 0; i < 25; i++)
        {
            int before = Game.Player.Fullness;
            Game.Player.PassTime(1);
            drains.Add(before - Game.Player.Fullness);
        }
        // Turns with the bonus lose 14 fullness each; every later turn must lose the normal 4, so
        // the bonus can never come back or overlap its last turn.
        int raised = drains.TakeWhile(d => d == 14).Count();
        Assert.InRange(raised, 2, 18);
        Assert.All(drains.Skip(raised), d => Assert.Equal(4, d));
    }

    [Fact]
    public void LockedDoorsOpenOnlyForTheirOwnKeyAThiefsPickOrABash()
    {
        var game = new Game();
        var doors = new List<(int x, int y)>();
        for (int i = 0; i < 3; i++)
        {
            // Each search skips doors already found, giving three different locked doors.
            doors.Add(Game.Find((x, y) => Game.Map.IsLockedDoor(x, y) && !doors.Contains((x, y))));
        }
        // The key matches only the second door's ID, so the first door must still refuse entry.
        int id = Game.Map.DoorIDAt(doors[1].x, doors[1].y);
        Game.Player.AddItem(InventoryItem.CreateKey(id));
        Assert.Contains("Ouch! That door is locked.", game.Into(doors[0].x, doors[0].y));
        Assert.Contains("You unlock the door with a key.", game.Into(doors[1].x, doors[1].y));
        Assert.False(Game.Map.IsLockedDoor(doors[1].x, doors[1].y));

        string screen;
        do
        {
            int hp = Game.Player.CurrHP;
            // A bash either opens the door or costs hit points; healing after each try lets the
            // loop keep going until the door opens.
            screen = game.Into(doors[0].x, doors[0].y, "bash");
            Assert.True(screen.Contains("You bash the door open.") || Game.Player.CurrHP < hp);
            Game.Player.HealAll();
        }
        while (Game.Map.IsLockedDoor(doors[0].x, doors[0].y));
        Assert.Equal(Tile.TYPE_OPEN_DOOR, Game.Map.TileType(doors[0].x, doors[0].y));

        // Class 2 is regenerated with a Lockpick skill, so walking into a locked door tries to
        // pick it, and the loop repeats until one try succeeds.
        Game.Player.PlayerClass = 2;
        Game.Player.Generate();
        Assert.True(Game.Player.Skill("Lockpick") > 0);
        do
        {
            screen = game.Into(doors[2].x, doors[2].y);
            Assert.Matches("You (pick the lock and open the door|do not have the key and failed to pick the lock)", screen);
        }
        while (Game.Map.IsLockedDoor(doors[2].x, doors[2].y));
    }

    [Fact]
    public void NoiseStepsReachAMonsterThatStepsCloserUnlessItHeardNothingOrAFollowerIsInTheWay()
    {
        new Game();
        Monster monster = Game.FindMonster();
        Game.Map.GenerateNoiseMap(monster.X, monster.Y, 3);
        var at = Game.Find((x, y) => Game.Map.NoiseAt(x, y) == 3);
        Game.Teleport(at.x, at.y);
        var from = (monster.X, monster.Y);

        Game.Map.GenerateNoiseMap(at.x, at.y, 2);
        // Noise values count steps from the source, which is 0, and -1 means out of range; a
        // monster three steps away hears nothing at range 2 and stays put.
        Assert.Equal((0, -1), (Game.Map.NoiseAt(at.x, at.y), Game.Map.NoiseAt(monster.X, monster.Y)));
        Game.Map.UpdateMonsters();
        Assert.Equal(from, (monster.X, monster.Y));

        Game.Map.GenerateNoiseMap(at.x, at.y, 50);
        // These are the monster's neighbouring tiles that lie one step nearer the player.
        var closer = GameMap.Steps.Select(s => new IntPoint(monster.X + s.X, monster.Y + s.Y)).Where(p => Game.Map.NoiseAt(p.X, p.Y) == 2).ToList();
        for (int i = 0; i < closer.Count; i++)
        {
            // Putting followers on every nearer tile blocks each move the monster could make
            // toward the player.
            Game.Player.Sacrifices[i].Location = closer[i];
        }
        Game.Map.UpdateMonsters();
        Assert.Equal(from, (monster.X, monster.Y));

        Game.Player.Sacrifices.ForEach(s => s.Location = new IntPoint(at.x, at.y));
        Game.Map.UpdateMonsters();
        Assert.Contains(new IntPoint(monster.X, monster.Y), closer);
    }

    [Fact]
    public void TheDeepestLevelHoldsTheAmuletInsteadOfStairsDown()
    {
        var game = new Game();
        Game.Player.WorldLevel = GameData.maxLevel - 1;
        var down = Game.Find(Game.Map.IsStairsDown);
        Game.Teleport(down.x, down.y);
        game.Host.Run("d");
        Assert.Equal(GameData.maxLevel, Game.Player.WorldLevel);
        // Find throws when no tile matches, which proves this level has no stairs down.
        Assert.Throws<InvalidOperationException>(() => Game.Find(Game.Map.IsStairsDown));

        var amulet = Game.Find((x, y) => Game.Map.HasItem(x, y) && Game.Map.ItemDescription(x, y) == "the amulet of Yendor");
        Game.Teleport(amulet.x, amulet.y);
        Assert.Contains("You now have the amulet of Yendor", game.Host.Run("g"));
        Assert.True(Game.Player.HasAmulet);
    }
}
