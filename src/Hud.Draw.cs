/*
 * Draws the HUD with IMGUI as a vertical stack of text lines: the level, the team, nearby enemies
 * and the value left, each shown only when its config flag is on. It reads the values GameState
 * has cached and does not trigger a scan itself. Each line goes through Line, which returns the
 * height it used, so y moves down by that amount after every line.
 */
using UnityEngine;

namespace DaldaLia
{
    internal static partial class Hud
    {
        /// <summary>
        /// Must run inside an IMGUI pass, since Line calls GUI.Label and GUI.DrawTexture.
        /// </summary>
        public static void DrawAll()
        {
            try
            {
                if (!Config.Show.Value) return;
                // Called before any line is drawn, since Line uses _st and _white.
                Ensure();

                float x = Config.PosX.Value;
                float y = Config.PosY.Value;
                float bg = Mathf.Clamp01(Config.BgAlpha.Value);
                // A font setting above 0 is used as it is; otherwise, at 1080 px height and scale
                // 1.0, 1080/78 ≈ 13.85 rounds to 14, kept within 10–42.
                int fs = Config.FontSize.Value > 0 ? Config.FontSize.Value :
                         Mathf.Clamp(Mathf.RoundToInt((Screen.height / 78f) * Config.Scale.Value), 10, 42);

                // 关卡
                if (Config.ShowLevel.Value || Config.ShowNo.Value)
                {
                    string lvl = "";
                    string nm = GameState.LevelName();
                    if (Config.ShowNo.Value)
                    {
                        int no = GameState.LevelNo();
                        // A level number of 0 or less, such as the -1 left when RunManager is not
                        // found, shows no number.
                        if (no > 0) lvl = Lang.R("第 " + no + " 关", "Level " + no);
                    }
                    if (Config.ShowLevel.Value)
                    {
                        string name = string.IsNullOrEmpty(nm) ? Lang.R("未知关卡", "Unknown level") : Lang.TranslateLevel(nm);
                        // With both flags on, this gives "Level 3 · name"; with only the name flag
                        // on, just the name.
                        lvl = lvl.Length > 0 ? (lvl + " · " + name) : name;
                    }
                    if (lvl.Length > 0) y += Line(x, y, "◆ " + lvl, fs + 2, ColLevel, bg);
                }

                // 队伍
                if (Config.ShowTeam.Value)
                {
                    // Section headers are one size smaller, with the backdrop at 55% of its
                    // opacity.
                    y += Line(x, y, Lang.R("── 队伍 ──", "── Team ──"), fs - 1, ColHead, bg * 0.55f);
                    var rows = GameState.Rows;
                    if (rows.Count == 0)
                    {
                        y += Line(x, y, Lang.R("等待入局…", "Waiting for a run…"), fs, ColMate, bg);
                        // This returns from DrawAll, so the enemy and value sections are not drawn
                        // while the team list is empty.
                        return;
                    }
                    string me = Lang.R("（我）", " (me)");
                    string dead = Lang.R("  ✝ 已死亡", "  ✝ DEAD");
                    for (int i = 0; i < rows.Count; i++)
                    {
                        var r = rows[i];
                        string s;
                        if (r.Dead)
                        {
                            s = r.Name + (r.IsMe ? me : "") + dead;
                        }
                        else
                        {
                            s = r.Name + (r.IsMe ? me : "");
                            if (Config.ShowHp.Value) s += "  " + r.Health + "/" + r.MaxHp;
                            // Distance is left off the player's own row, where it would measure
                            // from itself.
                            if (Config.ShowDist.Value && !r.IsMe) s += "  " + Mathf.RoundToInt(r.Dist) + "m";
                        }
                        y += Line(x, y, s, fs, r.Dead ? ColDead : (r.IsMe ? ColMe : ColMate), bg);
                    }
                }

                // 怪物
                if (Config.ShowMon.Value)
                {
                    y += Line(x, y, Lang.R("── 怪物 ──", "── Enemies ──"), fs - 1, ColHead, bg * 0.55f);
                    var mons = GameState.Mons;
                    if (mons.Count == 0)
                    {
                        y += Line(x, y, Lang.R("附近没有怪物", "No enemies around"), fs - 1, ColMon, bg);
                    }
                    else
                    {
                        // At most 12 enemies are listed; with 15, the last line reads "+3 more".
                        int max = mons.Count > 12 ? 12 : mons.Count;
                        for (int i = 0; i < max; i++)
                        {
                            var m = mons[i];
                            string s = Lang.TranslateMonster(m.Name) + "  " + Mathf.RoundToInt(m.Dist) + "m";
                            // Rounded up, so 0.2 s left shows as 1s.
                            if (!m.Alive) s += "  " + Lang.R("✝ 复活 ", "✝ respawn ") + Mathf.CeilToInt(m.Respawn) + "s";
                            y += Line(x, y, s, fs - 1, ColMon, bg);
                        }
                        if (mons.Count > max) y += Line(x, y, Lang.R("… 还有 " + (mons.Count - max) + " 只", "… +" + (mons.Count - max) + " more"), fs - 1, ColMon, bg * 0.7f);
                    }
                }

                // 剩余价值
                if (Config.ShowVal.Value)
                {
                    y += Line(x, y, Lang.R("── 剩余价值 ──", "── Value left ──"), fs - 1, ColHead, bg * 0.55f);
                    string vs = "$" + Mathf.RoundToInt(GameState.RemainValue) + Lang.R("  共 ", "  in ") + GameState.RemainCount + Lang.R(" 件", " items");
                    y += Line(x, y, vs, fs - 1, ColVal, bg);
                }
            }
            catch { }
        }

