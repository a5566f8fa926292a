/*
 * Drives a fresh timer scene through the same Program.StartScene, Frame and Draw that the console
 * host uses, checking one behaviour per fact. The constructor runs before each fact. It wipes the
 * saved presets, captures console output in speaker so that the stub's sounds can be read back,
 * and builds the scene. Run feeds one typed action and then idle frames for a span of real time.
 * The checks read the LEDs back as digits, along with Draw's presets line, the captured output and
 * the stub's Screen and PlayerPrefs.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

// The engine stand-in's state is static, so the tests stay in this one class and run one by one.
public class TimerTests
{
    // Segments a to g that 0 to 9 light.
    private static readonly string[] Digits =
        { "1111110", "0110000", "1101101", "1111001", "0110011", "1011011", "1011111", "1110000", "1111111", "1111011" };

    private readonly StringWriter speaker = new StringWriter();
    private Timer timer;

    public TimerTests()
    {
        // Cleared first because Start reads presets back from PlayerPrefs, as the restart in
        // PresetsAddApplySaveDeleteAndRestore shows; presets left by an earlier fact would change
        // the preset row.
        PlayerPrefs.DeleteAll();
        Console.SetOut(speaker);
        timer = Program.StartScene();
    }

    /// <summary>
    /// Reads each LED's segments as a 0/1 string, finds the digit it draws in Digits, and puts a
    /// colon after the first two, so LEDs showing 0, 1, 3, 0 give "01:30"; a pattern that is no
    /// digit reads as -1.
    /// </summary>
    private string Leds() => string.Concat(timer.leds.Select(led =>
        Array.IndexOf(Digits, string.Concat(led.segments.Select(s => s.activeSelf ? 1 : 0))))).Insert(2, ":");

    /// <summary>
    /// The single line of the drawn screen that lists the presets.
    /// </summary>
    private string Presets() => Program.Draw(timer).Split('\n').Single(line => line.StartsWith("presets:"));

    // One frame with the action, then frames with none for the given real seconds.
    private void Run(string action, double seconds = 0)
    {
        Program.Frame(timer, action);
        // Idle frames run about every 10 ms until Time's clock passes the end; with the default 0
        // seconds the condition fails at once, and only the action's frame runs.
        for (float end = Time.realtimeSinceStartup + (float)seconds; Time.realtimeSinceStartup < end; Thread.Sleep(10))
        {
            Program.Frame(timer, null);
        }
    }

    [Fact]
    public void TypedTimeShowsOnLedsAndGatesPlay()
    {
        foreach (string text in new[] { "90", "1:30" })
        {
            Run("type " + text);
            // "90" and "1:30" both show as 01:30.
            Assert.Equal("01:30", Leds());
            Assert.True(timer.playBtn.interactable);
        }
        foreach (string text in new[] { "abc", "1:75", "6000", "-5" })
        {
            Run("type " + text);
            Assert.False(timer.playBtn.interactable, text);
        }
        // An empty field falls back to the 3:00 placeholder.
        Run("type");
        Assert.Equal("03:00", Leds());
        Assert.True(timer.playBtn.interactable);
    }

    [Fact]
    public void PlayPausesAndResumesByButtonAndSpace()
    {
        Run("type 10");
        Run("add");
        // Half a second into a 10 s count the display reads 00:09; while playing, the field is
        // hidden and the preset row shows nothing, not even [+].
        Run("play", 0.5);
        Assert.Equal("00:09", Leds());
        Assert.False(timer.input.gameObject.activeInHierarchy);
        Assert.Equal("presets:", Presets());
        // Space pauses, so 0.7 s later the display has not moved; play then resumes, and space
        // pauses again.
        Run("space", 0.7);
        Assert.Equal("00:09", Leds());
        Run("play", 0.7);
        Assert.Equal("00:08", Leds());
        Run("space", 0.3);
        Assert.Equal("00:08", Leds());
    }

    [Fact]
    public void CountdownEndsWithBeepAtOneAndChimeAtZero()
    {
        // 1.5 s, so that the first frame is in second 1 even when no time has passed since play.
        Run("type 1.5");
        Run("play", 2);
        // The beep comes before the chime; afterwards the display stays at 00:01 and Play is
        // enabled again, showing resume.
        Assert.Equal("sound: beep\nsound: chime\n", speaker.ToString());
        Assert.Equal("00:01", Leds());
        Assert.True(timer.playBtn.interactable);
        Assert.True(timer.imgResume.activeSelf);
    }

    [Fact]
    public void StopGoesBackToTheTypedTime()
    {
        Run("type 5");
        Run("add");
        Run("play", 1.2);
        Run("stop");
        Assert.Equal("00:05", Leds());
        Assert.True(timer.input.gameObject.activeInHierarchy);
        // Stop restores the typed 5 seconds and brings back the field and the preset row, with the
        // preset added before play.
        Assert.Equal("presets: [1: 0:05] [+]", Presets());
    }

    [Fact]
    public void PresetsAddApplySaveDeleteAndRestore()
    {
        Run("type 1:05");
        Run("add");
        Run("type 2:00");
        Run("add");
        Run("apply 1");
        Assert.Equal("1:05", timer.input.text);
        Assert.Equal("01:05", Leds());
        // After "type 0", saving preset 1 leaves it at 1:05, while "type 30" saves 0:30 into
        // preset 2.
        Run("type 0");
        Run("save 1");
        Run("type 30");
        Run("save 2");
        Assert.Equal("presets: [1: 1:05] [2: 0:30] [+]", Presets());
        // Deleting preset 1 renumbers the rest: the old preset 2 becomes number 1 in the row and
        // in PlayerPrefs, and the key preset2 is gone.
        Run("delete 1");
        Assert.Equal("presets: [1: 0:30] [+]", Presets());
        Assert.Equal(30, PlayerPrefs.GetInt("preset1", 0));
        Assert.Equal(0, PlayerPrefs.GetInt("preset2", 0));

        // Each add takes the field's 30 s; at five presets the [+] button is no longer shown.
        for (int i = 0; i < 5; i++) Run("add");
        string five = "presets: [1: 0:30] [2: 0:30] [3: 0:30] [4: 0:30] [5: 0:30]";
        Assert.Equal(five, Presets());
        // A new scene reads the five presets back from PlayerPrefs.
        timer = Program.StartScene();
        Assert.Equal(five, Presets());
    }

    [Fact]
    public void ReturnTogglesFullScreen()
    {
        (int, int) window = (Screen.width, Screen.height);
        // Return switches to a full-screen window at the display's resolution; the second Return
        // restores the window size saved above.
        Run("enter");
        Assert.Equal((Screen.currentResolution.width, Screen.currentResolution.height, FullScreenMode.FullScreenWindow),
            (Screen.width, Screen.height, Screen.fullScreenMode));
        Run("enter");
        Assert.Equal((window, FullScreenMode.Windowed), ((Screen.width, Screen.height), Screen.fullScreenMode));
    }

    [Fact]
    public void ExitEndsThePlayer()
    {
        bool quit = false;
        Application.quitting += () => quit = true;
        Run("exit");
        Assert.True(quit);
    }
}
