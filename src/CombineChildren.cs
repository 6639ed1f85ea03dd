/*
 * Merges the meshes under this object into a few static combined meshes, then destroys this
 * object. ExecuteCombine collects MeshFilters, sorts them into batches kept under a vertex cap,
 * and builds one new GameObject per batch under the scene's Racetrack object, using the material
 * and shadow settings from the fields. The running vertex count and the last created object,
 * filter and renderer are kept in fields.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

public class CombineChildren : MonoBehaviour
{
    public Material material;
    public bool castShadows = true;
    public bool hasLocators;
    public bool receiveShadows;

    GameObject currentObject;
    MeshFilter currentFilter;
    MeshRenderer currentRenderer;
    int vertexCount;

	void ExecuteCombine()
	{
        MeshFilter[] filters;

        // Filters vengono presi da un oggetto di tipo locator.
        if (hasLocators == true) {
            var meshList = new ArrayList();
            // Locator mode takes only the first MeshFilter found under each direct child.
            foreach (Transform child in transform) {
                if (child.GetComponentInChildren<MeshFilter>()) {
                    meshList.Add(child.GetComponentInChildren<MeshFilter>());
                }
            }
            filters = (MeshFilter[])meshList.ToArray(typeof(MeshFilter));
        } else {
            // Otherwise every MeshFilter in the hierarchy is combined, including one on this
            // object.
            filters = GetComponentsInChildren<MeshFilter>();
        }

        var totalMeshList = new ArrayList();
        var singleMeshList = new ArrayList();
        var limitExceeded = false;

        // Blocco per evitare che il numero di vertici superi il max = 65536
        for (var i = 0;i < filters.Length;i++) {
	        var nome = filters[i].mesh.name;

            if (hasLocators) {
                if (nome.Contains ("banner") || nome.Contains ("cartello")) {
                    // Detached so the Destroy at the end does not take these meshes with it; they
                    // are left out of every batch.
                    filters[i].gameObject.transform.parent = null;
                    continue;
                }
            }

            // Vertex count runs per batch. When the next mesh would pass 24000, the batch closes,
            // the count resets, and i-- retries the same mesh in a new batch. Meshes of 10000,
            // 10000 and 10000 give one batch of two, then one of one. A single mesh of more than
            // 24000 vertices takes a batch of its own.
            vertexCount += filters[i].mesh.vertexCount;
            if (vertexCount <= 24000 || singleMeshList.Count == 0) {
                limitExceeded = false;
                singleMeshList.Add(filters[i]);
            } else {
                limitExceeded = true;
                totalMeshList.Add(new ArrayList(singleMeshList));
                singleMeshList.Clear ();
                vertexCount = 0;
                i--;
            }
        }

        // Each split retries its mesh in an empty batch, which clears the flag, so the last open
        // batch is always added here. With no filters an empty batch is added and then skipped.
        if (limitExceeded == false) {
            totalMeshList.Add(new ArrayList(singleMeshList));
        }

        CombineInstance[] combine = new CombineInstance[0];
        for(var i = 0;i < totalMeshList.Count;i++){
            var batch = (ArrayList)totalMeshList[i];
            for(var j = 0;j < batch.Count;j++){
                var loopFilter = (MeshFilter)batch[j];
                if (!loopFilter) continue;

                if (j == 0) {
                    // The array is sized per batch on its first entry and filled by index j.
                    combine = new CombineInstance[batch.Count];
                }

                // Any SwitchUVs component on the source gets DoSwitch called before its mesh is
                // copied in.
                if (loopFilter.gameObject.GetComponent<SwitchUVs>()){
                    loopFilter.gameObject.GetComponent<SwitchUVs>().DoSwitch();
                }

                combine[j].mesh = loopFilter.mesh;
                // Meshes are baked in world space; the new object starts at the world origin and
                // parenting keeps that world position, so the vertices land where the sources
                // were.
                combine[j].transform = loopFilter.transform.localToWorldMatrix;

                if(j == (batch.Count - 1)) {
                    currentObject = new GameObject();
                    currentObject.name = name;
                    currentObject.isStatic = true;
                    // GameObject.Find returns only an active object named Racetrack; without one
                    // this line throws.
                    currentObject.transform.parent =
                        GameObject.Find("Racetrack").transform;

                    currentFilter = currentObject.AddComponent<MeshFilter>();
                    currentRenderer =
                        currentObject.AddComponent<MeshRenderer>();

                    currentFilter.mesh = new Mesh ();

                    // Merging submeshes gives one submesh, so the single material covers the whole
                    // batch; the second true applies the world matrices set above.
                    currentFilter.mesh.CombineMeshes(combine, true, true);
                    currentFilter.mesh.RecalculateBounds ();

                    currentRenderer.material = material;


                    currentRenderer.useLightProbes = false;
                    currentRenderer.reflectionProbeUsage =
                        ReflectionProbeUsage.Off;

                    if (castShadows) {
                        currentRenderer.shadowCastingMode =
                            ShadowCastingMode.On;
                    } else {
                        currentRenderer.shadowCastingMode =
                            ShadowCastingMode.Off;
                    }

                    if (receiveShadows) {
                        currentRenderer.receiveShadows = true;
                    } else {
                        currentRenderer.receiveShadows = false;
                    }
                }
            }
        }

        // Removes this object and its remaining children, whose meshes now live in the combined
        // objects.
        Destroy (gameObject);
	}
}
