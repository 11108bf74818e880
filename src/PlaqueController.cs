/*
 * Lets the player read a world plaque or open a message board by clicking it within reach. A plain
 * plaque opens an alert on mouse down, showing its single message or the next of several in a
 * loop. It then records the read: keyword, conversation stats, achievement progress, and any mark
 * or rune knowledge. A message board acts on mouse up instead. The scene controller keeps a list
 * of the plaques while they are visible to a camera.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlaqueController : MonoBehaviour
{
    /// <summary>
    /// Base reach in world units; the telekinesis range is added at click time.
    /// </summary>
    public float viewRange = 1.65f;

    [TextArea(5, 20)]
    public string plaqueMessage;

    public bool multipleMessages;

    public List<string> plaqueMessages;

    public Sprite mySprite;

    /// <summary>
    /// Index of the next message shown when multipleMessages is set; it wraps to 0 after the last
    /// one.
    /// </summary>
    public int readIndex;

    public string townsfolkName;

    public string giveKeyword;

    public bool isMessageBoard;

    /// <summary>
    /// 999999 means there is no mark to learn; runeIndex uses the same value the same way.
    /// </summary>
    public int markIndex = 999999;

    public int runeIndex = 999999;

    /// <summary>
    /// Handles plain plaques only; message boards return here and use OnMouseUp.
    /// </summary>
    public void OnMouseDown()
   {
	   if (isMessageBoard)
	   {
		   return;
	   }

	   print("Mousrdown On Plaque");

	   // The click-blocking flags are ignored while a plaque alert is already open, so another
	   // plaque can still be clicked then.
	   if (SceneController.sceneController.clickingDeactivated || SceneController.sceneController.disableAllClicking || SceneController.sceneController.disableUIClicking)
	   {
		   if (!Tracker.ST.uiController.alertController.plaqueOpen)
		   {
			   return;
		   }
	   }

	if (Tracker.ST.uiController.bookController.gameObject.activeSelf)
	{
		return;
	}
	   if (Tracker.ST.uiController.screenIsCoveredByMenu || Tracker.ST.uiController.aFloatingMenuIsOpen)
	   {
		   print("Plaque convered by UI");
		   return;
	   }

	   // Example: a viewRange of 1.65 and a telekinesis range of 2 allow reading from under 3.65
	   // units away.
	   if (Vector2.Distance(Tracker.ST.player.transform.position, transform.position) < viewRange + Tracker.ST.spellDetails.telekinesisRange)
	   {
		   print("Opening Alert from PlaqueController");
		   Tracker.ST.gameVariables.tutorialObject = gameObject;
		   if (!multipleMessages)
		   {
			   Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().OpenAlert(plaqueMessage, 0.0f, false, "", false, false, false, null, true);
		   }
	
           else
		   {
			   // With three messages, readIndex shows 0, 1, 2 and then 0 again.
			   Tracker.ST.uiController.alertScroll.GetComponent<AlertController>().OpenAlert(plaqueMessages[readIndex], 0.0f, false, "", false, false, false, null, true);
		
		       readIndex += 1;
		
		       if (readIndex >= plaqueMessages.Count)
		       {
			       readIndex = 0;
		       }
           }

	// Marks the open alert as a plaque alert and points it at this plaque.
	Tracker.ST.uiController.alertController.plaqueOpen = true;
	Tracker.ST.uiController.alertController.currentPlaque = this;

	Tracker.ST.uiController.interactionJoystick.selectionHighlighter.SetActive(true);
	// Places the selection highlighter at the plaque's screen position.
	Tracker.ST.uiController.interactionJoystick.selectionHighlighterRect.position = Tracker.ST.cameraController.thisCamera.WorldToScreenPoint(transform.position);
	
	if (giveKeyword != "")
	   {
		   Tracker.ST.invoker.AddWordToDictionary(giveKeyword);
	   }
	
	   CheckAchievements();

	// When set, markIndex must lie within markKnowledge; the same holds for runeIndex and
	// runeKnowledge.
	if (markIndex != 999999)
	{
		if (Tracker.ST.gameVariables.myVariables.markKnowledge != null)
		{
			Tracker.ST.gameVariables.myVariables.markKnowledge[markIndex] = true;
		}
	}

	if (runeIndex != 999999)
	{
		if (Tracker.ST.gameVariables.myVariables.runeKnowledge != null)
		{
			Tracker.ST.gameVariables.myVariables.runeKnowledge[runeIndex] = true;
		}
	}
}
    }

    /// <summary>
    /// Counts a unique conversation once per townsfolkName, and an empty name is counted once like
    /// any other. It then has the achievement controller test the conversation achievement. For a
    /// named plaque it also records this GameObject's name in guardsTalkedTo.
    /// </summary>
    public void CheckAchievements()
   {
	   if (!Tracker.ST.gameVariables.myVariables.statTracker.peopleTalkedTo.Contains(townsfolkName))
	   {
		   Tracker.ST.gameVariables.myVariables.statTracker.peopleTalkedTo.Add(townsfolkName);
		   Tracker.ST.gameVariables.myVariables.statTracker.uniqueConversations += 1;
	   }
	
	   Tracker.ST.achievementController.TestAchivement("ACH_HEAR_ALL_CONVERSATIONS");
	
	   if (townsfolkName != "")
	   {
		   if (!Tracker.ST.gameVariables.myVariables.statTracker.guardsTalkedTo.Contains(name))
		   {
			   Tracker.ST.gameVariables.myVariables.statTracker.guardsTalkedTo.Add(name);
		   }
			
		   // The tally equals the list size, so repeat reads do not raise it, e.g. three distinct
		   // plaque objects give 3.
		   Parser.GetAchievementBase(Tracker.ST.gameVariables.myVariables.allAchievements, "ACH_TALK_TO_ALL_GUARDS").tallyRecieved = Tracker.ST.gameVariables.myVariables.statTracker.guardsTalkedTo.Count;
	   }
   }

   /// <summary>
   /// Message boards open on mouse up under the same blocking, menu and range checks as plaques,
   /// and they also ignore clicks while the book is open.
   /// </summary>
   public void OnMouseUp()
   {
	   if (!isMessageBoard)
	   {
		   return;
	   }
	   if (Tracker.ST.uiController.bookController.gameObject.activeSelf)
	   {
		   return;
	   }
	   if (SceneController.sceneController.clickingDeactivated || SceneController.sceneController.disableAllClicking || SceneController.sceneController.disableUIClicking)
	   {
		   if (!Tracker.ST.uiController.alertController.plaqueOpen)
		   {
			   return;
		   }
	   }

	   if (Tracker.ST.uiController.screenIsCoveredByMenu || Tracker.ST.uiController.aFloatingMenuIsOpen)
	   {
		   print("Plaque convered by UI");
		   return;
	   }

	   if (Vector2.Distance(Tracker.ST.player.transform.position, transform.position) < viewRange + Tracker.ST.spellDetails.telekinesisRange && isMessageBoard)
	   {
		   Tracker.ST.messageBoard.OpenMessageBoard();
	   }
   }

   /// <summary>
   /// Visibility to any camera adds this plaque to the scene controller's nearby list, and becoming
   /// invisible removes it; a plaque that never becomes visible is never added.
   /// </summary>
   private void OnBecameVisible()
   {
	   SceneController.sceneController.nearbyPlaqueController.Add(this);
   }

   private void OnBecameInvisible()
   {
	   SceneController.sceneController.nearbyPlaqueController.Remove(this);
   }
}
