// ObscuredPrefs replacement (the anti-cheat package is not here): a plain key-value store kept in a text
// file, one "key=value" a line, so that coins, runners and the gift time survive a restart. It stores
// plainly and encrypts nothing; a missing key reads 0, false or "".
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredPrefs
    {
        public const string FileName = "prefs.txt";

        static Dictionary<string, string> Read() => File.Exists(FileName)
            ? File.ReadAllLines(FileName).Select(line => line.Split('=', 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        public static string GetString(string key) => Read().GetValueOrDefault(key, "");

        public static void SetString(string key, string value)
        {
            var all = Read();
            all[key] = value;
            File.WriteAllLines(FileName, all.Select(p => p.Key + "=" + p.Value));
        }

        public static int GetInt(string key) => int.TryParse(GetString(key), out var value) ? value : 0;
        public static void SetInt(string key, int value) => SetString(key, value.ToString());
        public static long GetLong(string key) => long.TryParse(GetString(key), out var value) ? value : 0;
        public static void SetLong(string key, long value) => SetString(key, value.ToString());
        public static bool GetBool(string key) => GetInt(key) == 1;
    }
}
