/*
 * Countdown dialog: shows a message plus a radial fill and the seconds remaining until a parsed
 * end time, switching to an expired label once it passes. Static helpers instantiate the prefab
 * named after the dialog type under Popups and initialise it; only the localized path rejects an
 * empty end time.
 */
using SYDENOR;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UITimerDialog : UIDialog
{
    [SerializeField]
    private Image _timerImage;

    [SerializeField]
    private TMP_Text _timerText;

    [SerializeField]
    private TMP_Text _subTitle;

    private DateTime _end;

    /// <summary>
    /// Full duration at the moment the dialog was opened; used as the fill denominator so the image
    /// runs from 1 down to 0.
    /// </summary>
    private double _totalSeconds;

    public static UITimerDialog Show(string messageKey, string endTime, string subTitle = null)
    {
        return Show<UITimerDialog>(messageKey, endTime, subTitle);
    }

    public static UITimerDialog ShowNotLoc(string message, string endTime, string subTitle = null)
    {
        return ShowNotLoc<UITimerDialog>(message, endTime, subTitle);
    }

    public static T Show<T>(string messageKey, string endTime, string subTitle = null)
       where T : UITimerDialog
    {
        if (string.IsNullOrEmpty(endTime))
        {
            throw new Exception("Missing end time is UITimerDialog");
        }
        return ShowNotLoc<T>(Loc.Get(messageKey), endTime, subTitle);
    }

    public static T ShowNotLoc<T>(string message, string endTime, string subTitle = null)
       where T : UITimerDialog
    {
        var dialog = Prefabs.Instantiate<T>("Popups/" + typeof(T).Name);
        dialog.InitWithSimpleOkMessage(message, endTime, subTitle);
        return dialog;
    }

    public void InitWithSimpleOkMessage(string message, string endTime, string subTitle = null)
    {
        // On parse failure TryParse leaves _end at DateTime.MinValue, so the dialog shows the
        // expired state immediately.
        if (!DateTime.TryParse(endTime, out _end))
        {
            Debug.LogError("Couldn't parse endTime for UITimerPopup");
        }

        _totalSeconds = (_end.ToUniversalTime() - DateTime.UtcNow).TotalSeconds;

        if (!string.IsNullOrEmpty(subTitle))
        {
            _subTitle.text = subTitle;
        }

        InitWithSimpleOkMessage(message);
    }

    void Update()
    {
        var timeLasting = _end.ToUniversalTime() - DateTime.UtcNow;

        if (timeLasting.TotalSeconds > 0)
        {
            // Example: opened with 60 s left and now at 15 s left, this gives a fill of 0.25 and
            // the text "15".
            _timerImage.fillAmount = (float)(timeLasting.TotalSeconds / _totalSeconds);

            _timerText.text = Mathf.RoundToInt((float)timeLasting.TotalSeconds).ToString();
        }
        else
        {
            _timerImage.fillAmount = 0;
            _timerText.text = Loc.Get("AskCode_Expired");
        }
    }
}
