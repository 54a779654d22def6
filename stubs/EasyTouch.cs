// Stand-in for EasyTouch, the touch input device: the host touches the screen at a world point and
// the picked object is the active one whose enabled BoxCollider2D holds it.
using System.Linq;
using UnityEngine;

public static class EasyTouch
{
    public delegate void TouchDownHandler(Gesture gesture);

    public static event TouchDownHandler On_TouchDown;

    public static bool enabled { get; private set; } = true;

    public static void SetEnabled(bool enable)
    {
        enabled = enable;
    }

    // For the host: a touch-down at a world point; ignored while touch is off.
    public static void TouchDown(Vector2 worldPoint)
    {
        if (!enabled)
            return;
        var picked = Engine.objects.Where(o => o.activeInHierarchy).FirstOrDefault(o => o.GetComponent<BoxCollider2D>() is BoxCollider2D box && box.enabled && box.Contains(worldPoint));
        On_TouchDown?.Invoke(new Gesture { pickObject = picked, point = worldPoint });
    }
}

public class Gesture
{
    public GameObject pickObject;
    internal Vector2 point;

    public Vector3 GetTouchToWordlPoint(float z)
    {
        return new Vector3(point.x, point.y, z);
    }
}
