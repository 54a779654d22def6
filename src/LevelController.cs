/*
 * Drives one level of a tap-to-climb game: the player rises one zone per correct tap, drops one on
 * the first miss, and loses on a second miss in a row. Events from the tap-zone and UI controllers
 * enter through handlers subscribed in OnEnable. The handlers change currentPlayerZone and the
 * fall state, then move the player, camera, side scenery and scrolling background to match. Losing
 * can open a timed save window paid for with coins or an ad before GameOverLevel stores the best
 * score. The class also handles location and theme switching, unlocks, coins, sound, and a
 * player-supplied background photo kept as a JPG in persistent storage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;

public class LevelController : MonoBehaviour {
	#region External class fields
	/// <summary>
	/// Scene references for the flash, coin, glitch and save effects, set in the inspector.
	/// </summary>
	[Serializable]
	public class SimpleEffects {
		public tk2dBaseSprite FlashSprite;

		// Coins
		public GameObject CoinObject;
		public ParticleSystem CoinEffect;

		// Glitch
		public CameraFilterPack_FX_Glitch1 GlitchEffect;
		public float GlitchDuration;

		// Save
		public ParticleSystem SaveEffect;
	}
	/// <summary>
	/// Objects that make up one location's scenery; ChangePlayerLocation turns the parent of
	/// Backgrounds[0], GroundSprites and SideBackgroundSprites on and off as a group.
	/// </summary>
	[Serializable]
	public class SimpleBackground {
		public Locations CurrentLocation;
		public Transform[] Backgrounds;
		public Transform GroundSprites;
        public Transform SideBackgroundSprites;     //side sprites object to shift
        public Color MainBackgroundColor;
    }

    /// <summary>
    /// Settings for the slowly scrolling back image; HandleSideBackground moves it by
    /// PerZoneShiftVector.y per zone and resets it to InitVector3 at zone 0.
    /// </summary>
    [Serializable]
    public class SimpleBackgroundShifting
    {
        public Transform backgroundToShift;
        public Vector3 LimitShiftVector; // if Y value goes to LimitShiftVector.y (usually it's  > 0) we stop shift background
        public Vector3 PerZoneShiftVector;
        public Vector3 InitVector3;
    }

    /// <summary>
    /// Lock state and coin price of one location, indexed the same as the location enum values.
    /// </summary>
    [Serializable]
	public class LocationData {
		public bool isLocked;
		public int price;
	}
    #endregion External class fields

    #region Local user constants
    /// <summary>
    /// Size and format used to allocate and rescale the player's custom background texture.
    /// </summary>
    public const int USERTEXTUREWIDTH = 1024;
    public const int USERTEXTUREHEIGHT = 2048;
    public const TextureFormat USERTEXTUREFORMAT = TextureFormat.ETC_RGB4;
    #endregion Local user constants

    #region Local constants
    /// <summary>
    /// Zone count from which side scenery starts being moved; also the number of zones that new
    /// side pieces are placed above the player.
    /// </summary>
    public const int ZoneChangeLimit = 5;
    /// <summary>
    /// Coins that SaveHero charges, and the minimum balance needed to be offered a coin save.
    /// </summary>
    public const int SaveAmount = 15;
    #endregion Local constants

    #region Common Variables
    [Header("References")]
    public tk2dSprite[] legdeSprite;
    public SpriteRenderer background;

    /// <summary>
    /// Rebuilt by ChangePlayerLocation from the children of the active location's
    /// SideBackgroundSprites.
    /// </summary>
    public Transform[] sideBackgroundZones;
    public float sideBackgroundShiftY;
    public float zoneHeight;
    public int minRandomLedgesInZone;
    public int maxRandomLedgesInZone;
    public TapZoneController tapZoneController;
    public PlayerController playerController;
    public CameraController cameraController;
	public UIController uiController;
    public AdsController adsController;
    public SimpleBackground[] LocationsBackgrounds;
	public SimpleEffects simpleEffects;
    public SimpleBackgroundShifting simpleShiftBackground;
    /// <summary>
    /// Indexed by location; UpdateSupportMode refreshes isLocked from the profile.
    /// </summary>
    public LocationData[] allCharacters;
    #endregion Common Variables

    #region Privates & Protects
    protected Transform thisTransform;
    protected int currentPlayerZone = 0;
    /// <summary>
    /// Together with currentZones, marks the zone at which the next pool step is logged: at 10 - 5
    /// = 5, then 15 - 5 = 10, and so on.
    /// </summary>
    private int ZoneShiftDetection = 5; // every -/+5 zone in currentZoneShift, currentZones variables happens shifting
    private int currentZoneShift = 0; // for regenerating zones in the bottom of player
    private int currentZones = 10; // for regenerating zones in the bottom of player
    private List<tk2dSprite> blocks;
	private AudioClip mainThemeSong;
    private List<AudioClip> themeSongs;
    protected bool isFallOnce = false;
	private int loses = 0;
	protected bool isSaved = false;
	/// <summary>
	/// Handle of the running SaveHeroPrepare coroutine, so that SaveHero can stop it before the
	/// window times out.
	/// </summary>
	protected Coroutine saveHeroPrepare;
    protected bool isSavedWithAds = false;

    /// <summary>
    /// Step counter for moving side pieces; it runs from 1 to twice the number of side zones and
    /// then wraps to 1.
    /// </summary>
    protected int zoneIdForSide;
    protected int lastShiftIdSide;
    protected int lastLocation = 0;

	// Cached Coin
	private Renderer CoinRenderer;
	private BoxCollider2D CoinCollider;
	private Transform CoinTransform;
	private bool isCoinReady = false;
    protected Texture2D playersCachedTexture;

    /// <summary>
    /// Set when the JPG on disk should be reloaded into playersCachedTexture on the next
    /// user-texture selection.
    /// </summary>
    protected bool isCachedTextureChanged;
    /// <summary>
    /// False until the custom texture has been turned into a tk2d sprite; a newly picked image
    /// clears it so the sprite is rebuilt.
    /// </summary>
    protected bool isBackgroundCreatedFromTexture;
    protected bool isDeviceHighEnd;

    private int prevThemeIndex;

    // Decline ads
    private int losesCountLimit = 2;
    #endregion Privates & Protects

    #region Unity Callbacks
    /// <summary>
    /// Each subscription here has a matching removal in OnDisable, so handlers are never attached
    /// twice across enable cycles.
    /// </summary>
    private void OnEnable() {
        Debug.Log("--------------------LevelController OnEnable Event");
        tapZoneController.OnTapZoneSuccessEvent += TapZoneClicked;
		tapZoneController.OnTapZoneFailureEvent += TapZoneMisClicked;
		tapZoneController.OnCoinZoneSuccessEvent += CoinClicked;
		tapZoneController.OnCoinZonePrepareEvent += CoinPrepare;
		tapZoneController.OnCoinZoneFailedEvent += CoinHide;

		uiController.StartGameEvent += StartLevel;
		uiController.EndGameEvent += GameBeginLevel;
        uiController.LocationChooseEvent += SetPlayerLocation;
        uiController.LocationChangedEvent += ChangePlayerLocationAndTheme;
        uiController.LocationUnlockEvent += UnlockPlayerLocation;
        uiController.ThemeChangedEvent += SetThemeCallback;
        uiController.SoundSetEvent += SoundLocation;

        uiController.RewardedVideoEvent += StartRewardedVideo;
        uiController.ExitEvent += OnExitEvent;
        uiController.SaveHeroEvent += SaveHero;
        AndroidCamera.Instance.OnImagePicked += OnImagePickedEvent;

        uiController.NativeCameraStartEvent += StartTakingPicture;
        uiController.NativeGalleryStartEvent += StartChoosingPicture;


        adsController.RewardVideoEvent += FinishRewardedVideo;

    }
    
    private void OnDisable() {
        Debug.Log("------------------------LevelController OnDisable Event");
        tapZoneController.OnTapZoneSuccessEvent -= TapZoneClicked;
		tapZoneController.OnTapZoneFailureEvent -= TapZoneMisClicked;
		tapZoneController.OnCoinZoneSuccessEvent -= CoinClicked;
		tapZoneController.OnCoinZonePrepareEvent -= CoinPrepare;
		tapZoneController.OnCoinZoneFailedEvent -= CoinHide;

		uiController.StartGameEvent -= StartLevel;
		uiController.EndGameEvent -= GameBeginLevel;
        uiController.LocationChooseEvent -= SetPlayerLocation;
        uiController.LocationChangedEvent -= ChangePlayerLocationAndTheme;
        uiController.LocationUnlockEvent -= UnlockPlayerLocation;
        uiController.ThemeChangedEvent -= SetThemeCallback;
        uiController.SoundSetEvent -= SoundLocation;

        uiController.RewardedVideoEvent -= StartRewardedVideo;
        uiController.ExitEvent -= OnExitEvent;
        uiController.SaveHeroEvent -= SaveHero;
        AndroidCamera.Instance.OnImagePicked -= OnImagePickedEvent;

        uiController.NativeCameraStartEvent -= StartTakingPicture;
        uiController.NativeGalleryStartEvent -= StartChoosingPicture;

        adsController.RewardVideoEvent -= FinishRewardedVideo;

    }
    
    /// <summary>
    /// Awake resets the loss count, makes sure a best score key exists, and picks effect quality
    /// before Start runs.
    /// </summary>
    private void Awake() {
		loses = 0;
        InitScore();

        isCachedTextureChanged = true;
        isBackgroundCreatedFromTexture = false;

        // if device is high end we can use glitch effect
        if (SystemInfo.processorCount > 2 || SystemInfo.systemMemorySize > 512)
        {
            isDeviceHighEnd = true;
        }
        else
        {
            isDeviceHighEnd = false;
        }

        // number of loses before showing decline ad
        losesCountLimit = 3;
	}

	/// <summary>
	/// Order matters here: themeSongs must be loaded before ChangePlayerLocation picks a song, and
	/// blocks must exist before GameBeginLevel calls ClearLevel.
	/// </summary>
	private void Start() {
        themeSongs = SoundManager.GetCurrentSongList();
		SoundManager.StopMusicImmediately();

		thisTransform = transform;
		blocks = new List<tk2dSprite>();

		CoinRenderer = simpleEffects.CoinObject.GetComponent<Renderer>();
		CoinCollider = simpleEffects.CoinObject.GetComponent<BoxCollider2D>();
		CoinTransform = simpleEffects.CoinObject.transform;

        uiController.SetCurrentLocationUI(0, false, 0);
        uiController.UpdateCoins(playerController.GetCurrentPointFromProfile());

        UpdateSupportMode();

        // An old location of -1 tells ChangePlayerLocation that nothing is shown yet, so it hides
        // nothing and skips the flash.
        ChangePlayerLocation(lastLocation, -1, 0);
		GameBeginLevel();

        bool tempVal = playerController.GetPlayerSoundSetting();

        uiController.Button_OnToggle_Sound(tempVal);
        uiController.SetToggleState(tempVal);

        SoundManager.PlaySFX(clipName: "StartWelcome");
    }

    /// <summary>
    /// Copies the support flag to the purchase screen, unlocks everything for supporters, then
    /// mirrors the profile's unlocked list into allCharacters. The loop indexes allCharacters by
    /// the profile array's length, so allCharacters must be at least that long.
    /// </summary>
    public void UpdateSupportMode()
    {
        // Get support value and store in uicontroller screen
        uiController.PurchasesScreen.isSupportedDeveloper = playerController.IsSupported;

        // Unlock all chars
        if (playerController.IsSupported)
        {
            playerController.UnlockAll();
        }

        // Update array from profile
        bool[] AvailableLocations = playerController.GetAvailableLocations();
        for (int i = 0; i < AvailableLocations.Length; i++)
        {
            allCharacters[i].isLocked = !AvailableLocations[i];
        }
    }

    private void OnDrawGizmos() {
	}
	#endregion Unity Callbacks

	#region Level Methods
	protected tk2dSprite GenerateBlock(Vector2 pos) {
        return null;
    }

    /// <summary>
    /// Starts music and the first tap zone for a new run.
    /// </summary>
    protected void StartLevel() {
		PlayMusicTheme();
		tapZoneController.ResetTapZone();
		GenerateNewTapZone();

		// Show ads warning before the game that ends with an ad
		if ((loses + 1) % losesCountLimit == 0 && !playerController.IsSupported) {
			uiController.ShowAdsWarning(true);
		}
	}

    #endregion Level Methods

    #region Helpers
    //---------------------change side images before it's shows--------------

    protected void HandleSideBackground(bool success = true)
    {
        // return if side's background is absent
        if (simpleShiftBackground.backgroundToShift == null)
        {
            return;
        }

        // return sides when we starts playing
        if (currentPlayerZone == 0)
        {
            // At zone 0, stacks the side pieces sideBackgroundShiftY apart and puts the back image
            // at its start position.
            for (int i = 0; i < sideBackgroundZones.Length; i++)
            {
                sideBackgroundZones[i].localPosition = new Vector3(0, sideBackgroundShiftY * i, 0);
            }

            simpleShiftBackground.backgroundToShift.localPosition = simpleShiftBackground.InitVector3;
            return;
        }

        // Zone 4 on a failure is included because a miss from zone 5 arrives here already
        // decremented to 4.
        if (currentPlayerZone >= ZoneChangeLimit ||
            (currentPlayerZone == 4 && !success))
        {
            zoneIdForSide = success ? zoneIdForSide + 1 : zoneIdForSide - 1;

            // Only even step values move a piece, so each piece moves every second success. With 3
            // side zones, step 2 moves piece 0 to (zone + 5) * zoneHeight, 4 moves piece 1 above
            // piece 0, 6 moves piece 2, and 7 exceeds 6 and wraps to 1.
            if (zoneIdForSide > sideBackgroundZones.Length * 2 || 
                zoneIdForSide == 0)
            {
                zoneIdForSide = 1;
            }
            else
            {
                if (zoneIdForSide % 2 == 0)
                {
                    var id = (zoneIdForSide / 2) - 1;
                    if (id == 0)
                    {
                        sideBackgroundZones[id].localPosition = new Vector3(0, (currentPlayerZone + ZoneChangeLimit) * zoneHeight, 0);
                    }
                    else
                    {
                        sideBackgroundZones[id].localPosition = sideBackgroundZones[id - 1].localPosition + new Vector3(0, sideBackgroundShiftY);
                    }
                }
            }
        }

        // first check if back image is shifted to our limit
        if (Mathf.Abs(simpleShiftBackground.backgroundToShift.localPosition.y - simpleShiftBackground.LimitShiftVector.y) < simpleShiftBackground.PerZoneShiftVector.y)
        {
            return;
        }

        // shift iamge back near to normal
        simpleShiftBackground.backgroundToShift.DOLocalMoveY(simpleShiftBackground.backgroundToShift.localPosition.y + ((success ? 1 : -1) * simpleShiftBackground.PerZoneShiftVector.y), 1f / 7).SetUpdate(UpdateType.Late);

        // The clamp acts on the position before the tween moves it: x is pinned to the limit's x,
        // y is kept at or above the limit's y, and z is set to 0.
        simpleShiftBackground.backgroundToShift.localPosition = new Vector3(
                            Mathf.Clamp(simpleShiftBackground.backgroundToShift.localPosition.x, simpleShiftBackground.LimitShiftVector.x, simpleShiftBackground.LimitShiftVector.x),
                            Mathf.Clamp(simpleShiftBackground.backgroundToShift.localPosition.y, simpleShiftBackground.LimitShiftVector.y, Mathf.Infinity),
                            0
                            );

    }

    /// <summary>
    /// Deactivates first so the blocks disappear at once, since Destroy only takes effect at the
    /// end of the frame.
    /// </summary>
    protected void ClearLevel() {
		// Deactivate all gameobject
		List<GameObject> container = new List<GameObject>();
		foreach (tk2dSprite block in blocks) {
			block.gameObject.SetActive(false);
			container.Add(block.gameObject);
		}

		blocks.Clear();
		
		// Destroying all gameobject for saving memory
		foreach (GameObject part in container) {
			Destroy(part);
		}
	}


    /// <summary>
    /// Resets all zone counters and the side step state before HandleSideBackground, which relies
    /// on currentPlayerZone being 0 to restack the scenery.
    /// </summary>
    protected void GameBeginLevel() {
        currentPlayerZone = 0;
        currentZoneShift = 0;
        ZoneShiftDetection = 5;
        currentZones = 10;
        lastShiftIdSide = 1;
        zoneIdForSide = 1;
        ClearLevel();
        ShowFlash();
        
        HandleSideBackground(true);

        playerController.ResetPlayerPos();
        uiController.UpdatePoints(currentPlayerZone);
        cameraController.ResetCamera();
    }
    #endregion Helpers
    #region Sound Methods
    /// <summary>
    /// Plays the song that ChangePlayerLocation last chose, at half music volume.
    /// </summary>
    private void PlayMusicTheme() {
		SoundManager.Play(mainThemeSong, true);
        SoundManager.SetVolumeMusic(0.5f);
	}

	/// <summary>
	/// Opens the save offer and waits. WaitForSeconds uses scaled time, so at a time scale of 0.2
	/// the 1 s wait lasts about 5 real seconds. If SaveHero has not set isSaved by then, the run
	/// ends.
	/// </summary>
	protected IEnumerator SaveHeroPrepare(bool withAd = false) {
		isSaved = false;
        isSavedWithAds = withAd;
		tapZoneController.EasyTouchActive(false);

        uiController.ShowSaveWindow(SaveAmount, withAd);
        
		Time.timeScale = 0.2f; // Slowdown time
		yield return new WaitForSeconds(1f);
		Time.timeScale = 1f; // Catch up
		yield return new WaitForSeconds(0.1f);

		// Lost start
		if (!isSaved) {
            uiController.HideSaveWindow();
			tapZoneController.EasyTouchActive(true);
			GameOverLevel();
		}
	}

	/// <summary>
	/// Accepts the save offer: stops the countdown coroutine, clears the fall state so the next
	/// miss is a first fall again, charges SaveAmount coins or plays a forced ad, and restores
	/// normal time. Touch comes back 0.25 s later through RestoreTouch.
	/// </summary>
	protected void SaveHero() {
		StopCoroutine(saveHeroPrepare);

        //hide window
        uiController.HideSaveWindow();

		isFallOnce = false;
		isSaved = true;

        // For rewarded ads we don't forced them
        if (isSavedWithAds)
        {
            adsController.ShowForcedVideo();
        }
        else
        {
            playerController.CurrentCoins -= SaveAmount;
            uiController.UpdateCoins(playerController.CurrentCoins);
        }

		Time.timeScale = 1f;

        SoundManager.PlaySFX(clipName: "endgame");

        simpleEffects.SaveEffect.transform.position = playerController.ThisTransform.position;
        simpleEffects.SaveEffect.Play(true);

        Invoke("RestoreTouch", 0.25f);
	}

	/// <summary>
	/// Saves the score, flashes, and plays the fall animation. The UI result, loss counting and the
	/// ad every losesCountLimit losses (skipped for supporters) happen only when the animation's
	/// callback runs.
	/// </summary>
	protected void GameOverLevel() {
        SoundManager.PlaySFX(clipName: "endgame");

        ObscuredInt best;
        int medal;
        SaveScore(out best, out medal);
        ShowFlash();
        tapZoneController.HideTap();
		playerController.FallGameOverAnim(() => {
			uiController.OverGame(currentPlayerZone, best, medal, playerController.IsSupported);
			loses++;
			if (loses % losesCountLimit == 0) {
				if (!playerController.IsSupported)
					adsController.ShowVideo();
				loses = 0;
			}
        });
	}

	/// <summary>
	/// Creates the best score key with 0 on first launch so that later reads find a value.
	/// </summary>
	private void InitScore() {
		if (!ObscuredPrefs.HasKey("bestScore")) {
			ObscuredPrefs.SetInt("bestScore", 0);
			ObscuredPrefs.Save();
		}
	}

	/// <summary>
	/// Writes a new best when the zone beats the stored one. The medal is -1 up to zone 10, 0 for
	/// 11 to 24, 1 for 25 to 39 and 2 from 40; zone 30 gives medal 1.
	/// </summary>
	private void SaveScore(out ObscuredInt best, out int medal) {
		if (currentPlayerZone > ObscuredPrefs.GetInt("bestScore")) {
			ObscuredPrefs.SetInt("bestScore", currentPlayerZone);
			best = currentPlayerZone;
		} else {
			best = ObscuredPrefs.GetInt("bestScore");
		}

		medal = -1;
		if (currentPlayerZone > 10 && currentPlayerZone < 25) {
			medal = 0;
		} else if (currentPlayerZone >= 25 && currentPlayerZone < 40) {
			medal = 1;
		} else if (currentPlayerZone >= 40) {
			medal = 2;
		}

		// Save player profile
		playerController.PlayerSaveAll();
	}

	/// <summary>
	/// Asks the tap controller for the next zone, based on the current zone, the zone height and
	/// the level's base y.
	/// </summary>
	private void GenerateNewTapZone() {
		tapZoneController.OnTapZonePrepareEvent(currentPlayerZone, zoneHeight, thisTransform.position.y);
	}

	private void HideAndGenerateTapZone(bool isSuccess) {
		// GenerateNewTapZone is passed as the callback, so the next zone appears only after the
		// hide completes.
		tapZoneController.HideTap(new Callback(GenerateNewTapZone),isSuccess);

        if (!isSuccess)
        {
            SoundManager.PlaySFX(clipName: "ball_drop");
        }
        else
        {
            // Random.Range with ints excludes the upper bound, so the clip picked is one of
            // ball_pick_1 to ball_pick_4.
            SoundManager.PlaySFX(clipName: "ball_pick_" + UnityEngine.Random.Range(1, 5));
        }
        
        HandleSideBackground(isSuccess);
    }
	#endregion Sound Methods

	#region Player Actions
	// Click on correct zone
	private void TapZoneClicked(Vector2 clickPos) {
		currentPlayerZone++;
        HideAndGenerateTapZone(true);
        cameraController.CameraMoveBy(true);
        
        uiController.UpdatePoints(currentPlayerZone);
		playerController.MovePlayer(currentPlayerZone, zoneHeight, thisTransform.position.y, clickPos);

		// If player get two fails in Row
		if (isFallOnce) {
			isFallOnce = false;
		}

		// generating POOL ledges for future
		if (currentPlayerZone == (currentZones - ZoneShiftDetection))
		{
			Debug.Log("Generate new zone!");
			currentZoneShift = currentZones;
			currentZones = currentZones + ZoneShiftDetection;
		}
    }

	// Misclick zone
	private void TapZoneMisClicked(Vector2 clickPos)
    {
        if (currentPlayerZone == 0) {
			return;
		}

        ShowGlitch();

		if (isFallOnce) {
			// You lost
			// Check Save option
			if (playerController.CurrentCoins >= SaveAmount) {
				saveHeroPrepare = StartCoroutine(SaveHeroPrepare());
			} else {
                // Chance to show rewarded video ad
                float val = UnityEngine.Random.Range(0f, 1f);

                if (val > 0.5f && !playerController.IsSupported && adsController.IsVideoAvailableRightNow())
                {
                    saveHeroPrepare = StartCoroutine(SaveHeroPrepare(true));
                }
                else
                {
                    uiController.ShowAdsWarning(false);
                    GameOverLevel();
                }

			}
			return;
		}

		// You can fall twice in a row (moveDown)
		cameraController.CameraMoveBy(false);
		currentPlayerZone--;
		playerController.MovePlayer(currentPlayerZone, zoneHeight, thisTransform.position.y, clickPos, true);
		uiController.UpdatePoints(currentPlayerZone);
		HideAndGenerateTapZone(false);
		isFallOnce = true;
	}
	#endregion

	#region Coins Handlers
	/// <summary>
	/// The tween animates the coin's tag to its own value, so it works only as a 0.15 s timer that
	/// ignores the time scale. Touch is off from its start until it completes, while the coin
	/// effect plays and the coin hides.
	/// </summary>
	private void CoinClicked() {
        Debug.Log("add Coin!");
		playerController.CurrentCoins++;
		uiController.UpdateCoins(playerController.CurrentCoins);
		SoundManager.PlaySFX(clipName: "coin");

		DOTween.To(() => { return simpleEffects.CoinObject.tag; }, x => simpleEffects.CoinObject.tag = x, simpleEffects.CoinObject.tag, 0.15f)
			.OnStart(() => {
				EasyTouch.SetEnabled(false);

				simpleEffects.CoinEffect.Play(true);
				// Hide Coin
				CoinHide();
			})
			.OnComplete(() => {
				EasyTouch.SetEnabled(true);
			}).SetLoops(1).SetUpdate(true);
	}

	/// <summary>
	/// Runs only while no coin is showing. The roll is 0 to 99 plus a zone bonus of zone * 2,
	/// capped at 30, and a coin appears at 90 or more. Zone 0 gives a 10% chance, zone 5 gives 20%,
	/// and zone 15 or higher gives 40%.
	/// </summary>
	private void CoinPrepare(int zoneNum) {
		if (!isCoinReady) {
			UnityEngine.Random.seed = Time.frameCount; // see random generation
			int koef = UnityEngine.Random.Range(0, 100) + Mathf.Clamp(zoneNum * 2, 0, 30);
			if (koef >= 90) {
				// Set Random pos and Show Coin
				CoinTransform.localPosition = new Vector3(UnityEngine.Random.Range(-3.75f, 3.75f), UnityEngine.Random.Range(-3.75f, 3.75f), 10);
				// From() grows the coin from zero to its current scale, using unscaled time.
				CoinTransform.DOScale(Vector3.zero, 0.333f).From().SetLoops(1).SetEase(Ease.OutBack).SetUpdate(true);
				CoinRenderer.enabled = true;
				CoinCollider.enabled = true;
				isCoinReady = true;
			}
		}
	}

	/// <summary>
	/// Puts the scale back to one so the next pop-in tween grows to full size.
	/// </summary>
	private void CoinHide() {
		if (isCoinReady) {
			CoinTransform.localScale = Vector3.one;
			CoinRenderer.enabled = false;
			CoinCollider.enabled = false;
			isCoinReady = false;
		}
	}
	#endregion Coins Handlers
    #region Miscellaneous Effects & Rewards
    void RestoreTouch() {
        tapZoneController.EasyTouchActive(true);
    }

    /// <summary>
    /// Plays a rewarded ad; the reward arrives later through adsController.RewardVideoEvent and
    /// FinishRewardedVideo.
    /// </summary>
    protected void StartRewardedVideo() { // This is rewarded ads
        adsController.ShowRewardedVideo();
    }
    // Reward after ad video
    protected void FinishRewardedVideo(int amount)
    {
        Debug.Log("-------------------FinishRewardedVideo:  " + amount);
        FinishRewardCall(amount);
    }

    /// <summary>
    /// Shows the new total and the reward amount, then adds the coins and saves the profile.
    /// </summary>
    private void FinishRewardCall(int tempAmount)
    {
        uiController.UpdateCoins(playerController.CurrentCoins + tempAmount);
        uiController.UpdateCoinsRewardUI(tempAmount);
        playerController.CurrentCoins += tempAmount;
        playerController.PlayerSaveAll();
    }

    /// <summary>
    /// Fades the white overlay from clear to opaque and back, 0.15 s each way, independent of the
    /// time scale.
    /// </summary>
    protected void ShowFlash()
    {
        simpleEffects.FlashSprite.color = new Color(1,1,1,0);
        DOTween.To(() => { return simpleEffects.FlashSprite.color; }, c => simpleEffects.FlashSprite.color = c, new Color(1, 1, 1, 1), 0.15f)
                .SetLoops(2, LoopType.Yoyo).SetUpdate(UpdateType.Late, true);
    }

    protected void ShowGlitch() {
        if (isDeviceHighEnd)
        {
            StartCoroutine(StartGlitch());
        }
    }
    
    /// <summary>
    /// Turns the glitch filter on for GlitchDuration seconds of scaled time.
    /// </summary>
    protected IEnumerator StartGlitch() {
        simpleEffects.GlitchEffect.enabled = true;
        yield return new WaitForSeconds(simpleEffects.GlitchDuration);
        simpleEffects.GlitchEffect.enabled = false;
    }
    #endregion Miscellaneous Effects & Rewards
    #region Customization Changers
    /// <summary>
    /// For the user-texture location, reloads the saved JPG only when it is flagged as changed and
    /// the file exists. The existing texture object is reused, since LoadImage replaces its size
    /// and contents.
    /// </summary>
    protected void SetPlayerLocation(int index) {
        uiController.SetCurrentLocationUI(index, allCharacters[index].isLocked, allCharacters[index].price);
        // first of all load texture to current Title
        if (index == (int)Locations.USER_TEXTURE && isCachedTextureChanged &&
            File.Exists(Application.persistentDataPath + "/playersTexture.jpg")) {
            var fileData = File.ReadAllBytes(Application.persistentDataPath + "/playersTexture.jpg");
            if(playersCachedTexture == null)
                playersCachedTexture = new Texture2D(USERTEXTUREWIDTH, USERTEXTUREHEIGHT, USERTEXTUREFORMAT, false);
            playersCachedTexture.LoadImage(fileData);
            uiController.UpdatePlayerTexture(playersCachedTexture);
            isCachedTextureChanged = false;
        }
    }

    /// <summary>
    /// Play is enabled only when the chosen theme is unlocked and a custom texture has been loaded.
    /// </summary>
    protected void SetThemeCallback(int theme_index) {
        uiController.SetPlayButton(!allCharacters[theme_index].isLocked && playersCachedTexture != null);
    }
    #endregion Customization Changers

    #region Setters and getters
    /// <summary>
    /// Passes the previous location so its scenery can be hidden, then records and stores the new
    /// one.
    /// </summary>
    protected void ChangePlayerLocationAndTheme(int newLocation, int themeIndex = 0) {
        ChangePlayerLocation(newLocation,lastLocation,themeIndex);
        lastLocation = newLocation;
        playerController.SetCurrentLocation(newLocation);
        
        // Changing location of Level
        SoundManager.StopMusic();
    }

    /// <summary>
    /// Hides the old location's scenery and shows the new one's. In the user-texture case, the
    /// scenery and song come from the chosen theme, while that theme's own back images stay hidden
    /// behind the custom sprite.
    /// </summary>
    protected void ChangePlayerLocation(int newLocation, int oldLocation, int themeindex = 0) {
        if (oldLocation != -1)
        {
            // The user-texture location showed the scenery of prevThemeIndex with its back images
            // hidden, so those are turned back on before the theme's groups are hidden.
            if (oldLocation == (int)Locations.USER_TEXTURE)
            {
                foreach (Transform locObject in LocationsBackgrounds[prevThemeIndex].Backgrounds)
                {
                    locObject.gameObject.SetActive(true);
                }
                LocationsBackgrounds[newLocation].Backgrounds[0].gameObject.SetActive(true);
                LocationsBackgrounds[prevThemeIndex].Backgrounds[0].parent.gameObject.SetActive(false);
                LocationsBackgrounds[prevThemeIndex].SideBackgroundSprites.gameObject.SetActive(false);
                LocationsBackgrounds[prevThemeIndex].GroundSprites.gameObject.SetActive(false);
            }
            else
            {
                LocationsBackgrounds[oldLocation].Backgrounds[0].parent.gameObject.SetActive(false);
                LocationsBackgrounds[oldLocation].SideBackgroundSprites.gameObject.SetActive(false);
                LocationsBackgrounds[oldLocation].GroundSprites.gameObject.SetActive(false);
            }

            ShowFlash();
        }

        if (newLocation == (int)Locations.USER_TEXTURE) {
            mainThemeSong = themeSongs[themeindex];
            prevThemeIndex = themeindex;

            LocationsBackgrounds[themeindex].Backgrounds[0].parent.gameObject.SetActive(true);
            foreach (Transform locObject in LocationsBackgrounds[themeindex].Backgrounds)
            {
                locObject.gameObject.SetActive(false);
            }
            
            LocationsBackgrounds[themeindex].SideBackgroundSprites.gameObject.SetActive(true);
            LocationsBackgrounds[themeindex].GroundSprites.gameObject.SetActive(true);

            // set new image to background
            background.color = LocationsBackgrounds[newLocation].MainBackgroundColor;

            // Create side zones
            sideBackgroundZones = new Transform[LocationsBackgrounds[themeindex].SideBackgroundSprites.childCount];
            for (int i = 0; i < LocationsBackgrounds[themeindex].SideBackgroundSprites.childCount; i++)
            {
                sideBackgroundZones[i] = LocationsBackgrounds[themeindex].SideBackgroundSprites.GetChild(i);
            }

            // change image only one time after new texture was uploaded
            // so just create textures from scratch
            if (!isBackgroundCreatedFromTexture)
            {
                LocationsBackgrounds[newLocation].Backgrounds[0].gameObject.SetActive(true);
                tk2dSpriteFromTexture sprite_from_texture = LocationsBackgrounds[newLocation].Backgrounds[0].gameObject.GetComponent<tk2dSpriteFromTexture>();
                if (sprite_from_texture == null)
                {
                    sprite_from_texture = LocationsBackgrounds[newLocation].Backgrounds[0].gameObject.AddComponent<tk2dSpriteFromTexture>();
                }



                TextureScaler.scale(playersCachedTexture, USERTEXTUREWIDTH, USERTEXTUREHEIGHT, FilterMode.Bilinear);
                sprite_from_texture.Create(tk2dSpriteCollectionSize.PixelsPerMeter(100), playersCachedTexture);
                isBackgroundCreatedFromTexture = true;
            }
            // This branch returns before backgroundToShift is reassigned and before
            // HandleSideBackground runs.
            return;
        }

        // themeSongs is indexed by location, so its order must match the location enum.
        mainThemeSong = themeSongs[newLocation];
        LocationsBackgrounds[newLocation].Backgrounds[0].parent.gameObject.SetActive(true);

        LocationsBackgrounds[newLocation].SideBackgroundSprites.gameObject.SetActive(true);
        LocationsBackgrounds[newLocation].GroundSprites.gameObject.SetActive(true);

        // Create side zones
        sideBackgroundZones = new Transform[LocationsBackgrounds[newLocation].SideBackgroundSprites.childCount];
        for (int i = 0; i < LocationsBackgrounds[newLocation].SideBackgroundSprites.childCount; i++)
        {
            sideBackgroundZones[i] = LocationsBackgrounds[newLocation].SideBackgroundSprites.GetChild(i);
        }

        // set new image to background
        simpleShiftBackground.backgroundToShift = LocationsBackgrounds[newLocation].Backgrounds[0];
        background.color = LocationsBackgrounds[newLocation].MainBackgroundColor;

        // Update side zones background
        HandleSideBackground(true);
    }

    /// <summary>
    /// Does nothing when coins are short; otherwise it charges the price and unlocks the location
    /// in the profile, locally and in the UI.
    /// </summary>
    protected void UnlockPlayerLocation(int index) {
        if (playerController.CurrentCoins >= allCharacters[index].price) {
            playerController.CurrentCoins -= allCharacters[index].price;
            playerController.UnlockLocation(index);
            allCharacters[index].isLocked = false;

            UpdateLocation(index);

            SoundManager.PlaySFX(clipName: "ball_pick_4");
        }
    }

    protected void UpdateLocation(int index) {
        uiController.Characterscreen.AllLocations[index].isLocked = false;
        uiController.UpdateCoins(playerController.CurrentCoins);
        SetPlayerLocation(index);
        uiController.Button_OnClick_CharactersChoose();
    }

    // Sound settings
    protected void SoundLocation(bool val) {
        SoundManager.SetVolume(val ? 0 : 1);
        SoundManager.SetVolumeMusic(val ? 0 : 0.5f);
        AudioListener.volume = val ? 0 : 1;
        playerController.SetPlayerSoundSetting(val);
    }

    protected void OnExitEvent()
    {
        // Quit has no effect in the editor, where Debug.Break pauses play instead.
        Application.Quit();
        Debug.Break();
    }

    protected void StartTakingPicture()
    {
        SA.Common.Pattern.SA_Singleton<AndroidCamera>.Instance.GetImageFromCamera();
    }

    protected void StartChoosingPicture()
    {
        SA.Common.Pattern.SA_Singleton<AndroidCamera>.Instance.GetImageFromGallery();
    }

    // Handler for savin and loading new image
    // Texture2d
    private void OnImagePickedEvent(AndroidImagePickResult result)
    {
        if (result.IsSucceeded)
        {
            DestroyImmediate(playersCachedTexture);    // get rid of older texture
            playersCachedTexture = result.Image;
            uiController.UpdatePlayerTexture(playersCachedTexture);
            var bytes = playersCachedTexture.EncodeToJPG();
            File.WriteAllBytes(Application.persistentDataPath + "/playersTexture.jpg", bytes);
            isBackgroundCreatedFromTexture = false;
            isCachedTextureChanged = false;
        }
    }
    #endregion Setters and getters
}
