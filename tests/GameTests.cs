/*
 * Exercises the game through Host as a player would: each test boots a host, issues the same
 * command words the console takes, and checks GameManager's public objects, the sign-in services'
 * kept data and the prefs file. Helpers read the slice ahead to pick the correct or the wrong
 * side, and seed the engine's random draws where an outcome depends on chance. Tests run one at a
 * time because the engine classes keep static state that each new Host resets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameJolt;
using GoogleMobileAds.Api;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    /// <summary>
    /// A new file name per test instance; xUnit makes a new instance for each test, so each test
    /// starts without saved settings, while two Boot calls in one test share the file as two starts
    /// of the game would.
    /// </summary>
    private readonly string _prefs = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs");

    private Host Boot(bool android = false)
    {
        // Setting the path also drops cached values, so the new host reads the file afresh.
        PlayerPrefs.FilePath = _prefs;
        return new Host(android);
    }

    private Host Started(bool android = false)
    {
        var host = Boot(android);
        // StartGame gets the Button_StartGame object as its argument.
        host.Run("StartGame Button_StartGame");
        return host;
    }

    private static GameObject Obj(string name) => GameObject.Scene.First(g => g.name == name);
    private static string Text(GameObject obj) => obj.GetComponent<Text>().text;
    private static string SpriteOf(GameObject obj) => obj.GetComponent<Button>().image.sprite.name;
    /// <summary>
    /// Single throws unless exactly one slice sits at that position, so a test also fails if
    /// positions ever overlap.
    /// </summary>
    private static WorldSliceController SliceAt(Host host, int position) =>
        host.Game.WorldSlicelist.Select(s => s.GetComponent<WorldSliceController>()).Single(s => s.RotPosition == position);

    // Moves to the side of the trash on the slice ahead, or to the other side, by key or by touch.
    private static void Move(Host host, bool correct = true, bool touch = false)
    {
        // With correct true, left means the trash on the slice at position 1 is on the left; with
        // false, the other side is chosen. Taps at x 100 and 1200 fall in the left and right parts
        // of the 1280-pixel screen, at y 100, away from the top strip where taps do not steer.
        var left = (SliceAt(host, 1).TrashSide == "left") == correct;
        host.Run(touch ? (left ? "tap 100 100" : "tap 1200 100") : left ? "left" : "right");
    }

    private static void Moves(Host host, int count)
    {
        for (var i = 0; i < count; i++) Move(host);
    }

    // Seeds the engine's Random so that its next Range(0, 10) draw is above 2, or not.
    private static void SeedAdDraw(bool above2)
    {
        // The engine's seed setter replaces its generator with new System.Random(seed), so a fresh
        // generator's first Next(0, 10) is the game's next Range(0, 10) draw, provided no other
        // draw comes first.
        var seed = Enumerable.Range(0, 100).First(s => new System.Random(s).Next(0, 10) > 2 == above2);
        UnityEngine.Random.seed = seed;
    }

    [Fact]
    public void Boot_HidesWindowsLoadsDefaultsAndOpensPaused()
    {
        var host = Boot();
        // On a Linux boot the Android-only buttons and both dialogue windows start hidden.
        Assert.False(Obj("Button_Leaderboard").activeSelf);
        Assert.False(Obj("Window_Pause").activeSelf);
        Assert.False(Obj("Window_GameOver").activeSelf);
        Assert.True(host.Game.Audio_Music.isPlaying);
        Assert.Equal(12, host.Game.WorldSlicelist.Count);
        Assert.Equal(Enumerable.Range(0, 12), host.Game.WorldSlicelist.Select(s => s.GetComponent<WorldSliceController>().RotPosition));
        host.Run("wait 1");
        // Without StartGame the countdown does not run, so a second later it still shows 00:25.
        Assert.Equal("Time: 00:25", Text(host.Game.ScreenTime));
        // Both sound settings are saved with their defaults, 1, at boot.
        Assert.Contains("SoundEnabled=1", File.ReadAllText(_prefs));
        Assert.Contains("GeneralSoundEnabled=1", File.ReadAllText(_prefs));

        var android = Boot(android: true);
        Assert.True(Obj("Button_Leaderboard").activeSelf);
        // The main menu's animation starts between 1.9 and 2.1 seconds after boot: not after 114
        // more frames, yes after 126.
        android.Run("wait 1.9");
        Assert.False(android.Game.WindowMainMenu.GetComponent<Animation>().isPlaying);
        android.Run("wait 0.2");
        Assert.True(android.Game.WindowMainMenu.GetComponent<Animation>().isPlaying);
    }

    [Fact]
    public void StartGame_ShowsTheRoundAndRunsTheCountdown()
    {
        var host = Started();
        Assert.False(Obj("Button_StartGame").activeSelf);
        Assert.False(Obj("Start").activeSelf);
        Assert.True(Obj("Resume").activeSelf);
        Assert.True(host.Game.TimerBar.activeSelf && host.Game.ButtonMenu.activeSelf && host.Game.WindowInGameScore.activeSelf);
        host.Run("wait 1");
        // Sixty frames after the start the countdown shows one second less.
        Assert.Equal("Time: 00:24", Text(host.Game.ScreenTime));
    }

    [Fact]
    public void Steer_ByKeyAndTouch_EasesTheTruckToThePickupPosition()
    {
        var host = Started();
        foreach (var touch in new[] { false, true })
        {
            var left = SliceAt(host, 1).TrashSide == "left";
            Move(host, touch: touch);
            host.Run("wait 1");
            var target = left ? host.Game.PickupPositionLeft : host.Game.PickupPositionRight;
            // Compared to two decimal places; one second is enough for the easing to reach the
            // pickup point.
            Assert.Equal(target.transform.position.x, host.Game.GarbageTruck.transform.position.x, 2);
        }
        // One key move and one tap move, both correct, give 2.
        Assert.Equal("2", Text(host.Game.ScreenScore));
    }

    [Fact]
    public void Steer_HeldKeyMovesOnceAndTopStripAndCentreLineDoNotSteer()
    {
        var host = Started();
        // Holding the axis for 30 frames counts as a single move, as the score of 1 below proves.
        Input.Axes["Horizontal"] = SliceAt(host, 1).TrashSide == "left" ? -1f : 1f;
        host.Run("wait 0.5");
        Input.Axes["Horizontal"] = 0f;
        // A tap near the top (y 600 of 720) and one on the centre line (x 640 of 1280) change
        // nothing: the score stays 1 and no wrong move ends the round.
        host.Run("tap 100 600");
        host.Run("tap 640 100");
        Assert.Equal("1", Text(host.Game.ScreenScore));
        Assert.False(host.Game.WindowGameOverDialogue.activeSelf);
    }

    [Fact]
    public void Collect_ScoresAddsTimeBonusAndRotatesTheWorld()
    {
        var host = Started();
        var ahead = SliceAt(host, 1);
        var front = SliceAt(host, 0);
        Move(host);
        Assert.Equal("1", Text(host.Game.ScreenScore));
        // The correct move adds a second: 00:25 becomes 00:26 within the move's two frames.
        Assert.Equal("Time: 00:26", Text(host.Game.ScreenTime));
        Assert.Equal(1, host.Game.Audio_Good.playCount);
        // The world turns one step: the slice ahead comes to 0 and the one in front wraps to 11.
        Assert.Equal(0, ahead.RotPosition);
        Assert.Equal(11, front.RotPosition);
    }

    [Fact]
    public void Positionlist_HoldsTheSideOfEachSliceAsItReachesPositionZero()
    {
        var host = Started();
        for (var k = 0; k < 30; k++)
        {
            var ahead = SliceAt(host, 1);
            Move(host);
            // Entry k is the side of the slice that was ahead before move k, so the list's first
            // entry belongs to the slice at position 1 at the start.
            Assert.Equal(ahead.TrashSide, host.Game.Positionlist[k]);
        }
        Assert.Equal("30", Text(host.Game.ScreenScore));
    }

    [Fact]
    public void WrongMove_EndsTheRoundAndOpensGameOverAfterTheDelay()
    {
        var host = Started();
        Move(host);
        Move(host, correct: false);
        // The final score shows at once, with a line break inside the text.
        Assert.Equal("Your Score was \n1 !", Text(host.Game.TextFinalScore));
        Assert.True(SliceAt(host, 0).FluffyInHeaven);
        Assert.Equal(1, host.Game.Audio_Bad.playCount);
        // The game-over window opens between 2.7 and 2.9 seconds after the wrong move.
        host.Run("wait 2.7");
        Assert.False(host.Game.WindowGameOverDialogue.activeSelf);
        host.Run("wait 0.2");
        Assert.True(host.Game.WindowGameOverDialogue.activeSelf);
        Assert.Equal("Button_Restart", EventSystem.current.currentSelectedGameObject.name);
    }

    [Fact]
    public void WrongMove_TapSkipsTheDelayOnlyBelow475()
    {
        var host = Started();
        // A tap at y 100 in the first frames after a wrong move by touch does not open the window,
        // but one 0.1 s later does, skipping the rest of the delay.
        Move(host, correct: false, touch: true);
        host.Run("tap 100 100");
        Assert.False(host.Game.WindowGameOverDialogue.activeSelf);
        host.Run("wait 0.1");
        host.Run("tap 100 100");
        Assert.True(host.Game.WindowGameOverDialogue.activeSelf);
    }

    [Fact]
    public void Countdown_ShowsTimeBarColourAndPitchThenEndsTheRound()
    {
        var host = Started();
        (float wait, string time, float width, Color colour)[] steps =
        {
            (8f, "00:17", 544f, Color.green), (1f, "00:16", 512f, Color.yellow),
            (4f, "00:12", 384f, new Color(1f, 0.397f, 0f, 1f)), (4f, "00:08", 256f, Color.red),
        };
        // Each step waits, then checks time left, bar width and colour. The width is 800 scaled by
        // time left over 25, so 17 s gives 800 × 17 / 25 = 544 and 8 s gives 256; the colour is
        // green at 17 s, yellow at 16, orange at 12 and red at 8.
        foreach (var (wait, time, width, colour) in steps)
        {
            host.Run("wait " + wait);
            Assert.Equal("Time: " + time, Text(host.Game.ScreenTime));
            Assert.Equal(width, host.Game.TimerBar.GetComponent<RectTransform>().sizeDelta.x);
            Assert.Equal(colour, host.Game.TimerBar.GetComponent<Image>().color);
        }
        // With 8 s left the music plays faster, at pitch 1.17.
        Assert.Equal(1.17f, host.Game.Audio_Music.pitch, 3);
        // Eight more seconds run the countdown out: the round ends with score 0 and the pitch is
        // back to 1.
        host.Run("wait 8");
        Assert.True(host.Game.WindowGameOverDialogue.activeSelf);
        Assert.Equal("Your Score was \n0 !", Text(host.Game.TextFinalScore));
        Assert.Equal(1f, host.Game.Audio_Music.pitch);
    }

    [Fact]
    public void Menu_PausesAndResumesFromTheShownWholeSeconds()
    {
        var host = Started();
        // Hides the main menu so that HandleMenu below opens it as a pause.
        host.Run("ToggleMainMenu false");
        host.Run("wait 1.5");
        host.Run("HandleMenu");
        Assert.True(host.Game.WindowMainMenu.activeSelf);
        Assert.Equal("button_Play", SpriteOf(host.Game.ButtonMenu));
        host.Run("wait 3");
        // Paused for 3 s, the countdown still shows 00:24.
        Assert.Equal("Time: 00:24", Text(host.Game.ScreenTime));
        host.Run("HandleMenu");
        Assert.False(host.Game.WindowMainMenu.activeSelf);
        Assert.Equal("button_Menu", SpriteOf(host.Game.ButtonMenu));
        // On resume the countdown counts from the whole 24 seconds it showed, not from the 1.5 s
        // actually spent, so 00:23 appears only after a further full second, between 0.9 and 1.1
        // s.
        host.Run("wait 0.9");
        Assert.Equal("Time: 00:24", Text(host.Game.ScreenTime));
        host.Run("wait 0.2");
        Assert.Equal("Time: 00:23", Text(host.Game.ScreenTime));
    }

    [Fact]
    public void Restart_StartsANewRound()
    {
        var host = Started();
        Moves(host, 2);
        Move(host, correct: false);
        // The bool argument reaches HandleGameRestart_Click through the host's string conversion.
        host.Run("HandleGameRestart_Click true");
        Assert.Equal("0", Text(host.Game.ScreenScore));
        Assert.False(host.Game.WindowGameOverDialogue.activeSelf);
        host.Run("wait 1");
        Assert.Equal("Time: 00:24", Text(host.Game.ScreenTime));
    }

    [Fact]
    public void Restart_OnAndroidShowsTheAdAfterARoundOf30AndStartsTheRoundWhenItCloses()
    {
        var host = Started(android: true);
        Moves(host, 30);
        Move(host, correct: false);
        // Seeded so that the next Range(0, 10) draw is above 2; score 30 and Android are the other
        // conditions met here.
        SeedAdDraw(above2: true);
        host.Run("HandleGameRestart_Click true");
        Assert.NotNull(InterstitialAd.Showing);
        // While the ad is on screen the round has not restarted, so the old score still shows.
        Assert.Equal("30", Text(host.Game.ScreenScore));
        // On Android cancel closes the ad, and closing it starts the new round.
        host.Run("cancel");
        Assert.Null(InterstitialAd.Showing);
        Assert.Equal("0", Text(host.Game.ScreenScore));
        host.Run("wait 1");
        Assert.Equal("Time: 00:24", Text(host.Game.ScreenTime));
        Moves(host, 30);
        Move(host, correct: false);
        // A second qualifying round shows an ad again, so the closed one does not block later ads.
        SeedAdDraw(above2: true);
        host.Run("HandleGameRestart_Click true");
        Assert.NotNull(InterstitialAd.Showing);
    }

    /// <summary>
    /// Each row fails one condition of the previous test: score 29, a draw of 2 or less, or ten
    /// IncrementAdDisable calls; the restart then goes straight to a new round.
    /// </summary>
    [Theory]
    [InlineData(29, true, 0)]
    [InlineData(30, false, 0)]
    [InlineData(30, true, 10)]
    public void Restart_ShowsNoAdUnlessEveryConditionHolds(int score, bool drawAbove2, int adDisableCalls)
    {
        var host = Started(android: true);
        Moves(host, score);
        Move(host, correct: false);
        for (var i = 0; i < adDisableCalls; i++) host.Run("IncrementAdDisable");
        SeedAdDraw(drawAbove2);
        host.Run("HandleGameRestart_Click true");
        Assert.Null(InterstitialAd.Showing);
        Assert.Equal("0", Text(host.Game.ScreenScore));
    }

    [Fact]
    public void MusicSetting_TogglesAndIsRestoredOnTheNextStart()
    {
        var host = Boot();
        host.Run("ToggleSound_Music");
        Assert.False(host.Game.Audio_Music.isPlaying);
        Assert.Equal("Settings_Music_Disabled", SpriteOf(host.Game.ButtonAudio_Music));
        var second = Boot();
        Assert.False(second.Game.Audio_Music.isPlaying);
        Assert.Equal("Settings_Music_Disabled", SpriteOf(second.Game.ButtonAudio_Music));
        second.Run("ToggleSound_Music");
        Assert.True(second.Game.Audio_Music.isPlaying);
        Assert.Equal("Settings_Music", SpriteOf(second.Game.ButtonAudio_Music));
        Assert.True(Boot().Game.Audio_Music.isPlaying);
    }

    [Fact]
    public void SoundSetting_TogglesAndIsRestoredOnTheNextStart()
    {
        var host = Boot();
        host.Run("ToggleSound_General");
        Assert.True(host.Game.Audio_Good.mute && host.Game.Audio_Bad.mute && host.Game.Audio_UIClick.mute);
        Assert.Equal("Settings_General_Disabled", SpriteOf(host.Game.ButtonAudio_General));
        var second = Boot();
        Assert.True(second.Game.Audio_Good.mute && second.Game.Audio_Bad.mute && second.Game.Audio_UIClick.mute);
        second.Run("ToggleSound_General");
        Assert.False(second.Game.Audio_Good.mute || second.Game.Audio_Bad.mute || second.Game.Audio_UIClick.mute);
        Assert.Equal("Settings_General", SpriteOf(second.Game.ButtonAudio_General));
    }

    [Fact]
    public void SoundSetting_StoredValueOtherThan0Or1ChangesNothing()
    {
        // A stored 2 is neither on nor off: toggling leaves the sound unmuted, the sprite
        // unchanged and the saved 2 in place.
        File.WriteAllText(_prefs, "SoundEnabled=1\nGeneralSoundEnabled=2\n");
        var host = Boot();
        host.Run("ToggleSound_General");
        Assert.False(host.Game.Audio_Good.mute);
        Assert.Equal("Settings_General", SpriteOf(host.Game.ButtonAudio_General));
        Assert.Contains("GeneralSoundEnabled=2", File.ReadAllText(_prefs));
    }

    [Fact]
    public void SettingsPanel_ShowsAndHidesThroughTheAnimator()
    {
        var host = Boot();
        var animator = Obj("Window_Sound").GetComponent<Animator>();
        host.Run("ToggleSettingsMenu");
        Assert.True(animator.GetBool("ShowSettings"));
        host.Run("ToggleSettingsMenu");
        Assert.False(animator.GetBool("ShowSettings"));
    }

    [Fact]
    public void QuitDialogue_ShowsAndHidesWithTheMenuButtonAndQuitSignsOut()
    {
        var host = Started(android: true);
        // The bool argument shows or hides the dialogue; the menu button is hidden while it shows.
        host.Run("ToggleQuitDialogue true");
        Assert.True(host.Game.WindowQuitDialogue.activeSelf);
        Assert.False(host.Game.ButtonMenu.activeSelf);
        host.Run("ToggleQuitDialogue false");
        Assert.False(host.Game.WindowQuitDialogue.activeSelf);
        Assert.True(host.Game.ButtonMenu.activeSelf);
        host.Run("QuitGame");
        // QuitGame signs out of Play Games.
        Assert.False(PlayGamesPlatform.Instance.authenticated);
    }

    [Fact]
    public void PlayGames_SignsInShowsTheScreensAndReportsTheRound()
    {
        // The Play Games service prints its screens, so output is captured to check them.
        var output = new StringWriter();
        var stdout = Console.Out;
        Console.SetOut(output);
        var host = Started(android: true);
        Assert.True(PlayGamesPlatform.Instance.authenticated);
        Moves(host, 12);
        Move(host, correct: false);
        host.Run("ShowLeaderboard");
        host.Run("ShowAchievements");
        Console.SetOut(stdout);
        // Signed in to Play Games, the final score text shows the player's name instead of Your
        // Score was.
        Assert.Equal(Environment.UserName + "\n12 !", Text(host.Game.TextFinalScore));
        Assert.Contains("leaderboard YOUR_LEADERBOARD_ID: 12", output.ToString());
        Assert.Contains("YOUR_ACHIEVEMENT_ID_BEGINNER_DUMPER 100%", output.ToString());
        var steps = PlayGamesPlatform.Instance.Steps;
        // Each of these four achievements got one step per collected piece, 12 in all.
        foreach (var id in new[] { "PART_TIME_DUMPER", "JUNIOR_DUMPER", "SENIOR_DUMPER", "DUMPING_SUPERVISOR" })
            Assert.Equal(12, steps["YOUR_ACHIEVEMENT_ID_" + id]);
        // The wrong move that ended the round gave one step.
        Assert.Equal(1, steps["YOUR_ACHIEVEMENT_ID_TAKER_OF_SOULS"]);

        var timeout = Started(android: true);
        // A round that ends by the countdown instead (26 s exceeds the 25 s countdown) gives no
        // such step.
        timeout.Run("wait 26");
        Assert.True(timeout.Game.WindowGameOverDialogue.activeSelf);
        Assert.Equal(0, PlayGamesPlatform.Instance.Steps.GetValueOrDefault("YOUR_ACHIEVEMENT_ID_TAKER_OF_SOULS"));
    }

    [Fact]
    public void PlayGames_AchievementsAreReportedAtTheirThresholds()
    {
        var host = Boot(android: true);
        // A seed whose draws give the ten slices ahead trash on one side.
        UnityEngine.Random.seed = Enumerable.Range(0, int.MaxValue).First(s =>
        {
            var random = new System.Random(s);
            random.Next(0, 2);
            var side = random.Next(0, 2);
            return Enumerable.Range(0, 9).All(_ => random.Next(0, 2) == side);
        });
        host.Run("StartGame Button_StartGame");
        host.Run("wait 1");
        var progress = PlayGamesPlatform.Instance.Progress;
        (int moves, string id)[] tiers =
        {
            (4, "RAPID_DUMPER"), (5, "DUMPSTER_DJVU"), (10, "EXTREME_DUMPSTER_DJVU"), (10, "BEGINNER_DUMPER"),
            (50, "NOVICE_DUMPER"), (100, "ADVANCED_DUMPER"), (150, "EXPERT_DUMPER"), (200, "MASTER_DUMPER"),
        };
        // After each of 200 correct moves, each achievement's progress is present exactly from its
        // threshold on: RAPID_DUMPER first at move 4, MASTER_DUMPER only at 200.
        for (var moves = 1; moves <= 200; moves++)
        {
            Move(host);
            foreach (var (at, id) in tiers)
                Assert.Equal(moves >= at, progress.ContainsKey("YOUR_ACHIEVEMENT_ID_" + id));
        }
    }

    [Fact]
    public void GameJolt_SignInSwapsTheButtonsAndTheScoreGoesUnderTheUser()
    {
        var host = Started();
        // Signing in hides the sign-in button and shows sign-out.
        host.Run("SignIn");
        Assert.False(Obj("GameJolt_SignIn").activeSelf);
        Assert.True(Obj("GameJolt_SignOut").activeSelf);
        Moves(host, 2);
        Move(host, correct: false);
        // The ended round's score is kept under the signed-in user's name.
        Assert.Equal(Environment.UserName + ": 2", ScoreServer.Scores[^1]);
        host.Run("SignOut");
        Assert.True(Obj("GameJolt_SignIn").activeSelf);
        Assert.False(Obj("GameJolt_SignOut").activeSelf);
        host.Run("HandleGameRestart_Click true");
        Move(host, correct: false);
        // After sign-out, a round of 0 is kept under the guest name.
        Assert.Equal("Guest: 0", ScoreServer.Scores[^1]);
    }

    [Fact]
    public void Gamepad_SubmitEntersTheSelectedObjectAndHeldCancelBlocksMoves()
    {
        var host = Started();
        // Selects the music button directly, as gamepad navigation would.
        EventSystem.current.SetSelectedGameObject(Obj("Button_Music"));
        host.Run("submit");
        // Submit sends a pointer-enter event to the selected object.
        Assert.True(Obj("Button_Music").GetComponent<Button>().isPointerInside);
        Input.Axes["Cancel"] = 1f;
        // While Cancel is held, a correct move does nothing; once released, the same move scores.
        Move(host);
        Assert.Equal("0", Text(host.Game.ScreenScore));
        Input.Axes["Cancel"] = 0f;
        Move(host);
        Assert.Equal("1", Text(host.Game.ScreenScore));
    }
}
