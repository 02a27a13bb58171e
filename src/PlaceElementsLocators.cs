/*
 * Replaces each child locator whose name contains "loc_" with an instance of the matching prefab
 * from Resources. This runs in the editor or at runtime, through execute or clean flags that
 * Update consumes once. A run first clears earlier spawns, then instantiates, re-materials and
 * parents each prefab under its locator. At runtime it also adds each spawn to the GameManager
 * scenery list.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PlaceElementsLocators : MonoBehaviour {
	[Header("Options")]
	public bool executeAtRuntime;
	public bool execute;
	public bool clean;

	[Header("References")]
	public Material material;

	void Awake () {
		if (executeAtRuntime) {
			execute = true;
			// Calling Update directly spawns everything during Awake, before the first frame.
			Update();
		}
	}

	void Update () {
		if (execute) {
			execute = false;
			Clean();
			foreach (Transform loc in transform) {
				loc.localScale = Vector3.one;
				loc.gameObject.isStatic = true;

				// Strips every digit from the locator's name, so a locator such as "loc_tree12"
				// resolves to the prefab "tree".
				for (int i = 0; i < 10; i++) {
					loc.name = loc.name.Replace(i.ToString(), string.Empty);
				}

				if (loc.name.Contains("loc_")) {
					// get rid of all previous spawned objects
					foreach (Transform child in loc.transform) {
						DestroyImmediate(child.gameObject);
					}

					// The prefab path is the cleaned locator name without "loc_". Locators whose
					// prefab is not found are left empty.
					if (Resources.Load("Prefabs/Elements/" + loc.name.Replace("loc_", string.Empty)) != null) {
						// replace locator with its actual prefab
						GameObject go = Instantiate(Resources.Load("Prefabs/Elements/" + loc.name.Replace("loc_", string.Empty))) as GameObject;
						go.isStatic = true;
						// With no material assigned, the prefab keeps its own materials, the ads
						// ones included.
						if (material != null) {
							bool usesAdsMaterial = false;
							// if ads material, use it
							if (loc.name.Contains("loc_banner") || loc.name.Contains("loc_cartello_big")) {
								if (GameManager.Instance) {
									go.GetComponent<Renderer>().sharedMaterial = GameManager.Instance.adsMaterial;
									// sharedMaterials gives a copy, so every slot is set in it and
									// the copy assigned back.
									Material[] adsMaterials = go.GetComponent<Renderer>().sharedMaterials;
									for (int i = 0; i < adsMaterials.Length; i++) {
										adsMaterials[i] = GameManager.Instance.adsMaterial;
									}
									go.GetComponent<Renderer>().sharedMaterials = adsMaterials;
									usesAdsMaterial = true;
								}
							}

							// Also reached when a banner name matches but no GameManager exists,
							// so those objects get the given material.
							if (!usesAdsMaterial) {
								go.GetComponent<Renderer>().sharedMaterial = material;
								Material[] materials = go.GetComponent<Renderer>().sharedMaterials;
								for (int i = 0; i < materials.Length; i++) {
									materials[i] = material;
								}
								go.GetComponent<Renderer>().sharedMaterials = materials;
							}

							// if any child object has specific materials, also use them
							foreach (Transform child in go.transform) {
								// Particle systems keep their own materials. Other renderer
								// children stop receiving shadows and take the ads, light or given
								// material according to their names.
								if (child.GetComponent<ParticleSystem>()) {
									continue;
								}
								Renderer r = child.GetComponent<Renderer>();
								if (r) {
									if (child.name.ToLower().Contains("loc_banner") || child.name.ToLower().Contains("loc_cartello_big")) {
										if (GameManager.Instance) {
											r.receiveShadows = false;
											r.sharedMaterial = GameManager.Instance.adsMaterial;
											continue;
										}
									}
									if (child.name.ToLower().Contains("light") && GameManager.Instance) {
										r.receiveShadows = false;
										// Assigning through material gives this renderer its own
										// instance instead of sharing the asset.
										r.material = GameManager.Instance.lightMaterial;
									}
									else {
										r.receiveShadows = false;
										r.sharedMaterial = material;
									}
								}
							}
						}
						go.transform.position = loc.position;
						go.transform.rotation = loc.rotation;
						go.transform.parent = loc;
						// Local scale is set after parenting, so the spawned object keeps unit
						// scale relative to its locator.
						go.transform.localScale = Vector3.one;
						go.name = go.name.Replace("(Clone)", string.Empty);
						if (executeAtRuntime && GameManager.Instance) {
							GameManager.Instance.sceneryElements.Add(go);
						}
					}
				}
			}
            Resources.UnloadUnusedAssets();
        }

        if (clean) {
			clean = false;
			Clean();
            Resources.UnloadUnusedAssets();
        }
	}

	void Clean() {
		foreach (Transform loc in transform) {
			if (loc.name.Contains("loc_")) {
				// get rid of all the previous spawned objects; the outer loop repeats because
				// destroying children while enumerating skips some.
				while (loc.childCount > 0) {
					foreach (Transform child in loc.transform) {
						DestroyImmediate(child.gameObject);
					}
				}
			}
		}
	}
}
