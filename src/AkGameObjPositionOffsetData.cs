/// <summary>
/// Serializable position offset; the constructor's flag is only stored in KeepMe and defaults to
/// false.
/// </summary>
[System.Serializable]
public class AkGameObjPositionOffsetData
{
    public UnityEngine.Vector3 positionOffset;
    public bool KeepMe;
    public AkGameObjPositionOffsetData(bool IReallyWantToBeConstructed = false)
    {
        KeepMe = IReallyWantToBeConstructed;
    }
};
