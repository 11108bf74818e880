/*
 * Draws a straight connector between two canvas-local points by cloning the slotConnector
 * template, placing it at their midpoint, and rotating and stretching it to span the gap.
 */
using UnityEngine;

public class LineDrawer : MonoBehaviour {
    public void CreateLine(Vector2 start, Vector2 end) {
        GameObject line = Instantiate(Tracker.ST.uiController.slotConnector.gameObject);
        line.gameObject.SetActive(true);
        line.transform.SetParent(Tracker.ST.uiController.mainCanvas.transform);
        RectTransform lineRect = line.GetComponent<RectTransform>();
        lineRect.localPosition = GetBetweenPoint(start, end);
        // GetAngle measures from the segment to straight down, so the rect's vertical axis ends up
        // along the segment: an end directly below the start gives 0, and an end to the right
        // gives a 90 degree turn.
        lineRect.localRotation = Quaternion.AngleAxis(-GetAngle(start, end), Vector3.forward);
        float dist = Vector2.Distance(end, start);
        // Width is fixed at 5; the length is at least 1, so equal points still give a non-zero
        // rect.
        lineRect.sizeDelta = new Vector2(5f, Mathf.Max(1f, dist));
        // Made the first sibling so it renders behind everything else on the main canvas.
        line.transform.SetAsFirstSibling();
    }
    public float GetAngle(Vector2 start, Vector2 end) {
        Vector2 dif = end - start;
        return Vector2.SignedAngle(new Vector2(dif.x, dif.y), Vector2.down);
    }
    /// <summary>
    /// Returns the midpoint. For (0,0) to (4,2): betweenY = 1 and betweenX = 2.
    /// </summary>
    private Vector2 GetBetweenPoint(Vector2 start, Vector2 end) {
        float difY = end.y - start.y;
        float betweenY = start.y + difY / 2f;
        float betweenX = start.x;
        if (start.x != end.x) {
            betweenX = start.x + (end.x - start.x) / 2f;
        }
        return new Vector2(betweenX, betweenY);
    }
}
