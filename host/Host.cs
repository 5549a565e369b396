// The host: does Unity's part for src/GameManager.cs on the engine stand-in in stubs/. It builds the
// scene that GameManager's fields and look-ups name, runs the player loop as Unity does, and reads
// one command a line from standard input; after each command it prints what a player would see.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Any argument equal to --android selects the Android platform; otherwise the host runs as a Linux
// player.
var host = new Host(args.Contains("--android"));
Console.WriteLine(host.State());
for (string line; (line = Console.ReadLine()) != null;)
{
    // A failed command is printed and the loop goes on; a method invoked by reflection wraps its
    // exception, so the inner one carries the game's own message.
    try { host.Run(line); }
    catch (Exception e) { Console.WriteLine("error: " + (e.InnerException ?? e).Message); }
    // The state is printed after every line, failed or not.
    Console.WriteLine(host.State());
}

/// <summary>
/// Keeps the simulated clock and drives every script. Run turns a command into input, waiting or a
/// method call, each followed by Frame, and State reads the scene back.
/// </summary>
public class Host
{
    public readonly GameManager Game;
    /// <summary>
    /// Frames run so far; Time.time is derived from it at 60 a second.
    /// </summary>
    private int _frames;
    /// <summary>
    /// FixedUpdate steps run so far, counted apart from _frames so that fixed steps average 50 a
    /// second.
    /// </summary>
    private int _fixedSteps;
    /// <summary>
    /// Play count of each effect source at the last State call, so State reports only sounds played
    /// since then.
    /// </summary>
    private readonly Dictionary<AudioSource, int> _heard = new();

    /// <summary>
    /// The engine classes keep static state (scene list, input, time, ad and sign-in), so each host
    /// resets it first; the tests build several hosts in one process.
    /// </summary>
    public Host(bool android)
    {
        GameObject.Scene.Clear();
        Input.Axes.Clear();
        Input.touches = new Touch[0];
        Time.time = 0f;
        Social.Active = null;
        InterstitialAd.Showing = null;
        GameJolt.ScoreServer.SignedInUser = null;
        Application.platform = android ? RuntimePlatform.Android : RuntimePlatform.LinuxPlayer;
        // Tap coordinates given to the tap command are pixels on this 1280 by 720 screen.
        Screen.width = 1280;
        Screen.height = 720;

        var canvas = new GameObject("Canvas");
        var gameOver = Window("Window_GameOver", canvas);
        Button("Button_Restart", gameOver);
        var finalScore = new GameObject("Text_FinalScore", gameOver);
        finalScore.AddComponent<Text>();
        var pause = Window("Window_Pause", canvas);
        var quit = Window("Window_QuitDialogue", canvas);
        quit.SetActive(false);
        var mainMenu = Window("Window_MainMenu", canvas);
        // Index positions refer to this order: 0 Start, 1 Resume, 2 GameJolt_SignIn, 3
        // GameJolt_SignOut; Resume and SignOut start hidden.
        var menuButtons = new[] { "Start", "Resume", "GameJolt_SignIn", "GameJolt_SignOut" }.Select(n => Button(n, mainMenu)).ToList();
        menuButtons[1].SetActive(false);
        menuButtons[3].SetActive(false);
        // Tagged so that a tag search finds both buttons; the boot test expects them hidden except
        // on Android.
        Button("Button_Leaderboard", mainMenu).tag = "AndroidButton";
        Button("Button_Achievements", mainMenu).tag = "AndroidButton";
        var sound = new GameObject("Window_Sound", canvas);
        sound.AddComponent<Animator>();
        // The third argument names the sprite file under Resources/Sprites; without such a file
        // the sprite is null and State shows no name.
        var music = Button("Button_Music", sound, "Settings_Music");
        var general = Button("Button_General", sound, "Settings_General");
        var inGameScore = new GameObject("Window_InGameScore", canvas);
        inGameScore.SetActive(false);
        var screenScore = new GameObject("Text_Score", inGameScore);
        screenScore.AddComponent<Text>().text = "0";
        var screenTime = new GameObject("Text_Time", inGameScore);
        screenTime.AddComponent<Text>().text = "Time: 00:25";
        var timerBar = new GameObject("TimerBar", canvas);
        timerBar.AddComponent<RectTransform>().sizeDelta = new Vector2(800f, 50f);
        timerBar.AddComponent<Image>();
        timerBar.SetActive(false);
        var menu = Button("Button_Menu", canvas, "button_Menu");
        menu.SetActive(false);
        Button("Button_StartGame", mainMenu);
        // Its Awake runs on AddComponent and sets EventSystem.current, which State reads for the
        // selected object.
        new GameObject("EventSystem").AddComponent<EventSystem>();

        var truck = new GameObject("GarbageTruck");
        var left = new GameObject("PickupPosition_Left");
        left.transform.position = new Vector3(-3f, 15f, 0f);
        var right = new GameObject("PickupPosition_Right");
        right.transform.position = new Vector3(3f, 15f, 0f);
        // Built with inScene false, this slice is a template: Behaviours never sees it, so its
        // Start and Update never run and no Awake was called, but Instantiate copies its tag and
        // its WorldSliceController into each clone.
        var slice = new GameObject("WorldSlice", null, false) { tag = "WorldSlice" };
        slice.AddComponent<WorldSliceController>();
        new GameObject("GameJolt").AddComponent<GameJoltController>();

        // AddComponent runs any Awake of GameManager at once, while the fields below are still
        // unset; its Start runs only in the Frame call at the end, after all of them are assigned.
        Game = new GameObject("GameManager").AddComponent<GameManager>();
        Game.ScreenScore = screenScore;
        Game.ScreenTime = screenTime;
        Game.WorldSlice = slice;
        Game.GarbageTruck = truck;
        Game.PickupPositionLeft = left;
        Game.PickupPositionRight = right;
        Game.TimerBar = timerBar;
        Game.ButtonMenu = menu;
        Game.ButtonAudio_Music = music;
        Game.ButtonAudio_General = general;
        Game.WindowInGameScore = inGameScore;
        Game.WindowPause = pause;
        Game.WindowQuitDialogue = quit;
        Game.WindowGameOverDialogue = gameOver;
        Game.WindowMainMenu = mainMenu;
        Game.MainMenuButtons = menuButtons;
        Game.TextFinalScore = finalScore;
        // Empty lists the game fills; the boot test expects WorldSlicelist to hold 12 slices, at
        // positions 0 to 11, after the first frame.
        Game.Positionlist = new List<string>();
        Game.WorldSlicelist = new List<GameObject>();
        Game.Audio_Music = Audio("Audio_Music");
        Game.Audio_Good = Audio("Audio_Good");
        Game.Audio_Bad = Audio("Audio_Bad");
        Game.Audio_UIClick = Audio("Audio_UIClick");
        // This first frame runs Start on every script, including on objects those Starts create.
        Frame();
    }

