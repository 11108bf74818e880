/*
 * Draws a circle of the given radius, colour and width in the object's local XZ plane by feeding
 * LineRenderer numSegments + 1 points. It runs once at Start, and DoRenderer can be called again
 * after a field changes.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class CircleProjector : MonoBehaviour 
{   
	[Range(0.1f, 100)]
    public  float radius         = 1;
	[Range(3, 256)]
    public  int   numSegments    = 128;
	[Range(0.01f, 256)]
	public  float width    = 0.1f;
	public Color thisColor;

	void Start() {
		DoRenderer();
	}

    public void DoRenderer() {
		// This check returns when the component has been destroyed.
		if (!this)
		{
            return;
		}

        LineRenderer lineRenderer = gameObject.GetComponent<LineRenderer>();

        lineRenderer.SetColors(thisColor, thisColor);

        lineRenderer.SetWidth(width,width);

		// The extra vertex repeats the start point and closes the loop. For example, with 4
		// segments the points fall at angles 0, 90, 180, 270 and 360 degrees.
		lineRenderer.SetVertexCount(numSegments + 1);

		// Local coordinates make the circle follow the object's position, rotation and scale.
		lineRenderer.useWorldSpace = false;

		float deltaTheta = (2f * Mathf.PI) / numSegments;
		float theta = 0f;
		 
		for (int i = 0 ; i < numSegments + 1 ; i++) {
			float x = radius * Mathf.Cos(theta);
			float z = radius * Mathf.Sin(theta);
			Vector3 pos = new Vector3(x, 0, z);
			lineRenderer.SetPosition(i, pos);
			theta += deltaTheta;
		}
	}
}
