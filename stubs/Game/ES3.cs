// Stand-in for ES3 (the save library the game uses): keys kept in a text file named after the save in the working
// folder, one "key<TAB>type<TAB>value" line each, values written with the invariant culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

public static class ES3
{
    public static bool KeyExists(string key, string filePath) => Read(filePath).ContainsKey(key);

    /// <summary>Throws KeyNotFoundException when the save has no such key, and a FormatException when the value
    /// does not read as T.</summary>
    public static T Load<T>(string key, string filePath)
    {
        if (!Read(filePath).TryGetValue(key, out string[] entry))
        {
            throw new KeyNotFoundException($"Key \"{key}\" was not found in file \"{filePath}\"");
        }
        return (T)Parse(typeof(T), entry[1]);
    }

    public static T Load<T>(string key, string filePath, T defaultValue)
        => Read(filePath).TryGetValue(key, out string[] entry) ? (T)Parse(typeof(T), entry[1]) : defaultValue;

    public static void Save<T>(string key, T value, string filePath)
    {
        Dictionary<string, string[]> keys = Read(filePath);
        keys[key] = new[] { typeof(T).Name, Format(value) };
        Write(filePath, keys);
    }

    private static Dictionary<string, string[]> Read(string filePath)
    {
        var keys = new Dictionary<string, string[]>();
        // The path is taken as given, relative to the working folder. ES3 resolves a relative path
        // under Application.persistentDataPath.
        if (!File.Exists(filePath)) { return keys; }
        foreach (string line in File.ReadAllLines(filePath))
        {
            string[] f = line.Split('\t');
            if (f.Length == 3) { keys[f[0]] = new[] { f[1], Unescape(f[2]) }; }
        }
        return keys;
    }

    private static void Write(string filePath, Dictionary<string, string[]> keys)
    {
        var text = new StringBuilder();
        foreach (KeyValuePair<string, string[]> kv in keys)
        {
            text.Append(kv.Key).Append('\t').Append(kv.Value[0]).Append('\t').Append(Escape(kv.Value[1])).Append('\n');
        }
        File.WriteAllText(filePath, text.ToString());
    }

    private static string Format(object value) => value switch
    {
        null => "",
        Vector3 v => Format(v.x) + "," + Format(v.y) + "," + Format(v.z),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString(),
    };

    private static object Parse(Type t, string s)
    {
        if (t == typeof(Vector3))
        {
            string[] p = s.Split(',');
            return new Vector3((float)Parse(typeof(float), p[0]), (float)Parse(typeof(float), p[1]), (float)Parse(typeof(float), p[2]));
        }
        if (t.IsEnum) { return Enum.Parse(t, s); }
        return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
    }

    private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

    private static string Unescape(string s)
    {
        var o = new StringBuilder(s.Length);
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] != '\\' || i + 1 == s.Length) { o.Append(s[i]); continue; }
            char c = s[++i];
            o.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
        }
        return o.ToString();
    }
}
