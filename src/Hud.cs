/*
 * Lazily builds the shared drawing resources for the overlay: one bold, left-aligned, non-wrapping
 * label style, an OS font with wider glyph coverage than the stock skin, and a 1×1 white texture.
 * Ensure checks each resource separately, so it can be called every frame, and a resource that
 * failed to build is tried again on the next call. It reads GUI.skin, which Unity only allows
 * while OnGUI is running.
 */
using UnityEngine;

namespace DaldaLia
{
    internal static partial class Hud
    {
        private static GUIStyle _st;
        private static Texture2D _white;
        private static Font _font;
        private static int _fontSize = -1;

        /// <summary>
        /// Opaque RGB constants (the three-argument Color constructor sets alpha to 1), built once
        /// when the class initializes.
        /// </summary>
        private static readonly Color ColLevel = new Color(1f, 0.87f, 0.36f);
        private static readonly Color ColHead = new Color(0.78f, 0.82f, 0.9f);
        private static readonly Color ColMe = new Color(0.55f, 0.92f, 1f);
        private static readonly Color ColMate = new Color(0.96f, 0.96f, 0.96f);
        private static readonly Color ColDead = new Color(0.72f, 0.42f, 0.42f);
        private static readonly Color ColMon = new Color(1f, 0.38f, 0.38f);
        private static readonly Color ColVal = new Color(0.62f, 0.95f, 0.62f);

        private static void Ensure()
        {
            if (_st == null)
            {
                // A copy of the skin's label style, so the changes below leave the shared skin
                // untouched; rich text is off, so tags inside names print literally.
                _st = new GUIStyle(GUI.skin.label);
                _st.alignment = TextAnchor.MiddleLeft;
                _st.fontStyle = FontStyle.Bold;
                _st.wordWrap = false;
                _st.clipping = TextClipping.Overflow;
                _st.richText = false;
            }
            // The stock GUI skin has no CJK glyphs, so ask the OS for one.
            if (_font == null)
            {
                // A failure is swallowed and _font stays null, so the style keeps the skin font
                // and the next Ensure call tries again.
                try
                {
                    _font = Font.CreateDynamicFontFromOSFont(
                        new[] { "Microsoft YaHei UI", "Microsoft YaHei", "SimHei", "SimSun", "Arial Unicode MS" }, 16);
                }
                catch { }
                if (_font != null) _st.font = _font;
            }
            if (_white == null)
            {
                // A white pixel with no mipmaps; Apply uploads the SetPixel change, and without it
                // the texture would not draw white.
                _white = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                _white.SetPixel(0, 0, Color.white);
                _white.Apply();
            }
        }
    }
}
