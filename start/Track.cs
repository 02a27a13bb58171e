// The start's track scene placeholder, one for every track id ("*"): only what the code finds by name
// (InitRacetrack, cameras, LightingManager, StartGrid, TrackSpline, Ghost, finish points, Racetrack), a plain
// 3:1 oval spline at y = 0, a road box under it, a lap line, a few waypoints and one of each level-building
// tool (with the lighting switch panel). The oval is sized so that a lap at top speed (80) still takes the
// selected track's minimum valid time / laps (else the race counts as cheating): about 345 x 115 for track
// 101; its ends are tight enough that the AI lifts there (CarBehavior's angle rule), so a player who keeps the
// throttle can gain places.
using UnityEngine;

public static class TrackScene
{
    const int Nodes = 12;
    static Spline spline;
    static float length;

    public static void Build()
    {
        Boot.Roots.RemoveAll(r => !r);

        // Racing line: counter-clockwise seen from above, t = 0 halfway along a straight side at (0, 0, -B), heading +x
        // (the outside is on the right).
        ITEMTrack selected = GameManager.Instance != null ? GameManager.Instance.selectedTrack : null;
        float lapTime = selected != null ? selected.minimumValidTime / Mathf.Max(1, (int)selected.trackLaps) : 25f / 3;
        float A = 80f * 1.15f * lapTime / 4.455f, B = A / 3;   // an ellipse's perimeter is about 4.455 A when B = A / 3
        GameObject line = Boot.Root("TrackSpline");
        spline = line.AddComponent<Spline>();
        for (int i = 0; i < Nodes; i++)
        {
            float a = 2 * Mathf.PI * i / Nodes - Mathf.PI / 2;
            GameObject node = Boot.NewChild(line.transform, "Node_" + i);
            node.transform.position = new Vector3(A * Mathf.Cos(a), 0, B * Mathf.Sin(a));
            spline.splineNodesArray.Add(node.AddComponent<SplineNode>());
        }
        spline.UpdateSpline();
        length = spline.Length;

        // Ground: Racetrack with its env_def terrain (renderer with a texture) and the road box (layer 10, top at y = 0).
        GameObject track = Boot.Root("Racetrack");
        GameObject env = Boot.NewChild(track.transform, "x_env_def");
        env.AddComponent<MeshFilter>();
        env.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "x_env_def", mainTexture = new Texture2D(256, 256) };
        GameObject road = Boot.NewChild(track.transform, "Road");
        road.layer = 10;
        var box = road.AddComponent<BoxCollider>();
        box.center = new Vector3(0, -0.5f, 0);
        box.size = new Vector3(4 * A, 1, 5 * B);

        // Lap line across the track at t = 0, wide enough for cars drifting out (layer 12), and waypoints along it
        // (layer 8), all triggers.
        Trigger("LapLine", 0, 12).size = new Vector3(B, 4, 0.5f);
        for (int i = 1; i < 4; i++)
        {
            BoxCollider w = Trigger("Waypoint_" + i, length * i / 4, 8);
            w.size = new Vector3(30, 4, 1);
            var wp = (TrackWaypoint)Boot.AddComp(w.gameObject, typeof(TrackWaypoint), 1);
            wp.firstLane = CarPivot.LaneType.Center;
            wp.secondLane = CarPivot.LaneType.Center;
        }

        // Cameras: both start inactive, InitRacetrack keeps the one of the mode.
        GameObject chase = Boot.Root("ChaseCamera");
        chase.SetActive(false);
        GameObject chaseCam = Boot.NewChild(chase.transform, "Main Camera");
        chaseCam.AddComponent<Camera>();
        var cc = chase.AddComponent<ChaseCamera>();
        cc.cam = chaseCam.transform;
        Boot.Wire(cc, cc, 1);

        GameObject demo = Boot.Root("DemoCamera");
        demo.SetActive(false);
        GameObject spots = Boot.Root("DemoCameraPositions");
        var dc = (DemoCamera)Boot.AddComp(demo, typeof(DemoCamera), 1);
        dc.camPositions = new Transform[3];
        Vector3[] at = { new Vector3(0, 40, -1.5f * B), new Vector3(1.3f * A, 30, 10), new Vector3(-1.3f * A, 35, -10) };
        for (int i = 0; i < 3; i++)
        {
            Transform t = Boot.NewChild(spots.transform, "CamPosition_" + i).transform;
            t.position = at[i];
            t.LookAt(Vector3.zero);
            dc.camPositions[i] = t;
        }

        GameObject init = Boot.Root("InitRacetrack");
        var ir = init.AddComponent<InitRacetrack>();
        ir.chaseCamera = chase;
        ir.demoCamera = demo;

        GameObject lights = Boot.Root("LightingManager");
        GameObject sun = Boot.NewChild(lights.transform, "Sunlight");
        var lm = lights.AddComponent<LightingManager>();
        lm.sunLight = sun.AddComponent<Light>();
        Boot.Wire(lm, lm, 1);

        Boot.Root("AudioListener");

