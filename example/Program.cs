// The host's part, which Unity's player does for the scene: builds the timer's objects, calls
// Start once and Update about 30 times a second, hands the actions typed on standard input to the
// controls' handlers and prints the screen after each frame that changed it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        // The scene is built and Timer's Start has run before the first frame is taken or drawn.
        Timer timer = StartScene();
        bool running = true;
        // The exit action ends up raising quitting, as ExitEndsThePlayer checks; the flag then
        // stops the loop once the current frame has been drawn.
        Application.quitting += () => running = false;

        var actions = new ConcurrentQueue<string>();
        // Console.ReadLine blocks, so input is read on its own thread and handed over through a
        // thread-safe queue; as a background thread it does not keep the process alive once Main
        // returns. When standard input ends, ReadLine gives null and one last exit action is
        // queued, so closing the input closes the player.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) actions.Enqueue(line);
            actions.Enqueue("exit");
        }) { IsBackground = true }.Start();

        string shown = null;
        while (running)
        {
            // At most one action is taken per frame; with the queue empty, action stays null and
            // Frame only runs Update. Actions typed faster than that wait for later frames.
            actions.TryDequeue(out string action);
            Frame(timer, action);
            string screen = Draw(timer);
            // The assignment inside the call records what was printed, so an unchanged screen is
            // not printed again.
            if (screen != shown) Console.WriteLine(shown = screen);
            // 33 ms of sleep plus the frame's own work gives a little under 30 frames a second.
            Thread.Sleep(33);
        }
    }

    /// <summary>
    /// Builds the objects of the timer's scene, wired as the scene wires them, and starts the Timer.
    /// </summary>
    public static Timer StartScene()
    {
        Transform canvas = new GameObject("Canvas").transform;
        var timer = Make("Timer", canvas).AddComponent<Timer>();
        // Four digits, LED0 to LED3; Draw shows them as the first two, a colon, then the last two.
        timer.leds = Enumerable.Range(0, 4).Select(i => Make("LED" + i, canvas).AddComponent<LEDNumberView>()).ToArray();
        foreach (LEDNumberView led in timer.leds)
        {
            // Children named a to g in that order, so segments[i] is segment 'a' + i, the index
            // that Draw reads back with s - 'a'.
            led.segments = "abcdefg".Select(s => Make(s.ToString(), led.transform)).ToArray();
        }

        timer.playBtn = Make("Play", canvas).AddComponent<Button>();
        timer.imgResume = Make("Resume", timer.playBtn.transform);
        timer.imgPause = Make("Pause", timer.playBtn.transform);

        timer.input = Make("Time", canvas).AddComponent<InputField>();
        var placeholder = Make("Placeholder", timer.input.transform).AddComponent<Text>();
        placeholder.text = "3:00";
        timer.input.placeholder = placeholder;

        timer.transTimePresetRoot = Make("Presets", canvas).transform;
        timer.transTimePresetAddBtn = Make("Add", timer.transTimePresetRoot).transform;
        // The template preset is made without a parent, outside the Presets row.
        var preset = Make("TimePreset", null).AddComponent<TimePreset>();
        preset.text = Make("Label", preset.transform).AddComponent<Text>();
        preset.btnApply = Make("Apply", preset.transform).AddComponent<Button>();
        preset.btnSave = Make("Save", preset.transform).AddComponent<Button>();
        Make("Delete", preset.transform).AddComponent<Button>();
        timer.timePresetObj = preset.gameObject;

        timer.audio1min = Make("chime", canvas).AddComponent<AudioSource>();
        timer.audio5sec = Make("beep", canvas).AddComponent<AudioSource>();

        // Called last, after every field of the Timer has been assigned.
        Call(timer, "Start");
        return timer;
    }

    /// <summary>
    /// One frame: hands the user's action, if any, to the control it is on, then calls Update.
    /// </summary>
    public static void Frame(Timer timer, string action)
    {
        // Splits at the first space only: "type 1:30" gives type and 1:30, a bare "type" gives an
        // empty argument, and a null action becomes an empty word that no case matches.
        string[] words = (action ?? "").Trim().Split(' ', 2);
        string arg = words.Length > 1 ? words[1] : "";
        // The preset an action names is the visible child of the preset row whose presetNumber
        // prints as the argument, so "save 2" picks preset number 2; the Add button has no
        // TimePreset and is skipped, and no match leaves preset null.
        TimePreset preset = words.Length < 2 ? null : Shown(timer.transTimePresetRoot)
            .Select(t => t.GetComponent<TimePreset>()).FirstOrDefault(p => p != null && p.presetNumber.ToString() == arg);
        // The when guards drop an action on a hidden or disabled control, or on a preset number
        // not shown, like a click that cannot land; that frame then only runs Update.
        switch (words[0])
        {
            case "type" when timer.input.gameObject.activeInHierarchy:
                // The field's text is set before the handler runs, so the handler sees the new
                // text both in its argument and in the field.
                timer.input.text = arg;
                timer.OnInputChanged(arg);
                break;
            case "play" when timer.playBtn.gameObject.activeInHierarchy && timer.playBtn.interactable:
                timer.OnClickedPlay();
                break;
            case "stop":
                timer.OnClickedStop();
                break;
            case "exit":
                timer.OnClickedExit();
                break;
            case "add" when timer.transTimePresetAddBtn.gameObject.activeInHierarchy:
                timer.OnClickTimePresetAdd();
                break;
            case "apply" when preset != null:
                preset.OnClickApply();
                break;
            case "save" when preset != null:
                preset.OnClickSave();
                break;
            case "delete" when preset != null:
                preset.OnClickDelete();
                break;
            case "space":
                // Keys last one frame: set here, read through Input.GetKeyDown during Timer's
                // Update, and cleared right after that Update.
                Input.keyDown = KeyCode.Space;
                break;
            case "enter":
                Input.keyDown = KeyCode.Return;
                break;
        }
        Call(timer, "Update");
        Input.keyDown = null;
    }

    /// <summary>
    /// What the screen shows: the LEDs, the play button, the time field, the preset row, the window.
    /// </summary>
    public static string Draw(Timer timer)
    {
        var screen = new StringBuilder();
        foreach (string row in new[] { " a ", "fgb", "edc" })
        {
            // Each digit is a 3x3 block drawn row by row; a letter in the row pattern is drawn
            // only if that segment is active, a, d and g as '_' and the rest as '|'. For an 8, row
            // "fgb" gives "|_|" and row " a " gives " _ ".
            string[] digits = timer.leds.Select(led => string.Concat(row.Select(s =>
                s != ' ' && led.segments[s - 'a'].activeSelf ? ("adg".Contains(s) ? '_' : '|') : ' '))).ToArray();
            // The colon between the two pairs is a dot in the middle and bottom rows and a space
            // in the top row.
            screen.AppendLine($"{digits[0]} {digits[1]} {(row == " a " ? ' ' : '.')} {digits[2]} {digits[3]}");
        }
        screen.AppendLine("play button: " + (timer.imgResume.activeSelf ? "[resume]" : "") + (timer.imgPause.activeSelf ? "[pause]" : "")
            + (timer.playBtn.interactable ? "" : " (disabled)"));
        if (timer.input.gameObject.activeInHierarchy)
        {
            // An empty field shows the placeholder's text, cast back to the Text that StartScene
            // made for it.
            screen.AppendLine("time: " + (string.IsNullOrEmpty(timer.input.text)
                ? ((Text)timer.input.placeholder).text + " (placeholder)" : timer.input.text));
        }
        // Lists the preset row's visible children in sibling order, the Add button as [+] and
        // every other child by its TimePreset label.
        screen.AppendLine("presets:" + string.Concat(Shown(timer.transTimePresetRoot).Select(t =>
            t == timer.transTimePresetAddBtn ? " [+]" : Label(t.GetComponent<TimePreset>()))));
        screen.Append($"window: {Screen.width}x{Screen.height} {Screen.fullScreenMode}");
        return screen.ToString();
    }

    private static string Label(TimePreset preset)
    {
        return $" [{preset.presetNumber}: {preset.text.text}]";
    }

    private static IEnumerable<Transform> Shown(Transform row)
    {
        // Children in sibling order, keeping only those that are active along with all their
        // parents.
        return Enumerable.Range(0, row.childCount).Select(row.GetChild).Where(t => t.gameObject.activeInHierarchy);
    }

    private static GameObject Make(string name, Transform parent)
    {
        var obj = new GameObject(name);
        obj.transform.SetParent(parent);
        return obj;
    }

    // Unity calls Start and Update by name.
    private static void Call(Timer timer, string message)
    {
        // Only non-public instance methods are looked up, so Start and Update must be declared
        // that way on Timer; otherwise GetMethod gives null and the call throws
        // NullReferenceException.
        typeof(Timer).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(timer, null);
    }
}
