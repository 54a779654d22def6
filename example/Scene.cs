// The scene that the engine would load: it builds the objects the scripts expect, sets their fields
// as the scene file would (placeholder art), activates them, and takes the user's commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class Scene
{
    /// <summary>
    /// Printed for "help", and after "usage: " by the default case, which every unknown word
    /// reaches, as does every wait or tap with bad arguments.
    /// </summary>
    public const string Help = "commands: show, wait S, tap X Y, start, back, locations, left, right, theme-left, theme-right, "
        + "choose, camera FILE, gallery FILE, sound, shop, buy, close, earn, save, help, quit";

    // The crypto key that the scene gives PurchaseController.
    public const string CryptoKey = "tower-climber-key";

    /// <summary>
    /// Load sets every one of these; Command reads only UI, while Show also reads TapZone, Level,
    /// Player, Camera and Sound.
    /// </summary>
    public PurchaseController Purchase;
    public CameraController Camera;
    public LevelController Level;
    public TapZoneController TapZone;
    public PlayerController Player;
    public UIController UI;
    public AdsController Ads;
    public SoundManager Sound;

    /// <summary>
    /// A root starts inactive, so the components added to it and the fields set on them are in
    /// place before any is woken; Load switches the roots on only at its end.
    /// </summary>
    private static GameObject Root(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// The flag given is the child's own. It counts in activeInHierarchy only once every parent is
    /// active too, so an active child under a still inactive root shows nothing until Load's last
    /// loop.
    /// </summary>
    private static GameObject Child(string name, GameObject parent, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.SetActive(active);
        return go;
    }

    private static T Child<T>(string name, GameObject parent, bool active = true) where T : Component, new()
    {
        return Child(name, parent, active).AddComponent<T>();
    }

    // Builds the scene and activates it; its Starts run with the first frame.
    public static Scene Load(string cryptoKey = CryptoKey)
    {
        var s = new Scene();
        // First, so that its Start sets the crypto key before the others read the profile.
        var purchase = Root("Purchase");
        s.Purchase = purchase.AddComponent<PurchaseController>();
        s.Purchase.CryptoKey = cryptoKey;

        var sound = Root("Sound");
        s.Sound = sound.AddComponent<SoundManager>();
        // Range(1, 3) yields 1, 2 and 3, so there are three clips, "song 1" to "song 3"; Show
        // prints Sound.music's name.
        s.Sound.songs = Enumerable.Range(1, 3).Select(i => new AudioClip { name = "song " + i }).ToList();

        var camera = Root("Main Camera");
        camera.transform.position = new Vector3(0f, -1.5f, -10f);
        s.Camera = camera.AddComponent<CameraController>();
        var glitch = camera.AddComponent<CameraFilterPack_FX_Glitch1>();
        glitch.enabled = false;
        // The coin hangs under the camera, so it moves with it. Its renderer and collider both
        // start off, and Show lists the coin only while that renderer is on.
        var coin = Child("Coin", camera);
        coin.AddComponent<SpriteRenderer>().enabled = false;
        coin.AddComponent<BoxCollider2D>().enabled = false;

        var level = Root("Level");
        level.transform.position = new Vector3(0f, -5f, 0f);
        var L = s.Level = level.AddComponent<LevelController>();
        L.zoneHeight = s.Camera.deltaCameraY;
        L.sideBackgroundShiftY = 7f;
        L.background = Child<SpriteRenderer>("Background", level);
        var colours = new[] { new Color(0.5f, 0.8f, 1f), new Color(0.1f, 0.1f, 0.3f), new Color(1f, 0.6f, 0.3f), new Color(0f, 0f, 0f) };
        L.LocationsBackgrounds = Enumerable.Range(0, 4).Select(i =>
        {
            // Of the four location groups only 3, the photo one, starts active, and within it only
            // the near background starts hidden. So right after Load, Show's location line names
            // none of 0 to 2.
            var parent = Child("Location " + i, level, i == (int)Locations.USER_TEXTURE);
            var sides = Child("Sides " + i, level, false);
            for (int j = 0; j < 3; j++)
                Child("Side " + j, sides);
            return new LevelController.SimpleBackground
            {
                CurrentLocation = (Locations)i,
                Backgrounds = new[] { Child("Background", parent, i != (int)Locations.USER_TEXTURE).transform, Child("Far background", parent).transform },
                GroundSprites = Child("Ground " + i, level, false).transform,
                SideBackgroundSprites = sides.transform,
                MainBackgroundColor = colours[i]
            };
        }).ToArray();
        L.simpleShiftBackground = new LevelController.SimpleBackgroundShifting
        {
            LimitShiftVector = new Vector3(0f, -3f, 0f),
            PerZoneShiftVector = new Vector3(0f, 0.5f, 0f)
        };
        // One entry a location in index order, each tuple being (isLocked, price): 0 and 3 open, 1
        // locked at 20, 2 locked at 40.
        L.allCharacters = new[] { (false, 0), (true, 20), (true, 40), (false, 0) }
            .Select(c => new LevelController.LocationData { isLocked = c.Item1, price = c.Item2 }).ToArray();
        var effects = Child("Effects", level);
        L.simpleEffects = new LevelController.SimpleEffects
        {
            FlashSprite = Child<tk2dSprite>("Flash", effects),
            CoinObject = coin,
            CoinEffect = Child<ParticleSystem>("Coin effect", effects),
            GlitchEffect = glitch,
            GlitchDuration = 0.3f,
            SaveEffect = Child<ParticleSystem>("Save effect", effects)
        };

        var tapZone = Root("Tap Zone");
        var target = Child("Target", tapZone);
        target.AddComponent<tk2dSprite>();
        target.AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 1.5f);
        var success = Child("Success", tapZone, false);
        success.AddComponent<tk2dSprite>();
        success.AddComponent<tk2dSpriteAnimator>();
        var hint = Child("First tap", tapZone);
        Child("Effect", tapZone);
        var T = s.TapZone = tapZone.AddComponent<TapZoneController>();
        T.firstTapPosition = hint.transform;
        T.cameraTransform = camera.transform;
        T.movementSettings = new TapZoneController.MovementSettings
        {
            movementTime = 3f,
            curvePathPoints = new[] { new Vector3(-3f, 5f), new Vector3(0f, 6.5f), new Vector3(3f, 5f) },
            showHideSpeed = 1f,
            showHideWait = 0.5f,
            blinkSpeed = 1f,
            blinkWait = 0.5f
        };

        var player = Root("Player");
        player.AddComponent<tk2dSprite>();
        var P = s.Player = player.AddComponent<PlayerController>();
        P.Animator = player.AddComponent<Animator>();
        P.SpriteBody = Child<SpriteRenderer>("Body", player);
        P.SpriteBody.bounds.size = new Vector3(1f, 1.2f);
        P.cameraTransform = camera.transform;
        P.StartPosition = new Vector2(0f, -4f);
        // The fall points are local to the player, so the path travels with it: starting 0.5 up,
        // they rise to 1 and end 6 below, 2 to the right.
        var fall = Child("Fall path", player);
        foreach (var point in new[] { new Vector3(0f, 0.5f), new Vector3(0.5f, 1f), new Vector3(1f, 0.5f), new Vector3(1.5f, -2f), new Vector3(2f, -6f) })
            Child("Point", fall).transform.localPosition = point;
        P.FallAnimationVectorDefines = new PlayerController.TransformsForAnimation { AnimTransorm = fall.transform };

        // The UI sits far from the play field, so that a touch on the field picks none of it.
        var ui = Root("UI Root");
        ui.transform.position = new Vector3(1000f, 0f, 0f);
        var U = s.UI = ui.AddComponent<UIController>();
        // The play and restart icons are both children of the start button and both start active;
        // Show calls the button "restart" whenever the restart icon's own flag is on, whatever the
        // play icon's is.
        var startButton = Child<UIButton>("Start button", ui);
        var startSprite = Child<UISprite>("Start sprite", startButton.gameObject);
        Child("Tap to start", startSprite.gameObject);
        // Show reads the two warnings differently: the ads warning counts as shown while its scale
        // is not zero, the exit warning while its own flag is on, and the exit warning starts off.
        U.HudElements = new UIController.HUDElements
        {
            ScoreBoard = Child<UIPanel>("Score board", ui),
            PointsLabel = Child<UILabel>("Points", ui),
            StartEndButton = startButton,
            StartEndSprite = startSprite,
            PlayIcon = Child<UISprite>("Play icon", startButton.gameObject),
            RestartIcon = Child<UISprite>("Restart icon", startButton.gameObject),
            CoinsLabel = Child<UILabel>("Coins", ui),
            StartLabelSpriteObject = new UIController.StartLabelSprite
            {
                Transform = Child("Title", ui).transform,
                InitPos = new Vector3(0f, 300f),
                ToPos = new Vector3(0f, 900f),
                EaseType = Ease.OutBack
            },
            AdsWarningLabel = Child("Ads warning", ui).transform,
            ExitWarningLabel = Child("Exit warning", ui, false).transform
        };
        var over = Child("Game over", ui);
        var earn = Child("Earn coins", over);
        var reward = Child("Earn coins reward", earn);
        // The save hero window and both its labels start inactive; Show's second chance line says
        // "watch a video" while that label's own flag is on, and gives the cost label otherwise.
        var saveHero = Child("Save hero", ui, false);
        U.GameoverScreen = new UIController.GameOverScreen
        {
            screen = over.transform,
            BestScore = Child<UILabel>("Best", over),
            CurrentScore = Child<UILabel>("Score", over),
            bronzeMedal = Child<UISprite>("Bronze", over),
            silverMedal = Child<UISprite>("Silver", over),
            goldMedal = Child<UISprite>("Gold", over),
            EarnCoinsScreen = earn,
            EarnCoinsWindow = Child("Earn coins offer", earn),
            EarnCoinsRewardWindow = reward,
            EarnCoinsAmountLabel = Child<UILabel>("Amount", reward),
            SaveHeroWindow = saveHero,
            SaveHeroCostLabel = Child<UILabel>("Cost", saveHero, false),
            SaveHeroVideoWatch = Child<UILabel>("Watch a video", saveHero, false)
        };
        U.GameoverScreen.EarnCoinsWindow.AddComponent<BoxCollider2D>();
        // Command and Show find these by index, GetChild(0) for locations, 1 for shop and 2 for
        // the sound toggle, so their creation order must stay as it is.
        var menuButtons = Child("Main menu buttons", ui);
        Child("Locations button", menuButtons);
        Child("Shop button", menuButtons);
        Child<UIToggle>("Sound toggle", menuButtons);
        var screen = Child("Location screen", ui, false);
        // Show tests PlayButton by activeInHierarchy, which also turns false while its "Play"
        // parent is off, but tests LockButton by its own flag.
        U.Characterscreen = new UIController.LocationScreen
        {
            ButtonMainMenuCharacters = menuButtons.transform,
            screen = screen.transform,
            AllLocations = Enumerable.Range(0, 4).Select(i =>
            {
                // All four start inactive; Show's FirstOrDefault then finds none and reports
                // location 0, the same as when location 0 really shows.
                var location = Child("Location " + i, screen, false);
                var themes = Child("Themes", location);
                for (int j = 0; j < 3; j++)
                    Child("Theme " + j, themes, j == 0);
                return new UIController.Location
                {
                    LocationGameobject = location.transform,
                    ThemeLabelsTransform = themes.transform,
                    playerTexture = i == (int)Locations.USER_TEXTURE ? Child<UITexture>("Photo", location) : null
                };
            }).ToArray(),
            LockButton = Child("Lock button", screen),
            PlayButton = Child("Play button", Child("Play", screen)),
            PriceLabel = Child<UILabel>("Price", screen)
        };
        var shop = Child("Purchase screen", ui, false);
        U.PurchasesScreen = new UIController.PurchaseScreen
        {
            screen = shop.transform,
            purchaseLabel = Child("Buy", shop),
            purchaseCongr = Child("Thanks", shop),
            localizedPriceLabel = Child<UILabel>("Price", shop)
        };

        var ads = Root("Ads");
        s.Ads = ads.AddComponent<AdsController>();

        // References are wired while every root is still inactive, so they are in place before any
        // controller wakes; Purchase gets the same UIController and PlayerController that the
        // level uses.
        s.Purchase.uiController = U;
        s.Purchase.player = P;
        L.tapZoneController = T;
        L.playerController = P;
        L.cameraController = s.Camera;
        L.uiController = U;
        L.adsController = s.Ads;

        foreach (var root in new[] { purchase, sound, camera, level, tapZone, player, ui, ads })
            root.SetActive(true);
        return s;
    }

    /// <summary>
    /// Only a click on something visible goes through: if the object or any parent is inactive, the
    /// action is skipped and "not showing" is returned. Otherwise the result is empty, and Program
    /// prints nothing for it.
    /// </summary>
    private static string Press(GameObject button, Action click)
    {
        if (!button.activeInHierarchy)
            return "not showing";
        click();
        return "";
    }

    /// <summary>
    /// Invariant culture, so "0.5" means a half under any system locale; NumberStyles.Float also
    /// takes a sign, surrounding spaces and an exponent, as in "-2e-1", but no thousands separator.
    /// </summary>
    private static bool Number(string text, out float value)
    {
        return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    // Carries out one command line; returns what it prints.
    public string Command(string line)
    {
        // Runs of spaces count as one and outer spaces vanish, so "  tap 1  2 " gives three words.
        // A blank line gives none, so FirstOrDefault returns null and nothing is printed. Tabs do
        // not separate words.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var ui = UI;
        var cs = ui.Characterscreen;
        // The photo location's object on the location screen; the theme, camera and gallery
        // commands need it active in the hierarchy, so both the screen and location 3's object
        // must be on.
        var photo = cs.AllLocations[(int)Locations.USER_TEXTURE].LocationGameobject.gameObject;
        var menu = cs.ButtonMainMenuCharacters;
        switch (words.FirstOrDefault())
        {
            case null:
                return "";
            case "show":
                return Show();
            // A failed guard, such as "wait" with no number or "tap 1" with one coordinate, lets
            // the switch fall through to default, which prints the usage.
            case "wait" when words.Length == 2 && Number(words[1], out float seconds):
                Engine.Run(seconds);
                return "";
            case "tap" when words.Length == 3 && Number(words[1], out float x) && Number(words[2], out float y):
                EasyTouch.TouchDown(new Vector2(x, y));
                return "";
            case "start":
                return Press(ui.HudElements.StartEndButton.gameObject, () => ui.StartGame(ui.isRestarting));
            case "back":
                // Unlike the other commands, back runs a frame itself right after holding Escape.
                Input.Hold(KeyCode.Escape);
                Engine.Frame();
                return "";
            case "locations":
                return Press(menu.GetChild(0).gameObject, ui.Button_OnClick_Characters);
            case "left":
                return Press(cs.screen.gameObject, ui.Button_OnClick_LocationChooseLeft);
            case "right":
                return Press(cs.screen.gameObject, ui.Button_OnClick_LocationChooseRight);
            case "theme-left":
                return Press(photo, ui.Button_OnClick_ThemeChooseLeft);
            case "theme-right":
                return Press(photo, ui.Button_OnClick_ThemeChooseRight);
            case "choose":
                // Choose presses the lock button while it shows and the play button otherwise, so
                // with both hidden it prints "not showing".
                return Press(cs.LockButton.activeInHierarchy ? cs.LockButton : cs.PlayButton, ui.Button_OnClick_CharactersChoose);
            case "camera":
            case "gallery":
                return Press(photo, () =>
                {
                    // The file name is the rest of the trimmed line, with inner spaces kept:
                    // "camera  my photo.png" gives "my photo.png". With no name it is null, which
                    // AndroidCamera turns into a failed pick. It is set inside the click, so
                    // nothing is set while the photo location is hidden.
                    AndroidCamera.Instance.NextImageFile = words.Length > 1 ? line.Trim().Substring(words[0].Length).Trim() : null;
                    if (words[0] == "camera")
                        ui.Button_OnCameraClick();
                    else
                        ui.Button_OnGalleryClick();
                });
            case "sound":
                var toggle = menu.GetChild(2).GetComponent<UIToggle>();
                return Press(toggle.gameObject, () =>
                {
                    // The toggle is flipped first, so the handler gets the new value, the same
                    // value Show reads.
                    toggle.value = !toggle.value;
                    ui.Button_OnToggle_Sound(toggle.value);
                });
            case "shop":
                return Press(menu.GetChild(1).gameObject, ui.Button_OnClick_ShowPurchaseWindow);
            case "buy":
                return Press(ui.PurchasesScreen.purchaseLabel, ui.Button_OnClick_SupportDeveloper);
            case "close":
                return Press(ui.PurchasesScreen.screen.gameObject, ui.Button_OnClick_HidePurchaseWindow);
            case "earn":
                return Press(ui.GameoverScreen.EarnCoinsWindow, ui.Button_OnClick_EarnCoins);
            case "save":
                return Press(ui.GameoverScreen.SaveHeroWindow, ui.Button_OnSaveHeroClick);
            case "help":
                return Help;
            case "quit":
                // Program's loop tests Application.isQuitting before reading again, so it stops
                // here; it calls Quit itself only when input ends without a quit.
                Application.Quit();
                return "";
            default:
                return "usage: " + Help;
        }
    }

    /// <summary>
    /// Gives the index of the first child whose own flag is on. None gives 0 too, the same as child
    /// 0: with child 0 off and 1 on the result is 1, and with all off it is 0.
    /// </summary>
    private static int Shown(Transform parent)
    {
        return Enumerable.Range(0, parent.childCount).FirstOrDefault(i => parent.GetChild(i).gameObject.activeSelf);
    }

    // What the screen shows, one "name: value" a line.
    public string Show()
    {
        var ui = UI;
        var hud = ui.HudElements;
        var over = ui.GameoverScreen;
        var cs = ui.Characterscreen;
        var shop = ui.PurchasesScreen;
        var lines = new List<string> { "points: " + hud.PointsLabel.text, "coins: " + hud.CoinsLabel.text };
        if (hud.StartEndButton.gameObject.activeInHierarchy)
            lines.Add("button: " + (hud.RestartIcon.gameObject.activeSelf ? "restart" : "play"));
        if (cs.ButtonMainMenuCharacters.gameObject.activeInHierarchy)
            lines.Add("menu: locations, shop, sound " + (cs.ButtonMainMenuCharacters.GetChild(2).GetComponent<UIToggle>().value ? "off" : "on"));
        if (over.screen.gameObject.activeInHierarchy)
        {
            // The medals are checked bronze, then silver, then gold, so if several are active the
            // first of these is named. A component's name is its object's, so the result is
            // "Bronze", "Silver" or "Gold" as Load made them, or "none".
            var medal = new[] { over.bronzeMedal, over.silverMedal, over.goldMedal }.FirstOrDefault(m => m.gameObject.activeSelf);
            lines.Add("game over: score " + over.CurrentScore.text + ", best " + over.BestScore.text + ", medal " + (medal?.name ?? "none"));
        }
        if (over.EarnCoinsWindow.activeInHierarchy)
            lines.Add("earn coins: offer");
        if (over.EarnCoinsRewardWindow.activeInHierarchy)
            lines.Add("earn coins: reward " + over.EarnCoinsAmountLabel.text);
        if (over.SaveHeroWindow.activeInHierarchy)
            lines.Add("second chance: " + (over.SaveHeroVideoWatch.gameObject.activeSelf ? "watch a video" : "cost " + over.SaveHeroCostLabel.text));
        if (cs.screen.gameObject.activeInHierarchy)
        {
            int index = Enumerable.Range(0, cs.AllLocations.Length).FirstOrDefault(i => cs.AllLocations[i].LocationGameobject.gameObject.activeSelf);
            // For example, location 1 locked with price text 20 prints "location screen: 1,
            // locked, price 20, theme 0"; an open location prints the price text and whether the
            // play button shows.
            lines.Add("location screen: " + index + (cs.LockButton.activeSelf ? ", locked, price " + cs.PriceLabel.text
                : ", " + cs.PriceLabel.text + (cs.PlayButton.activeInHierarchy ? ", play" : ", no play")) + ", theme " + Shown(cs.AllLocations[index].ThemeLabelsTransform));
        }
        if (shop.screen.gameObject.activeInHierarchy)
            lines.Add("purchase: " + (shop.purchaseCongr.activeSelf ? "thanks" : "price " + shop.localizedPriceLabel.text));
        if (hud.AdsWarningLabel.localScale != Vector3.zero)
            lines.Add("ads warning");
        if (hud.ExitWarningLabel.gameObject.activeSelf)
            lines.Add("exit warning");
        lines.Add("target: " + (Vector2)TapZone.transform.position + ", touch " + (EasyTouch.enabled ? "on" : "off"));
        var coin = Level.simpleEffects.CoinObject;
        if (coin.GetComponent<Renderer>().enabled)
            lines.Add("coin: " + (Vector2)coin.transform.position);
        lines.Add("player: " + (Vector2)Player.transform.position);
        // Up to two decimals, and none when whole: -1.5 prints "-1.5", -1.456 prints "-1.46" and 3
        // prints "3".
        lines.Add("camera y: " + Camera.transform.position.y.ToString("0.##", CultureInfo.InvariantCulture));
        var backgrounds = Level.LocationsBackgrounds;
        // Only locations 0 to 2 are listed here, each one whose group is active: its index while
        // its near background shows, or "theme " and the index while that background is hidden.
        // Location 3 gets the photo line below.
        var shownLocations = Enumerable.Range(0, 3).Where(i => backgrounds[i].Backgrounds[0].parent.gameObject.activeSelf)
            .Select(i => backgrounds[i].Backgrounds[0].gameObject.activeSelf ? i.ToString() : "theme " + i);
        var photoBackground = backgrounds[(int)Locations.USER_TEXTURE].Backgrounds[0];
        var photo = photoBackground.GetComponent<tk2dSpriteFromTexture>();
        lines.Add("location: " + string.Join(", ", shownLocations) + ", background " + Level.background.color);
        // Shown only when the photo's near background is visible and carries a
        // tk2dSpriteFromTexture, which Load itself does not add.
        if (photoBackground.gameObject.activeInHierarchy && photo != null)
            lines.Add("photo background: " + photo.size.x.ToString(CultureInfo.InvariantCulture) + " x " + photo.size.y.ToString(CultureInfo.InvariantCulture));
        lines.Add("music: " + (Sound.music?.name ?? "none") + ", volume " + Sound.volume.ToString(CultureInfo.InvariantCulture) + ", music volume " + Sound.musicVolume.ToString(CultureInfo.InvariantCulture));
        return string.Join(Environment.NewLine, lines);
    }
}
