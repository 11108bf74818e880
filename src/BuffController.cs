/*
 * Steps every StatChange in statList down one cycle, walking the list from its last entry to its
 * first.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuffController : MonoBehaviour
{


    public List<StatChange> statList = new List<StatChange>();

    



    public void CycleDown()
    {
        for (int i = statList.Count; i > 0; i--)
        {
            statList[i - 1].CycleDown();
        
        }
    }
  
}
