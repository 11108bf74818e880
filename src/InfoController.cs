/*
 * Builds a vertical list of info rows, each a clone of infoTemplate with an icon, text and an
 * optional background, then stretches two parchment panels down to the last row. CreateInfoBoxes
 * builds from sprites already loaded and appends its inputs to infoBase. OpenFromMemory later
 * rebuilds a stored entry by reloading its sprites from Resources by path. CycleLeft and
 * CycleRight step the shared infoTipNum on uiController and reopen that entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class InfoController : MonoBehaviour {
    public Transform infoHolder;
    public GameObject infoTemplate;
    public Image backgroundImage;
    public Sprite backgroundSprite;
    public Image infoImage;
    public Text infoText;
    public RectTransform leftParchment;
    public RectTransform rightParchment;

    public List<InfoBase> infoBase;
    public void CreateInfoBoxes(List<string> spritePaths, List<Sprite> spritesToUse, List<bool> boolsToUse, List<string> textToUse) {
        // Destroy takes effect at the end of the frame, so the old rows are still children while
        // the new ones are added.
        foreach (Transform child in infoHolder) {
            Destroy(child.gameObject);
        }
        Vector3 spawnPos = infoTemplate.transform.position;
        Vector3 offsetVal = Vector3.zero;
        // The lists are stored by reference, not copied, so later changes to the caller's lists
        // show up in the saved entry.
        infoBase.Add(new InfoBase());
        infoBase[infoBase.Count - 1].pathOfSprites = spritePaths;
        infoBase[infoBase.Count - 1].bools = boolsToUse;
        infoBase[infoBase.Count - 1].strings = textToUse;
        // boolsToUse and textToUse are indexed with the same i, so each needs at least as many
        // entries as spritesToUse.
        for (int i = 0; i < spritesToUse.Count; i++) {
            if (boolsToUse[i]) {
                backgroundImage.sprite = backgroundSprite;
            } else {
                backgroundImage.sprite = null;
            }
            infoImage.sprite = spritesToUse[i];
            infoText.text = textToUse[i];
            GameObject template = Instantiate(infoTemplate, spawnPos + offsetVal, Quaternion.identity);
            template.transform.SetParent(infoHolder);
            template.transform.localScale = Vector3.one;
            template.SetActive(true);
            // Each row sits 40 scaled units below the one before: with canvasScale 1 and dpiValue
            // 1.5 the step is 60, so the third row is at -120.
            offsetVal[1] -= 40f * Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiValue;
        }
        // SetParent appends, so the last child is the newest row; its bottom edge becomes the
        // bottom of both parchments.
        float lowestYOffset = infoHolder.transform.GetChild(infoHolder.transform.childCount - 1).GetComponent<RectTransform>().offsetMin.y;
        leftParchment.offsetMin = new Vector2(leftParchment.offsetMin.x, lowestYOffset);
        rightParchment.offsetMin = new Vector2(rightParchment.offsetMin.x, lowestYOffset);
        leftParchment.transform.GetChild(0).transform.position = new Vector3(leftParchment.transform.GetChild(0).transform.position.x, leftParchment.transform.position.y, 0f);
    }

    public void OpenFromMemory(int openIndex) {
        Tracker.ST.uiController.aMenuIsOpen = true;
        Tracker.ST.uiController.infoController.gameObject.SetActive(true);
        foreach (Transform child in infoHolder) {
            Destroy(child.gameObject);
        }
        Vector3 spawnPos = infoTemplate.transform.position;
        Vector3 offsetVal = Vector3.zero;
        for (int i = 0; i < infoBase[openIndex].pathOfSprites.Count; i++) {
            if (infoBase[openIndex].bools[i]) {
                backgroundImage.sprite = backgroundSprite;
            } else {
                backgroundImage.sprite = null;
            }
            // Each stored path is split at its last '_': for "Icons/items_sheet_12", spritePath
            // becomes "Icons/items_sheet" and spriteNum 12, since the leading pieces are rejoined
            // with '_' and the Substring cuts the trailing '_'.
            string[] spriteInfoSplit = infoBase[openIndex].pathOfSprites[i].Split('_');
            string spritePath = "";
            int spriteNum = 9999;
            int parsNum = 9999;
            if (int.TryParse(spriteInfoSplit[spriteInfoSplit.Length - 1], out parsNum)) {
                spriteNum = parsNum;
            } else {
                spriteNum = 9999;
            }
            for (int s = 0; s < spriteInfoSplit.Length - 1; s++) {
                spritePath += spriteInfoSplit[s] + "_";
            }
            spritePath = spritePath.Substring(0, spritePath.Length - 1);
            Sprite[] multipleIconsToUse = Resources.LoadAll<Sprite>(spritePath);
            print(spritePath);
            print(spriteInfoSplit[spriteInfoSplit.Length - 1]);
            print(spriteNum);
            // A multi-sprite asset is indexed by spriteNum; a single sprite is used as it is,
            // whatever the number.
            if (multipleIconsToUse.Length > 1) {
                infoImage.sprite = multipleIconsToUse[spriteNum];
            } else {
                infoImage.sprite = multipleIconsToUse[0];
            }
            infoText.text = infoBase[openIndex].strings[i];
            GameObject template = Instantiate(infoTemplate, spawnPos + offsetVal, Quaternion.identity);
            template.transform.SetParent(infoHolder);
            template.transform.localScale = Vector3.one;
            template.SetActive(true);
            offsetVal[1] -= 40f * Tracker.ST.uiController.canvasScale * Tracker.ST.settingsController.dpiValue;
        }
        float lowestYOffset = infoHolder.transform.GetChild(infoHolder.transform.childCount - 1).GetComponent<RectTransform>().offsetMin.y;
        leftParchment.offsetMin = new Vector2(leftParchment.offsetMin.x, lowestYOffset);
        rightParchment.offsetMin = new Vector2(rightParchment.offsetMin.x, lowestYOffset);
        leftParchment.transform.GetChild(0).transform.position = new Vector3(leftParchment.transform.GetChild(0).transform.position.x, leftParchment.transform.position.y, 0f);
    }

    public void CycleLeft() {
        // CycleLeft stops at 0 and CycleRight at the last infoBase index: with 3 entries, stepping
        // right from 2 stays at 2 and reopens that entry.
        Tracker.ST.uiController.infoTipNum = Mathf.Clamp(Tracker.ST.uiController.infoTipNum - 1, 0, 9999);
        print(Tracker.ST.uiController.infoTipNum);
        OpenFromMemory(Tracker.ST.uiController.infoTipNum);
    }
    public void CycleRight() {
        Tracker.ST.uiController.infoTipNum = Mathf.Clamp(Tracker.ST.uiController.infoTipNum + 1, 0, infoBase.Count - 1);
        print(Tracker.ST.uiController.infoTipNum);
        OpenFromMemory(Tracker.ST.uiController.infoTipNum);
    }
}
[Serializable]
public class InfoBase {
    public List<string> pathOfSprites;
    public List<bool> bools;
    public List<string> strings;
}
