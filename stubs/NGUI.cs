// Stand-in for NGUI, the UI kit: widgets that keep their state, and Localization reading the game's
// data file Resources/Localization.txt (KEY,English,Russian).
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
}

public class UILabel : MonoBehaviour
{
    public string text = "";
}

public class UISprite : MonoBehaviour
{
    public Color color = Color.white;
}

public class UIButton : MonoBehaviour
{
}

public class UITexture : MonoBehaviour
{
    public Texture2D mainTexture;
}

public class UIToggle : MonoBehaviour
{
    public bool value;
}

public static class Localization
{
    private static string[][] rows;

    public static string language = "English";

    // The text of the key in the current language; an unknown key gives the key.
    public static string Get(string key)
    {
        rows ??= File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "Localization.txt"))
            .Where(line => line.Length > 0).Select(line => line.Split(',')).ToArray();
        int column = Array.IndexOf(rows[0], language);
        var row = rows.Skip(1).FirstOrDefault(r => r[0] == key);
        return row != null && column > 0 && column < row.Length ? row[column] : key;
    }
}
