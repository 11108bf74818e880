/*
 * Lets the right gamepad stick and the mouse wheel scroll a view. The stick moves the ScrollRect's
 * vertical scrollbar, and the wheel moves it too when useWithoutButtons is set. Otherwise the
 * wheel submits the up or down button, unless both are hidden or, with disbaleWhenBookOpen, the
 * book is open.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollForButton : MonoBehaviour {

    public Button upButton;
    public Button downButton;
    public bool disbaleWhenBookOpen = true;
    public float multiplier = 1.0f;

    public bool useWithoutButtons = false;

    public ScrollRect thisBar;
    public void Update()
    {
        if (thisBar && Mathf.Abs(Tracker.ST.keyMapperController.gpadRJoyVertical) != 0.0f)
        {
            // Horizontal stick magnitude is added in the vertical direction. Example: vertical
            // 0.5, horizontal -0.3 and multiplier 0.1 on a value of 0.6 give 0.6 - 0.08 = 0.52,
            // clamped to 0..1.
            float val = Tracker.ST.keyMapperController.gpadRJoyVertical + Mathf.Abs(Tracker.ST.keyMapperController.gpadRJoyHorizontal) * Mathf.Sign(Tracker.ST.keyMapperController.gpadRJoyVertical);
            float yourValue = val;
            yourValue = yourValue * multiplier;
            thisBar.verticalScrollbar.value = Mathf.Clamp(thisBar.verticalScrollbar.value - (yourValue), 0.0f, 1.0f);
        }

        if(useWithoutButtons)
        {
            var scroll = Input.GetAxis("Mouse ScrollWheel");
            // The wheel amount is added unscaled, while stick input above is subtracted after
            // scaling.
            thisBar.verticalScrollbar.value = Mathf.Clamp(thisBar.verticalScrollbar.value + (scroll), 0.0f, 1.0f);
        }

        if ((!upButton || upButton.gameObject.activeSelf == false) &&
            (!downButton || downButton.gameObject.activeSelf == false))
        {
            return;
        }

        // Both wheel buttons are ignored while the book is open, unless disbaleWhenBookOpen is
        // off.
        if(disbaleWhenBookOpen && Tracker.ST.uiController.bookController.gameObject.activeInHierarchy)
        {
            return;
        }

        var scrollWheel = Input.GetAxis("Mouse ScrollWheel");
        if (scrollWheel > 0f) // forward
        {
            if (upButton && upButton.gameObject.activeSelf == true)
            {
                // Submits at most one button per frame, and only when that button is present and
                // active.
                ExecuteEvents.Execute(upButton.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                return;
            }
        }
        else if (scrollWheel < 0f) // backwards
        {
            if (downButton && downButton.gameObject.activeSelf == true)
            {
                ExecuteEvents.Execute(downButton.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                return;
            }
        }
    }
}
