// Stand-in for Google's Unity plug-ins GoogleAnalyticsV4 (analytics) and GooglePlayDownloader (OBB
// expansion files), plain: analytics sends nothing; the downloader reports "not on Android", no OBB needed.
using System.IO;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    static GoogleAnalyticsV4 current;

    public bool dryRun;

    /// <summary>The one in the scene; made on first use when the scene has none.</summary>
    public static GoogleAnalyticsV4 instance
    {
        get
        {
            if (current == null)
                current = new GameObject("GAv4").AddComponent<GoogleAnalyticsV4>();
            return current;
        }
    }

    void Awake() { current = this; }

    public void StartSession() { }

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value) { }
}

public static class GooglePlayDownloader
{
    public static bool RunningOnAndroid() { return false; }

    public static string GetExpansionFilePath()
    {
        return Path.Combine(Application.persistentDataPath, "obb");
    }

    public static string GetMainOBBPath(string expansionFilePath) { return null; }
    public static string GetPatchOBBPath(string expansionFilePath) { return null; }
    public static void FetchOBB() { }
}
