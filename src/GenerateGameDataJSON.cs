/*
 * Builds the game's configuration as nested Hashtables and ArrayLists when the component starts,
 * encodes the whole tree with JSON.JsonEncode and passes the text to GameManager.Instance.Log.
 * Start fills the top-level table with scalar settings, a fuel table, a list of five interstitial
 * lists, a list of tournament tables and a prizes table holding two reward lists.
 * GenerateTournament appends tournaments in call order, and all but the first take their dates
 * from the shared initDate cursor, which each call moves forward. The order of calls therefore
 * fixes every tournament's dates. GenerateStringDate formats those dates as yyyyMMdd strings.
 */
using System;
using UnityEngine;
using System.Collections;

/// <summary>
/// These fields are private and read only by Start and its helpers, which fill them while the tree
/// is being assembled.
/// </summary>
public class GenerateGameDataJSON : MonoBehaviour {

    // Pricipal data

    Hashtable main = new Hashtable();
    Hashtable tourData = new Hashtable();
    /// <summary>
    /// Nested under the "fuel" key of main once its three entries have been added.
    /// </summary>
    Hashtable fuelData = new Hashtable();
    /// <summary>
    /// Holds one Hashtable per GenerateTournament call, in call order, and is placed under
    /// "tournaments" after the last call.
    /// </summary>
    ArrayList tournaments = new ArrayList();
    /// <summary>
    /// Holds the weekly and daily lists and is nested under "prizes" in main.
    /// </summary>
    Hashtable prizes = new Hashtable();
    // Other
    ArrayList weekly = new ArrayList();
    /// <summary>
    /// Start gives both weekly and daily twenty entries each, highest first.
    /// </summary>
    ArrayList daily = new ArrayList();

    /// <summary>
    /// Date cursor for tournaments without explicit dates. Each such tournament starts on the
    /// cursor and ends six days later, and the cursor then moves to the day after the end, so
    /// consecutive tournaments cover back-to-back seven-day spans. The explicit-date overload also
    /// advances the cursor by one day, which is why the first cursor-dated tournament starts on
    /// 20161003 rather than 20161002.
    /// </summary>
    DateTime initDate = new DateTime(2016, 10 , 2);


