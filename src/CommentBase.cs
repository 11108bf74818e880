/*
 * Serializable comment entry that ties a reaction line to one character and one reason, with an
 * owner name, a used flag and a tag that identifies the entry.
 */
using UnityEngine;

[System.Serializable]
public class CommentBase
{
    public enum CharacterChoice
    {
        Lannon, Arbo, Merewen, Rycard, Airendal, Gallitzin, Shione, Bhulown, Dimas, Laszra
    }

    public enum ReacReason
    {
        Leader, Rear, Join, Dismiss, Res
    }

    public CommentBase.CharacterChoice m_CharacterChoice;

    public CommentBase.ReacReason m_ReacReason;

    public bool hasBeenUsed;

    public string ownerName;

    public string myTag = "";

    public string reaction = "";

    /// <summary>
    /// Builds the tag from both enum names, e.g. "Arbo/Join". CommentController matches saved
    /// entries by this string.
    /// </summary>
    public void GenerateTag()
    {
        myTag = m_CharacterChoice.ToString() + "/" + m_ReacReason.ToString();
    }
}