        // Start grid: 5 slots just before the lap line (slot 0 alone, 1-4 in two lanes); the vehicle prefab; the finish stage.
        GameObject grid = Boot.Root("StartGrid");
        var rm = grid.AddComponent<RaceManager>();
        rm.startPositions = new GameObject[5];
        for (int i = 0; i < 5; i++)
        {
            float side = i == 0 ? 0 : (i % 2 == 1 ? -2.4f : 2.4f);
            rm.startPositions[i] = Place(Boot.NewChild(grid.transform, "StartPosition_" + i), i == 0 ? -5 : -5 - 6 * (i - 1), side, 0);
        }
        Boot.NewChild(grid.transform, "FinishStage");
        Boot.Wire(rm, rm, 1);

        // Finish area past the line, the finish camera beside it, the demo cars' respawn point.
        for (int i = 1; i <= 4; i++) Place(Boot.Root("EndPosition_" + i), 40 + 8 * (i - 1), 0, 0);
        GameObject finishCam = Place(Boot.Root("CameraFinish"), 55, 15, 8);
        finishCam.transform.LookAt(GameObject.Find("EndPosition_1").transform);
        Place(Boot.Root("Position_0"), 15, 0, 0);

        GameObject ghost = Boot.Root("Ghost");
        Boot.AddComp(ghost, typeof(GhostBehavior), 1);

        // Level-building tools, one of each inside the oval: cones placed from a coordinate file when the scene
        // loads, a locator for one, two quads to combine, a marker to drop on the road; the lighting switch panel.
        var cones = Boot.Root("Elements_Cones").AddComponent<PlaceElementsText>();
        cones.text = Boot.Data("cones.txt");
        cones.prefab = (GameObject)Resources.Load("Prefabs/Elements/cone");
        cones.executeAtRuntime = true;
        GameObject locators = Boot.Root("Elements_Locators");
        locators.AddComponent<PlaceElementsLocators>();
        Boot.NewChild(locators.transform, "loc_cone1").transform.position = new Vector3(0, 0, 20);
        GameObject combine = Boot.Root("Scenery_Combine");
        combine.AddComponent<CombineChildren>();
        for (int i = 0; i < 2; i++)
        {
            GameObject quad = Boot.NewChild(combine.transform, "Quad_" + i);
            quad.transform.position = new Vector3(-20 + 40 * i, 0, -20);
            quad.AddComponent<MeshRenderer>();
            quad.AddComponent<MeshFilter>().mesh = new Mesh
            {
                vertices = new[] { new Vector3(-1, 0, -1), new Vector3(-1, 0, 1), new Vector3(1, 0, 1), new Vector3(1, 0, -1) },
                triangles = new[] { 0, 1, 2, 0, 2, 3 }
            };
        }
        Boot.Root("Ground_Marker").AddComponent<AlignObjectToGround>().transform.position = new Vector3(0, 5, -30);
        Boot.AddComp(Boot.Root("GUISwitchLighting"), typeof(GUISwitchLighting), 1);
    }

    /// <summary>An object on the racing line, that many units past the lap line (before it when negative), moved
    /// sideways (right of the heading) and up, facing along it.</summary>
    static GameObject Place(GameObject go, float distance, float side, float up)
    {
        float t = Mathf.Repeat(distance / length, 1);
        Quaternion rotation = spline.GetOrientationOnSpline(t);
        go.transform.position = spline.GetPositionOnSpline(t) + rotation * Vector3.right * side + Vector3.up * up;
        go.transform.rotation = rotation;
        return go;
    }

    static BoxCollider Trigger(string name, float distance, int layer)
    {
        GameObject go = Place(Boot.Root(name), distance, 0, 0);
        go.layer = layer;
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.center = new Vector3(0, 1, 0);
        return box;
    }

    /// <summary>The vehicle prefab asset (RaceManager.vehicle): CarBehavior, CarPivot, CarPerformance, Rigidbody, tag "Car";
    /// child Car_Collider (collider, layer 13) with the PRT_Drift/Dust/Spark particles and four skid mark emitters.</summary>
    public static GameObject Vehicle()
    {
        GameObject v = Boot.Asset("Vehicle", "Car_Collider:MeshCollider;Car_Collider/PRT_Drift:ParticleSystem;Car_Collider/PRT_Dust:ParticleSystem;Car_Collider/PRT_Spark:ParticleSystem");
        if (v.GetComponent<CarBehavior>() != null) return v;
        v.tag = "Car";
        var body = v.AddComponent<Rigidbody>();
        body.drag = 0.2f;
        GameObject collider = v.transform.FindChild("Car_Collider").gameObject;
        collider.layer = 13;
        collider.GetComponent<MeshCollider>().size = new Vector3(1.8f, 1f, 3.6f);
        var emitters = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            emitters[i] = Boot.Path(collider, "Skidmark_" + i);
            emitters[i].transform.localPosition = new Vector3(i % 2 == 0 ? -0.8f : 0.8f, 0.05f, i < 2 ? 1.3f : -1.3f);
            Boot.AddComp(emitters[i], typeof(CarSkidmark), 2);
        }
        var car = v.AddComponent<CarBehavior>();
        car.skidmarkEmitters = emitters;
        v.AddComponent<CarPivot>();
        v.AddComponent<CarPerformance>();
        Boot.Wire(car, car, 1);
        return v;
    }
}
