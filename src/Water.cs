/*
 * Scrolls four texture offsets of the shared water material at different speeds on each fixed
 * step. It can first remap the mesh UVs to a flat projection from above.
 */
using UnityEngine;

public class Water : MonoBehaviour 
{
	public bool doMapping = true;
	private float speed = 0.0008f;
	
	private float increment_A = 0f;
	private float increment_B = 0f;
    private float increment_C = 0f;
    
	private Mesh mesh;
    void Awake()
    {
		if(doMapping)
		{
			mesh = GetComponent<MeshFilter>().mesh;
			var uvs = new Vector2[mesh.uv.Length];
			for (int i = 0; i < mesh.uv.Length; i++)
			{
				var v = mesh.vertices[i]; // vertices are relative to the object itself (are centered at 0,0,0) with no rotation
				// Projects onto X and Z scaled by the object's scale, so the texture repeats every
				// 400 scaled units; x 5 with scale 80 gives u 1.
				uvs[i] = new Vector2(v.x * transform.localScale.x / 400, v.z * transform.localScale.z / 400);            
			}
			mesh.uv = uvs;
		}
    }
	
    void FixedUpdate()
    {
		increment_A -= speed/1.5f;
		increment_B -= speed;
		increment_C -= speed*1.5f;
		
		// Repeat wraps the falling values into 0 to 1, so -0.0008 becomes 0.9992; B wraps every
		// 1250 steps.
		increment_A = Mathf.Repeat(increment_A, 1f);
		increment_B = Mathf.Repeat(increment_B, 1f);
		increment_C = Mathf.Repeat(increment_C, 1f);

		// Sets sharedMaterial, so every renderer using this material scrolls together.
		GetComponent<Renderer>().sharedMaterial.SetTextureOffset("_MainTex", new Vector2(increment_A,increment_B));
		GetComponent<Renderer>().sharedMaterial.SetTextureOffset("_SecondTex", new Vector2(-increment_A,increment_C));	
		
		GetComponent<Renderer>().sharedMaterial.SetTextureOffset("_Ripple", new Vector2(-increment_B,-increment_A));
		GetComponent<Renderer>().sharedMaterial.SetTextureOffset("_RippleMap", new Vector2(increment_A,increment_B));
		
    }
}
