/*
 * Drives countdown sliders from the play clock each frame for three timed actions: identifying the
 * current item and picking a door or stash lock. Each flag set in Update recomputes its target's
 * remaining seconds out of 30 since the logged start time, stores the value back on the target,
 * and shows it as a fraction on a slider. The warning panel is visible only while the matching
 * slider is above zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonTimer : MonoBehaviour
{
    public Slider thisSlider;
    public bool identify;
    public bool pickLockStash;
    public bool pickLockDoor;
    public DoorBase doorBase;
    public StashBase stashBase;
    public GameObject sliderObject;
    public Text warningText;

    void Update()
    {
        if (identify)
        {
            UpdateSlider();
        }
        if (pickLockDoor)
        {
            UpdatePickLockDoorSlider();
        }
        if (pickLockStash)
        {
            UpdatePickLockStashSlider();
        }
        // The identify case reads the UI controller's identify slider rather than thisSlider,
        // because UpdateSlider writes its value there.
        if (warningText && identify)
        {
            warningText.transform.parent.gameObject.SetActive(Tracker.ST.uiController.identifySlider.value > 0f);
        }

        if (warningText && pickLockStash)
        {
            warningText.transform.parent.gameObject.SetActive(thisSlider.value > 0f);
        }

        if (warningText && pickLockDoor)
        {
            warningText.transform.parent.gameObject.SetActive(thisSlider.value > 0f);
        }
    }

    public void UpdateSlider()
    {
        // With no current item, the identify slider keeps its last value.
        if (Tracker.ST.uiController.currentItemBase == null)
        {
            return;
        }
        // Remaining time is 30 minus elapsed, clamped to 0..30. For example, playTime 110 and a
        // log of 100 give 20, so the slider reads 20/30, about 0.67.
        Tracker.ST.uiController.currentItemBase.identifyCounter = Mathf.Clamp(30f - ((float) Tracker.ST.dayNightController.playTime - Tracker.ST.uiController.currentItemBase.identifyTimeLog), 0f, 30f);
        Tracker.ST.uiController.identifySlider.value = Tracker.ST.uiController.currentItemBase.identifyCounter / 30f;
    }

    public void UpdatePickLockDoorSlider()
    {
        doorBase.unlockCounter = Mathf.Clamp(30f - ((float)Tracker.ST.dayNightController.playTime - doorBase.unlockTimeLog), 0f, 30f);
        thisSlider.value = doorBase.unlockCounter / 30f;
    }

    public void UpdatePickLockStashSlider()
    {
        stashBase.unlockCounter = Mathf.Clamp(30f - ((float)Tracker.ST.dayNightController.playTime - stashBase.unlockTimeLog), 0f, 30f);
        thisSlider.value = stashBase.unlockCounter / 30f;
    }
}
