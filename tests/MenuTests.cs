/*
 * Drives the menu and gameplay scripts through the engine loop with xUnit and checks what they
 * leave behind: transforms, prefs, UI text, animator state and console log lines. Every test that
 * uses Open rewrites the prefs file, captures console output into one log, starts a scene and
 * settles it for half a second. After that, the tests advance time with engine frames or timed
 * commands and assert on the result. The prefs tests write the file directly and call the static
 * runner helpers without starting a scene.
 */
using System;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each menu script through the scenes that the start builds, from the prefs given (empty by default).
/// </summary>
public class MenuTests
{
    /// <summary>
    /// Collects all console output once Open redirects to it, so tests can assert on log lines such
    /// as played sounds and callbacks.
    /// </summary>
    readonly StringWriter log = new();

    /// <summary>
    /// The prefs are written before Start so the scene reads them at startup, and the console is
    /// redirected first so startup messages are captured. The trailing half-second wait lets
    /// startup work finish before any assertion.
    /// </summary>
    void Open(string scene, string prefs = "")
    {
        File.WriteAllText(ObscuredPrefs.FileName, prefs);
        Console.SetOut(log);
        Program.Start(scene);
        Run("wait 0.5");
    }

    static void Run(string command) => Program.Command(command);
    static GameObject Find(string name) => Program.Find(name);
    static string TextOf(string name) => Find(name).GetComponent<Text>().text;
    /// <summary>
    /// Red channel of the runner's sprite tint: 0.1 marks a greyed, unowned runner and 1 an owned
    /// or revealed one.
    /// </summary>
    static float Grey(Transform runner) => runner.GetComponentInChildren<SpriteRenderer>().color.r;

    /// <summary>
    /// Steps frame by frame until the log reports the random pick, capped at 6000 frames so a
    /// roulette that never stops cannot hang the test.
    /// </summary>
    void RunUntilTheRouletteStops()
    {
        for (int i = 0; i < 6000 && !log.ToString().Contains("HANDLE RANDOM CHAR"); i++)
            Engine.Frame();
    }

    [Fact]
    public void BackgroundMovesLeftEachFrame()
    {
        Open("GamePlayScene");
        var material = Find("Background").GetComponent<MeshRenderer>().material;
        float before = material.GetTextureOffset("_MainTex").x;
        for (int i = 0; i < 10; i++)
            Engine.Frame();
        // Ten frames move the offset by 0.005 in total, or 0.0005 per frame, compared to five
        // decimals.
        Assert.Equal(before - 0.005f, material.GetTextureOffset("_MainTex").x, 5);
    }

    [Fact]
    public void CameraClosesATenthOfTheGapEachStepAndStaysWithoutARunnerOrFollow()
    {
        Open("GamePlayScene");
        var camera = Camera.main.transform;
        // The camera aims 2 units right of and 1 unit above the runner.
        var target = Find("Runner0").transform.position + new Vector3(2, 1, 0);
        var before = camera.position;
        Engine.Frame();
        // Each frame closes a tenth of the gap. A gap of 5 units gives a step of 0.5.
        Assert.Equal(before.x + (target.x - before.x) / 10, camera.position.x, 4);
        Assert.Equal(before.y + (target.y - before.y) / 10, camera.position.y, 4);
        Assert.Equal(-10, camera.position.z);

        camera.GetComponent<CameraManager>().follow = false;
        before = camera.position;
        Engine.Frame();
        // With follow off, the camera must not move at all.
        Assert.Equal(before, camera.position);

        camera.GetComponent<CameraManager>().follow = true;
        camera.GetComponent<CameraManager>().mainCharacter = null;
        before = camera.position;
        Engine.Frame();
        // With follow on but no main character, the camera also stays put instead of failing.
        Assert.Equal(before, camera.position);
    }

    [Fact]
    public void GlobalManagerIsClonedOnceKeptAcrossScenesAndStartsAdsAndSignIn()
    {
        // Cleared first, so reading 60 afterwards shows the manager set the frame rate itself.
        Application.targetFrameRate = 0;
        Open("CharSelectionScene");
        var global = GlobalManager.GetInstance();
        SceneManager.LoadScene("GamePlayScene");
        Run("wait 0.1");

        Assert.Same(global, GlobalManager.GetInstance());
        // After a scene change exactly one object carries a GlobalManager, so no second copy was
        // made.
        Assert.Single(Engine.objects, o => o.GetComponent<GlobalManager>() != null);
        Assert.Equal(60, Application.targetFrameRate);
        foreach (var line in new[] { "creating singleton", "ads stand-in started", "video ad fetched", "incentivized ad fetched", "Authentication failed" })
            Assert.Single(log.ToString().Split('\n'), l => l.Contains(line));
    }

