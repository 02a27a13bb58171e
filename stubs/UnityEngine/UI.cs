// Stand-in for Unity's uGUI (UnityEngine.UI) and UnityEvent, plain: widgets
// hold the values the game sets, nothing is drawn or laid out; Button.onClick runs its listeners when invoked.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
        protected List<UnityAction> listeners = new List<UnityAction>();
        public void RemoveAllListeners() { listeners.Clear(); }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { listeners.Add(call); }
        /// <summary>Runs the listeners in the order added (over a copy: a listener may change the list).</summary>
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
    }
}

// GUIScreenUser imports the namespace; an empty one is not kept in the assembly, so it holds a marker.
namespace UnityEngine.EventSystems { internal static class Marker { } }

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        static Texture2D white;
        public virtual Color color { get; set; } = Color.white;
        /// <summary>A blank white texture, as Unity's when the graphic has none of its own.</summary>
        public virtual Texture mainTexture { get { return white ?? (white = new Texture2D(4, 4)); } }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
        public override Texture mainTexture { get { return texture ?? base.mainTexture; } }
    }

    public class Text : Graphic
    {
        public virtual string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        /// <summary>Not copied by Instantiate: listeners added at run time are not copied in Unity.</summary>
        [System.NonSerialized] ButtonClickedEvent click;

        public ButtonClickedEvent onClick { get { return click ?? (click = new ButtonClickedEvent()); } }
    }

    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        public RectTransform content { get; set; }
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public Vector2 velocity { get; set; }
        public bool inertia { get; set; } = true;
        public bool vertical { get; set; } = true;
        public float horizontalNormalizedPosition { get; set; }
        public float verticalNormalizedPosition { get; set; }
    }

    public class AspectRatioFitter : MonoBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }

        public AspectMode aspectMode { get; set; }
        public float aspectRatio { get; set; } = 1f;
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
    }

    public class LayoutElement : MonoBehaviour
    {
        public virtual float minWidth { get; set; } = -1f;
        public virtual float preferredWidth { get; set; } = -1f;
        public virtual float preferredHeight { get; set; } = -1f;
    }
}
