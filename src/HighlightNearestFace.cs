/*
 * Moves this object across a ProBuilder plane along a Perlin-noise path and colours blue the plane
 * face whose centre is closest to it, while resetting the previous face to white. Start builds the
 * plane and places the main camera above it. Update then moves the object, searches the faces and
 * recolours them every frame.
 */
using ProBuilder2.Common;
using ProBuilder2.MeshOperations;
using UnityEngine;

public class HighlightNearestFace : MonoBehaviour
{
	/// <summary>
	/// Because I like driving the target around in a wide path using PerlinNoise.
	/// </summary>
	public float travel = 50f, speed = 0.2f;

	pb_Object target;

	ProBuilder2.Common.pb_Face nearest;

	void Start()
	{
		target = pb_ShapeGenerator.PlaneGenerator(travel,travel,25,25,Axis.Up,false);
		target.SetFaceMaterial(target.faces, ProBuilder2.Common.pb_Constant.DefaultMaterial);
		target.transform.position = new Vector3(travel * .5f, 0f, travel * .5f);
		target.ToMesh();
		target.Refresh();

		Camera cam = Camera.main;
		cam.transform.position = new Vector3(25f, 40f, 0f);
		cam.transform.localRotation = Quaternion.Euler(new Vector3(65f, 0f, 0f));
	}

	void Update()
	{
		float t = Time.time * speed;
		// Mathf.PerlinNoise returns values of roughly 0 to 1, so scaling by travel keeps x and z
		// roughly within 0 to travel, at a fixed height of 2.
		Vector3 v = new Vector3(Mathf.PerlinNoise(t, t) * travel, 2f, Mathf.PerlinNoise(t + 1f, t + 1f) * travel);

		transform.position = v;

		if(target == null)
		{
			Debug.LogWarning("Missing the ProBuilder Mesh target!");
			return;
		}

		// Converting to the plane's local space lets these distances be compared with FaceCenter
		// results, which are averaged from the mesh's local vertices.
		Vector3 pos = target.transform.InverseTransformPoint(transform.position);

		if(nearest != null)
		{
			target.SetFaceColor(nearest, Color.white);
		}

		int len = target.faces.Length;
		float best = Mathf.Infinity;
		// Assumes the plane has at least one face. The loop below is a linear scan over every
		// face.
		nearest = target.faces[0];

		for(int i = 0; i < len; i++)
		{
			float dist = Vector3.Distance(pos, FaceCenter(target, target.faces[i]));

			if(dist < best)
			{
				best = dist;
				nearest = target.faces[i];
			}
		}

		target.SetFaceColor(nearest, Color.blue);
		target.RefreshColors();
	}

	Vector3 FaceCenter(pb_Object pb, ProBuilder2.Common.pb_Face face)
	{
		Vector3[] v = pb.vertices;

		Vector3 center = Vector3.zero;
		foreach(int i in face.distinctIndices)
		{
			center.x += v[i].x;
			center.y += v[i].y;
			center.z += v[i].z;
		}

		float len = (float)face.distinctIndices.Length;
		center.x /= len;
		center.y /= len;
		center.z /= len;

		return center;
	}
}
