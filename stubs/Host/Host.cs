// Stand-in for the Unity editor and player, not part of the game: builds in code the scene that the
// scripts in src/ expect, runs its frames, turns typed commands into input and prints the screen as
// text. The sprites are named blank placeholders, each named with the character the screen draws.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Roguelike;
using UnityEngine;
using UnityEngine.UI;

public class Host
{
    /// <summary>
    /// Every frame this host runs gets this fixed step of game time, whereas a Unity player's frame
    /// time follows the real clock.
    /// </summary>
    const float FrameTime = 1f / 60f;

    public GameManager Manager;
    public WorldManager World;
    public Camera Camera;
    public Image MenuImage;
    public RectTransform ControlsText;
    public Text MessageText;
    public Text MouseText;
    public MeterUpdate Meters;
    public InventoryScrollList Inventory;
    public GameObject InMenuPanel, ControlsPanel, InGamePanel, InventoryPanel, DescendPanel, AscendPanel, WinPanel, LosePanel;
    GameObject[] layers;

    public static void Main()
    {
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        GameData.LoadAssets();
        while (GameData.LoadPercentComplete < 100)
        {
            Thread.Sleep(1);
        }
        Host host = Build();
        Console.WriteLine(host.Screen());
        string line;
        while (!Application.QuitRequested && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            Console.WriteLine(host.Run(line));
        }
    }

