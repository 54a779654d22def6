// Stand-in for Anti-Cheat Toolkit: values kept hidden in memory, and preferences kept in PlayerPrefs
// with name and value encrypted with the crypto key.
using System;
using System.Text;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredInt
    {
        private int key, hidden;

        public ObscuredInt(int value)
        {
            key = System.Random.Shared.Next();
            hidden = value ^ key;
        }

        public static implicit operator ObscuredInt(int value) => new ObscuredInt(value);
        public static implicit operator int(ObscuredInt value) => value.hidden ^ value.key;
    }

    public struct ObscuredBool
    {
        private ObscuredInt hidden;

        public static implicit operator ObscuredBool(bool value) => new ObscuredBool { hidden = value ? 1 : 0 };
        public static implicit operator bool(ObscuredBool value) => value.hidden != 0;
    }

    public static class ObscuredPrefs
    {
        private static string cryptoKey = "obscured";

        public static void SetNewCryptoKey(string newKey)
        {
            cryptoKey = newKey;
        }

        // XOR with the key's characters; kept as Base64.
        private static byte[] Xor(byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] ^= (byte)cryptoKey[i % cryptoKey.Length];
            return bytes;
        }

        private static string Encrypt(string text) => Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(text)));

        private static string Decrypt(string text) => Encoding.UTF8.GetString(Xor(Convert.FromBase64String(text)));

        public static bool HasKey(string key) => PlayerPrefs.HasKey(Encrypt(key));

        public static void SetInt(string key, int value) => PlayerPrefs.SetString(Encrypt(key), Encrypt(value.ToString()));

        public static int GetInt(string key, int defaultValue = 0) =>
            HasKey(key) && int.TryParse(Decrypt(PlayerPrefs.GetString(Encrypt(key))), out int value) ? value : defaultValue;

        public static void SetBool(string key, bool value) => SetInt(key, value ? 1 : 0);

        public static bool GetBool(string key, bool defaultValue = false) => GetInt(key, defaultValue ? 1 : 0) == 1;

        public static void Save() => PlayerPrefs.Save();
    }
}

namespace CodeStage.AntiCheat.Detectors
{
    // A plain stand-in: records that detection started, and detects nothing.
    public static class ObscuredCheatingDetector
    {
        public static bool IsRunning { get; private set; }

        public static void StartDetection()
        {
            IsRunning = true;
        }
    }
}
