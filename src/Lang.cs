/*
 * Translates live level and enemy names between Chinese and English, and holds a bilingual text
 * table for config entries. The first Tr call runs BuildMaps once. It fills a two-way value map,
 * first from Fallback and then from the game's localization TSV files, plus a map from table keys
 * to [chinese, english]. Tr returns a string unchanged when HasCjk's answer differs from
 * IsEnglish. Otherwise it tries an exact lookup, which ignores case, and then a lookup by
 * normalized key. Row serves TranslationTable lines to the config code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace DaldaLia
{
    internal static partial class Lang
    {
        private static Dictionary<string, string> _pairs;      // zh value <-> en value
        private static Dictionary<string, string[]> _byKey;    // key -> [chinese, english]
        /// <summary>
        /// Set before BuildMaps runs, so the maps are built only once per process, even if the
        /// build produced nothing.
        /// </summary>
        private static bool _tried;

        /// <summary>
        /// Only the exact value "English" selects English. A null Cur, or any other value, means
        /// Chinese.
        /// </summary>
        public static bool IsEnglish { get { return Cur != null && Cur.Value == "English"; } }
        public static string Pick(string zh, string en) { return IsEnglish ? en : zh; }

        // Key form: uppercase, with every non-alphanumeric character as an underscore.
        private static string Norm(string s)
        {
            // Example: " Service Station " becomes "SERVICE_STATION". _byKey stores TSV keys as
            // they were read, so this form only matches a key already written that way.
            StringBuilder sb = new StringBuilder(s.Length);
            string t = s.Trim();
            for (int i = 0; i < t.Length; i++)
            {
                char ch = t[i];
                sb.Append(char.IsLetterOrDigit(ch) ? char.ToUpperInvariant(ch) : '_');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Stores both directions, and later pairs overwrite earlier ones. Because _pairs ignores
        /// case, "pony" and "Pony" share one entry. Fallback pairs pass a null key, so only TSV
        /// pairs reach _byKey.
        /// </summary>
        private static void AddPair(string a, string b, string key)
        {
            if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b)) return;
            a = a.Trim(); b = b.Trim();
            if (a.Length == 0 || b.Length == 0 || a == b) return;
            if (HasCjk(a) == HasCjk(b)) return;           // both Chinese or both English: nothing to map
            string zh = HasCjk(a) ? a : b, en = HasCjk(a) ? b : a;
            _pairs[zh] = en; _pairs[en] = zh;
            if (key != null) _byKey[key] = new[] { zh, en };
        }

        // key<TAB>value for lines starting with the prefix; the prefix is stripped from the key.
        private static Dictionary<string, string> ReadTsv(string path, string prefix)
        {
            Dictionary<string, string> d = new Dictionary<string, string>(StringComparer.Ordinal);
            try
            {
                if (!File.Exists(path)) return d;
                string[] lines = File.ReadAllLines(path, Encoding.UTF8);
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i];
                    int tab = line.IndexOf('\t');
                    if (tab <= 0) continue;
                    if (!line.StartsWith(prefix, StringComparison.Ordinal)) continue;
                    string val = line.Substring(tab + 1).Trim();
                    if (val.Length == 0) continue;
                    d[line.Substring(prefix.Length, tab - prefix.Length).Trim()] = val;
                }
            }
            catch { }
            return d;
        }

        /// <summary>
        /// Fallback goes in first, so a TSV pair with the same text replaces it. For each file, the
        /// copy directly under Localizations supplies one side and the copy under Default supplies
        /// the other. Only keys found in both files become pairs, and AddPair decides which side is
        /// Chinese. One exception stops the remaining files and is only logged.
        /// </summary>
        private static void BuildMaps()
        {
            _pairs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _byKey = new Dictionary<string, string[]>(StringComparer.Ordinal);

            foreach (string[] p in Fallback) AddPair(p[0], p[1], null);

            try
            {
                string root = Application.streamingAssetsPath + "/Localizations/";
                string[][] files = {
                    new[] { "Menu.tsv", "LEVEL.NAME." },      // level names
                    new[] { "HUD.tsv", "ENEMY." },            // enemy names
                };
                for (int f = 0; f < files.Length; f++)
                {
                    Dictionary<string, string> zh = ReadTsv(root + files[f][0], files[f][1]);
                    Dictionary<string, string> en = ReadTsv(root + "Default/" + files[f][0], files[f][1]);
                    foreach (KeyValuePair<string, string> kv in zh)
                    {
                        string v;
                        if (en.TryGetValue(kv.Key, out v)) AddPair(kv.Value, v, kv.Key);
                    }
                }
            }
            catch (Exception e) { Plugin.LogWarn("lang tables: " + e.Message); }

            Plugin.LogInfo("lang: names n=" + _pairs.Count + " keys n=" + _byKey.Count);
        }

        /// <summary>
        /// Example in English mode: "轰鸣者" contains CJK, so the lookup runs and returns "Banger",
        /// while "Banger" comes straight back. The result is always trimmed.
        /// </summary>
        private static string Tr(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            if (!_tried) { _tried = true; BuildMaps(); }
            string t = s.Trim();
            if (HasCjk(t) != IsEnglish) return t;         // already in the target language
            string hit;
            if (_pairs.TryGetValue(t, out hit)) return hit;
            string[] row;
            if (_byKey.TryGetValue(Norm(t), out row)) return IsEnglish ? row[1] : row[0];
            return t;                                     // no translation: keep the live string
        }

        public static string TranslateLevel(string s) { return Tr(s); }

        // Monster display names: try the whole name, then the name without a leading article.
        public static string TranslateMonster(string name)
        {
            // Null or empty names show as "?".
            if (string.IsNullOrEmpty(name)) return "?";
            string n = name.Trim();
            string hit = Tr(n);
            if (hit != n) return hit;                     // a real translation
            if (n.StartsWith("A ", StringComparison.Ordinal) || n.StartsWith("An ", StringComparison.Ordinal))
                return Tr(n.Substring(n.IndexOf(' ') + 1));
            if (n.StartsWith("The ", StringComparison.Ordinal)) return Tr(n.Substring(4));
            return n;
        }

        /// <summary>
        /// Linear search on the first column with exact, case-sensitive comparison. Returns null
        /// when no row matches.
        /// </summary>
        public static string[] Row(string id)
        {
            for (int i = 0; i < TranslationTable.Length; i++)
                if (TranslationTable[i][0] == id) return TranslationTable[i];
            return null;
        }

        /// <summary>
        /// Seed pairs loaded before the TSV files, so they only remain where no TSV pair has the
        /// same text.
        /// </summary>
        private static readonly string[][] Fallback = {
            new[]{"Animal","野兽"},
            new[]{"Banger","轰鸣者"},
            new[]{"Clown","小丑"},
            new[]{"Birthday Boy","庆生小子"},
            new[]{"Cleanup Crew","投弹者"},
            new[]{"Bowtie","领结客"},
            new[]{"Peeper","窥视者"},
            new[]{"Apex Predator","顶级掠食者"},
            new[]{"Elsa","可爱小狗"},
            new[]{"Mentalist","念能者"},
            new[]{"Gnome","地精"},
            new[]{"Headman","大头"},
            new[]{"Headgrab","猎头者"},
            new[]{"Heart Hugger","抱心者"},
            new[]{"Hidden","隐匿者"},
            new[]{"Huntsman","猎人"},
            new[]{"Oogly","怪脸仔"},
            new[]{"Robe","长袍"},
            new[]{"Reaper","死神"},
            new[]{"Loom","老奶"},
            new[]{"Spewer","喷吐怪"},
            new[]{"Trudge","跋涉者"},
            new[]{"Gambit","赌徒"},
            new[]{"Shadow Child","影童"},
            new[]{"Tick","蜱虫"},
            new[]{"Bella","贝拉"},
            new[]{"Chef","主厨"},
            new[]{"Upscream","尖啸者"},
            new[]{"Rugrat","顽童"},
            new[]{"Snatcher","波尼"},
            new[]{"Pony","波尼"},                     // after Snatcher, so 波尼 reads back as Pony
            new[]{"Shop","商店"},
        };

        // [key, zh cat, en cat, zh item, en item, zh desc, en desc]
        public static readonly string[][] TranslationTable = {
            new[]{"show","1.显示","1. Display","显示HUD","Show HUD","总开关（按快捷键也能即时切换）","Master switch. The hotkey toggles it as well."},
            new[]{"key","1.显示","1. Display","显隐快捷键","Toggle hotkey","按一下隐藏，再按一下显示","Tap once to hide, tap again to show."},
            new[]{"x","1.显示","1. Display","横向位置(像素)","X position (px)","距屏幕左边的距离；按住左Ctrl+方向键可现场拖动","Distance from the left edge. Hold LeftCtrl + arrow keys to drag in game."},
            new[]{"y","1.显示","1. Display","纵向位置(像素)","Y position (px)","距屏幕上边的距离","Distance from the top edge."},
            new[]{"scale","1.显示","1. Display","字号缩放","Text scale","整体字号倍率，0.6 ~ 2.5","Overall text scale, 0.6 to 2.5."},
            new[]{"font","1.显示","1. Display","字号像素-0自动","Font size px - 0 auto","0 表示按屏幕高度自动计算","0 means computed automatically from screen height."},
            new[]{"bg","1.显示","1. Display","背景不透明度","Background opacity","0 = 完全透明（默认），1 = 纯黑底","0 = fully transparent (default), 1 = solid black."},
            new[]{"lvname","2.内容","2. Content","显示关卡名","Show level name","例如 海德曼庄园 / 服务站","For example Headman Manor / Service Station."},
            new[]{"lvno","2.内容","2. Content","显示关卡数","Show level count","例如 第 3 关","For example Level 3."},
            new[]{"team","2.内容","2. Content","显示队伍","Show team","队友名字与状态","Teammate names and status."},
            new[]{"hp","2.内容","2. Content","显示血量","Show HP","队友当前血量 / 上限","Teammate current / max HP."},
            new[]{"dist","2.内容","2. Content","显示距离","Show distance","队友离你多少米","Distance to each teammate in meters."},
            new[]{"mon","2.内容","2. Content","显示怪物列表","Show enemy list","红字：怪物名 + 距离，死掉的显示复活倒计时","Red lines: enemy name + distance. Dead ones show a respawn countdown."},
            new[]{"val","2.内容","2. Content","显示剩余价值","Show value left","本局场上还没被拿走的贵重物品总价","Total dollar value of valuables still lying around this run."},
        };
    }
}
