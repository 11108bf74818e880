/*
 * Serializable record of a chat name and the lines already said in it.
 */
using System.Collections.Generic;

[System.Serializable]
public class ChatterBase
{
    public string chatName = "";

    public List<string> alreadySaid = new List<string>();
}
