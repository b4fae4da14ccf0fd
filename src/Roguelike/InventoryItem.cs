/*
 * Creates game items and applies them to the player. Static factory methods roll an item's kind,
 * magic effect, icon, noise and descriptions from the shared GameData random source. Instance
 * methods act on the player singleton when the item is evaluated, eaten, quaffed, wielded or
 * unwielded. Each item carries a public and a secret description, and players see the public one
 * until the item is evaluated. Potion colours are shuffled by randomizePotions, which must run
 * before any potion is created because createPotion reads the table it fills.
 */
using UnityEngine;

namespace Roguelike {
	public class InventoryItem {
		/// <summary>
		/// potionNames is used as a sprite name in createPotion, while potionColorNames, indexed
		/// the same way, supplies the text.
		/// </summary>
		public static string[] potionNames = { "Blue", "Chartreuse", "Green", "Magenta", "Orange", "Purple", "Red", "Teal", "Yellow", "Black", "White"};
		public static string[] potionColorNames = { "Blue", "Chartreuse", "Green", "Magenta", "Orange", "Purple", "Red", "Teal", "Yellow", "Black", "White"};
		/// <summary>
		/// Count is the upper bound for random rolls, so RandomItem only produces the values before
		/// it: FoodDrink or Potion. Types after Count are made only by asking CreateItem for them
		/// directly.
		/// </summary>
		public enum ItemType {FoodDrink, Potion, Count, Weapon, Key, Armor, Scroll, Spellbook, Shield, Light, Wand, Ammo, Gold, Sacrifice,  Amulet};
		public enum FoodType { Herb, Meat, Bread, Drink, Count};
		public enum FoodEffect { None, Healing, Strong, Cure, Mana, Curse, Count};
		/// <summary>
		/// Mana and ItemDestruction come after Count, so createPotion never rolls them and Quaff
		/// has no case for them.
		/// </summary>
		public enum PotionEffect {Healing, Cure, Hunger, NonHunger, BuffStrength, BuffIntelligence, BuffDexterity, CurseStrength, CurseIntelligence, CurseDexterity, Poison, Count, Mana, ItemDestruction };
		public enum WeaponType { Bow, Club, Crossbow, Dagger, Sword, Mace, Hammer, Flail, Count };
		public enum WeaponEffect {None, Endurance, Strength, Intelligence, Protection, Count}
		/// <summary>
		/// Each action method checks this first and refuses items meant for another use.
		/// </summary>
		public enum ItemUse {None, Consume, Wield, Wear, Quaff };
		public enum EquipmentSlot { None, RightHand, LeftHand, Chest, Pants, Feet, Ring, Amulet, Hat};

		
		/// <summary>
		/// Meaning depends on type: the identifier for keys, a FoodType or WeaponType index for
		/// food and weapons, and a PotionEffect index for potions.
		/// </summary>
		int id;
		ItemType itemType;
		string description = string.Empty;
		string secretDescription = string.Empty;
		Sprite icon;
		Sprite equippedSprite;
		/// <summary>
		/// Upper bound of the item's roll in Evaluate; 0 makes identification always succeed.
		/// </summary>
		int evalDR;
		/// <summary>
		/// While false, Description returns the public text and InvDescription appends " *"; once
		/// true, both return secretDescription.
		/// </summary>
		bool evaluated = false;
		int noise;
		ItemUse use;
		/// <summary>
		/// Holds a FoodEffect, WeaponEffect or PotionEffect value depending on type, with 0 meaning
		/// none for food and weapons.
		/// </summary>
		int effect;
		int value;
		EquipmentSlot equipmentSlot;
		EquipmentSlot equippedSlot;

		/// <summary>
		/// Maps each PotionEffect index to a position in potionNames and is shared by all potions
		/// until randomizePotions runs again.
		/// </summary>
		static int[] potionIconNameIndices;

		private InventoryItem(ItemType ItemType) {
			itemType = ItemType;
		}

		public ItemType Type { get { return itemType; } }
		public int ID { get { return id; } }
		public string Description { get { if (evaluated)return secretDescription; return description;} }
		public string InvDescription { get { if (evaluated) return secretDescription; return description + " *";} }

		public bool CanBeEvaluated { get { return !evaluated; } }
		public bool Consumable { get { return use == ItemUse.Consume; } }
		public bool Wieldable { get { return use == ItemUse.Wield; } }
		public bool Wearable { get { return use == ItemUse.Wear; } }
		public bool Quaffable { get { return use == ItemUse.Quaff; } }
		public int Value { get { return value; } }
		public EquipmentSlot EquippableSlot { get { return equipmentSlot; } }
		public EquipmentSlot EquippedSlot { get { return equippedSlot; } set { equippedSlot = value; } }
		public Sprite Icon { get { return icon; } }
		public int Noise { get { return noise; } }

