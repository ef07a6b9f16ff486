// Stand-in for the Unity engine: immediate-mode GUI state, styles, fonts and textures. Nothing is
// drawn; the text of each label drawn in a Repaint is kept for the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        internal static readonly List<string> labels = new List<string>();

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// Draws nothing, unlike Unity, which paints the texture in the rectangle.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            // Unity draws the text; this stub only keeps it, and only in a Repaint.
            if (Event.current != null && Event.current.type == EventType.Repaint) labels.Add(text);
        }
    }

    public static class GUIUtility
    {
        /// <summary>Rotates what is drawn next by the angle in degrees around the pivot, given in GUI coordinates.</summary>
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            var pivot = new System.Numerics.Vector3(pivotPoint.x, pivotPoint.y, 0);
            GUI.matrix = new Matrix4x4
            {
                value = System.Numerics.Matrix4x4.CreateTranslation(-pivot) * System.Numerics.Matrix4x4.CreateRotationZ(angle / Mathf.Rad2Deg)
                    * System.Numerics.Matrix4x4.CreateTranslation(pivot) * GUI.matrix.value
            };
        }
    }

    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { UpperLeft, MiddleCenter, MiddleRight }
    public enum TextClipping { Overflow, Clip }
    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public TextClipping clipping { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public sealed class Font : Object { }

    public class Texture : Object
    {
        public FilterMode filterMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { pixels = new Color[width * height]; }

        public static Texture2D whiteTexture { get; } = new Texture2D(4, 4, TextureFormat.RGBA32, false);

        public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
        /// <summary>
        /// Empty here; Unity uploads the pixels to the graphics card.
        /// </summary>
        public void Apply() { }
    }

    public static class Resources
    {
        /// <summary>A new, empty asset of that type named after the path.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            // Unity returns its own built-in asset; this stub makes a new, empty one.
            var asset = (T)Activator.CreateInstance(typeof(T));
            asset.name = path;
            return asset;
        }
    }
}
