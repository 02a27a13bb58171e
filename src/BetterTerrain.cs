using UnityEngine;

/// <summary>
/// Walks the triangle index list three entries at a time. Alternate triangles have their vertex
/// colours scaled by a random 0.9–1.1, and the others are left at 1.
/// </summary>
public class BetterTerrain : MonoBehaviour {

//It randomizes the greyscale of the terrain colors

	void Awake () {
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		Color[] colors = (Color[])mesh.colors.Clone();

		int j = 0;
		float offset = Random.Range(0.9f,1.1f);

		for (int i=0; i<mesh.triangles.Length; i++) {
			// A vertex shared by several triangles is scaled once per triangle, so the factors
			// compound.
			colors[mesh.triangles[i]]*=offset;
			j++;
			
			if(j>=3) {
				if(offset==1f) {
					offset=Random.Range(0.9f,1.1f);
				}
				else {
					offset=1f;
				}
				j=0;
			}
		}

		mesh.colors = colors;
	}
}
