/*
 * Runs the HUD plugin. Awake binds the config, then each frame Update advances GameState, runs any
 * pending menu rebuild from LangHost, handles the show/hide hotkey and applies Ctrl+arrow moves.
 * OnGUI draws the HUD and, just after a move, a position hint. Arrow moves are only written to
 * disk when the plugin is destroyed.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace DaldaLia
{
    [BepInPlugin(Guid, "Team member monitoring list 队员监控列表", VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "com.branonix.hud";
        public const string VERSION = "1.1.0";
        internal static Plugin Instance;
        internal static ManualLogSource Log;
        /// <summary>
        /// Starts far in the past so the hint check in OnGUI is false until the first move.
        /// </summary>
        float _moveT = -99f;


        internal static void LogInfo(string s)  { try { if (Log != null) Log.LogInfo(s); }    catch {} }
        internal static void LogWarn(string s)  { try { if (Log != null) Log.LogWarning(s); } catch {} }

        void Awake()
        {
            Instance = this; Log = Logger;
            DaldaLia.Config.Bind(base.Config);
            LogInfo("Team member monitoring list v" + VERSION + " loaded");
        }

        void Update()
        {
            // Any exception is swallowed here, so one bad frame does not stop later frames from
            // running.
            try
            {
                GameState.Tick();
                LangHost.MenuRefreshTick();

                // KeyCode.None turns the hotkey off. The config is saved on each toggle, so the
                // show state persists right away.
                if (DaldaLia.Config.Key.Value != KeyCode.None && Input.GetKeyDown(DaldaLia.Config.Key.Value))
                {
                    DaldaLia.Config.Show.Value = !DaldaLia.Config.Show.Value;
                    base.Config.Save();
                }
                Drag();
            }
            catch {}
        }

        // 按住 Ctrl + 方向键 挪坐标，每次 10 像素；同时按住 Shift 则每次 1 像素
        void Drag()
        {
            if (!(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))) return;
            float step = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                         ? 1f : 10f;
            float dx = 0f, dy = 0f;
            if (Input.GetKeyDown(KeyCode.LeftArrow))  dx = -step;
            if (Input.GetKeyDown(KeyCode.RightArrow)) dx =  step;
            if (Input.GetKeyDown(KeyCode.UpArrow))    dy = -step;
            if (Input.GetKeyDown(KeyCode.DownArrow))  dy =  step;
            // With no arrow pressed this frame, nothing changes and _moved stays as it was.
            if (dx == 0f && dy == 0f) return;
            // Positions are clamped at zero. For example, Ctrl+Shift+Left at X=0.5 gives max(0,
            // -0.5) = 0.
            DaldaLia.Config.PosX.Value = Mathf.Max(0f, DaldaLia.Config.PosX.Value + dx);
            DaldaLia.Config.PosY.Value = Mathf.Max(0f, DaldaLia.Config.PosY.Value + dy);
            // Moves are not saved one by one; this flag makes OnDestroy save them once.
            _moved = true;
            _moveT = Time.unscaledTime;
        }

        bool _moved;

        void OnGUI()
        {
            try
            {
                Hud.DrawAll();
                // The hint stays up for 0.35 unscaled seconds after the last arrow move.
                if (Time.unscaledTime - _moveT < 0.35f) Hint();
            }
            catch {}
        }

        void Hint()
        {
            Color old = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, 0.9f);
            GUI.Label(new Rect(DaldaLia.Config.PosX.Value, DaldaLia.Config.PosY.Value + 4f, 400f, 24f),
                      Lang.R("HUD 位置 ", "HUD position ") +
                      Mathf.RoundToInt(DaldaLia.Config.PosX.Value) + "," + Mathf.RoundToInt(DaldaLia.Config.PosY.Value));
            GUI.color = old;
        }

        void OnDestroy() { if (_moved) base.Config.Save(); }
    }
}
