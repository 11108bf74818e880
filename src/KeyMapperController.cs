/*
 * Lets the player rebind keyboard keys and gamepad buttons from a settings menu, shows each
 * binding on a UI label, and saves the bindings to PlayerPrefs. A label's button calls
 * BeginListeningForKeyInput or BeginListeningForInput, which record the label and use its
 * GameObject name as the name of the KeyCode field to change. Update then polls Input each frame,
 * writes the pressed key into that field by reflection, updates the label, clears keyboard labels
 * already showing that key, and saves. A joystick rebind also swaps with whichever joyB slot
 * already held the pressed button, then refreshes the pad-button sprites. Other methods switch the
 * menu between the controls and rebind button lists for pad navigation, and restore default
 * bindings.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

/// <summary>
/// Each binding is a public KeyCode field whose name is also its PlayerPrefs key and the GameObject
/// name of its UI label. Reflection relies on these names matching to link a label to its field.
/// </summary>
public class KeyMapperController : MonoBehaviour
{
    /// <summary>
    /// Set when a joystick rebind completes. While it stays true, each Update clears
    /// assigningJoyKey. Only StopKeyChecks resets it, so both Begin methods call StopKeyChecks
    /// before they start listening.
    /// </summary>
    public bool unlockNextFrame;

    public PlayerInput playerInput;

    public GameObject joystickControlView;
    public GameObject holdStartText;

    /// <summary>
    /// Keyboard bindings. These initial values are the same ones SetKeybaordDefaults restores.
    /// </summary>
    public KeyCode upKey = KeyCode.W;
    public KeyCode leftKey = KeyCode.A;
    public KeyCode downKey = KeyCode.S;
    public KeyCode rightKey = KeyCode.D;

    public KeyCode campKey = KeyCode.C;
    public KeyCode torchKey = KeyCode.T;
    public KeyCode searchKey = KeyCode.R;
    public KeyCode loreKey = KeyCode.X;

    public KeyCode actionKey = KeyCode.E;
    public KeyCode talentKey = KeyCode.Q;
    public KeyCode mapKey = KeyCode.M;
    public KeyCode stealthKey = KeyCode.Z;
    public KeyCode inventoryKey = KeyCode.I;
    public KeyCode questsKey = KeyCode.J;

    public KeyCode interact = KeyCode.F;
    public KeyCode skip = KeyCode.Space;

    public KeyCode ability0Key = KeyCode.Alpha1;
    public KeyCode ability1Key = KeyCode.Alpha2;
    public KeyCode ability2Key = KeyCode.Alpha3;
    public KeyCode ability3Key = KeyCode.Alpha4;
    public KeyCode ability4Key = KeyCode.Alpha5;
    public KeyCode ability5Key = KeyCode.Alpha6;
    public KeyCode ability6Key = KeyCode.Alpha7;
    public KeyCode ability7Key = KeyCode.Alpha8;

    public bool button0Down;
    public bool button0Up;
    public bool button0Pressed;

    /// <summary>
    /// joyBn holds the physical pad button that currently fills role n. CheckForDuplicates swaps
    /// values between these fields so that a rebind does not leave one button in two roles.
    /// </summary>
    public KeyCode joyB0 = KeyCode.JoystickButton0;
    public KeyCode joyB1 = KeyCode.JoystickButton1;
    public KeyCode joyB2 = KeyCode.JoystickButton2;
    public KeyCode joyB3 = KeyCode.JoystickButton3;
    public KeyCode joyB4 = KeyCode.JoystickButton4;
    public KeyCode joyB5 = KeyCode.JoystickButton5;
    public KeyCode joyB6 = KeyCode.JoystickButton6;
    public KeyCode joyB7 = KeyCode.JoystickButton7;

    public List<bool> gpadNorth = new List<bool> { false, false, false };//GamePad Y
    public List<bool> gpadSouth = new List<bool> { false, false, false };//GamePad A
    public List<bool> gpadWest = new List<bool> { false, false, false };//GamePad X
    public List<bool> gpadEast = new List<bool> { false, false, false };//GamePad B

    public float gpadLTriggerValue;//GamePad LT
    public float gpadRTriggerValue;//GamePad RT

    public List<bool> gpadLShoulder = new List<bool> { false, false, false };//GamePad LB
    public List<bool> gpadRShoulder = new List<bool> { false, false, false };//GamePad RB

    public List<bool> gpadStart = new List<bool> { false, false, false };
    public List<bool> gpadSelect = new List<bool> { false, false, false };

    public float gpadHorizontal;
    public float gpadVertical;

    public float gpadDPadHorizontal;
    public float gpadDPadVertical;

    public float gpadRJoyHorizontal;//RStick Horizontal
    public float gpadRJoyVertical;//RStick Vertical


    /// <summary>
    /// Sprites for pad buttons 0 to 3. SetJoyKeyImages chooses among them.
    /// </summary>
    public Sprite aImage;
    public Sprite bImage;
    public Sprite xImage;
    public Sprite yImage;

    /// <summary>
    /// Images that show the button bound to joyB0, joyB1, joyB2 and joyB3 respectively. Null
    /// entries are allowed and are skipped.
    /// </summary>
    public List<Image> aButtons;
    public List<Image> bButtons;
    public List<Image> xButtons;
    public List<Image> yButtons;

    /// <summary>
    /// Capture modes polled by Update. Each Begin method sets one of them after StopKeyChecks has
    /// cleared both.
    /// </summary>
    public bool assigningJoyKey;
    public bool assigningKeyboardKey;

    /// <summary>
    /// Name of the field that the next captured key is written to. It is "nan" while idle.
    /// </summary>
    public string keyToWaitFor = "nan";
    /// <summary>
    /// Key captured so far. None means nothing usable has been pressed yet, and a value the branch
    /// rejects stays here until it is overwritten or reset.
    /// </summary>
    public KeyCode keyRecieved;
    /// <summary>
    /// Index n is treated as the label for joyBn when CheckForDuplicates swaps a binding, so this
    /// list needs one entry per joyB field, in order.
    /// </summary>
    public List<Text> textForJoystickReassignment;
    /// <summary>
    /// The GameObject name of every label here must be a KeyCode field of this class. Otherwise the
    /// reflection lookups return null.
    /// </summary>
    public List<Text> textForKeyboardReassignment;
    public Text activeTextBox;
    /// <summary>
    /// The text the rebound joystick label showed before listening began. CheckForDuplicates gives
    /// it to the label of the slot that takes over the old button.
    /// </summary>
    public string oldJoyText;

    /// <summary>
    /// Prompt shown during joystick capture. Its parent object is hidden when capture ends.
    /// newKeyDisplay2 plays the same role for keyboard capture.
    /// </summary>
    public Text newKeyDisplay;
    public Text newKeyDisplay2;

    /// <summary>
    /// Windows that ClearWindows hides.
    /// </summary>
    public List<GameObject> windowOptions;

    /// <summary>
    /// Drives both capture modes. In a frame where a key goes down it records the held key, then
    /// commits it if the active mode accepts it. Input is handled only through these flags, so
    /// nothing happens unless a Begin method has armed a mode.
    /// </summary>
    public void Update()
    {
        // This runs before the joystick branch. A joystick rebind finished in one frame therefore
        // ends at the start of the next frame, before a new press can be read.
        if (unlockNextFrame)
        {
            assigningJoyKey = false;
        }

        //Set a keyboard key
        if (assigningKeyboardKey)
        {
            print("Assigning Keyboard Key");
            // anyKeyDown is true only in the frame a key is first pressed, so holding a key does
            // not capture again each frame.
            if (Input.anyKeyDown)
            {
                // No key is captured in a frame where the left, right or middle mouse button is
                // held.
                if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1) && !Input.GetMouseButton(2))
                {
                    // Every KeyCode up to the any-pad buttons is checked and the last one held wins.
                    // With several keys down at once, the one later in enum order is taken. The
                    // per-pad codes (Joystick1Button0 on) are skipped: a pad's press also holds
                    // the any-pad code, which the bindings and their checks use.
                    foreach (KeyCode kcode in Enum.GetValues(typeof(KeyCode)))
                    {
                        if (Input.GetKey(kcode) && kcode <= KeyCode.JoystickButton19)
                        {
                            keyRecieved = kcode;
                        }
                    }
                }
            }

            // Escape and Return are never bound. Pressing either leaves it in keyRecieved, so
            // nothing is committed until a different key is pressed.
            if (keyRecieved != KeyCode.None && keyRecieved != KeyCode.Escape && keyRecieved != KeyCode.Return)
            {
                // Clears any label in the keyboard list whose text matches the new key, and sets
                // that label's field to None.
                for (int i = 0; i < textForKeyboardReassignment.Count; i++)
                {
                    // Single-letter labels are shown in lower case, so they are upper-cased before
                    // comparing. For example, a label "w" becomes "W", which matches
                    // KeyCode.W.ToString().
                    string targettext = textForKeyboardReassignment[i].text;
                    if (targettext.Length == 1)
                    {
                        targettext = targettext.ToUpper();
                    }
                    if (targettext == keyRecieved.ToString())
                    {
                        print("Conflict: " + textForKeyboardReassignment[i].name);
                        textForKeyboardReassignment[i].text = "---";
                        // The label's name is used as the field name, so the other action that
                        // held this key becomes unbound.
                        GetType().GetField(textForKeyboardReassignment[i].name).SetValue(this, KeyCode.None);
                    }
                }

                print("Found Key: " + keyRecieved);
                print("Assigning to: " + keyToWaitFor);
                // keyToWaitFor is the GameObject name of the label that started capture. A name
                // with no matching field makes GetField return null, and the SetValue call then
                // throws.
                GetType().GetField(keyToWaitFor).SetValue(this, keyRecieved);//ACTUALLY SETTING THE NEW KEY HERE, UNDERNEATH ARE TEXT UI UPDATE AND CLEANUP
                // A single-character key name such as "W" is shown as "w", except J, which is
                // shown as "J". Longer names such as "Space" or "Alpha1" are shown unchanged.
                if (keyRecieved.ToString().Length == 1)
                {
                    activeTextBox.text = keyRecieved.ToString().ToLower();
                    if (activeTextBox.text == "j")
                    {
                        activeTextBox.text = "J";
                    }
                }
                else
                {
                    activeTextBox.text = keyRecieved.ToString();
                }

                if (keyRecieved == KeyCode.None)
                {
                    activeTextBox.text = "---";
                }

                // Ends keyboard capture and clears the captured key, so the next Update does not
                // commit it again.
                assigningKeyboardKey = false;
                keyRecieved = KeyCode.None;
                newKeyDisplay2.transform.parent.gameObject.SetActive(false);
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[32], (0.35f * Tracker.ST.settingsController.masterSoundVolume));
                // Saves every binding, not only the one just changed.
                SetPlayerPrefs();
            }
        }

        //Set a joystick key
        if (assigningJoyKey)
        {
            print("Assigning KeyJoystickboard Key");
            if (Input.anyKeyDown)
            {
                if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1) && !Input.GetMouseButton(2))
                {
                    // Same capture as the keyboard branch. A keyboard key pressed here is recorded
                    // but then rejected by the Joystick check that follows.
                    foreach (KeyCode kcode in Enum.GetValues(typeof(KeyCode)))
                    {
                        if (Input.GetKey(kcode) && kcode <= KeyCode.JoystickButton19)
                        {
                            keyRecieved = kcode;
                        }
                    }
                }
            }

            // Only JoystickButton0 to JoystickButton19 can pass. These are the only codes up to
            // JoystickButton19 whose names contain "Joystick".
            if (keyRecieved != KeyCode.None && keyRecieved.ToString().Contains("Joystick"))
            {
                // Compares against the keyboard labels, not the joystick labels, so a keyboard
                // action bound to this pad button is cleared.
                for (int i = 0; i < textForKeyboardReassignment.Count; i++)
                {
                    string targettext = textForKeyboardReassignment[i].text;
                    if (targettext.Length == 1)
                    {
                        targettext = targettext.ToUpper();
                    }
                    if (targettext == keyRecieved.ToString())
                    {
                        print("Conflict: " + textForKeyboardReassignment[i].name);
                        textForKeyboardReassignment[i].text = "---";
                        GetType().GetField(textForKeyboardReassignment[i].name).SetValue(this, KeyCode.None);
                    }
                }

                print("Found Key: " + keyRecieved);
                print("Assigning to: " + keyToWaitFor);
                // Must run before the new value is written, because it reads the field's current
                // value to find the button to give away.
                CheckForDuplicates(keyToWaitFor, keyRecieved.ToString());
                GetType().GetField(keyToWaitFor).SetValue(this, keyRecieved);//ACTUALLY SETTING THE NEW KEY HERE, UNDERNEATH ARE TEXT UI UPDATE AND CLEANUP
                // For example, "JoystickButton3" becomes "Joystick 3", which splits into
                // "Joystick" and "3", so the label reads "Button 3".
                string[] newKeySplit = keyRecieved.ToString().Replace("Button", " ").Split(' ');
                activeTextBox.text = "Button " + newKeySplit[1];
                if (keyRecieved == KeyCode.None)
                {
                    activeTextBox.text = "---";
                }


                // assigningJoyKey is left set here. The unlockNextFrame check at the top of the
                // next Update clears it.
                assigningKeyboardKey = false;
                keyRecieved = KeyCode.None;
                newKeyDisplay2.transform.parent.gameObject.SetActive(false);
                Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[32], (0.35f * Tracker.ST.settingsController.masterSoundVolume));
                // Also hides newKeyDisplay's prompt and plays the confirm sound again.
                SetJoyKeyImages();
                SetPlayerPrefs();
                unlockNextFrame = true;
            }
        }
    }

    /// <summary>
    /// Shows the parent object. ClearWindows hides it again.
    /// </summary>
    public void EnableKeyBinding()
    {
        transform.parent.gameObject.SetActive(true);
    }

    /// <summary>
    /// oldName is the joyB field being rebound and newName is the name of the pressed button. Any
    /// joyB field that already holds newName receives oldName's current button instead. This is a
    /// swap, not a clear.
    /// </summary>
    public void CheckForDuplicates(string oldName, string newName)
    {
        print("newName: " + newName);
        print("oldName: X" + oldName + "X");
        // The field must hold a JoystickButtonN code. A name without "Button", such as "None",
        // splits into a single element, and oldSplit[1] then throws.
        KeyCode newOldName = (KeyCode)GetType().GetField(oldName).GetValue(this);
        print("newOldName: " + newOldName);
        // For example, "JoystickButton2" becomes "Joystick 2", which splits into "Joystick" and
        // "2".
        string[] oldSplit = ("" + newOldName.ToString().Replace("Button", " ")).Split(' ');
        print("oldSplit: " + oldSplit[0]);//"Joystick"
        print("oldSplit: " + oldSplit[1]);//"0~7"

        // Example: rebinding joyB2 (JoystickButton2) to JoystickButton1 while joyB1 holds
        // JoystickButton1. joyB1 becomes JoystickButton2, and label 1 shows oldJoyText. If the
        // rebound field already held newName, it matches itself and is set back to the same
        // button.
        if (joyB0.ToString() == newName)
        {
            // Splitting on 'B' keeps the "Joystick" prefix. For example, "JoystickButton1" yields
            // "Joystick" and "utton1", and the prefix is then rebuilt into "JoystickButton" plus
            // the old number.
            string[] jSplit = joyB0.ToString().Split('B');
            textForJoystickReassignment[0].text = oldJoyText;
            joyB0 = (KeyCode)Enum.Parse(typeof(KeyCode), jSplit[0] + "Button" + oldSplit[1]);
        }

        if (joyB1.ToString() == newName)
        {
            string[] jSplit = joyB1.ToString().Split('B');
            textForJoystickReassignment[1].text = oldJoyText;
            joyB1 = (KeyCode)Enum.Parse(typeof(KeyCode), jSplit[0] + "Button" + oldSplit[1]);
        }

        if (joyB2.ToString() == newName)
        {
            string[] jSplit = joyB2.ToString().Split('B');
            textForJoystickReassignment[2].text = oldJoyText;
            joyB2 = (KeyCode)Enum.Parse(typeof(KeyCode), jSplit[0] + "Button" + oldSplit[1]);
        }

        if (joyB3.ToString() == newName)
        {
            string[] jSplit = joyB3.ToString().Split('B');
            textForJoystickReassignment[3].text = oldJoyText;
            joyB3 = (KeyCode)Enum.Parse(typeof(KeyCode), jSplit[0] + "Button" + oldSplit[1]);
        }

        if (joyB4.ToString() == newName)
        {
            string[] jSplit = joyB4.ToString().Split('B');
            textForJoystickReassignment[4].text = oldJoyText;
            joyB4 = (KeyCode)Enum.Parse(typeof(KeyCode), jSplit[0] + "Button" + oldSplit[1]);
        }

        if (joyB5.ToString() == newName)
        {
            string[] jSplit = joyB5.ToString().Split('B');
            textForJoystickReassignment[5].text = oldJoyText;
            joyB5 = (KeyCode)Enum.Parse(typeof(KeyCode), jSplit[0] + "Button" + oldSplit[1]);
        }

        if (joyB6.ToString() == newName)
        {
            string[] jSplit = joyB6.ToString().Split('B');
            textForJoystickReassignment[6].text = oldJoyText;
            joyB6 = (KeyCode)Enum.Parse(typeof(KeyCode), jSplit[0] + "Button" + oldSplit[1]);
        }

        if (joyB7.ToString() == newName)
        {
            string[] jSplit = joyB7.ToString().Split('B');
            textForJoystickReassignment[7].text = oldJoyText;
            joyB7 = (KeyCode)Enum.Parse(typeof(KeyCode), jSplit[0] + "Button" + oldSplit[1]);
        }
    }

    /// <summary>
    /// Rebuilds every keyboard label from its field's current value, using the same lower-case and
    /// J display rule as Update.
    /// </summary>
    public void SetKeyboardText()
    {
        for (int i = 0; i < textForKeyboardReassignment.Count; i++)
        {
            // Reads the field named by the label's GameObject. The later .name lookups return the
            // same name, because a component's name is its GameObject's name.
            KeyCode indexedKey = (KeyCode)GetType().GetField(textForKeyboardReassignment[i].gameObject.name).GetValue(this);
            string newText = "" + indexedKey;
            if (newText.Length == 1)
            {
                newText = newText.ToLower();
            }
            textForKeyboardReassignment[i].text = newText;
            if (textForKeyboardReassignment[i].text == "j")
            {
                textForKeyboardReassignment[i].text = "J";
            }

            string targettext = textForKeyboardReassignment[i].text;
            if (targettext.Length == 1)
            {
                targettext = targettext.ToUpper();
            }
            // When nothing is being captured, keyRecieved is None. An unbound field prints "None",
            // matches, and is shown as "---". Its field is set to None again.
            if (targettext == keyRecieved.ToString())
            {
                print("Conflict: " + textForKeyboardReassignment[i].name);
                textForKeyboardReassignment[i].text = "---";
                GetType().GetField(textForKeyboardReassignment[i].name).SetValue(this, KeyCode.None);
            }
        }
    }



    /// <summary>
    /// Stores each binding as its enum name under a key equal to the field name. The values are
    /// read through Tracker.ST.keyMapperController, so it saves whichever instance that refers to.
    /// </summary>
    public void SetPlayerPrefs()
    {
        PlayerPrefs.SetString("upKey", Tracker.ST.keyMapperController.upKey.ToString());
        PlayerPrefs.SetString("leftKey", Tracker.ST.keyMapperController.leftKey.ToString());
        PlayerPrefs.SetString("downKey", Tracker.ST.keyMapperController.downKey.ToString());
        PlayerPrefs.SetString("rightKey", Tracker.ST.keyMapperController.rightKey.ToString());

        PlayerPrefs.SetString("campKey", Tracker.ST.keyMapperController.campKey.ToString());
        PlayerPrefs.SetString("torchKey", Tracker.ST.keyMapperController.torchKey.ToString());
        PlayerPrefs.SetString("searchKey", Tracker.ST.keyMapperController.searchKey.ToString());
        PlayerPrefs.SetString("loreKey", Tracker.ST.keyMapperController.loreKey.ToString());
        PlayerPrefs.SetString("actionKey", Tracker.ST.keyMapperController.actionKey.ToString());
        PlayerPrefs.SetString("talentKey", Tracker.ST.keyMapperController.talentKey.ToString());
        PlayerPrefs.SetString("mapKey", Tracker.ST.keyMapperController.mapKey.ToString());
        PlayerPrefs.SetString("stealthKey", Tracker.ST.keyMapperController.stealthKey.ToString());
        PlayerPrefs.SetString("inventoryKey", Tracker.ST.keyMapperController.inventoryKey.ToString());
        PlayerPrefs.SetString("questsKey", Tracker.ST.keyMapperController.questsKey.ToString());

        PlayerPrefs.SetString("interact", Tracker.ST.keyMapperController.interact.ToString());
        PlayerPrefs.SetString("skip", Tracker.ST.keyMapperController.skip.ToString());

        PlayerPrefs.SetString("ability0Key", Tracker.ST.keyMapperController.ability0Key.ToString());
        PlayerPrefs.SetString("ability1Key", Tracker.ST.keyMapperController.ability1Key.ToString());
        PlayerPrefs.SetString("ability2Key", Tracker.ST.keyMapperController.ability2Key.ToString());
        PlayerPrefs.SetString("ability3Key", Tracker.ST.keyMapperController.ability3Key.ToString());
        PlayerPrefs.SetString("ability4Key", Tracker.ST.keyMapperController.ability4Key.ToString());
        PlayerPrefs.SetString("ability5Key", Tracker.ST.keyMapperController.ability5Key.ToString());
        PlayerPrefs.SetString("ability6Key", Tracker.ST.keyMapperController.ability6Key.ToString());
        PlayerPrefs.SetString("ability7Key", Tracker.ST.keyMapperController.ability7Key.ToString());

        PlayerPrefs.SetString("joyB0", Tracker.ST.keyMapperController.joyB0.ToString());
        PlayerPrefs.SetString("joyB1", Tracker.ST.keyMapperController.joyB1.ToString());
        PlayerPrefs.SetString("joyB2", Tracker.ST.keyMapperController.joyB2.ToString());
        PlayerPrefs.SetString("joyB3", Tracker.ST.keyMapperController.joyB3.ToString());
        PlayerPrefs.SetString("joyB4", Tracker.ST.keyMapperController.joyB4.ToString());
        PlayerPrefs.SetString("joyB5", Tracker.ST.keyMapperController.joyB5.ToString());
        PlayerPrefs.SetString("joyB6", Tracker.ST.keyMapperController.joyB6.ToString());
        PlayerPrefs.SetString("joyB7", Tracker.ST.keyMapperController.joyB7.ToString());
    }

    /// <summary>
    /// Sets each image list's sprite from joyB0 to joyB3, in order. Only JoystickButton0 to
    /// JoystickButton3 have sprites. Any other value leaves the images unchanged. For example,
    /// after a swap that sets joyB0 to JoystickButton1, the aButtons images show bImage.
    /// </summary>
    public void SetJoyKeyImages()
    {
        for (int i = 0; i < aButtons.Count; i++)
        {
            // Skips null or destroyed entries, using Unity's object-to-bool check.
            if (aButtons[i])
            {
                if (joyB0 == KeyCode.JoystickButton0)//A button
                {
                    aButtons[i].sprite = aImage;
                }
                if (joyB0 == KeyCode.JoystickButton1)//B button
                {
                    aButtons[i].sprite = bImage;
                }
                if (joyB0 == KeyCode.JoystickButton2)//X button
                {
                    aButtons[i].sprite = xImage;
                }
                if (joyB0 == KeyCode.JoystickButton3)//Y button
                {
                    aButtons[i].sprite = yImage;
                }
            }
        }

        for (int i = 0; i < bButtons.Count; i++)
        {
            if (bButtons[i])
            {
                if (joyB1 == KeyCode.JoystickButton0)//A button
                {
                    bButtons[i].sprite = aImage;
                }
                if (joyB1 == KeyCode.JoystickButton1)//B button
                {
                    bButtons[i].sprite = bImage;
                }
                if (joyB1 == KeyCode.JoystickButton2)//X button
                {
                    bButtons[i].sprite = xImage;
                }
                if (joyB1 == KeyCode.JoystickButton3)//Y button
                {
                    bButtons[i].sprite = yImage;
                }
            }
        }

        for (int i = 0; i < xButtons.Count; i++)
        {
            if (xButtons[i])
            {
                if (joyB2 == KeyCode.JoystickButton0)//A button
                {
                    xButtons[i].sprite = aImage;
                }
                if (joyB2 == KeyCode.JoystickButton1)//B button
                {
                    xButtons[i].sprite = bImage;
                }
                if (joyB2 == KeyCode.JoystickButton2)//X button
                {
                    xButtons[i].sprite = xImage;
                }
                if (joyB2 == KeyCode.JoystickButton3)//Y button
                {
                    xButtons[i].sprite = yImage;
                }
            }
        }

        for (int i = 0; i < yButtons.Count; i++)
        {
            if (yButtons[i])
            {
                if (joyB3 == KeyCode.JoystickButton0)//A button
                {
                    yButtons[i].sprite = aImage;
                }
                if (joyB3 == KeyCode.JoystickButton1)//B button
                {
                    yButtons[i].sprite = bImage;
                }
                if (joyB3 == KeyCode.JoystickButton2)//X button
                {
                    yButtons[i].sprite = xImage;
                }
                if (joyB3 == KeyCode.JoystickButton3)//Y button
                {
                    yButtons[i].sprite = yImage;
                }
            }
        }
        // Ends the joystick prompt and plays the confirm sound. This runs every time, even when no
        // sprite changed.
        newKeyDisplay.transform.parent.gameObject.SetActive(false);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[32], (0.35f * Tracker.ST.settingsController.masterSoundVolume));
    }

    /// <summary>
    /// Polls pad buttons 0 to 19 by their Input names. It returns the lowest-numbered button
    /// pressed this frame, or an empty string if none was pressed.
    /// </summary>
    public string DetectJoyKey()
    {
        for (int i = 0; i < 20; i++)
        {
        if (Input.GetKeyDown("joystick button " + i))
            {
            return "joystick button " + i;
            }
        }
        return "";
    }

    public void AssignImage()
    {

    }

    /// <summary>
    /// Arms joystick capture for the given label. Update then writes the next pad button into the
    /// field named by the label's GameObject.
    /// </summary>
    public void BeginListeningForInput(Text newActiveTextBox)
    {
        // Resets any earlier capture, including unlockNextFrame. A leftover flag from the last
        // joystick rebind would otherwise cancel this capture on the next Update.
        StopKeyChecks();

        assigningJoyKey = true;
        // Saved before anything changes, so CheckForDuplicates can give this text to the slot that
        // takes over the old button.
        oldJoyText = newActiveTextBox.text;
        newKeyDisplay.text = "Press a new Joystick Key";

        newKeyDisplay.transform.parent.gameObject.SetActive(true);

        activeTextBox = newActiveTextBox;

        string nameOfBox = newActiveTextBox.gameObject.name;

        // The label's GameObject name must match a KeyCode field name, such as joyB0.
        keyToWaitFor = nameOfBox;
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[35], (0.35f * Tracker.ST.settingsController.masterSoundVolume));
    }

    /// <summary>
    /// Arms keyboard capture for the given label. It works the same way as BeginListeningForInput
    /// but uses the keyboard prompt and does not save old text.
    /// </summary>
    public void BeginListeningForKeyInput(Text newActiveTextBox)
    {
        StopKeyChecks();

        assigningKeyboardKey = true;

        newKeyDisplay2.text = "Press a new Key";

        newKeyDisplay2.transform.parent.gameObject.SetActive(true);

        activeTextBox = newActiveTextBox;

        string nameOfBox = newActiveTextBox.gameObject.name;

        keyToWaitFor = nameOfBox;
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[35], (0.35f * Tracker.ST.settingsController.masterSoundVolume));
    }

    /// <summary>
    /// Switches pad navigation to the rebind screen. It hides the controls buttons and makes the
    /// rebind buttons the navigable list.
    /// </summary>
    public void SetKeyBindingButtons()
    {
        print("Setting Key Bindibg Buttons");

        Tracker.ST.uiJoystickController.SetWindowState("Rebind");

        for (int i = 0; i < Tracker.ST.buttonLists.controlsButtons.Count; i++)
        {
            Tracker.ST.buttonLists.controlsButtons[i].SetActive(false);
        }



        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
        Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.rebindButtons);

        for (int i = 0; i < Tracker.ST.uiJoystickController.objectsList.Count; i++)
        {
            // Targets the first rebind button that is active in the hierarchy. If none is active,
            // myTarget keeps its previous value.
            if (Tracker.ST.uiJoystickController.objectsList[i].activeInHierarchy)
            {
                Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[i];
                break;
            }
        }
        // The highlighter is only turned on for controller or WASD navigation, and only when there
        // is a target. It is never turned off here.
        if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
        {
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }
        // Runs whether or not the highlighter was shown.
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
    }

    /// <summary>
    /// Switches pad navigation back to the controls screen and shows its buttons.
    /// </summary>
    public void SetControlsButtons()
    {
        print("Setting Control Options Buttons");
        Tracker.ST.uiJoystickController.SetWindowState("Controls");

        for (int i = 0; i < Tracker.ST.buttonLists.controlsButtons.Count; i++)
        {
            Tracker.ST.buttonLists.controlsButtons[i].SetActive(true);
        }
        // Thumb-stick options are shown only on Android or Apple platforms.
        Tracker.ST.buttonLocManager.thumbStickOptions.SetActive(Tracker.ST.database.onAndroid || Tracker.ST.database.onApple);


        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
        Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.controlsButtons);

        // Targets the first controls button without checking that it is active. An empty
        // controlsButtons list makes this index throw.
        Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];

        if (Tracker.ST.database.usingController || Tracker.ST.uiJoystickController.usedWASD)
        {
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
    }

    /// <summary>
    /// Returns to idle. It hides both prompts, clears both capture modes and the captured key, and
    /// resets unlockNextFrame.
    /// </summary>
    public void StopKeyChecks()
    {
        newKeyDisplay.transform.parent.gameObject.SetActive(false);
        newKeyDisplay2.transform.parent.gameObject.SetActive(false);
        assigningJoyKey = false;
        assigningKeyboardKey = false;
        // Restores the idle marker, which is the same value as the field's initial value.
        keyToWaitFor = "nan";
        keyRecieved = KeyCode.None;
        unlockNextFrame = false;
    }

    /// <summary>
    /// Hides the key-binding panel, stops any capture, and hides every window in windowOptions.
    /// </summary>
    public void ClearWindows()
    {
        transform.parent.gameObject.SetActive(false);
        StopKeyChecks();

        for (int i = 0; i < windowOptions.Count; i++)
        {
            windowOptions[i].SetActive(false);
        }
    }

    /// <summary>
    /// Restores pad buttons 0 to 7 to roles 0 to 7.
    /// </summary>
    public void SetJoystickDefaults()
    {
        joyB0 = KeyCode.JoystickButton0;
        joyB1 = KeyCode.JoystickButton1;
        joyB2 = KeyCode.JoystickButton2;
        joyB3 = KeyCode.JoystickButton3;
        joyB4 = KeyCode.JoystickButton4;
        joyB5 = KeyCode.JoystickButton5;
        joyB6 = KeyCode.JoystickButton6;
        joyB7 = KeyCode.JoystickButton7;
        // Saves before refreshing the labels and images through the settings controller.
        SetPlayerPrefs();
        Tracker.ST.settingsController.SetKeyBindingVisuals();
    }

    /// <summary>
    /// Restores the same values as the field initializers, then saves and refreshes the visuals.
    /// </summary>
    public void SetKeybaordDefaults()
    {
        upKey = KeyCode.W;
        leftKey = KeyCode.A;
        downKey = KeyCode.S;
        rightKey = KeyCode.D;
        campKey = KeyCode.C;
        torchKey = KeyCode.T;
        searchKey = KeyCode.R;
        loreKey = KeyCode.X;
        actionKey = KeyCode.E;
        talentKey = KeyCode.Q;
        mapKey = KeyCode.M;
        stealthKey = KeyCode.Z;
        inventoryKey = KeyCode.I;
        questsKey = KeyCode.J;
        interact = KeyCode.F;
        skip = KeyCode.Space;
        ability0Key = KeyCode.Alpha1;
        ability1Key = KeyCode.Alpha2;
        ability2Key = KeyCode.Alpha3;
        ability3Key = KeyCode.Alpha4;
        ability4Key = KeyCode.Alpha5;
        ability5Key = KeyCode.Alpha6;
        ability6Key = KeyCode.Alpha7;
        ability7Key = KeyCode.Alpha8;
        SetPlayerPrefs();
        Tracker.ST.settingsController.SetKeyBindingVisuals();
    }
}
