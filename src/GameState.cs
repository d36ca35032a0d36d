/*
 * Polls the scene for player avatars, enemies and valuables, and caches the results in static
 * lists and totals that the HUD reads. Tick is throttled to twice a second and runs Scan,
 * Identify, BuildRows and ScanWorld in that order. The avatar list feeds local-player detection,
 * which decides which row is "me" and where distances are measured from. ScanWorld and the level
 * getters throttle themselves again to once a second. Game fields are read by name through
 * ReflectionHelper, and most exceptions are swallowed, so a missing field leaves default values
 * instead of stopping the HUD.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace DaldaLia
{
    internal static class GameState
    {
        /// <summary>
        /// Rebuilt from scratch on every scan and includes inactive avatars; only non-null entries
        /// are kept.
        /// </summary>
        public static readonly List<PlayerAvatar> Players = new List<PlayerAvatar>();
        public static readonly List<Row> Rows = new List<Row>();
        public static readonly List<MonsterEntry> Mons = new List<MonsterEntry>();
        /// <summary>
        /// Kept across scans by Identify and only searched again once the held avatar is gone.
        /// </summary>
        public static PlayerAvatar Local;

        // 世界统计（按 1 秒刷新，避免每帧扫）
        private static float _worldT = -99f;
        public static float RemainValue;     // 关内剩余价值（美元）：场景内 ValuableObject 的 dollarValueCurrent 之和
        public static int RemainCount;
        // 怪物复活倒计时：靠这只怪的 DespawnedTimer 走向来判断，不依赖任何枚举类型
        private static readonly Dictionary<int, float> _goneAt = new Dictionary<int, float>(); // 刚消失时的本机时刻
        /// <summary>
        /// The three respawn dictionaries are keyed by the EnemyParent's Unity instance ID, and all
        /// three entries are dropped as soon as that enemy is seen spawned again.
        /// </summary>
        private static readonly Dictionary<int, float> _fieldPrev = new Dictionary<int, float>(); // 上次看到的原始计时器
        private static readonly Dictionary<int, int> _fieldDir = new Dictionary<int, int>();      // 1=在下降 2=在上涨 0=未定

        /// <summary>
        /// One team line for the HUD, filled by BuildRows from a PlayerAvatar.
        /// </summary>
        public class Row
        {
            public string Name = "?";
            public string SteamId = "";
            public bool IsMe;
            public bool Dead;
            public int Health;
            public int MaxHp;
            public float Dist;
            /// <summary>
            /// Set to the same horizontal distance as Dist; when the distance calculation throws,
            /// both stay 0.
            /// </summary>
            public float RawDist;
        }

        private static float _scanT = -99f;
        private static string _sid = ""; // 用 Steam ID 认本机 —— 游戏里 PlayerAvatar 引用不固定

        // 关卡信息（按 1 秒刷新）
        private static float _lvlT = -99f;
        private static string _lvlName = "";
        private static int _lvlNo = -1;
        private static int _lvlMax = -1;
        private static bool _shop;

        /// <summary>
        /// Called repeatedly and does work at most every 0.5 s of unscaled time, so pausing or slow
        /// motion does not stall the refresh.
        /// </summary>
        public static void Tick()
        {
            float now = Time.unscaledTime;
            if (now - _scanT < 0.5f) return;
            _scanT = now;
            // Order matters: Identify searches the fresh Players list, and BuildRows needs Local
            // both for IsMe and for LocalPos.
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
                // Includes inactive objects, so a disabled avatar still gets a row, which
                // StrongDead then marks as dead.
                var ps = UnityEngine.Object.FindObjectsByType<PlayerAvatar>(
                    FindObjectsInactive.Include, FindObjectsSortMode.None);
                if (ps != null)
                    for (int i = 0; i < ps.Length; i++)
                        if (ps[i] != null) Players.Add(ps[i]);
            }
            catch { }
        }

        /// <summary>
        /// Totals the remaining valuables and rebuilds the enemy list with respawn countdowns, at
        /// most once a second.
        /// </summary>
        private static void ScanWorld()
        {
            float now = Time.unscaledTime;
            if (now - _worldT < 1.0f) return;
            _worldT = now;

            Vector3 lp = LocalPos();
            float rv = 0f; int rc = 0;
            try
            {
                var vos = UnityEngine.Object.FindObjectsByType<ValuableObject>(
                    FindObjectsInactive.Exclude, FindObjectsSortMode.None);
                if (vos != null)
                    for (int i = 0; i < vos.Length; i++)
                    {
                        ValuableObject v = vos[i];
                        if (v == null) continue;
                        // Falls back to the original value when the current one reads 0 or less;
                        // an item with neither above 0 is not counted.
                        float d = ReflectionHelper.Num(ReflectionHelper.Get(v, "dollarValueCurrent"));
                        if (d <= 0f) d = ReflectionHelper.Num(ReflectionHelper.Get(v, "dollarValueOriginal"));
                        if (d <= 0f) continue;
                        rv += d; rc++;
                    }
            }
            catch { }
            // Written after the loop, so with no valuables both totals drop to 0.
            RemainValue = rv;
            RemainCount = rc;

            // 怪物 + 复活倒计时（EnemyParent: Spawned=存在 / DespawnedTimer=复活倒计时）
            Mons.Clear();
            try
            {
                // Enemies are found by type name through FindAll because the type is only reached
                // by reflection.
                Array all = FindAll(ReflectionHelper.FindType("EnemyParent"));
                if (all != null)
                    for (int i = 0; i < all.Length; i++)
                    {
                        object ep = all.GetValue(i);
                        UnityEngine.Object eo = ep as UnityEngine.Object;
                        if (eo == null) continue;
                        var m = new MonsterEntry();
                        string nm = ReflectionHelper.Str(ReflectionHelper.Get(ep, "enemyName"));
                        m.Name = string.IsNullOrEmpty(nm) ? "?" : nm.Trim();
                        m.Alive = ReflectionHelper.Bool(ReflectionHelper.Get(ep, "Spawned"));
                        Vector3 pos = Vector3.zero;
                        // Starts from the EnemyParent transform and switches to the inner Enemy's
                        // CenterTransform when one exists.
                        var tr = ReflectionHelper.Get(ep, "transform") as Transform;
                        if (tr != null) pos = tr.position;
                        object inner = ReflectionHelper.Get(ep, "Enemy"); // EnemyParent 里头的 Enemy（不是 Enemies 列表）
                        if (inner != null)
                        {
                            var ct = ReflectionHelper.Get(inner, "CenterTransform") as Transform;
                            if (ct != null) pos = ct.position;
                        }
                        // Height is ignored: an enemy 3 m above and 4 m across reads as 4 m, not
                        // 5.
                        Vector3 dv = pos - lp; dv.y = 0f;
                        m.Dist = dv.magnitude;

                        int id = eo.GetInstanceID();
                        if (m.Alive)
                        {
                            _goneAt.Remove(id); _fieldPrev.Remove(id); _fieldDir.Remove(id);
                            m.Respawn = 0f;
                        }
                        else
                        {
                            // The first scan that finds this enemy despawned records the moment; t
                            // then counts local seconds since then.
                            if (!_goneAt.TryGetValue(id, out float goneAt)) { goneAt = now; _goneAt[id] = now; }
                            float t = now - goneAt;
                            float fld = ReflectionHelper.Num(ReflectionHelper.Get(ep, "DespawnedTimer"));
                            float total = ReflectionHelper.Num(ReflectionHelper.Get(ep, "DespawnedTimeMin"));
                            // DespawnedTimeMin is the ceiling used for a rising timer and for the
                            // local fallback; 30 s is used when it reads 0 or less.
                            if (total <= 0f) total = 30f;
                            // 用游戏自己这只怪的 DespawnedTimer 走向来判断它在算加法还是减法，
                            // 不依赖任何枚举类型
                            int dir = 0;
                            _fieldDir.TryGetValue(id, out dir);
                            // A direction is decided only when both readings are above 0 and
                            // differ by more than 0.001; otherwise the last decided direction is
                            // kept.
                            if (_fieldPrev.TryGetValue(id, out float fp) && fld > 0f && fp > 0f)
                            {
                                if (fld < fp - 0.001f) dir = 1;       // 在下降
                                else if (fld > fp + 0.001f) dir = 2;  // 在上涨
                            }
                            // Stored every scan so the next scan, about a second later, compares
                            // against this reading.
                            _fieldPrev[id] = fld;
                            _fieldDir[id] = dir;
                            float rem;
                            // Example with total=30: if rising and fld=12, the countdown is 18 s; if
                            // the direction is still unknown and t=5, it is 25 s. Negative results
                            // show as 0.
                            if (dir == 1) rem = fld;              // 这只怪是下降的：直接读剩余秒数
                            else if (dir == 2) rem = total - fld;     // 上涨：剩余 = 封顶值 − 当前
                            else rem = total - t;                // 还不知道→按本机计时兜底
                            m.Respawn = rem > 0f ? rem : 0f;
                        }
                        Mons.Add(m);
                    }
            }
            catch { }
            // Alive enemies come first, and within each group the nearest comes first; DrawAll
            // relies on this when it cuts the list at 12.
            Mons.Sort((a, b) => (a.Alive == b.Alive) ? a.Dist.CompareTo(b.Dist) : (a.Alive ? -1 : 1));
        }

        public class MonsterEntry
        {
            public string Name = "?";
            public bool Alive;
            public float Dist;
            public float Respawn; // 仅尸体有意义：剩余秒数
        }

        // Unity 2023 版 API：全部用 FindObjectsSortMode.None —— 不排序，比 InstanceID 排序快得多
        private static Array FindAll(Type t)
        {
            // Returns null for a null type or when both lookups fail; callers check for null.
            if (t == null) return null;
            try
            {
                // Resolves the non-generic FindObjectsByType overload by its exact parameter types
                // and skips inactive objects.
                var m = typeof(UnityEngine.Object).GetMethod("FindObjectsByType",
                    new Type[] { typeof(Type), typeof(FindObjectsInactive), typeof(FindObjectsSortMode) });
                if (m != null)
                {
                    var arr = m.Invoke(null, new object[] { t, FindObjectsInactive.Exclude, FindObjectsSortMode.None }) as Array;
                    if (arr != null) return arr;
                }
            }
            catch { }
            try
            {
                // Fallback for when the first overload is missing or fails: the older
                // FindObjectsOfType(Type).
                var m = typeof(UnityEngine.Object).GetMethod("FindObjectsOfType",
                    new Type[] { typeof(Type) });
                if (m != null) return m.Invoke(null, new object[] { t }) as Array;
            }
            catch { }
            return null;
        }

        // 存的是 Steam ID —— 游戏里 PlayerAvatar 引用不固定，用 ID 才跟游戏自己判断的一致
        public static string KeyOf(PlayerAvatar p)
        {
            // Tries playerSteamID, then steamID, and trims the result; a null avatar or a failure
            // gives "", which Identify never stores.
            if (p == null) return "";
            try
            {
                string s = ReflectionHelper.Str(ReflectionHelper.Get(p, "playerSteamID"));
                if (string.IsNullOrEmpty(s)) s = ReflectionHelper.Str(ReflectionHelper.Get(p, "steamID"));
                if (!string.IsNullOrEmpty(s)) return s.Trim();
            }
            catch { }
            return "";
        }

        private static void Identify()
        {
            // 已锁定且对象还活着时不再扫描，但要校验对象有效性，避免返回失效引用
            if (Local != null && Local.gameObject != null) return;
            // Reached when no valid local avatar is held; the sources below are tried in order,
            // and the first hit wins.
            Local = null;

            for (int i = 0; i < Players.Count; i++)
            {
                PlayerAvatar a = Players[i];
                if (a == null) continue;
                // The avatar's own isLocal flag is tried first; an exception on one avatar only
                // skips that avatar.
                try { if (ReflectionHelper.Bool(ReflectionHelper.Get(a, "isLocal"))) { Local = a; break; } } catch { }
            }

            // Matches the Steam ID saved earlier, so a newly created avatar object for the same
            // player is recognised.
            if (Local == null && !string.IsNullOrEmpty(_sid))
                for (int i = 0; i < Players.Count; i++)
                {
                    PlayerAvatar a = Players[i];
                    if (a == null) continue;
                    if (KeyOf(a) == _sid) { Local = a; break; }
                }

            if (Local == null)
                try
                {
                    // Falls back to a static PlayerAvatar.instance, if the type exposes one.
                    Type pt = ReflectionHelper.FindType("PlayerAvatar");
                    var inst = (pt != null) ? ReflectionHelper.Static(pt, "instance") : null;
                    PlayerAvatar a = inst as PlayerAvatar;
                    if (a != null) Local = a;
                }
                catch { }

            // 备选：走 PlayerController.playerAvatar 再找一次
            if (Local == null)
                try
                {
                    Type ct = ReflectionHelper.FindType("PlayerController");
                    object inst = (ct != null) ? ReflectionHelper.Static(ct, "instance") : null;
                    if (inst != null)
                    {
                        var av = ReflectionHelper.Get(inst, "playerAvatar") as PlayerAvatar;
                        if (av != null) Local = av;
                    }
                }
                catch { }

            // Saves the ID whichever source found Local, for the Steam ID match on later scans.
            if (Local != null) { string s = KeyOf(Local); if (!string.IsNullOrEmpty(s)) _sid = s; }
        }

        /// <summary>
        /// Tries the avatar's playerName, then the one on its playerController; idx only feeds the
        /// fallback label.
        /// </summary>
        public static string PlayerName(PlayerAvatar p, int idx)
        {
            if (p == null) return "?";
            try
            {
                string n = ReflectionHelper.Str(ReflectionHelper.Get(p, "playerName"));
                if (!string.IsNullOrEmpty(n)) return n.Trim();
                object ctl = ReflectionHelper.Get(p, "playerController");
                if (ctl != null)
                {
                    n = ReflectionHelper.Str(ReflectionHelper.Get(ctl, "playerName"));
                    if (!string.IsNullOrEmpty(n)) return n.Trim();
                }
            }
            catch { }
            // idx is the position in Players, so the first avatar without a name gets "玩家1".
            return "玩家" + (idx + 1);
        }

        // 血量组件
        public static object HealthComp(PlayerAvatar p)
        {
            // Returns null for a null avatar or a failed read; both health helpers then use their
            // defaults.
            if (p == null) return null;
            try { return ReflectionHelper.Get(p, "playerHealth"); } catch { return null; }
        }
        /// <summary>
        /// 0 when there is no health component, which StrongDead treats as dead.
        /// </summary>
        public static int HealthOf(PlayerAvatar p)
        {
            object h = HealthComp(p);
            return h != null ? ReflectionHelper.Int(ReflectionHelper.Get(h, "health")) : 0;
        }
        public static int MaxHealthOf(PlayerAvatar p)
        {
            object h = HealthComp(p);
            if (h == null) return 0;
            int m = ReflectionHelper.Int(ReflectionHelper.Get(h, "maxHealth"));
            // A missing or non-positive maximum shows as 100, so "hp/max" never reads as "/0"
            // while the component exists.
            return m > 0 ? m : 100;
        }

        // 判断“确定死了”：对象没了 / 对象没激活 / 没血。
        // 纯只读，不改任何游戏状态。
        public static bool StrongDead(PlayerAvatar p)
        {
            // A null avatar, an inactive one, or a failure while checking counts as dead before
            // health is even read.
            if (p == null) return true;
            try { if (!p.gameObject.activeInHierarchy) return true; }
            catch { return true; }
            return HealthOf(p) <= 0;
        }

        // 距离一律量到本机自己的玩家上，
        // 量到相机上的话，玩家往哪边看，距离就会跟着那边的东西一起上下浮动，看着像“打跳”
        public static Vector3 LocalPos()
        {
            // Uses the local avatar only while its GameObject is active in the hierarchy;
            // otherwise the main camera, then the world origin.
            if (Local != null && Local.gameObject != null && Local.gameObject.activeInHierarchy)
                return Local.transform.position;
            try
            {
                Camera cam = Camera.main;
                if (cam != null) return cam.transform.position;
            }
            catch { }
            return Vector3.zero;
        }

        /// <summary>
        /// Rebuilds Rows from Players and measures each player's horizontal distance from LocalPos.
        /// </summary>
        private static void BuildRows()
        {
            Rows.Clear();
            Vector3 lp = LocalPos();

            for (int i = 0; i < Players.Count; i++)
            {
                PlayerAvatar a = Players[i];
                if (a == null) continue;
                var r = new Row();
                r.Name = PlayerName(a, i);
                r.SteamId = KeyOf(a);
                // Reference comparison against the avatar that Identify picked in the same Tick.
                r.IsMe = (a == Local);
                r.Dead = StrongDead(a);
                r.Health = HealthOf(a);
                r.MaxHp = MaxHealthOf(a);
                // y is zeroed so only horizontal distance counts, the same as for enemies.
                try { Vector3 dv = a.transform.position - lp; dv.y = 0f; r.Dist = dv.magnitude; r.RawDist = r.Dist; }
                catch { r.Dist = 0; }
                Rows.Add(r);
            }
            // The local player goes first, then teammates from nearest to farthest.
            Rows.Sort((x, y) => (x.IsMe == y.IsMe) ? x.Dist.CompareTo(y.Dist) : (x.IsMe ? -1 : 1));
        }

        /// <summary>
        /// Each getter refreshes the shared level cache first, so reading all four costs at most
        /// one RunManager lookup per second.
        /// </summary>
        public static string LevelName()
        {
            RefreshLevel();
            return _lvlName;
        }

        public static int LevelNo()
        {
            RefreshLevel();
            return _lvlNo;
        }

        public static int LevelsMax()
        {
            RefreshLevel();
            return _lvlMax;
        }

        public static bool IsShop()
        {
            RefreshLevel();
            return _shop;
        }

        // 从 RunManager 读当前关卡：商店 / 第几关 / 关卡名
        private static void RefreshLevel()
        {
            // Throttled to once a second; the first call runs at once because _lvlT starts at -99.
            if (Time.unscaledTime - _lvlT < 1f) return;
            _lvlT = Time.unscaledTime;
            // Reset before reading, so if RunManager is not found the values stay "", -1, -1 and
            // false, and DrawAll then shows no number and the unknown-level text.
            _lvlName = "";
            _lvlNo = -1;
            _lvlMax = -1;
            _shop = false;
            try
            {
                Type rt = ReflectionHelper.FindType("RunManager");
                object rm = (rt != null) ? ReflectionHelper.Static(rt, "instance") : null;
                // Searches the scene for a RunManager when no static instance is reachable.
                if (rm == null)
                {
                    UnityEngine.Object found = UnityEngine.Object.FindObjectOfType(rt);
                    if (found != null) rm = found;
                }
                if (rm == null) return;

                _shop = ReflectionHelper.Bool(ReflectionHelper.Get(rm, "levelIsShop"));
                // Shown number is completed levels plus one: with 2 levels done it reads 3.
                _lvlNo = ReflectionHelper.Int(ReflectionHelper.Get(rm, "levelsCompleted")) + 1;
                _lvlMax = ReflectionHelper.Int(ReflectionHelper.Get(rm, "levelsMax"));
                // In the shop the fixed name is used and the level lookup is skipped.
                if (_shop)
                {
                    _lvlName = "商店";
                    return;
                }

                object lvl = ReflectionHelper.Get(rm, "levelCurrent");
                if (lvl == null) return;
                string name = "";
                // Prefers the localized name through GetLocalizedString, and falls back to the
                // plain NarrativeName when that is empty.
                object loc = ReflectionHelper.Get(lvl, "NarrativeNameLocalized");
                if (loc != null)
                    name = ReflectionHelper.Str(ReflectionHelper.Call(loc, "GetLocalizedString", Array.Empty<object>()));
                if (string.IsNullOrEmpty(name))
                    name = ReflectionHelper.Str(ReflectionHelper.Get(lvl, "NarrativeName"));
                _lvlName = name ?? "";
            }
            catch { }
        }

    }
}
