/*
 * Shows save-slot thumbnails and sets up controller and keyboard navigation for the menus. The
 * screenshot coroutines capture the screen to a numbered PNG and poll until that file exists and
 * can be opened exclusively. They then start GenerateSaveImage, which turns the PNG into a sprite
 * on the matching save/load button. Each Set…Buttons method picks a window state, fills
 * uiJoystickController.objectsList and points buttonHighlighter.myTarget at a default button. It
 * shows the highlighter only when a controller or WASD is in use, then resizes it to the target.
 * SetMenuButtons chooses among them by the name of the current window state, and ImportSavesFromPC
 * with RereadFile copies bundled saves into persistent storage before the thumbnails are
 * refreshed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using UnityEngine.UI;

public partial class Database : MonoBehaviour
{
    /// <summary>
    /// The screenshot is named after _savedIndex, but the wait and the load use the path built from
    /// currentDataPath and indexNum, and the result goes into slot indexNum. The waits use realtime
    /// seconds, so polling goes on while Time.timeScale is zero.
    /// </summary>
    IEnumerator TakeScreenShotAndroidDelayed(int indexNum)
    {
        // This check only logs a message; nothing below depends on deletedPath.
        if (File.Exists(deletedPath) == false)
        {
            print("Image file has been deleted");
        }

        // Unity writes the capture at the end of the frame, so the file is not there yet on the
        // next line. On mobile platforms a relative name like this one is placed under the
        // persistent data path, whereas the Windows variant prefixes currentDataPath itself.
        ScreenCapture.CaptureScreenshot(SAVE_FILE + "saveScreenshot" + _savedIndex + ".PNG");
        print("TOOK SCREENSHOT and sent file to: " + this.deletedPath);
        string filePath = currentDataPath + SAVE_FILE + "saveScreenshot" + indexNum + ".PNG";

        // This waits a single frame only when a file with this name already exists, such as one
        // left by an earlier capture; otherwise control goes straight to the polling loops.
        if (File.Exists(filePath) == true)
        {
            yield return new WaitForEndOfFrame();
        }

        // The message is printed before the file is confirmed; the loops below do the confirming.
        print("A New File Has Been Created");
        FileInfo fi1 = new FileInfo(filePath);

        // The Apple and OSX branches build a new FileInfo on every poll, because a FileInfo caches
        // its Exists state after first use and would not see the file appear.
        if (onApple)
        {
           
            while (fi1 == null || fi1.Exists == false || IsFileLocked(fi1) == true)
            {
                yield return new WaitForSecondsRealtime(0.01f);
                fi1 = new FileInfo(filePath); 
            }
        }
        else if (onOSX)
        {
            while (fi1 == null || fi1.Exists == false || IsFileLocked(fi1) == true)
            {
                yield return new WaitForSecondsRealtime(0.01f);
                fi1 = new FileInfo(filePath);
            }
        } else
        {
            // Here File.Exists is queried afresh on each pass, and fi1 is reused only for the lock
            // probe, which opens the file anew on each call.
            while (File.Exists(filePath) == false || IsFileLocked(fi1) == true)
            {
                
                yield return new WaitForSecondsRealtime(0.01f);
            }
        }

        // After the file is present and unlocked, there is one more half-second realtime pause
        // before the image is loaded.
        yield return new WaitForSecondsRealtime(0.5f);
        StartCoroutine(GenerateSaveImage(indexNum, false));
    }

    /// <summary>
    /// This is the Windows form of the capture: it writes to a full path under currentDataPath and
    /// uses a single existence-and-lock polling loop on every platform.
    /// </summary>
    IEnumerator TakeScreenShotWindowsDelayed(int indexNum)
    {
        if (File.Exists(deletedPath) == false)
        {
            print("Image file has been deleted");
        }

        ScreenCapture.CaptureScreenshot(currentDataPath + SAVE_FILE + "saveScreenshot" + _savedIndex + ".PNG");
        print("TOOK SCREENSHOT and sent file to: " + this.deletedPath);
        string filePath = currentDataPath + SAVE_FILE + "saveScreenshot" + indexNum + ".PNG";

        if (File.Exists(filePath) == true)
        {
            yield return new WaitForEndOfFrame();
        }

        print("A New File Has Been Created");
        FileInfo fi1 = new FileInfo(filePath);
        while (File.Exists(filePath) == false || IsFileLocked(fi1) == true)
        {
            yield return new WaitForSecondsRealtime(0.01f);
        }
        yield return new WaitForSecondsRealtime(0.5f);
        StartCoroutine(GenerateSaveImage(indexNum, false));
    }

    /// <summary>
    /// This polls every 0.01 realtime seconds until nothing exists at deletedPath, then reloads the
    /// thumbnail for slot indexNum.
    /// </summary>
    IEnumerator WaitToGenerateSaveImages(int indexNum)
    {
        while (File.Exists(deletedPath) == true)
        {
            yield return new WaitForSecondsRealtime(0.01f);
        }

        if (File.Exists(deletedPath) == false)
        {
            print("Image file has been deleted");
        }

        StartCoroutine(GenerateSaveImage(indexNum, false));
    }

    /// <summary>
    /// The check tries an exclusive read/write open. Any IOException, including a file that is not
    /// found, makes it return true. Other exceptions, such as access denied, are not caught and
    /// reach the caller.
    /// </summary>
    bool IsFileLocked(FileInfo file)
    {
        FileStream stream = null;

        try
        {
            stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
        }
        catch (IOException)
        {
            //the file is unavailable because it is:
            //still being written to
            //or being processed by another thread
            //or does not exist (has already been processed)
            return true;
        }
        finally
        {
            // The probe stream is closed in finally, so a successful check does not itself leave
            // the file locked for the loader.
            if (stream != null)
                stream.Close();
        }

        //file is not locked
        return false;
    }

    /// <summary>
    /// This loops over the twelve slots, 0 to 11. If lastSaveChanged equals a slot number, only
    /// that slot is refreshed; 99 refreshes all twelve; any other value refreshes none. For
    /// example, lastSaveChanged = 3 waits one frame and then starts the load for slot 3. With 99,
    /// the loads are spread across twelve frames.
    /// </summary>
    IEnumerator GenerateSaveImages()
    {
        for (int i = 0; i < 12; i++)
        {
            if (this.lastSaveChanged == i || this.lastSaveChanged == 99)
            {
                yield return new WaitForEndOfFrame();
                StartCoroutine(GenerateSaveImage(i, false));
            }
        }
    }

    /// <summary>
    /// Every slot from 0 to 11 is refreshed from its "Backup.PNG" file, one per frame. The results
    /// go into the same button indexes as the normal thumbnails.
    /// </summary>
    IEnumerator GenerateBackupSaveImages()
    {
        for (int i = 0; i < 12; i++)
        {
            yield return new WaitForEndOfFrame();
            StartCoroutine(GenerateSaveImage(i, true));
        }
    }

    /// <summary>
    /// A missing file does nothing, so the button keeps whatever sprite it had. indexNum must be a
    /// valid index into uiController.saveLoadButtons, and the button needs at least three children,
    /// because the sprite goes on child 2.
    /// </summary>
    IEnumerator GenerateSaveImage(int indexNum, bool backup)
    {
        // This short realtime delay runs before any file access, so a load started in the same
        // frame as a capture does not read at once.
        yield return new WaitForSecondsRealtime(0.01f);
        Texture2D texture = null;
        byte[] bytes;
        string filePath = "";
        if (backup == true)
        {
            filePath = currentDataPath + SAVE_FILE + "saveScreenshot" + indexNum + "Backup.PNG";
        }
        else
        {
            filePath = currentDataPath + SAVE_FILE + "saveScreenshot" + indexNum + ".PNG";
        }

        if (File.Exists(filePath))
        {
            bytes = File.ReadAllBytes(filePath);
            // The 2x2 size is only a placeholder; LoadImage resizes the texture to the PNG's real
            // dimensions.
            texture = new Texture2D(2, 2);
            texture.LoadImage(bytes);
            // The sprite covers the whole texture, with its pivot at the bottom-left corner, 1
            // pixel per unit and a full-rect mesh.
            Sprite testSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 1f, 0, SpriteMeshType.FullRect);
            uiController.saveLoadButtons[indexNum].transform.GetChild(2).GetComponent<Image>().sprite = testSprite;
        }
    }

    /// <summary>
    /// This loads the thumbnail for _savedIndex into button 12, the entry after the twelve slot
    /// buttons 0 to 11. It also sets that button's label and the save-time text on its parent. For
    /// example, with _savedIndex = 4 it reads saveScreenshot4.PNG and labels the button "Save 4".
    /// If the file is missing, nothing is changed, labels included.
    /// </summary>
    public IEnumerator GenerateOldSaveImage()
    {
        yield return new WaitForSecondsRealtime(0.01f);
        Texture2D texture = null;
        print(currentDataPath + SAVE_FILE + "saveScreenshot" + _savedIndex + ".PNG");
        byte[] bytes;
        string filePath = currentDataPath + SAVE_FILE + "saveScreenshot" + _savedIndex + ".PNG";

        if (File.Exists(filePath))
        {
            bytes = File.ReadAllBytes(filePath);
            texture = new Texture2D(2, 2);
            texture.LoadImage(bytes);
            Sprite testSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 1f, 0, SpriteMeshType.FullRect);
            uiController.saveLoadButtons[12].transform.GetChild(2).GetComponent<Image>().sprite = testSprite;

            // Slot 10 is shown as "Autosave" instead of a numbered save.
            if (_savedIndex != 10)
            {
                uiController.saveLoadButtons[12].transform.GetChild(3).GetComponent<Text>().text = "Save " + _savedIndex;
            }
            else
            {
                uiController.saveLoadButtons[12].transform.GetChild(3).GetComponent<Text>().text = "Autosave";
            }

            // The time text is written to child 1 of the button's parent, not to the button
            // itself.
            uiController.saveLoadButtons[12].transform.parent.GetChild(1).GetComponent<Text>().text = GetPrefSaveTime(uiController.saveLoadButtons[12], "", 1, _savedIndex);
        }
    }

    /// <summary>
    /// The sound and the focus are chosen by the state after the flip. Closing plays menuSounds[47]
    /// and moves the highlighter back to introButtons[5]. Opening plays menuSounds[48] and leaves
    /// the highlighter where it is. Both play at 0.35 times the master volume.
    /// </summary>
    public void ToggleChangeLog()
    {
        changeLogDsisplay.SetActive(!changeLogDsisplay.activeSelf);

        if (changeLogDsisplay.activeSelf == false)
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[47], 0.35f * Tracker.ST.settingsController.masterSoundVolume);
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.introButtons[5];
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
        else
        {
            Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[48], 0.35f * Tracker.ST.settingsController.masterSoundVolume);
        }
    }

    /// <summary>
    /// The same sound plays whether the panel opens or closes, at the full master volume.
    /// </summary>
    public void ToggleMusicSoundAttribution()
    {
        musicSoundDisplay.SetActive(!musicSoundDisplay.activeSelf);
        Tracker.ST.soundController.sfxPlayer.PlayOneShot(Tracker.ST.soundController.menuSounds[25], 1f * Tracker.ST.settingsController.masterSoundVolume);
    }

    /// <summary>
    /// This walks allBlinkers from the last index down and skips null entries. Each live blinker
    /// has its coroutine stopped before DestroyButton runs. allBlinkers itself is not cleared here.
    /// </summary>
    public void ClearBlinkers()
    {
        for (int i = Tracker.ST.gameVariables.allBlinkers.Count - 1; i > -1; i--)
        {
            if (Tracker.ST.gameVariables.allBlinkers[i] != null)
            {
                StopCoroutine(Tracker.ST.gameVariables.allBlinkers[i].blinker);
                Tracker.ST.gameVariables.allBlinkers[i].DestroyButton();
            }
        }
        // Icon highlighters are destroyed and the list is then cleared, so it holds no destroyed
        // references afterwards.
        for (int i = 0; i < Tracker.ST.gameVariables.iconHighlighters.Count; i++)
        {
            if (Tracker.ST.gameVariables.iconHighlighters != null)
            {
                Destroy(Tracker.ST.gameVariables.iconHighlighters[i]);
            }
        }
        Tracker.ST.gameVariables.iconHighlighters.Clear();
        Tracker.ST.uiController.DeactivateTooltipButton();

        // Destroying children while iterating the transform works because Unity's Destroy takes
        // effect only after the current frame's update.
        foreach (Transform i in Tracker.ST.uiController.questAlertHolder)
        {
            Destroy(i.gameObject);
        }

        // flyingButtons entries are destroyed, but the list keeps its references.
        foreach (GameObject i in uiController.flyingButtons)
        {
            Destroy(i);
        }
    }

    /// <summary>
    /// Each call flips currentDataPath between originalDataPath and the Android jar URL. The
    /// bundled TextAssets are still always written under originalDataPath.
    /// </summary>
    public void ImportSavesFromPC()
    {
        if(currentDataPath == originalDataPath)
        {
            currentDataPath = "jar:file://" + Application.dataPath + "!/assets"; //ANDROID
        }
        else
        {
            currentDataPath = originalDataPath;
        }

        print("New Path: " + currentDataPath);
        List<TextAsset> loadedPrefabs = new List<TextAsset>();

        // Every TextAsset under a Resources folder named "Saves" is collected. Each one is then
        // written out as its asset name plus ".xml".
        foreach (TextAsset obj in Resources.LoadAll("Saves", typeof(TextAsset)))
        {
            Debug.Log("prefab found: " + obj.name);
            loadedPrefabs.Add(obj);
        }

        print(loadedPrefabs.Count);
        for (int i = 0; i < loadedPrefabs.Count; i++)
        {
            File.WriteAllBytes(originalDataPath + "/" + loadedPrefabs[i].name + ".xml", loadedPrefabs[i].bytes);
        }

        // This re-copies the twelve save files and their screenshots through RereadFile; its
        // returned text is discarded. GenerateSaveImages then refreshes thumbnails only as
        // lastSaveChanged allows.
        for (int i = 0; i < 12; i++)
        {
            RereadFile("SAVEGAME" + i + ".xml");
            RereadFile("SAVEGAMEsaveScreenshot" + i + ".PNG");
        }
        StartCoroutine(GenerateSaveImages());
    }

    /// <summary>
    /// The source is chosen per platform: onApple is tested before onAndroid, and the Windows
    /// editor uses StreamingAssets. On any other platform the source stays empty, File.Exists fails
    /// and the method returns null. For example, "SAVEGAME3.xml" in the Windows editor copies
    /// StreamingAssets/SAVEGAME3.xml to persistentDataPath/SAVEGAME3.xml and returns its text.
    /// </summary>
    public string RereadFile(string fileName)
    {
        string filePath = Path.Combine(Application.persistentDataPath, fileName);
        string platform = "";

        if (onApple == true)
        {
            platform = Application.dataPath + "/Raw/" + fileName;
        }
        else if (onAndroid == true)
        {
            platform = "jar:file://" + Application.dataPath + "!/assets/" + fileName;
        }
        else if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            platform = Path.Combine(Application.streamingAssetsPath, fileName);
        }
        print(platform);
        // Paths with a URL scheme, such as the jar: form built for Android, are read through WWW,
        // because File cannot open them.
        if (platform.Contains("://"))
        {
            if (onApple == true)
            {
                print("I am on iOS");
            }
            else if (onOSX == true)
            {
                print("I am on OSX");
            }
            else if (onAndroid == true)
            {
                print("I am on Android");
            }

            WWW reader = new WWW(platform);
            // This spins on isDone without yielding, so the caller is blocked until the request
            // finishes.
            while (!reader.isDone) { }
            if (string.IsNullOrEmpty(reader.error))
            {
                // On success the downloaded bytes replace any existing file at the persistent data
                // path.
                File.WriteAllBytes(filePath, reader.bytes);
            }
            else
            {
                Debug.Log("ERROR: the file DB named " + fileName + " doesn't exist in the StreamingAssets Folder, please copy it there.");
                return null;
            }
        }
        else
        {
            print("I am on PC, Iphone or Mac");
            if (File.Exists(platform))
                File.Copy(platform, filePath, true);
            else
            {
                Debug.Log("ERROR: the file DB named " + fileName + " doesn't exist in the StreamingAssets Folder, please copy it there.");
                return null;
            }
        }

        //File is done copying
        StreamReader stream = new StreamReader(filePath);
        // The text comes from the copy in persistentDataPath, not from the source, so it reflects
        // what was actually written.
        string jsonFile = stream.ReadToEnd();
        stream.Close();
        return jsonFile;
    }

    /// <summary>
    /// The other setters follow the same pattern. When a controller or WASD is in use and there is
    /// a target, the highlighter is shown. It is never hidden here, and AdaptToObjectSize runs
    /// either way.
    /// </summary>
    public void SetPreferenceButtons()
    {
        print("Setting Preferences Buttons");
        Tracker.ST.uiJoystickController.SetWindowState("Preferences");
        Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.preferencesButtons;
        Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.preferencesButtons[0];

        if (usingController == true || Tracker.ST.uiJoystickController.usedWASD == true)
        {
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        // After the buttons are set, useDelay on the settings controller is set to 0.5.
        Tracker.ST.settingsController.useDelay = 0.5f;
    }

    /// <summary>
    /// In a menu scene this sets the MainMenu state first, so SetMenuButtons then dispatches to
    /// SetMainMenuButtons. Elsewhere an open preferences panel takes priority over the settings
    /// list.
    /// </summary>
    public void SetSettingsButtons()
    {
        if (SceneController.sceneController.inMenu == true)
        {
            Tracker.ST.uiJoystickController.SetWindowState("MainMenu");
            SetMenuButtons();
        }
        else
        {
            print("Setting Settings Buttons");
            if (Tracker.ST.uiController.settingsPreferencesElements[0].activeSelf)
            {
                SetPreferenceButtons();
            }
            else
            {

                Tracker.ST.uiJoystickController.SetWindowState("Settings");
                Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.settingsButtons;
                Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.settingsButtons[0];
                if (usingController == true || Tracker.ST.uiJoystickController.usedWASD == true)
                {
                    if (Tracker.ST.buttonHighlighter.myTarget)
                    {
                        Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                    }
                }
                Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
            }
        }
    }

    /// <summary>
    /// This has the same branching as SetSettingsButtons. For example, if SetSettingsButtons ran
    /// first, the list becomes the settings buttons followed by the achievement buttons, and the
    /// focus starts on the first achievement.
    /// </summary>
    public void SetAchievementButtons()
    {
        if (SceneController.sceneController.inMenu == true)
        {
            Tracker.ST.uiJoystickController.SetWindowState("MainMenu");
            SetMenuButtons();
        }
        else
        {
            print("Setting Achievement Buttons");
            if (Tracker.ST.uiController.settingsPreferencesElements[0].activeSelf)
            {
                SetPreferenceButtons();
            }
            else
            {

                Tracker.ST.uiJoystickController.SetWindowState("Settings");
                // Unlike the other setters, this appends to a copy of whatever objectsList already
                // holds instead of replacing it.
                Tracker.ST.uiJoystickController.objectsList = new List<GameObject>(Tracker.ST.uiJoystickController.objectsList);
                Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.achievementButtons);
                Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.achievementButtons[0];
                if (usingController == true || Tracker.ST.uiJoystickController.usedWASD == true)
                {
                    if (Tracker.ST.buttonHighlighter.myTarget)
                    {
                        Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                    }
                }
                Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
            }
        }
    }

    /// <summary>
    /// minorMajor = 0 selects the minor-bug buttons, and any other value selects the major ones.
    /// The chosen list must not be empty, because its first entry becomes the target.
    /// </summary>
    public void SetErrorButtons(int minorMajor)
    {
        print("Setting Minor Erorr Buttons");
        Tracker.ST.uiJoystickController.SetWindowState("Settings");
        if (minorMajor == 0)
        {
            Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.minorBugButtons;
        }
        else
        {
            Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.majorBugButtons;
        }
        Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
        if (usingController == true || Tracker.ST.uiJoystickController.usedWASD == true)
        {
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
    }

    /// <summary>
    /// This only shows the highlighter, and only when the state is neither Intro nor None and a
    /// target exists. It does not look at the controller or WASD flags.
    /// </summary>
    public void SetHighlighterVisibility()
    {
        if (Tracker.ST.uiJoystickController.m_WindowState.ToString() != "Intro" && Tracker.ST.uiJoystickController.m_WindowState.ToString() != "None")
        {
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// This resets the highlighter sprite and removes any dropdown mimic, then dispatches on the
    /// string name of the window state. Intro and None clear everything. A state not listed here,
    /// such as Respec, leaves the list and the target unchanged.
    /// </summary>
    public void SetMenuButtons()
    {
        print("Set Menu Buttons");
        Tracker.ST.buttonHighlighter.myImage.sprite = Tracker.ST.buttonHighlighter.mySprites[0];
        if (Tracker.ST.buttonHighlighter.dropDownMimic)
        {
            Destroy(Tracker.ST.buttonHighlighter.dropDownMimic);
        }
        if (Tracker.ST.uiJoystickController.m_WindowState.ToString() == "Intro" || Tracker.ST.uiJoystickController.m_WindowState.ToString() == "None")
        {
            ResetHighlightButtons();
        }
        else if (Tracker.ST.uiJoystickController.m_WindowState.ToString() == "MainMenu")
        {
            SetMainMenuButtons();
        }
        else if (Tracker.ST.uiJoystickController.m_WindowState.ToString() == "Preferences")
        {
            SetPreferenceButtons();
        }
        else if (Tracker.ST.uiJoystickController.m_WindowState.ToString() == "Credits")
        {
            SetCreditsButtons();
        }
        else if (Tracker.ST.uiJoystickController.m_WindowState.ToString() == "SaveLoad")
        {
            SetSaveLoadButtons();
        }
        else if (Tracker.ST.uiJoystickController.m_WindowState.ToString() == "CharacterCreate")
        {
            SetCharCreationButtons();
        }
        else if (Tracker.ST.uiJoystickController.m_WindowState.ToString() == "Settings")
        {
            SetSettingsButtons();
        }
        else if (Tracker.ST.uiJoystickController.m_WindowState.ToString() == "Input")
        {
            SetInputHighlightButtons();
        }
        else if (Tracker.ST.uiJoystickController.m_WindowState.ToString() == "Traits")
        {
            SetTraitsHighlightButtons();
        }
        else if (Tracker.ST.uiJoystickController.m_WindowState.ToString() == "Camping")
        {
            Tracker.ST.toggleLight.SetCampingHighlightButtons();
        }
        else if (Tracker.ST.uiJoystickController.m_WindowState.ToString() == "Controls")
        {
            Tracker.ST.keyMapperController.SetControlsButtons();
        }
        else if (Tracker.ST.uiJoystickController.m_WindowState.ToString() == "Rebind")
        {
            Tracker.ST.keyMapperController.SetKeyBindingButtons();
        }
        else if (Tracker.ST.uiJoystickController.m_WindowState.ToString() == "Thumbsticks")
        {
           Tracker.ST.buttonLocManager.SetThumbstickContollerButtons();
        }
    }

    /// <summary>
    /// skillSelectionButtons is copied, so appending the active tabs does not change the list
    /// stored in buttonLists. The first child of each active tab is added in hierarchy order.
    /// </summary>
    public void SetTraitsHighlightButtons()
    {
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>(Tracker.ST.buttonLists.skillSelectionButtons);

        for (int i = 0; i < Tracker.ST.uiController.newSkillsTabHolder.childCount; i++)
        {
            if (Tracker.ST.uiController.newSkillsTabHolder.GetChild(i).gameObject.activeSelf)
            {
                Tracker.ST.uiJoystickController.objectsList.Add(Tracker.ST.uiController.newSkillsTabHolder.GetChild(i).GetChild(0).gameObject);
            }
        }

        print("Setting Skill Select Buttons");
        Tracker.ST.uiJoystickController.SetWindowState("Traits");

        // The target is the first active tab's button. If no tab is active, myTarget keeps its
        // previous value.
        for (int i = 0; i < Tracker.ST.uiController.newSkillsTabHolder.childCount; i++)
        {
            if (Tracker.ST.uiController.newSkillsTabHolder.GetChild(i).gameObject.activeSelf)
            {
                Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiController.newSkillsTabHolder.GetChild(i).GetChild(0).gameObject;
                break;
            }
        }

        if (Tracker.ST.database.usingController == true || Tracker.ST.uiJoystickController.usedWASD == true)
        {
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);

        // AdaptToObjectSize runs again at the end of the frame, so the highlighter picks up the
        // target's size after this frame's updates.
        StartCoroutine(DelayMapToTarget());

        print("xxxxx " + Tracker.ST.buttonHighlighter.myTarget.name);
    }

    public IEnumerator DelayMapToTarget()
    {
        yield return new WaitForEndOfFrame();
        // This check also skips the resize when the target was destroyed during the frame.
        if (Tracker.ST.buttonHighlighter.myTarget)
        {
            Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        }
    }

    /// <summary>
    /// The list is built fresh: the input buttons, then the buttons generated under
    /// locationSelectMenu, then the first on-screen keyboard set. The highlighter is fitted to
    /// inputButtons[0] before the extra buttons are added.
    /// </summary>
    public void SetInputHighlightButtons()
    {
        print("Setting Input Highlight Buttons");
        Tracker.ST.uiJoystickController.SetWindowState("Input");
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
        Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.inputButtons);
        Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.inputButtons[0];
        if (Tracker.ST.database.usingController == true || Tracker.ST.uiJoystickController.usedWASD == true)
        {
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
        print("GETTING LOCATION/WORD BUTTONS");
        Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.GetListFromGeneratedList(Tracker.ST.uiController.locationSelectMenu.transform, false, 0, 2));
        print("GETTING LOCATION/WORD BUTTONS");
        Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.oskButtons1);
    }

    /// <summary>
    /// objectsList is set to the stored list itself, not a copy. The target comes from
    /// uiController.saveLoadButtons at _savedIndex, which is a different list. No window state is
    /// set here.
    /// </summary>
    public void SetSaveLoadButtons()
    {
        print("Setting SaveLoad Buttons");
        Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.saveLoadButtons;
        Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiController.saveLoadButtons[Tracker.ST.database._savedIndex].gameObject;
        if (usingController == true || Tracker.ST.uiJoystickController.usedWASD == true)
        {
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
    }

    /// <summary>
    /// The respec buttons are copied into a new list, so the source list in buttonLists is never
    /// extended.
    /// </summary>
    public void SetRespecHighLightButtons()
    {
        print("Setting New Character Buttons");
        Tracker.ST.uiJoystickController.SetWindowState("Respec");
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
        Tracker.ST.uiJoystickController.objectsList.AddRange(Tracker.ST.buttonLists.respectButtons);
        // Targets the trait button while it is active in the hierarchy, and the respec menu's
        // accept button otherwise.
        if (selectTraitButton.gameObject.activeInHierarchy == true)
        {
            Tracker.ST.buttonHighlighter.myTarget = selectTraitButton.gameObject;
        }
        else
        {
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.respecMenu.acceptButton.gameObject;
        }
        if (usingController == true || Tracker.ST.uiJoystickController.usedWASD == true)
        {
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
    }

    /// <summary>
    /// While the binary choice dialog is open, navigation covers only its buttons and starts on the
    /// "no" button. Otherwise it starts on the first new-game button.
    /// </summary>
    public void SetCharCreationButtons()
    {
        print("Setting Char Creation Buttons");
        if (Tracker.ST.binaryChoiceController.gameObject.activeSelf)
        {
            Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.binaryChoiceButtons;
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.binaryChoiceController.noButton.gameObject;
        }
        else
        {
            Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.newGameButtons;
            Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.uiJoystickController.objectsList[0];
        }
        if (usingController == true || Tracker.ST.uiJoystickController.usedWASD == true)
        {
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
    }

    /// <summary>
    /// An open preferences panel wins. Next, in menu_start before readyToSkipAnimation is set, the
    /// intro buttons are used, starting at joyButtonTarget. After that, an open settings panel
    /// outside menu_start goes to SetSettingsButtons. Anything else, such as menu_start once the
    /// animation can be skipped, resets and hides the highlighter.
    /// </summary>
    public void SetMainMenuButtons()
    {
        print("Setting Main Buttons");
        if (Tracker.ST.uiController.settingsPreferencesElements[0].activeSelf)
        {
            SetPreferenceButtons();
        }
        else
        {
            if (SceneController.sceneController.sceneName == "menu_start" && readyToSkipAnimation == false)
            {
                print("a");
                Tracker.ST.uiJoystickController.SetWindowState("MainMenu");
                Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.introButtons;
                Tracker.ST.buttonHighlighter.myTarget = joyButtonTarget;
                if (usingController == true || Tracker.ST.uiJoystickController.usedWASD == true)
                {
                    if (Tracker.ST.buttonHighlighter.myTarget)
                    {
                        Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
                    }
                }
                Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
            }
            else
            {
                if (Tracker.ST.uiController.settingsUIElements[0].activeSelf  == true && SceneController.sceneController.sceneName != "menu_start")
                {
                    print("b");
                    Tracker.ST.database.SetSettingsButtons();
                }
                else
                {
                    print("c");
                    ResetHighlightButtons();
                }
            }
        }
    }


    /// <summary>
    /// This empties navigation: the state becomes None, objectsList gets a new empty list, the
    /// highlighter is hidden, the dropdown mimic is destroyed and the target is cleared last, after
    /// it has been logged.
    /// </summary>
    public void ResetHighlightButtons()
    {
        if (Tracker.ST.buttonHighlighter.myTarget)
        {
            print(Tracker.ST.buttonHighlighter.myTarget.name);
        }
        print("Reset Buttons");
        Tracker.ST.uiJoystickController.SetWindowState("None");
        Tracker.ST.uiJoystickController.objectsList = new List<GameObject>();
        Tracker.ST.buttonHighlighter.gameObject.SetActive(false);
        if (Tracker.ST.buttonHighlighter.dropDownMimic)
        {
            Destroy(Tracker.ST.buttonHighlighter.dropDownMimic);
        }
        Tracker.ST.buttonHighlighter.myTarget = null;
    }

    /// <summary>
    /// objectsList is the stored credits list itself, and the focus starts on its first entry.
    /// </summary>
    public void SetCreditsButtons()
    {
        print("Setting Credits");
        Tracker.ST.uiJoystickController.SetWindowState("Credits");
        Tracker.ST.uiJoystickController.objectsList = Tracker.ST.buttonLists.creditsButtons;
        Tracker.ST.buttonHighlighter.myTarget = Tracker.ST.buttonLists.creditsButtons[0];
        if (usingController == true || Tracker.ST.uiJoystickController.usedWASD == true)
        {
            if (Tracker.ST.buttonHighlighter.myTarget)
            {
                Tracker.ST.buttonHighlighter.gameObject.SetActive(true);
            }
        }
        Tracker.ST.buttonHighlighter.AdaptToObjectSize(Tracker.ST.buttonHighlighter.myTarget, true);
    }

    public void FixMonsterLore()
    {
        List<MonsterBase> tempList = new List<MonsterBase>();
    }
}