    /// <summary>
    /// Each window gets an Animation so tests can see whether its animation was played.
    /// </summary>
    private static GameObject Window(string name, GameObject parent)
    {
        var window = new GameObject(name, parent);
        window.AddComponent<Animation>();
        return window;
    }

    private static GameObject Button(string name, GameObject parent, string sprite = "")
    {
        var button = new GameObject(name, parent);
        button.AddComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/" + sprite);
        button.AddComponent<Button>();
        return button;
    }

    private static AudioSource Audio(string name) => new GameObject(name).AddComponent<AudioSource>();

    /// <summary>
    /// A snapshot list, so scripts may add or remove scene objects while a caller loops over it;
    /// objects under an inactive parent are left out.
    /// </summary>
    private static List<MonoBehaviour> Behaviours() =>
        GameObject.Scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

    private static void Each(string message)
    {
        // A script whose object was destroyed earlier in the same pass is skipped because the
        // snapshot predates it; one deactivated during the pass is still called.
        foreach (var b in Behaviours().Where(b => GameObject.Scene.Contains(b.gameObject))) b.Call(message);
    }

    /// <summary>One frame of Unity's player loop: Start for new scripts, the fixed steps due at
    /// 50 a second, then Update, at 60 frames a second of simulated time.</summary>
    public void Frame()
    {
        // Repeats until no unstarted script is left, so objects created by a Start are started in
        // the same frame, before any FixedUpdate or Update.
        for (List<MonoBehaviour> fresh; (fresh = Behaviours().Where(b => !b.started).ToList()).Count > 0;)
        {
            foreach (var b in fresh)
            {
                // Marked before the call, so a Start that throws is not run again.
                b.started = true;
                b.Call("Start");
            }
        }

        // Frame 90, for example, sets Time.time to 1.5 seconds.
        Time.time = ++_frames / 60f;
        Time.deltaTime = 0.02f;
        // Step n is due once n/50 s is at most frames/60 s; comparing n*6 with frames*5 in
        // integers avoids float drift. Frame 1 runs no step, frame 2 runs one, and six frames run
        // five in all.
        for (; (_fixedSteps + 1) * 6 <= _frames * 5; _fixedSteps++) Each("FixedUpdate");
        // Update sees the frame's length, 1/60 s, not the fixed 0.02 s.
        Time.deltaTime = 1f / 60f;
        Each("Update");
    }

    private void Press(string axis, float value)
    {
        // A press is held for exactly one frame and released in the next, so code that reacts to a
        // change from zero sees one press.
        Input.Axes[axis] = value;
        Frame();
        Input.Axes[axis] = 0f;
        Frame();
    }

