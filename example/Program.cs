// The start: does Unity's part for the scripts in src/. It registers the prefabs and the two scenes in
// code, loads the scene named by its argument (GamePlayScene by default) and then runs the typed
// commands: wait SECONDS, drag DX, click NAME, show.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Anima2D;
using CodeStage.AntiCheat.ObscuredTypes;

public static class Program
{
    public static void Main(string[] args)
    {
        // With no argument the game starts in GamePlayScene; any first argument must be a key
        // registered in Start, because loading a scene name that is not registered throws.
        Start(args.Length > 0 ? args[0] : "GamePlayScene");
        // Commands run one per input line until the input ends and ReadLine returns null.
        for (string line; (line = Console.ReadLine()) != null;)
            Command(line);
    }

    /// <summary>Registers the prefabs and scenes, then loads the scene, as at a fresh start.</summary>
    public static void Start(string scene)
    {
        // Reset comes first so that calling Start again begins without the objects and pending
        // routines of an earlier run.
        Engine.Reset();
        // Registers nine runner prefabs, Runner0 to Runner8; GamePlayScene picks one by the saved
        // currentCharacter number.
        for (int i = 0; i < 9; i++)
        {
            // A copy per pass is needed because all passes share the loop variable: capturing i
            // itself would make every factory build Runner9.
            int index = i;
            // The factories run only when the engine builds a prefab through Resources.Load or
            // Instantiate, never here.
            Engine.prefabs["Runner" + index] = () => Runner(index);
        }
        Engine.prefabs["Shadow"] = () =>
        {
            var shadow = new GameObject("Shadow");
            shadow.AddComponent<SpriteRenderer>();
            shadow.AddComponent<Shadow>();
            return shadow;
        };
        Engine.prefabs["GlobalManager"] = () =>
        {
            var global = new GameObject("GlobalManager");
            global.AddComponent<GlobalManager>();
            global.AddComponent<Purchaser>();
            return global;
        };
        Engine.scenes["CharSelectionScene"] = CharSelectionScene;
        Engine.scenes["GamePlayScene"] = GamePlayScene;
        // LoadScene runs the scene builder with new objects held back, then wakes them, so every
        // field set in a builder is in place before any Awake runs.
        SceneManager.LoadScene(scene);
    }

    static GameObject Runner(int index)
    {
        var runner = new GameObject("Runner" + index);
        // The prefab starts in the Run animator state, which show prints as animator=Run.
        runner.AddComponent<Animator>().state = "Run";
        Sound(runner, "jump");
        Child("Body", runner).AddComponent<SpriteRenderer>();
        Child("Skin", runner).AddComponent<SpriteMeshInstance>();
        return runner;
    }

    static void CharSelectionScene()
    {
        Child("Main Camera", null).AddComponent<Camera>().transform.position = new Vector3(0, 0, -10);
        var wheel = new GameObject("CharacterManager");
        foreach (var clip in new[] { "press", "release", "tick", "unlock" })
            Sound(wheel, clip);
        // The manager is added while the scene is still being built, so its Awake is deferred and
        // sees the buttons, fader, texts and panels assigned below.
        var manager = wheel.AddComponent<CharacterManager>();
        // Passing the manager makes Button add an EventTrigger wired to its ButtonPressed and
        // ButtonReleased, so a click calls those before the button's action.
        manager.buttonBack = Button("Back", manager.OnBack, manager);
        manager.buttonBuy = Button("Buy", manager.BuyCharacter, manager);
        // Buy gets its own Text, which show prints on the button's line.
        manager.buttonBuy.AddComponent<Text>();
        manager.buttonRoulette = Button("Roulette", manager.RunRoulette, manager);
        manager.fader = Child("Fader", null);
        manager.fader.AddComponent<Animator>();
        manager.wormsTitle = Child("Title", null).AddComponent<Text>();
        manager.wormsTitle.text = "Choose your runner";
        manager.menu = Child("Menu", null);
        var coinPanel = Child("CoinPanel", null);
        coinPanel.AddComponent<RectTransform>();
        manager.coinText = Child("Coins", coinPanel).AddComponent<Text>();
        manager.progressBarPanel = Child("Progress", null);
        // Hidden from the start: Find, show and click skip it while it stays inactive.
        manager.progressBarPanel.SetActive(false);
    }

    static void GamePlayScene()
    {
        // A missing currentCharacter key reads 0, so a fresh save loads Runner0; a number outside
        // 0 to 8 has no registered prefab and the load throws.
        var runner = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Runner" + ObscuredPrefs.GetInt("currentCharacter")));
        runner.transform.position = new Vector3(3, 1, 0);
        var camera = Child("Main Camera", null);
        camera.AddComponent<Camera>().transform.position = new Vector3(0, 0, -10);
        // These fields are set before CameraManager's deferred Awake, which runs at the end of the
        // scene load.
        var follow = camera.AddComponent<CameraManager>();
        follow.mainCharacter = runner;
        follow.follow = true;
        follow.lagX = follow.lagY = 10;
        follow.offsetX = 2;
        follow.offsetY = 1;
        var background = Child("Background", null);
        background.AddComponent<MeshRenderer>();
        background.AddComponent<BgrScroller>();

        var menu = Child("Menu", null);
        var level = menu.AddComponent<LevelManager>();
        Sound(menu, "coinTaken");
        var gifts = menu.AddComponent<GiftManager>();
        // No sounds argument here, so the gift button has no EventTrigger and a click only calls
        // GiftManager.OnGetGift.
        level.buttonGift = Button("Gift", gifts.OnGetGift).GetComponent<Button>();
        level.buttonGift.gameObject.AddComponent<Animator>();
        Child("GiftTimer", level.buttonGift.gameObject).AddComponent<Text>();
        gifts.buttonMoneyText = Child("GiftAmount", level.buttonGift.gameObject).AddComponent<Text>();
        level.iconCoin = Child("CoinIcon", null);
        Child("CoinCount", level.iconCoin).AddComponent<Text>().text = "0";
        // The upgrade buttons get no click action, so clicking one does nothing after the
        // active-button check; LevelManager.InitUpgradeButtons sets whether they are interactable.
        level.upgradeButtons = new[] { Button("UpgradeSpeed", null).GetComponent<Button>(), Button("UpgradeMagnet", null).GetComponent<Button>() };
        // Costs pair with upgradeButtons by index: with 250 coins, InitUpgradeButtons makes
        // UpgradeSpeed (100) interactable and UpgradeMagnet (300) not.
        level.upgradeCosts = new[] { 100, 300 };
    }

