/*
 * Provides immediate-mode GUI drawing helpers: a fixed colour palette, tinted rectangles, discs,
 * borders, rotated lines, text and simple buttons. Every tinted draw sets GUI.color (or GUI.matrix
 * for lines), draws, then restores the previous value. Text styles are built on first use and
 * cached per size, weight and alignment. Hit testing uses the caller-supplied MousePosition and
 * Interactive flag. The generated circle texture lives until Dispose destroys it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WrongKey
{
    public sealed class Ink
    {
        public static readonly Color Background = Hex(0x111B24), Panel = Hex(0x1A2832), PanelLight = Hex(0x23333F), Edge = Hex(0x354650),
            Paper = Hex(0xEFE5D0), Muted = Hex(0x96A8AF), Gold = Hex(0xE5BB70), Mint = Hex(0x83C6B5), Red = Hex(0xE58571);
        readonly Font font;
        readonly Texture2D circle;
        readonly Dictionary<string, GUIStyle> styles = new();
        /// <summary>
        /// Read by Hover for every hit test; nothing in this class updates it, so the caller must
        /// set it before drawing controls.
        /// </summary>
        public Vector2 MousePosition;
        public bool Interactive = true;
        /// <summary>
        /// Click overwrites this with the tooltip of any hovered control that has one; nothing here
        /// resets it.
        /// </summary>
        public string Tooltip = "";

        public Ink()
        {
            font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            circle = new Texture2D(64, 64, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear };
            Color[] pixels = new Color[64 * 64];
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                {
                    // Alpha is 32 minus the distance from the pixel centre to the texture centre,
                    // clamped to 0..1, which gives a soft one-pixel edge; pixel (63,32) has centre
                    // (63.5,32.5), distance about 31.5, alpha 0.5.
                    float distance = Vector2.Distance(new Vector2(x + .5f, y + .5f), new Vector2(32, 32));
                    pixels[y * 64 + x] = new Color(1, 1, 1, Mathf.Clamp01(32f - distance));
                }
            circle.SetPixels(pixels);
            circle.Apply();
        }

        /// <summary>
        /// Unpacks 0xRRGGBB into 0..1 channels with alpha 1, e.g. 0xE5BB70 gives 229/255, 187/255,
        /// 112/255, about (0.90, 0.73, 0.44).
        /// </summary>
        public static Color Hex(int rgb) => new(((rgb >> 16) & 0xff) / 255f, ((rgb >> 8) & 0xff) / 255f, (rgb & 0xff) / 255f);
        public void Dispose() => Object.Destroy(circle);
        public void Box(Rect rect, Color color) { Color prior = GUI.color; GUI.color = color; GUI.DrawTexture(rect, Texture2D.whiteTexture); GUI.color = prior; }
        public void Disc(Rect rect, Color color) { Color prior = GUI.color; GUI.color = color; GUI.DrawTexture(rect, circle); GUI.color = prior; }
        /// <summary>
        /// The four strips lie inside the rect, so a wider border grows inward; corner squares are
        /// drawn twice.
        /// </summary>
        public void Border(Rect rect, Color color, float width = 1)
        {
            Box(new Rect(rect.x, rect.y, rect.width, width), color); Box(new Rect(rect.x, rect.yMax - width, rect.width, width), color);
            Box(new Rect(rect.x, rect.y, width, rect.height), color); Box(new Rect(rect.xMax - width, rect.y, width, rect.height), color);
        }
        public void Line(Vector2 from, Vector2 to, Color color, float width = 2)
        {
            Matrix4x4 prior = GUI.matrix; Vector2 delta = to - from;
            // Rotates the GUI around `from` so the horizontal bar drawn next points at `to`; the
            // bar is |delta| long and centred vertically on the line.
            GUIUtility.RotateAroundPivot(Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg, from);
            Box(new Rect(from.x, from.y - width / 2, delta.magnitude, width), color); GUI.matrix = prior;
        }
        public void Text(Rect rect, string text, int size, Color color, bool bold = false, TextAnchor alignment = TextAnchor.UpperLeft)
        {
            // Alignment is keyed by its integer value, so 17pt bold MiddleCenter becomes
            // "17:True:4".
            string key = size + ":" + bold + ":" + (int)alignment;
            if (!styles.TryGetValue(key, out GUIStyle style))
            {
                style = new GUIStyle { font = font, fontSize = size, fontStyle = bold ? FontStyle.Bold : FontStyle.Normal,
                    alignment = alignment, wordWrap = true, richText = false, clipping = TextClipping.Clip };
                styles.Add(key, style);
            }
            // The cached style is shared by every call with the same key, so its colour is set
            // again before each label.
            style.normal.textColor = color; GUI.Label(rect, text, style);
        }
        public bool Hover(Rect rect) => Interactive && rect.Contains(MousePosition);
        public bool Click(Rect rect, bool enabled = true, string tooltip = "")
        {
            bool hit = Hover(rect);
            if (hit && tooltip.Length > 0) Tooltip = tooltip;
            // Only a left-button press counts, and Use marks the event consumed so later controls
            // in the same pass do not also react.
            if (enabled && hit && Event.current.type == EventType.MouseDown && Event.current.button == 0)
            { Event.current.Use(); return true; }
            return false;
        }
        public bool Button(Rect rect, string label, Color accent, bool interactive = true, bool filled = false, int fontSize = 17)
        {
            bool hover = interactive && Hover(rect);
            // Filled buttons keep the accent; others lighten on hover; a non-interactive button
            // always gets PanelLight.
            Color fill = filled ? accent : hover ? PanelLight : Panel;
            if (!interactive) fill = PanelLight;
            Box(rect, fill); Border(rect, interactive ? accent : Edge, hover ? 2 : 1);
            Text(rect, label, fontSize, interactive ? (filled ? Background : accent) : Muted, true, TextAnchor.MiddleCenter);
            return Click(rect, interactive);
        }
        public void Bar(Rect rect, float fraction, Color color) { Box(rect, Background); Box(new Rect(rect.x, rect.y, rect.width * Mathf.Clamp01(fraction), rect.height), color); }
        public void Pill(Rect rect, string text, Color color, int size = 14)
        {
            // The background is the panel colour blended 14% toward the text colour.
            Box(rect, Color.Lerp(Panel, color, 0.14f)); Text(rect, text, size, color, true, TextAnchor.MiddleCenter);
        }
    }
}