    /// <summary>
    /// Destroy is deferred to the end of the frame, so the rest of Start still runs and the JSON is
    /// logged once. Hashtable.Add throws on a key that is already present, so every key below may
    /// appear only once in its table.
    /// </summary>
    void Start () {

        // Delete this script automatically
        Destroy(this);
        
        main.Add("energy_resistance", 5);

        main.Add("net_version", 0);

        // GameManager -> ProfileManager
        main.Add("diff_beginner", 1);
        main.Add("diff_main", 0);

        // GameManager -> EnergyManager
        fuelData.Add("max", 10);
        fuelData.Add("tanks_for_pack", 10);
        fuelData.Add("reload_time", 840);
        // fuelData is nested by reference after its three entries have been added above.
        main.Add("fuel", fuelData);

        // GameManager -> AdvertisementManager

        // Normal
        ArrayList normal = new ArrayList();
        normal.Add(10); // First time
        normal.Add(5); // First every X
        normal.Add(3); // Second time
        normal.Add(2); // Second every X
        normal.Add(1); // Other every time
        // Easy
        ArrayList easy = new ArrayList();
        easy.Add(5);
        easy.Add(4);
        easy.Add(2);
        easy.Add(1);
        // Hard
        ArrayList hard = new ArrayList();
        hard.Add(3);
        hard.Add(2);
        hard.Add(1);
        // Fast
        ArrayList fast = new ArrayList();
        fast.Add(2);
        fast.Add(2);
        fast.Add(1);
        // Always
        ArrayList always = new ArrayList();
        always.Add(1);

        // Encoded as an array of arrays whose positions follow the Add order below: normal, easy,
        // hard, fast, always. The inner lists hold 5, 4, 3, 3 and 1 entries, so readers cannot
        // assume a fixed inner length.
        ArrayList interstitial = new ArrayList();
        interstitial.Add(normal);
        interstitial.Add(easy);
        interstitial.Add(hard);
        interstitial.Add(fast);
        interstitial.Add(always);
        main.Add("interstitial", interstitial);

        // GameManager -> TournamentManager
        GenerateTournament("Opening show", "20160901", "20161002", new string[] {"107", "207", "308"}, new int[] {3, 3, 3 }, 1);
        // Tournaments are cursor-dated from here on. Trace: this call gets start 20161003 and end
        // 20161009 and leaves the cursor at 2016-10-10, so the next one runs from 20161010 to
        // 20161016. Inserting, removing or reordering a call shifts every later tournament by
        // seven days per tournament. The last argument is stored under "color".
        GenerateTournament("Country sport", new string[] {"106", "204", "309"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Out of the blue", new string[] {"103", "203", "305"}, new int[] {4, 4, 4 }, 6);
        GenerateTournament("Dark rider", new string[] {"202", "303", "305"}, new int[] {3, 3, 3 }, 10);
        GenerateTournament("Northern lights", new string[] {"109", "205", "306"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Orange sun", new string[] {"205", "210", "310"}, new int[] {3, 3, 3 }, 2);
        GenerateTournament("Drift rising", new string[] {"103", "203", "304"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("The explorers", new string[] {"201", "209", "307"}, new int[] {3, 3, 3 }, 4);
        GenerateTournament("Burning heart", new string[] {"204", "309", "108"}, new int[] {4, 4, 4 }, 9);
        GenerateTournament("Through the dust", new string[] {"207", "402", "408"}, new int[] {4, 4, 4 }, 11);
        GenerateTournament("Hotlap phantom", new string[] {"202", "308", "409"}, new int[] {4, 4, 4 }, 7);
        GenerateTournament("Green carpet", new string[] {"208", "305", "405"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Desert air", new string[] {"401", "202", "410"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("The blue max", new string[] {"208", "404", "407"}, new int[] {4, 3, 4 }, 5);
        GenerateTournament("Glamour sight", new string[] {"205", "303", "405"}, new int[] {4, 4, 4 }, 8);
        GenerateTournament("Running wind", new string[] {"107", "207", "402"}, new int[] {3, 3, 3 }, 1);
        GenerateTournament("Racetrack master", new string[] {"101", "105", "110"}, new int[] {2, 2, 2 }, 12);
        // This title gets fixed dates in January 2000 and leaves the cursor where it found it, so
        // the following "Corner trick" takes the seven-day slot this call would otherwise have
        // used.
        GenerateTournament("Corner trick 2", new string[] {"106", "404", "408"}, new int[] {4, 4, 4 }, 11);
        GenerateTournament("Corner trick", new string[] {"106", "404", "408"}, new int[] {4, 4, 4 }, 11);
        GenerateTournament("Countryside ride", new string[] {"210", "204", "206"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Sunset mix", new string[] {"101", "210", "410"}, new int[] {3, 3, 3 }, 2);
        GenerateTournament("Extreme open", new string[] {"202", "209", "207"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Red ribbon", new string[] {"410", "204", "401"}, new int[] {4, 4, 4 }, 9);
        GenerateTournament("Seaside flow", new string[] {"309", "304", "302"}, new int[] {3, 3, 3 }, 12);
        GenerateTournament("Rolling hills", new string[] {"201", "204", "306"}, new int[] {2, 2, 2 }, 3);
        GenerateTournament("World mix", new string[] {"107", "208", "310"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Iced out", new string[] {"203", "208", "404"}, new int[] {3, 3, 3 }, 5);
        GenerateTournament("Scorched sand", new string[] {"401", "405", "407"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Black mountain", new string[] {"202", "408", "505"}, new int[] {3, 3, 3 }, 10);
        GenerateTournament("Fear of heights", new string[] {"507", "503", "510"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Morning light", new string[] {"104", "201", "307"}, new int[] {3, 3, 3 }, 4);
        GenerateTournament("Flowing wind", new string[] {"506", "502", "508"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Zigzag roads", new string[] {"205", "210", "503"}, new int[] {4, 4, 4 }, 8);
        GenerateTournament("Oriental journey", new string[] {"210", "106", "508"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Violet fields", new string[] {"202", "308", "508"}, new int[] {4, 4, 4 }, 7);
        GenerateTournament("Treasure hunter", new string[] {"303", "509", "510"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Thunderbolt ride", new string[] {"103", "301", "405"}, new int[] {3, 3, 3 }, 6);
        GenerateTournament("Running bridges", new string[] {"109", "207", "307"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Earth and water", new string[] {"502", "301", "206"}, new int[] {3, 3, 3 }, 4);
        GenerateTournament("Big tracks", new string[] {"110", "205", "501"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Storm rider", new string[] {"105", "206", "403"}, new int[] {4, 4, 4 }, 7);
        GenerateTournament("Holyday racing", new string[] {"310", "308", "503"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Black hole", new string[] {"103", "305", "406"}, new int[] {3, 3, 3 }, 10);
        GenerateTournament("Green power", new string[] {"102", "103", "203"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Pilot skill", new string[] {"101", "310", "507"}, new int[] {4, 4, 4 }, 8);
        GenerateTournament("Time attack mix", new string[] {"201", "305", "410"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Cold wind", new string[] {"407", "302", "102"}, new int[] {3, 3, 3 }, 5);
        GenerateTournament("On the ridge", new string[] {"409", "505", "507"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Roads of fire", new string[] {"104", "309", "406"}, new int[] {4, 4, 4 }, 9);
        GenerateTournament("Desert storm", new string[] {"402", "403", "405"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Dry lands", new string[] {"102", "304", "510"}, new int[] {4, 4, 4 }, 11);
        GenerateTournament("Farmer lands", new string[] {"104", "209", "506"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Gliding sprint", new string[] {"106", "505", "309"}, new int[] {3, 3, 3 }, 5);
        GenerateTournament("Endurance race", new string[] {"205", "402", "504"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Around the world", new string[] {"205", "403", "508"}, new int[] {3, 3, 3 }, 2);
        GenerateTournament("Tour 55", new string[] {"307", "302", "410"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Tour 56", new string[] {"107", "303", "510"}, new int[] {4, 4, 3 }, 8);
        GenerateTournament("Tour 57", new string[] {"309", "209", "401"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Tour 58", new string[] {"209", "502", "509"}, new int[] {4, 4, 4 }, 6);
        GenerateTournament("Tour 59", new string[] {"208", "406", "404"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Tour 60", new string[] {"204", "308", "409"}, new int[] {3, 3, 3 }, 1);
        GenerateTournament("Tour 61", new string[] {"310", "404", "510"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Tour 62", new string[] {"208", "303", "501"}, new int[] {3, 3, 3 }, 10);
        GenerateTournament("Tour 63", new string[] {"207", "210", "307"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Tour 64", new string[] {"207", "402", "506"}, new int[] {4, 4, 4 }, 11);
        GenerateTournament("Tour 65", new string[] {"302", "410", "502"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Tour 66", new string[] {"306", "410", "501"}, new int[] {4, 4, 4 }, 9);
        GenerateTournament("Tour 67", new string[] {"501", "201", "306"}, new int[] {2, 2, 2 }, 3);
        GenerateTournament("Tour 68", new string[] {"203", "105", "305"}, new int[] {4, 3, 4 }, 6);
        GenerateTournament("Tour 69", new string[] {"303", "509", "510"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Tour 70", new string[] {"201", "307", "408"}, new int[] {4, 4, 4 }, 11);
        GenerateTournament("Tour 71", new string[] {"310", "308", "503"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Tour 72", new string[] {"110", "302", "504"}, new int[] {4, 4, 4 }, 7);
        GenerateTournament("Tour 73", new string[] {"101", "105", "110"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Tour 74", new string[] {"109", "407", "509"}, new int[] {3, 3, 3 }, 1);
        GenerateTournament("Tour 75", new string[] {"107", "208", "310"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Tour 76", new string[] {"306", "202", "209"}, new int[] {3, 2, 3 }, 3);
        GenerateTournament("Tour 77", new string[] {"205", "402", "504"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Tour 78", new string[] {"203", "501", "307"}, new int[] {2, 2, 2 }, 3);
        GenerateTournament("Tour 79", new string[] {"402", "403", "405"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Tour 80", new string[] {"507", "207", "401"}, new int[] {3, 4, 3 }, 10);
        GenerateTournament("Tour 81", new string[] {"310", "404", "510"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Tour 82", new string[] {"110", "310", "506"}, new int[] {3, 3, 3 }, 2);
        GenerateTournament("Tour 83", new string[] {"110", "205", "501"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Tour 84", new string[] {"305", "304", "205"}, new int[] {2, 2, 2 }, 3);
        GenerateTournament("Tour 85", new string[] {"506", "502", "508"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Tour 86", new string[] {"108", "504", "304"}, new int[] {3, 3, 3 }, 4);
        GenerateTournament("Tour 87", new string[] {"109", "207", "307"}, new int[] {2, 2, 2 }, 12);
        GenerateTournament("Tour 88", new string[] {"109", "409", "405"}, new int[] {4, 4, 4 }, 7);
        GenerateTournament("Tour 89", new string[] {"409", "505", "507"}, new int[] {2, 2, 2 }, 12);

        // The tournaments list keeps the order in which the calls above ran, because ArrayList
        // preserves insertion order.
        main.Add("tournaments", tournaments);

        // GameManager -> PrizesManager
        weekly.Add(150);
        // Twenty non-increasing values: 150, 120, 100, then 89 down to 25 in steps of four.
        weekly.Add(120);
        weekly.Add(100);
        weekly.Add(89);
        weekly.Add(85);
        weekly.Add(81);
        weekly.Add(77);
        weekly.Add(73);
        weekly.Add(69);
        weekly.Add(65);
        weekly.Add(61);
        weekly.Add(57);
        weekly.Add(53);
        weekly.Add(49);
        weekly.Add(45);
        weekly.Add(41);
        weekly.Add(37);
        weekly.Add(33);
        weekly.Add(29);
        weekly.Add(25);

        // Twenty non-increasing values from 15 down to 2, with several values repeated.
        daily.Add(15);
        daily.Add(12);
        daily.Add(10);
        daily.Add(8);
        daily.Add(8);
        daily.Add(8);
        daily.Add(7);
        daily.Add(7);
        daily.Add(7);
        daily.Add(6);
        daily.Add(6);
        daily.Add(6);
        daily.Add(5);
        daily.Add(5);
        daily.Add(4);
        daily.Add(4);
        daily.Add(3);
        daily.Add(3);
        daily.Add(2);
        daily.Add(2);

        prizes.Add("weekly", weekly);
        prizes.Add("daily", daily);

        main.Add("prizes", prizes);
        // Encodes the whole nested tree in one call. The resulting text is handed to the log and
        // is not kept by this component.
        GameManager.Instance.Log(JSON.JsonEncode(main));
    }

    /// <summary>
    /// Adds one cursor-dated tournament. Worked example with the cursor at 2016-10-10: start is
    /// 20161010, the cursor moves to 10-16, end is 20161016, and the final step moves the cursor to
    /// 10-17. Track ids and palette values are copied into new ArrayLists in the given order; the
    /// two arrays are copied independently, so their lengths are not compared, and an empty array
    /// gives an empty list.
    /// </summary>
    void GenerateTournament(string title, string[] tracks, int[] palettes, int colorValue)
    {
        Hashtable t = new Hashtable();
        Hashtable restriction = new Hashtable();

        // Must be read before the AddDays below, because the start date is the current cursor and
        // the end date is six days on.
        string startDate = GenerateStringDate(initDate);
        initDate = initDate.AddDays(6);
        string endDate = GenerateStringDate(initDate);

        // Ugly trick to avoid changing SO files.
        if (title == "Corner trick 2")
        {
            startDate = GenerateStringDate(new DateTime(2000, 1, 1));
            endDate = GenerateStringDate(new DateTime(2000, 1, 2));
            // Undoes the six-day step plus one more day, so together with the final +1 the cursor
            // returns to its entry value. Example: cursor X becomes X+6, then X-1, then X.
            initDate = initDate.Subtract(new TimeSpan(7,0,0,0));
        }

        t.Add("title", title);
        t.Add("color", colorValue);
        t.Add("start_date", startDate);
        t.Add("end_date", endDate);

        ArrayList tracksList = new ArrayList();
        foreach (string s in tracks)
            tracksList.Add(s);

        t.Add("tracks", tracksList);

        ArrayList palettesList = new ArrayList();
        foreach (int i in palettes)
            palettesList.Add(i);

        t.Add("palettes", palettesList);

        tournaments.Add(t);

        // Moves the cursor past the end date, so the next tournament starts the day after this one
        // ends.
        initDate = initDate.AddDays(1);
    }

    /// <summary>
    /// Adds a tournament with caller-supplied date strings, stored unchanged without parsing. The
    /// one call site passes yyyyMMdd strings matching GenerateStringDate's output.
    /// </summary>
    void GenerateTournament(string title, string startDate, string endDate, string[] tracks, int[] palettes, int colorValue)
    {
        Hashtable t = new Hashtable();
        Hashtable restriction = new Hashtable();

        t.Add("title", title);
        t.Add("color", colorValue);
        t.Add("start_date", startDate);
        t.Add("end_date", endDate);

        ArrayList tracksList = new ArrayList();
        foreach (string s in tracks)
            tracksList.Add(s);

        t.Add("tracks", tracksList);

        ArrayList palettesList = new ArrayList();
        foreach (int i in palettes)
            palettesList.Add(i);

        t.Add("palettes", palettesList);

        tournaments.Add(t);

        // Advances the cursor even though this overload never reads it, so a call here shifts
        // every later cursor-dated tournament by one day.
        initDate = initDate.AddDays(1);
    }

    /// <summary>
    /// Builds a yyyyMMdd string by padding month and day to two digits; the year is used exactly as
    /// ToString returns it. Example: 2016-10-03 gives "2016", "10" and "03", joined as "20161003".
    /// </summary>
    string GenerateStringDate(DateTime date)
    {
        string year = date.Year.ToString();
        string month = date.Month.ToString();
        if (month.Length == 1)
            month = "0" + month;
        string day = date.Day.ToString();
        if (day.Length == 1)
            day = "0" + day;


        return year + month + day;
    }
}
