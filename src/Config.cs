/*
 * Holds the BepInEx settings the HUD reads when it draws: an on/off switch, a key entry, the
 * top-left position, text sizing, background opacity and one visibility flag per section. Bind
 * must run once before any entry is read, because every field stays null until then. It calls
 * LangHost.Init first, then creates each entry through the LangHost helpers; Bf and Bi also take a
 * minimum and a maximum.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace DaldaLia
{
    internal static class Config
    {
        // 总开关（按热键开/关）
        public static ConfigEntry<bool>     Show;
        public static ConfigEntry<KeyCode>  Key;

        // HUD 左上角位置（屏幕坐标，左上角为原点）
        public static ConfigEntry<float> PosX;
        public static ConfigEntry<float> PosY;
        public static ConfigEntry<float> Scale;     // 文字大小倍数
        public static ConfigEntry<float> BgAlpha;   // 底色透明度，0=无底
        public static ConfigEntry<int>   FontSize;  // 绝对字号，0=按 Scale

        public static ConfigEntry<bool> ShowLevel;
        public static ConfigEntry<bool> ShowNo;
        public static ConfigEntry<bool> ShowTeam;
        public static ConfigEntry<bool> ShowHp;
        public static ConfigEntry<bool> ShowDist;
        public static ConfigEntry<bool> ShowMon;
        public static ConfigEntry<bool> ShowVal;

        public static void Bind(ConfigFile c)
        {
            LangHost.Init(c);
            Show         = LangHost.B(c, "show",      true, null);
            Key          = LangHost.B(c, "key",       KeyCode.F2, null);
            PosX         = LangHost.B(c, "x",         10f, null);
            PosY         = LangHost.B(c, "y",         200f, null);
            // Defaults and limits: scale 1.0 within 0.6–2.5 and font 0 within 0–40, where 0 makes
            // DrawAll work out the size from screen height and scale; bg 0 within 0–1, where 0
            // draws no backdrop.
            Scale        = LangHost.Bf(c, "scale",    1.0f, 0.6f, 2.5f);
            FontSize     = LangHost.Bi(c, "font",     0, 0, 40);
            BgAlpha      = LangHost.Bf(c, "bg",       0.0f, 0f, 1f);
            ShowLevel    = LangHost.B(c, "lvname",      true, null);
            ShowNo       = LangHost.B(c, "lvno",        true, null);
            ShowTeam     = LangHost.B(c, "team",      true, null);
            ShowHp       = LangHost.B(c, "hp",        true, null);
            ShowDist     = LangHost.B(c, "dist",      true, null);
            ShowMon      = LangHost.B(c, "mon",       true, null);
            ShowVal      = LangHost.B(c, "val",       true, null);
        }
    }
}
