/*
 * Builds the race-selection lists at run time: five scenery bubbles go into one scroller, then ten
 * track bubbles per scenery go into that scenery's own scroller. Each bubble is a prefab instance
 * whose ITEMScenery or ITEMTrack component is filled from hard-coded arguments and styled with
 * sprites looked up by name in spriteCollection. CreateScenery and CreateTrack also register their
 * bubbles in GameManager's available lists. GenerateSceneryTracks is the only caller of the three
 * builders; it runs as a coroutine and spreads the work over several frames. CreateSceneryInTrack
 * adds a second, unregistered copy of each later scenery bubble after the previous scenery's
 * tracks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SceneryTrackList : MonoBehaviour
{
    [Header("List objects")]
    public GameObject sceneryScroller;
    /// <summary>
    /// Parent for the ten circuit tracks and, after them, the country scenery bubble placed by
    /// CreateSceneryInTrack.
    /// </summary>
    public GameObject circuitScroller;
    /// <summary>
    /// Parent for the country tracks followed by the coast scenery bubble.
    /// </summary>
    public GameObject countryScroller;
    /// <summary>
    /// Parent for the desert tracks followed by the mountain scenery bubble.
    /// </summary>
    public GameObject desertScroller;
    /// <summary>
    /// Parent for the coast tracks followed by the desert scenery bubble.
    /// </summary>
    public GameObject coastScroller;
    /// <summary>
    /// Parent for the mountain tracks only; no scenery bubble is placed after them.
    /// </summary>
    public GameObject mountainScroller;
    [Header("Prefabs")]
    public GameObject itemTrack;
    public GameObject itemScenery;
    [Header("Collection of bubble sprites")]
    public Sprite[] spriteCollection;


    /// <summary>
    /// Must be started with StartCoroutine; each WaitForEndOfFrame splits the work so one frame
    /// builds about one scenery group. CreateTrack arguments read: scenery code, display name,
    /// track ID (scenery ID plus number, so "203" is scenery "200" track 3), scenery ID, number
    /// within the scenery from 1 to 10, sequential index from 1 to 50 across all sceneries, laps,
    /// music, ambient, two colours and the minimum valid time.
    /// </summary>
    public IEnumerator GenerateSceneryTracks()
    {
        // Star thresholds rise with scenery order: 0, 21, 45, 72, 102. The colours passed here are
        // repeated verbatim for every track and in-list bubble of the same scenery.
        CreateScenery("circuit", "pr_label_circuit", "100", 1, 500, 200, 100, 0, RGB(121, 0, 0), RGB(255, 46, 75));
        CreateScenery("country", "pr_label_country", "200", 2, 500, 200, 100, 21, RGB(10, 109, 0), RGB(21, 225, 0));
        CreateScenery("coast", "pr_label_coast", "300", 3, 500, 200, 100, 45, RGB(0, 48, 145), RGB(51, 128, 246));
        CreateScenery("desert", "pr_label_desert", "400", 4, 500, 200, 100, 72, RGB(175, 75, 0), RGB(255, 190, 52));
        CreateScenery("mountain", "pr_label_mountain", "500", 5, 500, 200, 100, 102, RGB(91, 57, 54), RGB(206, 118, 79));

        // Waits until the end of the frame so the scenery instances exist before track creation
        // continues.
        yield return new WaitForEndOfFrame();

        CreateTrack("circuit", "Speed Grounds", "101", "100", 1, 1, 3, 0, 0, RGB(121, 0, 0), RGB(255, 46, 75), 24.5f);
        CreateTrack("circuit", "Figure Eight", "102", "100", 2, 2, 3, 0, 0, RGB(121, 0, 0), RGB(255, 46, 75), 30.5f);
        CreateTrack("circuit", "Quick Lane", "103", "100", 3, 3, 3, 0, 0, RGB(121, 0, 0), RGB(255, 46, 75), 27.5f);
        CreateTrack("circuit", "Cross Country", "104", "100", 4, 4, 1, 0, 0, RGB(121, 0, 0), RGB(255, 46, 75), 42.5f);
        CreateTrack("circuit", "Motor Park", "105", "100", 5, 5, 3, 0, 0, RGB(121, 0, 0), RGB(255, 46, 75), 40.5f);
        CreateTrack("circuit", "East Timber", "106", "100", 6, 6, 3, 0, 0, RGB(121, 0, 0), RGB(255, 46, 75), 56.5f);
        CreateTrack("circuit", "The Shrines", "107", "100", 7, 7, 1, 3, 0, RGB(121, 0, 0), RGB(255, 46, 75), 51.5f);
        CreateTrack("circuit", "Rising Sun", "108", "100", 8, 8, 3, 0, 0, RGB(121, 0, 0), RGB(255, 46, 75), 46.5f);
        CreateTrack("circuit", "Deep Forest", "109", "100", 9, 9, 3, 0, 0, RGB(121, 0, 0), RGB(255, 46, 75), 45.5f);
        CreateTrack("circuit", "Woodland Dash", "110", "100", 10, 10, 3, 0, 0, RGB(121, 0, 0), RGB(255, 46, 75), 68.5f);

        // Called after the circuit tracks, so the country bubble ends the circuit list; each later
        // CreateSceneryInTrack call does the same for the next scenery.
        CreateSceneryInTrack("country", "pr_label_country", "200", 2, 500, 200, 100, 21, RGB(10, 109, 0), RGB(21, 225, 0));

        yield return new WaitForEndOfFrame();

        CreateTrack("country", "Iron Bridge", "201", "200", 1, 11, 3, 0, 1, RGB(10, 109, 0), RGB(21, 225, 0), 86.5f);
        CreateTrack("country", "North Cruise", "202", "200", 2, 12, 1, 0, 1, RGB(10, 109, 0), RGB(21, 225, 0), 40.5f);
        CreateTrack("country", "Wind Plains", "203", "200", 3, 13, 3, 0, 1, RGB(10, 109, 0), RGB(21, 225, 0), 57.5f);
        CreateTrack("country", "The Lowland", "204", "200", 4, 14, 3, 0, 1, RGB(10, 109, 0), RGB(21, 225, 0), 56.5f);
        CreateTrack("country", "Fast Traveler", "205", "200", 5, 15, 1, 0, 1, RGB(10, 109, 0), RGB(21, 225, 0), 55.5f);
        CreateTrack("country", "Wine Valley", "206", "200", 6, 16, 3, 0, 1, RGB(10, 109, 0), RGB(21, 225, 0), 82.5f);
        CreateTrack("country", "Windmill Park", "207", "200", 7, 17, 1, 0, 1, RGB(10, 109, 0), RGB(21, 225, 0), 53);
        CreateTrack("country", "Spirit Gate", "208", "200", 8, 18, 3, 3, 1, RGB(10, 109, 0), RGB(21, 225, 0), 63.5f);
        CreateTrack("country", "Oriental Farm", "209", "200", 9, 19, 1, 3, 1, RGB(10, 109, 0), RGB(21, 225, 0), 47.5f);
        CreateTrack("country", "Bamboo Forest", "210", "200", 10, 20, 3, 3, 1, RGB(10, 109, 0), RGB(21, 225, 0), 53.5f);

        CreateSceneryInTrack("coast", "pr_label_coast", "300", 3, 500, 200, 100, 45, RGB(0, 48, 145), RGB(51, 128, 246));

        yield return new WaitForEndOfFrame();

        CreateTrack("coast", "Pacific Breeze", "301", "300", 1, 21, 3, 2, 2, RGB(0, 48, 145), RGB(51, 128, 246), 74.5f);
        CreateTrack("coast", "Water Peaks", "302", "300", 2, 22, 1, 3, 2, RGB(0, 48, 145), RGB(51, 128, 246), 65.5f);
        CreateTrack("coast", "Moai Outpost", "303", "300", 3, 23, 3, 2, 2, RGB(0, 48, 145), RGB(51, 128, 246), 96.5f);
        CreateTrack("coast", "Red Gate", "304", "300", 4, 24, 1, 2, 2, RGB(0, 48, 145), RGB(51, 128, 246), 70.5f);
        CreateTrack("coast", "Lighthouse Cruise", "305", "300", 5, 25, 3, 2, 2, RGB(0, 48, 145), RGB(51, 128, 246), 62.5f);
        CreateTrack("coast", "Saltlake Ride", "306", "300", 6, 26, 3, 2, 2, RGB(0, 48, 145), RGB(51, 128, 246), 93.5f);
        CreateTrack("coast", "Bridge Blaze", "307", "300", 7, 27, 1, 2, 2, RGB(0, 48, 145), RGB(51, 128, 246), 63.5f);
        CreateTrack("coast", "Floating Castle", "308", "300", 8, 28, 3, 2, 2, RGB(0, 48, 145), RGB(51, 128, 246), 105.5f);
        CreateTrack("coast", "Volcano Island", "309", "300", 9, 29, 3, 2, 2, RGB(0, 48, 145), RGB(51, 128, 246), 45.5f);
        CreateTrack("coast", "Myth Village", "310", "300", 10, 30, 3, 2, 2, RGB(0, 48, 145), RGB(51, 128, 246), 86.5f);

        CreateSceneryInTrack("desert", "pr_label_desert", "400", 4, 500, 200, 100, 72, RGB(175, 75, 0), RGB(255, 190, 52));

        yield return new WaitForEndOfFrame();

        CreateTrack("desert", "The Dunes", "401", "400", 1, 31, 3, 4, 3, RGB(175, 75, 0), RGB(255, 190, 52), 55.5f);
        CreateTrack("desert", "Sand Downhill", "402", "400", 2, 32, 1, 4, 3, RGB(175, 75, 0), RGB(255, 190, 52), 61.5f);
        CreateTrack("desert", "The Wilderness", "403", "400", 3, 33, 3, 4, 3, RGB(175, 75, 0), RGB(255, 190, 52), 107.5f);
        CreateTrack("desert", "Mirage Oasis", "404", "400", 4, 34, 3, 4, 3, RGB(175, 75, 0), RGB(255, 190, 52), 90.5f);
        CreateTrack("desert", "Black Desert", "405", "400", 5, 35, 3, 4, 3, RGB(175, 75, 0), RGB(255, 190, 52), 73.5f);
        CreateTrack("desert", "Red Cliff", "406", "400", 6, 36, 3, 1, 3, RGB(175, 75, 0), RGB(255, 190, 52), 79.5f);
        CreateTrack("desert", "Creek Bridge", "407", "400", 7, 37, 3, 1, 3, RGB(175, 75, 0), RGB(255, 190, 52), 87.5f);
        CreateTrack("desert", "Extreme Canyon", "408", "400", 8, 38, 3, 1, 3, RGB(175, 75, 0), RGB(255, 190, 52), 94.5f);
        CreateTrack("desert", "Brittle Edge", "409", "400", 9, 39, 3, 1, 3, RGB(175, 75, 0), RGB(255, 190, 52), 75.5f);
        CreateTrack("desert", "Uphill Parkland", "410", "400", 10, 40, 1, 1, 3, RGB(175, 75, 0), RGB(255, 190, 52), 73.5f);

        CreateSceneryInTrack("mountain", "pr_label_mountain", "500", 5, 500, 200, 100, 102, RGB(91, 57, 54), RGB(206, 118, 79));

        yield return new WaitForEndOfFrame();

        CreateTrack("mountain", "Infinity Bridge", "501", "500", 1, 41, 1, 0, 0, RGB(91, 57, 54), RGB(206, 118, 79), 83.5f);
        CreateTrack("mountain", "Alpine Dam", "502", "500", 2, 42, 1, 0, 0, RGB(91, 57, 54), RGB(206, 118, 79), 71.5f);
        CreateTrack("mountain", "Ski Resort", "503", "500", 3, 43, 3, 0, 0, RGB(91, 57, 54), RGB(206, 118, 79), 93.5f);
        CreateTrack("mountain", "Hill Climb", "504", "500", 4, 44, 1, 0, 0, RGB(91, 57, 54), RGB(206, 118, 79), 54.5f);
        CreateTrack("mountain", "Cloud Camp", "505", "500", 5, 45, 3, 0, 0, RGB(91, 57, 54), RGB(206, 118, 79), 104.5f);
        CreateTrack("mountain", "Ranger Sights", "506", "500", 6, 46, 1, 0, 0, RGB(91, 57, 54), RGB(206, 118, 79), 53.5f);
        CreateTrack("mountain", "Waterfall Pass", "507", "500", 7, 47, 3, 0, 0, RGB(91, 57, 54), RGB(206, 118, 79), 95.5f);
        CreateTrack("mountain", "Sanctum Peak", "508", "500", 8, 48, 3, 3, 0, RGB(91, 57, 54), RGB(206, 118, 79), 96.5f);
        CreateTrack("mountain", "Hanging Flags", "509", "500", 9, 49, 3, 3, 0, RGB(91, 57, 54), RGB(206, 118, 79), 90.5f);
        CreateTrack("mountain", "Rice Steps", "510", "500", 10, 50, 3, 3, 0, RGB(91, 57, 54), RGB(206, 118, 79), 94.5f);

        // A non-null yield value, so Unity waits one more frame before the coroutine finishes.
        yield return true;
    }

    /// <summary>
    /// Makes a bubble for the main scenery scroller and registers it in
    /// GameManager.availableSceneries. sceneryCode only selects sprites, while ID becomes both
    /// sceneryID and the GameObject name.
    /// </summary>
    void CreateScenery(string sceneryCode, string sceneryName, string ID, int number, int prize1, int prize2, int prize3, int starsRequired, Color bgColor, Color fgColor)
    {
        GameObject scenerySlot = Instantiate(itemScenery);
        ITEMScenery pScenery = scenerySlot.GetComponent<ITEMScenery>();
        scenerySlot.transform.SetParent(sceneryScroller.transform);
        // SetParent keeps the world transform by default, which rescales the child under a scaled
        // canvas; resetting to one makes the layout use the prefab's own size.
        scenerySlot.transform.localScale = Vector3.one;

        // String values
        pScenery.sceneryName = sceneryName;
        pScenery.sceneryID = ID;

		// Int values
		pScenery.sceneryNumber = number;
		pScenery.sceneryFirstPrize = prize1;
		pScenery.scenerySecondPrize = prize2;
		pScenery.sceneryThirdPrize = prize3;
        pScenery.starsNeeded = starsRequired;

        // Graphic resources
        pScenery.icon = GetSprite("image_" + sceneryCode + "_icon");
        pScenery.shadow.sprite = GetSprite("bubble_" + sceneryCode + "_shadow");
        pScenery.foreground.sprite = GetSprite("bubble_" + sceneryCode + "_fg");
        pScenery.background.sprite = GetSprite("bubble_" + sceneryCode + "_bg");
        pScenery.backgroundColor = bgColor;
        pScenery.foregroundColor = fgColor;

        // Rename object at runtime for convenience
        scenerySlot.name = pScenery.sceneryID;

        // Needs GameManager.Instance to exist already; if it is null this line throws.
        GameManager.Instance.availableSceneries.Add(pScenery);
    }

    /// <summary>
    /// Builds the same bubble as CreateScenery but parents it under the previous scenery's track
    /// scroller and does not add it to availableSceneries. The mapping is country after circuit,
    /// coast after country, desert after coast and mountain after desert.
    /// </summary>
    void CreateSceneryInTrack(string sceneryCode, string sceneryName, string ID, int number, int prize1, int prize2, int prize3, int starsRequired, Color bgColor, Color fgColor)
    {
        GameObject scenerySlot = Instantiate(itemScenery);
        ITEMScenery pScenery = scenerySlot.GetComponent<ITEMScenery>();

        // String values
        pScenery.sceneryName = sceneryName;
        pScenery.sceneryID = ID;

		// Int values
		pScenery.sceneryNumber = number;
		pScenery.sceneryFirstPrize = prize1;
		pScenery.scenerySecondPrize = prize2;
		pScenery.sceneryThirdPrize = prize3;
        pScenery.starsNeeded = starsRequired;

        // Graphic resources
        pScenery.icon = GetSprite("image_" + sceneryCode + "_icon");
        pScenery.shadow.sprite = GetSprite("bubble_" + sceneryCode + "_shadow");
        pScenery.foreground.sprite = GetSprite("bubble_" + sceneryCode + "_fg");
        pScenery.background.sprite = GetSprite("bubble_" + sceneryCode + "_bg");
        pScenery.backgroundColor = bgColor;
        pScenery.foregroundColor = fgColor;

        // Rename object at runtime for convenience
        scenerySlot.name = pScenery.sceneryID;

        // Any other code, such as circuit, matches no case and the object stays at the scene root.
        switch(sceneryCode)
        {
            case "country":
                scenerySlot.transform.SetParent(circuitScroller.transform);
                break;
            case "desert":
                scenerySlot.transform.SetParent(coastScroller.transform);
                break;
            case "coast":
                scenerySlot.transform.SetParent(countryScroller.transform);
                break;
            case "mountain":
                scenerySlot.transform.SetParent(desertScroller.transform);
                break;
        }

        // Reset after parenting for the same reason as in CreateScenery; if no case matched, it
        // still applies to the root object.
        scenerySlot.transform.localScale = Vector3.one;
    }
    /// <summary>
    /// Creates one track bubble, copies each argument onto its ITEMTrack, registers it in
    /// GameManager.availableTracks and files it under the scroller for its sceneryCode. The trackID
    /// string is what SimulationSystem.LoadNewTrack matches against when picking a track.
    /// </summary>
    void CreateTrack(string sceneryCode, string trackName, string ID, string sceneryID, int number, 
                     int sequential, int laps, int music, int ambient, Color bgColor, Color fgColor, float minimumValidTime)
    {
        GameObject trackSlot = Instantiate(itemTrack);
        ITEMTrack pTrack = trackSlot.GetComponent<ITEMTrack>();

        // String values
        pTrack.trackID = ID;
        pTrack.sceneryID = sceneryID;

        // Int values
        pTrack.trackName = trackName;
        pTrack.trackNumber = number;
        pTrack.trackSequential = sequential;
        pTrack.trackLaps = laps;
        pTrack.trackMusic = music;
        pTrack.trackAmbient = ambient;
        
        // Graphic resources
        pTrack.shadow.sprite = GetSprite("bubble_" + sceneryCode + "_shadow");
        pTrack.foreground.sprite = GetSprite("bubble_" + sceneryCode + "_fg");
        pTrack.background.sprite = GetSprite("bubble_" + sceneryCode + "_bg");
        pTrack.backgroundColor = bgColor;
        pTrack.foregroundColor = fgColor;

        // Stored as given; the Windmill Park call passes the integer 53, which converts implicitly
        // to float.
        pTrack.minimumValidTime = minimumValidTime;

        // Rename object at runtime for convenience
        trackSlot.name = pTrack.trackID;

        // Apply this track to its parent scroller
        GameManager.Instance.availableTracks.Add(pTrack);

        // Registration above happens whatever the code is, so an unknown sceneryCode still lists
        // the track but leaves its object unparented.
        switch (sceneryCode)
        {
            case "circuit":
                trackSlot.transform.SetParent(circuitScroller.transform);
                break;
            case "country":
                trackSlot.transform.SetParent(countryScroller.transform);
                break;
            case "desert":
                trackSlot.transform.SetParent(desertScroller.transform);
                break;
            case "coast":
                trackSlot.transform.SetParent(coastScroller.transform);
                break;
            case "mountain":
                trackSlot.transform.SetParent(mountainScroller.transform);
                break;
        }

        trackSlot.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Linear search by exact, case-sensitive name; if two sprites share a name the first one wins.
    /// Throws if spriteCollection is null.
    /// </summary>
    Sprite GetSprite(string spriteName)
    {
        foreach (Sprite sprite in spriteCollection)
            if (sprite.name == spriteName)
                return sprite;

        // No match gives null, which callers assign straight to sprite fields.
        return null;
    }

    /// <summary>
    /// Called with 0 to 255 channel values, as in RGB(121, 0, 0); the conversion itself is left to
    /// GameManager.RGB.
    /// </summary>
    public Color RGB(int R, int G, int B)
    {
        return GameManager.Instance.RGB(R, G, B);
    }
}
