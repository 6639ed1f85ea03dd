/*
 * Spawns one prefab instance per line of a quoted, comma-separated coordinate text, as children of
 * this object. It runs on command in edit mode, or once from Awake when executeAtRuntime is set.
 * Update generates only into an empty group and resets both command flags at the end, whatever
 * branch ran. When a GameManager exists, lines are thinned by its vegetationMultiplier, and a
 * non-automatic SwitchUVs on the prefab yields random mesh variants per instance.
 */
using UnityEngine;

using System.Collections;
using System.Globalization;

[ExecuteInEditMode]
public class PlaceElementsText : MonoBehaviour
{
	[Header("References")]
	public TextAsset text;
	public GameObject prefab;
	public Material material;

	[Header("Commands")]
	public bool execute = false;
	public bool clean = false;
	public bool generateFixedText = false;
	public bool fetchFixedText = false;

	[Header("Options")]
	public bool executeAtRuntime = false;
	public bool randomScale = false;
	public bool randomRotationY = false;
	public bool randomInclination = false;
	public bool randomRotationXYZ = false;
	public bool fixCommas = false;
	private bool alwaysGenerateAll = false;

	ArrayList elementsWithSwitchedUVs = new ArrayList();

	#region Runtime

	void Awake()
	{
		// Groups whose names contain "paletti" bypass the density thinning below.
		if (name.ToLower().Contains("paletti"))
		{
			alwaysGenerateAll = true;
		}

		if (GameManager.Instance && GameManager.Instance.gameEvent == GameManager.GameEvent.Halloween)
		{
			if (name.ToLower().Contains("_tree_"))
			{
				// Looks in Prefabs/Elements for a prefab named like the assigned one plus "_w"; if
				// none loads, the assigned prefab is kept.
				GameObject prefabVariant = Resources.Load("Prefabs/Elements/" + prefab.name + "_w") as GameObject;

				if (prefabVariant != null)
				{
					prefab = prefabVariant;
				}
			}
		}

		if (executeAtRuntime)
		{
			execute = true;
			Update();
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		// In Simulation mode nothing runs, and the command flags stay set.
		if (GameManager.Instance != null && GameManager.Instance.currentGameMode == GameManager.GameMode.Simulation)
		{
			return;
		}

		if (generateFixedText)
		{
			generateFixedText = false;

			if (transform.childCount > 0)
			{
				GenerateFixedText();
			}
			else
			{
				Debug.Log("No children objects to save in text.");
			}
		}

		if (fetchFixedText)
		{
			if (text)
			{
				fetchFixedText = false;

				if (text.name.Contains("_FIX"))
				{
					Debug.Log("Group " + gameObject.name + " already uses a fixed txt file.");
				}
				else
				{
					TextAsset fixedText = null;

					if (fixedText)
					{
						text = fixedText;
						Debug.Log("Loaded fixed txt file for " + gameObject.name + ".");
					}
					else
					{
						Debug.Log("Could not find fixed txt file for " + gameObject.name + ".");
					}
				}
			}
		}

		// While the group has children this branch is skipped, so a set clean flag can run in the
		// same frame; execute is then cleared below without generating.
		if (execute && transform.childCount == 0)
		{
			execute = false;

			if (!prefab || !text)
			{
				Debug.Log("No prefab or text assigned!");

				return;
			}

			string finalTextAsset = text.text;
			
			// Turns decimal commas into dots and keeps the "," separators: "1,5","2,0","3,0"
			// becomes "1,5?2,0?3,0", then "1.5?2.0?3.0", then "1.5","2.0","3.0".
			if (fixCommas)
			{
                finalTextAsset = finalTextAsset.Replace("\",\"", "?");
                finalTextAsset = finalTextAsset.Replace(",", ".");
                finalTextAsset = finalTextAsset.Replace("?", "\",\"");
			}

			string[] lines = finalTextAsset.Split('\n');
			bool switchUVs = false;

			if (prefab.GetComponent<SwitchUVs>())
			{
				SwitchUVs s = prefab.GetComponent<SwitchUVs>();

				// Each of the prefab's UV channels 1 to uvCount becomes a separate mesh copy, and
				// each instance later picks one at random.
				if (!s.automatic && s.uvCount > 1)
				{
					switchUVs = true;

					for (int i = 0; i < s.uvCount; i++)
					{
						elementsWithSwitchedUVs.Add(s.GetMeshWithUV(i + 1));
					}
				}
			}

			// The sum resets on each run; with a multiplier of 1 or more every line is kept, and
			// with 0 none is.
			float densitySum = 0;

			foreach (string line in lines)
			{
				if (GameManager.Instance && !alwaysGenerateAll)
				{
					// Density accumulator: with a multiplier of 0.5, densitySum goes 0.5 (skip), 1.0
					// (place, back to 0), so every second line is kept.
					densitySum += GameManager.Instance.vegetationMultiplier;

					if (densitySum < 1)
					{
						continue;
					}
					else
					{
						densitySum--;
					}
				}
				
				string l = line.Replace("\"", string.Empty);
				
				if (!string.IsNullOrEmpty(l))
				{
					string[] coords = l.Split(',');
					
					Vector3 v = Vector3.zero;
					
					// Both parses use the invariant culture, so only a dot is read as the decimal
					// mark; a line that fails both, or has fewer than three fields, leaves v at
					// zero.
					try
					{
						v = new Vector3(-float.Parse(coords[0], CultureInfo.InvariantCulture), float.Parse(coords[1], CultureInfo.InvariantCulture), float.Parse(coords[2], CultureInfo.InvariantCulture));
					}
					catch
					{

					}
					
					try
					{
						v = new Vector3(-(float)double.Parse(coords[0], CultureInfo.InvariantCulture), (float)double.Parse(coords[1], CultureInfo.InvariantCulture), (float)double.Parse(coords[2], CultureInfo.InvariantCulture));
					}
					catch
					{
						
					}
					
					// A zero vector stands for a failed parse, so a point exactly at the origin is
					// skipped too.
					if (v == Vector3.zero)
					{
						continue;
					}

					v *= 6.811f;
					
					GameObject g = Instantiate(prefab);

					if (material != null)
					{
						// Requires a Renderer on the prefab root.
						g.GetComponent<Renderer>().sharedMaterial = material;
					}
					
					// Random offsets add to the prefab's own angles, and the scale factor stays
					// within 0.9 to 1.1 of the prefab's scale.
					if (randomRotationY)
					{
						g.transform.localEulerAngles += new Vector3(0f, Random.Range(0f, 360f), 0f);
					}
					
					if (randomInclination)
					{
						g.transform.localEulerAngles += new Vector3(Random.Range(-3f, 3f), 0f, Random.Range(-3f, 3f));
					}
					
					if (randomRotationXYZ)
					{
						g.transform.localEulerAngles += new Vector3(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f));
					}
					
					if (randomScale)
					{
						g.transform.localScale *= Random.Range(0.9f, 1.1f);
					}
					
					// Parenting first makes v a position relative to this group.
					g.transform.parent = transform;
					g.transform.localPosition = v;

					if (switchUVs)
					{
						int meshVariant = Random.Range(0, elementsWithSwitchedUVs.Count);
						g.GetComponent<MeshFilter>().mesh = elementsWithSwitchedUVs[meshVariant] as Mesh;
					}

					if (executeAtRuntime)
					{
						GameManager.Instance.sceneryElements.Add(g);
					}
				}
			}

			if (switchUVs)
			{
				elementsWithSwitchedUVs.Clear ();
			}

			Resources.UnloadUnusedAssets();
		}
		else
		if (clean)
		{
			clean = false;

			// DestroyImmediate during enumeration can skip siblings, so the pass repeats until no
			// child is left.
			while (transform.childCount > 0)
			{
				foreach (Transform child in transform)
				{
					DestroyImmediate(child.gameObject);
				}
			}

			Resources.UnloadUnusedAssets();
		}

		execute = false;
		clean = false;
	}

	#endregion

	#region Helper

	void GenerateFixedText()
	{
	}

	#endregion
}
