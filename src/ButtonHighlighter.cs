/*
 * Moves and resizes a highlight frame over the UI element or world object currently selected for
 * controller navigation, and fires that element's action on request. AdaptToObjectSize reads the
 * target's RectTransform, divides the frame size by a per-slot image scale, centers the pivot
 * temporarily, multiplies in every ancestor scale up to MainCanvas, then runs ConstrictHighlighter
 * to shrink the frame into place. The chosen target is kept in myTarget, which ExecuteSelection,
 * Update and KeepUpWithSelection read later. ExecuteSelection sends a pointer-down to EventTrigger
 * targets and sets prepareForUpClick, and Update sends the matching pointer-up once the confirm
 * input is released.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonHighlighter : MonoBehaviour {

	/// <summary>
	/// Rect of the highlight frame itself; it is resized and scaled, while the target's rect is
	/// only read, apart from temporary pivot changes.
	/// </summary>
	public RectTransform thisRT;
	public Image myImage;
	public List<Sprite> mySprites;
	/// <summary>
	/// Handle of the running ConstrictHighlighter coroutine, kept so the next AdaptToObjectSize
	/// call can stop it before starting another; two runs would otherwise both drive localScale.
	/// </summary>
	public IEnumerator constrictIE;
	/// <summary>
	/// Scale the shrink animation settles on, overwritten each time ConstrictHighlighter starts.
	/// </summary>
	public Vector3 endSize = Vector3.one;
	public GameObject lastUsedTarget;
    public GameObject myTarget; //this object does not highlight itself but others- it is called from buttons to see what it should highlight
    public int executedByController;
    /// <summary>
    /// Set when ExecuteSelection sent a pointer-down to an EventTrigger; Update waits for the
    /// release, sends pointer-up and clears it.
    /// </summary>
    public bool prepareForUpClick;
    /// <summary>
    /// Clone of this highlighter made for zero-width (dropdown) targets; destroyed on the next
    /// adapt and by ButtonLists before it builds its lists.
    /// </summary>
    public GameObject dropDownMimic;
    /// <summary>
    /// True while the last adapted target was tagged AutoToolTip, so moving off it can advance an
    /// open alert.
    /// </summary>
    public bool lastWasToolTip;
    public Image upperBarOutline;
    public Image lowerBarOutline;

	/// <summary>
	/// Points the highlighter at adaptTo and fits it to that object; constrict chooses whether the
	/// shrink-in animation plays. A null target returns at once and leaves myTarget unchanged.
	/// </summary>
	public void AdaptToObjectSize (GameObject adaptTo, bool constrict = true) 
	{
		if (adaptTo == null) {
			return;
		}

			// Removes the dropdown clone belonging to the previous target before a new one may be
			// made.
			Destroy (dropDownMimic);

			myTarget = adaptTo;
        
			RectTransform RT = adaptTo.GetComponent<RectTransform> ();
			// UI targets take the sizing path; objects without a RectTransform go to the else
			// branch and are placed by camera projection.
			if (RT)
        {
            // A parent whose name starts with '.' is highlighted instead: position, scale and the
            // ancestor walk then use the parent, but size still comes from RT, the child's rect,
            // and the slot lookups still use myTarget.
            if (adaptTo.transform.parent.gameObject != null && adaptTo.transform.parent.name.StartsWith(".")) {
				adaptTo = adaptTo.transform.parent.gameObject;
			}

			// Divisor for the frame size, so slots whose icons are drawn at a custom scale get a
			// matching frame; 1 leaves the size unchanged.
			float slotCustomSize = 1; 
			if (myTarget.name.Contains("Slot")) {
				// 999999 survives only when the name has no '-' part; a failed parse yields 0,
				// which the check below also skips. Indices are 1-based, so 'ItemInv-3' with
				// itemStartNum 10 reads inventoryItems[12].
				int slotIndex = 999999;
				string[] parts = myTarget.name.Split ('-');
				if (parts.Length > 1) {
										
					int.TryParse (parts[1], out slotIndex);				
				}

				if (slotIndex != 999999 && slotIndex != 0) {
					if (myTarget.name.Contains ("ItemInv")) {
						slotCustomSize = Tracker.ST.partyController.inventoryItems [slotIndex - 1 + Tracker.ST.partyController.itemStartNum].imageScale;
					} else {
						// Body slots use the equipment scale of the character shown in the UI, and
						// only while that character is still in allCharacterStats.
						if (Tracker.ST.uiController.characterStats && Tracker.ST.partyController.allCharacterStats.Contains (Tracker.ST.uiController.characterStats) && myTarget.name.Contains ("Body")) {
							slotCustomSize = Tracker.ST.uiController.characterStats.myWornEquipmentIB [slotIndex - 1].imageScale;
						}
					}

							
				}				
			}
            bool hostSlot = false;
			// Player slot names carry a 1-based party index as their third '_' part, so
			// 'UI_PlayerSlot_2' reads allCharacterStats[1].iconSize. Fewer than three parts, or an
			// index above partyMembers.Count, ends the call before anything moves.
			if (myTarget.name.Contains ("UI_PlayerSlot_")) {
                hostSlot = true;
				string namePart = myTarget.name;
				string[] parts = namePart.Split ('_');
                
                print("TESTING 1: " + namePart);
                
				if (parts.Length < 3) {
					return;
				}

				int intPart = -1;
				int.TryParse (parts [2], out intPart);
				if (intPart == -1 || intPart > Tracker.ST.partyController.partyMembers.Count) {
					return;
				}

				int hostIndex = intPart - 1;

				slotCustomSize = Tracker.ST.partyController.allCharacterStats [hostIndex].iconSize;

			}

			float pivotX = RT.pivot.x;
			float pivotY = RT.pivot.y;
			// A centered pivot lets the frame, placed at the target's position, sit over its
			// middle; the old pivot is restored further down. Player slots divide the vertical
			// pivot by the icon size, so iconSize 2 gives pivot y 0.25.
			if (pivotX != 0.5f || pivotY != 0.5f) {
                if (!hostSlot)
                {
                    SetPivot(RT, new Vector2(0.5f, 0.5f));
                }else
                {
                    SetPivot(RT, new Vector2(0.5f, 0.5f / slotCustomSize));
                }
			}

			float sizeX = RT.sizeDelta.x;
			float sizeY = RT.sizeDelta.y;
			// Stretched rects can have a negative sizeDelta; the frame uses only the magnitude.
			if (sizeX < 0) {
				sizeX *= -1;
			}
			if (sizeY < 0) {
				sizeY *= -1;
			}


			// Zero width is taken as a dropdown item: a clone of this highlighter is placed under
			// the target's grandparent, and the height is used for both sides.
			if (sizeX == 0) {
				//It's a dropdown so find the dropdown border
				dropDownMimic = Instantiate (gameObject, adaptTo.transform.position, Quaternion.Euler (Vector3.zero));
				dropDownMimic.transform.SetParent (adaptTo.transform.parent.transform.parent);
				dropDownMimic.transform.localScale = Vector3.one;

				sizeX = RT.sizeDelta.y;
			}

			// Example: sizeDelta (120, -40) with slotCustomSize 2 gives a 60 by 20 frame.
			thisRT.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, sizeX/slotCustomSize);
			thisRT.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, sizeY/slotCustomSize);

            Transform searchParent = adaptTo.transform.parent;

			thisRT.transform.position = adaptTo.transform.position;

			// Mirrored targets have a negative scale; the frame copies only its magnitude.
			thisRT.transform.localScale = adaptTo.transform.localScale;

			if (thisRT.transform.localScale.x < 0) {
				thisRT.transform.localScale = new Vector3 (thisRT.transform.localScale.x * -1, thisRT.transform.localScale.y, thisRT.transform.localScale.z);
			}
			if (thisRT.transform.localScale.y < 0) {
				thisRT.transform.localScale = new Vector3 (thisRT.transform.localScale.x, thisRT.transform.localScale.y * -1, thisRT.transform.localScale.z);
			}

				// For scale below 1, while talking, or for '+' names, size and scale are traded so
				// the visible size is sizeX times the scale and slotCustomSize no longer applies:
				// scale 0.5 sets width sizeX*0.25 and scale 2, which shows as sizeX*0.5.
				if ((thisRT.localScale.x < 1) 
					|| Tracker.ST.uiController.talking
					|| adaptTo.name.StartsWith ("+")
				) {
					float scaleMode = thisRT.localScale.x;

        			thisRT.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, sizeX * (thisRT.localScale.x / 2));
        			thisRT.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, sizeY * (thisRT.localScale.y / 2));

        			thisRT.transform.localScale /= scaleMode/ 2;
    		    }

			// Multiplies in each ancestor's scale up to MainCanvas so the frame matches the
			// target's apparent size; z stays 1. Without a MainCanvas ancestor the walk runs to
			// the root.
			while (searchParent != null && searchParent.name != "MainCanvas") {
				thisRT.transform.localScale = new Vector3 (thisRT.transform.localScale.x * searchParent.localScale.x, thisRT.transform.localScale.y * searchParent.localScale.y, 1);
				searchParent = searchParent.parent;
			}

			// The clone gets the frame's final size at unit scale.
			if (dropDownMimic) {
				dropDownMimic.transform.localScale = Vector3.one;

				RectTransform dropDownRT = dropDownMimic.GetComponent<RectTransform> ();
				dropDownRT.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, thisRT.sizeDelta.x);
				dropDownRT.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, thisRT.sizeDelta.y);
			}

			// Restores the target's own pivot; SetPivot keeps the target where it was.
			if (pivotX != 0.5f || pivotY != 0.5f) {
				SetPivot(RT, new Vector2 (pivotX, pivotY));
			}
			} else {
				// World objects get a fixed 54 by 54 frame at their projected screen point,
				// rounded to whole pixels.
				thisRT.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, 54);
				thisRT.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, 54);

				transform.position = Vector3Int.RoundToInt(Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(adaptTo.transform.position));
			}

			// With constrict false the old shrink is still stopped, and the frame stays at its
			// computed scale.
			if (constrictIE != null) {
				StopCoroutine (constrictIE);
			}
			if (gameObject.activeSelf && constrict) {
				constrictIE = ConstrictHighlighter (thisRT.transform.localScale, gameObject.transform.position, 5f);
				StartCoroutine (constrictIE);
			}

			if (myTarget) {

            // Tooltip targets show the controller note. When the target is in the turn lineup, its
            // name must parse as an int indexing allCombatController, and an outliner is added
            // after the others are reset. That case returns early, so lastWasToolTip stays true.
            if (myTarget.tag == "AutoToolTip")
            {
                lastWasToolTip = true;
               print("Yooooo");
                //Display notes controller letters if there are any from controller
                TooltipController ttcMine = myTarget.GetComponent<TooltipController>();
                if (ttcMine && Tracker.ST.database.usingController)
                {
                    ttcMine.DisplayNoteFromButtonHighlighter();



                    if (ttcMine.entityInLineup)
                    {
                        Tracker.ST.uiController.ResetTurnOutliners();

                        int thisInt = int.Parse(ttcMine.gameObject.name);
                        Tracker.ST.uiController.combatCycler.turnOrderOutliners.Add(
                            ttcMine.CreateAnOutliner(
                                Tracker.ST.uiController.combatCycler.allCombatController[thisInt],
                                new Color(1, 1, 1, 1)
                            )
                        );

                      
                            if (lastWasToolTip && Tracker.ST.uiController.alertController.alertOpen)
                            {
                            Tracker.ST.uiController.alertController.ClickCycle();
                        }
                 
                        return;

                    }


                }

            }else
            {
                // Moving to a non-tooltip target clears the outliners and, if the previous target
                // was a tooltip, advances an open alert once.
                Tracker.ST.uiController.ResetTurnOutliners();

                if (lastWasToolTip && Tracker.ST.uiController.alertController.alertOpen)
                {
                    Tracker.ST.uiController.alertController.ClickCycle();
                }
                lastWasToolTip = false;
            }
        } else
            {
                // Reached when myTarget tests false as a Unity object; hides both floating
                // tooltips and removes the tooltip item highlight.
                lastWasToolTip = false;
                Tracker.ST.floatingToolTip.SetActive (false);
                Destroy (Tracker.ST.toolTipItemHighlighter);
                Tracker.ST.floatingToolTip2.SetActive (false);
			}
	}

	/// <summary>
	/// One-argument form that skips the shrink animation, for callers such as button events that
	/// pass a single argument.
	/// </summary>
	public void AdaptToObjectSizeButton (GameObject adaptTo){
		AdaptToObjectSize (adaptTo, false);
	}

	/// <summary>
	/// Activates myTarget as a controller confirm, taking the first match among a Button with
	/// inspector-bound listeners, a Toggle, an EventTrigger, then MoonCycleController,
	/// EntityController or a '_known' dialogue entry. The persistent count leaves out listeners
	/// added in code, so such a Button falls through to the later checks.
	/// </summary>
	public void ExecuteSelection (){

		lastUsedTarget = myTarget;
		EventSystem.current.SetSelectedGameObject(myTarget);
		Button buttonM = myTarget.GetComponent<Button>();
		Toggle toggleM = myTarget.GetComponent<Toggle>();
		Dropdown ddThingy = myTarget.GetComponent<Dropdown> ();
		EventTrigger eventM = myTarget.GetComponent<EventTrigger>();

		// Lore and action dropdown options run their game action and cycle the dropdown,
		// separately from the chain below.
		if (ddThingy) {
			if (myTarget.name == "LoreOption") {
				Tracker.ST.gameVariables.AttemptLore ();

				Tracker.ST.uiJoystickController.CycleDropDown ();
			}
			if (myTarget.name == "ActionOption") {
				Tracker.ST.gameVariables.AttemptAction ();

				Tracker.ST.uiJoystickController.CycleDropDown ();
			}

		}

		if (buttonM && buttonM.enabled && buttonM.onClick.GetPersistentEventCount() > 0) {
			print("Button");
			ExecuteEvents.Execute(buttonM.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
		} else if (toggleM){
			print ("Toggle");
			ExecuteEvents.Execute(toggleM.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
		} else if (eventM) {
			print ("Event");
			prepareForUpClick = true;
			PointerEventData pointerDataB = new PointerEventData(EventSystem.current);
			pointerDataB.position = myTarget.transform.position;
			pointerDataB.button = PointerEventData.InputButton.Left;
			ExecuteEvents.Execute(myTarget, pointerDataB, ExecuteEvents.pointerDownHandler);
		} else {

			MoonCycleController mcC = myTarget.GetComponent<MoonCycleController>();
			if (mcC) {
				mcC.OnMouseUp ();
			} else { 
				EntityController enC = myTarget.GetComponent<EntityController> ();
				if (enC) {
					enC.OnMouseUp ();
				} else if (myTarget.name.StartsWith("_known")){
					//Dialogue
						buttonM = myTarget.transform.GetChild(0).GetComponent<Button>();
							if (buttonM && buttonM.enabled && buttonM.onClick.GetPersistentEventCount() > 0) {
								print("Button");
								ExecuteEvents.Execute(buttonM.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
							}
				}
			}

		}

		print ("Activating Highlighter");
		print ("State: " + Tracker.ST.uiJoystickController.m_WindowState.ToString());
		// Re-enables the highlighter whenever the joystick controller's window state is anything
		// other than None.
		if (Tracker.ST.uiJoystickController.m_WindowState.ToString () != "None") {
			gameObject.SetActive (true);
		}
	}

	public void Update () {
        if (myTarget && prepareForUpClick)
        {
            // Waits for the gamepad flag at index 2 or release of the skip key, then completes the
            // press begun in ExecuteSelection and clears the flag so it fires once.
            if (Tracker.ST.keyMapperController.gpadSouth[2] || Input.GetKeyUp(Tracker.ST.keyMapperController.skip)){
				EventSystem.current.SetSelectedGameObject(myTarget);
				prepareForUpClick = true;
				PointerEventData pointerDataB = new PointerEventData(EventSystem.current);
				EventTrigger eventM = myTarget.GetComponent<EventTrigger>();
				pointerDataB.position = myTarget.transform.position;
				pointerDataB.button = PointerEventData.InputButton.Left;
				ExecuteEvents.Execute(myTarget, pointerDataB, ExecuteEvents.pointerUpHandler);
				prepareForUpClick = false;
			}
		}
	}


	/// <summary>
	/// Submits the player slot at thisIndex, but only if its Button has inspector-bound listeners.
	/// </summary>
	public void PlayerSlotRedirect (int thisIndex){		
		Button buttonM = Tracker.ST.uiController.ui_playerSlots[thisIndex].GetComponent<Button>();
		if (buttonM && buttonM.onClick.GetPersistentEventCount() > 0) {
			print("Button");
			ExecuteEvents.Execute(buttonM.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
		}
	}

	//Anchoring
	public void SetPivot(RectTransform rectTransform, Vector2 pivot)
	{
		// Changes the pivot without moving the rect: the pivot shift is turned into an offset and
		// subtracted from localPosition. Example: size 100 by 50, pivot (0,0) to (0.5,0.5) gives
		// delta (-50,-25), so localPosition moves by (50,25).
		Vector3 deltaPosition = rectTransform.pivot - pivot;    // get change in pivot
		deltaPosition.Scale(rectTransform.rect.size);           // apply sizing
		deltaPosition.Scale(rectTransform.localScale);          // apply scaling
		deltaPosition = rectTransform.rotation * deltaPosition; // apply rotation

		rectTransform.pivot = pivot;                            // change the pivot
		rectTransform.localPosition -= deltaPosition;           // reverse the position change
	}

	/// <summary>
	/// Starts the frame 10% larger on x and y, then moves its scale toward endingSize at
	/// constrictSpeed units per second of unscaled time, so it still runs when Time.timeScale is 0.
	/// With speed 5, the distance of about 0.14 closes in under 0.03 s; MoveTowards lands exactly
	/// on the target, which ends the loop.
	/// </summary>
	public IEnumerator ConstrictHighlighter (Vector3 endingSize, Vector3 myPosition, float constrictSpeed){
		int i = Random.Range(0, 1000);
		endSize = endingSize;
		gameObject.transform.localScale = new Vector3(endingSize.x*1.1f, endingSize.y*1.1f, endingSize.z);
		while (gameObject.transform.localScale != endSize) {
			gameObject.transform.localScale = Vector3.MoveTowards(gameObject.transform.localScale, endSize, constrictSpeed*Time.unscaledDeltaTime);
			yield return new WaitForEndOfFrame ();
		}
	}

	/// <summary>
	/// Follows the target's position without resizing.
	/// </summary>
	public void KeepUpWithSelection () {
        if (myTarget)
        {
            gameObject.transform.position = myTarget.transform.position;
        }
    }


}
