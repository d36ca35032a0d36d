/*
 * Polls the scene for players, valuables and enemies, and keeps the results in static lists that
 * the HUD reads. Tick runs at most once per 0.5 s of unscaled time. Scan, Identify and BuildRows
 * run in that order because each one uses the output of the step before. ScanWorld adds its own 1
 * s throttle, so it runs on roughly every second pass. The lists are cleared and refilled in
 * place. Level data is refreshed lazily when it is requested. Respawn countdowns keep per-enemy
 * state in three dictionaries keyed by instance id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DaldaLia
{
    internal static class WorldScanner
    {
        public static readonly List<PlayerAvatar> Players = new List<PlayerAvatar>();
        public static readonly List<Row> Rows = new List<Row>();
        public static readonly List<MonsterRow> Mons = new List<MonsterRow>();
        public static PlayerAvatar Local;
        public static float RemainValue;
        public static int RemainCount;

        /// <summary>
        /// Starting at -99 makes the first call pass its throttle at once, because unscaledTime is
        /// never negative.
        /// </summary>
        private static float _scanT = -99f;
        private static float _worldT = -99f;
        private static float _lvlT = -99f;
        private static string _lvlName = "";
        private static int _lvlNo = -1;

        // When a dead monster was first seen, by instance id.
        private static readonly Dictionary<int, float> _goneAt = new Dictionary<int, float>();
        /// <summary>
        /// The last DespawnedTimer value seen for each enemy, used to tell which way the timer is
        /// moving.
        /// </summary>
        private static readonly Dictionary<int, float> _timerPrev = new Dictionary<int, float>();
        private static readonly Dictionary<int, int> _timerDir = new Dictionary<int, int>();   // 0 not seen, 1 counting down, 2 counting up

        public static void Tick()
        {
            if (Time.unscaledTime - _scanT < 0.5f) return;
            _scanT = Time.unscaledTime;
            Scan();
            Identify();
            BuildRows();
            ScanWorld();
        }

        private static void Scan()
        {
            Players.Clear();
            try
            {
                // Inactive avatars are included, so players who are disabled stay listed, and
                // IsDead reports them as dead.
                PlayerAvatar[] all = Object.FindObjectsByType<PlayerAvatar>(FindObjectsInactive.Include, FindObjectsSortMode.None);
                if (all == null) return;
                for (int i = 0; i < all.Length; i++)
                    if (all[i] != null) Players.Add(all[i]);
            }
            catch { }
        }

        /// <summary>
        /// Keeps a living cached Local. Otherwise it takes the first avatar with isLocal set and
        /// falls back to PlayerAvatar.instance, so Local can still end up null.
        /// </summary>
        private static void Identify()
        {
            if (Local != null && Local.gameObject != null) return;   // cache is Unity-aware null
            Local = null;
            for (int i = 0; i < Players.Count; i++)
            {
                PlayerAvatar p = Players[i];
                if (p == null) continue;
                if (p.isLocal) { Local = p; return; }
            }
            try { if (PlayerAvatar.instance != null) Local = PlayerAvatar.instance; } catch { }
        }

        private static string PlayerName(PlayerAvatar p, int idx)
        {
            string nick = p.playerName;
            if (!string.IsNullOrWhiteSpace(nick)) return nick.Trim();
            // A fallback label numbered from 1: idx 2 gives a suffix of 3.
            return "玩家" + (idx + 1);
        }

        private static bool IsDead(PlayerAvatar p)
        {
            // An inactive avatar counts as dead before its flags are checked.
            if (!p.gameObject.activeInHierarchy) return true;
            return p.deadSet || (p.playerHealth != null && p.playerHealth.health <= 0);
        }

        /// <summary>
        /// Falls back to the main camera position, then to the origin, when there is no active
        /// local avatar.
        /// </summary>
        private static Vector3 LocalPos()
        {
            if (Local != null && Local.gameObject.activeInHierarchy) return Local.transform.position;
            Camera cam = Camera.main;
            if (cam != null) return cam.transform.position;
            return Vector3.zero;
        }

        private static float FlatDist(Vector3 a, Vector3 b)
        {
            // Example: (3, 10, 4) against (0, 0, 0) gives 5, because the 10 is ignored.
            Vector3 d = a - b;
            d.y = 0f;                                                        // height proper is multi-floor noise
            return d.magnitude;
        }

        private static void BuildRows()
        {
            Rows.Clear();
            Vector3 localPos = LocalPos();
            for (int i = 0; i < Players.Count; i++)
            {
                PlayerAvatar p = Players[i];
                if (p == null) continue;
                PlayerHealth h = p.playerHealth;
                Rows.Add(new Row
                {
                    Name = PlayerName(p, i),
                    IsMe = p == Local,
                    Dead = IsDead(p),
                    Hp = h != null ? h.health : 0,
                    MaxHp = (h != null && h.maxHealth > 0) ? h.maxHealth : 100,
                    Dist = FlatDist(p.transform.position, localPos),
                });
            }
            // The local player sorts first, and the rest follow by distance with the nearest
            // first.
            Rows.Sort((a, b) => a.IsMe != b.IsMe ? (a.IsMe ? -1 : 1) : a.Dist.CompareTo(b.Dist));
        }

        // Remaining value is tallied from the valuables still present in the level.
        private static void ScanWorld()
        {
            float now = Time.unscaledTime;
            if (now - _worldT < 1f) return;
            _worldT = now;
            Vector3 localPos = LocalPos();
            float value = 0f;
            int count = 0;
            try
            {
                // Inactive valuables are skipped.
                ValuableObject[] vs = Object.FindObjectsByType<ValuableObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
                for (int i = 0; i < vs.Length; i++)
                {
                    ValuableObject v = vs[i];
                    if (v == null) continue;
                    // Current is the item's live value; fall back to Original while Current is not set.
                    float val = v.dollarValueCurrent > 0f ? v.dollarValueCurrent : v.dollarValueOriginal;
                    // Items with no positive value count toward neither the total nor the count.
                    // If an exception occurs, the partial sums are still published below.
                    if (val <= 0f) continue;
                    value += val;
                    count++;
                }
            }
            catch { }
            RemainValue = value;
            RemainCount = count;

            Mons.Clear();
            try
            {
                EnemyParent[] es = Object.FindObjectsByType<EnemyParent>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
                for (int i = 0; i < es.Length; i++)
                {
                    EnemyParent e = es[i];
                    if (e == null) continue;
                    Vector3 pos = e.transform.position;
                    // Uses the enemy's center transform when there is one, otherwise its parent's
                    // position.
                    if (e.Enemy != null && e.Enemy.CenterTransform != null) pos = e.Enemy.CenterTransform.position;
                    MonsterRow m = new MonsterRow
                    {
                        Name = string.IsNullOrWhiteSpace(e.enemyName) ? "?" : e.enemyName.Trim(),
                        Alive = e.Spawned,
                        Dist = FlatDist(pos, localPos),
                    };
                    // Living enemies clear their timer state and get 0. Dead enemies get an
                    // estimate of the time until they respawn.
                    m.Respawn = m.Alive ? Forget(e) : RespawnIn(e, now);
                    Mons.Add(m);
                }
            }
            catch { }
            // Living enemies come first and dead ones after, each group ordered nearest first.
            Mons.Sort((a, b) => a.Alive != b.Alive ? (a.Alive ? -1 : 1) : a.Dist.CompareTo(b.Dist));
        }

        /// <summary>
        /// Resets the enemy's history, so a later death starts a fresh estimate. Returns 0 so
        /// living rows carry no countdown.
        /// </summary>
        private static float Forget(EnemyParent ep)
        {
            int id = ep.GetInstanceID();
            _goneAt.Remove(id);
            _timerPrev.Remove(id);
            _timerDir.Remove(id);
            return 0f;
        }

        private static float RespawnIn(EnemyParent ep, float now)
        {
            int id = ep.GetInstanceID();
            // The first pass that sees the enemy dead records the current time as the moment it
            // died.
            if (!_goneAt.TryGetValue(id, out float since)) { since = now; _goneAt[id] = now; }
            float timer = ep.DespawnedTimer;
            // Without a positive DespawnedTimeMin, the length of the death is assumed to be 30 s.
            float total = ep.DespawnedTimeMin > 0f ? ep.DespawnedTimeMin : 30f;

            // Watch which way the timer moves between passes.
            _timerDir.TryGetValue(id, out int dir);
            // A direction is only set when both readings are positive and differ by more than
            // 0.001. It is stored, so it holds until Forget clears it.
            if (_timerPrev.TryGetValue(id, out float prev) && timer > 0f && prev > 0f)
            {
                if (timer < prev - 0.001f) dir = 1;
                else if (timer > prev + 0.001f) dir = 2;
            }
            _timerPrev[id] = timer;
            _timerDir[id] = dir;

            float remain;
            // Example with total 30: a first reading of 20 leaves dir at 0, so the result is 30
            // minus the seconds since it was first seen. A next reading of 19 sets dir to 1 and
            // gives 19. A rise from 5 to 6 sets dir to 2 and gives 24. Results below zero become
            // 0.
            if (dir == 2) remain = total - timer;            // going up - how long since it died
            else if (dir == 1) remain = timer;               // going down - the game's own countdown
            else remain = total - (now - since);             // never watched it move
            return remain > 0f ? remain : 0f;
        }

        public static string LevelName()
        {
            RefreshLevel();
            return _lvlName;
        }

        /// <summary>
        /// Returns -1 when there is no RunManager, or when the lookup failed.
        /// </summary>
        public static int LevelNo()
        {
            RefreshLevel();
            return _lvlNo;
        }

        private static void RefreshLevel()
        {
            if (Time.unscaledTime - _lvlT < 1f) return;
            _lvlT = Time.unscaledTime;
            // Reset before the lookup, so any failure leaves an empty name and -1.
            _lvlName = "";
            _lvlNo = -1;
            try
            {
                RunManager rm = RunManager.instance;
                if (rm == null) return;
                // levelsCompleted counts finished levels, so the current level is that count plus
                // 1.
                _lvlNo = rm.levelsCompleted + 1;
                Level lvl = rm.levelCurrent;
                if (lvl != null)
                {
                    // Prefers the localized name and falls back to NarrativeName when that is
                    // missing or empty.
                    string s = lvl.NarrativeNameLocalized != null ? lvl.NarrativeNameLocalized.GetLocalizedString() : null;
                    if (string.IsNullOrEmpty(s)) s = lvl.NarrativeName;
                    _lvlName = s ?? "";
                }
                // A shop level with no name gets a fixed label, which Lang's Fallback also pairs.
                if (rm.levelIsShop && _lvlName.Length == 0) _lvlName = "商店";
            }
            catch { }
        }

        /// <summary>
        /// One player line from the latest pass. Hp and MaxHp come straight from the health
        /// component.
        /// </summary>
        public class Row
        {
            public string Name = "?";
            public bool Dead, IsMe;
            public int Hp, MaxHp;
            public float Dist;
        }

        /// <summary>
        /// One enemy line. Respawn is 0 for living enemies and the estimated seconds left for dead
        /// ones.
        /// </summary>
        public class MonsterRow
        {
            public string Name = "?";
            public bool Alive;
            public float Dist, Respawn;
        }
    }
}
