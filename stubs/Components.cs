// Stand-in for the Unity engine: audio, camera, canvas and animation components, which hold their
// values and sound or draw nothing, and the attributes the game's code carries.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        public bool SetData(float[] values, int offsetSamples)
        {
            Array.Copy(values, 0, data, offsetSamples * channels, Math.Min(values.Length, data.Length - offsetSamples * channels));
            return true;
        }

        public bool GetData(float[] values, int offsetSamples)
        {
            Array.Copy(data, offsetSamples * channels, values, 0, Math.Min(values.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    /// <summary>Stands in for the sound device: each struck clip is recorded for the host.</summary>
    public sealed class AudioSource : Behaviour
    {
        internal static readonly List<(AudioClip Clip, float Volume)> struck = new List<(AudioClip, float)>();

        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }

        /// <summary>
        /// PlayOneShot only appends the clip and volume to the list the host reads, while Unity
        /// plays the clip through the source and keeps no such record.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { struck.Add((clip, volumeScale)); }
    }

    public sealed class AudioListener : Behaviour { }

    public enum CameraClearFlags { Skybox, SolidColor }

    public sealed class Camera : Behaviour
    {
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public int cullingMask { get; set; } = -1;
        public bool orthographic { get; set; }

        /// <summary>The first enabled camera, on an active object, tagged MainCamera.</summary>
        public static Camera main => GameObject.live.Where(o => o.activeInHierarchy && o.tag == "MainCamera")
            .SelectMany(o => o.components).OfType<Camera>().FirstOrDefault(camera => camera.enabled);
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
    }

    public sealed class Sprite : Object { }

    public sealed class Animator : Behaviour
    {
        /// <summary>
        /// SetTrigger does nothing in this stub, while Unity sets the named trigger parameter on
        /// the animator.
        /// </summary>
        public void SetTrigger(string name) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    /// <summary>Marks a static method that the engine calls once as the game loads.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        /// <summary>
        /// The load type is dropped in this stub, while Unity keeps it as loadType and uses it to
        /// choose when the method runs.
        /// </summary>
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }
}
