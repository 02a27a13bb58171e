using UnityEngine;
using System.Collections;

// script added to the sceneries piece and track parent in Track Editor scene.
// generated "Racetrack" in Race scene and others.
// with build parameter to avoid cards optimization.
public class CombineChildren : MonoBehaviour {
	// mesh child exclusion switch for crossings.
	public bool hasLocators;
	public Material material;
	public bool castShadows = true;
	public bool receiveShadows;
	private GameObject currentObject;
	private MeshFilter currentFilter;
	private MeshRenderer currentRenderer;
	private int vertexCount;


	/// <summary>
	/// Merges child meshes into static pieces of at most 24000 vertices each (a larger single mesh
	/// is a piece of its own), parents them under "Racetrack", then destroys this object.
	/// </summary>
	private void ExecuteCombine() {
		// gets all children meshes.
		MeshFilter[] meshFilters = new MeshFilter[0];
		if (hasLocators) {
			ArrayList meshList = new ArrayList();
			foreach (Transform child in transform) {
				// Only the first MeshFilter under each direct child is collected.
				meshList.Add(child.GetComponentInChildren<MeshFilter>());
			}
			meshFilters = (MeshFilter[]) meshList.ToArray(typeof(MeshFilter));
		}
		else {
			meshFilters = GetComponentsInChildren<MeshFilter>();
		}

		ArrayList combinableGroupList = new ArrayList();
		ArrayList meshGroup = new ArrayList();
		bool groupsExceeded = false;
		for (int i = 0; i < meshFilters.Length; i++) {
			string meshName = meshFilters[i].mesh.name;
			// Banner and sign meshes are detached to the scene root, so they are not merged and
			// survive the final Destroy.
			if (hasLocators) {
				// crossings has locators.
				if (meshName.Contains("banner")
					|| meshName.Contains("cartello")) {
					// locators banner and sign remain.
					meshFilters[i].gameObject.transform.parent = null;
					continue;
				}
			}

			vertexCount += meshFilters[i].mesh.vertexCount;
			// When a mesh would pass 24000, the group is closed, the count reset and the same mesh
			// retried with i--. Example: 15000 then 10000 gives 25000, so [15000] closes and 10000
			// starts the next group. A mesh above 24000 on its own starts a group by itself.
			if (vertexCount <= 24000 || meshGroup.Count == 0) {
				groupsExceeded = false;
				meshGroup.Add(meshFilters[i]);
			}
			else {
				groupsExceeded = true;
				combinableGroupList.Add(new ArrayList(meshGroup));
				meshGroup.Clear();
				vertexCount = 0;
				i--;
			}
		}
		// Adds the last group, which is still open.
		if (!groupsExceeded) {
			combinableGroupList.Add(new ArrayList(meshGroup));
		}

		CombineInstance[] combine = new CombineInstance[0];
		for (int c = 0; c < combinableGroupList.Count; c++) {
			ArrayList thisGroup = (ArrayList) combinableGroupList[c];

			// combines meshes.
			for (int i = 0; i < thisGroup.Count; i++) {
				MeshFilter meshFilter = (MeshFilter) thisGroup[i];
				if (!meshFilter) {
					continue;
				}

				if (i == 0) {
					combine = new CombineInstance[thisGroup.Count];
				}

				// switch UV channels values for mesh.
				if (meshFilter.gameObject.GetComponent<SwitchUVs>()) {
					meshFilter.gameObject.GetComponent<SwitchUVs>().DoSwitch();
				}

				// combines meshes.
				combine[i].mesh = meshFilter.mesh;
				// Vertices are baked in world space; the new object stays at world origin because
				// setting parent keeps its world pose.
				combine[i].transform = meshFilter.transform.localToWorldMatrix;

				// generates final "Racetrack" Object.
				if (i == (thisGroup.Count - 1)) {
					// generates final "Racetrack" Object.
					currentObject = new GameObject();
					currentObject.name = name;
					currentObject.isStatic = true;
					// Requires an object named "Racetrack" in the scene.
					currentObject.transform.parent = GameObject.Find("Racetrack").transform;
					// generates mesh values for final "Racetrack" Object.
					currentFilter = (MeshFilter) currentObject.AddComponent(typeof(MeshFilter));
					currentRenderer = currentObject.AddComponent<MeshRenderer>();
					currentFilter.mesh = new Mesh();
					// All meshes go into one submesh, so the single material below covers the
					// whole piece.
					currentFilter.mesh.CombineMeshes(combine, true, true);
					currentFilter.mesh.RecalculateBounds();
					currentRenderer.material = material;
					currentRenderer.useLightProbes = false;
					currentRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
					if (castShadows) {
						currentRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
					}
					else {
						currentRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
					}
					if (receiveShadows) {
						currentRenderer.receiveShadows = true;
					}
					else {
						currentRenderer.receiveShadows = false;
					}
				}
			}
		}

		// destroys original gameobject.
		Destroy(gameObject);
	}
}