		public static void randomizePotions() {
			// check marks colour indices already handed out. Redrawing until an unmarked one
			// appears gives each of the 11 effects a distinct colour, a random permutation of the
			// 11 names.
			bool[] check = new bool[potionNames.Length];
			int nameIndex;
			potionIconNameIndices = new int[(int)PotionEffect.Count];
			for (int i = 0; i < potionIconNameIndices.Length; i++) {
				nameIndex = GameData.Instance.Random.Next(potionNames.Length);
				// The i guard only matters when there are more effects than names; later effects
				// may then reuse a colour instead of redrawing forever.
				while (check[nameIndex] && i<potionNames.Length) {
					nameIndex = GameData.Instance.Random.Next(potionNames.Length);
				}
				potionIconNameIndices[i] = nameIndex;
				check[nameIndex] = true;
			}
		}

		public static InventoryItem RandomItem() {
			// Only ItemType values below Count (index 2) can be drawn, so this yields food or a
			// potion.
			return CreateItem((ItemType)GameData.Instance.Random.Next((int)ItemType.Count));
		}

		#region Factory
		public static InventoryItem CreateItem(ItemType type) {
			switch (type) {
				case ItemType.Gold:
					return createGold();
				case ItemType.FoodDrink:
					return createFoodDrink();
				case ItemType.Potion:
					return createPotion();
				case ItemType.Weapon:
					return createWeapon();
				case ItemType.Sacrifice:
					return createSacrifice();
				case ItemType.Amulet:
					return createAmulet();
				// Key, Armor, Scroll and the other types without a factory here return null, so
				// callers must check for it; keys come from CreateKey instead.
				default:
					return null;
			}
		}
		public static InventoryItem CreateItem(int itemType) {
			return CreateItem((ItemType)itemType);
		}
		public static InventoryItem CreateKey(int id) {
			InventoryItem key = new InventoryItem(ItemType.Key);
			key.id = id;
			key.icon = SpriteManager.Instance.GetItemSprite ("Key");
			return key;
		}

		private static InventoryItem createGold() {
			InventoryItem gold = new InventoryItem(ItemType.Gold);
			// Next(10) == 1 gives a 1-in-10 chance of a bag of 10..100 coins, otherwise 1..10
			// coins. Gold starts evaluated, so its amount shows at once.
			bool magical = GameData.Instance.Random.Next(10) == 1;
			// coins
			if (!magical) {
				gold.use = ItemUse.None;
				gold.icon = SpriteManager.Instance.GetItemSprite ("GoldCoins");
				gold.evalDR = 0;
				gold.evaluated = true;
				gold.value = GameData.Instance.Random.Next (1, 11);
				gold.description = string.Format("{0} gold coins",gold.value);
				gold.secretDescription = gold.description;
			} else { 
				// bag
				gold.use = ItemUse.None;
				gold.icon = SpriteManager.Instance.GetItemSprite ("GoldBag");
				gold.evalDR = 0;
				gold.evaluated = true;
				gold.value = GameData.Instance.Random.Next (10, 101);
				gold.description = string.Format("a bag of {0} gold coins",gold.value);
				gold.secretDescription = gold.description;
			}
			return gold;
		}

		private static InventoryItem createSacrifice() {
			InventoryItem sacrifice = new InventoryItem (ItemType.Sacrifice);
			sacrifice.icon = SpriteManager.Instance.GetItemSprite ("Sacrifice");
			return sacrifice;
		}

		private static InventoryItem createAmulet() {
			InventoryItem amulet = new InventoryItem(ItemType.Amulet);
			amulet.icon = SpriteManager.Instance.GetItemSprite("Amulet");
			amulet.description = "the amulet of Yendor";
			amulet.noise = 10;
			amulet.secretDescription = amulet.description;
			amulet.evalDR = 0;
			amulet.evaluated = true;
			return amulet;
		}