    // The scene as the Unity scene would hold it, after its first frame.
    public static Host Build()
    {
        Engine.Reset();
        ReloadStatics();
        Host host = new Host();

        host.Camera = Make("Main Camera", null, true, typeof(Camera)).GetComponent<Camera>();
        host.Camera.transform.position = new Vector3(0f, 0f, -10f);

        SpriteManager sprites = Make("SpriteManager", null, true, typeof(SpriteManager)).GetComponent<SpriteManager>();
        List<Sprite>[] tileSprites = { sprites.FloorTile, sprites.WallTile, sprites.DoorTile, sprites.LockedDoorTile, sprites.SecretDoorTile,
            sprites.SecretPassageTile, sprites.StairsUpTile, sprites.StairsDownTile, sprites.OpenDoorTile, sprites.AltarTile };
        for (int i = 0; i < tileSprites.Length; i++)
        {
            // Unity makes sprites with Sprite.Create from a texture; these carry only a name,
            // whose first character View prints.
            tileSprites[i].Add(new Sprite(".#+=##<>/_".Substring(i, 1)));
        }
        sprites.PlayerSprite = new Sprite("@");
        sprites.SacrificeSprite = new Sprite("s");
        sprites.MonsterSprites = new List<Sprite> { new Sprite("r"), new Sprite("k"), new Sprite("g"), new Sprite("o"), new Sprite("T") };
        sprites.PotionSprites = new List<Sprite>();
        for (int i = 0; i < InventoryItem.potionColorNames.Length; i++)
        {
            sprites.PotionSprites.Add(new Sprite("!"));
        }
        sprites.BreadSprite = sprites.WaterSprite = sprites.HerbSprite = sprites.MeatSprite = new Sprite("%");
        sprites.CageSprite = new Sprite("&");
        sprites.KeySprite = new Sprite("k");
        sprites.AmuletSprite = new Sprite("\"");

        host.Manager = Make("GameManager", null, true, typeof(GameManager)).GetComponent<GameManager>();

        host.InMenuPanel = Make("InMenuPanel", null, true, typeof(RectTransform), typeof(Image), typeof(PanelPulser));
        host.MenuImage = host.InMenuPanel.GetComponent<Image>();
        PanelPulser pulser = host.InMenuPanel.GetComponent<PanelPulser>();
        pulser.startColor = new Color(0.1f, 0.1f, 0.3f);
        pulser.endColor = new Color(0.4f, 0.4f, 0.9f);

        host.ControlsPanel = Make("ControlsPanel", null, false, typeof(RectTransform), typeof(TextScroller));
        GameObject controls = Make("ControlsText", host.ControlsPanel, true, typeof(RectTransform), typeof(Text));
        controls.GetComponent<Text>().text = "Arrows: walk, attack, open doors. Shift+arrow: bash a locked door.\n"
            + "G: pick up. I: inventory. S: sacrifice at an altar. D / U: stairs down / up.\n"
            + "Left click: cast a spell on a monster. Right click: look at it.";
        host.ControlsText = (RectTransform)controls.transform;
        host.ControlsPanel.GetComponent<TextScroller>().textPos = host.ControlsText;

        host.InGamePanel = Make("InGamePanel", null, false, typeof(RectTransform));
        host.MessageText = Make("MessageText", Make("MessageSystem", host.InGamePanel, true, typeof(RectTransform), typeof(MessageSystem)), true, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        host.Meters = Make("Meters", host.InGamePanel, true, typeof(RectTransform), typeof(MeterUpdate)).GetComponent<MeterUpdate>();
        RectTransform[] meters = new RectTransform[6];
        for (int i = 0; i < meters.Length; i++)
        {
            meters[i] = (RectTransform)Make("Meter" + i, host.Meters.gameObject, true, typeof(RectTransform), typeof(Image)).transform;
            meters[i].sizeDelta = new Vector2(20f, 100f);
        }
        host.Meters.HungerMeter = meters[0];
        host.Meters.HealthMeter = meters[1];
        host.Meters.ManaMeter = meters[2];
        host.Meters.HungerMeterBg = meters[3];
        host.Meters.HealthMeterBg = meters[4];
        host.Meters.ManaMeterBg = meters[5];
        MousePosition mouse = Make("MousePosition", host.InGamePanel, true, typeof(RectTransform), typeof(Text), typeof(MousePosition)).GetComponent<MousePosition>();
        host.MouseText = mouse.text = mouse.GetComponent<Text>();
        mouse.mainCamera = host.Camera;

        host.InventoryPanel = Make("InventoryPanel", host.InGamePanel, false, typeof(RectTransform), typeof(InventoryScrollList));
        host.Inventory = host.InventoryPanel.GetComponent<InventoryScrollList>();
        host.Inventory.contentPanel = Make("Content", host.InventoryPanel, true, typeof(RectTransform)).transform;
        host.Inventory.panelObjectPool = Make("ItemPool", host.InventoryPanel, true, typeof(SimpleObjectPool)).GetComponent<SimpleObjectPool>();
        GameObject entry = Make("InventoryEntry", null, true, typeof(RectTransform), typeof(InventoryListUI));
        InventoryListUI entryUI = entry.GetComponent<InventoryListUI>();
        entryUI.ItemName = Make("ItemName", entry, true, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        entryUI.ItemImage = Make("ItemImage", entry, true, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        entryUI.ConsumeButton = Make("ConsumeButton", entry, true, typeof(RectTransform), typeof(Button)).GetComponent<Button>();
        entryUI.IdentifyButton = Make("IdentifyButton", entry, true, typeof(RectTransform), typeof(Button)).GetComponent<Button>();
        Engine.MakePrefab(entry);
        host.Inventory.panelObjectPool.prefab = entry;

        host.DescendPanel = Make("DescendPanel", host.InGamePanel, false, typeof(RectTransform));
        host.AscendPanel = Make("AscendPanel", host.InGamePanel, false, typeof(RectTransform));
        host.WinPanel = Make("WinPanel", host.InGamePanel, false, typeof(RectTransform));
        host.LosePanel = Make("LosePanel", host.InGamePanel, false, typeof(RectTransform));

        GameObject worldObject = Make("WorldObject", null, false, typeof(WorldManager));
        host.World = worldObject.GetComponent<WorldManager>();
        host.World.WorldHolder = Make("WorldHolder", worldObject, true);
        host.World.ItemHolder = Make("ItemHolder", worldObject, true);
        host.World.MonsterHolder = Make("MonsterHolder", worldObject, true);
        host.World.PersonHolder = Make("PersonHolder", worldObject, true);
        host.World.InactiveHolder = Make("InactiveHolder", worldObject, false).transform;
        host.World.TilePrefab = Prefab("Tile");
        host.World.PersonPrefab = Prefab("Person");
        host.World.ItemPrefab = Prefab("Item");
        host.World.SpriteManager = sprites;
        host.World.DescendPanel = host.DescendPanel;
        host.World.AscendPanel = host.AscendPanel;
        host.World.InventoryPanel = host.InventoryPanel;
        host.World.WinPanel = host.WinPanel;
        host.World.LosePanel = host.LosePanel;
        host.layers = new[] { host.World.WorldHolder, host.World.ItemHolder, host.World.MonsterHolder, host.World.PersonHolder };

        host.Manager.InGamePanel = host.InGamePanel;
        host.Manager.InMenuPanel = host.InMenuPanel;
        host.Manager.ControlsPanel = host.ControlsPanel;
        host.Manager.WorldObject = worldObject;

        // Unlike a Unity player, which keeps running frames on its own, this scene advances only
        // here and in Frames.
        Engine.Frame(FrameTime);
        return host;
    }

    static GameObject Make(string name, GameObject parent, bool active, params Type[] components)
    {
        GameObject go = new GameObject(name, components);
        go.transform.SetParent(parent?.transform);
        go.SetActive(active);
        return go;
    }

    static GameObject Prefab(string name)
    {
        GameObject go = new GameObject(name, typeof(SpriteRenderer));
        Engine.MakePrefab(go);
        return go;
    }

    // Unity reloads the scripts' statics on entering play mode; a new scene here does the same.
    static void ReloadStatics()
    {
        foreach (Type type in typeof(WorldManager).Assembly.GetTypes())
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!field.IsLiteral && !field.IsInitOnly
                    && (typeof(MonoBehaviour).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(field.FieldType)))
                {
                    // Unity's domain reload gives every static its initializer value again. This
                    // resets only writable statics of MonoBehaviour types and static delegates, to
                    // null or zero rather than to their initializers, and calls Reset on GameData
                    // and Player.
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }
            }
        }
        GameData.Reset();
        Player.Reset();
    }

