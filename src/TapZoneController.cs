/*
 * Drives a single tap target that the player must touch. When the prepare delegate fires with a
 * zone index, height and start y, ShowTap picks a display mode, places the target and starts
 * DOTween loops for pulsing, movement or fading. EasyTouch touch-down events go to the success,
 * failure or coin delegates depending on which object was picked under the finger. HideTap ends a
 * round by turning input off, telling coin listeners the coin is gone and fading the target out
 * before calling back. ResetTapZone restores the still starting mode and the animated first-tap
 * hint, and input stays off until ShowTap turns it back on.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class TapZoneController : MonoBehaviour
{
    /// <summary>
    /// Hint object shown before the first successful tap; ResetTapZone animates it and a successful
    /// non-coin tap hides it.
    /// </summary>
    public Transform firstTapPosition;
    /// <summary>
    /// From zone index 5 up, targets are placed relative to this camera's y instead of being
    /// stacked by zone height.
    /// </summary>
    public Transform cameraTransform;
    /// <summary>
    /// While the component is enabled, ShowTap is subscribed to this delegate, so invoking it from
    /// outside starts a new round.
    /// </summary>
    public OnTapZonePrepare OnTapZonePrepareEvent;
    public OnTapZoneSuccess OnTapZoneSuccessEvent;
    public OnTapZoneFailure OnTapZoneFailureEvent;

    public OnCoinZoneSuccess OnCoinZoneSuccessEvent;
    public OnCoinZonePrepare OnCoinZonePrepareEvent;
    public OnCoinZoneFailed OnCoinZoneFailedEvent;

    protected Transform thisTransform;
    protected tk2dSprite defaultTapSprite;

    protected tk2dSprite trueTapSprite;
    protected tk2dSpriteAnimator trueTapSpriteAnimator;

    protected Transform FXTapSprite;

    /// <summary>
    /// Divides the tween durations in ShowTap; it is set to 1 each round and raised for zone
    /// indices above 10.
    /// </summary>
    private float speedMultiplier = 1f;

    public enum ShowType
    {
        NONE,
        POSITION,
        MOVEMENT,
        HIDING
    };
    /// <summary>
    /// GenerateShowMode picks these three modes each round: showingType sets the start position,
    /// movingType the movement tween, and hidingType any fade.
    /// </summary>
    private ShowType showingType;

    public enum MoveType
    {
        NONE,
        STILL,
        RANDOMPOS,
        RANDOMHIDESHOW,
        VERTICAL,
        HORIZONTAL,
        CURVE,
        RANDOMCURVE
    };
    private MoveType movingType;

    public enum HideType
    {
        NONE,
        SHOWANDHIDE,
        BLINKING
    }
    private HideType hidingType;

    public float wallBorderLeft = -5f;
    public float wallBorderRight = 5f;

    [System.Serializable]
    public class MovementSettings
    {
        public float movementTime;

        public Vector3[] curvePathPoints;

        public float showHideSpeed;
        public float showHideWait;

        public float blinkSpeed;
        public float blinkWait;
    }
    public MovementSettings movementSettings;

    /// <summary>
    /// scaleTween is created once and restarted on later rounds; tapTween is killed and replaced in
    /// each ShowTap; tapHideTween is killed in HideTap.
    /// </summary>
    private Tween scaleTween;
    private Tween tapTween;
    private Tween tapHideTween;

    private Vector3[] path;
    /// <summary>
    /// Either 1 or -1; it picks which end a horizontal or vertical move starts from.
    /// </summary>
    private int direction = 1;

    /// <summary>
    /// Relies on child order: child 0 is the pulsing default sprite, child 1 holds the success
    /// sprite and its animator, and the last child is the effect object.
    /// </summary>
    void Awake()
    {
        thisTransform = GetComponent<Transform>();
        defaultTapSprite = thisTransform.GetChild(0).GetComponent<tk2dSprite>();

        trueTapSprite = thisTransform.GetChild(1).GetComponent<tk2dSprite>();
        trueTapSpriteAnimator = thisTransform.GetChild(1).GetComponent<tk2dSpriteAnimator>();

        FXTapSprite = thisTransform.GetChild(thisTransform.childCount - 1);
    }

    void Start()
    {
        // Touch input starts off and is turned on only by ShowTap or EasyTouchActive.
        EasyTouch.SetEnabled(false);
    }

    void EasyTouch_On_TouchDown(Gesture gesture)
    {
        if (gesture.pickObject != null)
        {
            // A coin hit raises only the coin event and returns, so it neither counts as a zone
            // tap nor hides the first-tap hint.
            if (gesture.pickObject.name.CompareTo("Coin") == 0)
            {
                OnCoinZoneSuccessEvent();
                return;
            }

            OnTapZoneSuccessEvent(gesture.GetTouchToWordlPoint(0));
            HideFirstTap();
        }
        else
        {
            // Touching empty space reports a miss at the world point under the first touch.
            OnTapZoneFailureEvent(gesture.GetTouchToWordlPoint(0));
        }
    }

    void OnEnable()
    {
        // This subscription is paired with the removal in OnDisable, so a disabled controller
        // ignores both rounds and touches.
        OnTapZonePrepareEvent += new OnTapZonePrepare(ShowTap);
        EasyTouch.On_TouchDown += new EasyTouch.TouchDownHandler(EasyTouch_On_TouchDown);
    }

    void OnDisable()
    {
        OnTapZonePrepareEvent -= new OnTapZonePrepare(ShowTap);
        EasyTouch.On_TouchDown -= new EasyTouch.TouchDownHandler(EasyTouch_On_TouchDown);
    }

    public void ResetTapZone()
    {
        showingType = ShowType.POSITION;
        movingType = MoveType.STILL;
        hidingType = HideType.NONE;

        FXTapSprite.gameObject.SetActive(true);
        defaultTapSprite.gameObject.SetActive(true);
        firstTapPosition.gameObject.SetActive(true);

        firstTapPosition.localPosition = new Vector2(-1.25f, -0.2f);
        // Killing first stops the yoyo left by an earlier reset, so repeated resets don't stack
        // moves; the hint then swings 1 unit left and back every 0.5 s.
        firstTapPosition.DOKill();
        firstTapPosition.DOBlendableLocalMoveBy(new Vector3(-1f, 0f, 0f), 0.5f).SetLoops(-1, LoopType.Yoyo);

        EasyTouch.SetEnabled(false);
    }

    void EasyTouchReset()
    {
        EasyTouch.SetEnabled(true);
    }

    public void EasyTouchActive(bool active)
    {
        EasyTouch.SetEnabled(active);
    }

    void HideFirstTap()
    {
        if (firstTapPosition.gameObject.activeSelf == true)
        {
            firstTapPosition.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Zone 0 stays still, zones 1 to 3 move in a straight line, and higher zones also show a coin
    /// and get a random mode.
    /// </summary>
    void GenerateShowMode(int zoneNum)
    {
        speedMultiplier = 1f;

        if (zoneNum == 0)
        {
            showingType = ShowType.POSITION;
            movingType = MoveType.STILL;
            hidingType = HideType.NONE;
        }
        else if (zoneNum > 3)
        {
            ShowCoin(zoneNum);
            //случайным образом генерируем тип воспроизведения
            int showType;
            // The int overload of Random.Range excludes the max, so values run 0..99 and >90 hits
            // 9 of 100.
            if (Random.Range(0, 100) > 90) //если везунчик - то вообще все по хардкору
            {
                showingType = ShowType.POSITION;
                movingType = MoveType.RANDOMPOS;
                hidingType = HideType.NONE;
            }
            else
            {
                // Of the rest, 71..99 gives straight movement, 41..70 gives hide-and-show, and
                // 0..40 gives a curve.
                showType = Random.Range(0, 100);
                if (showType > 70)
                {
                    showingType = ShowType.MOVEMENT;
                    // A result >50 covers 51..99, so horizontal is chosen 49 times in 100.
                    if (Random.Range(0, 100) > 50)
                    { //двигаемся горизнотально
                        movingType = MoveType.HORIZONTAL;
                    }
                    else
                    { //вертикально
                        movingType = MoveType.VERTICAL;
                    }
                    hidingType = HideType.NONE;
                }
                else if (showType > 40 && showType <= 70)
                {
                    showingType = ShowType.HIDING;
                    movingType = MoveType.RANDOMHIDESHOW;
                    hidingType = HideType.SHOWANDHIDE;
                }
                else
                {
                    showingType = ShowType.MOVEMENT;
                    if (Random.Range(0, 100) > 50)
                    { //двигаемся по кривой
                        movingType = MoveType.CURVE;
                    }
                    else
                    { //по случайной кривой
                        movingType = MoveType.RANDOMCURVE;
                    }
                    hidingType = HideType.NONE;
                }
            }


            //если позже тапать помучительнее :)
            if (zoneNum > 10)
            {
                // Zone 11 gives Ceil(1.1)+1 = 3, zone 20 also gives 3, and zone 21 gives 4.
                speedMultiplier = Mathf.Ceil(zoneNum / 10f) + 1;
            }
        }
        else
        {
            // Zones 1 to 3, and any negative index, move in a straight line at normal speed.
            showingType = ShowType.MOVEMENT;
            if (Random.Range(0, 100) > 50)
            { //двигаемся горизнотально
                movingType = MoveType.HORIZONTAL;
            }
            else
            { //вертикально
                movingType = MoveType.VERTICAL;
            }
            hidingType = HideType.NONE;
        }
    }

    void ShowTap(int zoneNum, float zoneHeight, float yStart)
    {
        GenerateShowMode(zoneNum);

        defaultTapSprite.gameObject.SetActive(true);
        defaultTapSprite.color = new Color(1f, 1f, 1f, 1f);

        if (zoneNum == 0)
        {
            // For the first zone, touches are accepted only after 0.5 s.
            Invoke("EasyTouchReset", 0.5f);
        }
        else
        {
            EasyTouch.SetEnabled(true);
        }

        if (scaleTween == null)
        {
            scaleTween = DOTween.To(() => { return defaultTapSprite.scale; }, x => defaultTapSprite.scale = x, new Vector3(1f, 1f, 1f), 0.5f).SetLoops(-1, LoopType.Yoyo);
        }
        else
        {
            scaleTween.Restart(true);
        }

        // Only one movement tween may drive the transform, so the previous round's tween is
        // killed.
        if (tapTween != null)
        {
            tapTween.Kill();
        }

        // With zoneHeight 2, zone 2 gives 2*3 = 6, and with yStart 0 the centred target sits at 6
        // + 1 = 7. From zone 5 on, the zone sits two heights above the camera.
        float currZoneY = (zoneNum < 5) ? zoneHeight * (zoneNum + 1) : cameraTransform.position.y + zoneHeight * 2;

        //отобразили в позиции
        switch (showingType)
        {
            case ShowType.NONE:
            case ShowType.POSITION:
                thisTransform.position = new Vector2(0, currZoneY + yStart + zoneHeight / 2);
                break;

            case ShowType.MOVEMENT:
                thisTransform.position = new Vector2(0, currZoneY + yStart + zoneHeight / 2);
                break;

            case ShowType.HIDING:
                // Places the target at a random x between the walls and between a quarter and the
                // full zone height above the zone's base.
                thisTransform.position = new Vector2(Random.Range(wallBorderLeft, wallBorderRight), currZoneY + yStart + Random.Range(zoneHeight / 4, zoneHeight));
                break;
        }

        //анимируем
        switch (movingType)
        {
            case MoveType.NONE:
            case MoveType.STILL:
                break;
            case MoveType.RANDOMPOS:
                thisTransform.position = new Vector2(0, currZoneY + yStart + Random.Range(zoneHeight / 4, zoneHeight));
                break;
            case MoveType.HORIZONTAL:
                direction = 1;
                if (Random.Range(0, 100) > 50)
                {
                    direction = -1;
                }
                // With the default walls -5 and 5, direction 1 runs from -5 to 5 and direction -1
                // from 5 to -5, then yoyos back.
                thisTransform.position = new Vector2(wallBorderLeft * direction, currZoneY + yStart + zoneHeight / 2);
                tapTween = thisTransform.DOLocalMoveX(wallBorderRight * direction, movementSettings.movementTime / speedMultiplier).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
                break;
            case MoveType.VERTICAL:
                direction = 1;
                if (Random.Range(0, 100) > 50)
                {
                    direction = -1;
                }
                // Starts 0.5 inside the walls, at the zone's bottom when moving up or its top when
                // moving down; the relative tween then travels one zone height.
                thisTransform.position = new Vector2(Random.Range(wallBorderLeft + 0.5f, wallBorderRight - 0.5f), currZoneY + yStart + ((direction == -1) ? zoneHeight : 0f));
                tapTween = thisTransform.DOLocalMoveY(zoneHeight * direction, movementSettings.movementTime / speedMultiplier).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear).SetRelative(true);
                break;
            case MoveType.CURVE:
                // The configured points are copied so that reversing and offsetting them leave the
                // serialized settings unchanged.
                path = new Vector3[movementSettings.curvePathPoints.Length];
                movementSettings.curvePathPoints.CopyTo(path, 0);

                if (Random.Range(0, 100) > 50)
                {
                    System.Array.Reverse(path);
                }

                for (int i = 0; i < path.Length; i++)
                {
                    path[i] += new Vector3(0f, (zoneNum < 5) ? zoneHeight * (zoneNum - 1) : cameraTransform.position.y, 0f);
                }
                thisTransform.position = path[0];
                // The duration adds 2 before scaling: movementTime 4 and multiplier 2 give 4/2 +
                // 2/2 = 3 s per leg.
                tapTween = thisTransform.DOPath(path, movementSettings.movementTime / speedMultiplier + 2 / speedMultiplier, PathType.Linear, PathMode.Sidescroller2D).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
                break;
            case MoveType.RANDOMCURVE:
                // The int Range excludes 10, giving 5 to 9 random points inside the zone; each
                // point adds one second to the duration before scaling.
                int pointNumber = Random.Range(5, 10);
                path = new Vector3[pointNumber];
                for (int i = 0; i < pointNumber; i++)
                {
                    path[i] = new Vector2(Random.Range(wallBorderLeft + 0.5f, wallBorderRight - 0.5f), currZoneY + yStart + Random.Range(zoneHeight / 4, zoneHeight));
                }
                thisTransform.position = path[0];
                tapTween = thisTransform.DOPath(path, movementSettings.movementTime / speedMultiplier + pointNumber / speedMultiplier, PathType.Linear, PathMode.Sidescroller2D).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
                break;
            case MoveType.RANDOMHIDESHOW:
                // With SetRelative, the end value 0 is added to the current X scale, so the scale
                // holds. The loop acts as a timer of showHideSpeed/speedMultiplier seconds, and
                // each step moves the target to a new random spot.
                tapTween = thisTransform.DOScaleX(0f, movementSettings.showHideSpeed / speedMultiplier).SetLoops(-1).SetEase(Ease.Linear).SetRelative(true)
                .OnStepComplete(() =>
                {
                    thisTransform.position = new Vector2(Random.Range(wallBorderLeft, wallBorderRight), currZoneY + yStart + Random.Range(zoneHeight / 4, zoneHeight));
                });
                break;
        }

        switch (hidingType)
        {
            case HideType.NONE:
                break;
            case HideType.SHOWANDHIDE:
                // Fades the sprite to 5% alpha and back forever, so the target keeps nearly
                // vanishing while it stays tappable.
                tapHideTween = DOTween.To(() => { return defaultTapSprite.color; }, x => defaultTapSprite.color = x, new Color(1f, 1f, 1f, 0.05f), movementSettings.showHideWait / speedMultiplier).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.OutExpo);
                break;
        }
    }

    //скрывает зону
    public void HideTap(Callback callback = null, bool isSuccess = false)
    {
        // Input goes off at once so no second touch lands while the round ends; the coin failed
        // event fires on every hide, whether or not it succeeded.
        EasyTouch.SetEnabled(false);
        HideCoin();

        // scaleTween is created in ShowTap, so this expects a round to have been shown; the pulse
        // is paused and the scale snapped back to 1.
        scaleTween.Pause();
        defaultTapSprite.scale = new Vector3(1f, 1f, 1f);

        // On success the success sprite replaces the default one, plays from its first frame, then
        // fades out after 0.15 s and deactivates.
        if (isSuccess == true)
        {
            defaultTapSprite.gameObject.SetActive(false);
            trueTapSprite.gameObject.SetActive(true);

            trueTapSprite.color = new Color(1f, 1f, 1f, 1f);
            trueTapSpriteAnimator.Sprite.color = new Color(1f, 1f, 1f, 1f);
            trueTapSpriteAnimator.PlayFrom(0f);

            DOTween.To(() => { return trueTapSpriteAnimator.Sprite.color; }, x => trueTapSpriteAnimator.Sprite.color = x, new Color(1f, 1f, 1f, 0f), 0.5f).SetLoops(1, LoopType.Restart).SetDelay(0.15f).SetEase(Ease.OutExpo)
                .OnComplete(() =>
                {
                    trueTapSprite.gameObject.SetActive(false);
                });
        }

        // Killing the blink and restoring white makes the final fade start from full opacity
        // instead of wherever the blink stopped.
        if (tapHideTween != null)
        {
            tapHideTween.Kill();
            defaultTapSprite.color = Color.white;
        }

        // The callback runs only when this 0.5 s fade finishes, 0.75 s after the call, so callers
        // continue after the target is gone.
        DOTween.To(() => { return defaultTapSprite.color; }, x => defaultTapSprite.color = x, new Color(1f, 1f, 1f, 0f), 0.5f).SetLoops(1, LoopType.Restart).SetEase(Ease.OutExpo).SetDelay(0.25f)
            .OnComplete(() =>
        {
            trueTapSprite.gameObject.SetActive(false);
            if (callback != null)
            {
                callback();
            }
        });
    }

    void ShowCoin(int zoneNum)
    {
        // Lets coin listeners place a coin for this zone index.
        OnCoinZonePrepareEvent(zoneNum);
    }

    void HideCoin()
    {
        OnCoinZoneFailedEvent();
    }
}
