// Does the loader's and the game's part for the tests: loads the plug-in on a GameObject, builds
// the scene, presses keys, runs Update and OnGUI and reads what the GUI stand-in drew.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DaldaLia;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DaldaLia.Tests
{
    internal static class Host
    {
        public static readonly string Cfg = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", Plugin.Guid + ".cfg");
        // The run's first load, the only one in which the language entry is bound, with its config
        // file and console right after it.
        public static readonly Plugin First;
        public static readonly string FirstFile, FirstLog;
        public static GameObject Go;

        static Host()
        {
            // The game's name tables, in place before the first name is translated.
            string loc = Path.Combine(Directory.GetCurrentDirectory(), "StreamingAssets", "Localizations");
            Directory.CreateDirectory(Path.Combine(loc, "Default"));
            File.WriteAllText(Path.Combine(loc, "Menu.tsv"), "LEVEL.NAME.MANSION\t庄园\nLEVEL.NAME.ACADEMY\t学院\n");
            File.WriteAllText(Path.Combine(loc, "Default", "Menu.tsv"), "LEVEL.NAME.MANSION\tHeadman Manor\nLEVEL.NAME.ACADEMY\tSwiftbroom Academy\n");
            File.WriteAllText(Path.Combine(loc, "HUD.tsv"), "ENEMY.SLOW_WALKER\t跋涉巨人\n");
            File.WriteAllText(Path.Combine(loc, "Default", "HUD.tsv"), "ENEMY.SLOW_WALKER\tTrudge Giant\n");
            Application.streamingAssetsPath = Path.Combine(Directory.GetCurrentDirectory(), "StreamingAssets");

            var log = new StringWriter();
            var stdout = System.Console.Out;
            System.Console.SetOut(log);
            // A file from an older version, with a title since renamed.
            First = Start("[1.显示]\n字号像素 = 0\n");
            System.Console.SetOut(stdout);
            FirstLog = log.ToString();
            FirstFile = File.ReadAllText(Cfg);
        }

        // Empties the scene, writes the config file (none: a fresh one) and loads the plug-in.
        public static Plugin Start(string cfg = null)
        {
            foreach (var go in Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                Object.Destroy(go);
            RunManager.instance = null;
            Directory.CreateDirectory(Path.GetDirectoryName(Cfg));
            if (cfg == null) File.Delete(Cfg);
            else File.WriteAllText(Cfg, cfg);
            Go = new GameObject();
            return Go.AddComponent<Plugin>();
        }

        // Moves the clock on, runs one frame with these keys down and returns the drawn lines,
        // without their black outline copies.
        public static string[] Frame(float seconds = 2f, params KeyCode[] keys)
        {
            Time.unscaledTime += seconds;
            Input.Held.UnionWith(keys);
            Input.Down.UnionWith(keys);
            Go.SendMessage("Update");
            Input.Held.Clear();
            Input.Down.Clear();
            GUI.Frame.Clear();
            Go.SendMessage("OnGUI");
            return Labels().Select(d => d.Text).ToArray();
        }

        public static IEnumerable<GUI.Drawn> Labels()
        {
            return GUI.Frame.Where(d => d.Text != null && d.Color.r + d.Color.g + d.Color.b > 0f);
        }

        public static T Add<T>(float x = 0f, float y = 0f, float z = 0f) where T : Component, new()
        {
            var go = new GameObject();
            go.transform.position = new Vector3(x, y, z);
            return go.AddComponent<T>();
        }

        public static PlayerAvatar Player(string name, float x, float z, int health, bool local = false, float y = 0f)
        {
            var p = Add<PlayerAvatar>(x, y, z);
            p.playerName = name;
            p.isLocal = local;
            p.playerHealth = new PlayerHealth { health = health, maxHealth = 100 };
            return p;
        }

        public static EnemyParent Enemy(string name, float x, float z, bool spawned = true)
        {
            var e = Add<EnemyParent>(x, 0f, z);
            e.enemyName = name;
            e.Spawned = spawned;
            return e;
        }

        public static RunManager Run(string level, int completed = 2)
        {
            RunManager.instance = Add<RunManager>();
            RunManager.instance.levelsCompleted = completed;
            RunManager.instance.levelCurrent = new Level { NarrativeName = level };
            return RunManager.instance;
        }
    }
}