    [Fact]
    public void WheelOpensOnTheCurrentRunnerAndADragSettlesOnASlotAndSelects()
    {
        // The characters string marks slots 0, 7 and 8 as owned, and the current runner is 8.
        Open("CharSelectionScene", "coins=120\ncurrentCharacter=8\ncharacters=100000011000000000000");
        var ring = Find("CharacterManager").transform;
        Assert.Equal(9, ring.childCount);
        // Nine runners at 40 degrees per slot, so slot 8 opens at 8 × 40 = 320 degrees.
        Assert.Equal(320, ring.eulerAngles.y, 1);
        // The selected runner is scaled to 0.65 and animated, while the others sit at 0.5 with a
        // stopped animator.
        Assert.Equal(0.65f, ring.GetChild(8).localScale.x, 3);
        Assert.Equal(1, ring.GetChild(8).GetComponent<Animator>().speed);
        Assert.Equal(0.5f, ring.GetChild(1).localScale.x, 3);
        Assert.Equal(0, ring.GetChild(1).GetComponent<Animator>().speed);
        Assert.Equal(0.1f, Grey(ring.GetChild(1)));
        Assert.Equal(1, Grey(ring.GetChild(7)));
        Assert.Equal("120", TextOf("Coins"));
        Assert.Equal(-190, Find("CoinPanel").GetComponent<RectTransform>().anchoredPosition.y);
        Assert.Null(Find("Roulette"));

        Run("drag 100");
        Run("wait 3");
        // The drag settles one slot back at 280 = 7 × 40. Slot 7 is owned, so it becomes current
        // and no Buy button is shown.
        Assert.Equal(280, ring.eulerAngles.y, 1);
        Assert.Equal(0.65f, ring.GetChild(7).localScale.x, 3);
        Assert.Equal(7, ObscuredPrefs.GetInt("currentCharacter"));
        Assert.Null(Find("Buy"));
        Assert.EndsWith("play tick", log.ToString().Trim());

        Run("drag 200");
        Run("wait 3");
        // 200 = 5 × 40 lands on slot 5, which is unowned. The current runner stays 7 and Buy shows
        // the price.
        Assert.Equal(200, ring.eulerAngles.y, 1);
        Assert.Equal(7, ObscuredPrefs.GetInt("currentCharacter"));
        Assert.Equal("$0.99", TextOf("Buy"));
    }

