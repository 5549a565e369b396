/*
 * Runs a timed left-or-right game. Each move turns a ring of twelve world slices and checks the
 * chosen side against Positionlist: a match scores and adds time, and a mismatch ends the round.
 * Update runs the countdown (only while unpaused), input handling, truck easing and a game-over
 * delay that later opens the game-over window. FixedUpdate counts down a start delay that shows
 * the main menu once. Sound choices are stored in PlayerPrefs. On Android it activates Play Games,
 * signs in, and loads an interstitial ad that a restart may show, and the ad's close handler then
 * resets the game.
 */
using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

using GooglePlayGames;
using GoogleMobileAds;
using GoogleMobileAds.Api;

public class GameManager : MonoBehaviour
{
    //  GooglePlay Info
    private const string GpAdUnitID = "YOUR_AD_UNIT_ID";
    /// <summary>
    /// Identifiers passed to Social and PlayGamesPlatform for the leaderboard and achievements;
    /// GpAdUnitID is handed to every new InterstitialAd.
    /// </summary>
    private const string GpLeaderboard = "YOUR_LEADERBOARD_ID";
    private const string GpachievementPartTimeDumper = "YOUR_ACHIEVEMENT_ID_PART_TIME_DUMPER";
    private const string GpachievementJuniorDumper = "YOUR_ACHIEVEMENT_ID_JUNIOR_DUMPER";
    private const string GpachievementSeniorDumper = "YOUR_ACHIEVEMENT_ID_SENIOR_DUMPER";
    private const string GpachievementDumpingSupervisor = "YOUR_ACHIEVEMENT_ID_DUMPING_SUPERVISOR";
    private const string GpachievementDumpsterDjVu = "YOUR_ACHIEVEMENT_ID_DUMPSTER_DJVU";
    private const string GpachievementExtremeDumpsterDjVu = "YOUR_ACHIEVEMENT_ID_EXTREME_DUMPSTER_DJVU";
    private const string GpachievementBeginnerDumper = "YOUR_ACHIEVEMENT_ID_BEGINNER_DUMPER";
    private const string GpachievementNoviceDumper = "YOUR_ACHIEVEMENT_ID_NOVICE_DUMPER";
    private const string GpachievementAdvancedDumper = "YOUR_ACHIEVEMENT_ID_ADVANCED_DUMPER";
    private const string GpachievementExpertDumper = "YOUR_ACHIEVEMENT_ID_EXPERT_DUMPER";
    private const string GpachievementMasterDumper = "YOUR_ACHIEVEMENT_ID_MASTER_DUMPER";
    private const string GpachievementTakerOfSouls = "YOUR_ACHIEVEMENT_ID_TAKER_OF_SOULS";
    private const string GpachievementRapidDumper = "YOUR_ACHIEVEMENT_ID_RAPID_DUMPER";

    public GameObject ScreenScore;
    public GameObject ScreenTime;
    public GameObject WorldSlice;
    public GameObject GarbageTruck;
    /// <summary>
    /// Targets that MoveTruck eases the truck toward, chosen by _truckposition.
    /// </summary>
    public GameObject PickupPositionRight;
    public GameObject PickupPositionLeft;
    public GameObject TimerBar;

    public GameObject ButtonMenu;
    public GameObject ButtonAudio_Music;
    public GameObject ButtonAudio_General;

    public GameObject WindowInGameScore;
    public GameObject WindowPause;
    public GameObject WindowQuitDialogue;
    public GameObject WindowGameOverDialogue;
    public GameObject WindowMainMenu;

    public List<GameObject> MainMenuButtons;

    public GameObject TextFinalScore; // the game over text, which reports the score
    /// <summary>
    /// HandleMove reads this list at index _moveCount, so entry N must be the correct side for the
    /// Nth matched move of the round.
    /// </summary>
    public List<string> Positionlist;
    public List<GameObject> WorldSlicelist;
    public AudioSource Audio_Music;
    public AudioSource Audio_Good;
    public AudioSource Audio_Bad;
    public AudioSource Audio_UIClick;
    /// <summary>
    /// Set true only in StartGame. While false, a matched move still advances _moveCount but adds
    /// no score or time, and EndGame does nothing.
    /// </summary>
    public bool GameRunning;

    private string _lastMove = string.Empty;
    /// <summary>
    /// FixedUpdate lowers this by 0.05 per step, so from 5 it reaches 0 after 100 fixed steps and
    /// the one-time menu block runs.
    /// </summary>
    private float _gameStartDelay = 5;
    /// <summary>
    /// Four colours for the timer bar, from green through red, picked by bar width in
    /// UpdateGameTimer.
    /// </summary>
    private Color[] _timerBarColor;
    private int _sliceCount;
    private string _truckposition;
    /// <summary>
    /// Index into Positionlist; only UpdateGameScore raises it, on a matched move.
    /// </summary>
    private int _moveCount;
    private int _score;
    /// <summary>
    /// Seconds added to _startTime per point. It starts at 0.4 and drops 0.003 per point to a floor
    /// of 0.2, so after 10 points it is 0.37.
    /// </summary>
    private float _timebonus;
    private float _startTime; // the world time when the countdown starts
    private float _restSeconds;  // seconds that are left in the countdown
    private int _roundedRestSeconds;  // restSeconds rounded to Ceil (up), the countdown should count backwards anyway
    private int _displaySeconds;  // restSeconds part to display @ Screen Time
    private int _displayMinutes;  // minutes part to display @ Screen Time