        // 返回本行占用的高度
        static float Line(float x, float topY, string text, int fs, Color fg, float bgA)
        {
            // Empty text takes no space. The size is clamped again to 8–44, because callers pass
            // fs - 1 or fs + 2.
            if (string.IsNullOrEmpty(text)) return 0f;
            int sz = Mathf.Clamp(fs, 8, 44);
            // The style's font size is only set when it changes from the cached value.
            if (sz != _fontSize) { _st.fontSize = sz; _fontSize = sz; }
            Vector2 textSize = _st.CalcSize(new GUIContent(text));
            // 底色默认 0 = 不画底
            var box = new Rect(x, topY, textSize.x + 6f, textSize.y + 2f);
            // The black backdrop is skipped when its alpha is near 0.
            if (bgA > 0.001f)
            {
                Color oldColor = GUI.color;
                GUI.color = new Color(0f, 0f, 0f, bgA);
                GUI.DrawTexture(box, _white);
                GUI.color = oldColor;
            }
            // 描边（黑色文字轮廓）——这样不管底色多少、什么背景颜色，文字都清清楚楚
            Color oldTextColor = _st.normal.textColor;
            // Four black copies offset by 1 px in each direction form an outline, faded along with
            // the text's own alpha.
            _st.normal.textColor = new Color(0f, 0f, 0f, Mathf.Clamp01(fg.a) * 0.85f);
            GUI.Label(new Rect(box.x - 1f, box.y, box.width, box.height), text, _st);
            GUI.Label(new Rect(box.x + 1f, box.y, box.width, box.height), text, _st);
            GUI.Label(new Rect(box.x, box.y - 1f, box.width, box.height), text, _st);
            GUI.Label(new Rect(box.x, box.y + 1f, box.width, box.height), text, _st);
            // 本体文字
            _st.normal.textColor = fg;
            GUI.Label(box, text, _st);
            _st.normal.textColor = oldTextColor;
            // The box is 2 px taller than the text; the extra pixel returned leaves a gap before
            // the next line.
            return textSize.y + 3f;
        }
    }
}
