using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace DaldaLia
{
    internal static class LangHost
    {
        static ConfigFile _c;
        static readonly Dictionary<string, ConfigEntryBase> _map = new Dictionary<string, ConfigEntryBase>();

        // ---- create the Language selector ----
        public static void Init(ConfigFile c)
        {
            // One-shot: a later call, even with another ConfigFile, is ignored.
            if (_c != null) return;
            _c = c;
            // Displayed first in the menu (0. sorts ahead of 1,2,...).
            Lang.Cur = c.Bind<string>(Lang.SecLang, Lang.KeyLang, "中文",
                new ConfigDescription("配置菜单显示的语言 / Language of the config menu",
                    new AcceptableValueList<string>("中文", "English")));
            // Subscribed after Bind, so loading the saved language does not trigger a rename.
            Lang.Cur.SettingChanged += OnLangChanged;
        }

        // Every other option is created through this, in its row's language,
        // and remembered by id so a language switch can rename it.
        public static ConfigEntry<T> B<T>(ConfigFile c, string id, T def,
                                          AcceptableValueBase range = null)
        {
            string[] r = Lang.Row(id);
            // An unknown id binds under section "x" with the id as key and is not tracked, so it
            // never follows a language switch.
            if (r == null) return c.Bind<T>("x", id, def);
            // Names follow the language at bind time, so options bound before Init get their
            // Chinese titles.
            string sec  = Lang.En ? r[2] : r[1];
            string key  = Lang.En ? r[4] : r[3];
            var desc = new ConfigDescription(Lang.R(r[5], r[6]), range);
            var e = c.Bind<T>(sec, key, def, desc);
            // Binding the same id again replaces the tracked entry.
            _map[id] = e;
            return e;
        }

        // int / float get an AcceptableValueRange so the in-game menu hands the mod
        // a real Slider instead of a type-only IntField/FloatField.
        public static ConfigEntry<float> Bf(ConfigFile c, string id, float def, float min, float max)
        { return B(c, id, def, new AcceptableValueRange<float>(min, max)); }
        public static ConfigEntry<int> Bi(ConfigFile c, string id, int def, int min, int max)
        { return B(c, id, def, new AcceptableValueRange<int>(min, max)); }

        // ---- live switch: rewrite titles in place, then rebuild the menu ----
        //
        // Every bound entry gets the new language's section, key and description,
        // the file's entry table is re-keyed and its orphans dropped, the file is
        // saved, and a menu rebuild is scheduled shortly after.
        static void OnLangChanged(object sender, EventArgs ev)
        {
            // Nothing can be renamed before Init has stored the file.
            if (_c == null) return;
            try
            {
                foreach (var kv in _map)
                {
                    string[] r = Lang.Row(kv.Key);
                    if (r == null) continue;
                    var e = kv.Value;
                    var odesc = e.Description;
                    var ndef = new ConfigDefinition(Lang.En ? r[2] : r[1], Lang.En ? r[4] : r[3]);
                    // Existing tags and the acceptable range are carried over, so sliders stay
                    // sliders after a switch.
                    var tags  = (odesc != null && odesc.Tags != null) ? odesc.Tags : new object[0];
                    var desc  = new ConfigDescription(Lang.R(r[5], r[6]),
                        odesc == null ? null : odesc.AcceptableValues, tags);
                    // Definitions must be rewritten before RebuildEntries, which keys the table by
                    // the new Definition.
                    SetBacking(e, "Definition", ndef);
                    SetBacking(e, "Description", desc);
                }
                RebuildEntries();
                // Save also writes orphaned entries, so clearing them first keeps the old
                // language's names out of the file.
                PurgeOrphans();

                _c.Save();

                // Unscaled time, so the rebuild still fires while the game is paused.
                _refreshAt = Time.unscaledTime + REFRESH_DELAY;
                Plugin.LogInfo("lang switch -> " + (Lang.En ? "English" : "中文"));
            }
            catch (Exception ex) { Plugin.LogWarn("lang switch failed: " + ex.Message); }
        }

        // Re-key the file's entry table by the entries' new definitions.
        static void RebuildEntries()
        {
            // If the private field is absent, the table is left as it was.
            var entriesF = typeof(ConfigFile).GetField("Entries",
                BindingFlags.Instance | BindingFlags.NonPublic);
            if (entriesF == null) return;
            var entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
            // Only entries bound through B plus the language entry survive the re-key.
            foreach (var kv in _map) if (kv.Value != null) entries[kv.Value.Definition] = kv.Value;
            if (Lang.Cur != null) entries[Lang.Cur.Definition] = Lang.Cur;
            entriesF.SetValue(_c, entries);
        }

        // Drop entries read from disk under the old language's names.
        static void PurgeOrphans()
        {
            try
            {
                var orphF = typeof(ConfigFile).GetField("OrphanedEntries",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                if (orphF == null) return;
                var orph = orphF.GetValue(_c) as System.Collections.IDictionary;
                if (orph != null) orph.Clear();
            }
            catch { }
        }

        // Deferred menu rebuild time (seconds, unscaled); -1 = none pending.
        static float _refreshAt = -1f;
        const float REFRESH_DELAY = 0.15f;

        // Definition and Description are get-only auto-properties, so their
        // compiler backing fields are written directly.
        static void SetBacking(object obj, string member, object val)
        {
            // GetField on a derived type does not return a base type's private fields, so the
            // search climbs the hierarchy. When nothing matches, nothing is written.
            Type t = obj.GetType();
            while (t != null)
            {
                FieldInfo fi = t.GetField("<" + member + ">k__BackingField",
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (fi != null) { fi.SetValue(obj, val); return; }
                t = t.BaseType;
            }
        }

        // After a language switch, close the open popup pages and rebuild the
        // in-game config menu so its titles carry the new language.
        public static void MenuRefreshTick()
        {
            if (_refreshAt < 0f) return;
            if (Time.unscaledTime < _refreshAt) return;
            // Cleared before the work, so a failing rebuild is not retried every frame.
            _refreshAt = -1f;
            try
            {
                Type api  = ReflectionHelper.FindType("MenuLib.MenuAPI");
                Type menu = ReflectionHelper.FindType("REPOConfig.ConfigMenu");
                // If either menu type is absent, the rebuild is skipped silently.
                if (api == null || menu == null) return;

                var fhp = menu.GetField("hasPopupMenuOpened",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                // Skips only when the flag can be read and is false. If the field is missing, the
                // rebuild still runs.
                if (fhp != null && fhp.GetValue(null) is bool && !(bool)fhp.GetValue(null))
                    return;                              // no popup open: nothing to rebuild

                var close = api.GetMethod("CloseAllPagesAddedOnTop",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static,
                    null, Type.EmptyTypes, null);
                // Open pages are closed first so none of them keeps the old titles.
                if (close != null) close.Invoke(null, null);

                var m = menu.GetMethod("CreateModMenu",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static,
                    null, Type.EmptyTypes, null);
                if (m != null) m.Invoke(null, null);
                Plugin.LogInfo("lang: menu rebuilt");
            }
            catch (Exception ex) { Plugin.LogWarn("lang menu refresh: " + ex.Message); }
        }
    }
}