    private int _countDownSeconds;  // starting value for the countdown
    private bool _gamePaused;
    private bool _gameOver;
    /// <summary>
    /// Starts at 5 on reset and drops 0.03 per Update once the game is over: about 167 frames,
    /// roughly 2.8 seconds at the targeted 60 fps, before the game-over window opens.
    /// </summary>
    private float _gameOverDelay; // Animdelay
    private bool _soundEnabled_Music;
    private bool _soundEnabled_General;

    /// <summary>
    /// Length of the current run of matched moves on the same side; it goes back to 1 when the side
    /// changes.
    /// </summary>
    private int _djVuCounter;
    private float _averageInputTime; // not really average, but reflects response.
    private float _currentInputTime;    // acumulates time in between moves.
    private Color gtvHighlight = new Color(45.0f / 255, 45.0f / 255, 1.0f, 1.0f);
    private Color normalHighlight = new Color(1.0f, 1.0f, 214.0f/255, 1.0f);

    // ad stuff
    private bool _startanim;
    /// <summary>
    /// Ads are shown only while this is below 10; IncrementAdDisable raises it.
    /// </summary>
    private int _adDisableCount;
    /// <summary>
    /// When true, FixedUpdate selects the start button for remote navigation instead of clearing
    /// the selection.
    /// </summary>
    private bool _isGoogleTV;
    private bool _cancelPushed;

    // startup GUI
    private bool _settingsPanelVisible;

    // ad banner
    private InterstitialAd _interstitial;

    private bool _gpLoggedin;
    private bool _adsEnabled;

    /// <summary>
    /// Latch that lets a held axis produce one action. It is cleared only when Horizontal and
    /// Submit both read zero.
    /// </summary>
    private bool _gamepadInput;

    private void Awake()
    {
        Application.targetFrameRate = 60;

        // Objects tagged AndroidButton are hidden on every other platform.
        if (Application.platform != RuntimePlatform.Android)
        {
            GameObject[] androidbuttons = GameObject.FindGameObjectsWithTag("AndroidButton");
            foreach (GameObject obj in androidbuttons)
            {
                obj.SetActive(false);
            }
        }

        // GameObject.Find only returns active objects, so both windows must be active in the scene
        // at load; they are hidden here, before Start runs.
        GameObject.Find("Window_Pause").SetActive(false);
        GameObject.Find("Window_GameOver").SetActive(false);
    }

	// Use this for initialization
    private void Start()
    {
        // Seeds Unity's generator from the clock ticks cast to int; HandleGameRestart draws its ad
        // roll from it.
        UnityEngine.Random.seed = (int)DateTime.Now.Ticks;

        _timerBarColor = new Color[4];
        _timerBarColor[0] = Color.green;
        _timerBarColor[1] = Color.yellow;
        _timerBarColor[2] = new Color(1.0f, 0.397f, 0.0f, 1.0f);
        _timerBarColor[3] = Color.red;

        // Load Sound Settings
        if (PlayerPrefs.HasKey("SoundEnabled")) // if setting exists, not the first time running
        {
            // Music
            switch (PlayerPrefs.GetInt("SoundEnabled"))
            {
                // music disabled
                case 0:
                    // plays if player disables through main menu
                    _soundEnabled_Music = false;
                    ButtonAudio_Music.GetComponent<Button>().image.sprite = Resources.Load<Sprite>("Sprites/Settings_Music_Disabled");
                    break;

                // Music enabled
                case 1:
                    // plays if player reenables through main menu
                    _soundEnabled_Music = true;
                    
                    Audio_Music.Play();
                    break;
                default:
                    break;
            }
           
        }
        else // if setting doesnt exist, probabbly the first time running
        {
            // enable sound by default for new PlayerPrefs so the first start option has sound enabled
            PlayerPrefs.SetInt("SoundEnabled", 1);
            Audio_Music.Play();
            _soundEnabled_Music = true;
        }
     
        // GeneralSounds
        if (PlayerPrefs.HasKey("GeneralSoundEnabled"))
        {
            // General Sound disabled
            if (PlayerPrefs.GetInt("GeneralSoundEnabled") == 0)
            {
                _soundEnabled_General = false;
                ButtonAudio_General.GetComponent<Button>().image.sprite = Resources.Load<Sprite>("Sprites/Settings_General_Disabled");
                Audio_Bad.mute = true;
                Audio_Good.mute = true;
                Audio_UIClick.mute = true;
            }
        }
        else // if setting doesnt exist, probabbly the first time running
        {
            PlayerPrefs.SetInt("GeneralSoundEnabled", 1);
            _soundEnabled_General = true;
        }

        // Writes the defaults set above so the next launch takes the stored-settings branch.
        PlayerPrefs.Save();

        
        // The world is built but paused here; the countdown starts only when StartGame or
        // HandleMenu unpauses.
        ResetGame();
        TogglePause(true);



        if (Application.platform == RuntimePlatform.Android)
        {

            // Android only: Play Games must be activated before DoLogin uses Social.localUser, and
            // an ad is loaded ahead of the first restart.
            PlayGamesPlatform.Activate();

            DoLogin();

            _adsEnabled = true;

            CreateNewAd();
        }

    }


