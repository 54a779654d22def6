/*
 * Runs a game's menu, HUD, location picker, purchase window and game-over screen, and links them
 * to game logic through public delegate fields. Start builds a looping bob tween and caches the
 * earn-coins collider, then resets the HUD to the main menu. Game code drives the screens by
 * calling StartGame, OverGame, SetCurrentLocationUI and the update methods. Button handlers raise
 * the delegates so the game can respond. A CurrentScreen state, which remembers the previous
 * screen, lets LateUpdate map Escape to a back action for each screen, with a short debounce and a
 * timed exit warning.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class UIController : MonoBehaviour
{
    /// <summary>
    /// On a first start the label slides from InitPos to ToPos with EaseType. ResetUIState puts it
    /// back at InitPos.
    /// </summary>
    [Serializable]
    public class StartLabelSprite
    {
        public Transform Transform;
        public Vector3 InitPos;
        public Vector3 ToPos;
        public Ease EaseType;
    }

    [Serializable]
    public class HUDElements
    {
        public UIPanel ScoreBoard;
        public UILabel PointsLabel;
        public UIButton StartEndButton;
        public UISprite StartEndSprite;
        public UISprite PlayIcon;
        public UISprite RestartIcon;
        public UILabel CoinsLabel;
        public StartLabelSprite StartLabelSpriteObject;
        public Transform AdsWarningLabel;
        public Transform ExitWarningLabel;
    }

    [Serializable]
    public class GameOverScreen
    {
        public Transform screen;
        public UILabel BestScore;
        public UILabel CurrentScore;
        public UISprite bronzeMedal;
        public UISprite silverMedal;
        public UISprite goldMedal;
        /// <summary>
        /// EarnCoinsScreen holds both windows: EarnCoinsWindow carries the offer and
        /// EarnCoinsRewardWindow shows the amount won.
        /// </summary>
        public GameObject EarnCoinsScreen;
        public GameObject EarnCoinsWindow; 
        public GameObject EarnCoinsRewardWindow;
        public UILabel EarnCoinsAmountLabel;
        public GameObject SaveHeroWindow;
        public UILabel SaveHeroCostLabel;
        public UILabel SaveHeroVideoWatch;
    }

    [Serializable]
    public class Location
    {
        public Transform LocationGameobject;
        public bool isLocked;
        public int PriceToUnlock;
        public UITexture playerTexture;
        /// <summary>
        /// Each child of this transform is one theme label, and theme_locationIndex selects which
        /// child is active.
        /// </summary>
        public Transform ThemeLabelsTransform;
    }

    [Serializable]
    public class LocationScreen
    {
        public Transform ButtonMainMenuCharacters;
        public Transform screen;
        public Location[] AllLocations;
        public GameObject PlayButton;
        public GameObject LockButton;
        public UILabel PriceLabel;
    }

    [Serializable]
    public class PurchaseScreen
    {
        public Transform screen;
        public GameObject purchaseLabel;
        public GameObject purchaseCongr;
        public UILabel localizedPriceLabel;

        /// <summary>
        /// Set from outside the class; it decides whether the thank-you or the price label appears
        /// when the purchase window opens.
        /// </summary>
        [HideInInspector]
        public bool isSupportedDeveloper;
    }


    public HUDElements HudElements;
    public GameOverScreen GameoverScreen;
    public LocationScreen Characterscreen;
    public PurchaseScreen PurchasesScreen;
    /// <summary>
    /// The handlers below invoke these delegates directly, so the game must assign each one before
    /// its button or key can fire.
    /// </summary>
    public CommonGameDelegate StartGameEvent;
    public CommonGameDelegate EndGameEvent;
    public CommonGameDelegate PurchaseEvent;
    public CommonGameDelegate RewardedVideoEvent;
    public CommonGameDelegate NativeCameraStartEvent;
    public CommonGameDelegate NativeGalleryStartEvent;
    public CommonGameDelegate SaveHeroEvent;
    public LocationChanged LocationChooseEvent;
    public LocationThemeChanged LocationChangedEvent;
    public LocationChanged LocationUnlockEvent;
    public LocationChanged ThemeChangedEvent;
    public CommonGameBoolDelegate SoundSetEvent;
    public CommonGameDelegate ExitEvent;
    /// <summary>
    /// OverGame sets this to true and ResetUIState sets it back to false.
    /// </summary>
    public bool isRestarting;


    /// <summary>
    /// Built in PrepareAnimationUI; paused when play starts and restarted on reset and game over.
    /// </summary>
    protected Tween startEndSpriteTween;
    /// <summary>
    /// Index into Characterscreen.AllLocations, wrapped by the left and right buttons so it stays
    /// within the array.
    /// </summary>
    private int locationIndex;
    /// <summary>
    /// Theme selection shared by every location; it is reset to 0 when the user-texture location is
    /// shown.
    /// </summary>
    private int theme_locationIndex;

    private string localizedPrice;

    private BoxCollider2D EarnCoinsCollider;

    public enum UIScreens
    {
        MAINMENU,
        LOCATIONMENU,
        PURCHASEMENU,
        INGAME,
        INGAMEEND,
        PREPARETOQUIT
    }

    private UIScreens currentScreen;
    /// <summary>
    /// Holds the screen that was current before the last assignment, so LateUpdate can go back to
    /// it after the exit warning runs out.
    /// </summary>
    protected UIScreens tempScreen;

    /// <summary>
    /// Every assignment copies the old value into tempScreen, including a repeated value. For
    /// example, PrepareToExit from MAINMENU leaves tempScreen at MAINMENU and currentScreen at
    /// PREPARETOQUIT.
    /// </summary>
    protected UIScreens CurrentScreen
    {
        get { return currentScreen; }
        set
        {
            tempScreen = currentScreen;
            currentScreen = value;
        }
    }

    /// <summary>
    /// currTime is when Escape was last handled or an exit began. delay is how long the exit
    /// warning lasts, and backDelay is the minimum gap between two handled Escape presses.
    /// </summary>
    private float currTime;
    private float delay = 1.5f;
    private float backDelay = 0.5f;

    private void Start()
    {
        locationIndex = 0;
        theme_locationIndex = 0;
        // PrepareAnimationUI must run first, because ResetUIState restarts the tween it creates.
        PrepareAnimationUI();
        ResetUIState();
    }

    private void LateUpdate()
    {
        // GetKey is true on every frame the key is held, so the backDelay check limits handling to
        // at most one press every 0.5 seconds.
        if (Input.GetKey(KeyCode.Escape))
        {
            if (Time.timeSinceLevelLoad < currTime + backDelay)
                return;
            switch (CurrentScreen)
            {
                case UIScreens.MAINMENU:
                    PrepareToExit();
                    break;
                case UIScreens.LOCATIONMENU:
                    CharacterScreenOnOff(false);
                    break;
                case UIScreens.PURCHASEMENU:
                    Button_OnClick_HidePurchaseWindow();
                    break;
                case UIScreens.INGAME:
                    PrepareToExit();
                    break;
                case UIScreens.INGAMEEND:
                    StartGame(true);
                    break;
                // A second Escape during the warning exits. For example, a press at t=10 enters
                // PREPARETOQUIT, and another at t=10.7 passes the 0.5 s debounce and calls
                // ExitEvent.
                case UIScreens.PREPARETOQUIT:
                    ExitEvent();
                    break;
            }
            currTime = Time.timeSinceLevelLoad;
        }
        // While the warning is up, the label stays on until currTime + delay has passed. Then it
        // is hidden and the previous screen is restored. With currTime=10, restore happens on the
        // first frame after t=11.5.
        if (CurrentScreen == UIScreens.PREPARETOQUIT || HudElements.ExitWarningLabel.gameObject.activeSelf)
        {
            if (Time.timeSinceLevelLoad > currTime + delay)
            {
                HudElements.ExitWarningLabel.gameObject.SetActive(false);
                CurrentScreen = tempScreen;
            }
            else { HudElements.ExitWarningLabel.gameObject.SetActive(true); }
        }
    }

    public void PrepareAnimationUI()
    {
        GameoverScreen.screen.gameObject.SetActive(false);
        // The getter and setter lambdas let DOTween move the sprite toward (0,5,1) over 0.5 s and
        // back again; -1 loops means it repeats without end.
        startEndSpriteTween = DOTween.To(() =>
        {
            return HudElements.StartEndSprite.transform.localPosition;
        }, x =>
        {
            HudElements.StartEndSprite.transform.localPosition = x;
        }, new Vector3(0, 5, 1), 0.5f
        ).SetLoops(-1, LoopType.Yoyo);
        // Cached once, so EarnCoinsWindow must carry a BoxCollider2D for the earn-coins code
        // below.
        EarnCoinsCollider = GameoverScreen.EarnCoinsWindow.GetComponent<BoxCollider2D>();

    }

    private void ResetUIState()
    {
        HudElements.ScoreBoard.enabled = false;
        CurrentScreen = UIScreens.MAINMENU;
        isRestarting = false;
        HudElements.StartEndSprite.color = Color.white;
        HudElements.StartEndButton.gameObject.SetActive(true);
        HudElements.StartEndSprite.transform.GetChild(0).gameObject.SetActive(true);
        HudElements.PlayIcon.gameObject.SetActive(true);
        HudElements.RestartIcon.gameObject.SetActive(false);
        Characterscreen.ButtonMainMenuCharacters.gameObject.SetActive(true);
        // Restarts the bob tween that StartGame paused.
        startEndSpriteTween.Restart(true);
        HideGameOverScreen();
        HudElements.StartLabelSpriteObject.Transform.gameObject.SetActive(true);
        // Moving the label back to InitPos lets the next StartGame slide it to ToPos again.
        HudElements.StartLabelSpriteObject.Transform.localPosition = HudElements.StartLabelSpriteObject.InitPos;
        // Zero scale is the hidden state that ShowAdsWarning checks for.
        HudElements.AdsWarningLabel.localScale = Vector3.zero;
        GameoverScreen.SaveHeroWindow.SetActive(false);
    }

    private void ShowGameOverScreen(int currscore, int bestscore, int medal, bool isSupported = false)
    {
        CurrentScreen = UIScreens.INGAMEEND;
        // Starting at zero scale and easing to one with OutBack gives the screen a pop-in.
        GameoverScreen.screen.localScale = Vector3.zero;
        GameoverScreen.screen.gameObject.SetActive(true);
        GameoverScreen.screen.DOScale(Vector3.one, 1f).SetEase(Ease.OutBack).SetLoops(1);
        GameoverScreen.CurrentScore.text = currscore.ToString();
        GameoverScreen.BestScore.text = bestscore.ToString();
        GameoverScreen.bronzeMedal.gameObject.SetActive(false);
        GameoverScreen.silverMedal.gameObject.SetActive(false);
        GameoverScreen.goldMedal.gameObject.SetActive(false);
        // 0 shows bronze, 1 shows silver and 2 shows gold. -1 or any other value leaves all three
        // hidden, because they were all cleared above.
        switch (medal)
        {
            case -1:
                GameoverScreen.bronzeMedal.gameObject.SetActive(false);
                GameoverScreen.silverMedal.gameObject.SetActive(false);
                GameoverScreen.goldMedal.gameObject.SetActive(false);
                break;
            case 0:
                GameoverScreen.bronzeMedal.gameObject.SetActive(true);
                break;
            case 1:
                GameoverScreen.silverMedal.gameObject.SetActive(true);
                break;
            case 2:
                GameoverScreen.goldMedal.gameObject.SetActive(true);
                break;
        }
        // Supported players never get the offer. Otherwise Random.Range returns a value from 0 to
        // 1, and only a value above 0.5 shows it. For example, 0.73 opens the offer window with
        // its collider on and the reward window hidden.
        if (!isSupported)
        {
            float rNumber = UnityEngine.Random.Range(0f, 1f);
            Debug.Log(rNumber);
            if (rNumber > 0.5f)
            {
                GameoverScreen.EarnCoinsScreen.SetActive(true);
                GameoverScreen.EarnCoinsWindow.SetActive(true);
                EarnCoinsCollider.enabled = true;
                GameoverScreen.EarnCoinsRewardWindow.SetActive(false);
            }
            else
                GameoverScreen.EarnCoinsScreen.SetActive(false);
        }
        else GameoverScreen.EarnCoinsScreen.SetActive(false);
    }

    private void HideGameOverScreen()
    {
        // Scales the screen down over 0.25 s and deactivates it only when the tween completes. At
        // Start the screen is already inactive.
        GameoverScreen.screen.DOScale(Vector3.zero, 0.25f).SetEase(Ease.OutBack).SetLoops(1).OnComplete(() =>
        {
            GameoverScreen.screen.gameObject.SetActive(false);
        });
    }

    public void PreparePurchaseData(string localizedPrice)
    {
        // Kept until Button_OnClick_ShowPurchaseWindow copies it into the price label.
        this.localizedPrice = localizedPrice;
    }

    public void ShowAdsWarning(bool isShow)
    {
        // Asking to hide a warning that is already at zero scale does nothing. Any other call
        // tweens from the current scale to one or zero.
        if (HudElements.AdsWarningLabel.localScale == Vector3.zero && !isShow)
            return;
        DOTween.To(() =>
        {
            return HudElements.AdsWarningLabel.localScale;
        }, x =>
        {
            HudElements.AdsWarningLabel.localScale = x;
        }, isShow ? Vector3.one : Vector3.zero, 0.5f)
            .SetLoops(1).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// Shows either the video option or the cost label, never both. HideSaveWindow turns both off,
    /// so the next call starts from a clean state.
    /// </summary>
    public void ShowSaveWindow(int costAmount, bool showVideoFeature)
    {
        GameoverScreen.SaveHeroWindow.SetActive(true);
        if (showVideoFeature)
        {
            GameoverScreen.SaveHeroVideoWatch.gameObject.SetActive(true);
        }
        else
        {
            GameoverScreen.SaveHeroCostLabel.gameObject.SetActive(true);
            GameoverScreen.SaveHeroCostLabel.text = costAmount.ToString();
        }
    }

    public void HideSaveWindow()
    {
        GameoverScreen.SaveHeroWindow.SetActive(false);
        GameoverScreen.SaveHeroVideoWatch.gameObject.SetActive(false);
        GameoverScreen.SaveHeroCostLabel.gameObject.SetActive(false);
    }

    public void UpdateCoins(int value)
    {
        HudElements.CoinsLabel.text = value.ToString();
    }

    public void UpdatePoints(int value)
    {
        HudElements.PointsLabel.text = value.ToString();
    }

    public void StartGame(bool isRestart)
    {
        HudElements.StartEndButton.gameObject.SetActive(false);
        CurrentScreen = UIScreens.INGAME;
        HudElements.ScoreBoard.enabled = true;
        // On a first start, StartGameEvent is raised before the menu elements are hidden and the
        // start label slides away.
        if (!isRestart)
        {
            StartGameEvent();
            startEndSpriteTween.Pause();
            Characterscreen.ButtonMainMenuCharacters.gameObject.SetActive(false);
            HudElements.StartEndSprite.gameObject.SetActive(false);
            HudElements.StartLabelSpriteObject.Transform.DOLocalMove(HudElements.StartLabelSpriteObject.ToPos, 0.8f, false).SetEase(HudElements.StartLabelSpriteObject.EaseType);
        }
        else
        {
            // A restart raises EndGameEvent and then goes back to the main menu, which overwrites
            // the INGAME state set above. The player must press start again to play.
            EndGameEvent();
            ResetUIState();
        }
    }

    public void OverGame(int currscore, int bestscore, int medal, bool isSupported = false, int coinsTotal = 0)
    {
        HudElements.StartEndButton.gameObject.SetActive(true);
        HudElements.StartEndSprite.gameObject.SetActive(true);
        // Hides the sprite's first child and swaps the play icon for the restart icon, so the same
        // button now restarts.
        HudElements.StartEndSprite.transform.GetChild(0).gameObject.SetActive(false);
        HudElements.StartEndSprite.color = Color.white;
        HudElements.PlayIcon.gameObject.SetActive(false);
        HudElements.RestartIcon.gameObject.SetActive(true);
        startEndSpriteTween.Restart(true);
        ShowGameOverScreen(currscore, bestscore, medal, isSupported);
        isRestarting = true;
    }

    /// <summary>
    /// Stores the lock state and price, shows the location and switches between the lock and play
    /// buttons. A price of 0 shows the localized "open" text. The index must be inside
    /// AllLocations.
    /// </summary>
    public void SetCurrentLocationUI(int index, bool isLocked, int price)
    {
        Characterscreen.AllLocations[index].isLocked = isLocked;
        Characterscreen.AllLocations[index].PriceToUnlock = price;
        Characterscreen.AllLocations[index].LocationGameobject.gameObject.SetActive(true);
        Characterscreen.LockButton.gameObject.SetActive(Characterscreen.AllLocations[index].isLocked);
        Characterscreen.PlayButton.gameObject.SetActive(!Characterscreen.AllLocations[index].isLocked);
        if (Characterscreen.AllLocations[index].PriceToUnlock == 0)
        {
            Characterscreen.PriceLabel.text = Localization.Get("open");
        } else
        {
            Characterscreen.PriceLabel.text = Characterscreen.AllLocations[index].PriceToUnlock.ToString();
        }
        if (index == (int)Locations.USER_TEXTURE)
        {
            // The previously active theme label is turned off before the selection is reset to
            // child 0, so only one label stays visible.
            Characterscreen.AllLocations[index].ThemeLabelsTransform.GetChild(theme_locationIndex).gameObject.SetActive(false);
            theme_locationIndex = 0;
            Characterscreen.AllLocations[index].ThemeLabelsTransform.GetChild(0).gameObject.SetActive(true);

            ThemeChangedEvent(theme_locationIndex);
        }
        else SetPlayButton(true);
    }

    public void SetPlayButton(bool enable)
    {
        // Toggles the parent object, so everything grouped with the play button is shown or hidden
        // with it.
        Characterscreen.PlayButton.transform.parent.gameObject.SetActive(enable);
    }

    public void UpdateCoinsRewardUI(int amount)
    {
        GameoverScreen.EarnCoinsWindow.SetActive(false);
        GameoverScreen.EarnCoinsRewardWindow.SetActive(true);
        GameoverScreen.EarnCoinsAmountLabel.text = amount.ToString();
        // Keeps the collider enabled while the reward window is shown.
        EarnCoinsCollider.enabled = true;

    }

    public void UpdatePlayerTexture(Texture2D tex)
    {
		Characterscreen.AllLocations[(int)Locations.USER_TEXTURE].playerTexture.mainTexture = tex;
        // Raised with the current theme so listeners can respond to the new texture.
        ThemeChangedEvent(theme_locationIndex);
    }

    private void CharacterScreenOnOff(bool on)
    {
        Characterscreen.screen.gameObject.SetActive(on);
        CurrentScreen = (on ? UIScreens.LOCATIONMENU : UIScreens.MAINMENU);
        // The score board is enabled while the location screen is open and disabled on return to
        // the main menu.
        HudElements.ScoreBoard.enabled = on;
    }

    private void PrepareToExit()
    {
        // Resetting currTime makes the exit warning last the full delay from this call.
        currTime = Time.timeSinceLevelLoad;
        CurrentScreen = UIScreens.PREPARETOQUIT;
    }

    #region OnClickEvents

    public void Button_OnClick_Characters()
    {
        Debug.Log("Button_OnClick_Characters");
        CharacterScreenOnOff(true);
    }
		
    public void Button_OnClick_CharactersChoose()
    {
        Debug.Log("Button_OnClick_Characters");
        // A locked location asks the game to unlock it. An unlocked one closes the screen and
        // reports the chosen location and theme together.
        if (Characterscreen.AllLocations[locationIndex].isLocked)
        {
            LocationUnlockEvent(locationIndex);
        }
        else {
            CharacterScreenOnOff(false);
            LocationChangedEvent(locationIndex, theme_locationIndex);
        }
    }

    public void Toggle_OnValueChange_CharactersChoose(UIButton t)
    {
        Debug.Log(t.name);
    }

    public void Button_OnClick_LocationChooseLeft()
    {
        // Hides the current location before moving. This method does not activate the newly chosen
        // one.
        Characterscreen.AllLocations[locationIndex].LocationGameobject.gameObject.SetActive(false);
        if (locationIndex != 0)
        {
            locationIndex--;
        }
        else
        {
            // Wraps around: index 0 goes to the last location.
            locationIndex = Characterscreen.AllLocations.Length - 1;
        }
        LocationChooseEvent(locationIndex);
    }

    public void Button_OnClick_LocationChooseRight()
    {
        Characterscreen.AllLocations[locationIndex].LocationGameobject.gameObject.SetActive(false);
        if (locationIndex != Characterscreen.AllLocations.Length - 1)
        {
            locationIndex++;
        }
        else
        {
            // Wraps around: the last location goes back to index 0.
            locationIndex = 0;
        }
        LocationChooseEvent(locationIndex);
    }

    public void Button_OnClick_ThemeChooseRight()
    {
        Characterscreen.AllLocations[locationIndex].ThemeLabelsTransform.GetChild(theme_locationIndex).gameObject.SetActive(false);
        // The theme range is tied to the location count, not to the number of label children. With
        // 4 locations, the index cycles 0, 1, 2, 0.
        if (theme_locationIndex != Characterscreen.AllLocations.Length - 2)
        {
            theme_locationIndex++;
        }
        else
        {
            theme_locationIndex = 0;
        }
        Characterscreen.AllLocations[locationIndex].ThemeLabelsTransform.GetChild(theme_locationIndex).gameObject.SetActive(true);
        ThemeChangedEvent(theme_locationIndex);
    }
    public void Button_OnClick_ThemeChooseLeft()
    {
        Characterscreen.AllLocations[locationIndex].ThemeLabelsTransform.GetChild(theme_locationIndex).gameObject.SetActive(false);
        if (theme_locationIndex != 0)
        {
            theme_locationIndex--;
        }
        else
        {
            // Going left from 0 wraps to AllLocations.Length - 2, the same upper bound the right
            // button uses.
            theme_locationIndex = Characterscreen.AllLocations.Length - 2;
        }
        Characterscreen.AllLocations[locationIndex].ThemeLabelsTransform.GetChild(theme_locationIndex).gameObject.SetActive(true);
        ThemeChangedEvent(theme_locationIndex);
    }

    public void Button_OnClick_ShowPurchaseWindow()
    {
        // Recentering before showing opens the window at the parent's origin.
        PurchasesScreen.screen.localPosition = Vector3.zero;
        PurchasesScreen.screen.gameObject.SetActive(true);
        PurchasesScreen.purchaseCongr.SetActive(PurchasesScreen.isSupportedDeveloper);
        PurchasesScreen.purchaseLabel.SetActive(!PurchasesScreen.isSupportedDeveloper);
        PurchasesScreen.localizedPriceLabel.text = localizedPrice;
        // Setting PURCHASEMENU lets Escape close this window.
        CurrentScreen = UIScreens.PURCHASEMENU;
    }

    public void Button_OnClick_HidePurchaseWindow()
    {
        PurchasesScreen.screen.gameObject.SetActive(false);
        PurchasesScreen.purchaseCongr.SetActive(false);
        PurchasesScreen.purchaseLabel.SetActive(false);
        CurrentScreen = UIScreens.MAINMENU;
    }

    public void Button_OnClick_SupportDeveloper()
    {
        PurchaseEvent();
    }

    public void Button_OnClick_EarnCoins()
    {
        Debug.Log("Earn Coins Video start!");
        RewardedVideoEvent();
    }

    public void Button_OnToggle_Sound(bool b)
    {
        SoundSetEvent(b);
    }

    public void SetToggleState(bool v)
    {
        // The object's third child must carry a UIToggle. Setting its value updates the on-screen
        // toggle state.
        Characterscreen.ButtonMainMenuCharacters.GetChild(2).GetComponent<UIToggle>().value = v;
    }

    public void Button_OnCameraClick()
    {
        Debug.Log("Button_OnCameraClick");
        NativeCameraStartEvent();
    }

    public void Button_OnGalleryClick()
    {
        Debug.Log("Button_OnGalleryClick");
        NativeGalleryStartEvent();
    }

    public void Button_OnSaveHeroClick()
    {
        SaveHeroEvent();
    }

    #endregion
}
