#region Using Directives

using UnityEngine;
using System.Collections.Generic;

#endregion

/// <summary>
/// Skid trail of one wheel. While emit is on, it lays trail points (plain child objects of
/// trailParent, so they stay on the road when the car moves on) along the emitter's path, and
/// drops each point lifeTime seconds (game time) after it was laid. CarBehavior switches emit
/// and sets the other fields by graphics quality.
/// </summary>
public class CarSkidmark : MonoBehaviour {

  #region Fields

  /// <summary>
  /// Where the trail points go.
  /// </summary>
  public Transform trailParent;

  /// <summary>
  /// Whether new points are laid.
  /// </summary>
  public bool emit = true;

  /// <summary>
  /// Seconds a point stays.
  /// </summary>
  public float lifeTime = 3f;

  /// <summary>
  /// A new point is laid once the emitter is more than this far from the last one.
  /// </summary>
  public float minVertexDistance = 1.5f;

  /// <summary>
  /// Neighbouring points are never further apart than this: a longer move in one step is filled
  /// with points in between.
  /// </summary>
  public float maxVertexDistance = 2.5f;

  /// <summary>
  /// The live points, oldest first, and when each was laid.
  /// </summary>
  private List<GameObject> points = new List<GameObject>();
  private List<float> pointTimes = new List<float>();

  /// <summary>
  /// The last point laid while emitting; none after emit was off, so a new trail starts anew.
  /// </summary>
  private Vector3 lastPoint;
  private bool hasLastPoint;

  #endregion

  #region Private methods, designed by Unity

  /// <summary>
  /// Updates the trail.
  /// </summary>
  private void Update()
  {
    this.Step(this.transform.position, Time.time);
  }

  #endregion

  #region Methods

  /// <summary>
  /// One update of the trail with the emitter at position at game time now: drops the expired
  /// points, then lays new ones if emitting.
  /// </summary>
  public void Step(Vector3 position, float now)
  {
    while (this.points.Count > 0 && now - this.pointTimes[0] >= this.lifeTime)
    {
      Destroy(this.points[0]);
      this.points.RemoveAt(0);
      this.pointTimes.RemoveAt(0);
    }

    if (!this.emit || this.trailParent == null)
    {
      this.hasLastPoint = false;
      return;
    }

    if (!this.hasLastPoint)
    {
      this.AddPoint(position, now);
      return;
    }

    float distance = Vector3.Distance(this.lastPoint, position);
    if (distance <= this.minVertexDistance)
    {
      return;
    }

    // E.g. 5 units with a maximum of 2 gives 3 points, 5/3 apart.
    float step = Mathf.Max(Mathf.Max(this.maxVertexDistance, this.minVertexDistance), 0.01f);
    int count = Mathf.CeilToInt(distance / step);
    Vector3 from = this.lastPoint;
    for (int i = 1; i <= count; i++)
    {
      this.AddPoint(from + (position - from) * ((float)i / count), now);
    }
  }

  /// <summary>
  /// Lays one point.
  /// </summary>
  private void AddPoint(Vector3 position, float now)
  {
    GameObject point = new GameObject();
    point.name = this.name + "_point";
    point.transform.SetParent(this.trailParent);
    point.transform.position = position;
    this.points.Add(point);
    this.pointTimes.Add(now);
    this.lastPoint = position;
    this.hasLastPoint = true;
  }

  #endregion
}
