/*
 * Looks up types, fields, properties and methods by name, using public and non-public, instance
 * and static binding. Failures come back as null, 0 or false instead of exceptions. Callers first
 * resolve a type or object, then read or call members by name, and turn the loose object results
 * into values with Int, Num, Str or Bool.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace DaldaLia
{
    // Reflection over the things the game keeps private. Tolerant of a whole
    // class being missing, so an unexpected game version cannot throw.
    internal static class ReflectionHelper
    {
        /// <summary>
        /// Keyed by the exact string passed in, so a short name and a full name for one type are
        /// cached separately.
        /// </summary>
        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        const BindingFlags BF = BindingFlags.Public | BindingFlags.NonPublic |
                                BindingFlags.Instance | BindingFlags.Static;

        /// <summary>
        /// Returns the first type whose simple Name matches across the loaded assemblies. Misses
        /// are cached as null too, so they are never looked up again.
        /// A full name, namespace included, matches as well.
        /// </summary>
        public static Type FindType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName)) return null;
            Type t;
            if (_types.TryGetValue(typeName, out t)) return t;
            t = null;
            try
            {
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] all;
                    // GetTypes can throw when an assembly holds types that fail to load. That
                    // whole assembly is then skipped.
                    try { all = asm.GetTypes(); }
                    catch { continue; }
                    foreach (Type x in all)
                        if (x.Name == typeName || x.FullName == typeName) { t = x; break; }
                    if (t != null) break;
                }
            }
            catch {}
            _types[typeName] = t;
            return t;
        }

        public static object Get(object o, string name)
        {
            if (o == null) return null;
            try
            {
                Type t = o.GetType();
                FieldInfo f = t.GetField(name, BF);
                // Fields are tried before properties. A static member is read with a null target,
                // so it can be reached through any instance.
                if (f != null) return f.GetValue(f.IsStatic ? null : o);
                PropertyInfo p = t.GetProperty(name, BF);
                if (p != null && p.CanRead)
                {
                    MethodInfo g = p.GetGetMethod(true);
                    if (g != null) return p.GetValue(g.IsStatic ? null : o);
                }
            }
            catch {}
            // Null means both "member not found" and "member holds null". Callers cannot tell
            // these apart.
            return null;
        }

        public static void Set(object o, string name, object v)
        {
            if (o == null) return;
            try
            {
                Type t = o.GetType();
                FieldInfo f = t.GetField(name, BF);
                if (f != null) { f.SetValue(f.IsStatic ? null : o, v); return; }
                PropertyInfo p = t.GetProperty(name, BF);
                if (p != null && p.CanWrite)
                {
                    MethodInfo s = p.GetSetMethod(true);
                    if (s != null) p.SetValue(s.IsStatic ? null : o, v);
                }
            }
            catch {}
        }

        // Static member of a type that was found by name.
        public static object Static(Type t, string name)
        {
            if (t == null) return null;
            try
            {
                // Only static members match here. An instance member with the same name is passed
                // over.
                foreach (FieldInfo f in t.GetFields(BF))
                    if (f.Name == name && f.IsStatic) return f.GetValue(null);
                foreach (PropertyInfo p in t.GetProperties(BF))
                {
                    MethodInfo g = p.GetGetMethod(true);
                    if (p.Name == name && g != null && g.IsStatic) return p.GetValue(null);
                }
            }
            catch {}
            return null;
        }

        public static object Call(object o, string name, params object[] args)
        {
            if (o == null) return null;
            try
            {
                foreach (MethodInfo m in o.GetType().GetMethods(BF))
                {
                    // Overloads are told apart by parameter count only. If an invoke throws, for
                    // example on mismatched argument types, the next overload with that count is
                    // tried.
                    if (m.Name != name || m.GetParameters().Length != args.Length) continue;
                    try { return m.Invoke(m.IsStatic ? null : o, args); }
                    catch {}
                }
            }
            catch {}
            // Also returned for a void method or when every candidate failed.
            return null;
        }

        /// <summary>
        /// A boxed int is unboxed directly; anything else goes through Convert, which rounds to
        /// even, so 2.5f gives 2. Values that cannot be converted, or that overflow, give 0.
        /// </summary>
        public static int Int(object o)    { try { return o == null ? 0 : (o is int ? (int)o : Convert.ToInt32(o)); } catch { return 0; } }
        public static float Num(object o)  { try { return o == null ? 0f : (o is float ? (float)o : Convert.ToSingle(o)); } catch { return 0f; } }
        /// <summary>
        /// A non-string gives null rather than its ToString text.
        /// </summary>
        public static string Str(object o) { return o as string; }
        /// <summary>
        /// True only for a boxed true. The string "true" gives false.
        /// </summary>
        public static bool Bool(object o)  { return o is bool && (bool)o; }
    }
}
