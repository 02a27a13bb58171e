/*
 * Picks one of the mesh's first two to four UV channels at random and copies it into the primary
 * channel of this object and its direct children, then removes itself. It can also build a
 * separate mesh from a chosen channel.
 */
using UnityEngine;

public class SwitchUVs : MonoBehaviour 
{
	public int uvCount;
	public bool automatic = true;
	void Awake()
	{
		if(automatic){ DoSwitch(); }
	}
	public void DoSwitch()
	{
		// Reading mesh gives this object its own mesh instance, so the change does not reach other
		// objects sharing the asset.
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		// Random.Range with ints excludes the maximum, so a uvCount of 7 clamps to 4 and rolls 0
		// to 3; a roll of 0 keeps the current channel.
		uvCount = Mathf.Clamp(uvCount, 2, 4);

		if(uvCount == 2)
		{
			int rNum = Random.Range(0,2);
			switch(rNum)
			{
				case 0: break;
				case 1: mesh.uv = mesh.uv2; ChildUV2(); break;
			}
		}
		if(uvCount == 3)
		{
			int rNum = Random.Range(0,3);
			switch(rNum)
			{
				case 0: break;
				case 1: mesh.uv = mesh.uv2; ChildUV2(); break;
				case 2: mesh.uv = mesh.uv3; ChildUV3(); break;
			}
		}
		if(uvCount == 4)
		{
			int rNum = Random.Range(0,4);
			switch(rNum)
			{
				case 0: break;
				case 1: mesh.uv = mesh.uv2; ChildUV2(); break;
				case 2: mesh.uv = mesh.uv3; ChildUV3();break;
				case 3: mesh.uv = mesh.uv4; ChildUV4(); break;
			}
		}
		// Removes only this component; the swapped UVs stay on the meshes.
		Destroy(this);
	}
	
	void ChildUV2()
	{
		foreach (Transform child in transform)
		{
		    MeshFilter mf = child.GetComponent<MeshFilter>();
		    if (mf)
		    {
		        mf.mesh.uv = mf.mesh.uv2;
		    }
		}
	}
	void ChildUV3()
	{
		foreach (Transform child in transform)
		{
		    MeshFilter mf = child.GetComponent<MeshFilter>();
		    if (mf)
		    {
		        mf.mesh.uv = mf.mesh.uv3;
		    }
		}
	}
	void ChildUV4()
	{
		foreach (Transform child in transform)
		{
		    MeshFilter mf = child.GetComponent<MeshFilter>();
		    if (mf)
		    {
		        mf.mesh.uv = mf.mesh.uv4;
		    }
		}
	}
	
	public Mesh GetMeshWithUV(int uvIndex)
	{
	    Mesh originalMesh = GetComponent<MeshFilter> ().sharedMesh;
	    // Builds a fresh mesh from cloned arrays of the shared mesh, leaving the asset untouched;
	    // a uvIndex outside 1 to 4 leaves uv unset.
	    Mesh mesh = new Mesh ();
	    mesh.vertices = (Vector3[])originalMesh.vertices.Clone();
	    mesh.normals = (Vector3[])originalMesh.normals.Clone();
	    mesh.triangles = (int[])originalMesh.triangles.Clone();
	    mesh.colors = (Color[])originalMesh.colors.Clone();
	    switch( uvIndex )
	    {
	        case 1: mesh.uv = (Vector2[])originalMesh.uv.Clone(); break;
	        case 2: mesh.uv = (Vector2[])originalMesh.uv2.Clone(); break;
	        case 3: mesh.uv = (Vector2[])originalMesh.uv3.Clone(); break;
	        case 4: mesh.uv = (Vector2[])originalMesh.uv4.Clone(); break;
	    }
	    return mesh;
	}
}
