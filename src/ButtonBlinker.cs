/*
 * Makes a UI image pulse between its own colour at normal scale and a highlight colour at an
 * enlarged scale until it is pressed. Start centres the pivot so scaling grows from the middle,
 * hooks a pointer-down entry onto an EventTrigger and registers in the shared allBlinkers list. A
 * press, when allowed, runs DestroyButton, which may switch on a named nearby trigger object,
 * restores pivot, scale and colour, and removes the component. The coroutine stops on disable and
 * the same enumerator resumes on enable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Linq;
 
public class ButtonBlinker : MonoBehaviour
{
    public Image imageToBlink;
    public Button masterButton;
    public Color color1;
    public Color color2 = new Color(1f, .8255886f, .514151f, 1);
    public Color color3 = new Color(0,1,1,1);
    public Vector3 bigSize = new Vector3(1.25f, 1.25f, 1.25f);
    public RectTransform thisRect;
    public Vector3 originalSize;
    public Vector2 originalPivot;
    public Vector2 centeredPivot = new Vector2(.5f, .5f);
    public IEnumerator blinker;
    public bool blinkState = false;
    public float interval = .5f;
    public string activateTrigger = "";
    public bool stopper;
    public EventTrigger.Entry entry = new EventTrigger.Entry();
    public EventTrigger trigger;
    Outline thisOutline;
    public int IDCODE;
    public bool canBeStopped = true;
    public bool canBeDestroyed = true;
    public bool enabledOnce;
    void Start()
    {
        // Random ID used only in the log message written when the blinker is destroyed.
        IDCODE = UnityEngine.Random.Range(0, 98999999);
        imageToBlink = GetComponent<Image>();
        color1 = imageToBlink.color;
        thisRect = this.gameObject.GetComponent<RectTransform>();
        originalPivot = thisRect.pivot;
        // The pivot is centred before the animation starts so the enlarged frame grows evenly
        // around the middle; DestroyButton puts the old pivot back.
        GF.SetPivot(thisRect, centeredPivot);
        originalSize = this.transform.localScale;

        if (this.gameObject.GetComponent<EventTrigger>() == null)
        {
            this.gameObject.AddComponent<EventTrigger>();
        }
        trigger = GetComponent<EventTrigger>();
        entry.eventID = EventTriggerType.PointerDown;

        entry.callback.AddListener((data) => { OnPointerDownDelegate((PointerEventData)data); });
        trigger.triggers.Add(entry);
        blinker = BlinkButton();
        // Blinkers with canBeDestroyed false still start blinking but are never added to the
        // shared list.
        if (!Tracker.ST.gameVariables.allBlinkers.Contains(this))
        {
            if (canBeDestroyed)
            {
                Tracker.ST.gameVariables.allBlinkers.Add(this);
            }
            StartCoroutine(blinker);
        }
        else { Destroy(this); }
        // Walks backwards so RemoveAt does not shift entries still to be checked; this drops list
        // slots whose blinker objects have been destroyed.
        for (int i = Tracker.ST.gameVariables.allBlinkers.Count - 1; i > -1; i--) {
            if (Tracker.ST.gameVariables.allBlinkers[i] == null) {
                Tracker.ST.gameVariables.allBlinkers.RemoveAt(i);
            }
        }
        enabledOnce = true;
    }
    public void OnEnable() {
        StopAllCoroutines();
        // OnEnable also runs before the first Start, when nothing is set up yet, so it only
        // re-registers and resumes after Start has run.
        if (enabledOnce) {
            if (!Tracker.ST.gameVariables.allBlinkers.Contains(this) && canBeDestroyed)
            {
                Tracker.ST.gameVariables.allBlinkers.Add(this);
            }
            if (blinker != null)
            {
                // Restarting the stored enumerator continues the existing loop rather than a new
                // one, so blinkState carries over.
                StartCoroutine(blinker);
            }
        }
    }
    public void OnDisable() {
        StopAllCoroutines();
    }
    public IEnumerator BlinkButton() {
        while (stopper == false && this != null) {
            if (!blinkState) {
                this.transform.localScale = originalSize;
                imageToBlink.color = color1;
            }
            else {
                // Example: originalSize (1,1,1) with bigSize 1.25 gives (1.25,1.25,1); z is always
                // set to 1.
                this.transform.localScale = new Vector3(originalSize[0] * bigSize[0], originalSize[1] * bigSize[1], 1f);
                imageToBlink.color = color2;
            }
            blinkState = !blinkState;
            yield return new WaitForSecondsRealtime(interval);
        }
    }
    public void OnPointerDownDelegate(PointerEventData data) {
        if (canBeStopped)
        {
            DestroyButton();
        }
    }
    public void DestroyButton() {
        if (!canBeDestroyed) { return; }
        if (activateTrigger != "") {
            for (int i = 0; i < SceneController.sceneController.nearbyTriggers.Count; i++) {
                if (SceneController.sceneController.nearbyTriggers[i].name == activateTrigger) {
                    SceneController.sceneController.nearbyTriggers[i].SetActive(true);
                }
            }
        }
        if (blinker != null) { StopCoroutine(blinker); }
        trigger.triggers.Remove(entry);
        GF.SetPivot(thisRect, originalPivot);
        Destroy(thisOutline);
        Tracker.ST.gameVariables.allBlinkers.Remove(this);

        this.transform.localScale = originalSize;
        imageToBlink.color = color1;
        print("Destroying IDCODE:" + IDCODE.ToString() + "/////////]/////////////////////////////////]//]/]]//]/]/]/]/]/]/]/]/]/]/]/]/]/]/]/]/]]//]/]/]/]/]]/]/]/]/]/]/]]/]/]/]");
        Tracker.ST.gameVariables.allBlinkers.Remove(this);
        Destroy(this);
    }
}