		private static InventoryItem createFoodDrink() {
			InventoryItem fooddrink = new InventoryItem(ItemType.FoodDrink);
			fooddrink.id = GameData.Instance.Random.Next((int)FoodType.Count);
			bool magical = createMagicalItem();
			string effectName = string.Empty;
			// The effect is rolled in 1..5, skipping None, then reset to 0 for non-magical food so
			// Consume applies only the plain Player.Consume call.
			fooddrink.effect = GameData.Instance.Random.Next(1, (int)FoodEffect.Count);
			if (magical) {
				// flag effects
				fooddrink.evalDR = GameData.Instance.Random.Next(Player.Instance.Level, Player.Instance.Level * 2);
				switch ((FoodEffect)fooddrink.effect) {
					case FoodEffect.Healing:
						effectName = " of max health";
						break;
					case FoodEffect.Strong:
						effectName = " of strength";
						break;
					case FoodEffect.Cure:
						effectName = " of healing";
						break;
					case FoodEffect.Mana:
						effectName = " of mana";
						break;
					case FoodEffect.Curse:
						effectName = " (spoiled)";
						break;
				}
			} else {
				fooddrink.effect = 0;
			}
			fooddrink.noise = 1;
			fooddrink.use = ItemUse.Consume;
			fooddrink.evaluated = false;
			switch ((FoodType)fooddrink.id) {
				case FoodType.Herb:
					fooddrink.description = "an Herb";
					// The effect suffix appears only in the secret text, so the magic stays hidden
					// until Evaluate succeeds.
					fooddrink.secretDescription = fooddrink.description + effectName;
					fooddrink.icon = SpriteManager.Instance.GetItemSprite("Herb");
					break;
				case FoodType.Meat:
					fooddrink.description = "a Hunk of Meat";
					fooddrink.secretDescription = fooddrink.description + effectName;
					fooddrink.icon = SpriteManager.Instance.GetItemSprite("Meat");
					break;
				case FoodType.Bread:
					fooddrink.description = "a Loaf";
					fooddrink.secretDescription = fooddrink.description + effectName;
					fooddrink.icon = SpriteManager.Instance.GetItemSprite("Loaf");
					break;
				case FoodType.Drink:
					fooddrink.description = "a Water";
					fooddrink.secretDescription = fooddrink.description + effectName;
					fooddrink.icon = SpriteManager.Instance.GetItemSprite("Water");
					break;
			}
			return fooddrink;
		}
		private static InventoryItem createWeapon() {
			InventoryItem weapon = new InventoryItem(ItemType.Weapon);
			weapon.id = GameData.Instance.Random.Next((int)WeaponType.Count);
			bool magical = createMagicalItem();
			string effectName = string.Empty;
			weapon.effect = GameData.Instance.Random.Next(1, (int)WeaponEffect.Count);
			// Every weapon occupies the right hand, so wielding one replaces whatever is held
			// there.
			weapon.equipmentSlot = EquipmentSlot.RightHand;
			if (magical) {
				// flag effects
				weapon.evalDR = GameData.Instance.Random.Next(Player.Instance.Level, Player.Instance.Level * 2);
				switch ((WeaponEffect)weapon.effect) {
					case WeaponEffect.Endurance:
						effectName = " of endurance";
						break;
					case WeaponEffect.Intelligence:
						effectName = " of intelligence";
						break;
					case WeaponEffect.Protection:
						effectName = " of protection";
						break;
					case WeaponEffect.Strength:
						effectName = " of strength";
						break;
				}
			} else {
				weapon.effect = 0;
			}
			// Noise runs from 0 for bows, clubs and daggers up to 3 for flails and maces.
			switch ((WeaponType)weapon.id) {
				case WeaponType.Bow:
					weapon.noise = 0;
					weapon.description = "a Bow";
					weapon.secretDescription = weapon.description + effectName;
					weapon.icon = SpriteManager.Instance.GetItemSprite("Bow");
					weapon.equippedSprite = SpriteManager.Instance.GetItemSprite ("WBow");
					break;
				case WeaponType.Club:
					weapon.noise = 0;
					weapon.description = "a Club";
					weapon.secretDescription = weapon.description + effectName;
					weapon.icon = SpriteManager.Instance.GetItemSprite("Club");
					weapon.equippedSprite = SpriteManager.Instance.GetItemSprite ("WClub");
					break;
				case WeaponType.Crossbow:
					weapon.noise = 1;
					weapon.description = "a Crossbow";
					weapon.secretDescription = weapon.description + effectName;
					weapon.icon = SpriteManager.Instance.GetItemSprite("Crossbow");
					weapon.equippedSprite = SpriteManager.Instance.GetItemSprite ("WCrossbow");
					break;
				case WeaponType.Dagger:
					weapon.noise = 0;
					weapon.description = "a Dagger";
					weapon.secretDescription = weapon.description + effectName;
					weapon.icon = SpriteManager.Instance.GetItemSprite("Dagger");
					weapon.equippedSprite = SpriteManager.Instance.GetItemSprite ("WDagger");
					break;
				case WeaponType.Flail:
					weapon.noise = 3;
					weapon.description = "a Flail";
					weapon.secretDescription = weapon.description + effectName;
					weapon.icon = SpriteManager.Instance.GetItemSprite("Flail");
					weapon.equippedSprite = SpriteManager.Instance.GetItemSprite ("WFlail");
					break;
				case WeaponType.Hammer:
					weapon.noise = 2;
					weapon.description = "a Hammer";
					weapon.secretDescription = weapon.description + effectName;
					weapon.icon = SpriteManager.Instance.GetItemSprite("Hammer");
					weapon.equippedSprite = SpriteManager.Instance.GetItemSprite ("WHammer");
					break;
				case WeaponType.Mace:
					weapon.noise = 3;
					weapon.description = "a Mace";
					weapon.secretDescription = weapon.description + effectName;
					weapon.icon = SpriteManager.Instance.GetItemSprite("Mace");
					weapon.equippedSprite = SpriteManager.Instance.GetItemSprite ("WMace");
					break;
				case WeaponType.Sword:
					weapon.noise = 1;
					weapon.description = "a Sword";
					weapon.secretDescription = weapon.description + effectName;
					weapon.icon = SpriteManager.Instance.GetItemSprite("Sword");
					weapon.equippedSprite = SpriteManager.Instance.GetItemSprite ("WSword");
					break;
			}
			weapon.use = ItemUse.Wield;
			weapon.evaluated = false;
			return weapon;
		}
		private static InventoryItem createPotion() {
			InventoryItem potion = new InventoryItem (ItemType.Potion);
			// The id doubles as the effect, and the colour comes through potionIconNameIndices, so
			// all potions with one effect look alike until the table is reshuffled.
			potion.id = GameData.Instance.Random.Next ((int)PotionEffect.Count);
			potion.icon = SpriteManager.Instance.GetItemSprite (potionNames [potionIconNameIndices [potion.id]]);
			potion.description = "A " + potionColorNames [potionIconNameIndices [potion.id]].ToLower () + " potion.";
			// Potions start evaluated with the colour text as both descriptions, so CanBeEvaluated
			// is false and Evaluate has nothing to reveal.
			potion.evaluated = true;
			potion.secretDescription = potion.description;
			potion.noise = 1;
			potion.effect = potion.id;
			potion.use = ItemUse.Quaff;
			return potion;

		}

