/*
 * Runs one gameplay scene. It reads the selected level, sets the background and HUD from counts
 * stored in PlayerPrefs, and swaps the prepare, game, pause, help, game-over and won panels as
 * buttons and game events call its public methods. Score, combo and lives live in fields, while
 * coins and powerup counts live in PlayerPrefs, so each purchase or use writes there and then
 * refreshes the labels through updateUI. Spawning is steered through
 * spawnManager.zombiesTillNextSpawn: -1 is written when a help slide or the game-over panel opens,
 * and 0 when play resumes. Ads, in-app purchases and leaderboard reports go through objects found
 * by tag and through NotificationCenter observers registered in Start.
 */
using EZ_Pooling;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;

public class GameManager : MonoBehaviour {

    //links
    public GameObject loading;
    //in game
    public GameObject scoreText;
    public GameObject life1;
    public GameObject life2;
    public GameObject life3;
    public GameObject game;
    public GameObject prepare;
    public GameObject prepareBg;
    public GameObject coinsHolder;
    public GameObject shop;
    public GameObject gameover;
    public GameObject pause;
    public GameObject timestop;
    public SpawnManager spawnManager;
    public GameObject progress;
    /// <summary>
    /// Points for the current run; restartGame sets it to 0 and increaseScore adds 10 plus the
    /// current combo for each call.
    /// </summary>
    private int score;
    /// <summary>
    /// Number of checkCombo calls since the last lost life or restart; minusLife and restartGame
    /// set it back to 0.
    /// </summary>
    private int combo;
    public Transform comboPrefab;
    public Transform minePrefab;
    public Transform bombPrefab;
    public Transform mineAnimPrefab;
    public Canvas mainCanvas;
    /// <summary>
    /// True only while startTimeStop is running, so that unpauseGame restores the slowed time scale
    /// instead of 1.
    /// </summary>
    public bool timeStopped;
    public GameObject line1;
    public GameObject line2;
    /// <summary>
    /// Set by handleWon and cleared by restartGame and OnLivesUpdated; checkSurvivors does nothing
    /// while it is true.
    /// </summary>
    public bool gameFinished;

    /// <summary>
    /// Level number taken from GlobalData at Start; checkBg maps 1-20, 21-40 and 41-60 to three
    /// backgrounds, and goNext stops advancing at 60.
    /// </summary>
    private int cLevel;

    //header texts
    public Text wonHeader;
    public Text loseHeader;
    public Text gameHeader;

    //won level
    public GameObject wonBg;
    public Text wonScore;
    public GameObject star1;
    public GameObject star2;
    public GameObject star3;
    public GameObject finalWave;

    //help
    public GameObject helpBg;
    public GameObject slide1;
    public GameObject slide2;
    public GameObject slide3;
    public GameObject slide4;
    public GameObject slide5;
    public GameObject slide6;
    public GameObject slide7;
    public GameObject background;

    //shop
    public Text coinsCount;
    public Text bombsCountMenu;
    public Text minesCountMenu;
    public Text timeCountMenu;
    public Text bombsCountGame;
    public Text minesCountGame;
    public Text timeCountGame;

    //powerups
    public GameObject minesPowerup;
    public GameObject bombsPowerup;

    //help powerups
    public GameObject freeCoins;
    public GameObject freeLive;
    public GameObject powerupsBg;
    public GameObject rewardPopup;
    /// <summary>
    /// Filled in Start before checkBg runs, because checkBg loads its sprites from this bundle.
    /// </summary>
    public AssetBundle bundle;

    public GameObject watchVideoPrepare;
    public GameObject watchVideoGameplay;

    private AsyncOperation asyncLoading;

    /// <summary>
    /// Lives left in the run, from 3 down to 0; checkLifes mirrors the value onto the three life
    /// icons.
    /// </summary>
    public int lifes = 3;

    /// <summary>
    /// Time scale used during a time stop; 0.25 runs the game at a quarter of normal speed.
    /// </summary>
    private float timeStoppedTime = 0.25f;

    /// <summary>
    /// Makes only the first updateProgress call after a launch or restart wait 0.2 seconds before
    /// it moves the bar.
    /// </summary>
    private bool firstWave = true;

    /// <summary>
    /// Allows one video revive per run; handleDeath offers it only while this is true, and
    /// OnLivesUpdated clears it.
    /// </summary>
    private bool canUseFreeLive = true;

