/*
 * Keeps one shared player record, created lazily through Instance and dropped by Reset, that rolls
 * stats and skills when built and holds position, health, mana, hunger, experience, gold, keys,
 * equipment and a line of following sacrifices. Generate works in a fixed order: base stats, race
 * and class adjustments, derived combat skills, then race and class skill values. TryMove handles
 * each step. It attacks a monster on the target tile, walks there while dragging the follower line
 * behind, or deals with a locked door by key, lockpick or bashing. Almost every action reports
 * through MessageSystem and reaches the map through GameData.Instance. PassTime updates timed
 * bonuses, drains fullness and then lets monsters act, while Damage and starvation end the game by
 * setting the dead state.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Roguelike
{
    /// <summary>
    /// GameData.Instance must be reachable when the first Player is built, because Generate draws
    /// every roll from its Random.
    /// </summary>
    internal class Player
    {
        // Auxiliary Enums
        enum Race
        {
            Dwarf,
            Elf,
            Gnome,
            Halfling,
            Human,
            /// <summary>
            /// Count comes after the real races, so Dwarf through Human keep the values 0 to 4 that
            /// PlayerRace's setter bounds against.
            /// </summary>
            Count
        };

        enum Class
        {
            Warrior,
            Wizard,
            Thief,
            Count
        };

        enum Gender
        {
            Male,
            Female,
            Count
        };
        
        // Singleton
        private static Player _instance = null;
        /// <summary>
        /// Total experience needed to leave each level, indexed by the current level: at level 1
        /// the next level needs 50, at level 3 it needs 350. AddExperience stops raising level once
        /// it reaches Length - 1, which is 11.
        /// </summary>
        private static int[] RequiredXP = {0, 50, 150, 350, 750, 1550, 3150, 6250, 12650, 25450, 51050, 102250};
        
        // Constants
        private const int maxFullness = 2500;
        /// <summary>
        /// Radius passed to GameMap.GenerateNoiseMap whenever a step or an opened door makes noise.
        /// </summary>
        private const int maxNoiseDistance = 50;

        // Member Variables
        private int x;
        private int y;
        private int level = 1;
        private int centerX;
        private int centerY;
        private Sprite sprite;
        private Sprite pixel;
        private int worldLevel;
        private int currHP = 15;
        private int maxHP = 15;
        private int currMana = 0;
        private int maxMana = 20;
        private int experience = 0;
        private int gold = 0;
        private int time = 0;
        /// <summary>
        /// Starts full; PassTime lowers it on every call and Consume refills it to maxFullness.
        /// </summary>
        private int fullness = maxFullness;
        private bool hasAmulet = false;
        /// <summary>
        /// Each hunger warning fires once per hunger cycle; Consume clears both flags so they can
        /// fire again.
        /// </summary>
        private bool hungryMessage = false;
        private bool faintMessage = false;
        private string name = string.Empty;
        private Race playerRace;
        private Class playerClass;
        private Gender playerGender;
        /// <summary>
        /// Holds every non-key item, equipped or not; CarriedItems filters out the equipped ones,
        /// while NoiseLevel counts them all.
        /// </summary>
        private List<InventoryItem> items = new List<InventoryItem>();
        /// <summary>
        /// Keys are kept apart from items, so they add no noise and never appear in CarriedItems.
        /// </summary>
        private List<InventoryItem> keys = new List<InventoryItem>();
        private Dictionary<InventoryItem.EquipmentSlot, InventoryItem> equippedItems = new Dictionary<InventoryItem.EquipmentSlot, InventoryItem>();
        /// <summary>
        /// Ordered follower line: index 0 walks directly behind the player and the last entry is
        /// the one Sacrifice consumes.
        /// </summary>
        private List<Sacrifice> sacrifices = new List<Sacrifice>();
        private IntCollection stats = new IntCollection();
        private IntCollection skills = new IntCollection();
        /// <summary>
        /// Stat and Skill add base values, these permanent bonuses and the timed bonuses together;
        /// Generate replaces all four collections.
        /// </summary>
        private IntCollection bonuses = new IntCollection();
        private MultiIntCollection timedBonuses = new MultiIntCollection();

        // Constructor
        public Player()
        {
            // The fields are set directly rather than through X and Y, so construction makes no
            // call into the map's visibility update. Race, class and gender still hold their enum
            // defaults here, so the first roll is a male Dwarf Warrior.
            x = 0;
            y = 0;
            Generate();
        }

        // Singleton Instance
        public static Player Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Player();  
                }
                return _instance;
            }
        }

        public static void Reset()
        {
            // Only drops the reference; the next Instance access builds and rolls a fresh Player.
            _instance = null;
        }
        
        // Properties
        public int Fullness => fullness;
        public int MaxFullness => maxFullness;
        public List<Sacrifice> Sacrifices => sacrifices;

        public int X
        {
            get => x;
            set
            {
                x = value;
                // Every position change refreshes the map's visible area, so assigning X and then
                // Y refreshes twice; PlayerPos sets both with a single refresh.
                GameData.Instance.GameMap.UpdateVisible();
            }
        }

        public int Y
        {
            get => y;
            set
            {
                y = value;
                GameData.Instance.GameMap.UpdateVisible();
            }
        }

        public int CurrHP => currHP;

        public int MaxHP => maxHP;

        public int CurrMana
        {
            get => currMana;
            set => currMana = value;
        }

        public int MaxMana => maxMana; 

        public int Time => time;

        public bool IsAlive => currHP > 0;

        public Vector2 PlayerPos
        {
            get => new Vector2(x, y);
            set
            {
                // The int cast truncates toward zero, so (3.9, 2.1) becomes (3, 2).
                x = (int) value.x;
                y = (int) value.y;
                GameData.Instance.GameMap.UpdateVisible();
            }
        }
        
        public int NoiseLevel
        {
            get
            {
                // Each follower adds 2, then each held item adds its own Noise; three followers
                // plus items with noise 1 and 3 give a level of 10.
                var result = 2*sacrifices.Count;
                foreach (var item in items)
                {
                    result += item.Noise;
                }

                return result;
            }
        }

        public int Level
        {
            get => level;
            set => level = value;
        }

        public int WorldLevel
        {
            get => worldLevel;
            set => worldLevel = value;
        }

        public bool HasAmulet => hasAmulet;

        public string Name
        {
            get => name;
            set => name = value;
        }

        public int PlayerRace
        {
            get => (int) playerRace;
            // ClampWrap bounds the raw int before the cast; a new race or class changes stats and
            // skills only when Generate runs again.
            set => playerRace = (Race) value.ClampWrap(0, 4);
        }

        public int PlayerClass
        {
            get => (int) playerClass;
            set => playerClass = (Class) value.ClampWrap(0, 2);
        }

        public int PlayerGender
        {
            get => (int) playerGender;
            set => playerGender = (Gender) value.ClampWrap(0, 1);
        }

        /// <summary>
        /// Builds a new list on every read, so adding to or removing from the result leaves the
        /// inventory unchanged.
        /// </summary>
        public List<InventoryItem> CarriedItems => 
            items.Where(i => i.EquippedSlot == InventoryItem.EquipmentSlot.None).ToList();

        public IntCollection Skills => skills;
        public IntCollection Stats => stats;
        public List<string> SkillNames => skills.KeyList;
        public List<string> StatNames => stats.KeyList;

        // Initial character generation based on player's choices
        public void Generate()
        {
            // Replacing the collections discards earlier rolls and any timed bonuses, but HP,
            // mana, level, experience and inventory are left as they are.
            stats = new IntCollection();
            skills = new IntCollection();
            bonuses = new IntCollection();
            timedBonuses = new MultiIntCollection();
            // Each base stat is drawn with Random.Next(3, 18); no class branch gives a bonus to
            // Stamina.
            stats["Strength"] = GameData.Instance.Random.Next(3, 18);
            stats["Stamina"] = GameData.Instance.Random.Next(3, 18);
            stats["Dexterity"] = GameData.Instance.Random.Next(3, 18);
            stats["Intelligence"] = GameData.Instance.Random.Next(3, 18);

            // The race Stats methods write Visibility and Food into skills, not stats, and they
            // run before UpdateSkills.
            switch (playerRace)
            {
                case Race.Dwarf:
                    DwarfStats();
                    break;
                case Race.Elf:
                    ElfStats();
                    break;
                case Race.Gnome:
                    GnomeStats();
                    break;
                case Race.Halfling:
                    HalflingStats();
                    break;
                case Race.Human:
                    HumanStats();
                    break;
            }

            // Class bonuses go into bonuses, not stats, and they must exist before UpdateSkills
            // because Stat includes them. Strength 10 with a Warrior bonus of 3 and Stamina 8
            // gives Unarmed Combat 21.
            switch (playerClass)
            {
                case Class.Thief:
                    ThiefStats();
                    break;
                case Class.Warrior:
                    WarriorStats();
                    break;
                case Class.Wizard:
                    WizardStats();
                    break;
            }

            // The derived skills are computed only here, from the Stat values at this moment;
            // later stat gains from levelling or timed effects do not change them.
            UpdateSkills();
            // This resets Visibility to 5 after the race step wrote it, so the race skill switch
            // below is what gives Dwarves 10 and Elves 8. Food values survive because this touches
            // only Visibility.
            DefaultRaceSkills();
            
            switch (playerRace)
            {
                case Race.Dwarf:
                    DwarfSkills();
                    break;
                case Race.Elf:
                    ElfSkills();
                    break;
                case Race.Gnome:
                    GnomeSkills();
                    break;
                case Race.Halfling:
                    HalflingSkills();
                    break;
                case Race.Human:
                    HumanSkills();
                    break;
            }

            switch (playerClass)
            {
                case Class.Thief:
                    ThiefSkills();
                    break;
                case Class.Warrior:
                    WarriorSkills();
                    break;
                case Class.Wizard:
                    WizardSkills();
                    break;
            }
            
            // Starting mana is a quarter of the maximum by integer division: 20 / 4 gives 5.
            currMana = maxMana / 4;
        }

        public void GenerateSacrifices()
        {
            // Appends three followers with 10 HP each on the player's own tile; they spread out
            // over later steps, since each step moves every follower into its predecessor's tile.
            for (var i = 0; i < 3; i++)
            {
                sacrifices.Add(new Sacrifice(x, y, 10));
            }
        }

        // Skill/Stat System functions
        private void UpdateSkills()
        {
            // Each combat skill is the sum of two Stat values, except Magic Combat, which is twice
            // Intelligence; Intelligence 12 gives 24.
            skills["Unarmed Combat"] = Stat("Strength") + Stat("Stamina");
            skills["Melee Combat"] = Stat("Strength") + Stat("Dexterity");
            skills["Ranged Combat"] = Stat("Intelligence") + Stat("Dexterity");
            skills["Magic Combat"] = 2 * Stat("Intelligence");
            skills["Combat Defense"] = Stat("Dexterity") + Stat("Stamina");
            skills["Magic Defense"] = Stat("Intelligence") + Stat("Stamina");
        }

        public void DefaultRaceSkills()
        {
            skills["Visibility"] = 5;
        }

        public void DwarfSkills()
        {
            skills["Visibility"] = 10;
            skills["Food"] = -1;
        }

        public void ElfSkills()
        {
            skills["Visibility"] = 8;
        }

        public void GnomeSkills()
        {
        }

        public void HalflingSkills()
        {
            skills["Food"] = 1;
        }

        public void HumanSkills()
        {
        }

        public void ThiefSkills()
        {
            // Draws from 4 up to twice Dexterity, including the Thief bonus, and then adds 1;
            // Dexterity 12 gives Random.Next(4, 24) + 1. Of the classes, only thieves receive this
            // entry, and TryMove's lockpick branch checks it against zero.
            skills["Lockpick"] = GameData.Instance.Random.Next(4, 2*Stat("Dexterity")) + 1;
        }

        public void WarriorSkills()
        {
            // Warrior bonuses go into bonuses, so Skill adds them on top of the derived skill and
            // the stored skill value stays unchanged.
            bonuses["Melee Combat"] = GameData.Instance.Random.Next(2, 6);
            bonuses["Combat Defense"] = GameData.Instance.Random.Next(2, 6);
        }

        public void WizardSkills()
        {
            // Wizards draw from Random.Next(2, 7), one wider than the Warrior bonuses and the
            // class stat bonuses.
            bonuses["Magic Combat"] = GameData.Instance.Random.Next(2, 7);
            bonuses["Magic Defense"] = GameData.Instance.Random.Next(2, 7);
        }

        public void DwarfStats()
        {
            skills["Visibility"] = 10;
            skills["Food"] = -1;
        }

        public void ElfStats()
        {
            skills["Visibility"] = 8;    
        }

        public void GnomeStats()
        {
        }

        public void HalflingStats()
        {
            skills["Food"] = 1;
        }

        public void HumanStats()
        {
        }

        public void ThiefStats()
        {
            // AddBonus and RemoveBonus only change names already listed in bonuses' KeyList, such
            // as the names set by these class methods.
            bonuses["Dexterity"] = GameData.Instance.Random.Next(2, 6);
        }

        public void WarriorStats()
        {
            bonuses["Strength"] = GameData.Instance.Random.Next(2, 6);
        }

        public void WizardStats()
        {
            bonuses["Intelligence"] = GameData.Instance.Random.Next(2, 6);
        }

        /// <summary>
        /// Returns true for the player's own tile and also for any follower's tile.
        /// </summary>
        public bool PlayerAt(int x, int y)
        {
            if (X == x && Y == y)
            {
                return true;
            }

            foreach (var sacrifice in sacrifices)
            {
                if (sacrifice.Location.X == x && sacrifice.Location.Y == y)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the player moved or a door was opened. Attacking a monster, a
        /// failed pick or bash, and an invalid tile that is not a locked door all return false. The
        /// bashing flag matters only at a locked door.
        /// </summary>
        public bool TryMove(int x, int y, bool bashing = false)
        {
            // Check the map to see if player can move to the new position. If it can then pickup
            // any keys or sacrifices and then process noise and sacrifices.
            // We move all the sacrifices back by one and set the first position to the old player position before 
            // the player has moved. For trampling a sacrifice, we need to check if the player will step on top of 
            // the sacrifice after moving that sacrifice back by one.
            if (GameData.Instance.IsValidPosition(x, y))
            {
                // An occupied tile turns the move into an attack, and the player stays in place.
                if (GameData.Instance.GameMap.MonsterAt(x, y))
                {
                    // Try to attack the monster
                    Monster monster = GameData.Instance.GameMap.GetMonster(x, y);
                    
                    // Compute whether the attack hits
                    var monsterDodge = GameData.Instance.Random.Next(monster.Dexterity);
                    // Each side draws below its own Dexterity, and the player misses only when its
                    // draw is lower; an equal draw hits.
                    var playerDodge = GameData.Instance.Random.Next(Stat("Dexterity").Clamp(0, int.MaxValue));
                    if (playerDodge < monsterDodge)
                    {
                        MessageSystem.AddMessage("You slash at " + monster.Description + " but miss.", "green");
                        return false;
                    }
                    
                    // Otherwise compute damage and add an attack message
                    var damageDealt =
                        (GameData.Instance.Random.Next(1, (Stat("Strength")/2).Clamp(2, 500))).Clamp(1, int.MaxValue);
                    // Damage was drawn from 1 up to half of Strength, with that bound held between
                    // 2 and 500. Strength 14 gives Random.Next(1, 7), and Strength 3 still gives a
                    // bound of 2.
                    MessageSystem.AddMessage("You slash at " + monster.Description + " and hit for " + damageDealt.ToString() + " damage.", "green");
                    monster.Damage(damageDealt);
                    return false;
                }
                else
                {
                    // The door, key and sacrifice on the target tile are handled before the
                    // player's position changes.
                    GameData.Instance.GameMap.OpenDoor(x, y);
                    GameData.Instance.GameMap.PickupKey(x, y);
                    if (GameData.Instance.GameMap.PickupSacrifice(x, y))
                    {
                        // The new follower takes the tile the player is leaving and joins the back
                        // of the line. The existing line does not shift on this step, so no
                        // trampling check is made.
                        sacrifices.Add(new Sacrifice(X, Y, 10));
                    }
                    else if (sacrifices.Count > 0)
                    {
                        for (var i = sacrifices.Count - 1; i > 0; i--)
                        {
                            // Walking from the back forward copies each location before it is
                            // overwritten; going front to back would give every follower the same
                            // tile.
                            sacrifices[i].Location = sacrifices[i - 1].Location;
                        }
                        
                        // X and Y still hold the old position here, because the move is applied
                        // only after the line has shifted.
                        sacrifices[0].Location = new RLMap.IntPoint(X, Y);
                
                        // Step on a sacrifice
                        foreach (var sacrifice in sacrifices)
                        {
                            if (sacrifice.Location.X == x && sacrifice.Location.Y == y)
                            {
                                // Every follower on the destination tile loses 2 HP, so a follower
                                // with the starting 10 HP dies on its fifth trampling.
                                sacrifice.CurrHP -= 2;
                                MessageSystem.AddMessage("You have trampled one of your sacrifices!", "red");
                            }
                        }
                
                        // Removes any follower whose HP reached zero or below and closes the gap
                        // behind it.
                        CheckForDeadSacrifices();
                    }

                    // Assigning PlayerPos refreshes visibility once for both coordinates.
                    PlayerPos = new Vector2(x, y);
                    if (GameData.Instance.GameMap.HasItem(x, y))
                    {
                        // Gold is picked up automatically; any other item is only described and
                        // stays on the floor.
                        if (GameData.Instance.GameMap.IsGold(x, y))
                        {
                            GameData.Instance.GameMap.PickupItem(x, y);
                        }
                        else
                        {
                            MessageSystem.AddMessage($"You see {GameData.Instance.GameMap.ItemDescription(x, y)}", "lightblue");
                        }
                    }
                    // Noise spreads from the new position out to maxNoiseDistance after every
                    // successful step.
                    GameData.Instance.GameMap.GenerateNoiseMap(X, Y, maxNoiseDistance);
                }

                return true;
            }

            // Otherwise check if the player is trying to pick the lock or if they have the key
            // the lock is based on how difficult to pick the lock is in this level.
            // The player can also bash the door if they dont have a key or lockpick skill. Then its the inverse formula,
            // Where their stat must be greater than the difficulty level. It will also make a lot of noise.
            if (GameData.Instance.GameMap.IsLockedDoor(x, y))
            {
                // A door id of -1 skips the key check entirely, so that door can only be picked or
                // bashed.
                var door = GameData.Instance.GameMap.DoorIDAt(x, y);
                if (door != -1 && HasKey(door))
                {
                    MessageSystem.AddMessage("You unlock the door with a key.", "green");
                    GameData.Instance.GameMap.UnlockDoor(x, y);
                    // The matching key is used up when the door opens.
                    RemoveItem(FindKey(door));
                    GameData.Instance.GameMap.GenerateNoiseMap(X, Y, maxNoiseDistance);
                    return true;
                }

                if (Skill("Lockpick") > 0 && !bashing)
                {
                    // Difficulty grows with worldLevel: on level 1 the door draws below 25 and the
                    // thief draws below its Lockpick skill, and the lock opens when the thief's
                    // draw is at least as high. A failed pick returns false and leaves the door
                    // locked.
                    var minSkill = (20 + (worldLevel * 5));
                    var difficulty = GameData.Instance.Random.Next(minSkill);
                    var skill = GameData.Instance.Random.Next(Skill("Lockpick"));
                    if (skill >= difficulty)
                    {
                        MessageSystem.AddMessage("You pick the lock and open the door.", "green");
                        GameData.Instance.GameMap.UnlockDoor(x, y);
                        GameData.Instance.GameMap.GenerateNoiseMap(X, Y, maxNoiseDistance);
                        return true;
                    }
                    MessageSystem.AddMessage("You do not have the key and failed to pick the lock.", "aqua");
                }
                else if (bashing)
                {
                    // Check strength against 20 + worldlevel*5 then success.
                    int minSkill = (20 + (worldLevel * 5));
                    // With worldLevel 2 the door draws below 30, Strength draws below its full
                    // Stat value, and a tie opens the door. A thief who bashes skips the lockpick
                    // branch.
                    int difficulty = GameData.Instance.Random.Next(minSkill);
                    int skill = GameData.Instance.Random.Next(Stat("Strength").Clamp(0, int.MaxValue));
                    if (skill >= difficulty)
                    {
                        MessageSystem.AddMessage("You bash the door open.", "green");
                        GameData.Instance.GameMap.UnlockDoor(x, y);
                        GameData.Instance.GameMap.GenerateNoiseMap(X, Y, maxNoiseDistance);
                        return true;
                    }
                    MessageSystem.AddMessage("Ouch! The door did not budge", "aqua");

                    // Failing the bash incurs damage as well.
                    var damageAmt = (GameData.Instance.Random.Next(1, (difficulty - skill))).Clamp(1, 5);
                    // The failure damage was drawn from 1 up to the gap between the two draws and
                    // held between 1 and 5. Difficulty 18 against skill 9 gives Random.Next(1, 9),
                    // capped at 5. This damage can end the game if HP reaches zero.
                    MessageSystem.AddMessage($"You take {damageAmt} damage.", "red");
                    Damage(damageAmt);
                }
                else
                {
                    // A player without a Lockpick skill who is not bashing is only told the door
                    // is locked.
                    MessageSystem.AddMessage("Ouch! That door is locked.", "aqua");
                }
            }

            return false;
        }
        
        // Sacrifice the last sacrifice in the line following the player, e.g. if the player has sacrifices
        // at (5, 2) and (6, 2) in that order, (6, 2) is sacrificed
        public bool Sacrifice()
        {
            
            // Needs at least one follower and a tile that the map accepts for sacrificing;
            // otherwise nothing changes.
            if (sacrifices.Count == 0)
            {
                return false;
            }
            if (!GameData.Instance.GameMap.CanSacrifice(X, Y))
            {
                return false;
            }
            // Mana gained is a third of maxMana scaled by the last follower's HP out of 10,
            // truncated and at least 1, and the new total is capped at maxMana. With maxMana 20,
            // HP 10 gives 6, HP 8 gives 5, and HP 1 gives 0, which is raised to 1.
            currMana = (currMana + ((int) ((sacrifices[sacrifices.Count - 1].CurrHP / 10.0f * maxMana) / 3.0f)).Clamp(1, int.MaxValue)).Clamp(0, maxMana);
            sacrifices.RemoveAt(sacrifices.Count - 1);
            MessageSystem.AddMessage("Balthazar has accepted your sacrifice and you feel infused with power.", "purple");
            return true;
        }

        public void CheckForDeadSacrifices()
        {
            // When follower i has died, each follower behind it steps into its predecessor's tile
            // so the line stays closed. Then i is removed and the index steps back to recheck the
            // entry that slid into its place. With followers A, B, C and B dead, C takes B's tile
            // and B is removed.
            for (var i = 0; i < sacrifices.Count; i++) {
                if (sacrifices[i].CurrHP <= 0)
                {
                    MessageSystem.AddMessage("A sacrifice has been killed.", "red");
                    for (var j = sacrifices.Count - 1; j > i; j--)
                    {
                        sacrifices[j].Location = sacrifices[j - 1].Location;
                    }
                    sacrifices.RemoveAt(i);
                    i--;
                }
            }
        }
        
        // Descend to the next level if the position you tried to descend from contains stairs
        public bool DescendStairs()
        {
            // Monsters are cleared before the map builds the next floor; this method changes
            // neither level nor worldLevel itself.
            if (GameData.Instance.GameMap.IsStairsDown(x, y))
            {
                MessageSystem.AddMessage("Descending...", "green");
                
                GameData.Instance.GameMap.ClearMonsters();
                GameData.Instance.GameMap.Generate(false);
                return true;
            }
            
            MessageSystem.AddMessage("There are no stairs down here...", "red");
            return false;
        }
        
        // Ascend to the previous level if the position you tried to ascend from contains stairs
        public bool AscendStairs()
        {
            if (GameData.Instance.GameMap.IsStairsUp(x, y))
            {
                // Generate(true) builds the floor above only when worldLevel is above 1; on dungeon
                // level 1 the up stairs act as the dungeon exit.
                if (worldLevel > 1)
                {
                    MessageSystem.AddMessage("Ascending...", "green");
                    
                    GameData.Instance.GameMap.ClearMonsters();
                    GameData.Instance.GameMap.Generate(true);
                    return true;
                }
                // Escaping sets the won state but still returns false, like the refused cases.
                if (hasAmulet)
                {
                    GameData.Instance.GameMap.ClearMonsters();
                    GameData.Instance.GameState = GameData.GameStates.GS_WON;
                }
                else
                {
                    MessageSystem.AddMessage("You cannot leave the dungeon before you find the Amulet of Yendor!", "yellow");
                }
            }
            else
            {
                MessageSystem.AddMessage("There are no stairs up here...", "red");
            }

            return false;
        }

        // Keys
        public bool HasKey(int id)
        {
            // A linear search by ID; HasKey is true if any key matches, and FindKey returns the
            // first match.
            foreach (var key in keys)
            {
                if (key.ID == id)
                {
                    return true;
                }
            }
            
            return false;
        }

        public InventoryItem FindKey(int id)
        {
            foreach (var key in keys)
            {
                if (key.ID == id)
                {
                    return key;
                }
            }

            // Null means no key matched; TryMove calls FindKey only after HasKey has confirmed a
            // match.
            return null;
        }

        // Level up the player if their total experience is at or past the required experience needed for the next level.
        public void AddExperience(int amount)
        {
            // Zero and negative amounts are ignored, so experience never goes down here.
            if (amount <= 0)
            {
                return;
            }
            
            experience += amount;
            // Only one level is gained per call, even if the amount passes several thresholds. At
            // level 1, adding 200 raises level to 2, and the next positive award then checks 150
            // and raises it to 3.
            if (level < RequiredXP.Length - 1 && experience >= RequiredXP[level])
            {
                level++;
                MessageSystem.AddMessage("You have gained a level. You are now level " + level.ToString(), "orange");
                // Stamina is not raised on level up. Maximum and current HP grow by the same draw,
                // while only the maximum mana grows.
                stats["Intelligence"] += GameData.Instance.Random.Next(1, 5);
                stats["Strength"] += GameData.Instance.Random.Next(1, 5);
                stats["Dexterity"] += GameData.Instance.Random.Next(1, 5);
                var gainedHealth = GameData.Instance.Random.Next(3, 5);
                var gainedMana = GameData.Instance.Random.Next(2, 4);
                maxHP += gainedHealth;
                currHP += gainedHealth;
                maxMana += gainedMana;
            }
        }

        // Items
        public void AddItem(InventoryItem item)
        {
            // Keys go to their own list without a message.
            if (item.Type == InventoryItem.ItemType.Key)
            {
                keys.Add(item);
                return;
            }
            
            switch (item.Type)
            {
                case InventoryItem.ItemType.Gold :
                    // Gold only raises the count and is not kept as an item.
                    gold += item.Value;
                    MessageSystem.AddMessage($"You pick up {item.Value} gold coins.", "lightblue");
                    break;
                case InventoryItem.ItemType.Amulet :
                    items.Add(item);
                    MessageSystem.AddMessage("You now have the amulet of Yendor to free your dark lord.", "purple");
                    MessageSystem.AddMessage("Return to the entrance to complete your quest.", "purple");
                    // This flag is what lets AscendStairs end the game at the dungeon exit.
                    hasAmulet = true;
                    break;
                default:
                    items.Add(item);
                    MessageSystem.AddMessage($"You pick up {item.Description}.", "lightblue");
                    break;
            }
        }
        
        public void RemoveItem(InventoryItem item)
        {
            // Removing a key or item that is not held does nothing; gold is simply reduced by the
            // item's Value.
            if (item.Type == InventoryItem.ItemType.Key)
            {
                if (keys.Contains(item))
                {
                    keys.Remove(item);
                }
                return;
            }

            switch (item.Type)
            {
                case InventoryItem.ItemType.Gold:
                    gold -= item.Value;
                    break;
                default:
                {
                    if (items.Contains(item))
                    {
                        items.Remove(item);
                    }
                    break;
                }
            }
        }

        // Accessors
        public int Skill(string skillName)
        {
            // The full value is base plus permanent bonus plus timed bonus; SimpleSkill and
            // SkillBonus return the same sum split into its parts, and the Stat methods below do
            // the same for stats.
            return skills[skillName] + bonuses[skillName] + timedBonuses[skillName];
        }

        public int Stat(string statName)
        {
            return stats[statName] + bonuses[statName] + timedBonuses[statName];
        }

        public int SimpleStat(string stat)
        {
            return stats[stat];
        }

        public int StatBonus(string stat)
        {
            return bonuses[stat] + timedBonuses[stat];
        }

        public int SimpleSkill(string skill)
        {
            return skills[skill];
        }

        public int SkillBonus(string skill)
        {
            return bonuses[skill] + timedBonuses[skill];
        }
        
        // Effects
        public void Poison()
        {
            // Damage is drawn from 1 up to half of (20 - Stamina), with that difference held
            // between 8 and 20. Stamina 15 gives a bound of 4, and Stamina 3 gives 8. HP is
            // floored at 0.
            currHP = (currHP - GameData.Instance.Random.Next(1, (20 - Stat("Stamina")).Clamp(8, 20)/2)).Clamp(0, maxHP);
            MessageSystem.AddMessage("That tasted bitter and burned on the way down.", "red");
        }

        // Healing
        public void HealAll()
        {
            currHP = maxHP;
            MessageSystem.AddMessage("You feel completely refreshed.", "green");
        }
        
        public void Heal()
        {
            // Heals by a draw up to Stamina; the lower clamp of 1 leaves the player with at least
            // 1 HP, even from 0.
            currHP = (currHP + GameData.Instance.Random.Next(1, Stat("Stamina"))).Clamp(1, maxHP);
            MessageSystem.AddMessage("You feel better.", "green");
        }

        public void AddMana()
        {
            // Restores a draw up to maxMana, and the total never exceeds maxMana.
            currMana = (currMana + GameData.Instance.Random.Next(1, maxMana)).Clamp(0, maxMana);
            MessageSystem.AddMessage("You feel power returning.", "green");
        }

        // Temporary Strength Bonuses/Penalties
        public void Invigorate()
        {
            // The size is drawn from base Strength, ignoring any current bonuses. A second draw
            // from 1 to 100 goes with it into timedBonuses, which PassTime updates with each
            // timeStep.
            timedBonuses.Add("Strength",
                GameData.Instance.Random.Next(1, stats["Strength"] - 2),
                GameData.Instance.Random.Next(1, 100));
            MessageSystem.AddMessage("You feel a little stronger.", "green");
        }

        public void Devigorate()
        {
            // The same draws as Invigorate, with the amount negated.
            timedBonuses.Add("Strength",
                -GameData.Instance.Random.Next(1, stats["Strength"] - 2),
                GameData.Instance.Random.Next(1, 100));
            MessageSystem.AddMessage("You feel a little weaker.", "red");
        }
        
        // Temporary Intelligence Bonuses/Penalties
        public void Unwisen()
        {
            // Drawn from base Intelligence like Wisen, and negated.
            timedBonuses.Add("Intelligence",
                -GameData.Instance.Random.Next(1, stats["Intelligence"] - 2),
                GameData.Instance.Random.Next(1, 100));
            MessageSystem.AddMessage("Your faculties are slipping away.", "red");
        }

        public void Wisen()
        {
            timedBonuses.Add("Intelligence",
                GameData.Instance.Random.Next(1, stats["Intelligence"] - 2),
                GameData.Instance.Random.Next(1, 100));
            MessageSystem.AddMessage("You feel more aware.", "green");
        }

        // Temporary Dexterity Bonuses/Penalties
        public void Slow()
        {
            // Unlike the Strength and Intelligence effects, the Dexterity bound is held between 2
            // and 20, so Dexterity 3 still gives Random.Next(1, 2).
            timedBonuses.Add("Dexterity",
                -GameData.Instance.Random.Next(1, (stats["Dexterity"] - 2).Clamp(2, 20)),
                GameData.Instance.Random.Next(1, 100));
            MessageSystem.AddMessage("You have slowed.", "red");
        }
        
        public void Fast()
        {
            timedBonuses.Add("Dexterity",
                GameData.Instance.Random.Next(1, (stats["Dexterity"] - 2).Clamp(2, 20)),
                GameData.Instance.Random.Next(1, 100));
            MessageSystem.AddMessage("You feel faster.", "green");
        }

        // Temporary Food Depletion Bonuses/Penalties
        public void MetabolismUp()
        {
            // Food adds to PassTime's per-call drain, so the drain rises from 5 + Food to 15 +
            // Food while this lasts.
            timedBonuses.Add("Food", 10, GameData.Instance.Random.Next(3, 20));
            MessageSystem.AddMessage("Your metabolism has increased.", "red");
        }
        
        public void MetabolismDown()
        {
            // Lowers the drain by 7; when 5 + Food falls below zero, fullness rises on each call,
            // and nothing here caps it at maxFullness.
            timedBonuses.Add("Food", -7, GameData.Instance.Random.Next(3, 10));
            MessageSystem.AddMessage("Your metabolism has decreased.", "green");
        }

        public void Consume()
        {
            fullness = maxFullness;
            faintMessage = hungryMessage = false;
        }
        
        // Manage equipped items
        public InventoryItem GetItemInSlot(InventoryItem.EquipmentSlot slot)
        {
            // Null means nothing is equipped in that slot.
            return equippedItems.ContainsKey(slot) ? equippedItems[slot] : null;
        }

        public void AddBonus(string attribute, int amount)
        {
            // Attributes that are not already present in bonuses are ignored without notice.
            if (bonuses.KeyList.Contains(attribute))
            {
                bonuses[attribute] += amount;
            }
        }

        public void RemoveBonus(string attribute, int amount)
        {
            if (bonuses.KeyList.Contains(attribute))
            {
                bonuses[attribute] -= amount;
            }
        }

        // Set the item in the particular slot to nothing
        public void UnwieldItem(InventoryItem.EquipmentSlot slot)
        {
            // Only the slot mapping is removed; this method does not touch the item or the items
            // list.
            if (equippedItems.ContainsKey(slot))
            {
                equippedItems.Remove(slot);
            }
        }

        // Wield the item in the particular slot.
        public void WieldItem(InventoryItem.EquipmentSlot slot, InventoryItem item)
        {
            // Overwrites any item already mapped to the slot; the item's own state and the items
            // list are left to the caller.
            equippedItems[slot] = item;
        }
        
        // Time passes
        public void PassTime(int timeStep)
        {
            // Timed bonuses update first, so an expired Food effect no longer counts toward this
            // call's drain. Fullness drops by 5 + Food per call, whatever timeStep is; at 5 per
            // call the hunger warning first shows after 301 calls, since 2500 - 1505 = 995.
            timedBonuses.Update(timeStep);
            time += timeStep;
            fullness -= 5 + Skill("Food");

            // Starvation comes first in the chain. Because the chain stops at the first match, the
            // faint warning can only show on a call after the hunger warning has fired.
            if (fullness <= 0)
            {
                MessageSystem.AddMessage("You have died from starvation.", "red");
                currHP = 0;
                GameData.Instance.GameState = GameData.GameStates.GS_DEAD;
            } 
            else if (fullness < 1000 && !hungryMessage)
            {
                MessageSystem.AddMessage("You are starting to feel hungry.", "yellow");
                hungryMessage = true;
            }
            else if (fullness < 500 && !faintMessage)
            {
                MessageSystem.AddMessage("You are feeling very faint.", "orange");
                faintMessage = true;
            }

            // Monsters act after the player's time step, even on the call that starved the player.
            GameData.Instance.GameMap.UpdateMonsters();
        }

        public void Damage(int amount)
        {
            // A negative amount heals, still capped at maxHP; HP reaching exactly 0 sets the dead
            // state.
            currHP -= amount;
            currHP = currHP.Clamp(0, maxHP);
            if (currHP == 0)
            {
                GameData.Instance.GameState = GameData.GameStates.GS_DEAD;
            }
        }
    }
}
