// Stand-in for SuperSplines (Spline, SplineNode), working: a smooth Catmull-Rom curve through the node
// transforms, a closed loop unless autoClose is off, with the 0..1 parameter spread by arc length.
using System.Collections.Generic;
using UnityEngine;

// RaceManager imports the namespace; an empty one is not kept in the assembly, so it holds a marker.
namespace SuperSplines { internal static class Marker { } }

public class SplineNode : MonoBehaviour { }

public class Spline : MonoBehaviour
{
    const int Steps = 16;   // samples per segment in the arc-length table

    public List<SplineNode> splineNodesArray = new List<SplineNode>();
    public bool autoClose = true;

    Vector3[] points;       // node positions when last updated
    float[] lengths;        // arc length from the start to sample k (at k / Steps segments)
    int builtFrom = -1;     // splineNodesArray.Count when last updated

    public SplineNode[] SplineNodes { get { return splineNodesArray.FindAll(n => n != null).ToArray(); } }

    public float Length { get { Refresh(); return lengths[lengths.Length - 1]; } }

    /// <summary>Reads the node positions again and rebuilds the arc-length table.</summary>
    public void UpdateSpline()
    {
        points = System.Array.ConvertAll(SplineNodes, n => n.transform.position);
        builtFrom = splineNodesArray.Count;
        int segments = points.Length < 2 ? 0 : autoClose ? points.Length : points.Length - 1;
        lengths = new float[segments * Steps + 1];
        Vector3 last = Point(0f);
        for (int k = 1; k < lengths.Length; k++)
        {
            Vector3 next = Point((float)k / Steps);
            lengths[k] = lengths[k - 1] + Vector3.Distance(last, next);
            last = next;
        }
    }

    public Vector3 GetPositionOnSpline(float param)
    {
        Refresh();
        return Point(ToSegments(param));
    }

    public Quaternion GetOrientationOnSpline(float param)
    {
        Refresh();
        Vector3 tangent = Tangent(ToSegments(param));
        return tangent.magnitude < 1e-6f ? Quaternion.identity : Quaternion.LookRotation(tangent, Vector3.up);
    }

    /// <summary>Coarse search over [start, end] at step, then each iteration looks around the best
    /// point at a tenth of the step. Parameters outside 0..1 wrap on a closed spline.</summary>
    public float GetClosestPointParam(Vector3 point, int iterations, float start = 0, float end = 1, float step = 0.01f)
    {
        Refresh();
        float best = start, bestDistance = Vector3.Distance(point, Point(ToSegments(start)));
        int count = Mathf.Max(1, Mathf.CeilToInt((end - start) / step));
        for (int i = 1; i <= count; i++)
            Closer(point, Mathf.Min(start + i * step, end), ref best, ref bestDistance);
        for (int iteration = 0; iteration < iterations; iteration++)
        {
            float center = best;
            for (int i = -10; i <= 10; i++)
                Closer(point, center + i * step / 10f, ref best, ref bestDistance);
            step /= 10f;
        }
        return autoClose ? Mathf.Repeat(best, 1f) : Mathf.Clamp01(best);
    }

    void Closer(Vector3 point, float param, ref float best, ref float bestDistance)
    {
        float distance = Vector3.Distance(point, Point(ToSegments(param)));
        if (distance < bestDistance)
        {
            best = param;
            bestDistance = distance;
        }
    }

    void Refresh()
    {
        if (points == null || builtFrom != splineNodesArray.Count)
            UpdateSpline();
    }

    /// <summary>Parameter 0..1 (by arc length) to position in segments (0..segment count).</summary>
    float ToSegments(float param)
    {
        int last = lengths.Length - 1;
        if (last == 0)
            return 0f;
        float s = (autoClose ? Mathf.Repeat(param, 1f) : Mathf.Clamp01(param)) * lengths[last];
        int low = 0, high = last - 1;
        while (low < high)
        {
            int mid = (low + high + 1) / 2;
            if (lengths[mid] <= s) low = mid; else high = mid - 1;
        }
        float span = lengths[low + 1] - lengths[low];
        float frac = span > 0f ? Mathf.Clamp01((s - lengths[low]) / span) : 0f;
        return (low + frac) / Steps;
    }

    Vector3 Node(int i)
    {
        int n = points.Length;
        return points[autoClose ? (i % n + n) % n : Mathf.Clamp(i, 0, n - 1)];
    }

    Vector3 Point(float g)
    {
        if (points.Length < 2)
            return points.Length == 1 ? points[0] : transform.position;
        int seg = Mathf.Min(Mathf.FloorToInt(g), lengths.Length / Steps - 1);
        float u = g - seg;
        Vector3 p0 = Node(seg - 1), p1 = Node(seg), p2 = Node(seg + 1), p3 = Node(seg + 2);
        return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u)
            + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
    }

    Vector3 Tangent(float g)
    {
        if (points.Length < 2)
            return Vector3.zero;
        int seg = Mathf.Min(Mathf.FloorToInt(g), lengths.Length / Steps - 1);
        float u = g - seg;
        Vector3 p0 = Node(seg - 1), p1 = Node(seg), p2 = Node(seg + 1), p3 = Node(seg + 2);
        return 0.5f * ((p2 - p0) + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (2f * u)
            + (3f * p1 - p0 - 3f * p2 + p3) * (3f * u * u));
    }
}
