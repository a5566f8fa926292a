/*
 * Represents one saved timer preset: it holds a length in seconds and a slot number, shows the
 * length as m:ss, and keeps it in PlayerPrefs under Timer.PP_TimePresetPrefix plus the slot
 * number. The buttons only invoke callbacks that the owner assigns. Init should run before
 * anything is shown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TimePreset : MonoBehaviour
{
    public Button btnApply;
    public Button btnSave;
    public Text text;

    public int time_sec;
    public int presetNumber;

    public Action<TimePreset> callbackApply;
    public Action<TimePreset> callbackSave;
    public Action<int> callbackDelete;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Init writes nothing to PlayerPrefs; the caller stores the value with Save.
    /// </summary>
    public void Init(int no, int time)
    {
        this.presetNumber = no;
        this.time_sec = time;
        SetText();
        gameObject.name = string.Format("TimePreset{0}", presetNumber);
    }

    public void Save(int sec)
    {
        this.time_sec = sec;
        SetText();
        PlayerPrefs.SetInt(string.Format("{0}{1}",
            Timer.PP_TimePresetPrefix, presetNumber), sec);
    }

    public void Delete()
    {
        PlayerPrefs.DeleteKey(string.Format("{0}{1}",
            Timer.PP_TimePresetPrefix, presetNumber));
    }

    public void ChangeNumber(int changeNo)
    {
        // Moves the stored value to the new slot's key by deleting the old key first and then
        // writing the new one.
        Delete();

        PlayerPrefs.SetInt(string.Format("{0}{1}",
            Timer.PP_TimePresetPrefix, changeNo), time_sec);
        this.presetNumber = changeNo;
        gameObject.name = string.Format("TimePreset{0}", presetNumber);
    }

    private void SetText()
    {
        // A zero value shows "-". For example, 125 seconds shows as "2:05".
        if (time_sec == 0)
        {
            text.text = "-";
        }
        else
        {
            text.text = string.Format("{0}:{1:D2}", time_sec / 60, time_sec % 60);
        }
    }

    public void OnClickApply()
    {
        callbackApply?.Invoke(this);
    }

    public void OnClickSave()
    {
        callbackSave?.Invoke(this);
    }

    public void OnClickDelete()
    {
        // Passes only the slot number, so the owner has to find the preset by that number.
        callbackDelete?.Invoke(this.presetNumber);
    }
}
