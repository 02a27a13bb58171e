/*
 * Builds the scenery and track lists for the selection screen from two prefabs.
 * GenerateSceneryTracks creates three scenery items and thirty track items and pauses to the end
 * of the frame between batches. Each item gets IDs, numbers, colors and sprites chosen by scenery
 * code, is parented under a scroll container and is added to a GameManager list. Sprites are found
 * by name in a serialized array, so the asset names must follow the patterns built here.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class SceneryTrackList : MonoBehaviour {

    [Header("List objects")]
    public GameObject sceneryScroller;
    public GameObject circuitScroller;
    public GameObject countryScroller;
    public GameObject desertScroller;
    public GameObject coastScroller;
    public GameObject mountainScroller;

    [Header("Prefabs")]
    public GameObject itemTrack;
    public GameObject itemScenery;

    [Header("Collection of bubble sprites")]
    public Sprite[] spriteCollection;

    /// <summary>
    /// Generate the full list of sceneries and tracks.
    /// </summary>
    public IEnumerator GenerateSceneryTracks()
    {
        // Circuit
        CreateScenery("circuit", "pr_label_circuit", "100", 1, 500, 200, 100, 0,
            RGB(121, 0, 0), RGB(255, 46, 75));

        // Country
        CreateScenery("country", "pr_label_country", "200", 2, 500, 200, 100, 21,
            RGB(10, 109, 0), RGB(21, 225, 0));

        // Coast
        CreateScenery("coast", "pr_label_coast", "300", 3, 500, 200, 100, 45,
            RGB(0, 48, 145), RGB(51, 128, 246));

        // Waiting until the end of the frame spreads the batches across frames. The method is an
        // IEnumerator, so it only runs when started as a coroutine; calling it directly creates
        // nothing.
        yield return new WaitForEndOfFrame();

        // Circuits
        CreateTrack("circuit", "Speed Grounds", "101", "100", 1, 1, 3, 0, 0, RGB(121, 0, 0), RGB(255, 46, 75), 25f);
        // Arguments in order: scenery code, track name, track ID, owning scenery ID, number within
        // the scenery, running number across all tracks, laps, music, ambient, two colors and
        // minimum valid time.
        CreateTrack("circuit", "Figure Eight", "102", "100", 2, 2, 3, 0, 0, RGB(121, 0, 0), RGB(255, 46, 75), 31f);
        CreateTrack("circuit", "Quick Lane", "103", "100", 3, 3, 3, 0, 0, RGB(121, 0, 0), RGB(255, 46, 75), 28f);
        CreateTrack("circuit", "Cross Country", "104", "100", 4, 4, 1, 0, 0, RGB(121, 0, 0), RGB(255, 46, 75), 43f);
        CreateTrack("circuit", "Motor Park", "105", "100", 5, 5, 3, 0, 0, RGB(121, 0, 42), RGB(232, 0, 67), 41f);
        CreateTrack("circuit", "East Timber", "106", "100", 6, 6, 3, 0, 0, RGB(121, 0, 42), RGB(232, 0, 67), 57f);
        CreateTrack("circuit", "The Shrines", "107", "100", 7, 7, 1, 3, 0, RGB(121, 0, 42), RGB(232, 0, 67), 52f);
        CreateTrack("circuit", "Rising Sun", "108", "100", 8, 8, 3, 0, 0, RGB(121, 0, 42), RGB(232, 0, 67), 47f);
        CreateTrack("circuit", "Deep Forest", "109", "100", 9, 9, 3, 0, 0, RGB(121, 0, 56), RGB(232, 0, 82), 46f);
        CreateTrack("circuit", "Woodland Dash", "110", "100", 10, 10, 3, 0, 0, RGB(121, 0, 56), RGB(232, 0, 82), 69f);

        yield return new WaitForEndOfFrame();

        // Countries
        CreateTrack("country", "Iron Bridge", "201", "200", 1, 11, 3, 0, 1, RGB(10, 109, 0), RGB(21, 225, 0), 87f);
        // Track IDs follow the scenery ID's hundreds, 201 to 210 under "200", while the running
        // number continues from 11.
        CreateTrack("country", "North Cruise", "202", "200", 2, 12, 1, 0, 1, RGB(10, 109, 0), RGB(21, 225, 0), 41f);
        CreateTrack("country", "Wind Plains", "203", "200", 3, 13, 3, 0, 1, RGB(10, 109, 0), RGB(21, 225, 0), 58f);
        CreateTrack("country", "The Lowland", "204", "200", 4, 14, 3, 0, 1, RGB(10, 109, 0), RGB(21, 225, 0), 57f);
        CreateTrack("country", "Fast Traveler", "205", "200", 5, 15, 1, 0, 1, RGB(10, 109, 0), RGB(152, 225, 0), 56f);
        CreateTrack("country", "Wine Valley", "206", "200", 6, 16, 3, 0, 1, RGB(10, 109, 0), RGB(152, 225, 0), 83f);
        CreateTrack("country", "Windmill Park", "207", "200", 7, 17, 1, 0, 1, RGB(10, 109, 0), RGB(152, 225, 0), 54f);
        CreateTrack("country", "Spirit Gate", "208", "200", 8, 18, 3, 3, 1, RGB(10, 109, 0), RGB(0, 225, 113), 64f);
        CreateTrack("country", "Oriental Farm", "209", "200", 9, 19, 1, 3, 1, RGB(10, 109, 0), RGB(0, 225, 113), 48f);
        CreateTrack("country", "Bamboo Forest", "210", "200", 10, 20, 3, 3, 1, RGB(10, 109, 0), RGB(0, 225, 113), 54f);

        yield return new WaitForEndOfFrame();

        // Coast
        CreateTrack("coast", "Pacific Breeze", "301", "300", 1, 21, 3, 2, 2, RGB(0, 48, 145), RGB(51, 128, 246), 75f);
        // Coast tracks continue the running number from 21 to 30 under scenery "300".
        CreateTrack("coast", "Water Peaks", "302", "300", 2, 22, 1, 3, 2, RGB(0, 48, 145), RGB(51, 128, 246), 66f);
        CreateTrack("coast", "Moai Outpost", "303", "300", 3, 23, 3, 2, 2, RGB(0, 48, 145), RGB(51, 128, 246), 97f);
        CreateTrack("coast", "Red Gate", "304", "300", 4, 24, 1, 2, 2, RGB(0, 48, 145), RGB(41, 110, 255), 71f);
        CreateTrack("coast", "Lighthouse Cruise", "305", "300", 5, 25, 3, 2, 2, RGB(0, 48, 145), RGB(41, 110, 255), 63f);
        CreateTrack("coast", "Saltlake Ride", "306", "300", 6, 26, 3, 2, 2, RGB(0, 48, 145), RGB(41, 110, 255), 94f);
        CreateTrack("coast", "Bridge Blaze", "307", "300", 7, 27, 1, 2, 2, RGB(0, 48, 145), RGB(104, 120, 253), 64f);
        CreateTrack("coast", "Floating Castle", "308", "300", 8, 28, 3, 2, 2, RGB(0, 48, 145), RGB(104, 120, 253), 106f);
        CreateTrack("coast", "Volcano Island", "309", "300", 9, 29, 3, 2, 2, RGB(0, 48, 145), RGB(104, 120, 253), 46f);
        CreateTrack("coast", "Myth Village", "310", "300", 10, 30, 3, 2, 2, RGB(0, 48, 145), RGB(104, 120, 253), 87f);
    }

    /// <summary>
    /// Instantiates the scenery prefab and fills its ITEMScenery with the ID, number, three prize
    /// values and stars needed. It picks sprites by the code and adds the item to
    /// GameManager.Instance.availableSceneries. Example: "country" gets ID "200", number 2 and
    /// needs 21 stars.
    /// </summary>
    private void CreateScenery(string sceneryCode, string sceneryName, string ID, int number, int prize1, int prize2, int prize3, int starsRequired,
        Color bgColor, Color fgColor)
    {
        GameObject obj = Instantiate(itemScenery);
        ITEMScenery scenery = obj.GetComponent<ITEMScenery>();

        // Set parent object
        obj.transform.SetParent(sceneryScroller.transform);
        // SetParent keeps the world transform by default, which can change the local scale under a
        // scaled parent; resetting to one keeps the prefab's size.
        obj.transform.localScale = Vector3.one;

        // Basic infos
        scenery.sceneryName = sceneryName;
        scenery.sceneryID = ID;
        scenery.sceneryNumber = number;
        scenery.sceneryFirstPrize = prize1;
        scenery.scenerySecondPrize = prize2;
        scenery.sceneryThirdPrize = prize3;
        scenery.starsNeeded = starsRequired;

        // Track icon
        scenery.icon = GetSprite("image_" + sceneryCode + "_icon");

        // Bubble graphics
        scenery.shadow.sprite = GetSprite("bubble_" + sceneryCode + "_shadow");
        scenery.foreground.sprite = GetSprite("bubble_" + sceneryCode + "_fg");
        scenery.background.sprite = GetSprite("bubble_" + sceneryCode + "_bg");
        scenery.backgroundColor = bgColor;
        scenery.foregroundColor = fgColor;

        // Names the instance after its ID, e.g. "100".
        obj.name = scenery.sceneryID;

       GameManager.Instance.availableSceneries.Add(scenery);
    }

    /// <summary>
    /// Instantiates the track prefab, fills its ITEMTrack fields, registers it in
    /// GameManager.Instance.availableTracks and then parents it under the scroller for its scenery
    /// code.
    /// </summary>
    private void CreateTrack(string sceneryCode, string trackName, string ID, string sceneryID, int number, int sequential, int laps, int music, int ambient,
        Color bgColor, Color fgColor, float minimumValidTime)
    {
        GameObject obj = Instantiate(itemTrack);
        ITEMTrack track = obj.GetComponent<ITEMTrack>();

        // Basic infos
        track.trackID = ID;
        track.sceneryID = sceneryID;
        track.trackName = trackName;
        track.trackNumber = number;
        track.trackSequential = sequential;
        track.trackLaps = laps;
        track.trackMusic = music;
        track.trackAmbient = ambient;

        // Bubble graphics
        track.shadow.sprite = GetSprite("bubble_" + sceneryCode + "_shadow");
        track.foreground.sprite = GetSprite("bubble_" + sceneryCode + "_fg");
        track.background.sprite = GetSprite("bubble_" + sceneryCode + "_bg");
        track.backgroundColor = bgColor;
        track.foregroundColor = fgColor;

        // Minimum valid time
        track.minimumValidTime = minimumValidTime;

        obj.name = track.trackID;

        // Registered before parenting, so the list order follows the call order in
        // GenerateSceneryTracks.
        GameManager.Instance.availableTracks.Add(track);

        // Move the object to the correct scenery
        switch (sceneryCode)
        {
            case "circuit":
                obj.transform.SetParent(circuitScroller.transform);
                break;

            case "country":
                obj.transform.SetParent(countryScroller.transform);
                break;

            case "desert":
                obj.transform.SetParent(desertScroller.transform);
                break;

            case "coast":
                obj.transform.SetParent(coastScroller.transform);
                break;

            case "mountain":
                obj.transform.SetParent(mountainScroller.transform);
                break;

            default:
                break;
        }

        // Reset after SetParent for the same scale reason as in CreateScenery.
        obj.transform.localScale = Vector3.one;
    }

    private Sprite GetSprite(string spriteName)
    {
        // A linear scan that returns the first sprite whose name matches exactly.
        foreach (Sprite s in spriteCollection)
        {
            if (s.name == spriteName)
            {
                return s;
            }
        }

        // With no match, the caller's image gets no sprite.
        return null;
    }

    /// <summary>
    /// Forwards the three components to GameManager.Instance.RGB and returns its Color.
    /// </summary>
    public Color RGB(int R, int G, int B)
    {
        return GameManager.Instance.RGB(R, G, B);
    }
}
