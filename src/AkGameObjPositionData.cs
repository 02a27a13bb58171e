/// <summary>
/// Plain holder for a position and its forward and up vectors, all zero by default.
/// </summary>
public class AkGameObjPositionData
{
    public UnityEngine.Vector3 position = new UnityEngine.Vector3();
    public UnityEngine.Vector3 forward = new UnityEngine.Vector3();
    public UnityEngine.Vector3 up = new UnityEngine.Vector3();
}