		private static bool createMagicalItem() {
			// Next(20) yields 0..19, and the item is magical when that value is at most the
			// player's level: 1 in 20 at level 0, 5 in 20 at level 4, always from level 19.
			int level = GameData.Instance.Random.Next (20);
			if (level <= Player.Instance.Level)
				return true;
			return false;
		}
		#endregion

		#region Player Actions
		public void Evaluate() {
			int identStat = Player.Instance.Stat ("Intelligence");
			// Next(0) returns 0, so items with evalDR 0 are always identified. With evalDR 4 and
			// Intelligence 6, the item rolls 0..3 against the player's 0..5, and ties go to the
			// player.
			int dr = GameData.Instance.Random.Next (evalDR);
			// Bounding the stat to 1..1000 keeps the argument positive, so a zero or negative
			// Intelligence still gives a roll of 0.
			int sr = GameData.Instance.Random.Next (identStat.Clamp(1, 1000));
			if (sr >= dr) {
				evaluated = true;
				MessageSystem.AddMessage ("You have identified the item as " + Description + ".", "green");
			} else {
				// After a failure, the item is destroyed when a 0..19 roll exceeds Intelligence,
				// so an Intelligence of 19 or more never loses it.
				if (GameData.Instance.Random.Next (20) > identStat) {
					MessageSystem.AddMessage ("You failed to identify the item and it was destroyed in the attempt.", "red");
					Player.Instance.RemoveItem(this);
				} else {
					MessageSystem.AddMessage ("You failed to identify the item.", "yellow");
				}
			}
		}
		public void Consume() {
			if (use != InventoryItem.ItemUse.Consume) {
				MessageSystem.AddMessage ("You can't consume that!", "orange");
				return;
			}
			// Every branch calls Player.Consume before its effect. Here Healing maps to HealAll
			// and Cure to Heal, the reverse of the potion mapping in Quaff.
			switch ((FoodEffect)effect) {
				case FoodEffect.Healing:
					Player.Instance.Consume ();
					Player.Instance.HealAll ();
					break;
				case FoodEffect.Strong:
					Player.Instance.Consume ();
					Player.Instance.Invigorate ();
					break;
				case FoodEffect.Cure:
					Player.Instance.Consume ();
					Player.Instance.Heal ();
					break;
				case FoodEffect.Mana:
					Player.Instance.Consume ();
					Player.Instance.AddMana ();
					break;
				case FoodEffect.Curse:
					Player.Instance.Consume ();
				// Damage lies in 1..MaxHP-1 because the upper bound is exclusive.
				int damageAmount = GameData.Instance.Random.Next (1, Player.Instance.MaxHP);
					Player.Instance.Damage (damageAmount);
					MessageSystem.AddMessage ("That did not taste so good.", "red");
					break;
				default:
					Player.Instance.Consume ();
					break;
			}
			// The item leaves the inventory after every accepted consumption, magical or not.
			Player.Instance.RemoveItem (this);
		}
		public void Quaff() {
			if (use != InventoryItem.ItemUse.Quaff) {
				MessageSystem.AddMessage ("You can't quaff that!", "orange");
				return;
			}
			switch ((PotionEffect)effect) {
				case PotionEffect.Healing:
					Player.Instance.Heal ();
					break;
				case PotionEffect.Hunger:
					Player.Instance.MetabolismUp ();
					break;
				case PotionEffect.NonHunger:
					Player.Instance.MetabolismDown ();
					break;
				case PotionEffect.BuffStrength:
					Player.Instance.Invigorate ();
					break;
				case PotionEffect.Cure:
					Player.Instance.HealAll ();
					break;
				case PotionEffect.CurseStrength:
					Player.Instance.Devigorate ();
					break;
				case PotionEffect.CurseIntelligence:
					Player.Instance.Unwisen ();
					break;
				case PotionEffect.CurseDexterity:
					Player.Instance.Slow ();
					break;
				case PotionEffect.Poison:
					Player.Instance.Poison ();
					break;
				case PotionEffect.BuffDexterity:
					Player.Instance.Fast ();
					break;
				case PotionEffect.BuffIntelligence:
					Player.Instance.Wisen ();
					break;
			}
			Player.Instance.RemoveItem (this);
		}

