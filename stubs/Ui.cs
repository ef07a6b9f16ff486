// Stand-in for Unity's UI packages (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems,
// UnityEngine.Video and TextMeshPro): components that hold their values and draw nothing; events
// and pointer interfaces through which the host delivers clicks and hovers.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }
        public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public sealed class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public sealed class RawImage : Graphic { }

    public sealed class Button : Behaviour
    {
        public bool interactable { get; set; } = true;
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public sealed class Slider : Behaviour
    {
        float current;

        /// <summary>
        /// Changing minValue or maxValue here leaves the held value as it was, unlike Unity's
        /// Slider, which clamps its value again whenever either bound changes.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;
        /// <summary>Kept within minValue..maxValue.</summary>
        public float value { get => current; set => current = Mathf.Clamp(value, minValue, maxValue); }
    }
}

namespace UnityEngine.EventSystems
{
    public sealed class PointerEventData
    {
        public enum InputButton { Left, Right, Middle }

        public InputButton button { get; set; }
    }

    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object { }

    public sealed class VideoPlayer : Behaviour
    {
        public VideoClip clip { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>Plays only with a clip assigned.</summary>
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
    }
}