    [Fact]
    public void ATouchMoveTurnsTheWheelToo()
    {
        Open("CharSelectionScene");
        var ring = Find("CharacterManager").transform;
        Input.touches.Add(new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(-30, 0) });
        Engine.Frame();
        Input.touches.Clear();
        Run("wait 3");
        // Starting from slot 0, the touch settles at 40 degrees, on slot 1, which is unowned,
        // hence the Buy button.
        Assert.Equal(40, ring.eulerAngles.y, 1);
        Assert.NotNull(Find("Buy"));
    }

    [Fact]
    public void RouletteChargesSpinsAndUnlocksTheLockedRunnerItStopsOn()
    {
        Open("CharSelectionScene", "coins=600\ncharacters=" + new string('0', 24));
        var ring = Find("CharacterManager").transform;
        Run("click Roulette");
        // Spinning costs 500 coins: 600 becomes 100, shown in the coin text at once.
        Assert.Equal(100, ObscuredPrefs.GetInt("coins"));
        Assert.Equal("100", TextOf("Coins"));
        // The null-coalescing chain passes only if Buy, Roulette and Back are all hidden during
        // the spin.
        Assert.Null(Find("Buy") ?? Find("Roulette") ?? Find("Back"));

        RunUntilTheRouletteStops();
        int landed = ObscuredPrefs.GetInt("currentCharacter");
        var front = ring.GetChild(landed);
        Assert.True(CharacterManager.IsCharacterAvailable(landed));
        // The runner the roulette lands on must have the smallest world z of the nine.
        Assert.Equal(front.position.z, Enumerable.Range(0, 9).Min(i => ring.GetChild(i).position.z));
        Run("wait 1.5");
        Assert.Equal(1, Grey(front), 2);
        // After 1.5 seconds the selection scene is still up. Two seconds later the game scene has
        // loaded with the won runner.
        Assert.Null(Find("Background"));
        Run("wait 2");
        Assert.NotNull(Find("Runner" + landed));
        Assert.NotNull(Find("Background"));
    }

    [Fact]
    public void RouletteOnAnOwnedRunnerTurnsBackAndKeepsTheCurrentOne()
    {
        Open("CharSelectionScene", "coins=500\ncurrentCharacter=3\ncharacters=" + new string('1', 24));
        var ring = Find("CharacterManager").transform;
        Run("click Roulette");
        RunUntilTheRouletteStops();
        Run("wait 1");
        // With every runner owned, the wheel turns back to 120 = 3 × 40, the previous current
        // runner.
        Assert.Equal(120, ring.eulerAngles.y, 1);
        Assert.Equal(3, ObscuredPrefs.GetInt("currentCharacter"));
        Assert.Null(Find("Background"));
        Run("wait 1.3");
        Assert.NotNull(Find("Runner3"));
        Assert.NotNull(Find("Background"));
    }

    [Fact]
    public void AnUnpaidPurchaseChangesNothingAndAnAnswerAfterTheSceneGoesIsNotHandled()
    {
        Open("CharSelectionScene");
        Run("drag 200");
        Run("wait 3");
        var runner = Find("Runner7").transform;
        Run("click Buy");
        Assert.NotNull(Find("Progress"));
        Run("wait 0.1");
        // The progress indicator shows only while the purchase is pending and is gone within 0.1
        // seconds.
        Assert.Null(Find("Progress"));
        Assert.NotNull(Find("Back"));
        Assert.False(CharacterManager.IsCharacterAvailable(7));
        // The unpaid purchase leaves runner 7 locked and still greyed.
        Assert.Equal(0.1f, Grey(runner));

        Run("click Buy");
        SceneManager.LoadScene("GamePlayScene");
        int before = log.ToString().Length;
        Run("wait 0.1");
        // Only the log written after the scene change is checked, so a reply arriving then must
        // not reach the purchase callback.
        Assert.DoesNotContain("purchaser callback", log.ToString().Substring(before));
    }

    [Fact]
    public void APaidPurchaseUnlocksAndRevealsTheRunner()
    {
        Open("CharSelectionScene");
        Run("drag 200");
        Run("wait 3");
        // Set before the click so the following purchase completes as paid.
        StandInStore.payNext = true;
        Run("click Buy");
        Run("wait 1.5");
        Assert.True(CharacterManager.IsCharacterAvailable(7));
        Assert.Equal(1, Grey(Find("Runner7").transform), 2);
        Assert.Null(Find("Buy") ?? Find("Progress"));
    }

    [Fact]
    public void BackFadesInAndLoadsTheGameAFifthOfASecondLater()
    {
        Open("CharSelectionScene");
        Run("click Back");
        Assert.Equal("FadeIn", Find("Fader").GetComponent<Animator>().state);
        // The game loads between 0.15 and 0.25 seconds after the click.
        Run("wait 0.15");
        Assert.Null(Find("Background"));
        Run("wait 0.1");
        Assert.NotNull(Find("Background"));
    }

    [Fact]
    public void PressPlaysTheFirstSoundAndReleaseTheSecond()
    {
        Open("CharSelectionScene");
        var manager = Find("CharacterManager").GetComponent<CharacterManager>();
        // Null is passed as the button argument, so these handlers must not depend on it.
        manager.ButtonPressed(null);
        Assert.EndsWith("play press", log.ToString().Trim());
        manager.ButtonReleased(null);
        Assert.EndsWith("play release", log.ToString().Trim());
    }

    [Fact]
    public void OnlyRunnerZeroIsOwnedByDefaultAndUnlockingOneKeepsTheOthers()
    {
        // Empty prefs, written without starting a scene, because the static helpers read the prefs
        // directly.
        File.WriteAllText(ObscuredPrefs.FileName, "");
        Assert.Equal(new[] { 0 }, Enumerable.Range(0, 9).Where(CharacterManager.IsCharacterAvailable));
        CharacterManager.makeCharacterAvailable(3);
        // Both unlock helpers are exercised, and each must keep earlier unlocks.
        CharacterManager.makeCharAvailable(5);
        Assert.Equal(new[] { 0, 3, 5 }, Enumerable.Range(0, 9).Where(CharacterManager.IsCharacterAvailable));
    }

    [Fact]
    public void AGiftAddsItsCoinsOnceAndThenCountsDownALongerWait()
    {
        Open("GamePlayScene");
        Assert.Equal("100", TextOf("GiftAmount"));
        Assert.True(Find("Gift").GetComponent<Animator>().bools["Available"]);

        Run("click Gift");
        Run("wait 3");
        Assert.Equal(100, ObscuredPrefs.GetInt("coins"));
        Assert.Equal(1, ObscuredPrefs.GetInt("giftsCount"));
        // Three seconds after claiming, the timer reads 00:02:5x, which fits a three-minute wait.
        // The restart test below agrees: two minutes is too soon, four is enough.
        Assert.StartsWith("00:02:5", TextOf("GiftTimer"));
        Assert.Equal("100", TextOf("CoinCount"));
        Assert.Contains("play coinTaken", log.ToString());
        Assert.True(Find("UpgradeSpeed").GetComponent<Button>().interactable);
        // With 100 coins the speed upgrade becomes affordable and the magnet upgrade does not.
        Assert.False(Find("UpgradeMagnet").GetComponent<Button>().interactable);

        Run("click Gift");
        Run("wait 1");
        // Claiming again while the wait runs adds no coins.
        Assert.Equal(100, ObscuredPrefs.GetInt("coins"));
    }

    [Fact]
    public void AGiftIsDueAgainAfterARestartOnlyOnceItsWaitHasPassed()
    {
        Open("GamePlayScene", $"giftsCount=1\nlastGiftTime={DateTime.Now.AddMinutes(-2).ToFileTime()}");
        Assert.False(Find("Gift").GetComponent<Animator>().bools["Available"]);
        Open("GamePlayScene", $"giftsCount=1\nlastGiftTime={DateTime.Now.AddMinutes(-4).ToFileTime()}");
        Assert.True(Find("Gift").GetComponent<Animator>().bools["Available"]);
        Assert.Equal("100", TextOf("GiftAmount"));
    }
}
