/*
 * Binds the plugin's BepInEx settings to static entries in one pass. Every field stays null until
 * Bind has run. LangHost.Init runs first. Each entry is then created from a key that matches the
 * first column of Lang.TranslationTable, along with a default value.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace DaldaLia
{
    internal static class ModConfig
    {
        public static ConfigEntry<bool> Show;
        public static ConfigEntry<KeyCode> Key;
        public static ConfigEntry<float> PositionX, PositionY, Scale, BgAlpha;
        public static ConfigEntry<int> FontSize;
        public static ConfigEntry<bool> ShowLevel, ShowNo, ShowTeam, ShowHp, ShowDist, ShowMon, ShowVal;

        /// <summary>
        /// The LangHost.Init call comes before every B, Bf and Bi call.
        /// </summary>
        public static void Bind(ConfigFile c)
        {
            LangHost.Init(c);                                                   // 0.Language

            Show       = LangHost.B<bool>(c, "show", true);                     // 1.Display
            Key        = LangHost.B<KeyCode>(c, "key", KeyCode.F2);
            PositionX  = LangHost.B(c, "x", 10f);
            PositionY  = LangHost.B(c, "y", 200f);
            // Bf and Bi take two more numbers after the default. For scale and bg these match the
            // ranges given in TranslationTable's descriptions (0.6 to 2.5, and 0 to 1).
            Scale      = LangHost.Bf(c, "scale", 1f, 0.6f, 2.5f);
            FontSize   = LangHost.Bi(c, "font", 0, 0, 40);
            BgAlpha    = LangHost.Bf(c, "bg", 0f, 0f, 1f);

            ShowLevel  = LangHost.B<bool>(c, "lvname", true);                   // 2.Content
            ShowNo     = LangHost.B<bool>(c, "lvno", true);
            ShowTeam   = LangHost.B<bool>(c, "team", true);
            ShowHp     = LangHost.B<bool>(c, "hp", true);
            ShowDist   = LangHost.B<bool>(c, "dist", true);
            ShowMon    = LangHost.B<bool>(c, "mon", true);
            ShowVal    = LangHost.B<bool>(c, "val", true);
        }
    }
}
