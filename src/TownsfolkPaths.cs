/*
 * Holds plain serializable data for a wanderer's name, position and path points, plus a scene
 * component with location and action flags that records its own world position when it wakes.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class WandererController
{
    public string wandererName;
    public bool wanderer;
    public float locX;
    public float locY;

    public List<float>pathX = new List<float>();
    public List<float> pathY = new List<float>();
    public int amountAlongPath = 0;
}

public class TownsfolkPaths : MonoBehaviour
{
    public TownsfolkPaths townsfolkPaths;

    public Vector3 thisLocation;

    public enum LocationState { Outdoor, Indoor, Underground, OverWorld };
    public bool indoor;
    public bool outdoor;
    public bool underground;
    public LocationState m_locationState;

    public bool enterDoor;
    public bool exitDoor;
    public bool enterBed;
    public bool exitBed;
    public bool performIdle;
    public bool performWork;

    // Use this for initialization
    public void Awake()
    {
        // Set once in Awake, so it keeps the position the object had when it loaded, not any later
        // position.
        thisLocation = transform.position;
    }

}
