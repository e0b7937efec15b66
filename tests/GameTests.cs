/*
 * Plays the gameplay screen through the example's Scene: a test clears saved prefs, opens a level,
 * types commands that each run a frame, then checks objects, texts, saved values and printed
 * reports. Engine, PlayerPrefs, Time.timeScale and Console.Out are static and shared, so the
 * assembly turns off parallel runs and each test clears prefs first, through open or by hand.
 * printed swaps the console writer to capture what the engine parts print.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each job of the gameplay screen, played through the example's own scene and commands.
public class GameTests {
    /// <summary>
    /// Clears saved values and their file, so no earlier test's coins or counts leak in; the Scene
    /// constructor resets the engine.
    /// </summary>
    static Scene open(int level, params string[] commands) {
        PlayerPrefs.DeleteAll();
        var scene = new Scene(level);
        foreach (var command in commands) {
            scene.run(command);
        }
        return scene;
    }

    /// <summary>
    /// The old writer comes back even if the action throws.
    /// </summary>
    static string printed(Action action) {
        var old = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        try {
            action();
        } finally {
            Console.SetOut(old);
        }
        return writer.ToString();
    }

    /// <summary>
    /// Counts only active zombies, so the inactive prefab is left out.
    /// </summary>
    static int zombies => GameObject.FindGameObjectsWithTag("zombie").Length;

    /// <summary>
    /// Each tap also runs a frame, so the next wave spawns as soon as one is cleared; the loop ends
    /// at the won screen or when no zombie is left.
    /// </summary>
    static void tapAll(Scene scene) {
        while (zombies > 0 && !scene.manager.wonBg.activeInHierarchy) {
            scene.run("tap 1");
        }
    }

    /// <summary>
    /// The background depends on the level's range; coins come from the saved 7, mines fall back to
    /// the default 3, and free coins stay hidden while no video is available.
    /// </summary>
    [Theory]
    [InlineData(1, "bg_gameplay_1")]
    [InlineData(25, "bg_gameplay_2")]
    [InlineData(60, "bg_gameplay_3")]
    public void openingTheScreenShowsTheLevelsBackgroundAndSavedCounts(int level, string sprite) {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt("zombieCoins", 7);
        var m = new Scene(level).manager;
        Assert.Equal(sprite, m.background.GetComponent<UnityEngine.UI.Image>().sprite.name);
        Assert.Equal("7", m.coinsCount.text);
        Assert.Equal("3", m.minesCountGame.text);
        Assert.True(m.prepare.activeInHierarchy);
        Assert.False(m.freeCoins.activeInHierarchy);
    }

    [Fact]
    public void launchingAHelpLevelHoldsSpawningUntilTheHelpIsDone() {
        // Level 1 shows help slides and holds waves until helpTapped; after a restart, skipHelp
        // alone brings the first wave of 2.
        var s = open(1, "launchGame", "wait 1");
        Assert.True(s.manager.game.activeInHierarchy && !s.manager.prepare.activeInHierarchy);
        Assert.Equal("LEVEL: 1", s.manager.gameHeader.text);
        Assert.True(s.manager.slide1.activeInHierarchy);
        Assert.Equal(0, zombies);
        s.run("skipHelp");
        Assert.True(s.manager.powerupsBg.activeInHierarchy);
        Assert.Equal(0, zombies);
        s.run("helpTapped");
        Assert.Equal(2, zombies);
        s.run("restartClicked");
        s.manager.launchGame();
        s.run("skipHelp");
        Assert.Equal(2, zombies);
    }

    [Fact]
    public void wavesComeOneAfterAnotherAndMoveTheProgressBar() {
        // Level 2 has 3 + 2 / 10 = 3 waves, so the first wave of 2 moves the bar to 1/3.
        var s = open(2, "launchGame", "wait 2.5");
        Assert.Equal(2, zombies);
        Assert.InRange(s.manager.progress.GetComponent<UnityEngine.UI.Slider>().value, 0.3f, 0.34f);
        s.run("tap 1");
        foreach (var z in GameObject.FindGameObjectsWithTag("zombie")) {
            z.GetComponent<ZombieAI>().zombieType = 4;
        }
        // With the one survivor turned to type 4, the next wave of 3 has come within 0.2 seconds,
        // making 4.
        s.run("wait 0.2");
        Assert.Equal(4, zombies);
        Assert.False(s.manager.finalWave.activeInHierarchy);
        tapAll(s);
        // The third wave is the last, so the final-wave sign appears.
        Assert.True(s.manager.finalWave.activeInHierarchy);
    }

    [Fact]
    public void tappedZombiesScoreWithCombosKeptOnScreen() {
        // Wave 1 stands at screen x 240 and 480 of 720, and the combo appears where the last tap
        // hit: (240 / 720 - 0.5) × 2 × 5 × 0.5625 = -0.9375.
        var s = open(2, "launchGame", "tap 2", "tap 1");
        Assert.Equal("21", s.manager.scoreText.GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal(2, PlayerPrefs.GetInt("killed_1"));
        var combo = GameObject.FindGameObjectsWithTag("Untagged").Single(g => g.GetComponent<ComboAI>() != null);
        Assert.Equal("x2", combo.GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal(-0.9375f, combo.transform.position.x, 0.001f);
        combo.transform.position = new Vector3(2.5f, 0, 0);
        s.manager.getPerfectTextPos(combo);
        // A combo near either edge is pulled back to plus or minus 2.025.
        Assert.Equal(2.025f, combo.transform.position.x, 0.001f);
        combo.transform.position = new Vector3(-2.5f, 0, 0);
        s.manager.getPerfectTextPos(combo);
        Assert.Equal(-2.025f, combo.transform.position.x, 0.001f);
        // ComboAI destroys the text 0.6 seconds after it is set, which also removes it from tag
        // searches.
        s.run("wait 1");
        Assert.DoesNotContain(combo, GameObject.FindGameObjectsWithTag("Untagged"));
    }

    [Fact]
    public void bitesTakeLivesUntilGameOverWithAFreeLifeOffer() {
        // Zombies start at world y 5 and fall 1.5 a second, so they pass -5 after about 6.7
        // seconds; both wave-1 zombies bite, leaving 1 life.
        var s = open(2, "video on", "launchGame", "wait 7");
        Assert.Equal(1, s.manager.lifes);
        Assert.False(s.manager.life2.activeInHierarchy);
        // Wave 2 takes the last life; the free-life offer shows because a video is available, and
        // spawning is held at -1.
        var died = printed(() => s.run("wait 7"));
        Assert.Contains("[sound] died", died);
        Assert.Equal(0, s.manager.lifes);
        Assert.True(s.manager.gameover.activeInHierarchy && s.manager.freeLive.activeInHierarchy);
        Assert.Equal(-1, s.manager.spawnManager.zombiesTillNextSpawn);
        s.run("wait 7");
        Assert.Equal(2, zombies);
        s.run("restartClicked");
        // A death scheduled after a restart still brings up the game-over screen once its delay
        // passes.
        s.manager.handleDeathWithDelay(0.5f);
        s.run("wait 0.6");
        Assert.True(s.manager.gameover.activeInHierarchy);
    }

    [Fact]
    public void aFreeLifeReplaysTheWaveOnceALevel() {
        // After 14 seconds the game is over on wave 2; the free life replays that wave's 3 zombies
        // with 1 life, and a second loss offers no free life.
        var s = open(2, "video on", "launchGame", "wait 14", "useFreeLife");
        Assert.False(s.manager.gameover.activeInHierarchy);
        Assert.Equal(1, s.manager.lifes);
        Assert.Equal(3, zombies);
        s.run("wait 7");
        Assert.True(s.manager.gameover.activeInHierarchy);
        Assert.False(s.manager.freeLive.activeInHierarchy);
    }

    [Fact]
    public void winningGivesStarsUnlocksAndGoesNext() {
        // One wave-1 zombie bites, so the won level earns 2 stars, not 3.
        var s = open(2, "launchGame", "tap 1", "wait 7");
        var reported = printed(() => tapAll(s));
        s.run("wait 1.5");
        Assert.True(s.manager.wonBg.activeInHierarchy && s.manager.star2.activeInHierarchy && !s.manager.star3.activeInHierarchy);
        Assert.Equal(2, PlayerPrefs.GetInt("levelScore_2"));
        Assert.Equal(1, PlayerPrefs.GetInt("levelUnlocked_3"));
        Assert.Contains("score " + PlayerPrefs.GetInt("totalScore"), reported);
        s.run("goNext");
        Assert.Equal("LEVEL: 3", s.manager.gameHeader.text);
        Assert.False(s.manager.wonBg.activeInHierarchy);
        // After winning level 60, goNext leads to the Levels scene instead of another level.
        s = open(60, "launchGame");
        tapAll(s);
        s.run("goNext");
        s.run("wait 1");
        Assert.Equal("Levels", SceneManager.activated);
    }

    [Fact]
    public void restartStartsTheLevelAgain() {
        var s = open(2, "launchGame", "tap 1", "pauseGame", "restartClickedPause");
        Assert.False(s.manager.pause.activeInHierarchy);
        Assert.Equal("0", s.manager.scoreText.GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal(2, zombies);
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void pauseStopsTimeAndUnpauseGoesBackToTheSlowedTime() {
        // Going to the background pauses only once a game is running; a time stop started while
        // paused runs at 0.25 speed after unpausing and is over 4.5 seconds later.
        var s = open(2, "background");
        Assert.False(s.manager.pause.activeInHierarchy);
        s.run("launchGame");
        s.run("background");
        Assert.True(s.manager.pause.activeInHierarchy);
        Assert.Equal(0, Time.timeScale);
        s.run("clickStopTime");
        s.run("pauseGame");
        s.run("unpauseGame");
        Assert.Equal(0.25f, Time.timeScale);
        s.run("wait 4.5");
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void droppedPowerupsSpendTheirCountsUntilNoneAreLeft() {
        // Nine saved bomb uses make this drop the tenth, which reports use_bombs_10; with one
        // saved mine, only the first mine drop places a mine.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt("mines", 1);
        PlayerPrefs.SetInt("powerupUsed_0", 9);
        var s = new Scene(2);
        s.run("launchGame");
        var reported = printed(() => s.run("drag bomb 100 200"));
        Assert.Contains("use_bombs_10", reported);
        Assert.Equal("2", s.manager.bombsCountGame.text);
        s.run("drag mine 360 300");
        s.run("drag mine 360 300");
        Assert.Equal("0", s.manager.minesCountGame.text);
        Assert.Equal(0, PlayerPrefs.GetInt("mines"));
        Assert.Single(GameObject.FindGameObjectsWithTag("mine"));
        s.run("clickStopTime");
        Assert.Equal("2", s.manager.timeCountGame.text);
    }

    [Fact]
    public void theBoosterShopSellsForCoinsOrOpensTheCoinShop() {
        // Two boosters cost 30 of the 50 coins and raise each count from 3 to 6; with 20 left,
        // buying mines opens the coin shop and mines stay at 3.
        var s = open(2, "showShop");
        Assert.True(s.manager.shop.activeInHierarchy && !s.manager.prepareBg.activeInHierarchy);
        s.run("hideShop");
        s.run("buyBombs");
        s.run("buyTimes");
        Assert.Equal("20", s.manager.coinsCount.text);
        Assert.Equal("6", s.manager.bombsCountMenu.text);
        Assert.Equal("6", s.manager.timeCountMenu.text);
        s.run("buyMines");
        Assert.True(s.manager.shop.activeInHierarchy);
        Assert.Equal("3", s.manager.minesCountMenu.text);
    }

    [Fact]
    public void coinsAreAddedOnlyWhenTheStoreReportsAPurchase() {
        // The purchase adds nothing until the store's onSuccess fires; then 50 + 80 = 130 coins,
        // and ads turn off.
        var s = open(2, "buyIAP 80coins");
        Assert.Equal("50", s.manager.coinsCount.text);
        Assert.True(s.manager.isAdsEnabled());
        s.iap.callbacks.onSuccess.Invoke(new Sdkbox.Product { name = "80coins" });
        Assert.Equal("130", s.manager.coinsCount.text);
        Assert.False(s.manager.isAdsEnabled());
    }

    [Fact]
    public void videosGiveCoinsAndButtonsFollowAvailability() {
        // Watching needs an available video; each rewarded video adds AdsManager.videoCoins, 20,
        // so 50 becomes 70 and then 90.
        var s = open(2, "watchVideo");
        Assert.Equal("50", s.manager.coinsCount.text);
        s.run("video on");
        Assert.True(s.manager.watchVideoPrepare.activeInHierarchy);
        s.run("watchVideo");
        Assert.Equal("70", s.manager.coinsCount.text);
        Assert.True(s.manager.rewardPopup.activeInHierarchy);
        s.run("hideReward");
        s.run("launchGame");
        s.run("watchInGameVideo");
        Assert.True(s.manager.pause.activeInHierarchy);
        Assert.Equal("90", s.manager.coinsCount.text);
        s.run("video off");
        Assert.False(s.manager.freeCoins.activeSelf);
    }

    [Fact]
    public void escapeOnThePrepareScreenLoadsTheLevelList() {
        // Escape on the prepare screen shows loading and, within a second, asks for Levels with
        // the bar full; a later store success no longer changes coins, and escape during a game
        // shows no loading.
        var s = open(2, "escape");
        Assert.True(s.manager.loading.activeInHierarchy);
        s.run("wait 1");
        Assert.Equal("Levels", SceneManager.activated);
        Assert.Equal(1f, s.manager.loading.GetComponent<UnityEngine.UI.Slider>().value);
        Assert.Contains("not paid", printed(() => s.run("buyIAP 30coins")));
        s.iap.callbacks.onSuccess.Invoke(new Sdkbox.Product { name = "30coins" });
        Assert.Equal(50, PlayerPrefs.GetInt("zombieCoins", 50));
        s = open(2, "launchGame", "escape");
        Assert.False(s.manager.loading.activeInHierarchy);
    }

    [Fact]
    public void killCountsReportAchievements() {
        // Reaching exactly 50 kills reports the achievement; the 51st kill does not report it
        // again.
        var s = open(2, "launchGame");
        PlayerPrefs.SetInt("killed_1", 49);
        Assert.Contains("kill_type1_50", printed(() => s.run("tap 1")));
        Assert.DoesNotContain("kill_type1", printed(() => s.run("tap 1")));
        PlayerPrefs.SetInt("killed_8", 4);
        Assert.Contains("kill_type8_5", printed(() => s.manager.checkZombieAchivements(8)));
    }
}
