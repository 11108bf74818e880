/*
 * Turns a tilemap into a shadow that starts at quarter opacity; each frame its alpha follows the
 * sun's rotation, and it sits at the parent's start position offset by the sun's forward
 * direction.
 */
using UnityEngine.Tilemaps;
using UnityEngine;

public class LayerShadowOffset : MonoBehaviour
{
    public GameObject unitGameObject;
    public GameObject subGameObject;
    public GameObject lightObject;
    Vector3 pos;
    Vector3 sunDirection;
    Vector3 startPosition;
    public Tilemap myTilemap;
    public Color shadowAlpha;
    private void Start()
    {
        lightObject = Tracker.ST.dayNightController.proxySun.gameObject;
        shadowAlpha = myTilemap.color;
        shadowAlpha.a = 0.25f;
        myTilemap.color = shadowAlpha;
        unitGameObject = transform.parent.gameObject;
        subGameObject = gameObject;
        startPosition = unitGameObject.transform.position;
    }
    private void LateUpdate()
    {
        // Alpha is 0.6 when the sun's rotation y is 0 and drops below zero as that value nears 1.
        shadowAlpha.a = Mathf.Abs(1f-Mathf.Abs(lightObject.transform.rotation.y))-0.4f;
        myTilemap.color = shadowAlpha;
        sunDirection = lightObject.transform.forward;
        pos = startPosition + sunDirection;
        subGameObject.transform.position = pos;
    }
}
