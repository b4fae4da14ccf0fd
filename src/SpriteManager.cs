/*
 * Singleton that sorts sprites set on the component into lookup tables in Start. Tile variants are
 * grouped by tile kind in a fixed index order, character sprites are looked up by index, and item
 * sprites by name. The getters return null for out-of-range indexes, empty groups or unknown
 * names. Tile lookups choose a random variant through GameData's shared Random. Start must have
 * run before any getter is called, and only the first instance stays alive.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteManager : MonoBehaviour
{
    static SpriteManager _instance;
    /// <summary>
    /// Their default values, player 0 and sacrifice 1, match the first two CharSprites entries that
    /// Start adds.
    /// </summary>
    public enum characters { player, sacrifice }
    public enum tiles { floor }
    public static SpriteManager Instance { get { return _instance; } }
    public List<Sprite> FloorTile = new List<Sprite>();
    public List<Sprite> WallTile = new List<Sprite>();
    public List<Sprite> DoorTile = new List<Sprite>();
    public List<Sprite> LockedDoorTile = new List<Sprite>();
    public List<Sprite> SecretDoorTile = new List<Sprite>();
    public List<Sprite> SecretPassageTile = new List<Sprite>();
    public List<Sprite> StairsUpTile = new List<Sprite>();
    public List<Sprite> StairsDownTile = new List<Sprite>();
    public List<Sprite> OpenDoorTile = new List<Sprite>();
    public List<Sprite> AltarTile = new List<Sprite>();
    /// <summary>
    /// One inner list per tile kind, in the order Start adds them: floor 0, wall 1, door 2, locked
    /// door 3, secret door 4, secret passage 5, stairs up 6, stairs down 7, open door 8, altar 9.
    /// </summary>
    List<List<Sprite>> TileSprites = new List<List<Sprite>>();

    public Sprite PlayerSprite;
    public Sprite SacrificeSprite;
    public List<Sprite> MonsterSprites;
    /// <summary>
    /// Holds the player at 0 and the sacrifice at 1, then MonsterSprites in their own order from
    /// index 2 onward.
    /// </summary>
    List<Sprite> CharSprites = new List<Sprite>();

    public Sprite KeySprite;
    public List<Sprite> PotionSprites;
    public Sprite BreadSprite;
    public Sprite WaterSprite;
    public Sprite HerbSprite;
    public Sprite MeatSprite;
    public Sprite CageSprite;
    public Sprite AmuletSprite;

    /// <summary>
    /// Keyed by potion color name plus fixed item names. Dictionary.Add throws on a duplicate key,
    /// so a potion color with the same name as a fixed item would stop Start partway.
    /// </summary>
    Dictionary<string, Sprite> ItemSprites = new Dictionary<string, Sprite>();

    // Use this for initialization
    void Start()
    {
        // A later instance returns before building any tables, so Instance keeps pointing at the
        // first one.
        if (_instance != null)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;

        // TileSprites
        List<Sprite> sprites = new List<Sprite>();
        // Each list joins TileSprites before it is filled. The order of these blocks sets the
        // index that GetTileSprite callers must use.
        TileSprites.Add(sprites);
        foreach (Sprite sprite in FloorTile) { sprites.Add(sprite); }

        sprites = new List<Sprite>();
        TileSprites.Add(sprites);
        foreach (Sprite sprite in WallTile) { sprites.Add(sprite); }

        sprites = new List<Sprite>();
        TileSprites.Add(sprites);
        foreach (Sprite sprite in DoorTile) { sprites.Add(sprite); }

        sprites = new List<Sprite>();
        TileSprites.Add(sprites);
        foreach (Sprite sprite in LockedDoorTile) { sprites.Add(sprite); }

        sprites = new List<Sprite>();
        TileSprites.Add(sprites);
        foreach (Sprite sprite in SecretDoorTile) { sprites.Add(sprite); }

        sprites = new List<Sprite>();
        TileSprites.Add(sprites);
        foreach (Sprite sprite in SecretPassageTile) { sprites.Add(sprite); }

        sprites = new List<Sprite>();
        TileSprites.Add(sprites);
        foreach (Sprite sprite in StairsUpTile) { sprites.Add(sprite); }

        sprites = new List<Sprite>();
        TileSprites.Add(sprites);
        foreach (Sprite sprite in StairsDownTile) { sprites.Add(sprite); }

        sprites = new List<Sprite>();
        TileSprites.Add(sprites);
        foreach (Sprite sprite in OpenDoorTile) { sprites.Add(sprite); }

        sprites = new List<Sprite>();
        TileSprites.Add(sprites);
        foreach (Sprite sprite in AltarTile) { sprites.Add(sprite); }

        // Char Sprites
        CharSprites.Add(PlayerSprite);
        CharSprites.Add(SacrificeSprite);
        foreach (Sprite sprite in MonsterSprites) { CharSprites.Add(sprite); }

        // Potion colors are paired with PotionSprites by position. If there are fewer sprites than
        // colors, no potion entries are added at all, and every potion lookup returns null.
        if (Roguelike.InventoryItem.potionColorNames.Length > PotionSprites.Count)
        {
            Debug.LogError("There are not enough potion sprites!");
        }
        else
        {
            for(int i=0; i<Roguelike.InventoryItem.potionColorNames.Length; i++)
            {
                ItemSprites.Add(Roguelike.InventoryItem.potionColorNames[i], PotionSprites[i]);
            }
        }
        ItemSprites.Add("Meat", MeatSprite);
        ItemSprites.Add("Herb", HerbSprite);
        ItemSprites.Add("Loaf", BreadSprite);
        ItemSprites.Add("Water", WaterSprite);
        ItemSprites.Add("Sacrifice", CageSprite);
        ItemSprites.Add("Key", KeySprite);
        ItemSprites.Add("Amulet", AmuletSprite);

}

    public Sprite GetTileSprite( int index )
    {
        if( index < 0 || index >= TileSprites.Count )
        {
            return null;
        }
        List<Sprite> sprites = TileSprites[index];
        // A tile kind with no assigned variants gives null rather than failing on an empty list.
        if( sprites.Count == 0 )
        {
            return null;
        }
        // Different calls for the same tile kind can return different variants.
        return sprites[ Roguelike.GameData.Instance.Random.Next( sprites.Count ) ];
    }

    public Sprite GetCharSprite(int index)
    {
        if (index < 0 || index >= CharSprites.Count)
        {
            return null;
        }
        return CharSprites[index];
    }

    public Sprite GetItemSprite(string index)
    {
        // Unknown names return null instead of throwing KeyNotFoundException.
        if (!ItemSprites.ContainsKey(index))
            return null;
        return ItemSprites[index];
    }
}
