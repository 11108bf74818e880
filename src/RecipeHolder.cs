/*
 * Keeps an Inspector-editable list of serializable recipes, each with a name, category, flags,
 * three ingredient names and a result.
 */
using UnityEngine;
using System.Collections.Generic;

public class RecipeHolder : MonoBehaviour
{
    public List<RecipeList> potionRecipes = new List<RecipeList>();
}

[System.Serializable]
public class RecipeList
{
    public string recipeName = "";

    public string category = "Potion";

    public bool known = false;

    public bool seen = false;

    public bool potion = false;

    /// <summary>
    /// Header only labels groups of fields in the Inspector and changes no data.
    /// </summary>
    [Header("INGREDIENTS")]

    public string firstIngredient;

    public string secondIngredient;

    public string thirdIngredient;

    [Header("RESULT")]

    public string craftResult;

    public bool hasMade = false;
}
