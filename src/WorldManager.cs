/*
 * Builds and recolors the Unity sprites for a tile-based roguelike level: map tiles, items,
 * monsters, sacrifices and the player, all read from the state in GameData, Player and the map.
 * OnEnable clears old objects, subscribes to monster events and starts level generation with an
 * item callback that only queues changes. Update watches GameData.GameState; on the first frame
 * after generation ends, DoFinishedGenerating replays the queued items and monsters into
 * GameObjects, switches the map to the live item handler and creates the tile sprites. During
 * play, input moves the player, casts a spell by mouse, picks up items or changes level, and each
 * accepted action calls UpdateVisuals to tint sprites near the player by visibility. Items,
 * monsters and sacrifices each keep a pool of deactivated objects under InactiveHolder, which is
 * reused before anything new is instantiated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Roguelike;
using System.Linq;
using RLMap;

public class WorldManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Start; any later instance destroys its own GameObject, so Instance keeps
    /// pointing at the first manager.
    /// </summary>
    private static WorldManager _instance = null;

    const bool CheatsActive = false;

    public GameObject DescendPanel;
    public GameObject AscendPanel;
    public GameObject InventoryPanel;
    public GameObject WinPanel;
    public GameObject LosePanel;
    public GameObject WorldHolder;
    public GameObject ItemHolder;
    public GameObject MonsterHolder;
    public GameObject PersonHolder;
    public Transform InactiveHolder;
    public GameObject TilePrefab;
    public GameObject PersonPrefab;
    public GameObject ItemPrefab;
    public SpriteManager SpriteManager;
    /// <summary>
    /// UpdateVisuals gives each sprite one of these three colors: VisibleColor for tiles in sight
    /// now, SeenColor for tiles seen before, InvisibleColor otherwise. New sprites also start with
    /// InvisibleColor, so they stay hidden until the first update.
    /// </summary>
    public Color InvisibleColor = Color.clear;
    public Color SeenColor = Color.gray;
    public Color VisibleColor = Color.white;
    /// <summary>
    /// Minimum seconds between two accepted play inputs, measured by moveElapsed.
    /// </summary>
    public float moveDelay = 0.5f;

    /// <summary>
    /// OnEnable sets this to moveDelay, so the first input after a level starts is accepted at
    /// once.
    /// </summary>
    float moveElapsed = 0.0f;

    /// <summary>
    /// One renderer per map cell, keyed by grid position and filled by CreateVisuals. UpdateVisuals
    /// only recolors item and monster sprites at positions that also have an entry here.
    /// </summary>
    private Dictionary<IntPoint, SpriteRenderer> spriteMap = new Dictionary<IntPoint, SpriteRenderer>();

    /// <summary>
    /// Sacrifice objects currently shown, plus deactivated ones waiting in the pool to be reused.
    /// </summary>
    private List<GameObject> sacrificeObjects = new List<GameObject>();
    private List<GameObject> sacrificePool = new List<GameObject>();

    /// <summary>
    /// itemObjects and itemSprites are kept with the same keys: the object and the renderer of the
    /// item lying on that cell.
    /// </summary>
    private Dictionary<IntPoint, GameObject> itemObjects = new Dictionary<IntPoint, GameObject>();
    private Dictionary<IntPoint, SpriteRenderer> itemSprites = new Dictionary<IntPoint, SpriteRenderer>();
    private List<GameObject> itemPool = new List<GameObject>();

    /// <summary>
    /// Same layout as the item maps. Because the keys are positions, a moving monster must be
    /// rekeyed (see OnMonsterMoved).
    /// </summary>
    private Dictionary<IntPoint, GameObject> monsterObjects = new Dictionary<IntPoint, GameObject>();
    private Dictionary<IntPoint, SpriteRenderer> monsterSprites = new Dictionary<IntPoint, SpriteRenderer>();
    private List<GameObject> monsterPool = new List<GameObject>();

    private Camera mainCamera = null;
    /// <summary>
    /// State seen on the previous frame. Update compares it with the current state to detect
    /// transitions. The stair handlers set it to GS_GENERATING by hand so the end of generation is
    /// detected again.
    /// </summary>
    private GameData.GameStates lastState;

    private GameObject playerSprite = null;

    // This prevents sacrifices from being generated over and over
    private static bool sacrificesGenerated = false;

    /// <summary>
    /// Map item handler used while a level is generated. It only queues the change, and
    /// FinishItemCreation turns the queue into objects once generation has finished.
    /// </summary>
    private void OnGenerationTileItemChanged(int x, int y, InventoryItem item)
    {
        createdItems.Add(new ItemCreate(x, y, item));
    }

    /// <summary>
    /// Queues each monster reported by Monster.MonsterCreated, for FinishMonsterCreation to place.
    /// </summary>
    private void OnMonsterCreate(Monster m)
    {
        createdMonsters.Add(m);
    }

    /// <summary>
    /// Replays the queued item changes through the live handler, then empties the queue. The caller
    /// runs ClearItems first, so the previous level's item objects are already in the pool and get
    /// reused.
    /// </summary>
    private void FinishItemCreation()
    {
        foreach (ItemCreate ic in createdItems)
        {
            OnTileItemChanged(ic.x, ic.y, ic.item);
        }

        createdItems.Clear();
    }

    public static WorldManager Instance
    {
        get
        {
            return _instance;
        }
    }

    // Use this for initialization
    void Start()
    {
        // A duplicate manager removes itself before touching any shared state.
        if (_instance != null)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;

        // Falls back to any camera in the scene when none is tagged as main.
        mainCamera = Camera.main;
        if (mainCamera == null)
        {
            mainCamera = FindObjectOfType<Camera>();
        }

        ClearHolders();
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so each child is detached first. Otherwise
    /// childCount would never drop and these while loops would not end. Person sprites (the player
    /// and sacrifices) are only destroyed when destroyPeople is true.
    /// </summary>
    private void ClearHolders(bool destroyPeople = false)
    {
        while (ItemHolder.transform.childCount > 0)
        {
            GameObject go = ItemHolder.transform.GetChild(0).gameObject;
            go.transform.parent = null;
            Destroy(go);
        }

        while (MonsterHolder.transform.childCount > 0)
        {
            GameObject go = MonsterHolder.transform.GetChild(0).gameObject;
            go.transform.parent = null;
            Destroy(go);
        }
        monsterObjects.Clear();

        while (WorldHolder.transform.childCount > 0)
        {
            GameObject go = WorldHolder.transform.GetChild(0).gameObject;
            go.transform.parent = null;
            Destroy(go);
        }

        if (destroyPeople)
        {
            while (PersonHolder.transform.childCount > 0)
            {
                GameObject go = PersonHolder.transform.GetChild(0).gameObject;
                go.transform.parent = null;
                Destroy(go);
            }
        }
    }

    /// <summary>
    /// Runs on every enable. It wipes every holder, including people, creates the player and then
    /// regenerates the level.
    /// </summary>
    void OnEnable()
    {
        ClearHolders(true);

        if (DescendPanel != null)
        {
            DescendPanel.SetActive(true);
        }

        Player.Instance.Generate();
        // Detaches the live item handler from the old map before a new one is generated.
        if (GameData.Instance.GameMap != null)
        {
            GameData.Instance.GameMap.TileItemChanged -= OnTileItemChanged;
        }
        // The level's monsters are reported while it is generated, so listen before it starts, once.
        Monster.MonsterCreated -= OnMonsterCreate;
        Monster.MonsterCreated += OnMonsterCreate;
        // Each handler is removed before it is added, so repeated enables never subscribe it
        // twice.
        Monster.MonsterMoved -= OnMonsterMoved;
        Monster.MonsterMoved += OnMonsterMoved;
        Monster.MonsterDied -= OnMonsterDied;
        Monster.MonsterDied += OnMonsterDied;
        // Generation reports items through the queuing handler, not through OnTileItemChanged.
        GameData.Instance.Generate(OnGenerationTileItemChanged);
        // Makes Update treat the next state other than GS_GENERATING as the end of generation.
        lastState = GameData.GameStates.GS_GENERATING;

        moveElapsed = moveDelay;
        // The player sprite stays inactive until DoFinishedGenerating parents it under
        // PersonHolder and shows it.
        playerSprite = Instantiate(PersonPrefab);
        SpriteRenderer sr = playerSprite.GetComponent<SpriteRenderer>();
        sr.sprite = SpriteManager.GetCharSprite((int)SpriteManager.characters.player);
        playerSprite.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        GameData.GameStates gameState = GameData.Instance.GameState;

        // Fires only on the frame the state leaves GS_GENERATING. CheckMonsters then removes
        // monster objects that the map has no monster for.
        if (GameData.Instance.GameState != GameData.GameStates.GS_GENERATING && lastState == GameData.GameStates.GS_GENERATING)
        {
            DoFinishedGenerating();
            CheckMonsters();
        }

        // Only on the transition into GS_DEAD. Resetting the static flag lets the next game
        // generate sacrifices again, and CleanUp resets GameData and Player.
        if (lastState != GameData.GameStates.GS_DEAD && GameData.Instance.GameState == GameData.GameStates.GS_DEAD)
        {
            sacrificesGenerated = false;
            LosePanel.SetActive(true);
            CleanUp();
        }

        if (lastState != GameData.GameStates.GS_WON && GameData.Instance.GameState == GameData.GameStates.GS_WON)
        {
            sacrificesGenerated = false;
            WinPanel.SetActive(true);
            CleanUp();
        }

        // Stores the state read at the top of the frame, so next frame's checks compare against
        // it.
        lastState = gameState;

        if (GameData.Instance.GameState == GameData.GameStates.GS_PLAYING)
        {
            moveElapsed += Time.deltaTime;
            // Throttles play input. With moveDelay 0.5, holding a direction key moves the player
            // at most once every 0.5 seconds, because the timer resets only when HandlePlaying
            // reports that input was processed.
            if (moveElapsed > moveDelay)
            {
                if (HandlePlaying())
                {
                    moveElapsed = 0.0f;
                }
            }

            if (Input.GetKeyDown(KeyCode.G))
            {
                // The carried-item limit is 10; at 10 or more, pickup is refused with a message.
                if (Player.Instance.CarriedItems.Count >= 10)
                {
                    MessageSystem.AddMessage("You can't carry any more. You must use an item.", "red");
                }
                else
                {
                    GameData.Instance.GameMap.PickupItem(Player.Instance.X, Player.Instance.Y);
                }
            }

            // Inventory, sacrifice and stair keys are checked every playing frame and are not
            // subject to moveDelay.
            CheckOtherPlayInput();
        }
        else if (GameData.Instance.GameState == GameData.GameStates.GS_VIEWINVENTORY)
        {
            DoInventory();
        }
    }

    /// <summary>
    /// Subscribed in DoFinishedGenerating; an opened door's tile sprite is replaced by the floor
    /// sprite.
    /// </summary>
    void OnDoorOpened(int x, int y)
    {
        SpriteRenderer sr = spriteMap[new IntPoint(x, y)];
        if (sr == null)
        {
            return;
        }

        sr.sprite = SpriteManager.GetTileSprite((int)SpriteManager.tiles.floor);
    }

    /// <summary>
    /// Looks the monster up by its current position. It returns the object to the pool under
    /// InactiveHolder and hides the renderer before dropping it from monsterSprites.
    /// </summary>
    void OnMonsterDied(Monster m)
    {
        IntPoint p = new IntPoint(m.X, m.Y);
        if (monsterObjects.ContainsKey(p))
        {
            GameObject go = monsterObjects[p];
            monsterObjects.Remove(p);
            go.SetActive(false);
            monsterPool.Add(go);
            go.transform.parent = InactiveHolder;
        }

        if (monsterSprites.ContainsKey(p))
        {
            monsterSprites[p].color = InvisibleColor;
            monsterSprites.Remove(p);
        }
    }

    /// <summary>
    /// Moves the pooled object and rekeys both maps from the old cell to the new one. It relies on
    /// monsterSprites having an entry wherever monsterObjects does, which FinishMonsterCreation
    /// keeps by adding both together. The tint is not updated here; it changes on the next
    /// UpdateVisuals.
    /// </summary>
    void OnMonsterMoved(int oldx, int oldy, int x, int y, Monster m)
    {
        IntPoint p = new IntPoint(oldx, oldy);
        if (!monsterObjects.ContainsKey(p))
        {
            return;
        }

        GameObject go = monsterObjects[p];
        monsterObjects.Remove(p);
        go.transform.position = new Vector2(x, y);
        monsterObjects[new IntPoint(x, y)] = go;

        SpriteRenderer sr = monsterSprites[p];
        monsterSprites.Remove(p);
        monsterSprites[new IntPoint(x, y)] = sr;
    }

    /// <summary>
    /// Returns any previous monster objects to the pool and hides their sprites, then places one
    /// object per queued monster, taken from the pool or instantiated.
    /// </summary>
    private void FinishMonsterCreation()
    {
        // Clear out old ones
        while (monsterObjects.Count > 0)
        {
            // Keys cannot be removed while the dictionary is being enumerated, so each pass takes
            // the first remaining key.
            IntPoint p = monsterObjects.Keys.First();
            GameObject go = monsterObjects[p];
            if (go != null)
            {
                go.SetActive(false);
                go.transform.SetParent(InactiveHolder);
                monsterPool.Add(go);
            }
            monsterObjects.Remove(p);
        }

        foreach (SpriteRenderer sr in monsterSprites.Values)
        {
            if (sr != null)
            {
                sr.color = InvisibleColor;
            }
        }

        monsterSprites.Clear();

        foreach (Monster m in createdMonsters)
        {
            IntPoint p = new IntPoint(m.X, m.Y);
            GameObject monsterObject;
            // Reuses pooled objects from the front of the list and instantiates PersonPrefab only
            // when the pool is empty.
            if (monsterPool.Count == 0)
            {
                monsterObject = Instantiate(PersonPrefab, new Vector2(p.X, p.Y), Quaternion.identity);
            }
            else
            {
                monsterObject = monsterPool[0];
                monsterPool.RemoveAt(0);
                monsterObject.transform.position = new Vector2(p.X, p.Y);
            }
            monsterObjects[p] = monsterObject;
            monsterObject.SetActive(true);
            monsterObject.transform.SetParent(MonsterHolder.transform);
            SpriteRenderer sr = monsterObject.GetComponent<SpriteRenderer>();
            sr.sprite = m.Icon;
            // Hidden until UpdateVisuals finds the cell visible or seen.
            sr.color = InvisibleColor;

            monsterSprites[p] = sr;
        }

        createdMonsters.Clear();
    }

    // This is called when the item on a map tile changes
    void OnTileItemChanged(int x, int y, InventoryItem item)
    {
        // There are three cases. An object exists and the item is null: the object goes back to
        // the pool. An object exists and there is an item: the sprite is swapped and hidden. No
        // object exists and there is an item: one is taken from the pool or instantiated. No
        // object and a null item does nothing.
        IntPoint p = new IntPoint(x, y);
        if (itemObjects.ContainsKey(p))
        {
            if (item == null)
            {
                itemObjects[p].SetActive(false);
                itemObjects[p].transform.SetParent(InactiveHolder);
                itemPool.Add(itemObjects[p]);
                itemObjects.Remove(p);
                itemSprites.Remove(p);
            }
            else
            {
                SpriteRenderer sr = itemObjects[p].GetComponent<SpriteRenderer>();
                sr.color = InvisibleColor;
                sr.sprite = item.Icon;
            }
        }
        else if (item != null)
        {
            GameObject go;
            if (itemPool.Count > 0)
            {
                go = itemPool[0];
                itemPool.RemoveAt(0);
                go.transform.position = new Vector2(p.X, p.Y);
            }
            else
            {
                go = Instantiate(ItemPrefab, new Vector2(p.X, p.Y), Quaternion.identity);
            }

            go.SetActive(true);
            go.transform.SetParent(ItemHolder.transform);
            SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
            sr.sprite = item.Icon;
            sr.color = InvisibleColor;
            itemObjects[p] = go;
            itemSprites[p] = sr;
        }
    }

    private void CheckOtherPlayInput()
    {
        if (Input.GetKeyDown(KeyCode.I) && InventoryPanel != null)
        {
            InventoryPanel.SetActive(true);
            GameData.Instance.GameState = GameData.GameStates.GS_VIEWINVENTORY;
        }

        if (Input.GetKeyDown(KeyCode.S))
        {
            if (Player.Instance.Sacrifice())
            {
                UpdateVisuals();
            }
            else
            {
                MessageSystem.AddMessage("You can't sacrifice right now...", "red");
            }
        }

        // After a successful stair move, the item objects are pooled and the map goes back to the
        // queuing handler, so the new level's items are queued. Setting lastState lets Update run
        // DoFinishedGenerating when the state is next seen as something other than GS_GENERATING.
        if (Input.GetKeyDown(KeyCode.U) && Player.Instance.AscendStairs())
        {
            ClearItems();
            GameData.Instance.GameMap.TileItemChanged -= OnTileItemChanged;
            GameData.Instance.GameMap.TileItemChanged += OnGenerationTileItemChanged;
            AscendPanel.SetActive(true);
            lastState = GameData.GameStates.GS_GENERATING;
        }

        if (Input.GetKeyDown(KeyCode.D) && Player.Instance.DescendStairs())
        {
            ClearItems();
            GameData.Instance.GameMap.TileItemChanged -= OnTileItemChanged;
            GameData.Instance.GameMap.TileItemChanged += OnGenerationTileItemChanged;
            DescendPanel.SetActive(true);
            lastState = GameData.GameStates.GS_GENERATING;
        }
    }

    private void DoInventory()
    {
        if (Input.GetKeyDown(KeyCode.I))
        {
            InventoryPanel.SetActive(false);
            GameData.Instance.GameState = GameData.GameStates.GS_PLAYING;
        }
    }

    // Returns whether input was processed
    private bool HandlePlaying()
    {
        bool processed = false;

        bool mousedown = Input.GetMouseButtonDown(0);
        bool mouseright = Input.GetMouseButtonDown(1);
        bool hold = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        // Only one action is taken per call, in priority order: up, down, left, right, then mouse.
        if (Input.GetAxis("Vertical") > 0)
        {
            processed = true;
            // processed is set even when TryMove fails, so a blocked move still passes a turn and
            // restarts the move delay.
            if (Player.Instance.TryMove(Player.Instance.X, Player.Instance.Y + 1, hold))
            {
                UpdateVisuals();
            }
        }
        else if (Input.GetAxis("Vertical") < 0)
        {
            processed = true;
            if (Player.Instance.TryMove(Player.Instance.X, Player.Instance.Y - 1, hold))
            {
                UpdateVisuals();
            }
        }
        else if (Input.GetAxis("Horizontal") < 0)
        {
            processed = true;
            if (Player.Instance.TryMove(Player.Instance.X - 1, Player.Instance.Y, hold))
            {
                UpdateVisuals();
            }
        }
        else if (Input.GetAxis("Horizontal") > 0)
        {
            processed = true;
            if (Player.Instance.TryMove(Player.Instance.X + 1, Player.Instance.Y, hold))
            {
                UpdateVisuals();
            }
        }
        else if (mousedown || mouseright)
        {
            // Converts the click to a grid cell. z = 10 is the depth passed to ScreenToWorldPoint.
            // Adding 0.5 before the int cast rounds to the nearest cell, for example world x 3.6
            // becomes 4.1 and then 4.
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = 10;
            Vector3 world = mainCamera.ScreenToWorldPoint(mousePos);
            world.x += 0.5f;
            world.y += 0.5f;
            int x = (int)world.x;
            int y = (int)world.y;
            if (GameData.Instance.GameMap.MonsterAt(x, y))
            {
                Monster m = GameData.Instance.GameMap.GetMonster(x, y);
                if (mousedown)
                {
                    // The spell costs 2 mana. Without enough mana nothing is processed and no time
                    // passes.
                    if (Player.Instance.CurrMana < 2)
                    {
                        MessageSystem.AddMessage("You try to call on the power of Balthazar but cannot.", "yellow");
                    }
                    else
                    {
                        Player.Instance.CurrMana -= 2;
                        // Intelligence clamped to 0..200 gives a roll range of (Int + 1) * 2. For
                        // example, Intelligence 10 means Next(22), so spellPower is 0..21. The
                        // dodge roll is 0..Dexterity-1 and beats the spell only when strictly
                        // greater, so a tie hits.
                        int spellPower = GameData.Instance.Random.Next(((Player.Instance.Stat("Intelligence").Clamp(0, 200)) + 1) * 2);
                        int monsterDodge = GameData.Instance.Random.Next(m.Dexterity);
                        if (monsterDodge > spellPower)
                        {
                            MessageSystem.AddMessage("You call on the power of Balthazar but your spell is dodged.", "yellow");
                        }
                        else
                        {
                            // Damage is rolled from the non-negative Intelligence, for example
                            // 0..9 for Intelligence 10.
                            int damage = GameData.Instance.Random.Next(Player.Instance.Stat("Intelligence").Clamp(0, int.MaxValue));
                            MessageSystem.AddMessage("You call on the power of Balthazar and " + m.Description + " takes " + damage + " damage.", "green");
                            m.Damage(damage);
                        }
                        processed = true;
                    }
                }
                else
                {
                    // A right click only reports the monster's HP; processed stays false, so no
                    // time passes.
                    MessageSystem.AddMessage("The creature at (" + x + ", " + y + ") has HP of " + m.CurrHP, "orange");
                }
            }
        }

        // Exactly one turn passes per accepted action.
        if (processed)
        {
            Player.Instance.PassTime(1);
        }

        return processed;
    }

    /// <summary>
    /// Removes monster objects whose cell, taken from the truncated position, has no monster on the
    /// map. i is decremented because detaching the child shifts the later children down one index.
    /// </summary>
    void CheckMonsters()
    {
        for (int i = 0; i < MonsterHolder.transform.childCount; i++)
        {
            Transform t = MonsterHolder.transform.GetChild(i);

            IntPoint p = new IntPoint((int)t.position.x, (int)t.position.y);
            if (!GameData.Instance.GameMap.MonsterAt(p.X, p.Y))
            {
                Debug.Log("Removing extemporaneous monster at (" + p.X + ", " + p.Y + ")");
                t.gameObject.SetActive(false);
                t.GetComponent<SpriteRenderer>().color = InvisibleColor;
                t.SetParent(null);
                Destroy(t.gameObject);
                i--;

                if (monsterObjects.ContainsKey(p))
                {
                    monsterObjects.Remove(p);
                }

                if (monsterSprites.ContainsKey(p))
                {
                    monsterSprites.Remove(p);
                }
            }
        }
    }

    /// <summary>
    /// The keys are copied to a list first, because removing entries while enumerating the
    /// dictionary throws. Objects are pooled under InactiveHolder rather than destroyed.
    /// </summary>
    private void ClearItems()
    {
        if (itemObjects.Count == 0)
        {
            return;
        }

        List<IntPoint> toRemove = new List<IntPoint>();
        foreach (KeyValuePair<IntPoint, GameObject> kvp in itemObjects)
        {
            toRemove.Add(kvp.Key);
        }

        foreach (IntPoint p in toRemove)
        {
            GameObject go = itemObjects[p];
            if (go != null)
            {
                go.SetActive(false);
                go.transform.SetParent(InactiveHolder);
                itemPool.Add(go);
                itemObjects.Remove(p);
            }
        }

        itemSprites.Clear();
    }

    /// <summary>
    /// Runs on a win or a loss. It pools the item objects and then resets both GameData and Player.
    /// </summary>
    private void CleanUp()
    {
        ClearItems();

        GameData.Reset();
        Player.Reset();
    }

    /// <summary>
    /// Sacrifices are generated only once, guarded by the static flag that persists across level
    /// changes and is reset on a win or a loss. ClearItems runs before ClearHolders so the old item
    /// objects move under InactiveHolder and survive; ClearHolders then destroys whatever is still
    /// under the item, monster and world holders.
    /// </summary>
    private void DoFinishedGenerating()
    {
        if (!sacrificesGenerated)
        {
            Player.Instance.GenerateSacrifices();
            sacrificesGenerated = true;
        }

        // Make sure nothing is left over
        ClearItems();
        ClearHolders();
        FinishItemCreation();
        FinishMonsterCreation();
        // From here on, item changes on the map update objects directly instead of being queued.
        GameData.Instance.GameMap.TileItemChanged -= OnGenerationTileItemChanged;
        GameData.Instance.GameMap.TileItemChanged += OnTileItemChanged;
        GameData.Instance.GameMap.DoorOpened += OnDoorOpened;

        if (DescendPanel != null)
        {
            DescendPanel.SetActive(false);
        }
        if (AscendPanel != null)
        {
            AscendPanel.SetActive(false);
        }

        // Tile sprites must exist before UpdateVisuals, which only recolors cells present in
        // spriteMap.
        CreateVisuals();

        playerSprite.SetActive(true);
        playerSprite.transform.SetParent(PersonHolder.transform);

        UpdateVisuals();
    }

    /// <summary>
    /// Centers the camera one unit below the player, refreshes the map's visibility and recolors a
    /// square around the player. The square reaches one cell past Visibility so cells that just
    /// left sight are dimmed. For example, Visibility 4 scans px-5..px+5 by py-5..py+5, which is
    /// 121 cells.
    /// </summary>
    private void UpdateVisuals()
    {
        int playerX = Player.Instance.X;
        int playerY = Player.Instance.Y;

        mainCamera.transform.position = new Vector3(playerX, playerY - 1, mainCamera.transform.position.z);

        GameData.Instance.GameMap.UpdateVisible();

        int vis = Player.Instance.Skill("Visibility");

        playerSprite.transform.position = new Vector2(playerX, playerY);

        for (int i = playerX - vis - 1; i <= playerX + vis + 1; i++)
        {
            for (int j = playerY - vis - 1; j <= playerY + vis + 1; j++)
            {
                IntPoint p = new IntPoint(i, j);

                if (spriteMap.ContainsKey(p))
                {
                    SpriteRenderer sr = spriteMap[p];
                    if (sr != null)
                    {
                        if (GameData.Instance.GameMap.TileVisible(i, j))
                        {
                            sr.color = VisibleColor;
                        }
                        else if (GameData.Instance.GameMap.TileSeen(i, j))
                        {
                            sr.color = SeenColor;
                        }
                        else
                        {
                            sr.color = InvisibleColor;
                        }
                    }

                    if (itemSprites.ContainsKey(p))
                    {
                        sr = itemSprites[p];
                        if (sr != null)
                        {
                            if (GameData.Instance.GameMap.TileVisible(i, j))
                            {
                                sr.color = VisibleColor;
                            }
                            else if (GameData.Instance.GameMap.TileSeen(i, j))
                            {
                                sr.color = SeenColor;
                            }
                            else
                            {
                                sr.color = InvisibleColor;
                            }
                        }
                    }
                    if (monsterSprites.ContainsKey(p))
                    {
                        sr = monsterSprites[p];
                        if (sr != null)
                        {
                            if (GameData.Instance.GameMap.TileVisible(i, j))
                            {
                                sr.color = VisibleColor;
                            }
                            else if (GameData.Instance.GameMap.TileSeen(i, j))
                            {
                                sr.color = SeenColor;
                            }
                            else
                            {
                                sr.color = InvisibleColor;
                            }
                        }
                    }
                }

                // Returns every shown sacrifice object to the pool, then shows one object per
                // entry in Player.Sacrifices. This block sits inside the cell loop, so it repeats
                // for each cell, and the last pass leaves one object per sacrifice.
                while (sacrificeObjects.Count > 0)
                {
                    GameObject go = sacrificeObjects[0];
                    if (go != null)
                    {
                        go.SetActive(false);
                        go.transform.SetParent(InactiveHolder);
                        sacrificePool.Add(go);
                    }
                    sacrificeObjects.RemoveAt(0);
                }

                sacrificeObjects.Clear();

                List<Sacrifice> sacrifices = Player.Instance.Sacrifices;
                foreach (Sacrifice sac in sacrifices)
                {
                    GameObject go;
                    // Reuses a pooled object when more than one is pooled; otherwise it
                    // instantiates one and gives it the sacrifice sprite. Pooled objects keep the
                    // sprite set when they were created.
                    if (sacrificePool.Count > 1)
                    {
                        go = sacrificePool[0];
                        sacrificePool.RemoveAt(0);
                    }
                    else
                    {
                        go = Instantiate(PersonPrefab);
                        SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
                        sr.sprite = SpriteManager.GetCharSprite((int)SpriteManager.characters.sacrifice);
                    }
                    go.transform.position = new Vector2(sac.Location.X, sac.Location.Y);
                    go.SetActive(true);
                    go.transform.SetParent(PersonHolder.transform);
                    sacrificeObjects.Add(go);
                }
            }
        }
    }

    /// <summary>
    /// One queued item change recorded during generation: the cell and the item, which may be null.
    /// </summary>
    private struct ItemCreate
    {
        public int x;
        public int y;
        public InventoryItem item;

        public ItemCreate(int x, int y, InventoryItem item)
        {
            this.x = x;
            this.y = y;
            this.item = item;
        }
    }

    /// <summary>
    /// Filled by OnGenerationTileItemChanged and emptied by FinishItemCreation.
    /// </summary>
    List<ItemCreate> createdItems = new List<ItemCreate>();

    /// <summary>
    /// Filled through Monster.MonsterCreated and emptied by FinishMonsterCreation.
    /// </summary>
    List<Monster> createdMonsters = new List<Monster>();

    /// <summary>
    /// Destroys the old tile objects and creates one per map cell, so an 80 by 50 map gives 4000
    /// renderers. spriteMap is cleared first so that Add never meets a key that already exists.
    /// </summary>
    private void CreateVisuals()
    {
        while (WorldHolder.transform.childCount > 0 && WorldHolder != null)
        {
            Transform child = WorldHolder.transform.GetChild(0);
            child.parent = null;
            Destroy(child.gameObject);
        }

        spriteMap.Clear();

        for (int i = 0; i < GameData.Instance.MapWidth; i++)
        {
            for (int j = 0; j < GameData.Instance.MapHeight; j++)
            {
                GameObject tileObject = Instantiate(TilePrefab, new Vector2(i, j), Quaternion.identity, WorldHolder.transform);
                SpriteRenderer sr = tileObject.GetComponent<SpriteRenderer>();
                // The sprite comes from the map's tile type, and the tile starts hidden until
                // UpdateVisuals recolors it.
                sr.sprite = SpriteManager.GetTileSprite(GameData.Instance.GameMap.TileType(i, j));
                sr.color = InvisibleColor;
                spriteMap.Add(new IntPoint(i, j), sr);
            }
        }
    }
}
