/*
 * Sets each keystone object to match its saved flag at start. Every frame after that, once all
 * flags are true, it turns the onToggle objects on and the offToggle objects off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class KeystoneController : MonoBehaviour
{
    public List<GameObject> keyStones;
    public List<GameObject> onToggle = new List<GameObject>();
    public List<GameObject> offToggle = new List<GameObject>();

    void Start()
    {
        // The loop runs over the saved flag count, so keyStones needs at least that many entries;
        // stones that belong to either toggle group keep their placed state.
        for(int i=0; i < Tracker.ST.gameVariables.myVariables.keyStones.Count; i++)
        {
            if (!onToggle.Contains(keyStones[i]) && !offToggle.Contains(keyStones[i]))
                keyStones[i].SetActive(Tracker.ST.gameVariables.myVariables.keyStones[i]);

        }
    }

    // Update is called once per frame
    public void Update()
    {
        // An empty flag list leaves allOn true.
        bool allOn = true;
        for (int i = 0; i < Tracker.ST.gameVariables.myVariables.keyStones.Count; i++)
        {
            if (Tracker.ST.gameVariables.myVariables.keyStones[i] == false)
                allOn = false;
        }
        if (allOn)
        {
            for (int i = 0; i < onToggle.Count; i++)
                onToggle[i].SetActive(true);
            for (int i = 0; i < offToggle.Count; i++)
                offToggle[i].SetActive(false);
        }
    }
}
