/*
 * Replaces the contents of child locators whose names contain "loc_" with prefab instances loaded
 * from Resources by the locator's name. This happens on demand in edit mode, or once at startup
 * when executeAtRuntime is set. Update consumes the execute or clean flag and calls Clean first,
 * so repeated runs do not stack instances. Each instance takes the locator's pose, becomes its
 * child, can have its materials replaced, and at runtime is added to GameManager's
 * sceneryElements.
 */
using UnityEngine;


[ExecuteInEditMode]
public class PlaceElementsLocators : MonoBehaviour
{
	[Header("Options")]
	public bool executeAtRuntime = false;
	public bool execute = false;
	public bool clean = false;

	[Header("References")]
	public Material material;

	// Use this for initialization
	void Awake ()
	{
		if (GameManager.Instance != null && GameManager.Instance.currentGameMode == GameManager.GameMode.Simulation)
		{
			// In Simulation mode every locator is removed and nothing is placed, even when
			// executeAtRuntime is set.
			foreach (Transform child in transform)
			{
				Destroy(child.gameObject);
			}
			
			return;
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
		if (execute)
		{
			execute = false;
			Clean();

			foreach (Transform child in transform)
			{
				child.localScale = Vector3.one;

				// Strips each digit 0 to 9 from the name, so "loc_tree12" becomes "loc_tree" and
				// maps to the prefab "tree"; the rename stays on the locator.
				for (int i = 0; i < 10; i++)
				{
					child.name = child.name.Replace(i.ToString(), string.Empty);
				}

				if (child.name.Contains("loc_"))
				{
					foreach (Transform grandchild in child.transform)
					{
						DestroyImmediate(grandchild.gameObject);
					}

					GameObject element = null;

					// Prefabs are instantiated only while playing; in edit mode element stays
					// null, so the locator is left empty after the clean.
					if (Application.isPlaying)
					{
						if (GameManager.Instance)
						{
							if (GameManager.Instance.gameEvent == GameManager.GameEvent.Christmas)
							{
								// A missing event prefab makes Instantiate fail on the null load
								// result; the empty catch leaves element null, so the default
								// folder is tried next.
								try
								{
									element = Instantiate(Resources.Load("Prefabs/ElementsChristmas/" + child.name.Replace("loc_", string.Empty))) as GameObject;
								}
								catch
								{
								}
							}
							else
							if (GameManager.Instance.gameEvent == GameManager.GameEvent.Halloween)
							{
								try
								{
									element = Instantiate(Resources.Load("Prefabs/ElementsHalloween/" + child.name.Replace("loc_", string.Empty))) as GameObject;
								}
								catch
								{
								}
							}
						}
						
						// This load has no try, unlike the event folders, so a locator without a
						// matching prefab in Prefabs/Elements raises an error here.
						if (element == null)
						{
							element = Instantiate(Resources.Load("Prefabs/Elements/" + child.name.Replace("loc_", string.Empty))) as GameObject;
						}
					}
					
					if (element != null)
					{
						if (material != null)
						{
							// Banner and big-sign locators get GameManager's adsMaterial on every
							// slot instead of the assigned material; without a GameManager they
							// take the else branch.
							if ((child.name.Contains("loc_banner") || child.name.Contains("loc_cartello_big")) && GameManager.Instance)
							{
								element.GetComponent<Renderer>().sharedMaterial = GameManager.Instance.adsMaterial;

								Material[] materials = element.GetComponent<Renderer>().sharedMaterials;
								for (int j = 0; j < materials.Length; j++)
								{
									materials[j] = GameManager.Instance.adsMaterial;
								}
								element.GetComponent<Renderer>().sharedMaterials = materials;
							}
							else
							{
								element.GetComponent<Renderer>().sharedMaterial = material;

								Material[] materials = element.GetComponent<Renderer>().sharedMaterials;
								for (int j = 0; j < materials.Length; j++)
								{
									materials[j] = material;
								}
								element.GetComponent<Renderer>().sharedMaterials = materials;
							}

							// Child renderers are retinted as well: particle systems are skipped,
							// shadows are turned off, light-named parts get an instance copy of
							// lightMaterial through .material, and the rest share the assigned
							// material.
							foreach (Transform grandchild in element.transform)
							{
								if (grandchild.GetComponent<ParticleSystem>())
								{
									continue;
								}

								Renderer grandchildRenderer = grandchild.GetComponent<Renderer>();

								if (grandchildRenderer)
								{
									if ((grandchild.name.ToLower().Contains("loc_banner") || grandchild.name.ToLower().Contains("loc_cartello_big")) && GameManager.Instance)
									{
										grandchildRenderer.receiveShadows = false;
										grandchildRenderer.sharedMaterial = GameManager.Instance.adsMaterial;
									}
									else
									if ((grandchild.name.ToLower().Contains("light") || grandchild.name.ToLower().Contains("lights")) && GameManager.Instance)
									{
										grandchildRenderer.receiveShadows = false;
										grandchildRenderer.material = GameManager.Instance.lightMaterial;
									}
									else
									{
										grandchildRenderer.receiveShadows = false;
										grandchildRenderer.sharedMaterial = material;
									}
								}
							}
						}

						// The pose is copied in world space before parenting; the scale is set
						// after parenting, so it is one relative to the locator, whose own scale
						// was reset above.
						element.transform.position = child.position;
						element.transform.rotation = child.rotation;
						element.transform.parent = child;
						element.transform.localScale = Vector3.one;
						element.name = element.name.Replace("(Clone)", string.Empty);

						if (executeAtRuntime)
						{
							GameManager.Instance.sceneryElements.Add(element);
						}
					}
				}
			}

			Resources.UnloadUnusedAssets();
		}
		
		if (clean)
		{
			clean = false;
			Clean();
			Resources.UnloadUnusedAssets();
		}
	}
	
	/// <summary>
	/// Removes the children of each "loc_" locator but keeps the locators, so they can be filled
	/// again.
	/// </summary>
	void Clean()
	{
		foreach (Transform child in transform)
		{
			if (child.name.Contains("loc_"))
			{
				foreach (Transform grandchild in child.transform)
				{
					DestroyImmediate(grandchild.gameObject);
				}
			}
		}
	}
}
