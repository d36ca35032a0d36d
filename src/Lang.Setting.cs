using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace DaldaLia
{
    // Language support: 中文 / English, switchable from the config menu.
    //
    // Everything the player sees is laid out here ONCE, as zh/en pairs.
    internal static partial class Lang
    {
        // Own config slot, so it can never collide with the menu's built-ins.
        public const string SecLang = "0.Language";
        public const string KeyLang = "Language";
        public static ConfigEntry<string> Cur;

        /// <summary>
        /// Reads false until LangHost.Init binds Cur, so anything drawn or bound before that comes
        /// out in Chinese.
        /// </summary>
        public static bool En
        {
            get { return Cur != null && Cur.Value == "English"; }
        }

        public static string R(string zh, string en)
        {
            return En ? en : zh;
        }

        // Monster names come back from the game in English. In Chinese mode they
        // are looked up here; in English mode the game's own name is shown.
        static readonly Dictionary<string, string> MonZh =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                {"Animal", "野兽"}, {"Banger", "轰鸣者"}, {"Clown", "小丑"}, {"Birthday Boy", "庆生小子"},
                {"Cleanup Crew", "投弹者"}, {"Bowtie", "领结客"}, {"Peeper", "窥视者"},
                {"Apex Predator", "顶级掠食者"}, {"Elsa", "可爱小狗"}, {"Mentalist", "念能者"},
                {"Gnome", "地精"}, {"Headman", "大头"}, {"Headgrab", "猎头者"},
                {"Heart Hugger", "抱心者"}, {"Hidden", "隐匿者"}, {"Huntsman", "猎人"},
                {"Oogly", "怪脸仔"}, {"Robe", "长袍"}, {"Reaper", "死神"}, {"Loom", "老奶"},
                {"Spewer", "喷吐怪"}, {"Trudge", "跋涉者"}, {"Gambit", "赌徒"},
                {"Shadow Child", "影童"}, {"Tick", "蜱虫"}, {"Bella", "贝拉"}, {"Chef", "主厨"},
                {"Upscream", "尖啸者"}, {"Rugrat", "顽童"},
            };

        // Display only; the lookup key stays the English name.
        public static string Mon(string en)
        {
            // A null or empty name shows as "?".
            if (string.IsNullOrEmpty(en)) return "?";
            string s = en.Trim();
            // English mode returns the trimmed game name without any lookup.
            if (En) return s;
            string z;
            if (MonZh.TryGetValue(s, out z)) return z;
            // Names may carry a leading article -- strip it and look again.
            if (s.Length > 2 && (s.StartsWith("A ") || s.StartsWith("An ")))
                if (MonZh.TryGetValue(s.Substring(s.IndexOf(' ') + 1), out z)) return z;
            // The prefix checks are case-sensitive, while the table lookup ignores case. For
            // example "The Reaper" becomes "Reaper" and then "死神".
            if (s.Length > 4 && s.StartsWith("The ")
                && MonZh.TryGetValue(s.Substring(4), out z)) return z;
            // A name that still has no match is shown in English, trimmed.
            return s;
        }

        // ======== Level name: follow the display language on screen ========
        //
        // The game's Chinese and English localization tables are paired by their
        // LEVEL.NAME.xx keys into a two-way table, so a level name is translated
        // either way at the point it is drawn. Unmapped names stay as given.
        static Dictionary<string, string> _lvlMap;
        /// <summary>
        /// This makes the build run at most once. If it fails or the files are missing, the map
        /// keeps whatever it got and is never rebuilt.
        /// </summary>
        static bool _lvlTried;

        /// <summary>
        /// Only ideographs in U+3400..U+9FFF count. A name made only of Latin letters, digits or
        /// kana is treated as non-Chinese.
        /// </summary>
        static bool HasCjk(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c >= 0x3400 && c <= 0x9FFF) return true;
            }
            return false;
        }

        /// <summary>
        /// Stores a pair in both directions, with the Chinese side as key `a`. For example ("Shop",
        /// "商店") is swapped and yields 商店→Shop and Shop→商店.
        /// </summary>
        static void AddLvlPair(Dictionary<string, string> m, string a, string b)
        {
            if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b)) return;
            a = a.Trim(); b = b.Trim();
            if (a.Length == 0 || b.Length == 0 || a == b) return;
            // A pair is dropped when both sides or neither side has CJK characters.
            if (!HasCjk(a) || HasCjk(b))
            {
                // not obviously a zh/en pair
                if (HasCjk(b) && !HasCjk(a)) { string t = a; a = b; b = t; } // fix order
                else return;
            }
            // An existing mapping is never overwritten, so a name shared by two levels keeps its
            // first partner.
            if (!m.ContainsKey(a)) m[a] = b;     // first wins
            if (!m.ContainsKey(b)) m[b] = a;     // both directions
        }

        /// <summary>
        /// A missing file or any read error leaves `into` unchanged. The whole file is read before
        /// anything is added.
        /// </summary>
        static void ReadLvlTsv(string path, Dictionary<string, string> into)
        {
            try
            {
                if (!File.Exists(path)) return;
                foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                {
                    int tab = line.IndexOf('\t');
                    // Lines with no tab, or with an empty key before the tab, are skipped.
                    if (tab <= 0) continue;
                    string k = line.Substring(0, tab).Trim();
                    if (!k.StartsWith("LEVEL.NAME.", StringComparison.Ordinal)) continue;
                    string v = line.Substring(tab + 1).Trim();
                    if (v.Length == 0) continue;
                    // A repeated key keeps its last value.
                    into[k] = v;
                }
            }
            catch { }
        }

        static void BuildLvlMap()
        {
            var refined = new Dictionary<string, string>(StringComparer.Ordinal);
            // Seeded before the tables so this pair beats any table entry for 商店 or Shop.
            AddLvlPair(refined, "商店", "Shop");

            var zh = new Dictionary<string, string>(StringComparer.Ordinal);
            var en = new Dictionary<string, string>(StringComparer.Ordinal);
            try
            {
                // Chinese names come from the root Menu.tsv and English names from
                // Default/Menu.tsv.
                string lf = Application.streamingAssetsPath + "/Localizations/";
                ReadLvlTsv(lf + "Menu.tsv", zh);
                ReadLvlTsv(lf + "Default/Menu.tsv", en);
            }
            catch { }
            // keyed by the same LEVEL.NAME.xx on both sides; pair them by key
            foreach (var kv in zh)
            {
                string ev;
                // A key found in only one table yields no pair.
                if (en.TryGetValue(kv.Key, out ev)) AddLvlPair(refined, kv.Value, ev);
            }
            _lvlMap = refined;
            Plugin.LogInfo("lang: lvl map n=" + refined.Count);
        }

        // Untranslatable names come back trimmed.
        public static string Lvl(string s)
        {
            // A null or empty name is returned as given, not trimmed.
            if (string.IsNullOrEmpty(s)) return s;
            // The map is built lazily on first use. _lvlTried keeps a failed build from repeating
            // on every call.
            if (_lvlMap == null && !_lvlTried)
            {
                _lvlTried = true;
                try { BuildLvlMap(); }
                catch (Exception ex)
                {
                    Plugin.LogWarn("lang lvl: " + ex.Message);
                    // After a failure every lookup misses, so names pass through trimmed.
                    _lvlMap = new Dictionary<string, string>(StringComparer.Ordinal);
                }
            }
            string t = s.Trim();
            bool hasCjk = HasCjk(t);
            string o;
            // Translates only when the name is in the other language from the display. With
            // English on, "商店" gives "Shop", while "Shop" stays "Shop".
            if (En == hasCjk && _lvlMap != null && _lvlMap.TryGetValue(t, out o)) return o;
            return t;
        }

        // ======== row table: { id, zh section, en section, zh name, en name, zh desc, en desc } ========
        public static readonly string[][] T = new string[][] {
            new[] { "show",    "1.显示", "1. Display",
                "显示HUD", "Show HUD",
                "总开关（按快捷键也能即时切换）",
                "Master switch. The hotkey toggles it as well." },
            new[] { "key",     "1.显示", "1. Display",
                "显隐快捷键", "Toggle hotkey",
                "按一下隐藏，再按一下显示",
                "Tap once to hide, tap again to show." },
            new[] { "x",       "1.显示", "1. Display",
                "横向位置(像素)", "X position (px)",
                "距屏幕左边的距离；按住左Ctrl+方向键可现场拖动",
                "Distance from the left edge. Hold LeftCtrl + arrow keys to drag in game." },
            new[] { "y",       "1.显示", "1. Display",
                "纵向位置(像素)", "Y position (px)",
                "距屏幕上边的距离", "Distance from the top edge." },
            new[] { "scale",   "1.显示", "1. Display",
                "字号缩放", "Text scale",
                "整体字号倍率，0.6 ~ 2.5",
                "Overall text scale, 0.6 to 2.5." },
            new[] { "font",    "1.显示", "1. Display",
                "字号像素-0自动", "Font size px - 0 auto",
                "0 表示按屏幕高度自动计算",
                "0 means computed automatically from screen height." },
            new[] { "bg",      "1.显示", "1. Display",
                "背景不透明度", "Background opacity",
                "0 = 完全透明（默认），1 = 纯黑底",
                "0 = fully transparent (default), 1 = solid black." },
            new[] { "lvname",  "2.内容", "2. Content",
                "显示关卡名", "Show level name",
                "例如 豪宅 / 商店", "For example Manor / Shop." },
            new[] { "lvno",    "2.内容", "2. Content",
                "显示关卡数", "Show level count",
                "例如 第 3 关 / 共 8 关", "For example Level 3 of 8." },
            new[] { "team",    "2.内容", "2. Content",
                "显示队伍", "Show team",
                "队友名字与状态", "Teammate names and status." },
            new[] { "hp",      "2.内容", "2. Content",
                "显示血量", "Show HP",
                "队友当前血量 / 上限",
                "Teammate current / max HP." },
            new[] { "dist",    "2.内容", "2. Content",
                "显示距离", "Show distance",
                "队友离你多少米",
                "Distance to each teammate in meters." },
            new[] { "mon",     "2.内容", "2. Content",
                "显示怪物列表", "Show enemy list",
                "红字：怪物名 + 距离，死掉的显示复活倒计时",
                "Red lines: enemy name + distance. Dead ones show a respawn countdown." },
            new[] { "val",     "2.内容", "2. Content",
                "显示剩余价值", "Show value left",
                "本局场上还没被拿走的贵重物品总价",
                "Total dollar value of valuables still lying around this run." },
        };
    }
}
