/*
 * Shows a stash's regrowth countdown as two-digit hours, minutes and seconds and keeps the display
 * over the stash on screen. Each LateUpdate, while the stash panel is closed, countdownTimer is
 * recomputed from play time elapsed since the value read at Start. Once the timer reaches 0 for a
 * stash that is empty or below maxItems, the stash sprite is refreshed through SetSprite with
 * growth timers set to full, then both are zeroed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class SystemTimer : MonoBehaviour
{

    public Text hoursText;
    public Text minutesText;
    public Text secondsText;
    public StashController stashController;

    private float remainingHours;
    private float remainingMinutes;
    private float remainingSeconds;

    private System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;

    public float originalDateTime;
    public Vector3 cameraOffset;
    public bool useOffset;
    public int flipper = 1;

    // Use this for initialization
    public void Start()
    {
        // Read once; later changes to lastRecordedPlayTime are not seen by this timer.
        originalDateTime = stashController.stashBase.lastRecordedPlayTime;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // While the stash panel is open nothing is updated, including the on-screen position.
        if (Tracker.ST.uiController.stashIsOpen)
        {
            return;
        }

        // Only a running countdown is recomputed, and only for a stash that is empty or below
        // maxItems.
        if (stashController.stashBase.countdownTimer > 0)
        {
            if (stashController.stashBase.empty || stashController.stashBase.myItems.Count < stashController.maxItems)
            {
                // Example: hoursToRegrowRealtime 2 and timeDif 1000 give 7200 - 1000 = 6200, shown
                // as 01 hours, 43 minutes (2600 / 60 floored) and 20 seconds.
                float timeDif = (float)Tracker.ST.dayNightController.playTime - originalDateTime;
                stashController.stashBase.countdownTimer = stashController.stashBase.hoursToRegrowRealtime * 3600.0f - timeDif;

                // Clamping keeps a negative countdown from showing below zero.
                remainingHours = Mathf.Clamp(Mathf.Floor(stashController.stashBase.countdownTimer / 3600f), 0, 99999f);
                remainingMinutes = Mathf.Clamp(Mathf.Floor((stashController.stashBase.countdownTimer - remainingHours * 3600f) / 60f), 0, 99999f);
                remainingSeconds = Mathf.Clamp(Mathf.Floor(stashController.stashBase.countdownTimer - remainingHours * 3600f - remainingMinutes * 60f), 0, 99999f);

                hoursText.text = remainingHours.ToString();
                // Single digits get a leading zero, so 5 shows as "05".
                if (remainingHours < 10)
                {
                    hoursText.text = "0" + hoursText.text;
                }
                minutesText.text = remainingMinutes.ToString();
                if (remainingMinutes < 10)
                {
                    minutesText.text = "0" + minutesText.text;
                }
                secondsText.text = remainingSeconds.ToString();
                if (remainingSeconds < 10)
                {
                    secondsText.text = "0" + secondsText.text;
                }
            }
        }


        // The stash position, offset by the camera's projectedFromPos, is converted to screen
        // space every frame so the display follows it.
        Vector3 newPos = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(new Vector2(stashController.stashBase.myXLoc, stashController.stashBase.myYLoc) - (Vector2)Tracker.ST.cameraController.projectedFromPos);
        {
            transform.position = newPos;
        }


        if (stashController.stashBase.countdownTimer <= 0)
        {
            if (stashController.stashBase.empty || stashController.stashBase.myItems.Count < stashController.maxItems)
            {
                print("Resetting");

                // Here _acceleratedTime and the recorded start are subtracted from globalTime;
                // dividing by the regrow hours and 60 scales the result into the clamped 0..1
                // growth range.
                float timeDif = (float)Tracker.ST.dayNightController.globalTime - Tracker.ST.gameVariables.myVariables._acceleratedTime - originalDateTime;
                stashController.stashBase.growthTimerRealtime = Mathf.Clamp(stashController.stashBase.growthTimerRealtime + (timeDif / stashController.stashBase.hoursToRegrowRealtime / 60.0f), 0.0f, 1.0f);
                // SetSprite runs while growthTimer is 1; both growth timers are zeroed only after
                // it returns.
                stashController.stashBase.growthTimer = 1.0f;
                stashController.SetSprite(true);

                stashController.stashBase.growthTimer = 0.0f;
                stashController.stashBase.growthTimerRealtime = 0.0f;
            }
        }
    }

    /// <summary>
    /// Splits the difference by 60, 60 and 24; example 7500 gives playSeconds 125 then 5,
    /// playMinutes 2, playHours 0 and playMilliseconds 0.
    /// </summary>
    public void GetDifferenceInPlayTime(float time1, float time2)
    {
        float difference = time1 - time2;
        float playSeconds = Mathf.Floor(difference / 60f);
        float playMilliseconds = difference - playSeconds * 60f;
        float playMinutes = Mathf.Floor(playSeconds / 60f);
        playSeconds = playSeconds - playMinutes * 60f;
        float playHours = Mathf.Floor(playMinutes / 24f);
        playMinutes = playMinutes - playHours * 24f;
        float playMilliseconds2 = Mathf.Floor(playMilliseconds);
    }

    public void GetDifferenceInGlobalTime(float time1, float time2)
    {
        // Treats the difference as days and scales the fractional part by 24, 1440 and 86400;
        // example 1.25 gives timeDays 1 and timeHours2 6, with the minute and second parts 0.
        float difference = time1 - time2;
        float timeDays = Mathf.Floor(difference);
        float timeHours = difference - timeDays;
        float timeHours2 = Mathf.Floor(timeHours * 24);
        float timeMinutes = timeHours - timeHours2 / 24;
        float timeMinutes2 = Mathf.Floor(timeMinutes * 1440);
        //There is no 1440 seconds... there is 86,400
        float timeSeconds = timeMinutes - timeMinutes2 / 1440;
        float timeSeconds2 = Mathf.Floor(timeSeconds * 86400);
    }
}
