// Stand-in for the Android Native plug-in and the device camera: a pick hands back the image file
// that the host names for it; none, or one that does not decode, gives a result that did not succeed.
using System;
using System.IO;
using UnityEngine;

namespace SA.Common.Pattern
{
    public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour, new()
    {
        // Finds or creates the one object with T.
        public static T Instance => FindObjectOfType<T>() ?? new GameObject(typeof(T).Name).AddComponent<T>();
    }
}

public class AndroidImagePickResult
{
    public bool IsSucceeded { get; internal set; }
    public Texture2D Image { get; internal set; }
}

public class AndroidCamera : SA.Common.Pattern.SA_Singleton<AndroidCamera>
{
    // For the host: the image file the device hands back on the next pick.
    public string NextImageFile;

    public event Action<AndroidImagePickResult> OnImagePicked;

    public void GetImageFromCamera()
    {
        Pick();
    }

    public void GetImageFromGallery()
    {
        Pick();
    }

    private void Pick()
    {
        string file = NextImageFile;
        NextImageFile = null;
        var image = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        bool ok = file != null && File.Exists(file) && image.LoadImage(File.ReadAllBytes(file));
        OnImagePicked?.Invoke(new AndroidImagePickResult { IsSucceeded = ok, Image = ok ? image : null });
    }
}