		public void Wield() {
			if (use != InventoryItem.ItemUse.Wield) {
				MessageSystem.AddMessage("You can't wield that!", "orange");
				return;
			}
			// The current occupant is unwielded first, so its stat bonus is removed before this
			// item's bonus is added.
			if(Player.Instance.GetItemInSlot(equipmentSlot) != null){
				(Player.Instance.GetItemInSlot(equipmentSlot)).Unwield();
			}
			Player.Instance.WieldItem(equipmentSlot, this);
			MessageSystem.AddMessage("You have wielded " +InvDescription, "white");
			// Only Intelligence and Strength change stats here; Endurance and Protection have no
			// effect in this method.
			if (effect != 0) {
				switch ((WeaponEffect)effect) {
					case WeaponEffect.Endurance:
						break;
					case WeaponEffect.Intelligence:
						Player.Instance.AddBonus("Intelligence", 1);
						MessageSystem.AddMessage("You feel smarter.", "blue");
						break;
					case WeaponEffect.Protection:
						break;
					case WeaponEffect.Strength:
						Player.Instance.AddBonus("Strength", 1);
						MessageSystem.AddMessage("You feel stronger.", "blue");
						break;
				}
			}
			// Set last, so EquippedSlot reports the slot only after the player holds the item.
			equippedSlot = equipmentSlot;
		}
		public void Unwield() {
			// Removes the same bonus amount that Wield added, keeping stats balanced across
			// repeated swaps.
			Player.Instance.UnwieldItem(equipmentSlot);
			MessageSystem.AddMessage("You have unwielded " + InvDescription, "white");
			if (effect != 0) {
				switch ((WeaponEffect)effect) {
					case WeaponEffect.Endurance:
						break;
					case WeaponEffect.Intelligence:
						Player.Instance.RemoveBonus("Intelligence", 1);
						MessageSystem.AddMessage("You feel dumber.", "blue");
						break;
					case WeaponEffect.Protection:
						break;
					case WeaponEffect.Strength:
						Player.Instance.RemoveBonus("Strength", 1);
						MessageSystem.AddMessage("You feel weaker.", "blue");
						break;
				}
			}
			// Reset to None so EquippedSlot no longer reports this item as held.
			equippedSlot = EquipmentSlot.None;
		}
		#endregion
	}
}