    // Use this for initialization
    void Start () {
        // The bundle must be assigned before checkBg, which reads sprites from it.
        bundle = getAssetBundle();
        cLevel = GlobalData.selectedLevel;
        checkBg();

        //for fullscreen lines
        line1.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(-12.5f, Camera.main.pixelHeight / 2, 20));
        line2.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Camera.main.pixelWidth + 12.5f, Camera.main.pixelHeight / 2, 20));

        SoundManager.instance.playMusic("Sounds/game");
        EZ_PoolManager.Instance.autoAddMissingPrefabPool = true;
        // Resets the run counters, then fills the labels, hooks up purchases and ads, and unloads
        // unused assets left from the previous scene.
        score = 0;
        lifes = 3;
        combo = 0;
        updateUI();
        attachIAP();
        cleanupMemory();
    }

    private void OnDestroy() {
        // Removes every runtime listener on the shared IAP success event, including the one
        // attachIAP added, so purchases made after this scene is gone do not call onSuccess here.
        Sdkbox.IAP iap = GameObject.FindGameObjectWithTag("iap").GetComponent<Sdkbox.IAP>();
        iap.callbacks.onSuccess.RemoveAllListeners();
    }

    public void attachIAP()
    {
        // The success callback adds coins; the three observer names match the private methods
        // OnCoinsUpdated, OnVideoUpdated and OnLivesUpdated below.
        Sdkbox.IAP iap = GameObject.FindGameObjectWithTag("iap").GetComponent<Sdkbox.IAP>();
        iap.callbacks.onSuccess.AddListener(onSuccess);

        // The gameplay video button needs both a ready video and the inGameVideo pref; when no
        // video is ready, all three video entries are hidden.
        if(getAdsManager().videoAvailable())
        {
            freeCoins.SetActive(true);
            watchVideoPrepare.SetActive(true);
            if(inGameVideoEnabled())
            {
                watchVideoGameplay.SetActive(true);
            }
        } else {
            freeCoins.SetActive(false);
            watchVideoPrepare.SetActive(false);
            watchVideoGameplay.SetActive(false);
        }

        NotificationCenter.DefaultCenter.AddObserver(this, "OnCoinsUpdated");
        NotificationCenter.DefaultCenter.AddObserver(this, "OnVideoUpdated");
        NotificationCenter.DefaultCenter.AddObserver(this, "OnLivesUpdated");
    }

    /// <summary>
    /// Unlike attachIAP, this only touches the gameplay button, and leaves it unchanged when a
    /// video is ready but the inGameVideo pref is off.
    /// </summary>
    public void checkInGameVideo() {
        if (getAdsManager().videoAvailable())
        {
            if (inGameVideoEnabled())
            {
                watchVideoGameplay.SetActive(true);
            }
        } else {
            watchVideoGameplay.SetActive(false);
        }
    }


    void OnVideoUpdated()
    {
        if (getAdsManager().videoAvailable())
        {
            freeCoins.SetActive(true);
            watchVideoPrepare.SetActive(true);

            if(inGameVideoEnabled())
            {
                watchVideoGameplay.SetActive(true);
            }
        }
        else
        {
            freeCoins.SetActive(false);
            watchVideoPrepare.SetActive(false);
            watchVideoGameplay.SetActive(false);
        }
    }

    /// <summary>
    /// True only when the stored value is exactly 1; a missing key reads as 0 and gives false.
    /// </summary>
    private bool inGameVideoEnabled()
    {
        if(PlayerPrefs.GetInt("inGameVideo", 0) == 1)
        {
            return true;
        }

        return false;
    }

    //watch in game video
    public void watchInGameVideo()
    {
        // Time is frozen and the pause panel is shown before the video, so play stays halted until
        // the player leaves the pause panel, even when no video was ready.
        Time.timeScale = 0;
        pause.SetActive(true);
        if(getAdsManager().videoAvailable())
        {
            getAdsManager().showVideo(0);
        }
    }

    void OnCoinsUpdated()
    {
        // The new total is read back from PlayerPrefs rather than passed in, so whatever wrote the
        // coins must save them before posting this notification.
        coinsCount.text = "" + PlayerPrefs.GetInt("zombieCoins", Constants.defaultCoins);
        SoundManager.instance.playSound("Sounds/buycoins");
        rewardPopup.SetActive(true);
    }

    public void hideReward() {
        SoundManager.instance.playSound("Sounds/click");
        rewardPopup.SetActive(false);
    }

    public void watchVideo() {
        if(getAdsManager().videoAvailable())
        {
            getAdsManager().showVideo(0);
        }
    }

    public void buyIAP(String iapName) {
       // Only starts the purchase; coins are added later, in onSuccess, when the IAP component
       // reports success.
       SoundManager.instance.playSound("Sounds/click");
       Sdkbox.IAP iap = GameObject.FindGameObjectWithTag("iap").GetComponent<Sdkbox.IAP>();
       iap.purchase(iapName);
    }

    public void onSuccess(Sdkbox.Product product) {
        StartCoroutine(playBuySound());
        // Each known product name adds its coin amount to the stored total; for example 50 stored
        // coins plus 80coins gives 130. An unmatched name adds nothing.
        int coins = PlayerPrefs.GetInt("zombieCoins", Constants.defaultCoins);

        if (product.name == "30coins")
        {
            coins += 30;
        } else if(product.name == "80coins") {
            coins += 80;
        } else if(product.name == "200coins") {
            coins += 200;
        } else if (product.name == "600coins") {
            coins += 600;
        } else if (product.name == "1500coins") {
            coins += 1500;
        } else if (product.name == "5000coins") {
            coins += 5000;
        }

        // Any successful purchase, matched or not, also sets noAds to 1, so isAdsEnabled returns
        // false from then on.
        PlayerPrefs.SetInt("noAds", 1);
        PlayerPrefs.SetInt("zombieCoins", coins);
        PlayerPrefs.Save();

        coinsCount.text = "" + coins;
    }

    IEnumerator playBuySound() {
        // WaitForSeconds runs on scaled time, so while timeScale is 0 the sound waits until the
        // game is unpaused.
        yield return new WaitForSeconds(0.15f);
        SoundManager.instance.playSound("Sounds/buycoins");
    }

    private void updateUI() {
        // The menu and in-game labels show the same stored counts; checkMines and checkBombs then
        // enable or disable dragging to match them.
        coinsCount.text = "" + PlayerPrefs.GetInt("zombieCoins", Constants.defaultCoins);
        bombsCountMenu.text = "" + PlayerPrefs.GetInt("bombs", Constants.defaultBombs);
        minesCountMenu.text = "" + PlayerPrefs.GetInt("mines", Constants.defaultMines);
        timeCountMenu.text = "" + PlayerPrefs.GetInt("times", Constants.defaultTimes);
        bombsCountGame.text = "" + PlayerPrefs.GetInt("bombs", Constants.defaultBombs);
        minesCountGame.text = "" + PlayerPrefs.GetInt("mines", Constants.defaultMines);
        timeCountGame.text = "" + PlayerPrefs.GetInt("times", Constants.defaultTimes);
        checkMines();
        checkBombs();
    }

    private void checkBg()
    {
        // A level outside 1 to 60 keeps whatever sprite the background already has.
        if(cLevel >= 1 && cLevel <= 20)
        {
            background.GetComponent<Image>().sprite = bundle.LoadAsset<Sprite>("bg_gameplay_1");
        } else if(cLevel >= 21 && cLevel <= 40) {
            background.GetComponent<Image>().sprite = bundle.LoadAsset<Sprite>("bg_gameplay_2");
        } else if (cLevel >= 41 && cLevel <= 60) {
            background.GetComponent<Image>().sprite = bundle.LoadAsset<Sprite>("bg_gameplay_3");
        }
    }

    private void OnApplicationPause(bool pauseStatus) {
        // Auto-pauses only during live play: it does nothing while the prepare, game-over, won or
        // help panel is showing.
        if(pauseStatus && !prepare.activeInHierarchy && !gameover.activeInHierarchy && !wonBg.activeInHierarchy && !helpBg.activeInHierarchy) {
            Time.timeScale = 0f;
            pause.SetActive(true);
        }
    }

    public void pauseGame() {
        SoundManager.instance.playSound("Sounds/click");

        Time.timeScale = 0f;
        pause.SetActive(true);
    }

    public void unpauseGame() {
        SoundManager.instance.playSound("Sounds/click");
        // Resuming during a time stop restores 0.25 rather than 1, so the slow motion goes on
        // until startTimeStop ends it.
        if (timeStopped) {
            Time.timeScale = timeStoppedTime;
        } else {
            Time.timeScale = 1f;
        }

        pause.SetActive(false);
    }

    public void launchGame() {
        // Clears the previous level's state first; the order matters because restartGame sets
        // zombiesTillNextSpawn to 0, and the help branch below must run afterwards to hold
        // spawning at -1.
        checkBg();
        progress.GetComponent<Slider>().value = 0;
        firstWave = true;
        canUseFreeLive = true;
        SoundManager.instance.playSound("Sounds/click");
        game.SetActive(true);
        prepare.SetActive(false);
        restartGame();
        spawnManager.loadLevel(cLevel);
        wonHeader.text = "LEVEL " + cLevel;
        loseHeader.text = "LEVEL " + cLevel;
        gameHeader.text = "LEVEL: " + cLevel;
        // Each listed level opens the help panel with exactly one slide and holds spawning until
        // skipHelp or helpTapped writes 0 again.
        if (cLevel == 1 || cLevel == 3 || cLevel == 5 || cLevel == 8 || cLevel == 12 || cLevel == 17 || cLevel == 22)
        {
            spawnManager.zombiesTillNextSpawn = -1;
            helpBg.SetActive(true);
            slide1.SetActive(false);
            slide2.SetActive(false);
            slide3.SetActive(false);
            slide4.SetActive(false);
            slide5.SetActive(false);
            slide6.SetActive(false);
            slide7.SetActive(false);

            // Slides follow the list in order; for example level 8 is the fourth listed level and
            // shows slide4.
            if (cLevel == 1)
            {
                slide1.SetActive(true);
            } else if (cLevel == 3)
            {
                slide2.SetActive(true);
            } else if (cLevel == 5) {
                slide3.SetActive(true);
            } else if (cLevel == 8) {
                slide4.SetActive(true);
            } else if (cLevel == 12) {
                slide5.SetActive(true);
            } else if (cLevel == 17) {
                slide6.SetActive(true);
            } else if (cLevel == 22) {
                slide7.SetActive(true);
            }
        }
        else
        {
            spawnManager.zombiesTillNextSpawn = 0;
        }

        // The interstitial is only prepared when ads are not turned off, which matches the check
        // before showAds at the end of a level.
        if (isAdsEnabled())
        {
            getAdsManager().prepareInterstitial();
        }
        checkInGameVideo();
    }

    public void showAds()
    {
        // The counter persists between sessions. With an interval of 3, a stored 2 becomes 3, 3 %
        // 3 is 0, so an interstitial shows and 0 is saved; otherwise the incremented count is
        // saved.
        int adsCount = PlayerPrefs.GetInt("adsCount", 0);
        adsCount++;
        if (adsCount % getAdsManager().getAdsInterval() == 0)
        {
            adsCount = 0;
            getAdsManager().showInterstitial();
        }

        PlayerPrefs.SetInt("adsCount", adsCount);
        PlayerPrefs.Save();
    }

    public bool isAdsEnabled()
    {
        // Returns true until a purchase writes noAds = 1; a missing key reads as 0.
        if(PlayerPrefs.GetInt("noAds", 0) == 0)
        {
            return true;
        }

        return false;
    }

    public void skipHelp() {
        SoundManager.instance.playSound("Sounds/click");
        helpBg.SetActive(false);
        // Once the powerups help has been dismissed (pref 0), spawning resumes at once; otherwise
        // the powerups panel shows, and helpTapped resumes spawning later.
        if(PlayerPrefs.GetInt("showPowerupsHelp", 1) == 0) {
            spawnManager.zombiesTillNextSpawn = 0;
        } else {
            powerupsBg.SetActive(true);
        }
    }

    public void increaseScore() {
        // The bonus grows with the combo: with combo 3 a call adds 13.
        score += 10 + combo;
        scoreText.GetComponent<Text>().text = "" + score;
    }

    public void minusLife() {
        // The guard keeps lives from going below 0 when hits arrive after death. The last life
        // goes to handleDeath in place of the bite sound.
        if(lifes != 0) {
            combo = 0;
            lifes -= 1;
            Handheld.Vibrate();
            checkLifes();
            if(lifes == 0) {
                handleDeath();
            } else {
                SoundManager.instance.playSound("Sounds/bite");
            }
        }
    }

    public void checkLifes() {
        // Icons are hidden from life1 downward: with 2 lives life1 is hidden and life2 and life3
        // stay visible; with 0 lives all three are hidden.
        if(lifes >= 3) {
            life1.SetActive(true);
        } else {
            life1.SetActive(false);
        }
        if (lifes >= 2) {
            life2.SetActive(true);
        } else {
            life2.SetActive(false);
        }
        if (lifes >= 1) {
            life3.SetActive(true);
        } else {
            life3.SetActive(false);
        }
    }

    public void restartGame() {
        // Resets progress, lives, score and combo, removes tagged zombies and mines, and releases
        // spawning. timeScale 1 clears both a pause and a running slow motion.
        firstWave = true;
        progress.GetComponent<Slider>().value = 0;
        wonBg.SetActive(false);
        spawnManager.loadLevel(cLevel);
        gameFinished = false;
        canUseFreeLive = true;
        score = 0;
        lifes = 3;
        combo = 0;
        checkLifes();
        scoreText.GetComponent<Text>().text = "" + score;
        clearZombie();
        spawnManager.zombiesTillNextSpawn = 0;
        Time.timeScale = 1f;
        timeStopped = false;
        checkInGameVideo();
    }

    public void checkCombo(Vector3 pos, int rowX, int zombieType) {
        // The first call in a chain only sets combo to 1; from the second call on, a combo label
        // is spawned 0.6 above the position, or 0.3 for zombie types 5, 6 and 7.
        combo += 1;
        if(combo >= 2) {
            if (zombieType != 5 && zombieType != 6 && zombieType != 7) {
                pos = new Vector3(pos.x, pos.y + 0.6f, pos.z);
            } else {
                pos = new Vector3(pos.x, pos.y + 0.3f, pos.z);
            }
            Transform t = EZ_PoolManager.Spawn(comboPrefab, pos, Quaternion.identity);
            t.GetComponent<ComboAI>().setCombo(combo);
            // Keeps the new label from running off the side of the screen.
            getPerfectTextPos(t.gameObject);
        }
    }

    //to fix middle screen position if z blast or x blast
    public void getPerfectTextPos(GameObject g)
    {
        // The visible world width of an orthographic camera is 2 * orthographicSize * aspect; for
        // example size 5 and aspect 1.6 give 16, so the edges are at x = ±8.
        Camera cam = Camera.main;
        float height = 2f * cam.orthographicSize;
        float width = height * cam.aspect;

        var textWidth = g.GetComponent<Renderer>().bounds.size.x;

        // The label's far edge is its x plus or minus its full renderer width, and only a 1/2.5
        // share of any overflow is moved back. With x = 7 and width 2, the edge is 9, room is -1,
        // and the label moves to 6.6.
        if (g.transform.position.x < 0)
        {
            float edgeX = g.transform.position.x - textWidth;
            var halfWidth = width / 2;
            var roomToEdge = halfWidth - Mathf.Abs(edgeX);
            if (roomToEdge < 0)
            {
                g.transform.position = new Vector3(g.transform.position.x + Mathf.Abs(roomToEdge / 2.5f), g.transform.position.y, g.transform.position.z);
            }
        }
        else
        {
            float edgeX = g.transform.position.x + textWidth;
            var halfWidth = width / 2;
            var roomToEdge = halfWidth - Mathf.Abs(edgeX);
            if (roomToEdge < 0)
            {
                g.transform.position = new Vector3(g.transform.position.x - Mathf.Abs(roomToEdge / 2.5f), g.transform.position.y, g.transform.position.z);
            }

        }
    }

    public void restartClicked() {
        // Used from the game-over panel; the pause version below differs only in which panel it
        // closes.
        SoundManager.instance.playSound("Sounds/click");
        gameover.SetActive(false);
        restartGame();
    }

    public void restartClickedPause() {
        SoundManager.instance.playSound("Sounds/click");
        pause.SetActive(false);
        restartGame();
    }

    public void handleDeathWithDelay(float delay) {
        // Lets a caller end the run after a delay; the delay is in scaled time, so a pause also
        // stalls it.
        StartCoroutine(deathWithDelay(delay));
    }

    IEnumerator deathWithDelay(float delay) {
        yield return new WaitForSeconds(delay);
        handleDeath();
    }

    public void handleDeath() {
        // Hides the final-wave and time-stop overlays, holds spawning with -1 and stops every
        // zombie's animation, so the scene freezes behind the game-over panel.
        finalWave.SetActive(false);
        timestop.SetActive(false);
        SoundManager.instance.playSound("Sounds/died");
        spawnManager.zombiesTillNextSpawn = -1;
        GameObject[] zombies = GameObject.FindGameObjectsWithTag("zombie");

        foreach (GameObject zombie in zombies) {
            zombie.GetComponent<ZombieAI>().stopAnims();
        }

        gameover.SetActive(true);
        // Counts this death toward the interstitial interval only when ads are enabled.
        if (isAdsEnabled())
        {
            showAds();
        }

        watchVideoGameplay.SetActive(false);

        // A video revive is offered only when a video is ready and none has been used in this run.
        if (getAdsManager().videoAvailable() && canUseFreeLive)
        {
            freeLive.SetActive(true);
        } else {
            freeLive.SetActive(false);
        }
    }

    public void pauseZombie() {
    }

    public void clearZombie() {
        // FindGameObjectsWithTag only returns active objects, and Destroy takes effect at the end
        // of the frame.
        GameObject[] zombies = GameObject.FindGameObjectsWithTag("zombie");
        foreach (GameObject zombie in zombies) {
            Destroy(zombie);
        }
        GameObject[] mines = GameObject.FindGameObjectsWithTag("mine");
        foreach (GameObject mine in mines) {
            Destroy(mine);
        }
    }

    public void checkSurvivors() {
        // Restarting the named coroutine means several calls within 0.1 seconds lead to a single
        // check.
        if (!gameFinished) {
            StopCoroutine("checkSurvivorsWithDelay");
            StartCoroutine("checkSurvivorsWithDelay");
        }
    }

    IEnumerator checkSurvivorsWithDelay() {
        yield return new WaitForSeconds(0.1f);
        // When every remaining zombie is of type 4, spawning is released by writing 0. With no
        // zombies at all, or with spawning already at 0, nothing changes.
        if (!gameFinished && spawnManager.zombiesTillNextSpawn != 0) {
            bool allSurvived = true;
            GameObject[] zombies = GameObject.FindGameObjectsWithTag("zombie");
            if (zombies.Length > 0) {
                foreach (GameObject zombie in zombies) {
                    if (zombie.GetComponent<ZombieAI>().zombieType != 4) {
                        allSurvived = false;
                    }
                }
                if (allSurvived) {
                    spawnManager.zombiesTillNextSpawn = 0;
                }
            }
        }
    }

    //called when menu back button clicked
    public void backButton() {
        SoundManager.instance.playSound("Sounds/click");
        StartCoroutine(loadLevels());
    }

    public void backButtonPause() {
        SoundManager.instance.playSound("Sounds/click");
        StartCoroutine(loadLevels());
    }

    IEnumerator loadLevels() {
        // Unity holds progress at 0.9 while allowSceneActivation is false, so the loop ends there;
        // the bar is then set to 1 and drawn for one frame before the Levels scene activates.
        loading.SetActive(true);
        asyncLoading = SceneManager.LoadSceneAsync("Levels");
        asyncLoading.allowSceneActivation = false;
        while (asyncLoading.progress < 0.9f) {
            loading.GetComponent<LoadingManager>().setProgress(asyncLoading.progress);
            yield return null;
        }
        loading.GetComponent<LoadingManager>().setProgress(1);
        yield return new WaitForEndOfFrame();
        asyncLoading.allowSceneActivation = true;
    }

    public void mineDragged(Vector2 pos) {
        Vector3 worldPos;
        // The drop point is converted from screen to canvas world space; the mine is placed at x
        // 0, keeping only the height of the drop.
        RectTransformUtility.ScreenPointToWorldPointInRectangle(mainCanvas.GetComponent<RectTransform>(), pos, Camera.main, out worldPos);
        Vector3 spawnVec = new Vector3(0, worldPos.y, 1);
        EZ_PoolManager.Spawn(minePrefab, spawnVec, Quaternion.identity);

        // Uses up one stored mine, records use type 1 for achievements, and refreshes labels and
        // drag state.
        int mines = PlayerPrefs.GetInt("mines", Constants.defaultMines);
        mines -= 1;
        PlayerPrefs.SetInt("mines", mines);
        PlayerPrefs.Save();
        checkPowerupsAchivements(1);
        updateUI();
    }

    public void checkMines() {
        int mines = PlayerPrefs.GetInt("mines", Constants.defaultMines);
        // Dragging is turned off at zero or below, so the last mine used disables the control
        // until more are bought.
        if (mines > 0) {
            minesPowerup.GetComponent<DragAndDropMine>().enabled = true;
        } else {
            minesPowerup.GetComponent<DragAndDropMine>().enabled = false;
        }
    }

    public void checkBombs() {
        int bombs = PlayerPrefs.GetInt("bombs", Constants.defaultBombs);
        if (bombs > 0) {
            bombsPowerup.GetComponent<DragAndDropBomb>().enabled = true;
        } else {
            bombsPowerup.GetComponent<DragAndDropBomb>().enabled = false;
        }
    }

    public void bombDragged(Vector2 pos) {
        Vector3 worldPos;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(mainCanvas.GetComponent<RectTransform>(), pos, Camera.main, out worldPos);
        // Unlike mines, bombs keep both x and y of the drop point; each one records use type 0.
        Vector3 spawnVec = new Vector3(worldPos.x, worldPos.y, 1);
        EZ_PoolManager.Spawn(bombPrefab, spawnVec, Quaternion.identity);

        int bombs = PlayerPrefs.GetInt("bombs", Constants.defaultBombs);
        bombs -= 1;
        PlayerPrefs.SetInt("bombs", bombs);
        PlayerPrefs.Save();

        checkPowerupsAchivements(0);
        updateUI();
    }

    public void clickStopTime() {
        int times = PlayerPrefs.GetInt("times", Constants.defaultTimes);
        // Does nothing, with no sound, when no time stops are left; otherwise it starts the
        // slowdown and records use type 2.
        if (times > 0) {
            SoundManager.instance.playSound("Sounds/click");
            SoundManager.instance.playSound("Sounds/slowmo");
            StartCoroutine(startTimeStop());
            times -= 1;
            PlayerPrefs.SetInt("times", times);
            PlayerPrefs.Save();
            checkPowerupsAchivements(2);
            updateUI();
        }
    }

    IEnumerator startTimeStop() {
        timeStopped = true;
        timestop.SetActive(true);
        Time.timeScale = timeStoppedTime;
        // The wait runs on scaled time, so at 0.25 it lasts about 4 real seconds. Pausing in
        // between sets 0, and unpauseGame brings back 0.25 because timeStopped is still true.
        yield return new WaitForSeconds(1f);
        Time.timeScale = 1;
        timeStopped = false;
        timestop.SetActive(false);
    }

    public void showShop() {
        // The guard keeps the click and shop sounds from replaying when the shop is already open.
        if(!shop.activeInHierarchy) {
            SoundManager.instance.playSound("Sounds/click");
            prepareBg.SetActive(false);
            watchVideoPrepare.SetActive(false);
            shop.SetActive(true);
            SoundManager.instance.playSound("Sounds/entershop");
        }
    }

    public void hideShop() {
        SoundManager.instance.playSound("Sounds/click");
        shop.SetActive(false);
        // The prepare video button comes back only when a video is ready; the prepare panel always
        // returns.
        if (getAdsManager().videoAvailable()) {
            watchVideoPrepare.SetActive(true);
        }
        prepareBg.SetActive(true);
    }

    public void updateWaves(float percent) {
        // Each call starts its own coroutine, so calls close together have several of them writing
        // the slider at once.
        StartCoroutine(updateProgress(percent));
    }

    IEnumerator updateProgress(float to) {
        if(firstWave) {
            firstWave = false;
            yield return new WaitForSeconds(0.2f);
        }
        float elapsedTime = 0;
        float time = 2.0f;
        while (elapsedTime < time) {
            // Lerp goes from the slider's current value, with t rising from 0 to 1 over 2 seconds,
            // so the bar eases toward the target; at 1 second it moves halfway from wherever it
            // is.
            progress.GetComponent<Slider>().value = Mathf.Lerp(progress.GetComponent<Slider>().value, to, (elapsedTime /time));
            elapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }

    public void handleWon() {
        // Marks the run as finished so checkSurvivors stops, then shows one star per remaining
        // life, 0.5 seconds apart.
        gameFinished = true;

        wonBg.SetActive(true);

        wonScore.text = "" + score;

        star1.SetActive(false);
        star2.SetActive(false);
        star3.SetActive(false);

        if(lifes >= 1) {
            StartCoroutine(showStarWithDelay(0f, star1));
        } else {
            star1.SetActive(false);
        }

        if (lifes >= 2) {
            StartCoroutine(showStarWithDelay(0.5f, star2));
        } else {
            star2.SetActive(false);
        }

        if (lifes >= 3) {
            StartCoroutine(showStarWithDelay(1.0f, star3));
        } else {
            star3.SetActive(false);
        }

        // The best score and the star count are only ever raised. The total score adds every win,
        // replays included, and the next level is unlocked even after level 60.
        int bestScore = PlayerPrefs.GetInt("levelScoreInt_" + cLevel, 0);
        int stars = PlayerPrefs.GetInt("levelScore_" + cLevel, 0);
        int totalScore = PlayerPrefs.GetInt("totalScore", 0);
        if(score > bestScore) {
            PlayerPrefs.SetInt("levelScoreInt_" + cLevel, score);
        }

        if(lifes > stars) {
            PlayerPrefs.SetInt("levelScore_" + cLevel, lifes);
        }

        totalScore += score;
        PlayerPrefs.SetInt("totalScore", totalScore);

        // The leaderboard gets the running total, only when a player is signed in; the result
        // callback is ignored.
        if(Social.localUser.authenticated) {
            Social.ReportScore(totalScore, Constants.gPlayLeaderboard, (bool success) => {
                ;
            });
        }

        PlayerPrefs.SetInt("levelUnlocked_" + (cLevel + 1), 1);

        PlayerPrefs.Save();

        if (isAdsEnabled()) {
            showAds();
        }
    }

    IEnumerator showStarWithDelay(float delay, GameObject star) {
        // Runs on scaled time; each star plays a sound, then its shine animation.
        yield return new WaitForSeconds(delay);
        SoundManager.instance.playSound("Sounds/star");
        star.SetActive(true);
        star.GetComponent<Animator>().SetTrigger("shine");
    }

    public void goNext() {
        // After level 60 there is no next level, so it returns to the Levels scene.
        if(cLevel != 60)
        {
            ++cLevel;
            wonBg.SetActive(false);
            launchGame();
        } else {
            backButton();
        }
    }

    public void handleFinal()
    {
        StartCoroutine(finalWaveAnim());
    }

    IEnumerator finalWaveAnim()
    {
        finalWave.SetActive(true);
        // Pops in from scale 2 to 1 over 0.35 seconds, stays until 0.8 seconds, shrinks to 0 over
        // 0.3 seconds, then hides.
        finalWave.transform.localScale = new Vector2(2, 2);
        LeanTween.scale(finalWave, new Vector2(1, 1), 0.35f);
        yield return new WaitForSeconds(0.8f);
        LeanTween.scale(finalWave, new Vector2(0, 0), 0.3f);
        yield return new WaitForSeconds(0.3f);
        finalWave.SetActive(false);
    }

    public void buyBombs() {
        SoundManager.instance.playSound("Sounds/click");
        int coins = PlayerPrefs.GetInt("zombieCoins", Constants.defaultCoins);
        // Three bombs cost 10 coins; with fewer coins, the shop opens in place of the prepare
        // panel.
        if((coins - 10) >= 0 ) {
            coins -= 10;
            int bombs = PlayerPrefs.GetInt("bombs", Constants.defaultBombs);
            bombs += 3;
            PlayerPrefs.SetInt("bombs", bombs);
            PlayerPrefs.SetInt("zombieCoins", coins);
            PlayerPrefs.Save();
            SoundManager.instance.playSound("Sounds/buybooster");
            updateUI();
        } else {
            prepareBg.SetActive(false);
            shop.SetActive(true);
            SoundManager.instance.playSound("Sounds/entershop");
        }
    }

    public void buyMines() {
        SoundManager.instance.playSound("Sounds/click");
        int coins = PlayerPrefs.GetInt("zombieCoins", Constants.defaultCoins);
        // Three mines cost 30 coins, with the same fallback to the shop.
        if ((coins - 30) >= 0) {
            coins -= 30;
            int mines = PlayerPrefs.GetInt("mines", Constants.defaultMines);
            mines += 3;
            PlayerPrefs.SetInt("mines", mines);
            PlayerPrefs.SetInt("zombieCoins", coins);
            PlayerPrefs.Save();
            SoundManager.instance.playSound("Sounds/buybooster");
            updateUI();
        } else {
            prepareBg.SetActive(false);
            shop.SetActive(true);
            SoundManager.instance.playSound("Sounds/entershop");
        }
    }

    public void buyTimes() {
        SoundManager.instance.playSound("Sounds/click");
        int coins = PlayerPrefs.GetInt("zombieCoins", Constants.defaultCoins);
        // Three time stops cost 20 coins, with the same fallback to the shop.
        if ((coins - 20) >= 0) {
            coins -= 20;
            int times = PlayerPrefs.GetInt("times", Constants.defaultTimes);
            times += 3;
            PlayerPrefs.SetInt("times", times);
            PlayerPrefs.SetInt("zombieCoins", coins);
            PlayerPrefs.Save();
            SoundManager.instance.playSound("Sounds/buybooster");
            updateUI();
        } else {
            prepareBg.SetActive(false);
            shop.SetActive(true);
            SoundManager.instance.playSound("Sounds/entershop");
        }
    }

    public void checkZombieAchivements(int type) {
        // Keeps a stored kill count per zombie type. A report is sent only when the count equals a
        // threshold: types 1 to 3 at 50 and 250 (entries 0 to 5), types 5 to 7 at 25 and 100
        // (entries 6 to 11), type 8 at 5 and 50 (entries 12 and 13). Other types are only counted.
        int count = PlayerPrefs.GetInt("killed_" + type, 0);
        count++;
        PlayerPrefs.SetInt("killed_" + type, count);
        PlayerPrefs.Save();
        if (type == 1) {
            if(count == 50) {
                if(Social.localUser.authenticated) {
                    Social.ReportProgress(Constants.gPlayAchievments[0], 100.0, (bool success) => {
                        ;
                    });
                }
            } else if(count == 250) {
                if (Social.localUser.authenticated) {
                    Social.ReportProgress(Constants.gPlayAchievments[1], 100.0, (bool success) => {
                        ;
                    });
                }
            }
        } else if(type == 2) {
            if (count == 50) {
                if (Social.localUser.authenticated) {
                    Social.ReportProgress(Constants.gPlayAchievments[2], 100.0, (bool success) => {
                        ;
                    });
                }
            } else if (count == 250) {
                if (Social.localUser.authenticated) {
                    Social.ReportProgress(Constants.gPlayAchievments[3], 100.0, (bool success) => {
                        ;
                    });
                }
            }
        } else if(type == 3) {
            if (count == 50) {
                if (Social.localUser.authenticated) {
                    Social.ReportProgress(Constants.gPlayAchievments[4], 100.0, (bool success) => {
                        ;
                    });
                }
            } else if (count == 250) {
                if (Social.localUser.authenticated) {
                    Social.ReportProgress(Constants.gPlayAchievments[5], 100.0, (bool success) => {
                        ;
                    });
                }
            }
        } else if(type == 5) {
            if(count == 25) {
                if (Social.localUser.authenticated) {
                    Social.ReportProgress(Constants.gPlayAchievments[6], 100.0, (bool success) => {
                        ;
                    });
                }
            } else if (count == 100) {
                if (Social.localUser.authenticated) {
                    Social.ReportProgress(Constants.gPlayAchievments[7], 100.0, (bool success) => {
                        ;
                    });
                }
            }
        } else if (type == 6) {
            if (count == 25) {
                if (Social.localUser.authenticated) {
                    Social.ReportProgress(Constants.gPlayAchievments[8], 100.0, (bool success) => {
                        ;
                    });
                }
            } else if (count == 100) {
                if (Social.localUser.authenticated) {
                    Social.ReportProgress(Constants.gPlayAchievments[9], 100.0, (bool success) => {
                        ;
                    });
                }
            }
        } else if (type == 7) {
            if (count == 25) {
                if (Social.localUser.authenticated) {
                    Social.ReportProgress(Constants.gPlayAchievments[10], 100.0, (bool success) => {
                        ;
                    });
                }
            } else if (count == 100) {
                if (Social.localUser.authenticated) {
                    Social.ReportProgress(Constants.gPlayAchievments[11], 100.0, (bool success) => {
                        ;
                    });
                }
            }
        } else if (type == 8) {
            if (count == 5) {
                if (Social.localUser.authenticated) {
                    Social.ReportProgress(Constants.gPlayAchievments[12], 100.0, (bool success) => {
                        ;
                    });
                }
            } else if (count == 50) {
                if (Social.localUser.authenticated) {
                    Social.ReportProgress(Constants.gPlayAchievments[13], 100.0, (bool success) => {
                        ;
                    });
                }
            }
        }
    }

    public void checkPowerupsAchivements(int type) {
        // The callers pass 0 for bombs, 1 for mines and 2 for time stops; the tenth use of each
        // reports achievement entry 14, 15 or 16 when a player is signed in.
        int count = PlayerPrefs.GetInt("powerupUsed_" + type, 0);
        count++;
        PlayerPrefs.SetInt("powerupUsed_" + type, count);
        PlayerPrefs.Save();
        if (type == 0) {
            if(count == 10) {
                if(Social.localUser.authenticated) {
                    Social.ReportProgress(Constants.gPlayAchievments[14], 100.0, (bool success) => {
                        ;
                    });
                }
            }
        } else if(type == 1) {
            if (count == 10) {
                if (Social.localUser.authenticated) {
                    Social.ReportProgress(Constants.gPlayAchievments[15], 100.0, (bool success) => {
                        ;
                    });
                }
            }
        } else if(type == 2) {
            if (count == 10) {
                if (Social.localUser.authenticated) {
                    Social.ReportProgress(Constants.gPlayAchievments[16], 100.0, (bool success) => {
                        ;
                    });
                }
            }
        }
    }

    public AdsManager getAdsManager() {
        // Looks up the tagged ads object on every call instead of caching it.
        return GameObject.FindGameObjectWithTag("ads").GetComponent<AdsManager>();
    }

    public void useFreeLife() {
        SoundManager.instance.playSound("Sounds/click");
        // Asks for a video with argument 1, while the coin and in-game video buttons pass 0.
        getAdsManager().showVideo(1);
    }

    void OnLivesUpdated() {
        // Used once per run: it hides game over, clears the board and gives back one life only if
        // none are left, then asks spawnManager to step back so the run goes on.
        canUseFreeLive = false;
        gameover.SetActive(false);
        clearZombie();
        if(lifes == 0) {
            lifes = 1;
            checkLifes();
        }

        gameFinished = false;
        spawnManager.goStepBack();
    }

    public void helpTapped() {
        SoundManager.instance.playSound("Sounds/click");
        powerupsBg.SetActive(false);
        // Records the powerups help as seen, so later skipHelp calls resume spawning directly.
        PlayerPrefs.SetInt("showPowerupsHelp", 0);
        PlayerPrefs.Save();
        spawnManager.zombiesTillNextSpawn = 0;
    }

    public AssetBundle getAssetBundle() {
        // Reads the bundle from the tagged asset object.
        return GameObject.FindGameObjectWithTag("asset").GetComponent<AssetManager>().assetBundle;
    }

    public void cleanupMemory() {
        // Unloads assets that are no longer referenced.
        Resources.UnloadUnusedAssets();
    }

    // Update is called once per frame
    void Update () {
	    // Escape leaves only from the prepare screen, and not while loading is already showing, so
	    // it cannot start a second scene load.
	    if(Input.GetKeyDown(KeyCode.Escape) && prepareBg.activeInHierarchy && !loading.activeInHierarchy) {
            backButton();
        }
	}
}
