// Stand-in for the Wwise Unity integration (sound engine), plain: accepts the calls and plays nothing;
// PostEvent prints "[wwise] <event>" when the environment variable WWISE_LOG is 1.
using System;
using UnityEngine;

public enum AKRESULT { AK_NotImplemented = 0, AK_Success = 1, AK_Fail = 2 }

public static class AkSoundEngine
{
    public const int AK_DEFAULT_POOL_ID = -1;
    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID)
    {
        if (Environment.GetEnvironmentVariable("WWISE_LOG") == "1")
            Console.WriteLine("[wwise] " + in_pszEventName);
        return 1;
    }

    public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value) { return AKRESULT.AK_Success; }

    public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value, GameObject in_gameObjectID)
    {
        return AKRESULT.AK_Success;
    }

    public static AKRESULT LoadBank(string in_pszString, int in_memPoolId, out uint out_bankID)
    {
        out_bankID = (uint)Math.Abs(in_pszString.GetHashCode());
        return AKRESULT.AK_Success;
    }
}

/// <summary>The native calls behind AkMusicSettings (src): no native object, the ratio is kept here.</summary>
public static class AkSoundEnginePINVOKE
{
    static float lookAheadRatio = 1f;

    public static IntPtr CSharp_new_AkMusicSettings() { return IntPtr.Zero; }
    public static void CSharp_delete_AkMusicSettings(IntPtr jarg1) { }
    public static void CSharp_AkMusicSettings_fStreamingLookAheadRatio_set(IntPtr jarg1, float jarg2) { lookAheadRatio = jarg2; }
    public static float CSharp_AkMusicSettings_fStreamingLookAheadRatio_get(IntPtr jarg1) { return lookAheadRatio; }
}

public class AkGameObj : MonoBehaviour { }

public class AkEnvironment : MonoBehaviour { }

public class AkAuxSendArray { }
