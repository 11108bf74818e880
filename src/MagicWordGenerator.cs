using UnityEngine;

/// <summary>
/// Builds magic words by joining one prefix and one suffix picked at random from the two lists
/// below.
/// </summary>
public class MagicWordGenerator : MonoBehaviour
{
    public System.Collections.Generic.List<string> prefixWord;
    public System.Collections.Generic.List<string> suffixWord;
    /// <summary>
    /// Returns 10 words, and no prefix or suffix repeats within one call. Prefixes and suffixes
    /// share one used list, so a suffix equal to an earlier prefix is also rejected. Each list
    /// needs enough distinct non-empty entries, or the loop below never exits.
    /// </summary>
    public System.Collections.Generic.List<string> GenerateMagicWordsList()
    {
        System.Collections.Generic.List<string> usedWords = new System.Collections.Generic.List<string>();
        System.Collections.Generic.List<string> magicWords = new System.Collections.Generic.List<string>();
        //we need a blank space in the dont use
        usedWords.Add("");
        for (int i = 0; i < 10; i ++)
        {
            //generate words that arent used yet
            string genPrefix = "";
            string genSuffix = "";
            // Both parts start as "", which is in the used list, so this loop always runs at least
            // once and never keeps an empty entry.
            while (usedWords.Contains(genPrefix) || usedWords.Contains(genSuffix))
            {
                genPrefix = prefixWord[UnityEngine.Random.Range(0, prefixWord.Count)];
                genSuffix = suffixWord[UnityEngine.Random.Range(0, suffixWord.Count)];
            }
            print("Added Magic Word: " + genPrefix + genSuffix);
            magicWords.Add(genPrefix + genSuffix);
            usedWords.Add(genPrefix);
            usedWords.Add(genSuffix);
        }
        return magicWords;
    }

    /// <summary>
    /// Fills one save slot that still reads "unlearned". The index must be inside magicWords. Used
    /// parts are kept in the save, so they stay excluded across calls and sessions.
    /// </summary>
    public void AddNewMagicWord(int newWordIndex)
    {
        print("Attempting to make magic word at: " + newWordIndex.ToString());
        // A slot that is already learned keeps its word, so calling this again changes nothing.
        if (Tracker.ST.gameVariables.myVariables.magicWords[newWordIndex] != "unlearned")
        {
            return;
        }
        //make sure the lists exist for this save file (lets us include it in a later update)
        if(Tracker.ST.gameVariables.myVariables.usedPrefix == null)
        {
            Tracker.ST.gameVariables.myVariables.usedPrefix = new System.Collections.Generic.List<string>();
        }
        if(Tracker.ST.gameVariables.myVariables.usedSuffix == null)
        {
            Tracker.ST.gameVariables.myVariables.usedSuffix = new System.Collections.Generic.List<string>();
        }

        //override the magic word
        string genPrefix = prefixWord[UnityEngine.Random.Range(0, prefixWord.Count)];
        string genSuffix = suffixWord[UnityEngine.Random.Range(0, suffixWord.Count)];
        //dont add words in our used lists
        while (Tracker.ST.gameVariables.myVariables.usedPrefix.Contains(genPrefix))
        {
            print("Prefix existed");
            for(int i =0; i < Tracker.ST.gameVariables.myVariables.usedPrefix.Count; i ++)
            {
                print("Used Prefix: " + Tracker.ST.gameVariables.myVariables.usedPrefix[i]);
            }
            genPrefix = prefixWord[UnityEngine.Random.Range(0, prefixWord.Count)];
        }
        while (Tracker.ST.gameVariables.myVariables.usedSuffix.Contains(genSuffix))
        {
            print("Suffix existed");
            for (int i =0; i < Tracker.ST.gameVariables.myVariables.usedSuffix.Count; i ++)
            {
                print("Used Suffix: " + Tracker.ST.gameVariables.myVariables.usedSuffix[i]);
            }
            genSuffix = suffixWord[UnityEngine.Random.Range(0, suffixWord.Count)];
        }
        // The prefix and suffix are recorded before the separator is chosen, so they are stored
        // exactly as picked.
        Tracker.ST.gameVariables.myVariables.usedPrefix.Add(genPrefix);
        Tracker.ST.gameVariables.myVariables.usedSuffix.Add(genSuffix);
        print("Generated Prefix: " + genPrefix);

        //we have a prefix and a suffix
        //determine whether we should combine them with a ', -, or nothing
        int symbolType = Random.Range(0, 3);
        // Range(0, 3) returns 0, 1 or 2, each about a third of the time; 0 means no separator.
        string symbolInMiddle = "";
        if (symbolType == 1)
            symbolInMiddle = "-";
        if (symbolType == 2)
            symbolInMiddle = "'";

        //capitalize the suffix when a symbol separates it from the prefix
        if (symbolInMiddle != "")
        {
            // Index 0 means the suffix must not be empty.
            char[] txtChars = genSuffix.ToCharArray();
            txtChars[0] = char.ToUpper(txtChars[0]);
            genSuffix = "";
            for (int i = 0; i < txtChars.Length; i++)
            {
                genSuffix += txtChars[i].ToString();
            }
        }

        // e.g. "Zal" + "'" + "Mor" gives "Zal'Mor"; with no separator it gives "Zalmor".
        Tracker.ST.gameVariables.myVariables.magicWords[newWordIndex] = genPrefix + symbolInMiddle + genSuffix;
        print("Generated Symbol: " + symbolInMiddle);
        print("Generated Suffix: " + genSuffix);
        print("Added Magic Word: " + genPrefix + symbolInMiddle + genSuffix);
    }
}
