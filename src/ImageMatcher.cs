/*
 * Each LateUpdate copies the sprite from another renderer and moves this object to match the pivot
 * of the entity's current animation frame. The frame index comes from the digits after the last
 * underscore in the sprite name. It is looked up in the entity's sprite array to read that frame's
 * pivot, and the result is mirrored for flipped sprites. Sprites marked pixel64 are shifted half a
 * unit further.
 */
using UnityEngine;

public class ImageMatcher : MonoBehaviour
{
    public SpriteRenderer mySpriteRenderer;
    public SpriteRenderer copiedSpriteRenderer;
    public EntityController entityController;
    public int animationNumber;

    private void LateUpdate()
    {
        mySpriteRenderer.sprite = copiedSpriteRenderer.sprite;
        FindImagePosition();
    }

    public void FindImagePosition()
    {
        // Uses only the last four characters of the name, so "walk_12" yields "k_12" and then
        // frame 12. If parsing fails, TryParse leaves animationNumber at 0.
        string spriteName = entityController.mySpriteRenderer.sprite.name.Substring(entityController.mySpriteRenderer.sprite.name.Length - 4);
        string[] trimmer = spriteName.Split('_');
        int.TryParse(trimmer[trimmer.Length - 1], out animationNumber);
        Vector3 pivotPosition = entityController.mySprites[animationNumber].pivot;

        // A pivot of 48 gives 48/32 - 0.5 = 1. A pivot below 0.5 has its sign flipped, so a pivot
        // of 0 gives 0.5 rather than -0.5.
        float x = (pivotPosition.x / 32) - 0.5f;
        if(pivotPosition.x < 0.5f)
        {
            x *= -1;
        }
        float y = (pivotPosition.y / 32) - 0.5f;
        if (pivotPosition.y < 0.5f)
        {
            y *= -1;
        }
        Vector3 pivotOffset = new Vector3(x, y, -1);

        if (entityController.mySpriteRenderer.flipX)
        {
            pivotOffset = Vector3.Scale(pivotOffset, new Vector3(-1, 1, 1));
        }
        mySpriteRenderer.flipX = entityController.mySpriteRenderer.flipX;
        transform.localPosition = pivotOffset;

        // Pixel64 sprites move half a unit right when flipped and half a unit left otherwise.
        if (entityController.entityStats.pixel64)
        {
            if (entityController.mySpriteRenderer.flipX)
            {
                pivotOffset[0] += 0.5f;
            }
            else
            {
                pivotOffset[0] -= 0.5f;
            }           
        }
        transform.localPosition = pivotOffset;
    }
}
