/*
 * Runs the in-race HUD and menus: it shows elapsed race time and remaining chances each frame, and
 * refills a nitrous bar that Car drains while boosting. Pause, resume, retry, level change and
 * finish flows go through Time.timeScale, the menu parent objects and SoundController. Car drives
 * the race outcomes: it calls GameFinishMenuActive when the car touches the finish and gameend
 * when chances run out. Most exits and menu actions first show an interstitial ad, and the static
 * Static reference must be set in Start before other scripts call into it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Ace_IngameUiControl : MonoBehaviour {

    public GameObject Resumemenuparent, pausemenuparent, gameendmenuparent, gamefinishmenuparent;
    public static Ace_IngameUiControl Static;
    public int ingamescore = 0;
    public Text Score;
    public Text chances;

    public float startGameTime, EndGameTime, currentRaceTime, BestRaceTime;
    public bool isGemeOver;

    public int chancesCount = 3;
    private bool ismenuactive = false;

    public Image NitrousBar;
    public float nitrousEnergy;
    /// <summary>
    /// Sets both the refill rate (divided by 2000 per second) and the drain rate (divided by 300
    /// per second). At 111.3 the bar refills from empty in about 18 seconds and drains at about
    /// 0.37 per second.
    /// </summary>
    [Range(0, 111.3f)]
    public float nitrousReduceCount;

    public GameObject RetryButton;
	public static EventHandler showAdsOnFinish = null;
	bool isGameOver;
	public bool isStartPoint = false;
    bool doOnce;


    void Start()
    {
        // Car, InputController and other scripts reach this HUD through this static reference.
        Static = this;
        startGameTime = Time.timeSinceLevelLoad;
        Time.timeScale = 1;
        ismenuactive = false;
    }

    /// <summary>
    /// Refills the bar toward full and clamps it at 1, so Image.fillAmount stays within 0..1.
    /// </summary>
    void AutoNitrousUpdate()
    {
        if (nitrousEnergy < 1)
        {
            nitrousEnergy += ((nitrousReduceCount / 2000) * Time.deltaTime);
        }
        else
        {
            nitrousEnergy = 1;
        }

        NitrousBar.fillAmount = nitrousEnergy;
    }

    /// <summary>
    /// Car calls this from FixedUpdate, so the drain is per physics step. Car only boosts above 0.1
    /// energy, so the value cannot go far below zero.
    /// </summary>
    public void ReduceNitrousEnergy()
    {
        if (nitrousEnergy > 0)
        {
            nitrousEnergy -= ((nitrousReduceCount / 300) * Time.deltaTime);
        }
    }


    void LateUpdate()
    {
        // The Score text is used as the race clock here, so any value written to it elsewhere is
        // overwritten every frame.
        Time_IngameCount();
        NumberofChancesDisplay();

        // Escape is checked against game over first, so after gameend it returns to the main menu
        // instead of toggling pause. Pause toggling depends on timeScale being exactly 1 or 0.
        if ((Input.GetKeyDown(KeyCode.Escape)) && isGemeOver)
        {
            Application.LoadLevelAsync("MainMenu");
        }
        else if ((Input.GetKeyDown(KeyCode.Escape)) && Time.timeScale == 1)
        {
            Time.timeScale = 0;
            pausemenuparent.SetActive(false);
            Resumemenuparent.SetActive(true);
        }
        else if ((Input.GetKeyDown(KeyCode.Escape)) && Time.timeScale == 0)
        {
            Time.timeScale = 1;
            pausemenuparent.SetActive(true);
            Resumemenuparent.SetActive(false);
            ismenuactive = false;
            SoundController.Static.resetListner();
        }
        // The nitrous bar stops refilling while a menu, finish or game-over screen is open.
        if (!ismenuactive)
        {
            AutoNitrousUpdate();
        }
    }

    public void OnbuttonClick(string buttonname)
    {
        switch (buttonname)
        {
            case "Pause":
                ismenuactive = true;
                Time.timeScale = 0;
                pausemenuparent.SetActive(false);
                Resumemenuparent.SetActive(true);
                SoundController.Static.PlayClickSound();
                SoundController.Static.muteSounds();
                break;

            case "Resume":
				ShowInterstitial();
                Time.timeScale = 1;
                ismenuactive = false;
                Resumemenuparent.SetActive(false);
                pausemenuparent.SetActive(true);
                SoundController.Static.PlayClickSound();
                ismenuactive = false;
                SoundController.Static.resetListner();
                break;
            case "PlayAgain":
				ShowInterstitial();
                Time.timeScale = 1;
                Application.LoadLevel(Application.loadedLevelName);
                SoundController.Static.PlayClickSound();
                ismenuactive = false;
                break;
            case "Home":
				ShowInterstitial();
                SoundController.Static.PlayClickSound();
                Time.timeScale = 1;
                Application.LoadLevel("MainMenu");
                break;
            case "NextLevel":
				ShowInterstitial();
                Application.LoadLevel(Application.loadedLevel + 1);
                Resumemenuparent.SetActive(false);
                SoundController.Static.PlayClickSound();
                ismenuactive = false;
                break;
            // Spends one chance and moves the player back through Startpoint. When the last chance
            // is used, the retry button is hidden, so a further press does nothing.
            case "Replay":
				ShowInterstitial();
                if (chancesCount > 0)
                {
                    chancesCount -= 1;
                    Startpoint.Static.Reset();
                    SoundController.Static.PlayClickSound();
                    if (chancesCount <= 0)
                        RetryButton.SetActive(false);
                }
               
                break;
            case "comingsoon":
				ShowInterstitial();
                Application.LoadLevelAsync("UpGradeLevel");
                SoundController.Static.PlayClickSound();
                break;
        }
    }
	
	/// <summary>
	/// Shows the current interstitial and then asks for the next one to load, so a later call has
	/// an ad ready.
	/// </summary>
	public void ShowInterstitial(){
		AdmobAd.Instance ().ShowInterstitialAd ();
		AdmobAd.Instance().LoadInterstitialAd(true);
	}
	void ScoreDisplay()
    {
        Score.text = "" + ingamescore;
    }
    void NumberofChancesDisplay()
    {
        chances.text = "" + chancesCount;
    }
    /// <summary>
    /// Called by Car once chancesCount drops below zero. It shows the game-over menu and mutes
    /// audio, then raises showAdsOnFinish one second later.
    /// </summary>
    public void gameend()
    {
		ShowInterstitial();
		isGemeOver = true;
		gameendmenuparent.SetActive(true);
        pausemenuparent.SetActive(false);
        SoundController.Static.muteSounds();
        ismenuactive = true;

        Invoke("lateDisplayAd",1);
    }
    /// <summary>
    /// The best time is stored per level under "&lt;level&gt;_BestTime", and 0 means no record yet.
    /// For example, with a best of 62.0 and a run of 58.4, the new time is saved and the player
    /// gains 100 + 10 coins. A run of 70 keeps 62.0 and gains only 10.
    /// </summary>
    void GameFinish()
    {
		ShowInterstitial();
		currentRaceTime = Time.timeSinceLevelLoad - startGameTime;
        if (PlayerPrefs.GetFloat(Application.loadedLevelName + "_BestTime", 0) == 0 || PlayerPrefs.GetFloat(Application.loadedLevelName + "_BestTime", 0) > currentRaceTime)
        {
            PlayerPrefs.SetFloat(Application.loadedLevelName + "_BestTime", currentRaceTime);
            PlayerPrefs.SetInt("TotalCoins", PlayerPrefs.GetInt("TotalCoins") + 100);
        }
        BestRaceTime = PlayerPrefs.GetFloat(Application.loadedLevelName + "_BestTime", 0);
            PlayerPrefs.SetInt("TotalCoins", PlayerPrefs.GetInt("TotalCoins") + 10);
        gamefinishmenuparent.SetActive(true);
        pausemenuparent.SetActive(false);
        // Stores 1 under the level name to mark this level as completed.
        PlayerPrefs.SetInt(Application.loadedLevelName, 1);
        SoundController.Static.muteSounds();
        ismenuactive = true;
        Invoke("lateDisplayAd", 1);
    }

    /// <summary>
    /// Raises the static event only if some listener has subscribed; the sender and arguments are
    /// both null.
    /// </summary>
    void lateDisplayAd()
    {
        if (showAdsOnFinish != null)
        {
            showAdsOnFinish(null, null);
        }
    }

    /// <summary>
    /// Elapsed time is measured from the Start snapshot. For example, 75.25 s shows as "1M:  15S:
    /// 250Ms".
    /// </summary>
    void Time_IngameCount()
    {
        TimeSpan t = TimeSpan.FromSeconds(Time.timeSinceLevelLoad - startGameTime);
        Score.text = string.Format("{0}:  {1}:  {2}",
                        t.Minutes + "M",
                        t.Seconds + "S",
                        t.Milliseconds + "Ms"
                        );
    }

    /// <summary>
    /// Car can hit the finish collider more than once, and doOnce makes only the first hit count.
    /// The claps play first, and GameFinish runs 0.3 s later.
    /// </summary>
    public void GameFinishMenuActive()
    {
        if (doOnce)
            return;
        doOnce = true;
        SoundController.Static.playSoundFromName("claps");
        Invoke("GameFinish", 0.3f);
    }
}
