using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum State
{
    None,

    Stop,
    Play,
    Pause
}

public class Timer : MonoBehaviour
{
    public const string PP_TimePresetPrefix = "preset";
    private const int MaxTimePresetCount = 5;

    public LEDNumberView[] leds;

    public Button playBtn;
    public GameObject imgResume;
    public GameObject imgPause;

    public InputField input;

    public Transform transTimePresetRoot;
    public GameObject timePresetObj;
    public Transform transTimePresetAddBtn;

    public AudioSource audio1min;
    public AudioSource audio5sec;

    State state;
    float remainTime;
    float prevTime;

    private int timePresetCount;
    private List<TimePreset> timePresets;

    private int prevActionSec = int.MaxValue;

    private Vector2 prevWindowedResolution;

    // Start is called before the first frame update
    void Start()
    {
        // 一応-fullscreen modeで起動したときのベースの解像度を記憶しておく。
        if (Screen.fullScreenMode == FullScreenMode.Windowed)
        {
            prevWindowedResolution = new Vector2(Screen.width, Screen.height);
        }
        else
        {
            prevWindowedResolution = new Vector2(Screen.currentResolution.width, Screen.currentResolution.height);
        }

        InitTimePreset();
        SetState(State.Stop);
        SetTimerDefault();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            if (Screen.fullScreen == false)
            {
                prevWindowedResolution = new Vector2(Screen.width, Screen.height);
                Screen.SetResolution(
                    Screen.currentResolution.width, Screen.currentResolution.height,
                    FullScreenMode.FullScreenWindow);
            }
            else
            {
                Screen.SetResolution(
                    (int)prevWindowedResolution.x, (int)prevWindowedResolution.y,
                    FullScreenMode.Windowed);
            }
        }
        if (Input.GetKeyDown(KeyCode.Space) && playBtn.interactable)
        {
            OnClickedPlay();
            return;
        }

        if (state != State.Play)
        {
            return;
        }

        float amt = Time.realtimeSinceStartup - prevTime;
        remainTime -= amt;
        ActionEverySec((int)remainTime);

        prevTime = Time.realtimeSinceStartup;

        if (remainTime <= 0)
        {
            SetState(State.Stop);
            SetTimerDefault();
        }

