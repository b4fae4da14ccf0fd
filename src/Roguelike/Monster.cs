using System;
using UnityEngine;

namespace Roguelike
{
    /// <summary>
    /// A creature on the current level. GameMap makes them when it builds a level and gives each its
    /// turn after the player's; WorldManager follows them through the static events.
    /// </summary>
    internal class Monster
    {
        public static event Action<Monster> MonsterCreated;
        public static event Action<int, int, int, int, Monster> MonsterMoved;
        public static event Action<Monster> MonsterDied;

        // The kinds, weakest first; on dungeon level n the first n kinds appear. Each row holds the
        // kind's hit points, dexterity, strength and experience, which grow with the level.
        private static readonly string[] descriptions = { "a rat", "a kobold", "a goblin", "an orc", "a troll" };
        private static readonly int[,] toughness = { { 4, 6, 4, 10 }, { 6, 8, 6, 15 }, { 9, 10, 8, 20 }, { 13, 10, 12, 30 }, { 20, 8, 18, 45 } };

        private int kind;
        private int strength;
        private int experience;

        public Monster(int x, int y, int level, System.Random rnd)
        {
            kind = rnd.Next(Math.Min(level, descriptions.Length));
            X = x;
            Y = y;
            CurrHP = toughness[kind, 0] + level;
            Dexterity = toughness[kind, 1] + level;
            strength = toughness[kind, 2] + level;
            experience = toughness[kind, 3] * level;
            MonsterCreated?.Invoke(this);
        }

        public int X { get; private set; }
        public int Y { get; private set; }
        public int CurrHP { get; private set; }
        public int Dexterity { get; private set; }
        public string Description => descriptions[kind];
        // The character sprites after the player's and the sacrifice's are the monsters'.
        public Sprite Icon => SpriteManager.Instance.GetCharSprite(2 + kind);

        public void Damage(int amount)
        {
            CurrHP -= amount;
            if (CurrHP > 0)
            {
                return;
            }
            GameData.Instance.GameMap.RemoveMonster(this);
            MessageSystem.AddMessage("You have killed " + Description + ".", "green");
            Player.Instance.AddExperience(experience);
            MonsterDied?.Invoke(this);
        }

        // Next to the player it attacks; otherwise, when the player's noise reached it, it steps
        // towards the player onto a free neighbour with a lower noise value (on a breadth-first
        // noise map every such neighbour has the lowest one, its own less one).
        public void TakeTurn()
        {
            var player = Player.Instance;
            var map = GameData.Instance.GameMap;
            if (Math.Abs(player.X - X) + Math.Abs(player.Y - Y) == 1)
            {
                // The player's own rule the other way round: the monster misses only when its
                // draw is lower.
                var playerDodge = GameData.Instance.Random.Next(player.Stat("Dexterity").Clamp(0, int.MaxValue));
                var monsterDodge = GameData.Instance.Random.Next(Dexterity);
                if (monsterDodge < playerDodge)
                {
                    MessageSystem.AddMessage(Capitalized + " misses you.", "yellow");
                    return;
                }
                var damage = GameData.Instance.Random.Next(1, (strength / 2).Clamp(2, 500));
                MessageSystem.AddMessage($"{Capitalized} hits you for {damage} damage.", "red");
                player.Damage(damage);
                return;
            }

            var noise = map.NoiseAt(X, Y);
            if (noise < 0 || noise > player.NoiseLevel + 10)
            {
                return;
            }
            foreach (var step in GameMap.Steps)
            {
                int x = X + step.X;
                int y = Y + step.Y;
                if (map.IsWalkablePosition(x, y) && map.NoiseAt(x, y) >= 0 && map.NoiseAt(x, y) < noise
                    && !map.MonsterAt(x, y) && !player.PlayerAt(x, y))
                {
                    var oldX = X;
                    var oldY = Y;
                    X = x;
                    Y = y;
                    MonsterMoved?.Invoke(oldX, oldY, X, Y, this);
                    return;
                }
            }
        }

        private string Capitalized => char.ToUpper(Description[0]) + Description.Substring(1);
    }
}
