// Stand-in for the nested-scroll snippet SecondScrollRect and the DeInspektor attribute namespace
// (editor-only), plain; plus the helper that other stand-ins use to answer on the next frame.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// Imported by two screens in non-mobile builds; an empty namespace is not kept in the assembly.
namespace DG.DeInspektor.Attributes { internal static class Marker { } }

public class SecondScrollRect : MonoBehaviour
{
    public ScrollRect OtherScrollRect;
}

/// <summary>Runs a service's answer on the next frame through the caller's MonoBehaviour when it is
/// active (as the real services answer later), else at once.</summary>
internal static class StandInCallbacks
{
    public static void Later(object target, Action answer)
    {
        var behaviour = target as MonoBehaviour;
        if (behaviour != null && behaviour.gameObject.activeInHierarchy)
            behaviour.StartCoroutine(NextFrame(answer));
        else
            answer();
    }

    static IEnumerator NextFrame(Action answer)
    {
        yield return null;
        answer();
    }
}
