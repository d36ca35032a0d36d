using UnityEngine;

namespace DaldaLia
{
    /// <summary>
    /// IMGUI drawing. DrawAll uses GUI calls, so it must run inside OnGUI.
    /// </summary>
    internal static class Hud
    {
        private static GUIStyle _st;
        private static Texture2D _white;
        private static Font _font;
        /// <summary>
        /// -1 forces the first Line call to set the style's font size.
        /// </summary>
        private static int _fontSize = -1;

        private static readonly Color ColLevel = new Color(1f, 0.87f, 0.36f);
        private static readonly Color ColHead = new Color(0.78f, 0.82f, 0.9f);
        private static readonly Color ColMe = new Color(0.55f, 0.92f, 1f);
        private static readonly Color ColMate = new Color(0.96f, 0.96f, 0.96f);
        private static readonly Color ColDead = new Color(0.72f, 0.42f, 0.42f);
        private static readonly Color ColMon = new Color(1f, 0.38f, 0.38f);
        private static readonly Color ColVal = new Color(0.62f, 0.95f, 0.62f);

        public static void DrawAll()
        {
            // Any exception ends the overlay for this frame without a message.
            try
            {
                if (!ModConfig.Show.Value) return;
                Ensure();
                float x = ModConfig.PositionX.Value;
                float y = ModConfig.PositionY.Value;
                float bg = Mathf.Clamp01(ModConfig.BgAlpha.Value);

                // A set size wins, and Scale applies only to the auto size. At 1080 px height and
                // scale 1, 1080 / 78 = 13.8, which rounds to 14; the result is clamped to 10 to
                // 42.
                int fs = ModConfig.FontSize.Value > 0 ? ModConfig.FontSize.Value
                    : Mathf.Clamp(Mathf.RoundToInt(Screen.height / 78f * ModConfig.Scale.Value), 10, 42);

                // ---- level ---------------------------------------------------------
                if (ModConfig.ShowLevel.Value || ModConfig.ShowNo.Value)
                {
                    string lv = "";
                    string name = WorldScanner.LevelName();
                    if (ModConfig.ShowNo.Value)
                    {
                        int no = WorldScanner.LevelNo();
                        // A value of 0 or less means no run data, so the number is left out.
                        if (no > 0) lv = Lang.Pick("第 " + no + " 关", "Level " + no);
                    }
                    if (ModConfig.ShowLevel.Value)
                    {
                        string n = string.IsNullOrEmpty(name) ? Lang.Pick("未知关卡", "Unknown level") : Lang.TranslateLevel(name);
                        lv = lv.Length > 0 ? lv + " · " + n : n;
                    }
                    if (lv.Length > 0) y += Line(x, y, "◆ " + lv, fs + 2, ColLevel, bg);
                }

                // ---- team ----------------------------------------------------------
                if (ModConfig.ShowTeam.Value)
                {
                    // Section headers draw their box at 55% of the chosen opacity.
                    y += Line(x, y, Lang.Pick("── 队伍 ──", "── Team ──"), fs - 1, ColHead, bg * 0.55f);
                    var rows = WorldScanner.Rows;
                    if (rows.Count == 0)
                    {
                        y += Line(x, y, Lang.Pick("等待入局…", "Waiting for a run…"), fs, ColMate, bg);
                        // Returning here also skips the enemy and value sections while no players
                        // are found.
                        return;
                    }
                    else
                    {
                        string me = Lang.Pick("（我）", " (me)");
                        string dead = Lang.Pick("  ✝ 已死亡", "  ✝ DEAD");
                        for (int i = 0; i < rows.Count; i++)
                        {
                            WorldScanner.Row r = rows[i];
                            string s;
                            if (r.Dead) s = r.Name + (r.IsMe ? me : "") + dead;
                            else
                            {
                                s = r.Name + (r.IsMe ? me : "");
                                if (ModConfig.ShowHp.Value) s += "  " + r.Hp + "/" + r.MaxHp;
                                // Distance is not shown on your own row.
                                if (ModConfig.ShowDist.Value && !r.IsMe) s += "  " + Mathf.RoundToInt(r.Dist) + "m";
                            }
                            y += Line(x, y, s, fs, r.Dead ? ColDead : (r.IsMe ? ColMe : ColMate), bg);
                        }
                    }
                }

                // ---- monsters ------------------------------------------------------
                if (ModConfig.ShowMon.Value)
                {
                    y += Line(x, y, Lang.Pick("── 怪物 ──", "── Enemies ──"), fs - 1, ColHead, bg * 0.55f);
                    var mons = WorldScanner.Mons;
                    if (mons.Count == 0)
                    {
                        y += Line(x, y, Lang.Pick("附近没有怪物", "No enemies around"), fs - 1, ColMon, bg);
                    }
                    else
                    {
                        // At most 12 lines are drawn. The list is sorted alive first, then
                        // nearest, so the far ones and the dead are the ones cut.
                        int n = mons.Count > 12 ? 12 : mons.Count;
                        for (int i = 0; i < n; i++)
                        {
                            WorldScanner.MonsterRow m = mons[i];
                            string s = Lang.TranslateMonster(m.Name) + "  " + Mathf.RoundToInt(m.Dist) + "m";
                            // Rounded up, so 0.3 s left shows as 1s.
                            if (!m.Alive) s += "  " + Lang.Pick("✝ 复活 ", "✝ respawn ") + Mathf.CeilToInt(m.Respawn) + "s";
                            y += Line(x, y, s, fs - 1, ColMon, bg);
                        }
                        if (mons.Count > n) y += Line(x, y, Lang.Pick("… 还有 " + (mons.Count - n) + " 只", "… +" + (mons.Count - n) + " more"), fs - 1, ColMon, bg * 0.7f);
                    }
                }

                // ---- remaining value -----------------------------------------------
                if (ModConfig.ShowVal.Value)
                {
                    y += Line(x, y, Lang.Pick("── 剩余价值 ──", "── Value left ──"), fs - 1, ColHead, bg * 0.55f);
                    string s = "$" + Mathf.RoundToInt(WorldScanner.RemainValue) + Lang.Pick("  共 ", "  in ") + WorldScanner.RemainCount + Lang.Pick(" 件", " items");
                    y += Line(x, y, s, fs - 1, ColVal, bg);
                }
            }
            catch { }
        }

