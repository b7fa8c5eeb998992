// Stand-in for the Unity engine: JsonUtility, with Unity's field rules.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
    public static class JsonUtility
    {
        // Nested serializable objects deeper than this are left out, as Unity's depth limit does.
        const int MaxDepth = 10;
        const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly ConcurrentDictionary<Type, FieldInfo[]> FieldCache = new ConcurrentDictionary<Type, FieldInfo[]>();
        static readonly ConcurrentDictionary<Type, Dictionary<string, FieldInfo>> NameCache = new ConcurrentDictionary<Type, Dictionary<string, FieldInfo>>();

        public static string ToJson(object obj) => ToJson(obj, false);

        /// <summary>
        /// No ISerializationCallbackReceiver callback runs here, while Unity calls
        /// OnBeforeSerialize on objects implementing it before writing them.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null || !IsObjectType(obj.GetType())) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj, prettyPrint, 0, 0);
            return sb.ToString();
        }

        /// <summary>
        /// OnAfterDeserialize is never called on the new object here, unlike Unity, which calls it
        /// for types implementing ISerializationCallbackReceiver.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            Type type = typeof(T);
            if (!IsObjectType(type) || type.IsAbstract || typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            // Like Unity, an empty text gives null (default for a struct), which the callers check.
            if (string.IsNullOrWhiteSpace(json)) return default;
            JObj root = JsonReader.Parse(json);
            object target = Create(type);
            Fill(target, root, false, 0);
            return (T)target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite is null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (!IsObjectType(objectToOverwrite.GetType()))
                throw new ArgumentException("Cannot deserialize JSON to type '" + objectToOverwrite.GetType().Name + "'.");
            if (string.IsNullOrWhiteSpace(json)) return;
            Fill(objectToOverwrite, JsonReader.Parse(json), true, 0);
        }

        // ---- field rules ----

        static bool IsObjectType(Type t) =>
            !t.IsPrimitive && !t.IsEnum && !t.IsArray && !t.IsPointer && !t.IsInterface && t != typeof(string)
            && !typeof(IEnumerable).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);

        static bool IsInteger(Type t) =>
            t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte)
            || t == typeof(uint) || t == typeof(ulong) || t == typeof(ushort) || t == typeof(sbyte);

        static bool IsLeaf(Type t) =>
            t == typeof(string) || t == typeof(bool) || t == typeof(float) || t == typeof(double)
            || t == typeof(char) || t.IsEnum || IsInteger(t);

        static bool IsSystemType(Type t) =>
            t.Assembly == typeof(object).Assembly || t.Namespace == "System" || (t.Namespace?.StartsWith("System.") ?? false);

        // A [Serializable] class or struct of the game or the engine, written as a nested JSON object.
        static bool IsSerializableType(Type t) =>
            t.IsDefined(typeof(SerializableAttribute), false) && IsObjectType(t) && !t.IsAbstract
            && !t.ContainsGenericParameters && !typeof(Object).IsAssignableFrom(t) && !IsSystemType(t);

        // T[] and List<T>; anything else (dictionaries, multidimensional arrays) is not a collection here.
        static Type ElementType(Type t)
        {
            if (t.IsArray) return t == t.GetElementType().MakeArrayType() ? t.GetElementType() : null;
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        }

        static bool IsSingle(Type t) => IsLeaf(t) || IsSerializableType(t);

        /// <summary>
        /// A field whose type derives from the engine's Object passes none of these tests, so it is
        /// left out of the JSON, while Unity writes such a reference as an object holding its
        /// instanceID.
        /// </summary>
        static bool IsSupported(Type t) => IsSingle(t) || (ElementType(t) is Type e && IsSingle(e));

        static bool Nests(Type t) => IsSerializableType(t) || (ElementType(t) is Type e && IsSerializableType(e));

        // The engine's own object classes add no serialized fields, so the walk stops at them.
        static bool IsEngineObject(Type t) => typeof(Object).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly;

        static FieldInfo[] Fields(Type type) => FieldCache.GetOrAdd(type, t =>
        {
            var chain = new List<Type>();
            for (Type c = t; c != null && c != typeof(object) && c != typeof(ValueType) && !IsEngineObject(c); c = c.BaseType)
                chain.Insert(0, c);
            var fields = new List<FieldInfo>();
            foreach (Type c in chain)
                foreach (FieldInfo f in c.GetFields(AllInstance | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                        && IsSupported(f.FieldType))
                        fields.Add(f);
            return fields.ToArray();
        });

        static Dictionary<string, FieldInfo> Named(Type type) => NameCache.GetOrAdd(type, t =>
        {
            var byName = new Dictionary<string, FieldInfo>();
            foreach (FieldInfo f in Fields(t)) byName[f.Name] = f;
            return byName;
        });

        static object Create(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            ConstructorInfo ctor = t.GetConstructor(AllInstance, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // ---- writing ----

        static void WriteObject(StringBuilder sb, object obj, bool pretty, int indent, int depth)
        {
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                if (depth >= MaxDepth && Nests(f.FieldType)) continue;
                if (!first) sb.Append(',');
                first = false;
                if (pretty) NewLine(sb, indent + 1);
                WriteString(sb, f.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, f.FieldType, f.GetValue(obj), pretty, indent + 1, depth);
            }
            if (pretty && !first) NewLine(sb, indent);
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, Type t, object value, bool pretty, int indent, int depth)
        {
            if (t == typeof(string)) WriteString(sb, (string)value ?? "");
            else if (t == typeof(bool)) sb.Append((bool)value ? "true" : "false");
            // NaN and the infinities come out as the bare words NaN, Infinity and -Infinity, which the reader accepts.
            else if (t == typeof(float)) sb.Append(((float)value).ToString("R", Inv));
            else if (t == typeof(double)) sb.Append(((double)value).ToString("R", Inv));
            else if (t == typeof(char)) sb.Append(((int)(char)value).ToString(Inv));
            else if (t.IsEnum) sb.Append(Convert.ToString(Convert.ChangeType(value, Enum.GetUnderlyingType(t), Inv), Inv));
            else if (IsInteger(t)) sb.Append(Convert.ToString(value, Inv));
            else if (ElementType(t) is Type element)
            {
                var list = (IList)value;
                if (list == null || list.Count == 0) { sb.Append("[]"); return; }
                sb.Append('[');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    if (pretty) NewLine(sb, indent + 1);
                    WriteValue(sb, element, list[i], pretty, indent + 1, depth);
                }
                if (pretty) NewLine(sb, indent);
                sb.Append(']');
            }
            // Unity has no null for a nested serializable object: it writes one holding the defaults.
            else WriteObject(sb, value ?? Create(t), pretty, indent, depth + 1);
        }

        static void NewLine(StringBuilder sb, int indent) => sb.Append('\n').Append(' ', indent * 4);

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                int escape = "\"\\\n\r\t\b\f".IndexOf(c);
                if (escape >= 0) sb.Append('\\').Append("\"\\nrtbf"[escape]);
                else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4", Inv));
                else sb.Append(c);
            }
            sb.Append('"');
        }

        // ---- reading ----

        static void Fill(object target, JObj obj, bool overwrite, int depth)
        {
            Dictionary<string, FieldInfo> byName = Named(target.GetType());
            foreach (KeyValuePair<string, object> member in obj)
                if (byName.TryGetValue(member.Key, out FieldInfo f)
                    && TryRead(member.Value, f.FieldType, f.GetValue(target), overwrite, depth, out object value))
                    f.SetValue(target, value);
        }

        // Gives false for a JSON value that does not fit the field, which then keeps its value.
        static bool TryRead(object v, Type t, object existing, bool overwrite, int depth, out object result)
        {
            result = null;
            if (v == null) return false;
            if (t == typeof(string)) { result = v as string; return result != null; }
            if (t == typeof(bool)) { result = v as bool?; return result != null; }
            if (t == typeof(float) || t == typeof(double))
            {
                if (!(v is JNum n)) return false;
                if (t == typeof(float)) { bool ok = float.TryParse(n.Text, NumberStyles.Float, Inv, out float f); result = f; return ok; }
                bool okd = double.TryParse(n.Text, NumberStyles.Float, Inv, out double d); result = d; return okd;
            }
            if (t == typeof(char) || t.IsEnum || IsInteger(t))
            {
                if (!(v is JNum n) || !TryWhole(n.Text, out object whole)) return false;
                Type via = t == typeof(char) ? typeof(ushort) : t.IsEnum ? Enum.GetUnderlyingType(t) : t;
                try { result = Convert.ChangeType(whole, via, Inv); }
                catch (OverflowException) { return false; }
                if (t == typeof(char)) result = (char)(ushort)result;
                else if (t.IsEnum) result = Enum.ToObject(t, result);
                return true;
            }
            if (ElementType(t) is Type element)
            {
                if (!(v is List<object> items)) return false;
                IList list = t.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Count; i++)
                {
                    // An element that does not fit becomes the element type's empty value.
                    object item = TryRead(items[i], element, null, false, depth, out object read) ? read
                        : element == typeof(string) ? "" : element.IsValueType || depth < MaxDepth ? Create(element) : null;
                    if (t.IsArray) list[i] = item; else list.Add(item);
                }
                result = list;
                return true;
            }
            if (!(v is JObj obj) || depth >= MaxDepth) return false;
            // A struct starts from its current value; a class is new, unless overwriting one that exists.
            object target = t.IsValueType ? existing ?? Create(t) : overwrite && existing != null ? existing : Create(t);
            Fill(target, obj, overwrite, depth + 1);
            result = target;
            return true;
        }

        // A number with a fraction or an exponent is truncated toward zero for integer fields.
        static bool TryWhole(string text, out object whole)
        {
            whole = null;
            if (long.TryParse(text, NumberStyles.AllowLeadingSign, Inv, out long l)) whole = l;
            else if (ulong.TryParse(text, NumberStyles.None, Inv, out ulong u)) whole = u;
            else if (double.TryParse(text, NumberStyles.Float, Inv, out double d) && double.IsFinite(d)) whole = Math.Truncate(d);
            return whole != null;
        }

        sealed class JObj : List<KeyValuePair<string, object>> { }

        sealed class JNum
        {
            public readonly string Text;
            public JNum(string text) { Text = text; }
        }

        // Objects become JObj, arrays List<object>, strings string, numbers JNum, true/false bool, null null.
        sealed class JsonReader
        {
            const int MaxNesting = 512;
            static readonly string[] Specials = { "NaN", "Infinity", "-Infinity" };
            readonly string s;
            int p;

            JsonReader(string json) { s = json; }

            public static JObj Parse(string json)
            {
                var r = new JsonReader(json);
                r.Skip();
                if (r.p < json.Length && json[r.p] == '\uFEFF') { r.p++; r.Skip(); }
                object value = r.Value(0);
                r.Skip();
                if (r.p != json.Length) throw r.Fail("unexpected text after the end");
                return value as JObj ?? throw new ArgumentException("JSON must represent an object type.");
            }

            ArgumentException Fail(string what) =>
                new ArgumentException("JSON parse error: " + what + " at position " + p + ".");

            void Skip() { while (p < s.Length && (s[p] == ' ' || s[p] == '\t' || s[p] == '\n' || s[p] == '\r')) p++; }

            bool Eat(char c)
            {
                Skip();
                if (p < s.Length && s[p] == c) { p++; return true; }
                return false;
            }

            void Expect(char c) { if (!Eat(c)) throw Fail(p < s.Length ? "expected '" + c + "'" : "unexpected end"); }

            bool Word(string w)
            {
                if (string.CompareOrdinal(s, p, w, 0, w.Length) != 0) return false;
                p += w.Length;
                return true;
            }

            object Value(int depth)
            {
                if (depth > MaxNesting) throw Fail("nesting too deep");
                Skip();
                if (p >= s.Length) throw Fail("unexpected end");
                char c = s[p];
                if (c == '{')
                {
                    p++;
                    var obj = new JObj();
                    if (Eat('}')) return obj;
                    do
                    {
                        Skip();
                        string key = String();
                        Expect(':');
                        obj.Add(new KeyValuePair<string, object>(key, Value(depth + 1)));
                    } while (Eat(','));
                    Expect('}');
                    return obj;
                }
                if (c == '[')
                {
                    p++;
                    var list = new List<object>();
                    if (Eat(']')) return list;
                    do list.Add(Value(depth + 1)); while (Eat(','));
                    Expect(']');
                    return list;
                }
                if (c == '"') return String();
                if (Word("true")) return true;
                if (Word("false")) return false;
                if (Word("null")) return null;
                foreach (string special in Specials) if (Word(special)) return new JNum(special);
                return Number();
            }

            JNum Number()
            {
                int start = p;
                if (p < s.Length && s[p] == '-') p++;
                if (Digits() == 0) throw Fail("unexpected character");
                if (p < s.Length && s[p] == '.') { p++; if (Digits() == 0) throw Fail("bad number"); }
                if (p < s.Length && (s[p] == 'e' || s[p] == 'E'))
                {
                    p++;
                    if (p < s.Length && (s[p] == '+' || s[p] == '-')) p++;
                    if (Digits() == 0) throw Fail("bad number");
                }
                return new JNum(s.Substring(start, p - start));
            }

            int Digits()
            {
                int start = p;
                while (p < s.Length && s[p] >= '0' && s[p] <= '9') p++;
                return p - start;
            }

            string String()
            {
                if (p >= s.Length || s[p] != '"') throw Fail(p < s.Length ? "expected a string" : "unexpected end");
                p++;
                var sb = new StringBuilder();
                while (true)
                {
                    if (p >= s.Length) throw Fail("unterminated string");
                    char c = s[p++];
                    if (c == '"') return sb.ToString();
                    if (c != '\\') { sb.Append(c); continue; }
                    if (p >= s.Length) throw Fail("unterminated string");
                    char e = s[p++];
                    int simple = "\"\\/bfnrt".IndexOf(e);
                    if (simple >= 0) sb.Append("\"\\/\b\f\n\r\t"[simple]);
                    else if (e == 'u' && p + 4 <= s.Length && int.TryParse(s.AsSpan(p, 4), NumberStyles.AllowHexSpecifier, Inv, out int code))
                    { sb.Append((char)code); p += 4; }
                    else { p--; throw Fail("bad escape"); }
                }
            }
        }
    }
}
