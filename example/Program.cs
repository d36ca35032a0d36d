// Does the host's part, as the game and its mod loader would: fills the scene, loads the plug-in,
// runs a few frames with keys pressed and a language switch, prints each frame's overlay, and
// destroys the plug-in as the game does on quit.
using System;
using System.IO;
using System.Linq;
using DaldaLia;
using REPOConfig;
using UnityEngine;
using UnityEngine.Localization;

string cfg = Path.Combine("BepInEx", "config", Plugin.Guid + ".cfg");
if (File.Exists(cfg)) File.Delete(cfg);   // every run starts as a fresh install

T Add<T>(float x, float y, float z) where T : Component, new()
{
    var go = new GameObject();
    go.transform.position = new Vector3(x, y, z);
    return go.AddComponent<T>();
}
PlayerAvatar Player(string name, float x, float y, float z, int health)
{
    var p = Add<PlayerAvatar>(x, y, z);
    p.playerName = name;
    p.playerHealth = new PlayerHealth { health = health, maxHealth = 100 };
    return p;
}
EnemyParent Enemy(string name, float x, float z, bool spawned)
{
    var e = Add<EnemyParent>(x, 0f, z);
    e.enemyName = name;
    e.Spawned = spawned;
    return e;
}

RunManager.instance = Add<RunManager>(0f, 0f, 0f);
RunManager.instance.levelsCompleted = 2;
RunManager.instance.levelCurrent = new Level { NarrativeNameLocalized = new LocalizedString { Text = "Headman Manor" } };
Player("Dalda", 0f, 0f, 0f, 100).isLocal = true;
Player("Lia", 12f, 3f, 5f, 35);
Player("Bran", 40f, 0f, 0f, 0);
Enemy("Clown", 8f, 6f, true);
Enemy("The Reaper", 0f, 25f, true);
EnemyParent gone = Enemy("Apex Predator", 30f, 40f, false);
gone.DespawnedTimeMin = 40f;
gone.DespawnedTimer = 41f;
foreach (float value in new[] { 1200f, 800.5f, 0f })
    Add<ValuableObject>(5f, 0f, 5f).dollarValueCurrent = value;

var host = new GameObject();
Plugin plugin = host.AddComponent<Plugin>();

void Frame(string what, params KeyCode[] keys)
{
    Time.unscaledTime += 1f;
    gone.DespawnedTimer -= 1f;   // the game counts the despawned enemy down
    Input.Held.UnionWith(keys);
    Input.Down.UnionWith(keys);
    host.SendMessage("Update");
    Input.Held.Clear();
    Input.Down.Clear();
    GUI.Frame.Clear();
    host.SendMessage("OnGUI");
    Console.WriteLine("-- t=" + Time.unscaledTime + "s  " + what);
    foreach (var d in GUI.Frame.Where(d => d.Text != null && d.Color.r + d.Color.g + d.Color.b > 0f))
        Console.WriteLine("   (" + d.Rect.x + "," + d.Rect.y + ")  " + d.Text);
}

Frame("first frame");
Frame("F2: hidden", KeyCode.F2);
Frame("F2: shown", KeyCode.F2);
Frame("Ctrl+Right", KeyCode.LeftControl, KeyCode.RightArrow);
// The config menu sets the language entry while its popup is open.
ConfigMenu.hasPopupMenuOpened = true;
plugin.Config.Bind("0.Language", "Language", "中文").Value = "English";
Frame("Language = English");
UnityEngine.Object.Destroy(host);
Console.WriteLine("-- quit; saved: " + File.ReadLines(cfg).First(l => l.StartsWith("X position")));
