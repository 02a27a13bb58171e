/// <summary>
/// Wraps a native music-settings object held by pointer, and the property forwards each read and
/// write to native calls. Objects built by the public constructor own their native memory. Dispose,
/// which the finalizer also runs, frees that memory only when owned and then zeroes the pointer, so
/// any later call does nothing.
/// </summary>
public class AkMusicSettings : System.IDisposable {
  private System.IntPtr swigCPtr;
  protected bool swigCMemOwn;

  internal AkMusicSettings(System.IntPtr cPtr, bool cMemoryOwn) {
    this.swigCMemOwn = cMemoryOwn;
    this.swigCPtr = cPtr;
  }

  public AkMusicSettings()
    : this(AkSoundEnginePINVOKE.CSharp_new_AkMusicSettings(), true) {
  }

  internal static System.IntPtr getCPtr(AkMusicSettings obj) {
    return (obj == null) ? System.IntPtr.Zero : obj.swigCPtr;
  }

  ~AkMusicSettings() {
    Dispose();
  }

  public virtual void Dispose() {
    lock (this) {
      if (this.swigCPtr != System.IntPtr.Zero) {
        if (this.swigCMemOwn) {
          // Ownership is cleared before the native delete, so the same memory can never be freed
          // twice.
          this.swigCMemOwn = false;
          AkSoundEnginePINVOKE.CSharp_delete_AkMusicSettings(this.swigCPtr);
        }
        this.swigCPtr = System.IntPtr.Zero;
      }
      System.GC.SuppressFinalize(this);
    }
  }

  public float fStreamingLookAheadRatio {
    set {
      AkSoundEnginePINVOKE.CSharp_AkMusicSettings_fStreamingLookAheadRatio_set(this.swigCPtr, value);
    } 
    get {
      return AkSoundEnginePINVOKE.CSharp_AkMusicSettings_fStreamingLookAheadRatio_get(this.swigCPtr);
    } 
  }

}
