/*
 * Plays a looping drag demonstration for a tutorial slide: a faded, non-interactive copy of a
 * reference image glides toward a target image, rests there, then jumps back and repeats. Setup
 * clears earlier copies tracked in the shared draggedObjects list and the slide holder's children
 * before it builds a fresh copy. Update rebuilds the copy whenever it has been destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class DragSimulator : MonoBehaviour
{
    public GameObject draggedReferenceImage;
    public GameObject draggedImage;
    public GameObject dragToImage;

    public float dragSpeed = 1f;

    public Vector2 startLocation;
    public Vector2 endLocation;

    public Image referenceImage;
    public Image instanceImage;

    public float timer;
    public float resetTime = 1f;

    public void Setup()
    {
        // Walks backwards so RemoveAt does not shift entries that are still to be visited and skip
        // a null.
        for (int i = Tracker.ST.gameVariables.draggedObjects.Count-1; i > -1; i--)
        {
            if (Tracker.ST.gameVariables.draggedObjects[i] == null)
                Tracker.ST.gameVariables.draggedObjects.RemoveAt(i);
        }

        foreach (var element in Tracker.ST.gameVariables.draggedObjects)
        {
            Destroy(element);
        }

        for (int i = 0; i < Tracker.ST.tutorialManager.slideHolder.childCount; i++)
        {
            Destroy(Tracker.ST.tutorialManager.slideHolder.GetChild(i).gameObject);
        }

        startLocation = draggedReferenceImage.transform.position;        
        endLocation = dragToImage.transform.position;

        draggedImage = Instantiate(draggedReferenceImage, startLocation, Quaternion.identity);
        Tracker.ST.gameVariables.draggedObjects.Add(draggedImage);

        referenceImage = draggedReferenceImage.GetComponent<Image>();
        instanceImage = draggedImage.GetComponent<Image>();
        instanceImage.sprite = referenceImage.sprite;

        instanceImage.color = new Color(1, 1, 1, .75f);
        instanceImage.raycastTarget = false;

        enabled = true;
        instanceImage.transform.SetParent(Tracker.ST.tutorialManager.slideHolder);
        instanceImage.transform.localScale = Vector3.one;

        // Removing these components leaves the copy display-only, so it cannot react to clicks or
        // drags meant for the real image.
        Destroy(instanceImage.GetComponent<Button>());
        Destroy(instanceImage.GetComponent<DragObject>());
        Destroy(instanceImage.GetComponent<DetectGuiItem>());
        Destroy(instanceImage.GetComponent<DetectCharacterSwap>());
    }

    private void Update()
    {
        if (draggedImage == null)
        {
            Setup();
        }
        instanceImage.sprite = referenceImage.sprite;

        // Checked before moving, so once the copy has rested resetTime seconds at the target, it
        // snaps back to the start and the timer restarts.
        if (timer >= resetTime)
        {
            draggedImage.transform.position = startLocation;
            timer = 0;
        }

        // Arrival means within one unit on both axes. Unscaled time keeps the motion going while
        // Time.timeScale is zero, and a dragSpeed of 1 moves the copy one unit per second.
        if (Mathf.Abs(draggedImage.transform.position.x - dragToImage.transform.position.x) > 1 ||
            Mathf.Abs(draggedImage.transform.position.y - dragToImage.transform.position.y) > 1)
            draggedImage.transform.position = Vector2.MoveTowards(draggedImage.transform.position, dragToImage.transform.position, Time.unscaledDeltaTime * dragSpeed);
        else
        {
            timer += Time.unscaledDeltaTime;
            Tracker.ST.tutorialManager.slideHolder.gameObject.SetActive(true);
        }
    }
}