        private static void Ensure()
        {
            if (_st == null)
            {
                // Made on first draw, because GUI.skin can only be read inside OnGUI.
                _st = new GUIStyle(GUI.skin.label);
                _st.alignment = TextAnchor.MiddleLeft;
                _st.fontStyle = FontStyle.Bold;
                _st.wordWrap = false;
                // No wrapping and overflow clipping keep each line to the one-row size CalcSize
                // measured.
                _st.clipping = TextClipping.Overflow;
                // Rich text is off, so names with angle brackets are drawn as typed.
                _st.richText = false;
            }
            // The stock GUI skin has no CJK glyphs, so ask the OS for one.
            if (_font == null)
            {
                try
                {
                    // The first installed font in the list is used. If none loads, the skin's font
                    // stays and the lookup is tried again next frame.
                    _font = Font.CreateDynamicFontFromOSFont(
                        new[] { "Microsoft YaHei UI", "Microsoft YaHei", "SimHei", "SimSun", "Arial Unicode MS" }, 16);
                }
                catch { }
                if (_font != null) _st.font = _font;
            }
            if (_white == null)
            {
                // A 1x1 white texture that GUI.color tints into the background box.
                _white = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                _white.SetPixel(0, 0, Color.white);
                _white.Apply();
            }
        }

        private static float Line(float x, float topY, string text, int fs, Color fg, float bgA)
        {
            if (string.IsNullOrEmpty(text)) return 0f;
            // Clamped to 8 to 44 whatever the caller passes, so fs - 1 and fs + 2 stay in range.
            fs = Mathf.Clamp(fs, 8, 44);
            if (fs != _fontSize) { _st.fontSize = fs; _fontSize = fs; }
            Vector2 sz = _st.CalcSize(new GUIContent(text));
            Rect r = new Rect(x, topY, sz.x + 6f, sz.y + 2f);
            if (bgA > 0.001f)
            {
                Color oldBg = GUI.color;
                GUI.color = new Color(0f, 0f, 0f, bgA);
                GUI.DrawTexture(r, _white);
                // Restored so the tint does not carry over into the labels.
                GUI.color = oldBg;
            }
            Color oldFg = _st.normal.textColor;
            // Four 1px passes under the glyph give an outline.
            _st.normal.textColor = new Color(0f, 0f, 0f, Mathf.Clamp01(fg.a) * 0.85f);
            GUI.Label(new Rect(r.x - 1, r.y, r.width, r.height), text, _st);
            GUI.Label(new Rect(r.x + 1, r.y, r.width, r.height), text, _st);
            GUI.Label(new Rect(r.x, r.y - 1, r.width, r.height), text, _st);
            GUI.Label(new Rect(r.x, r.y + 1, r.width, r.height), text, _st);
            _st.normal.textColor = fg;
            GUI.Label(r, text, _st);
            _st.normal.textColor = oldFg;
            // Height plus a 3 px gap, which the caller adds to y. Empty text returns 0 and takes
            // no space.
            return sz.y + 3f;
        }
    }
}