    /// <summary>Runs one typed command: input, a wait, or the public method a button calls.</summary>
    public void Run(string line)
    {
        var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return;
        switch (w[0])
        {
            case "left": Press("Horizontal", -1f); break;
            case "right": Press("Horizontal", 1f); break;
            case "submit": Press("Submit", 1f); break;
            // Android's back key closes an interstitial that is on screen.
            case "cancel" when InterstitialAd.Showing != null:
                InterstitialAd.Showing.Close();
                Frame();
                break;
            case "cancel": Press("Cancel", 1f); break;
            case "tap":
                // One touch in its Began phase is present for a single frame; the touch list is
                // emptied for the next frame.
                Input.touches = new[] { new Touch { phase = TouchPhase.Began, position = new Vector2(float.Parse(w[1]), float.Parse(w[2])) } };
                Frame();
                Input.touches = new Touch[0];
                Frame();
                break;
            case "wait":
                // Seconds become whole frames, rounded: wait 1.5 runs 90 frames, wait 0.01 runs
                // one, and zero or a negative number runs none.
                for (var i = (int)Math.Round(float.Parse(w[1]) * 60); i > 0; i--) Frame();
                break;
            default:
                // Any other word names a public method declared on a script class itself, not
                // inherited, so Call or GetComponent are not commands; the first active script in
                // scene order that declares it is the target.
                var (target, method) = Behaviours().Select(b => (b, b.GetType().GetMethod(w[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)))
                    .FirstOrDefault(x => x.Item2 != null);
                if (method == null) throw new ArgumentException("unknown command " + w[0]);
                // Each parameter takes the next word: a GameObject parameter gets the first scene
                // object of that name, active or not, and other types are converted from the
                // string, so HandleGameRestart_Click true passes the bool true. Too few words
                // throw; extra words are ignored.
                var args = method.GetParameters().Select((p, i) => p.ParameterType == typeof(GameObject)
                    ? GameObject.Scene.First(g => g.name == w[i + 1])
                    : Convert.ChangeType(w[i + 1], p.ParameterType)).ToArray();
                method.Invoke(target, args);
                // One frame after the call lets scripts react in Update before the state is
                // printed.
                Frame();
                break;
        }
    }

    /// <summary>What a player would see and hear since the last call.</summary>
    public string State()
    {
        var bar = Game.TimerBar.GetComponent<Image>().color;
        // Known colours are named; orange is matched by its exact components, and any other colour
        // prints as its values.
        var colour = bar == Color.green ? "green" : bar == Color.yellow ? "yellow" : bar == Color.red ? "red" : bar == new Color(1f, 0.397f, 0f, 1f) ? "orange" : bar.ToString();
        // Slices are listed by RotPosition, so the first letter is the slice in front of the
        // truck.
        var slices = Game.WorldSlicelist.Select(s => s.GetComponent<WorldSliceController>()).OrderBy(s => s.RotPosition)
            .Select(s => (s.TrashSide == "left" ? "L" : s.TrashSide == "right" ? "R" : "?") + (s.FluffyInHeaven ? "(Fluffy in heaven)" : ""));
        var sources = new[] { Game.Audio_Good, Game.Audio_Bad, Game.Audio_UIClick };
        // Only the three effect sources are checked here; music is reported by whether it is
        // playing.
        var heard = sources.Where(a => a.playCount > _heard.GetValueOrDefault(a)).Select(a => a.gameObject.name + (a.mute ? " (muted)" : "")).ToList();
        foreach (var a in sources) _heard[a] = a.playCount;
        // Lists active objects that have a parent and no Text, which leaves out top-level objects
        // such as the canvas and the truck, and the text labels whose values are printed
        // separately.
        var shown = GameObject.Scene.Where(g => g.activeInHierarchy && g.transform.parent != null && g.GetComponent<Text>() == null).Select(g => g.name);
        return $"score {Game.ScreenScore.GetComponent<Text>().text} | {Game.ScreenTime.GetComponent<Text>().text} | timer bar {Game.TimerBar.GetComponent<RectTransform>().sizeDelta.x} {colour}"
            + $" | music {(Game.Audio_Music.isPlaying ? "on" : "off")} pitch {Game.Audio_Music.pitch:0.00}\n"
            + $"shown: {string.Join(", ", shown)} | settings {(GameObject.Find("Window_Sound").GetComponent<Animator>().GetBool("ShowSettings") ? "open" : "closed")}"
            + $" | selected {EventSystem.current.currentSelectedGameObject?.name ?? "none"}{(InterstitialAd.Showing != null ? " | ad on screen" : "")}\n"
            + $"final score: {Game.TextFinalScore.GetComponent<Text>().text?.Replace("\n", " ")} | sprites: menu {Sprite(Game.ButtonMenu)}, music {Sprite(Game.ButtonAudio_Music)}, sound {Sprite(Game.ButtonAudio_General)}\n"
            + $"truck x {Game.GarbageTruck.transform.position.x:0.00} | slices from position 0: {string.Join(" ", slices)} | heard: {(heard.Count > 0 ? string.Join(", ", heard) : "nothing")}";
    }

    /// <summary>
    /// Null when the button's image has no sprite, as when no file was found.
    /// </summary>
    private static string Sprite(GameObject button) => button.GetComponent<Button>().image.sprite?.name;
}
