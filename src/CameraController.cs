/*
 * Moves the camera up after a success or down otherwise, as a linear tween, and snaps it back to a
 * fixed start position.
 */
using UnityEngine;
using DG.Tweening;

public class CameraController : MonoBehaviour
{
    protected Transform thisTransform;
    public float deltaCameraY = 3.5f;
    public float CameraMoveDuration = 0.5f;

    void Awake()
    {
        thisTransform = transform;
    }

    // カメラを移動させる
    public void CameraMoveBy(bool isSuccess)
    {
        // Targets current y plus or minus deltaCameraY, e.g. -1.5 to 2.0, running in LateUpdate
        // and ignoring time scale.
        thisTransform.DOMoveY(thisTransform.position.y + (isSuccess ? deltaCameraY : -deltaCameraY), CameraMoveDuration)
                .SetLoops(1)
                .SetEase(Ease.Linear)
                .SetUpdate(UpdateType.Late, true);
    }

    // カメラを初期位置に
    public void ResetCamera()
    {
        thisTransform.position = new Vector3(0f, -1.5f, -10f);
    }
}