    // One typed command: its input for one frame, then frames until no loading panel shows and
    // over half a second (WorldManager.moveDelay) has passed; returns the screen.
    public string Run(string command)
    {
        string[] words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        switch (words.Length == 0 ? string.Empty : words[0])
        {
            case "play":
                Manager.ActivateGame();
                break;
            case "controls":
                Manager.ActivateControls();
                break;
            case "menu":
                WinPanel.SetActive(false);
                LosePanel.SetActive(false);
                Manager.ActivateMenu();
                break;
            case "quit":
                Manager.Quit();
                break;
            case "bash" when words.Length == 2:
                Input.HoldKey(KeyCode.LeftShift);
                Arrow(words[1]);
                break;
            case "up":
            case "down":
            case "left":
            case "right":
                Arrow(words[0]);
                break;
            case "g":
            case "i":
            case "s":
            case "u":
            case "d":
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[0].ToUpperInvariant()));
                break;
            case "spell" when words.Length == 3:
            case "look" when words.Length == 3:
                Input.ClickMouse(words[0] == "spell" ? 0 : 1, Camera.WorldToScreenPoint(new Vector3(int.Parse(words[1]), int.Parse(words[2]), 0f)));
                break;
            case "eat" when words.Length == 2:
            case "identify" when words.Length == 2:
                int n = int.Parse(words[1]) - 1;
                if (!InventoryPanel.activeInHierarchy || n < 0 || n >= Inventory.contentPanel.childCount)
                {
                    return "No inventory entry " + words[1] + ".";
                }
                InventoryListUI ui = Inventory.contentPanel.GetChild(n).GetComponent<InventoryListUI>();
                if (words[0] == "eat" && ui.ConsumeButton.gameObject.activeSelf)
                {
                    ui.Consume();
                }
                else if (words[0] == "identify" && ui.IdentifyButton.gameObject.activeSelf)
                {
                    ui.Inspect();
                }
                break;
            default:
                return "Commands: play, controls, menu, quit, up, down, left, right, bash DIR, g, i, s, u, d, spell X Y, look X Y, eat N, identify N";
        }
        Frames();
        return Screen();
    }

    static void Arrow(string direction)
    {
        bool vertical = direction == "up" || direction == "down";
        Input.SetAxis(vertical ? "Vertical" : "Horizontal", direction == "up" || direction == "right" ? 1f : -1f);
    }

    public void Frames()
    {
        float elapsed = 0f;
        bool loading;
        // A Unity player would keep running frames; here waiting ends after one minute of real
        // time, even if a loading panel still shows.
        DateTime giveUp = DateTime.UtcNow.AddMinutes(1);
        do
        {
            loading = DescendPanel.activeInHierarchy || AscendPanel.activeInHierarchy;
            Engine.Frame(FrameTime);
            elapsed += FrameTime;
        }
        while ((loading || elapsed <= World.moveDelay + FrameTime) && DateTime.UtcNow < giveUp);
    }

    public string Screen()
    {
        StringBuilder screen = new StringBuilder("Panels:");
        foreach (GameObject panel in new[] { InMenuPanel, ControlsPanel, InGamePanel, InventoryPanel, DescendPanel, AscendPanel, WinPanel, LosePanel })
        {
            if (panel.activeInHierarchy)
            {
                screen.Append(' ').Append(panel.name);
            }
        }
        screen.AppendLine();
        if (InMenuPanel.activeInHierarchy)
        {
            screen.AppendLine("Menu colour " + MenuImage.color);
        }
        if (ControlsPanel.activeInHierarchy)
        {
            screen.AppendLine(ControlsText.GetComponent<Text>().text).AppendLine("Controls text at y " + ControlsText.localPosition.y.ToString("F1"));
        }
        if (!InGamePanel.activeInHierarchy)
        {
            return screen.ToString();
        }
        if (World.gameObject.activeInHierarchy)
        {
            screen.Append(View());
        }
        screen.AppendLine(MouseText.text);
        screen.AppendLine("Hunger " + Percent(Meters.HungerMeter, Meters.HungerMeterBg) + "%  Health " + Percent(Meters.HealthMeter, Meters.HealthMeterBg)
            + "%  Mana " + Percent(Meters.ManaMeter, Meters.ManaMeterBg) + "%");
        screen.Append(MessageText.text.Replace("\r\n", "\n"));
        if (InventoryPanel.activeInHierarchy)
        {
            for (int i = 0; i < Inventory.contentPanel.childCount; i++)
            {
                InventoryListUI ui = Inventory.contentPanel.GetChild(i).GetComponent<InventoryListUI>();
                screen.AppendLine((i + 1) + ". " + ui.ItemName.text + (ui.ConsumeButton.gameObject.activeSelf ? "  [Consume]" : string.Empty)
                    + (ui.IdentifyButton.gameObject.activeSelf ? "  [Identify]" : string.Empty));
            }
        }
        return screen.ToString();
    }

    // The camera's view, 41 by 21 tiles with the highest y on top: in each cell the first sprite
    // that is not clear of the topmost layer (people, monsters, items, tiles).
    string View()
    {
        const int width = 41, height = 21;
        char[,] cells = new char[width, height];
        int[,] drawn = new int[width, height];
        int left = (int)Math.Round(Camera.transform.position.x) - width / 2;
        int top = (int)Math.Round(Camera.transform.position.y) + height / 2;
        for (int layer = 0; layer < layers.Length; layer++)
        {
            Transform holder = layers[layer].transform;
            for (int i = 0; i < holder.childCount; i++)
            {
                Transform t = holder.GetChild(i);
                SpriteRenderer sr = t.GetComponent<SpriteRenderer>();
                int col = (int)Math.Round(t.position.x) - left;
                int row = top - (int)Math.Round(t.position.y);
                if (t.gameObject.activeSelf && sr.sprite != null && sr.color.a > 0f && col >= 0 && col < width && row >= 0 && row < height
                    && drawn[col, row] <= layer)
                {
                    cells[col, row] = sr.sprite.name[0];
                    drawn[col, row] = layer + 1;
                }
            }
        }
        StringBuilder view = new StringBuilder();
        for (int row = 0; row < height; row++)
        {
            for (int col = 0; col < width; col++)
            {
                view.Append(drawn[col, row] > 0 ? cells[col, row] : ' ');
            }
            view.AppendLine();
        }
        return view.ToString();
    }

    static int Percent(RectTransform meter, RectTransform background)
    {
        return (int)Math.Round(100f * meter.sizeDelta.y / background.sizeDelta.y);
    }
}
