/*
 * Merges this component's comment list into the hero's saved comment list by tag. Each entry keeps
 * the used flag of its saved match, and then this list replaces the saved one.
 */
using System.Collections.Generic;
using UnityEngine;

public class CommentController : MonoBehaviour
{
    public EntityStats myES;

    public List<CommentBase> myComments = new List<CommentBase>();

    public void ReconcileComments()
    {
        if (myES.heroBase.myComments == null)
        {
            myES.heroBase.myComments = new List<CommentBase>();
        }

        for (int i = 0; i < myComments.Count; i++)
        {
            myComments[i].GenerateTag();

            myComments[i].ownerName = myES.name;

            for (int j = 0; j < myES.heroBase.myComments.Count; j++)
            {
                // If several saved entries share a tag, the last match in the saved list decides
                // the flag.
                if (myES.heroBase.myComments[j].myTag == myComments[i].myTag)
                {
                    myComments[i].hasBeenUsed = myES.heroBase.myComments[j].hasBeenUsed;
                }
            }
        }

        // Saved entries whose tag matches nothing here are dropped by this replacement.
        myES.heroBase.myComments = myComments;
    }
}
