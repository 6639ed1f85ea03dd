/*
 * Sets up a water surface and animates its material. Awake turns off shadows, probes and motion
 * vectors, can rewrite the mesh UVs as a flat projection, and picks the normal or Halloween tint.
 * FixedUpdate then scrolls four texture layers at different rates. Because the edits go to the
 * shared material, ResetMaterial restores the normal tint and zero offsets on quit and on destroy.
 */
using UnityEngine;

public class Water : MonoBehaviour
{
    public bool doMapping = true;
    public float divider = 400;
    /// <summary>
    /// Offset change per physics step for the middle layer; the other two use two thirds and one
    /// and a half times this.
    /// </summary>
    private float speed = 0.0008f;

    private Color naturalColor = new Color(0.03f, 0.509f, 0.552f, 0.564f);
    private Color halloweenColor = new Color(0.18f, 0.596f, 0.094f, 0.564f);
    private float increment_A;
    private float increment_B;
    private float increment_C;
    private Mesh mesh;
    private MeshRenderer rend;

#region Mono
    void Awake()
    {
        rend = GetComponent<MeshRenderer>();
        rend.motionVectorGenerationMode =
            MotionVectorGenerationMode.ForceNoMotion;
        rend.receiveShadows = false;
        rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        rend.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        rend.reflectionProbeUsage =
            UnityEngine.Rendering.ReflectionProbeUsage.Off;

        if (doMapping)
        {
            mesh = GetComponent<MeshFilter>().mesh;
            Vector2[] newUV = new Vector2[mesh.uv.Length];

            // Each UV is vertex x and z times the object's scale over divider, so a vertex at x
            // 200 with scale 2 and divider 400 gets u 1. A mesh with no UVs gets none.
            for (int i = 0; i < mesh.uv.Length; i++)
            {
                Vector3 v = mesh.vertices[i];
                newUV[i] = new Vector2(
                    v.x * transform.localScale.x / divider,  
                    v.z * transform.localScale.z / divider);
            }
            mesh.uv = newUV;
        }

        rend.sharedMaterial.color = naturalColor;
        if (GameManager.Instance
            && GameManager.Instance.gameEvent ==
            GameManager.GameEvent.Halloween)
        {
            rend.sharedMaterial.color = halloweenColor;
        }
    }

    void FixedUpdate()
    {
        increment_A -= (speed / 1.5f);
        increment_B -= speed;
        increment_C -= (speed * 1.5f);
        // Repeat wraps each value into 0 to 1 so it stays small; B goes from 0 to -0.0008, stored
        // as 0.9992.
        increment_A = Mathf.Repeat(increment_A, 1f);
        increment_B = Mathf.Repeat(increment_B, 1f);
        increment_C = Mathf.Repeat(increment_C, 1f);

        rend.sharedMaterial.SetTextureOffset("_MainTex",
            new Vector2(increment_A, increment_B));
        // Negated and swapped pairs make the layers drift in different directions.
        rend.sharedMaterial.SetTextureOffset("_SecondTex",
            new Vector2(-increment_A, increment_C));
        rend.sharedMaterial.SetTextureOffset("_Ripple",
            new Vector2(-increment_B, -increment_A));
        rend.sharedMaterial.SetTextureOffset("_RippleMap",
            new Vector2(increment_A, increment_B));
    }

    /// <summary>
    /// Importante per evitare che il materiale rimanga cambiato
    /// anche a fine gioco.
    /// Nel caso di scenari in tempo reale resetta
    /// direttamente il materiale originale.
    /// </summary>
    void OnApplicationQuit()
    {
        ResetMaterial();
    }

    void OnDestroy()
    {
        ResetMaterial();
        // The mesh copy made in Awake belongs to this object.
        if (mesh)
        {
            Destroy(mesh);
        }
    }
#endregion

#region Methods
    void ResetMaterial()
    {
        rend.sharedMaterial.color = naturalColor;
        rend.sharedMaterial.SetTextureOffset("_MainTex", new Vector2(0f, 0f));
        rend.sharedMaterial.SetTextureOffset("_SecondTex",
            new Vector2(0f, 0f));
        rend.sharedMaterial.SetTextureOffset("_Ripple", new Vector2(0f, 0f));
        rend.sharedMaterial.SetTextureOffset("_RippleMap",
            new Vector2(0f, 0f));
    }
#endregion
}
