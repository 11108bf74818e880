/*
 * Every frame, rebuilds the sprite's mesh by converting its vertices to pixel positions inside the
 * sprite rect. It shifts vertex 2 in 5-pixel steps and writes the result back with
 * OverrideGeometry.
 */
using UnityEngine;

public class ModifySpriteVerts : MonoBehaviour
{
    public SpriteRenderer m_SpriteRenderer;
    public float modifier = 1;

    // Start is called before the first frame update
    void Start()
    {
        // Replaces any inspector-assigned renderer, so a SpriteRenderer with a sprite must be on
        // this object or the per-frame update fails.
        m_SpriteRenderer = gameObject.GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        ChangeSprite();
    }

    /// <summary>
    /// Draws each triangle's edges in red for 100 seconds, at the raw local vertex coordinates
    /// without a world transform.
    /// </summary>
    void DrawDebug()
    {
        Sprite sprite = m_SpriteRenderer.sprite;

        ushort[] tris = sprite.triangles;
        Vector2[] verts = sprite.vertices;
        int i0, i1, i2;

        for (int i = 0; i < tris.Length; i+=3)
        {
            i0 = tris[i];
            i1 = tris[i + 1];
            i2 = tris[i + 2];
            Debug.DrawLine(verts[i0], verts[i1], Color.red, 100);
            Debug.DrawLine(verts[i1], verts[i2], Color.red, 100);
            Debug.DrawLine(verts[i2], verts[i0], Color.red, 100);
        }

    }

    void ChangeSprite()
    {

        Sprite sprite = m_SpriteRenderer.sprite;

        ushort[] tris = sprite.triangles;
        Vector2[] verts = sprite.vertices;

        for (int i = 0; i < verts.Length; i++)
        {
            // Shifting by -center+extents maps local x to 0..2*extents, and dividing by the full
            // width then scaling gives pixels. With extents 0.5, center 0 and zero offset, -0.5
            // becomes 0 and 0.5 becomes rect width.
            verts[i].x = Mathf.Clamp((sprite.vertices[i].x - sprite.bounds.center.x - (sprite.textureRectOffset.x / sprite.texture.width) + sprite.bounds.extents.x) / (2f * sprite.bounds.extents.x) * sprite.rect.width, 0, sprite.rect.width) * modifier;
            verts[i].y = Mathf.Clamp((sprite.vertices[i].y - sprite.bounds.center.y - (sprite.textureRectOffset.y / sprite.texture.height) + sprite.bounds.extents.y) / (2f * sprite.bounds.extents.y) * sprite.rect.height, 0, sprite.rect.height);


            // Later frames read back the overridden geometry, so vertex 2 creeps right 5 pixels
            // per frame and wraps to 0 near the right edge.
            if (i == 2)
            {
                if (verts[i].x < sprite.rect.size.x - 5)
                {
                    verts[i].x = verts[i].x + 5;
                }
                else
                {
                    verts[i].x = 0;
                }
                
            }
                
            
        }
        sprite.OverrideGeometry(verts, tris);



    }
}