        SetTimeText();
    }

    private void ActionEverySec(int sec)
    {
        if (prevActionSec == sec)
        {
            return;
        }

        prevActionSec = sec;
        switch (sec)
        {
            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
                audio5sec.Play();
                break;

            case 0:
            case 60:
                audio1min.Play();
                break;
        }
    }

    private void SetState(State s)
    {
        if (s == state) return;

        input.gameObject.SetActive(s == State.Stop);
        if (timePresets != null)
        {
            // プリセットは再生中は触らせたくない
            foreach (var p in timePresets)
            {
                p.gameObject.SetActive(s == State.Stop);
            }
        }
        // プリセットが満杯なら保存ボタンを表示しない
        transTimePresetAddBtn.gameObject.SetActive(s == State.Stop && timePresetCount < MaxTimePresetCount);

        switch (s)
        {
            case State.Stop:
                ResetTimer();
                imgResume.SetActive(true);
                imgPause.SetActive(false);
                break;

            case State.Play:
                prevTime = Time.realtimeSinceStartup;
                imgResume.SetActive(false);
                imgPause.SetActive(true);
                break;

            case State.Pause:
                imgResume.SetActive(true);
                imgPause.SetActive(false);
                break;
        }
        state = s;
    }

    private void InitTimePreset()
    {
        if (timePresets == null) timePresets = new List<TimePreset>();
        timePresets.Clear();
        timePresetCount = 0;

        // PlayerPrefsにプリセット時間が保存されていたら読み込む
        while (timePresetCount + 1 <= MaxTimePresetCount)
        {
            int sec = PlayerPrefs.GetInt(string.Format("{0}{1}", PP_TimePresetPrefix, timePresetCount + 1), 0);
            if (sec <= 0)
            {
                break;
            }
            AddTimePreset(sec);
        }
    }

    private void AddTimePreset(int time)
    {
        timePresetCount++;

        var preset = Instantiate(timePresetObj, transTimePresetRoot)
            .GetComponent<TimePreset>();
        preset.Init(timePresetCount, time);
        preset.callbackApply = ApplyTimePreset;
        preset.callbackSave = SaveTimePreset;
        preset.callbackDelete = DeleteTimePreset;

        preset.Save(time);
        timePresets.Add(preset);

        if (timePresetCount < MaxTimePresetCount)
        {
            transTimePresetAddBtn.SetAsLastSibling();
        }
        transTimePresetAddBtn.gameObject.SetActive(timePresetCount < MaxTimePresetCount);
    }

    private void ResetTimer()
    {
        remainTime = 0;
        audio1min.loop = false;
        audio1min.mute = false;
        audio1min.playOnAwake = false;
        audio5sec.loop = false;
        audio5sec.mute = false;
        audio5sec.playOnAwake = false;
    }

    private void SetTimerDefault()
    {
        string text = input.text;
        if (string.IsNullOrEmpty(text))
        {
            text = input.placeholder.GetComponent<Text>().text;
        }
        if (ParseTime(text))
        {
            playBtn.interactable = true;
        }
        else
        {
            playBtn.interactable = false;
        }

        SetTimeText();
    }

    private void SetTimeText()
    {
        float minutes = remainTime / 60;
        float sec = remainTime % 60;

        leds[0].SetNumber((int)(minutes / 10));
        leds[1].SetNumber((int)(minutes % 10));
        leds[2].SetNumber((int)(sec / 10));
        leds[3].SetNumber((int)(sec % 10));
    }

    /// <summary>
    /// 000 の形式か 00:00 の形式ならパースする
    /// </summary>
    private bool ParseTime(string text)
    {
        string[] splits = text.Split(":".ToCharArray());
        switch (splits.Length - 1)
        {
            case 0:
                float sec;
                if (float.TryParse(splits[0], out sec))
                {
                    if (sec < 0 || sec >= 6000)
                    {
                        return false;
                    }
                    remainTime = sec;
                    return true;
                }
                else
                {
                    return false;
                }

            case 1:
                int min, sec2;
                if (int.TryParse(splits[0], out min) && int.TryParse(splits[1], out sec2))
                {
                    if (min >= 0 && min <= 99 && sec2 >= 0 && sec2 < 60)
                    {
                        remainTime = min * 60 + sec2;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

            default:
                return false;
        }
    }

    private void ApplyTimePreset(TimePreset preset)
    {
        remainTime = preset.time_sec;
        input.text = preset.text.text;
        playBtn.interactable = true;

        SetTimeText();
    }

    private void SaveTimePreset(TimePreset preset)
    {
        string text = input.text;
        if (string.IsNullOrEmpty(text))
        {
            text = input.placeholder.GetComponent<Text>().text;
        }
        if (ParseTime(text) && (int)remainTime > 0)
        {
            preset.Save((int)remainTime);
        }
    }

    private void DeleteTimePreset(int no)
    {
        var target = timePresets.Find((x) => { return x.presetNumber == no; });
        if (target == null)
        {
            return;
        }

        target.Delete();

        timePresets.Remove(target);
        DestroyImmediate(target.gameObject);

        //消えたプリセットから以降のプリセットを振り直し
        for (int i = no, endi = timePresetCount; i < endi; i++)
        {
            timePresets[i - 1].ChangeNumber(i);
        }
        timePresetCount--;

        transTimePresetAddBtn.SetAsLastSibling();
        transTimePresetAddBtn.gameObject.SetActive(true);
    }

    public void OnClickTimePresetAdd()
    {
        int save_sec = (int)remainTime;
        if (save_sec <= 0) return;
        if (timePresetCount >= MaxTimePresetCount) return;

        AddTimePreset(save_sec);
    }

    public void OnInputChanged(string s)
    {
        s = input.text;
        if (string.IsNullOrEmpty(s))
        {
            s = input.placeholder.GetComponent<Text>().text;
        }

        if (ParseTime(s))
        {
            playBtn.interactable = true;
            SetTimeText();
        }
        else
        {
            playBtn.interactable = false;
        }
    }

    public void OnClickedPlay()
    {
        switch (state)
        {
            case State.Stop:
                SetState(State.Play);
                break;

            case State.Play:
                SetState(State.Pause);
                break;

            case State.Pause:
                SetState(State.Play);
                break;
        }
    }

    public void OnClickedStop()
    {
        SetState(State.Stop);
        SetTimerDefault();
    }

    public void OnClickedExit()
    {
#if UNITY_EDITOR
        UnityEditor.EditorApplication.isPlaying = false;
#else
        Application.Quit();
#endif
    }
}
