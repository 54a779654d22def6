// Stand-ins for small helper plug-ins: the glitch screen effect (a behaviour that is only switched
// on and off), PlayerPrefsX (bools and bool arrays in PlayerPrefs) and TextureScaler (resamples a
// texture's pixels in place).
using System;
using System.Linq;
using UnityEngine;

public class CameraFilterPack_FX_Glitch1 : MonoBehaviour
{
}

public static class PlayerPrefsX
{
    public static void SetBool(string name, bool value) => PlayerPrefs.SetInt(name, value ? 1 : 0);

    public static bool GetBool(string name) => PlayerPrefs.GetInt(name) == 1;

    // The array is kept under the same key, one character a value.
    public static void SetBoolArray(string key, bool[] boolArray) => PlayerPrefs.SetString(key, string.Concat(boolArray.Select(b => b ? '1' : '0')));

    public static bool[] GetBoolArray(string key) => PlayerPrefs.GetString(key).Select(c => c == '1').ToArray();
}

public static class TextureScaler
{
    // Resamples to width x height: bilinear, or the nearest pixel for Point.
    public static void scale(Texture2D tex, int width, int height, FilterMode mode = FilterMode.Bilinear)
    {
        var result = new byte[width * height * 4];
        float sx = (float)tex.width / width, sy = (float)tex.height / height;
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                float fx = Math.Clamp((x + 0.5f) * sx - 0.5f, 0f, tex.width - 1), fy = Math.Clamp((y + 0.5f) * sy - 0.5f, 0f, tex.height - 1);
                if (mode == FilterMode.Point)
                {
                    fx = (float)Math.Round(fx);
                    fy = (float)Math.Round(fy);
                }
                int x0 = (int)fx, y0 = (int)fy, x1 = Math.Min(x0 + 1, tex.width - 1), y1 = Math.Min(y0 + 1, tex.height - 1);
                float u = fx - x0, v = fy - y0;
                for (int c = 0; c < 4; c++)
                {
                    float top = tex.pixels[(y0 * tex.width + x0) * 4 + c] * (1 - u) + tex.pixels[(y0 * tex.width + x1) * 4 + c] * u;
                    float bottom = tex.pixels[(y1 * tex.width + x0) * 4 + c] * (1 - u) + tex.pixels[(y1 * tex.width + x1) * 4 + c] * u;
                    result[(y * width + x) * 4 + c] = (byte)Math.Round(top * (1 - v) + bottom * v);
                }
            }
        tex.pixels = result;
        tex.width = width;
        tex.height = height;
    }
}