    static GameObject Child(string name, GameObject parent)
    {
        var go = new GameObject(name);
        // Setting the parent keeps the world position, so a child made at the origin stays at the
        // world origin rather than moving to its parent.
        if (parent != null) go.transform.parent = parent.transform;
        return go;
    }

    /// <summary>
    /// Each clip gets its own AudioSource; LevelManager.PlaySound plays every source on the object
    /// whose clip name matches.
    /// </summary>
    static void Sound(GameObject go, string clip) => go.AddComponent<AudioSource>().clip = new AudioClip { name = clip };

    /// <summary>
    /// Buttons are always root objects; only a CharacterManager passed as sounds adds the press and
    /// release trigger.
    /// </summary>
    static GameObject Button(string name, Action click, CharacterManager sounds = null)
    {
        var go = Child(name, null);
        go.AddComponent<Button>().onClick.AddListener(click);
        if (sounds != null)
        {
            var trigger = go.AddComponent<EventTrigger>();
            trigger.pointerDown = sounds.ButtonPressed;
            trigger.pointerUp = sounds.ButtonReleased;
        }
        return go;
    }

    /// <summary>The active object of that name, or null.</summary>
    public static GameObject Find(string name) => Engine.objects.LastOrDefault(o => o.name == name && o.activeInHierarchy);

    public static void Command(string line)
    {
        // Empty entries are dropped, so extra spaces are ignored and a blank line yields no first
        // word, which case null skips.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case "wait":
                // Runs frames until the simulated time reaches the given seconds: wait 1 runs
                // about 60 frames of 1/60 s. As in drag and click, a missing argument or, for wait
                // and drag, a non-numeric one throws, and nothing here catches it.
                for (float t = 0; t < float.Parse(words[1]); t += Time.deltaTime)
                    Engine.Frame();
                break;
            case "drag":
                // The first frame sees the button both pressed and held, as on the frame of a real
                // press.
                Input.mouseDown = Input.mouseHeld = true;
                Engine.Frame();
                Input.mouseDown = false;
                // The move is split over five frames: drag 100 adds 20 to the mouse x on each one.
                // The position is never reset, so successive drags add up.
                for (int i = 0; i < 5; i++)
                {
                    Input.mousePosition.x += float.Parse(words[1]) / 5;
                    Engine.Frame();
                }
                // A final frame with the button released ends the drag.
                Input.mouseHeld = false;
                Engine.Frame();
                break;
            case "click":
                // Find returns the most recently created active object with that name.
                var button = Find(words[1]);
                if (button == null || button.GetComponent<Button>() == null)
                {
                    Console.WriteLine("no active button " + words[1]);
                    break;
                }
                var trigger = button.GetComponent<EventTrigger>();
                // Press and release fire before the click, with null event data.
                trigger?.pointerDown(null);
                trigger?.pointerUp(null);
                button.GetComponent<Button>().onClick.Invoke();
                break;
            case "show":
                // Prints the active objects in creation order, one line each.
                foreach (var o in Engine.objects.Where(o => o.activeInHierarchy))
                    Console.WriteLine(Describe(o));
                break;
            case null:
                break;
            default:
                Console.WriteLine("commands: wait SECONDS, drag DX, click NAME, show");
                break;
        }
    }

    /// <summary>
    /// One line per object: name, world position, Y rotation in 0 to 360, x scale, then a field for
    /// each component it has. For example, the coin counter prints CoinCount pos=(0, 0, 0) rotY=0
    /// scale=1 text="0".
    /// </summary>
    static string Describe(GameObject o)
    {
        var t = o.transform;
        var line = $"{o.name} pos={t.position} rotY={t.eulerAngles.y:0.#} scale={t.localScale.x:0.##}";
        if (o.GetComponent<Button>() is Button button) line += button.interactable ? " [button]" : " [button, not interactable]";
        if (o.GetComponent<Text>() is Text text) line += $" text=\"{text.text}\"";
        if (o.GetComponent<RectTransform>() is RectTransform rect) line += $" anchored={rect.anchoredPosition}";
        if (o.GetComponent<SpriteRenderer>() is SpriteRenderer sprite) line += $" color={sprite.color}";
        if (o.GetComponent<SpriteMeshInstance>() is SpriteMeshInstance mesh) line += $" color={mesh.color}";
        if (o.GetComponent<Animator>() is Animator animator)
            line += $" animator={animator.state} speed={animator.speed} {string.Join(" ", animator.bools.Select(b => b.Key + "=" + b.Value))}";
        // A material whose offset was never set prints (0, 0).
        if (o.GetComponent<MeshRenderer>() is MeshRenderer renderer) line += $" offset={renderer.material.GetTextureOffset("_MainTex")}";
        return line;
    }
}
