/*
 * Exercises the game end to end, one behaviour per test, through the command strings of the Host
 * that stubs/Host builds. Most tests start from a Game, which sets seed 1 and runs "play" unless
 * told not to. They then set up a case by calling GameData, GameMap and Player directly, for
 * instance moving the player, lowering a stat or adding items, before sending a command and
 * checking the screen it returns, the message log or the objects under the world's holders.
 * Host.Frames is called wherever a panel change or a new level must play out over frames. The last
 * two tests use no scene: one loads the data files, the other builds a GridMap.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Roguelike;
using RLMap;
using UnityEngine;
using Xunit;

// One test for each thing the game does from the Host's commands, through the scene as stubs/Host builds it.
public class JobTests
{
    /// <summary>
    /// Controls and menu are each run twice: the value read after the first run is the baseline,
    /// and the second run must name the panel and move its text upward or recolour its image; no
    /// resting value is checked.
    /// </summary>
    [Fact]
    public void MenuButtonsShowPanelsThatMoveAndQuitAsksTheApplication()
    {
        var game = new Game(play: false);
        game.Host.Run("controls");
        float y = game.Host.ControlsText.localPosition.y;
        Assert.Contains("ControlsPanel", game.Host.Run("controls"));
        Assert.True(game.Host.ControlsText.localPosition.y > y);

        game.Host.Run("menu");
        Color colour = game.Host.MenuImage.color;
        Assert.Contains("InMenuPanel", game.Host.Run("menu"));
        Assert.NotEqual(colour, game.Host.MenuImage.color);

        game.Host.Run("quit");
        Assert.True(Application.QuitRequested);
    }

    /// <summary>
    /// The game is not played through the Host here, so ActivateGame can be called directly and the
    /// loading panel seen active before any frame has run.
    /// </summary>
    [Fact]
    public void PlayBuildsLevelOneBehindTheLoadingPanel()
    {
        var game = new Game(play: false);
        game.Host.Manager.ActivateGame();
        Assert.True(game.Host.DescendPanel.activeSelf);

        game.Host.Frames();
        string screen = game.Host.Screen();
        Assert.False(game.Host.DescendPanel.activeSelf);
        Assert.Equal(1, Game.Player.WorldLevel);
        Assert.True(Game.Map.IsStairsUp(Game.Player.X, Game.Player.Y));
        Assert.Equal(3, Game.Player.Sacrifices.Count);
        Assert.Contains("@", screen);
        Assert.Contains("#", screen);
        Assert.Contains($"Player: {Game.Player.X}, {Game.Player.Y}", screen);
        Assert.Contains("Hunger 100%  Health 100%  Mana 25%", screen);
        Assert.Equal(4, game.Host.World.MonsterHolder.transform.childCount);
        Assert.True(game.Host.World.ItemHolder.transform.childCount >= 6 + 3 + 2);
        // Find throws InvalidOperationException when nothing matches, so this line asserts that
        // level one has a door.
        Game.Find((x, y) => Game.Map.TileType(x, y) == Tile.TYPE_DOOR);
    }

    [Fact]
    public void WalkingMovesOneTileThatWallsStopAndFollowersTrail()
    {
        var game = new Game();
        int startX = Game.Player.X, startY = Game.Player.Y;
        // The step goes to the first walkable neighbour in the order up, down, left, right, and
        // the first follower must then stand on the tile the player left.
        var (dx, dy, direction) = Game.Directions.First(d => Game.Map.IsWalkablePosition(startX + d.dx, startY + d.dy));
        game.Host.Run(direction);
        Assert.Equal((startX + dx, startY + dy), (Game.Player.X, Game.Player.Y));
        Assert.Equal(new IntPoint(startX, startY), Game.Player.Sacrifices[0].Location);

        string back = Game.Directions.First(d => d.dx == -dx && d.dy == -dy).command;
        Assert.Contains("You have trampled one of your sacrifices!", game.Host.Run(back));
        Assert.Equal(8, Game.Player.Sacrifices[2].CurrHP);

        // Walks left along the start row to the first tile that is not walkable or is a door; that
        // tile must be visible and the one beyond it not, so sight stops there.
        int blockX = startX;
        while (Game.Map.IsWalkablePosition(blockX, startY) && Game.Map.TileType(blockX, startY) != Tile.TYPE_DOOR)
        {
            blockX--;
        }
        Assert.True(Game.Map.TileVisible(blockX, startY) && !Game.Map.TileVisible(blockX - 1, startY));
        // Into tries the neighbours in the order of Directions, so ending on (wall.x + 1, wall.y)
        // assumes that the tiles above and below the wall are not free.
        var wall = Game.Find((x, y) => Game.Map.TileType(x, y) == Tile.TYPE_WALL && Game.Map.IsWalkablePosition(x + 1, y));
        game.Into(wall.x, wall.y);
        Assert.Equal(Tile.TYPE_WALL, Game.Map.TileType(wall.x, wall.y));
        Assert.Equal((wall.x + 1, wall.y), (Game.Player.X, Game.Player.Y));

        // No command runs after Teleport, so this relies on setting PlayerPos alone to recompute
        // visibility, while tiles seen before stay marked as seen.
        var (farX, farY) = Game.Find((x, y) => Game.Map.IsWalkablePosition(x, y) && Math.Abs(x - startX) > 30);
        Game.Teleport(farX, farY);
        Assert.True(Game.Map.TileSeen(startX, startY) && !Game.Map.TileVisible(startX, startY));
    }

    [Fact]
    public void WalkingOpensDoorsPicksUpGoldAndAnnouncesItems()
    {
        var game = new Game();
        var door = Game.Find((x, y) => Game.Map.TileType(x, y) == Tile.TYPE_DOOR);
        game.Into(door.x, door.y);
        Assert.Equal(Tile.TYPE_OPEN_DOOR, Game.Map.TileType(door.x, door.y));
        Assert.Equal(door, (Game.Player.X, Game.Player.Y));

        var gold = Game.Find((x, y) => Game.Map.HasItem(x, y) && Game.Map.IsGold(x, y));
        Assert.Matches("You pick up [0-9]+ gold coins", game.Into(gold.x, gold.y));
        Assert.False(Game.Map.HasItem(gold.x, gold.y));

        var item = Game.FindItem();
        Assert.Contains("You see " + Game.Map.ItemDescription(item.x, item.y), game.Into(item.x, item.y));
    }

    [Fact]
    public void LockedDoorBumpsUntilItsKeyIsPickedUp()
    {
        var game = new Game();
        var door = Game.Find(Game.Map.IsLockedDoor);
        Assert.Contains("Ouch! That door is locked.", game.Into(door.x, door.y));
        Assert.True(Game.Map.IsLockedDoor(door.x, door.y));
        // Strength is driven below zero before bashing, yet success and failure both pass, so only
        // that bashing answers with one of its two messages is checked.
        while (Game.Player.Stat("Strength") >= 0)
        {
            Game.Player.Devigorate();
        }
        Assert.Matches("You bash the door open|Ouch! The door did not budge", game.Into(door.x, door.y, "bash"));

        var key = Game.Find((x, y) => Game.Map.HasItem(x, y) && Game.Children(game.Host.World.ItemHolder)
            .Any(t => t.position.x == x && t.position.y == y && t.GetComponent<SpriteRenderer>().sprite.name == "k"));
        game.Into(key.x, key.y);
        Assert.False(Game.Map.HasItem(key.x, key.y));
        // Door ids 0 to 999 are searched for the key just picked up; First throws if the player
        // holds none, and unlocking must open the door and use the key up.
        int id = Enumerable.Range(0, 1000).First(Game.Player.HasKey);
        var keyDoor = Game.Find((x, y) => Game.Map.DoorIDAt(x, y) == id);
        Assert.Contains("You unlock the door with a key.", game.Into(keyDoor.x, keyDoor.y));
        Assert.Equal(Tile.TYPE_OPEN_DOOR, Game.Map.TileType(keyDoor.x, keyDoor.y));
        Assert.False(Game.Player.HasKey(id));
    }

    [Fact]
    public void MeleeHitsOrMissesAndAKillGivesExperienceAndALevel()
    {
        var game = new Game();
        Monster monster = Game.FindMonster();
        // The experience given beforehand is what lets this one kill raise the player to level 2,
        // as the last message check expects.
        Game.Player.AddExperience(49);
        // With Dexterity below zero, up to 100 bumps are made until the rat is gone; each must
        // report a miss or a hit, and the final screen carries the kill and level messages.
        while (Game.Player.Stat("Dexterity") >= 0)
        {
            Game.Player.Slow();
        }
        string screen = string.Empty;
        for (int i = 0; i < 100 && Game.Map.MonsterAt(monster.X, monster.Y); i++)
        {
            screen = game.Into(monster.X, monster.Y);
            Assert.Matches("You slash at a rat (but miss|and hit for [0-9]+ damage)", screen);
        }
        Assert.Contains("You have killed a rat.", screen);
        Assert.Contains("You have gained a level. You are now level 2", screen);
        Assert.Equal(3, Game.Children(game.Host.World.MonsterHolder).Count(t => t.gameObject.activeSelf));
    }

    [Fact]
    public void MonstersComeCloserAttackAndTheLoseScreenLeadsToAFreshGame()
    {
        var game = new Game();
        Monster monster = Game.FindMonster();
        // A noise map of strength 4 is laid from the monster; the player steps up onto a noise-4
        // tile from a noise-3 one, after which the monster's tile reads 3 and exactly one monster
        // object stands at its current coordinates.
        Game.Map.GenerateNoiseMap(monster.X, monster.Y, 4);
        var near = Game.Find((x, y) => Game.Map.NoiseAt(x, y) == 4 && Game.Map.NoiseAt(x, y - 1) == 3);
        Game.Teleport(near.x, near.y - 1);
        game.Host.Run("up");
        Assert.Equal(3, Game.Map.NoiseAt(monster.X, monster.Y));
        Assert.Single(Game.Children(game.Host.World.MonsterHolder), t => t.position.x == monster.X && t.position.y == monster.Y);

        string screen = string.Empty;
        while (Game.Map.MonsterAt(monster.X, monster.Y) && !Regex.IsMatch(screen, "A rat (misses you|hits you for [0-9]+ damage)"))
        {
            screen = game.Into(monster.X, monster.Y);
        }
        Assert.Matches("A rat (misses you|hits you for [0-9]+ damage)", screen);

        // Potion descriptions are sampled before dying so that the fresh game, under the same
        // seed, can be checked to describe every sampled ID the same way.
        string potions = PotionColours();
        // Damage equal to the current hit points kills; carriage returns are removed so the menu
        // check holds with either line ending.
        Game.Player.Damage(Game.Player.CurrHP);
        game.Host.Frames();
        Assert.True(game.Host.LosePanel.activeSelf);
        Assert.StartsWith("Panels: InMenuPanel\n", game.Host.Run("menu").Replace("\r", ""));
        game.Host.Run("play");
        Assert.Equal((1, 1, 3), (Game.Player.WorldLevel, Game.Player.Level, Game.Player.Sacrifices.Count));
        Assert.Equal(Game.Player.MaxHP, Game.Player.CurrHP);
        Assert.Equal(potions, PotionColours());
    }

    /// <summary>
    /// Draws 200 potions and lists, in ID order, each ID that appears followed by the first
    /// description drawn for it.
    /// </summary>
    static string PotionColours() => string.Join(" ", Enumerable.Range(0, 200).Select(_ => InventoryItem.CreateItem(InventoryItem.ItemType.Potion))
        .GroupBy(p => p.ID).OrderBy(g => g.Key).Select(g => g.Key + g.First().Description));

    [Fact]
    public void PickingUpTakesTheItemUnlessTheTileIsEmptyOrThePackFull()
    {
        var game = new Game();
        Assert.Contains("There is nothing here to pick up.", game.Host.Run("g"));

        var item = Game.FindItem();
        string description = Game.Map.ItemDescription(item.x, item.y);
        game.Into(item.x, item.y);
        Assert.Contains("You pick up " + description, game.Host.Run("g"));
        Assert.Equal(description, Assert.Single(Game.Player.CarriedItems).Description);
        Assert.False(Game.Map.HasItem(item.x, item.y));

        // One picked-up item plus nine added foods fill the pack, so the next pickup must be
        // refused and the item left on its tile.
        for (int i = 0; i < 9; i++)
        {
            Game.Player.AddItem(InventoryItem.CreateItem(InventoryItem.ItemType.FoodDrink));
        }
        var next = Game.FindItem();
        game.Into(next.x, next.y);
        Assert.Contains("You can't carry any more. You must use an item.", game.Host.Run("g"));
        Assert.True(Game.Map.HasItem(next.x, next.y));
    }

    [Fact]
    public void InventoryListsItemsWithTheirButtonsAndUsesThem()
    {
        var game = new Game();
        Game.Player.AddItem(InventoryItem.CreateItem(InventoryItem.ItemType.FoodDrink));
        Game.Player.AddItem(InventoryItem.CreateItem(InventoryItem.ItemType.Potion));
        Game.Player.PassTime(1);
        string screen = game.Host.Run("i");
        // The first entry carries a star and both Consume and Identify buttons; the potion entry
        // has only Consume.
        Assert.Matches("1\\. .+ \\*  \\[Consume\\]  \\[Identify\\]", screen);
        Assert.Matches("2\\. A [a-z]+ potion\\.  \\[Consume\\]\r?\n", screen);

        screen = game.Host.Run("identify 1");
        Assert.Matches("You (have identified the item as|failed to identify the item)", screen);

        InventoryItem potion = Game.Player.CarriedItems.Last();
        screen = game.Host.Run("eat " + Game.Player.CarriedItems.Count);
        Assert.DoesNotContain(potion, Game.Player.CarriedItems);

        InventoryItem food = Game.Player.CarriedItems.FirstOrDefault(i => i.Consumable);
        if (food != null)
        {
            game.Host.Run("eat 1");
            Assert.DoesNotContain(food, Game.Player.CarriedItems);
            Assert.Equal(Game.Player.MaxFullness, Game.Player.Fullness);
        }
        Assert.DoesNotContain("InventoryPanel", game.Host.Run("i"));
        Assert.Equal(GameData.GameStates.GS_PLAYING, GameData.Instance.GameState);
    }

    [Fact]
    public void SacrificeGivesUpTheLastFollowerOnlyBesideAnAltar()
    {
        var game = new Game();
        Assert.Contains("You can't sacrifice right now...", game.Host.Run("s"));
        Assert.Equal(3, Game.Player.Sacrifices.Count);

        var altar = Game.Find((x, y) => Game.Map.TileType(x, y) == Tile.TYPE_ALTAR);
        // Find scans column by column, so this is the first walkable tile in the 3 by 3 block
        // around the altar, which may be the altar tile itself.
        var beside = Game.Find((x, y) => Math.Abs(x - altar.x) <= 1 && Math.Abs(y - altar.y) <= 1 && Game.Map.IsWalkablePosition(x, y));
        Game.Teleport(beside.x, beside.y);
        Assert.Contains("Balthazar has accepted your sacrifice", game.Host.Run("s"));
        Assert.Equal(2, Game.Player.Sacrifices.Count);
        Assert.Equal(5 + 6, Game.Player.CurrMana);
    }

    [Fact]
    public void SpellCostsManaAndLookReportsTheMonstersHitPoints()
    {
        var game = new Game();
        Monster monster = Game.FindMonster();
        Assert.Contains($"The creature at ({monster.X}, {monster.Y}) has HP of {monster.CurrHP}", game.Host.Run($"look {monster.X} {monster.Y}"));

        string screen = game.Host.Run($"spell {monster.X} {monster.Y}");
        Assert.Matches("You call on the power of Balthazar (but your spell is dodged|and a rat takes [0-9]+ damage)", screen);
        Assert.Equal(3, Game.Player.CurrMana);

        Game.Player.CurrMana = 1;
        Assert.Contains("You try to call on the power of Balthazar but cannot.", game.Host.Run($"spell {monster.X} {monster.Y}"));
        Assert.Equal(1, Game.Player.CurrMana);

        // With Intelligence below zero and ample mana, up to 40 casts are made, and one of them
        // must deal 0 damage.
        while (Game.Player.Stat("Intelligence") >= 0)
        {
            Game.Player.Unwisen();
        }
        Game.Player.CurrMana = 100;
        screen = string.Empty;
        for (int i = 0; i < 40 && !screen.Contains("takes 0 damage"); i++)
        {
            screen = game.Host.Run($"spell {monster.X} {monster.Y}");
        }
        Assert.Contains("and a rat takes 0 damage.", screen);
    }

    [Fact]
    public void StairsLeadDownAndBackUpToTheSameLevelAndOutWithTheAmulet()
    {
        var game = new Game();
        // The player starts on the level's up stairs, so descending is refused there and climbing
        // is refused without the Amulet.
        Assert.Contains("There are no stairs down here...", game.Host.Run("d"));
        Assert.Contains("You cannot leave the dungeon before you find the Amulet of Yendor!", game.Host.Run("u"));
        int[,] layout = Layout();

        var down = Game.Find(Game.Map.IsStairsDown);
        Game.Teleport(down.x, down.y);
        // The D key goes straight into Input and one 60-per-second frame runs, so the loading
        // panel is seen before Frames completes the descent.
        Input.PressKey(KeyCode.D);
        Engine.Frame(1f / 60f);
        Assert.True(game.Host.DescendPanel.activeSelf);
        game.Host.Frames();
        var up = (x: Game.Player.X, y: Game.Player.Y);
        Assert.Equal(2, Game.Player.WorldLevel);
        Assert.True(Game.Map.IsStairsUp(up.x, up.y));
        Assert.Equal(3 + 2, Game.Children(game.Host.World.MonsterHolder).Count(t => Game.Map.MonsterAt((int)t.position.x, (int)t.position.y)));
        Assert.Contains("There are no stairs up here...", game.Host.Run("left") + game.Host.Run("u"));

        Game.Teleport(up.x, up.y);
        // Climbing back must land on level one's down stairs with the saved layout, not a newly
        // generated level.
        game.Host.Run("u");
        Assert.Equal((1, down.x, down.y), (Game.Player.WorldLevel, Game.Player.X, Game.Player.Y));
        Assert.Equal(layout, Layout());

        up = Game.Find(Game.Map.IsStairsUp);
        Game.Teleport(up.x, up.y);
        Game.Player.AddItem(InventoryItem.CreateItem(InventoryItem.ItemType.Amulet));
        Assert.Contains("WinPanel", game.Host.Run("u"));
    }

    /// <summary>
    /// Open doors are recorded as closed doors, so doors opened while walking do not make two
    /// layouts of the same level differ.
    /// </summary>
    static int[,] Layout()
    {
        int[,] layout = new int[GameData.Instance.MapWidth, GameData.Instance.MapHeight];
        for (int x = 0; x < layout.GetLength(0); x++)
        {
            for (int y = 0; y < layout.GetLength(1); y++)
            {
                layout[x, y] = Game.Map.TileType(x, y) == Tile.TYPE_OPEN_DOOR ? Tile.TYPE_DOOR : Game.Map.TileType(x, y);
            }
        }
        return layout;
    }

    [Fact]
    public void HungerWarnsOnceAndStarvationEndsTheGame()
    {
        var game = new Game();
        // Time passes until fullness drops below 1000, then two more turns, and the hunger warning
        // must appear exactly once over them.
        while (Game.Player.Fullness >= 1000)
        {
            Game.Player.PassTime(1);
        }
        Game.Player.PassTime(1);
        Game.Player.PassTime(1);
        Assert.Single(Regex.Matches(game.Messages, "You are starting to feel hungry."));
        while (Game.Player.IsAlive)
        {
            Game.Player.PassTime(1);
        }
        Assert.Contains("You are feeling very faint.", game.Messages);
        Assert.Contains("You have died from starvation.", game.Messages);
        game.Host.Frames();
        Assert.True(game.Host.LosePanel.activeSelf);
    }

    [Fact]
    public void TheLogKeepsTheLastFiveColouredMessagesAndTheMetersFollowThePlayer()
    {
        var game = new Game();
        // Six commands give six messages, of which the log keeps five: the sacrifice refusal is
        // dropped and the no-stairs message opens the log, so it runs oldest first.
        foreach (string command in new[] { "s", "d", "g", "g", "g", "g" })
        {
            game.Host.Run(command);
        }
        Assert.DoesNotContain("sacrifice", game.Messages);
        Assert.StartsWith("<color=red>There are no stairs down here...</color>\r\n<color=yellow>There is nothing here", game.Messages);
        Assert.Equal(5, Regex.Matches(game.Messages, "<color=[a-z]+>[^<]+</color>\r\n").Count);

        Game.Player.Damage(5);
        Game.Player.CurrMana = 10;
        Assert.Contains("Hunger 100%  Health 67%  Mana 50%", game.Host.Run("g"));
    }

    [Fact]
    public void LoadAssetsReadsRacesAndClassesFromTheDataFiles()
    {
        // The data files are copied to a temporary folder, a sixth race is appended there, and
        // that folder becomes the working directory for LoadAssets, leaving the shipped files
        // untouched.
        string home = Directory.GetCurrentDirectory();
        string copy = Directory.CreateTempSubdirectory().FullName;
        try
        {
            Directory.CreateDirectory(Path.Combine(copy, "DataFiles"));
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "DataFiles")))
            {
                File.Copy(file, Path.Combine(copy, "DataFiles", Path.GetFileName(file)));
            }
            // The \n is written to the file as a backslash and an n; the later assertion expects a
            // real newline in the description.
            File.AppendAllText(Path.Combine(copy, "DataFiles", "Races.txt"), "Orc=Orcs...\\nare strong\n");
            Directory.SetCurrentDirectory(copy);
            GameData.LoadAssets();
            // Waits through up to 5000 one-millisecond sleeps for the load to reach 100 percent
            // with its thread stopped; this is inside the try, so the copy is deleted only after
            // the load ends or the wait runs out.
            for (int i = 0; i < 5000 && (GameData.LoadPercentComplete < 100 || GameData.LoadThreadRunning); i++)
            {
                System.Threading.Thread.Sleep(1);
            }
        }
        finally
        {
            Directory.SetCurrentDirectory(home);
            Directory.Delete(copy, true);
        }
        Assert.Equal((100, false), (GameData.LoadPercentComplete, GameData.LoadThreadRunning));
        Assert.Equal(new[] { "Dwarf", "Elf", "Gnome", "Halfling", "Human", "Orc" }, GameData.RaceNames);
        Assert.Equal("Orcs...\nare strong", GameData.RaceDescriptions[5]);
        Assert.Equal(new[] { "Warrior", "Wizard", "Thief" }, GameData.ClassNames);
        Assert.StartsWith("A thief is nimble", GameData.ClassDescriptions[2]);
        Assert.Contains("\n\nThe nimbleness", GameData.ClassDescriptions[2]);
    }

    [Fact]
    public void GridMapDrawsTheSameRoomsForTheSameSeedInsideAWallBorder()
    {
        // Two maps with the same size and seed 7 must print identically, inside a border of '#',
        // with 25 rooms.
        var map = new GridMap(85, 85, 7);
        map.Generate();
        var again = new GridMap(85, 85, 7);
        again.Generate();
        string[] rows = map.ToString().Split('\n');
        Assert.Equal(map.ToString(), again.ToString());
        Assert.Equal(new string('#', 85), rows[0]);
        Assert.All(rows.Take(85), row => Assert.True(row[0] == '#' && row[84] == '#'));
        Assert.Equal(25, map.Rooms.Count);
        // Crossing rectangles intersect, while two that only share the edge at x = 5 do not.
        Assert.True(new IntRectangle(0, 5, 20, 3).Intersects(new IntRectangle(5, 0, 3, 20)));
        Assert.False(new IntRectangle(0, 0, 5, 5).Intersects(new IntRectangle(5, 0, 5, 5)));
        Assert.All(map.Rooms.Values, room => Assert.All(Enumerable.Range(room.Top, room.Height),
            y => Assert.Equal(new string(' ', room.Width), rows[y].Substring(room.Left, room.Width))));
    }
}
