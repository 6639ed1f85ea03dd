/*
 * Gives a mesh a randomly chosen UV channel as its main UVs. When automatic is set, Awake calls
 * DoSwitch, which edits this object's mesh and its children's meshes, then removes the component.
 * Otherwise, callers such as a placement script use GetMeshWithUV to build standalone mesh copies,
 * one per channel.
 */
using UnityEngine;


public class SwitchUVs : MonoBehaviour
{
	public int uvCount = 0;
	public bool automatic = true;

	void Awake ()
	{
		if (automatic)
		{
			DoSwitch();
		}
	}

	public void DoSwitch ()
	{
		Mesh meshToChange = GetComponent<MeshFilter>().mesh;
		// The clamped value is written back, so a uvCount of 0 or 1 acts as 2 and 7 acts as 4;
		// choice 0 keeps the existing uv channel.
		uvCount = Mathf.Clamp(uvCount, 2, 4);

		if (uvCount == 2)
		{
			int r = Random.Range(0, 2);

			switch (r)
			{
				case 0:	break;
				case 1:	meshToChange.uv = meshToChange.uv2; ChildUV2(); break;
			}
		}

		if (uvCount == 3)
		{
			int r = Random.Range(0, 3);
			
			switch (r)
			{
				case 0:	break;
				case 1:	meshToChange.uv = meshToChange.uv2; ChildUV2(); break;
				case 2:	meshToChange.uv = meshToChange.uv3; ChildUV3(); break;
			}
		}

		if (uvCount == 4)
		{
			int r = Random.Range(0, 4);
			
			switch (r)
			{
				case 0:	break;
				case 1:	meshToChange.uv = meshToChange.uv2; ChildUV2(); break;
				case 2:	meshToChange.uv = meshToChange.uv3; ChildUV3(); break;
				case 3:	meshToChange.uv = meshToChange.uv4; ChildUV4(); break;
			}
		}

		// Removing the component makes the switch a one-time step for each object.
		Destroy (this);
	}

	void ChildUV2()
	{
		foreach (Transform child in transform)
		{
			// Children whose names contain "christmas" keep their own UVs.
			if (child.name.ToLower().Contains("christmas"))
			{
				continue;
			}

			MeshFilter meshFilter = child.GetComponent<MeshFilter>();
			
			if (meshFilter)
			{
				meshFilter.mesh.uv = meshFilter.mesh.uv2;
			}
		}
	}
	
	void ChildUV3()
	{
		foreach (Transform child in transform)
		{
			if (child.name.ToLower().Contains("christmas"))
			{
				continue;
			}

			MeshFilter meshFilter = child.GetComponent<MeshFilter>();

			if (meshFilter)
			{
				meshFilter.mesh.uv = meshFilter.mesh.uv3;
			}
		}
	}

	void ChildUV4()
	{
		foreach (Transform child in transform)
		{
			if (child.name.ToLower().Contains("christmas"))
			{
				continue;
			}

			MeshFilter meshFilter = child.GetComponent<MeshFilter>();

			if (meshFilter)
			{
				meshFilter.mesh.uv = meshFilter.mesh.uv4;
			}
		}
	}

	public Mesh GetMeshWithUV (int uvIndex)
	{
		// Reads sharedMesh into a new Mesh, so the asset is left unchanged; an index outside 1 to
		// 4 leaves the copy without uv.
		Mesh myMesh = GetComponent<MeshFilter>().sharedMesh;
		Mesh newMesh = new Mesh();

		newMesh.vertices  = (Vector3[])myMesh.vertices.Clone();
		newMesh.normals   = (Vector3[])myMesh.normals.Clone();
		newMesh.triangles = (int[])myMesh.triangles.Clone();
		newMesh.colors    = (Color[])myMesh.colors.Clone();

		switch (uvIndex)
		{
			case 1: newMesh.uv = (Vector2[])myMesh.uv.Clone();	break;
			case 2: newMesh.uv = (Vector2[])myMesh.uv2.Clone();	break;
			case 3: newMesh.uv = (Vector2[])myMesh.uv3.Clone();	break;
			case 4: newMesh.uv = (Vector2[])myMesh.uv4.Clone();	break;
		}

		return newMesh;
	}
}
