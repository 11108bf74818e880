/*
 * Keeps an effect outline sprite matched to the entity that carries the effect. Each frame,
 * LateUpdate copies the entity's current animation frame and facing into the outline, reading an
 * enemy's frame index from its sprite name and the player's from its shadow renderer.
 */
using System;
using UnityEngine;

public class EffectController : MonoBehaviour
{
    public LayerPositionMatcher layerPositionMatcher;

    public SwappedTextures swappedTextures;

    public SpriteRenderer effectRenderer;

    public StatChange statChange;

    public SpriteRenderer entityOutlineRenderer;

    public enum EffectType
    {
        None,
        Earth,
        Fire,
        Ice,
        Shock,
        Poison,
        Magic,
        Acid,
    }

    public EffectType m_EffectType;

    public Color effectColor;
    public Vector3 bigMod = new Vector3(0, 0.5f, 0);

    string strToCut;
    string[] strCut;

    public bool onPlayer;

    void Awake()
    {
        if (layerPositionMatcher && layerPositionMatcher.mySpriteRenderer)
        {
            effectRenderer = layerPositionMatcher.mySpriteRenderer;
        }
    }

    /// <summary>
    /// Enum.Parse throws on a name that is not a member, and only "Ice" turns the component on.
    /// </summary>
    public void SetEffectType(string effectName)
    {
        m_EffectType = (EffectType)Enum.Parse(typeof(EffectType), effectName);
        if (effectName == "Ice")
        {
            enabled = true;
        }
    }

    public void LateUpdate()
    {
        if (statChange == null)
        {
            enabled = false;
            return;
        }
        if (!onPlayer)
        {
            // The frame index is read from the last four characters of the sprite name, for
            // example "goblin_12" gives "n_12", which splits to 12, and then mySprites[12].
            strToCut = statChange.entityStats.entityController.mySpriteRenderer.sprite.name.Substring(statChange.entityStats.entityController.mySpriteRenderer.sprite.name.Length - 4);

            strCut = strToCut.Split('_');

            // If parsing fails, TryParse writes 0, so the outline falls back to frame 0.
            int.TryParse(strCut[strCut.Length - 1], out statChange.entityStats.entityController.currentAnimationNum);

            entityOutlineRenderer.sprite = statChange.entityStats.entityController.mySprites[statChange.entityStats.entityController.currentAnimationNum];
            entityOutlineRenderer.flipX = statChange.entityStats.entityController.mySpriteRenderer.flipX;
        }
        else
        {
            // The player's outline copies the sprite of the player's shadow renderer.
            entityOutlineRenderer.sprite = Tracker.ST.playerController.myEntityController.entityShadows.mySpriteRenderer.sprite;

            entityOutlineRenderer.flipX = Tracker.ST.playerController.myEntityController.entityShadows.mySpriteRenderer.flipX;
        }
    }
}
