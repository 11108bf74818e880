/*
 * Gives each object its own material from a swap shader and feeds it a texture atlas loaded from
 * Resources. The atlas path comes from the object's name and type flags. The player instead takes
 * the path from its first sprite's name. Entities with an EntityController either reuse the
 * controller's cached texture or load a numbered alternate atlas and cache it there. A child
 * renderer, when allowed, gets a second material and the same atlas.
 */
using UnityEngine;

public class SwappedTextures : MonoBehaviour
{
    public GameObject entityShadow;
    public EntityController myEntityController;
    public SpriteRenderer thisRenderer; //The only renderer for most objects, and the only renderer for characters in the game
    public SpriteRenderer thisRenderersChild; //The extra renderer for other things like items on pedestals, torches, eyes for a few class avatars, etc.
    public string texture;
    private string texture2;
    public bool isWeapon;
    public bool isShield;
    public bool isEffect;
    public bool isSpell;
    public bool isPlant;
    public bool noChildRenderer;
    public bool hasChildLight;

    public Shader _swapShader;
    public Shader _swapShader2; //Normal dingo shader
    public Texture2D inputTexture;

    public void Start()
    {
        if (thisRenderer && _swapShader)
        {
            // Example: the name "weak_Goblin-3" loses its prefix, splits on '-' to "Goblin", and
            // with no type flag set the path becomes "Characters/Goblin_atlas_1".
            string[] splitName = transform.gameObject.transform.name.Replace("weak_", "").Split('-');
            splitName = splitName[0].Split('/'); //Removes the directory name from Characters/AvatarName
            if (isWeapon)
            {
                texture = "Weapons/" + splitName[0] + "_atlas_1";
            }
            else if (isShield)
            {
                texture = "Shields/" + splitName[0] + "_atlas_1";
            }
            else if (isEffect)
            {
                texture = "Effects/" + splitName[0] + "_atlas_1";
            }
            else if (isSpell)
            {
                texture = "Spells/" + splitName[0] + "_atlas_1";
            }
            else if (!isEffect && !isWeapon && !isSpell && !isPlant)
            {
                texture = "Characters/" + splitName[0] + "_atlas_1";
            }
            else if (isPlant)
            {
                texture = "Items/Animated/" + splitName[0] + "_atlas_1";
            }

            if (transform.gameObject.transform.name == "Player")
            {
                // A player with no sprites returns before any material is set.
                if (Tracker.ST.playerController.mySprites.Length == 0)
                {
                    return;
                }
                texture = Tracker.ST.playerController.mySprites[0].name;
                // Drops the sprite name's last two characters, so "Hero_atlas_1_0" gives
                // "Characters/Hero_atlas_1".
                texture = texture.Substring(0, texture.Length - 2);
                texture = "Characters/" + texture;
            }

            if (myEntityController == null)
            {
                inputTexture = (Texture2D)Resources.Load(texture, typeof(Texture2D));
            }
            else
            {
                if (myEntityController.entityStats.heroBase.myTextureIndex == 0) //0 is treated the same as 1
                {
                    myEntityController.entityStats.heroBase.myTextureIndex = 1;
                }
                // Index 1 reuses the controller's cached texture. Any other index loads its own
                // atlas, e.g. 3 gives "Characters/Goblin_atlas_3", and caches that texture and its
                // sprites on the controller.
                if (myEntityController.entityStats.heroBase.myTextureIndex != 1)
                {
                    texture = "Characters/" + splitName[0] + "_atlas_" + myEntityController.entityStats.heroBase.myTextureIndex.ToString();
                    inputTexture = (Texture2D)Resources.Load(texture, typeof(Texture2D));
                    myEntityController.myTexture = inputTexture; //We cache these references rather than looking them up in the resources folder
                    myEntityController.mySprites = Resources.LoadAll<Sprite>(texture);
                }
                else
                {
                    inputTexture = myEntityController.myTexture;
                }
            }
            // A new material per object lets each renderer hold its own _MainTex2 without
            // affecting others that use the same shader.
            Material material = new Material(_swapShader);
            thisRenderer.sharedMaterial = material;
            thisRenderer.sharedMaterial.SetTexture("_MainTex2", inputTexture);

            // Only non-effects without a child light or the noChildRenderer flag get a child
            // material; a missing child renderer ends Start here.
            if (transform.gameObject.transform.childCount > 0 && !isEffect && !hasChildLight && !noChildRenderer)
            {
                if(thisRenderersChild == null)
                {
                    return;
                }
                Texture2D inputTexture2 = (Texture2D)Resources.Load(texture, typeof(Texture2D));
                Material material2 = new Material(_swapShader2);
                thisRenderersChild.sharedMaterial = material2;
                thisRenderersChild.sharedMaterial.SetTexture("_MainTex", inputTexture2);
            }

        }
    }
}
