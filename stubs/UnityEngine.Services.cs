// Stand-in for the game engine (UnityEngine): the application, the machine, saved preferences and
// textures (decoded with StbImageSharp, encoded with StbImageWriteSharp).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        English,
        Russian,
        Ukrainian,
        Belarusian
    }

    public static class Application
    {
        public static bool isQuitting { get; internal set; }

        // The folder named by GAME_DATA_DIR, else one under the user's home.
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".tower-climber");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                string lang = Environment.GetEnvironmentVariable("LANG") ?? "";
                // Any LANG that does not start with ru, uk or be gives English here, while Unity
                // reads the device's language and has many more SystemLanguage values.
                return lang.StartsWith("ru") ? SystemLanguage.Russian : lang.StartsWith("uk") ? SystemLanguage.Ukrainian
                    : lang.StartsWith("be") ? SystemLanguage.Belarusian : SystemLanguage.English;
            }
        }

        /// <summary>
        /// Nothing ends here: OnApplicationQuit goes to each awoken behaviour, enabled or not, then
        /// prefs are saved and isQuitting is set, whereas Unity closes the player.
        /// </summary>
        public static void Quit()
        {
            foreach (var b in Engine.objects.SelectMany(o => o.components).OfType<MonoBehaviour>().Where(b => b.awoken).ToList())
                b.Call("OnApplicationQuit");
            PlayerPrefs.Save();
            isQuitting = true;
        }
    }

    public static class SystemInfo
    {
        public static int processorCount => Environment.ProcessorCount;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
    }

    /// <summary>
    /// Kept in a file in persistentDataPath: read on first use, written by Save and on quit.
    /// </summary>
    public static class PlayerPrefs
    {
        internal static Dictionary<string, string> cache;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.json");

        private static Dictionary<string, string> Data => cache ??= File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        private static string Get(string key, string type) => Data.TryGetValue(key, out var v) && v.StartsWith(type) ? v.Substring(2) : null;

        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static void DeleteKey(string key) => Data.Remove(key);
        public static void SetInt(string key, int value) => Data[key] = "i:" + value;
        public static int GetInt(string key, int defaultValue = 0) => Get(key, "i:") is string v ? int.Parse(v) : defaultValue;
        public static void SetFloat(string key, float value) => Data[key] = "f:" + value.ToString(CultureInfo.InvariantCulture);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, "f:") is string v ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static void SetString(string key, string value) => Data[key] = "s:" + value;
        public static string GetString(string key, string defaultValue = "") => Get(key, "s:") ?? defaultValue;

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
        }
    }

    public enum TextureFormat
    {
        RGBA32,
        ETC_RGB4
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    /// <summary>
    /// Holds RGBA pixels, rows from the top.
    /// </summary>
    public class Texture2D : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        internal byte[] pixels;

        /// <summary>
        /// The format and mipmap arguments are ignored here, and the pixels are always four bytes
        /// each, unlike Unity, which allocates in the given format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
        }

        // Takes the size of the PNG or JPEG image; false when the bytes do not decode.
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            width = image.Width;
            height = image.Height;
            pixels = image.Data;
            return true;
        }

        public byte[] EncodeToJPG()
        {
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WriteJpg(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, 75);
                return stream.ToArray();
            }
        }
    }
}