    // Update is called once per frame
    private void Update()
    {
        // Input and truck movement still run while paused, but HandleInput only calls HandleMove
        // when unpaused.
        if (!_gamePaused)
        {
            UpdateGameTimer();
        }

        HandleInput();
        MoveTruck();

        if (_gameOver)
        {
            _gameOverDelay = Mathf.Clamp(_gameOverDelay - 0.03f, 0f, 5f);

            if (_gameOverDelay == 0f)
            {
                // The activeSelf check makes the window open and its animation play once instead
                // of every frame while the delay stays at 0.
                if (WindowGameOverDialogue.activeSelf == false)
                {
                    WindowGameOverDialogue.SetActive(true);
                    WindowGameOverDialogue.GetComponent<Animation>().Play();
                    // Selects the restart button under Canvas/Window_GameOver so gamepad or remote
                    // Submit can act on it.
                    EventSystem.current.SetSelectedGameObject(GameObject.Find("Canvas").transform.FindChild("Window_GameOver").Find("Button_Restart").gameObject);
                }
            }
        }
    }

    private void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime is the fixed step, so this counts time since the last
        // move for HandleInputTime.
        _currentInputTime += Time.deltaTime;

        // _startanim latches, so this block runs only once. Afterwards the else branch keeps
        // running, but the clamp holds the delay at 0.
        if (_gameStartDelay == 0f && !_startanim)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                ToggleMainMenu(true);
            }

            _startanim = true;
            if (_isGoogleTV == true)
            {
                EventSystem.current.SetSelectedGameObject(GameObject.Find("Button_StartGame"));
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }
        else
        {
            _gameStartDelay = Mathf.Clamp(_gameStartDelay - 0.05f, 0f, 5f);

        }
    }

    private void CreateNewAd()
    {
        // Loads the ad right away so IsLoaded can be true by the time a restart checks it.
        _interstitial = new InterstitialAd(GpAdUnitID);
        AdRequest request = new AdRequest.Builder().Build(); //the request to load an ad into the ^ ad object
        _interstitial.LoadAd(request);

        // Each new ad object gets its own subscription; HandleAdClosed destroys the old ad before
        // replacing it.
        _interstitial.AdClosed += HandleAdClosed;
    }

    /// <summary>
    /// Runs the same steps as the non-ad restart path. The game is still paused from EndGame at
    /// this point, so HandleMenu unpauses it and hides the menu.
    /// </summary>
    public void HandleAdClosed(object sender, EventArgs args)
    {
        // proceed to game
        ResetGame();
        HandleMenu();
        TimerBar.SetActive(true);
        ButtonMenu.SetActive(true);
        WindowInGameScore.SetActive(true);
        // Releases the shown ad and loads a fresh one, so one interstitial is held at a time.
        _interstitial.Destroy();
        GC.Collect();
        CreateNewAd();

    }

 

    private void ShowAd()
    {
        // show interstitial ad
        _interstitial.Show();
    }
    private void DoLogin()
    {
        // The callback may arrive later, so _gpLoggedin stays false until sign-in has finished;
        // every achievement and leaderboard call checks it.
        Social.localUser.Authenticate((bool success) =>
        {
            if (success == true)
            {
                _gpLoggedin = true;

            }
            else
            {
                _gpLoggedin = false;

            }

        });
    }

    public void ShowLeaderboard()
    {

        // While signed out, a tap only retries sign-in; the leaderboard opens on a later tap after
        // that succeeds.
        if (!_gpLoggedin)
        {
            DoLogin();
        }
        else
        {
            ((PlayGamesPlatform)Social.Active).ShowLeaderboardUI(GpLeaderboard);
        }
    }

    public void ShowAchievements()
    {

        if (!_gpLoggedin)
        {
            DoLogin();
        }
        else
        {
            ((PlayGamesPlatform)Social.Active).ShowAchievementsUI();
        }
    }



    /// <summary>
    /// A null sender skips the menu changes. Otherwise the clicked button hides and the Start entry
    /// in MainMenuButtons is swapped for Resume, matched by name.
    /// </summary>
    public void StartGame(GameObject sender)
    {
        if (sender != null)
        {
            Audio_UIClick.Play();
            sender.SetActive(false);

            foreach (GameObject obj in MainMenuButtons)
            {
                if (obj.name == "Start")
                {
                    obj.SetActive(false);

                }
                else if (obj.name == "Resume")
                {
                    obj.SetActive(true);
                }
            }


        }

        // ResetGame sets _roundedRestSeconds to 25, so TogglePause(false) starts a fresh 25-second
        // countdown.
        GameRunning = true;
        ResetGame();
        TimerBar.SetActive(true);

        ButtonAudio_Music.SetActive(true);
        ButtonMenu.SetActive(true);
        WindowInGameScore.SetActive(true);
        TogglePause(false);
    }

    /// <summary>
    /// Toggles by the current pause state and swaps the menu button sprite, showing the play icon
    /// while paused.
    /// </summary>
    public void HandleMenu()
    {
        Audio_UIClick.Play();
        if (_gamePaused == false)
        {
            TogglePause(true);
            ToggleMainMenu(true);
            ButtonMenu.GetComponent<Button>().image.sprite = Resources.Load<Sprite>("Sprites/button_Play");
        }
        else
        {
            TogglePause(false);
            ToggleMainMenu(false);
            ButtonMenu.GetComponent<Button>().image.sprite = Resources.Load<Sprite>("Sprites/button_Menu");
        }
    }

    /// <summary>
    /// fromLeaderboard true skips HandleMenu, so the game stays paused after the reset.
    /// </summary>
    public void HandleGameRestart(bool isEndGameRestart, bool fromLeaderboard)
    {
        float adRoll = UnityEngine.Random.Range(0, 10);
        // Range(0, 10) with int arguments returns a whole number from 0 to 9, so adRoll > 2 is true
        // for 7 of 10 values. Ads also need a score of at least 30, a loaded ad, and fewer than 10
        // calls to IncrementAdDisable.
        if (isEndGameRestart == true && _adsEnabled && _interstitial.IsLoaded() && adRoll > 2 && _adDisableCount < 10 && _score  > 29  ) // 70% chance to play them after finishing a game, disable after 10 plays
        {
            // The reset waits for HandleAdClosed, which runs when the player closes the ad.
            ShowAd();
            // the subscribed eventhandler for the ad closing handles the following code
        }
        else
        {
            ResetGame();
            TimerBar.SetActive(true);
            ButtonMenu.SetActive(true);
            WindowInGameScore.SetActive(true);

            if (fromLeaderboard == false)
            {
                HandleMenu();
            }
        }
    }

    public void HandleGameRestart_Click(bool isEndGameRestart)
    {
        HandleGameRestart(isEndGameRestart, false);
    }

    /// <summary>
    /// Each call counts toward the cap of 10 that stops ads in HandleGameRestart.
    /// </summary>
    public void IncrementAdDisable()
    {
        _adDisableCount += 1;
    }

    /// <summary>
    /// Flips the music flag, stores it under SoundEnabled, swaps the button sprite and starts or
    /// stops the music.
    /// </summary>
    public void ToggleSound_Music()
    {
        Audio_UIClick.Play();

        if (_soundEnabled_Music == false)
        {
            _soundEnabled_Music = true;
            PlayerPrefs.SetInt("SoundEnabled", 1);
            ButtonAudio_Music.GetComponent<Button>().image.sprite = Resources.Load<Sprite>("Sprites/Settings_Music");
            Audio_Music.Play();
        }
        else if (_soundEnabled_Music == true)
        {
            _soundEnabled_Music = false;
            PlayerPrefs.SetInt("SoundEnabled", 0);
            ButtonAudio_Music.GetComponent<Button>().image.sprite = Resources.Load<Sprite>("Sprites/Settings_Music_Disabled");
            Audio_Music.Stop();
        }

        PlayerPrefs.Save();
    }

    public void ToggleSound_General()
    {
        Audio_UIClick.Play();

        // Branches on the stored preference, not on _soundEnabled_General. A stored value other
        // than 0 or 1 only plays the click and saves.
        switch (PlayerPrefs.GetInt("GeneralSoundEnabled"))
        {
            case 1:
                _soundEnabled_General = false;
                PlayerPrefs.SetInt("GeneralSoundEnabled", 0);
                ButtonAudio_General.GetComponent<Button>().image.sprite = Resources.Load<Sprite>("Sprites/Settings_General_Disabled");
                Audio_Bad.mute = true;
                Audio_Good.mute = true;
                Audio_UIClick.mute = true;
                break;

            case 0:
                _soundEnabled_General = true;
                PlayerPrefs.SetInt("GeneralSoundEnabled", 1);
                ButtonAudio_General.GetComponent<Button>().image.sprite = Resources.Load<Sprite>("Sprites/Settings_General");
                Audio_Bad.mute = false;
                Audio_Good.mute = false;
                Audio_UIClick.mute = false;
                break;

            default:
                break;
        }

        PlayerPrefs.Save();
    }

    /// <summary>
    /// The menu button hides while the quit dialog is open, but only during a running game.
    /// </summary>
    public void ToggleQuitDialogue(bool setactive)
    {
        if (setactive)
        {
            WindowQuitDialogue.SetActive(true);
            WindowQuitDialogue.GetComponent<Animation>().Play();
            if (GameRunning) { ButtonMenu.SetActive(false); }
        }
        else
        {
            WindowQuitDialogue.SetActive(false);
            if (GameRunning) { ButtonMenu.SetActive(true); }
        }
    }

    /// <summary>
    /// Signs out of Play Games on Android; on other platforms nothing happens here.
    /// </summary>
    public void QuitGame()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            PlayGamesPlatform.Instance.SignOut();
        }
    }

    /// <summary>
    /// Example: 3.2 s after a 25 s start, rest is 21.8 and rounds up to 22, giving "00:22". The bar
    /// is 800*22/25 = 704 wide (green), and pitch is 1 + 3/100 = 1.03.
    /// </summary>
    private void UpdateGameTimer()
    {
        // Time.time is expressed in seconds.
        float elapsedSeconds = Time.time - _startTime;
        _restSeconds = _countDownSeconds - elapsedSeconds;

        // Screen Time
        _roundedRestSeconds = Mathf.CeilToInt(_restSeconds);
        _displaySeconds = _roundedRestSeconds % 60;
        _displayMinutes = _roundedRestSeconds / 60;
        string formatedtime = string.Format("{0:00}:{1:00}",
                                            _displayMinutes,
                                            _displaySeconds);
        // Each whole second is 32 units of bar width. The thresholds below give green at 17 s and
        // above, yellow at 13–16, orange at 9–12 and red at 8 and below. Time bonuses can push
        // rest above 25: the bar clamps at 800, but Abs also raises the pitch, so 30 s gives 1.05.
        ScreenTime.GetComponent<Text>().text = "Time: " + formatedtime;

        // calculate width of the timebar
        TimerBar.GetComponent<RectTransform>().sizeDelta = new Vector2(Mathf.Clamp(800 * (_roundedRestSeconds / 25f),0,800),50);

        // pitch the music at the end
        Audio_Music.pitch = 1 + (Mathf.Abs(_roundedRestSeconds - 25f)/100);

        // Change Bar Color at Checkpoints
        float n = Mathf.Round(TimerBar.GetComponent<RectTransform>().rect.width);

        if (n > 533)
        {            
            UpdateTimerBarColor(_timerBarColor[0]); 
        }
        else if (n > 400)
        {
            UpdateTimerBarColor(_timerBarColor[1]);
        }
        else if (n > 267)
        {
            UpdateTimerBarColor(_timerBarColor[2]);
        }
        else
        {
            // mommomom make it stop!!
            UpdateTimerBarColor(_timerBarColor[3]);
        }

        // Because of the ceiling, this fires once rest has dropped to zero or just below it, which
        // ends the round by timeout.
        if (_roundedRestSeconds == 0)
        {
            EndGame(false);
        }
    }

    /// <summary>
    /// Unpausing restarts the clock from the last rounded value, so a pause at 14.3 s resumes with
    /// 15 s.
    /// </summary>
    private void TogglePause(bool pausegame)
    {
        if (pausegame)
        {
            _gamePaused = true;
        }
        else
        {
            _startTime = Time.time;
            _countDownSeconds = _roundedRestSeconds;
            _gamePaused = false;
        }
    }

    /// <summary>
    /// Compares first so the colour is not reassigned every frame.
    /// </summary>
    private void UpdateTimerBarColor(Color col)
    {
        if (TimerBar.GetComponent<Image>().color != col)
        { TimerBar.GetComponent<Image>().color = col; }
    }

    /// <summary>
    /// Lerp with t = deltaTime*10 moves the truck a share of the remaining distance each frame,
    /// about a sixth at 60 fps, so it eases in. A null position after a reset leaves it where
    /// ResetGame put it.
    /// </summary>
    private void MoveTruck()
    {
        if (_truckposition != null)
        {
            if (_truckposition == "left")
            {
                if (GarbageTruck.transform.position != PickupPositionLeft.transform.position)
                {           
                        GarbageTruck.transform.position = Vector3.Lerp(GarbageTruck.transform.position, PickupPositionLeft.transform.position, (Time.deltaTime * 10.0f));                
                }
            }
            else if (_truckposition == "right")
            {
                if (GarbageTruck.transform.position != PickupPositionRight.transform.position)
                {
                    GarbageTruck.transform.position = Vector3.Lerp(GarbageTruck.transform.position, PickupPositionRight.transform.position, (Time.deltaTime * 10.0f));
                }
            }

        }
    }

    /// <summary>
    /// The slices turn before the check, whether or not the move matches. A value other than "left"
    /// or "right" only turns them.
    /// </summary>
    public void HandleMove(string pos)
    {
        // handle move  move truck into position
        RotateWorldSlice();

        if (pos == "right")
        {
            _truckposition = "right";
            // Positionlist is replaced with an empty list on reset; the WorldSlices fill it with the
            // side of each slice in the order they reach position 0.
            if (Positionlist[_moveCount] == pos)
            {
                // count the djVu
                if (_lastMove == "right")
                {
                    _djVuCounter += 1;
                }
                else
                {
                    _djVuCounter = 1;
                }
                _lastMove = "right";
                UpdateGameScore();

            }
            else
            {
                // lose condition
                EndGame(true);
            }
        }
        else if (pos == "left")
        {
            _truckposition = "left";
            if (Positionlist[_moveCount] == pos)
            {
                // count the djVu
                if (_lastMove == "left")
                {
                    _djVuCounter += 1;
                }
                else
                {
                    _djVuCounter = 1;
                }
                _lastMove = "left";

                UpdateGameScore();
            }
            else
            {
                // lose condition
                EndGame(true);
            }
        }
    }

    /// <summary>
    /// Reads keyboard or gamepad axes and then touch. The latch stops a held axis from repeating a
    /// move. A Cancel press only sets the latch, which uses up that input until Horizontal and
    /// Submit are both zero.
    /// </summary>
    private void HandleInput()
    {
        // handle input from keyboard and mobile
        if (Input.GetAxis("Cancel") > 0 && _gamepadInput == false)
        {
            // check for gamepad input, make sure it's only registering one action
            _gamepadInput = true;
            // mainly for googleTV remote control menu

        }

        if (Input.GetAxis("Horizontal") < 0 && _gamepadInput == false)
        {
            _gamepadInput = true;
            // Move GarbageTruck Left
            if (_gamePaused == false)
            {
                HandleMove("left");
                HandleInputTime();
            }
        }

        if (Input.GetAxis("Horizontal") > 0 && _gamepadInput == false)
        {
            _gamepadInput = true;
            // Move GarbageTruck right
            if (_gamePaused == false)
            {
                HandleMove("right");
                HandleInputTime();
            }
        }
        if (Input.GetAxis("Submit") > 0 && _gamepadInput == false)
        {
            _gamepadInput = true;
            // mainly for Menu control
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                // Submit sends a pointer-enter event to the selected UI object, not a click.
                PointerEventData ped = new PointerEventData(EventSystem.current);
                ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject, ped, ExecuteEvents.pointerEnterHandler);
            }

        }


        if (Input.GetAxis("Horizontal") == 0 && Input.GetAxis("Submit") == 0) // standstill
        {
            _gamepadInput = false;

        }
        


        // Only the first touch, on the frame it begins, is used. Touches in the top fifth of the
        // screen are ignored, because y is measured from the bottom.
        if (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began)
        {

            if(Input.touches[0].position.y < (Screen.height * 0.8))
            {
                // A touch exactly on the centre line makes no move.
                if (Input.touches[0].position.x < Screen.width / 2 && _gamePaused == false)
                {
                    // pressing left
                    // move left
                    HandleMove("left");
                    HandleInputTime();
                }
                else if (Input.touches[0].position.x > Screen.width / 2 && _gamePaused == false)
                {
                    // pressing right
                    // move right
                    HandleMove("right");
                    HandleInputTime();
                }

                // Once the delay has run at least 0.25, about 9 frames, a touch skips the rest of
                // it.
                if (_gameOver == true && _gameOverDelay < 4.75f)
                {
                    _gameOverDelay = 0f;
                }
            }


        } 


    }

    /// <summary>
    /// Each new interval counts for half: intervals of 0.3, 0.1 and 0.1 give 0.3, 0.2 and then
    /// 0.15. That last value is at most 0.185, so the speed achievement is reported, and it is
    /// reported again on every later qualifying move.
    /// </summary>
    private void HandleInputTime()
    {
        if (_averageInputTime == 0f)
        {
            _averageInputTime = _currentInputTime;
        }
        else
        {
            _averageInputTime = (_currentInputTime + _averageInputTime) / 2;
        }
        _currentInputTime = 0f;

        if (_averageInputTime <= 0.185f)
        {
            if (_gpLoggedin)
            {
                HandleSpeedAchievement();
            }
        }

    }

    /// <summary>
    /// _moveCount advances even when not running, so the next move checks the next Positionlist
    /// entry. A later _startTime raises the remaining seconds: the first point adds 0.4 s, the next
    /// 0.397 s.
    /// </summary>
    private void UpdateGameScore()
    {
        _moveCount += 1;

        if (GameRunning)
        {
            _score += 1;
            _startTime += _timebonus;
            _timebonus = Mathf.Clamp(_timebonus - 0.003f, 0.2f, 0.4f);// nice to have a little extra with faster input
            ScreenScore.GetComponent<Text>().text = _score.ToString();

            Audio_Good.Play();

            if (_gpLoggedin)
            {
                HandleBaseAchievements();
                HandleDjVuAchievements();
            }
        }
    }


    /// <summary>
    /// fluffykilled is true for a wrong-side move and false for a timeout. A wrong move keeps the
    /// 5-unit delay, so the loss can play out; a timeout sets it to 0, so the dialog opens on the
    /// next Update.
    /// </summary>
    private void EndGame(bool fluffykilled)
    {
        Audio_Music.pitch = 1;

        if (GameRunning)
        {
            if (_gpLoggedin)
            {
                TextFinalScore.GetComponent<Text>().text = PlayGamesPlatform.Instance.GetUserDisplayName() + "\n" + _score + " !";
                HandleStretchAchievements();
                if (fluffykilled)
                {
                    HandleFluffyAchievement();
                }
                // handle high scores
                Social.ReportScore(_score, GpLeaderboard, (bool success) => { });
            }

            else if (Application.platform != RuntimePlatform.Android)
            {
                // Off Android and not signed in to Play Games, the score is handed to the first
                // GameJoltController found in the scene.
                GameJoltController gameJoltController = UnityEngine.Object.FindObjectOfType<GameJoltController>();
                gameJoltController.SubmitScore(_score);

                TextFinalScore.GetComponent<Text>().text = "Your Score was \n" + _score + " !";
            }
            else
            {
                TextFinalScore.GetComponent<Text>().text = "Your Score was \n" + _score + " !";
            }


            // Pausing stops the countdown and further moves, so the round is frozen until a
            // restart.
            TogglePause(true);
            TimerBar.SetActive(false);
            ButtonMenu.SetActive(false);
            WindowInGameScore.SetActive(false);

            if (fluffykilled)
            {
                // Only the slice now at ring position 0, the one where the wrong move happened,
                // gets the SendFluffytoHeaven message.
                GameObject[] lostslices = GameObject.FindGameObjectsWithTag("WorldSlice");

                foreach (GameObject slice in lostslices)
                {
                    if (slice.GetComponent<WorldSliceController>().RotPosition == 0)
                    {
                        slice.SendMessage("SendFluffytoHeaven", 0);
                    }
                }

                Audio_Bad.Play();
            
            }
            else
            {
                _gameOverDelay = 0.0f;
            }
            _gameOver = true;

        }
    }

    private void HandleSpeedAchievement()
    {
        Social.ReportProgress(GpachievementRapidDumper, 100.0f, (bool success) => { });
    }

    /// <summary>
    /// Reports only when the run reaches exactly 5 or exactly 10.
    /// </summary>
    private void HandleDjVuAchievements()
    {
        if (_djVuCounter == 5)
        {
            Social.ReportProgress(GpachievementDumpsterDjVu, 100.0f, (bool success) => { });
        }
        else if (_djVuCounter == 10)
        {
            Social.ReportProgress(GpachievementExtremeDumpsterDjVu, 100.0f, (bool success) => { });
        }
    }

    private void HandleFluffyAchievement()
    {
        // Adds one step per round lost to a wrong-side move.
        PlayGamesPlatform.Instance.IncrementAchievement(GpachievementTakerOfSouls, 1, (bool success) => { });
    }

    /// <summary>
    /// Each achievement is reported once per round, on the move that reaches exactly that score.
    /// </summary>
    private void HandleBaseAchievements()
    {
        if (_score == 10)
        {
            Social.ReportProgress(GpachievementBeginnerDumper, 100.0f, (bool success) => { });
        }
        else if (_score == 50)
        {
            Social.ReportProgress(GpachievementNoviceDumper, 100.0f, (bool success) => { });
        }
        else if (_score == 100)
        {
            Social.ReportProgress(GpachievementAdvancedDumper, 100.0f, (bool success) => { });
        }
        else if (_score == 150)
        {
            Social.ReportProgress(GpachievementExpertDumper, 100.0f, (bool success) => { });
        }
        else if (_score == 200)
        {
            Social.ReportProgress(GpachievementMasterDumper, 100.0f, (bool success) => { });
        }

    }

    /// <summary>
    /// All four incremental achievements grow by the final score; a score of 0 adds nothing.
    /// </summary>
    private void HandleStretchAchievements()
    {
        PlayGamesPlatform.Instance.IncrementAchievement(GpachievementPartTimeDumper, _score, (bool success) => { });

        PlayGamesPlatform.Instance.IncrementAchievement(GpachievementJuniorDumper, _score, (bool success) => { });

        PlayGamesPlatform.Instance.IncrementAchievement(GpachievementSeniorDumper, _score, (bool success) => { });

        PlayGamesPlatform.Instance.IncrementAchievement(GpachievementDumpingSupervisor, _score, (bool success) => { });
    }


    /// <summary>
    /// Puts the round back to its start values. _truckposition is null, so the truck stays at
    /// (0,15,0) until the first move. The old slices are replaced by twelve new ones with
    /// RotPosition 0 to 11, named WorldSlice_0 to WorldSlice_11 because _sliceCount restarts at 0.
    /// </summary>
    private void ResetGame()
    {
        _truckposition = null;
        GarbageTruck.transform.position = new Vector3(0f, 15f, 0f);
        _moveCount = 0;
        _score = 0;
        _timebonus = 0.4f;
        _sliceCount = 0;
        _startTime = Time.time;
        _countDownSeconds = 25;
        _roundedRestSeconds = 25;
        _gameOver = false;
        _gameOverDelay = 5.0f;
        _djVuCounter = 0;
        _lastMove = string.Empty;
        _currentInputTime = 0f;
        _averageInputTime = 0f;

        ScreenScore.GetComponent<Text>().text = _score.ToString();
        TimerBar.GetComponent<Image>().color = _timerBarColor[0];
        // A new list keeps the previous round's entries from lining up with _moveCount 0.
        Positionlist = new List<string>();
        WindowGameOverDialogue.SetActive(false);

        // Destroy old Slices
        foreach (GameObject obj in WorldSlicelist)
        {
            // Unity destroys objects at the end of the frame, so old and new slices exist together
            // until then.
            Destroy(obj);
        }

        // force GC to clear old loack from destroyed worldslicelist
        GC.Collect();

        WorldSlicelist = new List<GameObject>();

        // Spawn new Slices
        for (int i = 0; i < 12; i++)
        {
            SpawnWorldSlice();
        }

    }

    private void SpawnWorldSlice()
    {
        GameObject newWorldSlice = (GameObject)Instantiate(WorldSlice, Vector3.zero, Quaternion.identity);
        newWorldSlice.GetComponent<WorldSliceController>().RotPosition = _sliceCount;
        newWorldSlice.name = "WorldSlice_" + _sliceCount;
        WorldSlicelist.Add(newWorldSlice);
        _sliceCount += 1;
    }

    /// <summary>
    /// Moves every slice one step down the ring, wrapping 0 to 11: a slice at 3 goes to 2, and the
    /// one at 0 goes to 11. It expects WorldSlicelist to hold the twelve slices ResetGame made, and
    /// it sets SpawnTrash and ClearScene on each for WorldSliceController to act on.
    /// </summary>
    private void RotateWorldSlice()
    {
        for (int i = 0; i < 12; i++)
        {
            if (WorldSlicelist[i].GetComponent<WorldSliceController>().RotPosition == 0)
            {
                WorldSlicelist[i].GetComponent<WorldSliceController>().RotPosition = 11;
            }
            else
            {
                WorldSlicelist[i].GetComponent<WorldSliceController>().RotPosition -= 1;
            }

            WorldSlicelist[i].GetComponent<WorldSliceController>().SpawnTrash = true;
            WorldSlicelist[i].GetComponent<WorldSliceController>().ClearScene = true;
        }
    }

    /// <summary>
    /// Finds the sign-in and sign-out buttons in MainMenuButtons by name and shows exactly one of
    /// them.
    /// </summary>
    public void ToggleGameJoltButtons(bool signedIn)
    {
        if (signedIn)
        {
            MainMenuButtons.Find(x => x.name == "GameJolt_SignIn").SetActive(false);
            MainMenuButtons.Find(x => x.name == "GameJolt_SignOut").SetActive(true);
        }
        else
        {
            MainMenuButtons.Find(x => x.name == "GameJolt_SignIn").SetActive(true);
            MainMenuButtons.Find(x => x.name == "GameJolt_SignOut").SetActive(false);
        }
    }

    public void ToggleMainMenu(bool show)
    {
        if (show == false)
        {
            WindowMainMenu.SetActive(false);
        }
        else
        {
            WindowMainMenu.SetActive(true);
            // The open animation plays again every time the menu is shown.
            WindowMainMenu.GetComponent<Animation>().Play();
        }
    }

    /// <summary>
    /// Flips the ShowSettings bool on the Window_Sound Animator. The field starts false, so the
    /// first call shows the panel.
    /// </summary>
    public void ToggleSettingsMenu() {
        Audio_UIClick.Play();
        if (_settingsPanelVisible) {
            GameObject.Find("Window_Sound").GetComponent<Animator>().SetBool("ShowSettings", false);
        }
        else {
            GameObject.Find("Window_Sound").GetComponent<Animator>().SetBool("ShowSettings", true);
        }
        _settingsPanelVisible = !_settingsPanelVisible;
    }
}
