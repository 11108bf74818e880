/*
 * Binds a recipe item to a potion recipe when it wakes. A new item, whose first attribute is
 * empty, draws a random recipe from the shared database, records it in gameVariables.myRecipes,
 * names the item and stores the recipe name in that attribute. An existing item finds its recipe
 * again by the stored name.
 */
using System.Collections.Generic;
using UnityEngine;

public class RecipeMaker : MonoBehaviour
{
    public RecipeList thisRecipe;
    public bool potion;
    void Awake()
    {
        if(Tracker.ST.gameVariables.myRecipes == null)
        Tracker.ST.gameVariables.myRecipes = new List<RecipeList>();
        
        
        ItemBase thisBase = GetComponent<ItemHolder>().itemBase;

        if(thisBase.attributeList[0] == "")
        {
            if (potion)
            {
                thisRecipe = Tracker.ST.database.defaultRecipeHolder.potionRecipes[Random.Range(0, Tracker.ST.database.defaultRecipeHolder.potionRecipes.Count)];
                print(thisRecipe.recipeName);

                // Redraws while the pick is already held, but stops once myRecipes has as many
                // entries as there are potion recipes; with all of them known, a duplicate is kept
                // and added again.
                while (Tracker.ST.gameVariables.myRecipes.Contains(thisRecipe) && Tracker.ST.gameVariables.myRecipes.Count < Tracker.ST.database.defaultRecipeHolder.potionRecipes.Count)
                {
                    thisRecipe = Tracker.ST.database.defaultRecipeHolder.potionRecipes[Random.Range(0, Tracker.ST.database.defaultRecipeHolder.potionRecipes.Count)];
                }

                Tracker.ST.gameVariables.myRecipes.Add(thisRecipe);

                thisBase.unidentifiedName = "Potion Recipe";
                thisBase.identifiedName = "Potion Recipe";
                thisBase.attributeList[0] = thisRecipe.recipeName;
            }
        }
        else
        {
            if (potion)
            {
                for (int i = 0; i < Tracker.ST.database.defaultRecipeHolder.potionRecipes.Count; i++)
                {
                    if (Tracker.ST.database.defaultRecipeHolder.potionRecipes[i].recipeName == thisBase.attributeList[0])
                    {
                        thisRecipe = Tracker.ST.database.defaultRecipeHolder.potionRecipes[i];
                    }
                }
            }
        }
    }
}
