/*
 * Runs a modal text-entry panel. OpenInput or SpecialRenameInput sets up the field validation, the
 * on-screen keyboard, the placeholder and the preview image for one mode: naming a character,
 * naming an item, a spoken word, or a number. Opening clears the mode flags, blocks UI clicks,
 * shows the panel and sets the time scale to 0. Update keeps the OK button and text colour in step
 * with a typed number. Return or OK calls ApplyInputField, which reads the mode flags set on open,
 * stores the result in inputEntry or inputNum, hands it to the party or UI controller, then hides
 * the panel and restores clicking, highlights and the joystick.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputController : MonoBehaviour
{
	   public Text displayText;
	
	   public InputField inputField;
	
	   public Text defaultField;
	
	   public Text typedText;
	
	   public GameObject itemBackground;
	
	   public RectTransform itemBgPos;
	
	   public Image itemImage;
	
	   /// <summary>
	   /// Holds the entry result. It is cleared on open and filled by ApplyInputField before it
	   /// calls ApplyInputName or ApplyItemName.
	   /// </summary>
	   public string inputEntry = "";
	
	   public RectTransform itemPos;
	
	   public Button okButton;
	
	   public bool inputOpen;
	
	   public bool proceed = true;
	
	   public bool nameCharacter;
	
	   public string originalName;
	
	   /// <summary>
	   /// Index of the hero being named: its index in the party list if the hero is in the party,
	   /// otherwise its index in the full hero collection.
	   /// </summary>
	   public int characterInt;
	
	   public bool displayAlertMessage;
	
	   /// <summary>
	   /// Parsed number from number mode. It is 0 when the entry is empty or does not parse.
	   /// </summary>
	   public float inputNum;
	
	   /// <summary>
	   /// Mode flags. All are cleared on open, at most one is then set, and ApplyInputField
	   /// branches on them.
	   /// </summary>
	   public bool namingCharacter;
	
	   public bool namingItem;
	
	   public bool speaking;
	
	   public bool makeInt;
	
	
	   /// <summary>
	   /// whatAmIDoing selects the mode: "character", "item", "speak" or "makeInt". Any other value
	   /// leaves every flag false and the field alphanumeric. In character and item modes
	   /// objectName must be non-null.
	   /// </summary>
	   public void OpenInput(string inputText, bool displayImage = false, GameObject objectName = null, string whatAmIDoing = "", int characterNum = 0, bool displayAlert = false)
    {
		   // Resets the image scale, because character mode enlarges it by the hero's icon size.
		   itemImage.transform.localScale = Vector3.one;
	
		Tracker.ST.uiController.ToggleJoystick(false);
	
		   print("Opening Input");
		   // Blocks other UI clicks until ApplyInputField clears this flag.
		   SceneController.sceneController.disableUIClicking = true;
	
		   // Sets the default validation; item, speak and number modes override it below.
		   ChangeInputType("string");
	
		   inputEntry = "";
	
		   inputField.text = "";
	
		   namingCharacter = false;
		   namingItem = false;
		   speaking = false;
		   makeInt = false;

		Tracker.ST.database.SetInputHighlightButtons();

		// The on-screen keyboard is shown only when not on Android.
		if (!Tracker.ST.database.onAndroid)
		{
			Tracker.ST.OSK.gameObject.SetActive(true);
		}

		if (whatAmIDoing == "character")
		   {
			   namingCharacter = true;
			 Tracker.ST.OSK.SetKeyboardType(0); 
		}
	
		   else if (whatAmIDoing == "item")
		   {
			   namingItem = true;
			   ChangeInputType("name");
			 Tracker.ST.OSK.SetKeyboardType(1); 
		}
	
		   else if (whatAmIDoing == "speak")
		   {
			   speaking = true;
			   // Speak mode uses email-address validation, which allows more symbols than
			   // alphanumeric input.
			   ChangeInputType("password");

			Tracker.ST.OSK.SetKeyboardType(0);
			   // Speak mode sets the keyboard layout, then hides the on-screen keyboard; Update
			   // can show it again when the field is focused.
			   Tracker.ST.OSK.gameObject.SetActive(false);
		   }
	
		   else if (whatAmIDoing == "makeInt")
		   {
			   makeInt = true;
			   ChangeInputType("int");
			 Tracker.ST.OSK.SetKeyboardType(1); 
		}
	
		   displayAlertMessage = displayAlert;

		proceed = false;

		print("Type: " + inputField.characterValidation);
	
		   if (namingCharacter)
		   {
			   print("Naming Character: " + objectName.name);
			   // Lannon's placeholder depends on the first collected hero's texture: index 2 shows
			   // "Lanna", any other shows "Lannon".
			   if (objectName.name == "Lannon")
			   {
				   print("LANNONNN!!!");
				   if (Tracker.ST.database._heroBaseCollection[0].myTextureIndex == 2)
				   {
					   inputField.GetComponent<UnityEngine.UI.InputField>().placeholder.GetComponent<Text>().text = "Lanna";
				   }
				   else
				   {
					   inputField.GetComponent<UnityEngine.UI.InputField>().placeholder.GetComponent<Text>().text = "Lannon";
				   }
			   }
	
			   else
			   {
				   inputField.GetComponent<UnityEngine.UI.InputField>().placeholder.GetComponent<Text>().text = objectName.name;
			   }
	
			   originalName = objectName.name;
			   // The name must match a prefab under Resources/Prefabs/Characters, because the
			   // loaded object is used without a null check.
			   EntityStats charStats = Resources.Load<GameObject>("Prefabs/Characters/" + originalName).GetComponent<EntityStats>();
	
			   itemImage.sprite = objectName.GetComponent<EntityController>().mySprites[0];
	
			   // Scales the preview to the hero's icon size, e.g. an iconSize of 1.5 gives a scale
			   // of 1.5 in x and y.
			   itemImage.transform.localScale = new Vector3(charStats.iconSize, charStats.iconSize, 1.0f);
	
			   inputEntry = "";
	
			   nameCharacter = true;
	
			   // Looks in the party list first, so a hero in the party gets its party index rather
			   // than its collection index.
			   if (Parser.IsHeroInParty(Tracker.ST.database._heroBase, originalName))
			   {
				   characterInt = Parser.GetHeroNum(Tracker.ST.database._heroBase, originalName);
			   }
	
			   else
			   {
				   characterInt = Parser.GetHeroNum(Tracker.ST.database._heroBaseCollection, originalName);
			   }
	
		   }
	
		   else if (namingItem)
		   {
			   // The placeholder shows the current item's unidentified name until the player
			   // types.
			   inputField.GetComponent<UnityEngine.UI.InputField>().placeholder.GetComponent<Text>().text = Tracker.ST.uiController.currentItemBase.unidentifiedName;
			   itemImage.sprite = objectName.GetComponent<SpriteRenderer>().sprite;
		   }
	
		   else if (speaking)
		   {
				defaultField.text = "whisper";
		   }
	
		   else if (makeInt)
		   {
			   // Number mode starts at 0 both in the default text and in the field, so applying
			   // without typing gives 0.
			   defaultField.text = "0";
			   inputField.text = "0";
		   }
	
		   if (displayImage == false)
		   {
			   itemBackground.SetActive(false);
			   itemImage.gameObject.SetActive(false);
		   }
	
		   else
		   {
			   itemBackground.SetActive(true);
			   itemImage.gameObject.SetActive(true);
		   }
	
		   gameObject.SetActive(true);
		   inputOpen = true;
	
		   displayText.text = inputText;
	
		   // Freezes time-scaled updates while the panel is open. ApplyInputField sets the scale
		   // back to 1 only in speak and number modes.
		   Time.timeScale = 0.0f;
	   }
	
	   /// <summary>
	   /// Variant of OpenInput that takes only the "character" value from whatAmIDoing and sets the
	   /// keyboard layout and highlight buttons only in that mode. Any other value opens a plain
	   /// alphanumeric entry with no mode set.
	   /// </summary>
	   public void SpecialRenameInput(string inputText, bool displayImage, GameObject objectName, string whatAmIDoing, int characterNum, bool displayAlert)
    {
		   itemImage.transform.localScale = Vector3.one;
	
		Tracker.ST.uiController.ToggleJoystick(false);
	
		   print("Opening Input");
		   SceneController.sceneController.disableUIClicking = true;
	
		   ChangeInputType("string");
	
		   inputEntry = "";
	
		   inputField.text = "";
	
		   namingCharacter = false;
		   namingItem = false;
		   speaking = false;
		   makeInt = false;
	
		   if (whatAmIDoing == "character")
		   {
			   namingCharacter = true;
		   }
	
		   displayAlertMessage = displayAlert;

		proceed = false;

		print("Type: " + inputField.characterValidation);

		if (!Tracker.ST.database.onAndroid)
		{
			Tracker.ST.OSK.gameObject.SetActive(true);
		}

		if (namingCharacter)
		   {
			 Tracker.ST.OSK.SetKeyboardType(0); 
			 Tracker.ST.database.SetInputHighlightButtons();

			if (objectName.name == "Lannon")
			   {
				   if (Tracker.ST.database._heroBaseCollection[0].myTextureIndex == 2)
				   {
					   inputField.GetComponent<UnityEngine.UI.InputField>().placeholder.GetComponent<Text>().text = "Lanna";
				   }
				   else
				   {
					   inputField.GetComponent<UnityEngine.UI.InputField>().placeholder.GetComponent<Text>().text = "Lannon";
				   }
			   }
	
			   else
			   {
				   inputField.GetComponent<UnityEngine.UI.InputField>().placeholder.GetComponent<Text>().text = objectName.name;
			   }
	
			   originalName = objectName.name;
			   EntityStats charStats = Resources.Load<GameObject>("Prefabs/Characters/" + originalName).GetComponent<EntityStats>();
	
			   itemImage.sprite = objectName.GetComponent<EntityController>().mySprites[0];
	
			   itemImage.transform.localScale = new Vector3(charStats.iconSize, charStats.iconSize, 1.0f);
	
			   inputEntry = "";
	
			   nameCharacter = true;
	
			   if (Parser.IsHeroInParty(Tracker.ST.database._heroBase, originalName))
			   {
				   characterInt = Parser.GetHeroNum(Tracker.ST.database._heroBase, originalName);
			   }
	
			   else
			   {
				   characterInt = Parser.GetHeroNum(Tracker.ST.database._heroBaseCollection, originalName);
			   }
	
		   }
	
		   else if (namingItem)
		   {
			   inputField.GetComponent<UnityEngine.UI.InputField>().placeholder.GetComponent<Text>().text = Tracker.ST.uiController.currentItemBase.unidentifiedName;
			   itemImage.sprite = objectName.GetComponent<SpriteRenderer>().sprite;
		   }
	
		   else if (speaking)
		   {
				defaultField.text = "whisper";
		   }
	
		   else if (makeInt)
		   {
			   defaultField.text = "0";
			   inputField.text = "0";
		   }
	
		   if (displayImage == false)
		   {
			   itemBackground.SetActive(false);
			   itemImage.gameObject.SetActive(false);
		   }
	
		   else
		   {
			   itemBackground.SetActive(true);
			   itemImage.gameObject.SetActive(true);
		   }
	
		   gameObject.SetActive(true);
		   inputOpen = true;
	
		   displayText.text = inputText;
	
		   Time.timeScale = 0.0f;
	   }
	
	   /// <summary>
	   /// Commits the entry. Non-empty text is copied to inputEntry and the active mode consumes
	   /// it; then the panel closes and clicking, the on-screen keyboard, highlights and the
	   /// joystick are restored. With an empty field inputEntry keeps its value from open, which is
	   /// empty, except that character mode takes the placeholder and number mode takes "0".
	   /// </summary>
	   public void ApplyInputField()
    {
		   print("Applying Input");
	
		   if (inputField.text != "")
		   {
			   inputEntry = inputField.text;
		   }
	
		   if (namingCharacter)
		   {
			   // A blank name accepts the placeholder default, e.g. "Lanna" for Lannon with
			   // texture 2.
			   if (inputField.text == "")
			   {
				   inputEntry = inputField.GetComponent<UnityEngine.UI.InputField>().placeholder.GetComponent<Text>().text;
			   }
	
			   // inputEntry must be set before this call.
			   Tracker.ST.partyController.ApplyInputName();
		   }
	
		   if (namingItem)
		   {
			   Tracker.ST.uiController.ApplyItemName();
		   }
	
		   if (speaking)
		   {
			   // Spoken words are compared in lower case, e.g. "Fire" becomes "fire".
			   inputEntry = inputEntry.ToLower();
	
			   Time.timeScale = 1.0f;
		   }
	
		   if (makeInt)
		   {
			   print("int");
			   if (inputEntry == null || inputEntry == "")
			   {
				   inputEntry = "0";
			   }
	
			   int parsedEntry;
			   // TryParse gives 0 on failure, e.g. when digits overflow int, so inputNum becomes 0
			   // in that case.
			   int.TryParse(inputEntry, out parsedEntry);
			   inputNum = parsedEntry;
	
			   Time.timeScale = 1.0f;
		   }
	
		   SceneController.sceneController.disableUIClicking = false;
	
		   gameObject.SetActive(false);
		   Tracker.ST.playerController.upClickDamper = 2;
	
		   if (speaking)
		   {
			// The integer overload of Random.Range excludes its maximum, so randomTalk is 0, 1 or
			// 2 and one of dialogueSounds 21 to 23 plays.
			int randomTalk = Random.Range(0, 3);

			// Plays at 0.35 of the master volume, e.g. 0.35 when the master volume is 1.
			Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.dialogueSounds[21 + randomTalk], 0.35f * Tracker.ST.settingsController.masterSoundVolume);

			// Restores the upper-left buttons; index 1 comes back only when lore is enabled.
			for (int i = 0; i < Tracker.ST.uiController.upperLeftButtons.Count; i++)
			   {
				if (i == 1 && Tracker.ST.gameVariables.myVariables.loreEnabled)
				{
					   Tracker.ST.uiController.upperLeftButtons[i].SetActive(true);
				}

				else if (i != 1)
				{
				   Tracker.ST.uiController.upperLeftButtons[i].SetActive(true);
				}
			   }
	
			   // Restores the action bar. Index 0 always comes back, indexes 1 to 6 each come back
			   // only when their feature flag is on, and higher indexes are left as they are.
			   for (int i = 0; i < Tracker.ST.uiController.buttonLineUp.Count; i++)
			   {
				   if (i == 0)
				   {
					   Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
				   }
	
				   else if (i == 1 && Tracker.ST.gameVariables.myVariables.searchEnabled)
				   {
					   Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
				   }
	
				   else if (i == 2 && Tracker.ST.gameVariables.myVariables.campEnabled)
				   {
					   Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
				   }
	
				   else if (i == 3 && Tracker.ST.gameVariables.myVariables.handEnabled)
				   {
					   Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
				   }
	
				   else if (i == 4 && Tracker.ST.gameVariables.myVariables.talentEnabled)
				   {
					   Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
				   }
	
				   else if (i == 5 && Tracker.ST.gameVariables.myVariables.mapEnabled)
				   {
					   Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
				   }
	
				   else if (i == 6 && Tracker.ST.gameVariables.myVariables.stealthEnabled)
				   {
					   Tracker.ST.uiController.buttonLineUp[i].SetActive(true);
				   }
			   }
			   print("a");
			   // Clicking is re-enabled here only after a spoken entry.
			   SceneController.sceneController.disableAllClicking = false;
		   }
	
		   Tracker.ST.uiController.locationSelectMenu.SetActive(false);
		   // Destroys children from the last one down to index 3 and keeps the first three (0 to
		   // 2). For example, with 5 children it destroys 4 and then 3.
		   for (int i = Tracker.ST.uiController.locationSelectMenu.transform.childCount - 1; i > 2; i--)
		   {
			   Destroy(Tracker.ST.uiController.locationSelectMenu.transform.GetChild(i).gameObject);
		   }

        Tracker.ST.uiController.ToggleJoystick(Tracker.ST.gameVariables.myVariables.joystickUse);

	print("Resetting buttons from InputController");

	Tracker.ST.OSK.gameObject.SetActive(false);
	Tracker.ST.database.ResetHighlightButtons();

	// Camping highlights are restored only while camping with the inventory hidden.
	if (Tracker.ST.toggleLight.camping && !Tracker.ST.uiController.displayInventory)
	{
		Tracker.ST.toggleLight.SetCampingHighlightButtons();
	}
    }
	
	   /// <summary>
	   /// Runs only while the panel is active, because ApplyInputField deactivates this GameObject.
	   /// </summary>
	   public void Update()
    {
		// Off Android, shows the hidden on-screen keyboard when the field is focused through a
		// controller or WASD, e.g. after speak mode hid it on open.
		if (!Tracker.ST.database.onAndroid && inputField.isFocused && !Tracker.ST.OSK.gameObject.activeSelf)
		{
			if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
			{
				Tracker.ST.OSK.gameObject.SetActive(true);
				Tracker.ST.OSK.SetOSKHighlightButtons();
				print("MOOOO");
			}
			
		}

		// Return applies only while OK is enabled, so a number over the party's gold cannot be
		// submitted by key either.
		if (Input.GetKeyUp(KeyCode.Return) && okButton.interactable)
		{
			ApplyInputField();
		}

		// Outside number mode, OK stays enabled and the text stays charcoal.
		if (makeInt == false)
		   {
			   typedText.color = new Color(.1960784f, .1960784f, .1960784f, 1.0f); //charcoal
			   okButton.interactable = true;
			   return;
		   }
	
		   if (inputField.text == "")
		   {
			   typedText.color = new Color(.1960784f, .1960784f, .1960784f, 1.0f); //charcoal
			   okButton.interactable = true;
			   return;
		   }
	
		   int typedAmount;
		   // Unparseable text, e.g. a lone "-", leaves the colour and the button as they were.
		   if (!int.TryParse(inputField.text, out typedAmount))
		   {
			   return;
		   }
	
		   // A number above the party's gold turns red and disables OK, e.g. 50 typed with 40
		   // coins.
		   if (typedAmount > Tracker.ST.partyController.goldCoins)
		   {
			   typedText.color = Color.red;
	
			   okButton.interactable = false;
		   }
	
		   else
		   {
			   typedText.color = new Color(.1960784f, .1960784f, .1960784f, 1.0f); //charcoal
	
			   okButton.interactable = true;
		   }
	   }
	
	   /// <summary>
	   /// Maps a mode name to Unity's validation; an unknown name leaves the validation unchanged.
	   /// </summary>
	   public void ChangeInputType(string whatType)
    {
		   if (whatType == "string")
		   {
			   inputField.characterValidation = UnityEngine.UI.InputField.CharacterValidation.Alphanumeric;
		   }
	
		   else if (whatType == "name")
		   {
			   inputField.characterValidation = UnityEngine.UI.InputField.CharacterValidation.Name;
		   }
	
		   else if (whatType == "password")
		   {
			   inputField.characterValidation = UnityEngine.UI.InputField.CharacterValidation.EmailAddress;
		   }
	
		   else if (whatType == "int")
		   {
			   inputField.characterValidation = UnityEngine.UI.InputField.CharacterValidation.Integer;
		   }
	   }

	   /// <summary>
	   /// Puts the name of the currently selected UI object into the field, so a button's
	   /// GameObject name becomes the typed text.
	   /// </summary>
	   public void ApplyStringToInput()
    {
		print("APPLYING INPUT STRING");
		   string stringInput = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.transform.name;
		   inputField.text = (stringInput);

		// With a controller, replaces the joystick's object list with a new empty one that
		// SetTarget then fills with the OK button.
		if (Tracker.ST.database.usingController)
		{
			print("Setting Whisper Buttons");
			Tracker.ST.uiJoystickController.objectsList = new System.Collections.Generic.List<GameObject>();
			Tracker.ST.buttonHighlighter.gameObject.SetActive(true);

			StartCoroutine(SetTarget(okButton.gameObject));
		}
	}

	/// <summary>
	/// Waits until the end of the frame, then adds the target to the list the caller emptied and
	/// moves and resizes the highlighter onto it.
	/// </summary>
	public System.Collections.IEnumerator SetTarget(GameObject myTarget)
	{
		yield return new WaitForEndOfFrame();

		Tracker.ST.uiJoystickController.objectsList.Add(myTarget);
		Tracker.ST.buttonHighlighter.myTarget = myTarget;
		Tracker.ST.buttonHighlighter.AdaptToObjectSize(myTarget, true);
	}
} 
