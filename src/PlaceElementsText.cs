/*
 * Spawns copies of a prefab under this object at positions read from a text asset, one
 * comma-separated X,Y,Z line per element. This runs in the editor or at runtime, driven by command
 * flags that Update clears after one use. Lines are thinned by the GameManager's vegetation
 * multiplier, positions are mirrored on X and scaled, and optional random rotation, scale and mesh
 * UV variants are applied. At runtime each spawn joins the GameManager scenery list, and clean
 * destroys all children.
 */
using UnityEngine;
using System.Collections;
using System.Globalization;

[ExecuteInEditMode]
public class PlaceElementsText : MonoBehaviour {
	[Header("References")]
	public TextAsset text;
	public GameObject prefab;
	public Material material;

	[Header("Commands")]
	public bool execute;
	public bool clean;
    public bool generateFixedText;
    public bool fetchFixedText;

    [Header("Options")]
	public bool executeAtRuntime;
	public bool randomScale;
	public bool randomRotationY;
    public bool randomInclination;
    public bool randomRotationXYZ;
    public bool fixCommas;
	bool alwaysGenerateAll;

	ArrayList elementsWithSwitchedUVs = new ArrayList();

	void Awake () {
		// Objects whose name contains "paletti" skip the vegetation thinning. Objects named with
		// "_tree_" switch to the prefab with a "_w" suffix when Resources has one.
		if (name.ToLower().Contains("paletti")) {
			alwaysGenerateAll = true;
		}
		if (name.ToLower().Contains("_tree_")) {
			GameObject trees = Resources.Load("Prefabs/Elements/" + prefab.name + "_w") as GameObject;
			if (trees != null) {
				prefab = trees;
			}
		}
		if (executeAtRuntime) {
			execute = true;
			Update();
		}
    }

	void Update () {
        if (generateFixedText) {
            generateFixedText = false;
            if (transform.childCount > 0) {
                GenerateFixedText();
            } else {
                Debug.Log("No children objects to save in text.");
            }
        }
        if (fetchFixedText && text) {
            fetchFixedText = false;
            if (text.name.Contains("_FIX")) {
                Debug.Log("Group " + gameObject.name + " already uses a fixed txt file.");
            } else {
                TextAsset newText = null;
                if (newText) {
                    text = newText;
                    Debug.Log("Loaded fixed txt file for " + gameObject.name + ".");
                } else {
                    Debug.Log("Could not find fixed txt file for " + gameObject.name + ".");
                }
            }
        }
        // Spawning runs only while this object has no children, so a second execute is ignored
        // until clean has emptied it. The flag is still cleared at the end of Update.
        if (execute && transform.childCount == 0) { 
			execute = false;
			if (!prefab || !text) {
				Debug.Log("No prefab or text assigned!");
				return;
			}
			string completeText = text.text;
            if (fixCommas) {
				// Commas inside each quoted field become dots, while the quote-comma-quote
				// separators survive through a temporary "?". For example, "1,5","2,0" becomes
				// "1.5","2.0".
				completeText = completeText.Replace("\",\"", "?");
				completeText = completeText.Replace(",", ".");
				completeText = completeText.Replace("?", "\",\"");
			}
			string[] lines = completeText.Split('\n');
			bool hasUVs = false;
			if (prefab.GetComponent<SwitchUVs>()) {
				SwitchUVs uvs = prefab.GetComponent<SwitchUVs>();
				// Only a manual SwitchUVs with more than one variant is used. Meshes for variants
				// 1 to uvCount are collected, and each spawn later picks one of them at random.
				if (!uvs.automatic && uvs.uvCount > 1) {
					hasUVs = true;
					for (int i = 0; i < uvs.uvCount; i++) {
						elementsWithSwitchedUVs.Add(uvs.GetMeshWithUV(i + 1));
					}
				}
			}

            float multiplierCounter = 0;
            foreach (string currentLine in lines) {
				// grafica bassa: usa un elemento ogni [vegetationMultiplier] (palazzi inclusi)
				if (GameManager.Instance && !alwaysGenerateAll) {
					// The multiplier is added for each line, and a line is taken only once the
					// counter reaches 1. With 0.5, lines alternate between skipped and taken; with
					// 1, every line is kept. Empty lines use up slots too.
					multiplierCounter += GameManager.Instance.vegetationMultiplier;
					if (multiplierCounter < 1) {
						continue;
					} else {
						multiplierCounter--;
					}
				}

				string data = currentLine.Replace("\"", string.Empty);

				if (!string.IsNullOrEmpty(data)) {
					string[] values = data.Split(',');

					Vector3 parsedPos = Vector3.zero;
					try {
						parsedPos = new Vector3(-float.Parse(values[0], CultureInfo.InvariantCulture), float.Parse(values[1], CultureInfo.InvariantCulture), float.Parse(values[2], CultureInfo.InvariantCulture));
					}
					catch {

					}

					// When the double parse succeeds, it overwrites the float result. If both
					// parses fail, the position stays zero and the line is skipped, as is a line
					// whose coordinates are all zero.
					try {
						parsedPos = new Vector3(-(float)double.Parse(values[0], CultureInfo.InvariantCulture), (float)double.Parse(values[1], CultureInfo.InvariantCulture), (float)double.Parse(values[2], CultureInfo.InvariantCulture));
					}
					catch {

					}

					if (parsedPos == Vector3.zero) {
						continue;
					}

					// X was negated during parsing, and here the whole position is scaled by a
					// fixed factor before it is used as the local position.
					parsedPos *= 6.811f;

					GameObject go = Instantiate(prefab);
					go.isStatic = true;
					if (material != null) {
						go.GetComponent<Renderer>().sharedMaterial = material;
					}

					if (randomRotationY) {
						go.transform.localEulerAngles += new Vector3(0, Random.Range(0f, 360f), 0);
					}

					if (randomInclination) {
						go.transform.localEulerAngles += new Vector3(Random.Range(-3f, 3f), 0, Random.Range(-3f, 3f));
					}

					if (randomRotationXYZ) {
						go.transform.localEulerAngles += new Vector3(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f));
					}

					if (randomScale) {
						go.transform.localScale *= Random.Range(0.9f, 1.1f);
					}

					go.transform.SetParent(transform);
					go.transform.localPosition = parsedPos;

					// different UVs
					if (hasUVs) {
						int currentUVIndex = Random.Range(0, elementsWithSwitchedUVs.Count);
						go.GetComponent<MeshFilter>().mesh = (Mesh)elementsWithSwitchedUVs[currentUVIndex];
					}

					if (executeAtRuntime && GameManager.Instance) {
						GameManager.Instance.sceneryElements.Add(go);
					}
				}
			}
			elementsWithSwitchedUVs.Clear();
            Resources.UnloadUnusedAssets();
		}
		else if (clean) {
			clean = false;
			while (transform.childCount > 0) {
				foreach (Transform child in transform) {
					DestroyImmediate(child.gameObject);
				}
			}
			Resources.UnloadUnusedAssets();
		}

		// deactivate stuff
		execute = false;
		clean = false;
	}

    void GenerateFixedText() {
    }
}
