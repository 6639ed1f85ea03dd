// Scene components of the track scenes, made on plain objects in the first scene: movers, terrain
// colours, placed scenery elements and merged meshes.
using System;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>
/// Joins the "InProcess" collection so these tests share the one booted game with the other
/// in-process classes, and xUnit runs them one after another rather than in parallel; the
/// constructor only takes that fixture, which boots the game before any test here runs.
/// </summary>
[Collection("InProcess")]
public class SceneComponentTests
{
	public SceneComponentTests(InProcessGame booted)
	{
	}

	// A component whose fields are set before its Awake, as a scene sets them.
	static T Made<T>(string name, Action<T> set) where T : MonoBehaviour
	{
		GameObject go = new GameObject(name);
		// Deactivating the object first holds back the component's Awake until SetActive(true), so
		// the fields the callback sets are already in place when Awake reads them.
		go.SetActive(false);
		T c = go.AddComponent<T>();
		set(c);
		go.SetActive(true);
		return c;
	}

	[Fact]
	public void AxisMoveTakesItsOffsetAndStepsAlongTheChosenAxis()
	{
		// An offset of 2 puts the left mover at x = -2 and the up mover at y = 2, as the next
		// asserts check.
		AxisMove left = Made<AxisMove>("Cloud", m => { m.axis = AxisMove.Axis.left; m.offset = 2f; });
		AxisMove up = Made<AxisMove>("Balloon", m => { m.axis = AxisMove.Axis.up; m.offset = 2f; });
		Assert.Equal(new Vector3(-2f, 0f, 0f), left.transform.position);
		Assert.Equal(new Vector3(0f, 2f, 0f), up.transform.position);

		// Speed 1 moves half a unit each fixed step.
		Player.Frame();
		Assert.Equal(new Vector3(-2.5f, 0f, 0f), left.transform.position);
		Assert.Equal(new Vector3(0f, 2.5f, 0f), up.transform.position);
		UnityEngine.Object.Destroy(left.gameObject);
		UnityEngine.Object.Destroy(up.gameObject);
	}

	[Fact]
	public void BetterTerrainVariesTheColoursWithoutBlackeningThem()
	{
		Mesh mesh = new Mesh { vertices = new Vector3[9], colors = new Color[9], triangles = new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 } };
		// The nine vertex colours start as all-zero black; this replaces them with opaque white,
		// so any darkening by the terrain shows up as a red channel under 0.9.
		mesh.colors = Array.ConvertAll(mesh.colors, c => new Color(1f, 1f, 1f, 1f));
		BetterTerrain terrain = Made<BetterTerrain>("Terrain", t => t.gameObject.AddComponent<MeshFilter>().mesh = mesh);
		foreach (Color c in mesh.colors)
			Assert.InRange(c.r, 0.9f, 1.1f);
		UnityEngine.Object.Destroy(terrain.gameObject);
	}

	[Fact]
	public void PlacedElementsTakeTheMaterialInEverySlot()
	{
		// Each element prefab loaded from Resources gets two distinct materials, so a placed copy
		// that kept either one would fail the slot checks below.
		foreach (string kind in new[] { "banner_two_slots", "tree_two_slots" })
			((GameObject)Resources.Load("Prefabs/Elements/" + kind)).AddComponent<MeshRenderer>().sharedMaterials =
				new[] { Resources.Load<Material>("Test/" + kind + "_a"), Resources.Load<Material>("Test/" + kind + "_b") };
		PlaceElementsLocators locators = new GameObject("Locators").AddComponent<PlaceElementsLocators>();
		locators.material = Resources.Load<Material>("Test/shared");
		// Each locator child is named "loc_" plus an element's prefab name, and the placed element
		// ends up as that locator's first child.
		new GameObject("loc_banner_two_slots").transform.SetParent(locators.transform);
		new GameObject("loc_tree_two_slots").transform.SetParent(locators.transform);
		locators.execute = true;
		Player.Frame();

		// Banners take the game's ads material, the rest the locators' own.
		Assert.Equal(new[] { GameManager.Instance.adsMaterial, GameManager.Instance.adsMaterial },
			locators.transform.GetChild(0).GetChild(0).GetComponent<Renderer>().sharedMaterials);
		Assert.Equal(new[] { locators.material, locators.material },
			locators.transform.GetChild(1).GetChild(0).GetComponent<Renderer>().sharedMaterials);
		UnityEngine.Object.Destroy(locators.gameObject);
	}

	[Fact]
	public void CombineGivesAMeshOverTheBatchSizeABatchOfItsOwn()
	{
		GameObject track = new GameObject("Racetrack");
		CombineChildren combiner = new GameObject("Fences").AddComponent<CombineChildren>();
		foreach (int vertices in new[] { 25000, 10000 })
		{
			GameObject part = new GameObject("Fence");
			part.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new Vector3[vertices] };
			part.transform.SetParent(combiner.transform);
		}

		// ExecuteCombine is not public, so it is looked up and invoked by reflection.
		MethodInfo combine = typeof(CombineChildren).GetMethod("ExecuteCombine", BindingFlags.Instance | BindingFlags.NonPublic);
		// Running it on a task with a 10 s limit makes a combine that never returns fail the test
		// instead of hanging it.
		Assert.True(Task.Run(() => combine.Invoke(combiner, null)).Wait(TimeSpan.FromSeconds(10)), "the combine never ends");
		// The 25000- and 10000-vertex meshes come out as two separate children of Racetrack, not
		// as one 35000-vertex mesh.
		Assert.Equal(2, track.transform.childCount);
		Assert.Equal(25000, track.transform.GetChild(0).GetComponent<MeshFilter>().mesh.vertexCount);
		Assert.Equal(10000, track.transform.GetChild(1).GetComponent<MeshFilter>().mesh.vertexCount);
		UnityEngine.Object.Destroy(track);
		Player.Frame();
	}

	[Fact]
	public void PlacedTextPointsReadDotDecimalsOnACommaDecimalDevice()
	{
		CultureInfo before = CultureInfo.CurrentCulture;
		CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		comma.NumberFormat.NumberDecimalSeparator = ",";
		comma.NumberFormat.NumberGroupSeparator = ".";
		CultureInfo.CurrentCulture = comma;
		try
		{
			PlaceElementsText group = new GameObject("paletti_test").AddComponent<PlaceElementsText>();
			// One CSV line with three quoted, dot-decimal numbers; read with the comma culture,
			// the dot would count as a group separator and "1.5" would become 15.
			group.text = new TextAsset("\"1.5\",\"2.25\",\"-3.5\"\n");
			// The blank prefab that the stand-in filled in sits under the group; a group places only
			// while it has no children.
			UnityEngine.Object.DestroyImmediate(group.prefab);
			group.prefab = new GameObject("Pole");
			group.material = null;
			group.execute = true;
			Player.Frame();

			// X is mirrored and every coordinate scaled by 6.811.
			Vector3 p = group.transform.GetChild(0).localPosition;
			// 1.5 × 6.811 = 10.2165, then negated; 2.25 × 6.811 = 15.32475; -3.5 × 6.811 =
			// -23.8385.
			Assert.Equal(-10.2165f, p.x, 2);
			Assert.Equal(15.32475f, p.y, 2);
			Assert.Equal(-23.8385f, p.z, 2);
			UnityEngine.Object.Destroy(group.gameObject);
			// The Pole is not under the group, so it has to be destroyed separately.
			UnityEngine.Object.Destroy(group.prefab);
		}
		finally
		{
			// Restoring the culture keeps the comma decimal from reaching later tests in the same
			// process.
			CultureInfo.CurrentCulture = before;
		}
	}
}
