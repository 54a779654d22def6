/*
 * Drives the game through the text commands of the GameTest base, one user job per test. Each test
 * checks the result on the screen text, the HUD labels, scene objects, the captured console log
 * and the saved prefs. Every test starts from a freshly launched scene in its own data folder.
 * Relaunch or Launch reloads the scene, so a test can check what outlives a restart. Some tests
 * set state straight on S.Player before acting, and some repeat rounds, with a cap, until an offer
 * shows.
 */
using System;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using StbImageWriteSharp;
using Unibill;
using UnityEngine;
using Xunit;

/// <summary>
/// One test a job, driven as the user drives the start.
/// </summary>
public class JobTests : GameTest
{
    [Fact]
    public void LaunchShowsTheMainMenuWithTheProfile()
    {
        // Coins are set straight on the player and the sound is toggled off, so the relaunch
        // checks that both come back from the saved profile.
        S.Player.CurrentCoins = 7;
        Do("sound");
        Relaunch();
        var screen = Screen;
        Assert.Contains("button: play", screen);
        Assert.Contains("menu: locations, shop, sound off", screen);
        Assert.Contains("coins: 7", screen);
        Assert.Contains("location: 0, background " + S.Level.LocationsBackgrounds[0].MainBackgroundColor, screen);
    }

    [Fact]
    public void TappingTheTargetClimbs()
    {
        // The one-second wait lets the round begin; the target then stands still until the first
        // climb, after which it moves, as the half-second wait shows.
        Do("start", "wait 1");
        var still = Target;
        Do("wait 1");
        Assert.Equal(still, Target);
        Climb(1);
        Assert.Equal(1, Points);
        Assert.Equal(2f, S.Camera.transform.position.y, 3);
        Assert.True(S.Player.transform.position.y > -4f);
        Assert.True(Target.y > still.y);
        var moving = Target;
        Do("wait 0.5");
        Assert.NotEqual(moving, Target);
    }

    [Fact]
    public void TheFirstMissDropsAZoneAndTheSecondEndsTheRound()
    {
        Do("start", "wait 1");
        Climb(3);
        // The first miss drops from zone 3 to zone 2 instead of ending the round; only the second
        // miss, after the wait, shows game over and writes the best score to the obscured prefs.
        Miss();
        Assert.Equal(2, Points);
        // The camera sits at -1.5 at zone 0 (see the restart test) and at 2 at zone 1, so each
        // zone raises it by 3.5; zone 2 gives 5.5.
        Assert.Equal(5.5f, S.Camera.transform.position.y, 3);
        Miss();
        Do("wait 8");
        Assert.Contains("game over: score 2, best 2, medal none", Screen);
        Assert.Equal(2, ObscuredPrefs.GetInt("bestScore"));
    }

    [Fact]
    public void FifteenCoinsBuyASecondChance()
    {
        // 20 coins cover the second chance's cost of 15 and leave 5.
        S.Player.CurrentCoins = 20;
        Do("start", "wait 1");
        Climb(2);
        Miss();
        Miss();
        Assert.Contains("second chance: cost 15", Screen);
        // While the offer shows, touch input is off; taking it with save turns it back on and
        // takes 15 coins off both the HUD and the player.
        Assert.False(EasyTouch.enabled);
        Do("save", "wait 0.5");
        Assert.Equal(5, Coins);
        Assert.Equal(5, S.Player.CurrentCoins);
        Assert.True(EasyTouch.enabled);
        Do("wait 8");
        Assert.DoesNotContain("game over", Screen);
        // The second miss came at zone 1, and the saved round goes on from there, so one more
        // climb reaches 2.
        Climb(1);
        Assert.Equal(2, Points);
    }

    [Fact]
    public void ACoinOnAHigherZoneIsTakenAndSavedAtOnce()
    {
        Do("start", "wait 1");
        var coin = S.Level.simpleEffects.CoinObject;
        // Climbs one zone at a time until the coin renders, giving up after 60 zones; the inner
        // check requires that no coin shows at zone 3 or below.
        for (int zone = 0; !coin.GetComponent<Renderer>().enabled; zone++)
        {
            Assert.True(zone < 60, "no coin showed");
            Climb(1);
            Assert.True(Points > 3 || !coin.GetComponent<Renderer>().enabled);
        }
        Tap(coin.transform.position);
        Assert.Equal(1, Coins);
        Assert.False(coin.GetComponent<Renderer>().enabled);
        // A plain Launch without quitting still shows the coin, so it is saved when taken, not at
        // quit.
        Launch();
        Assert.Equal(1, Coins);
    }

    [Fact]
    public void TheRewardedVideoPaysItsReward()
    {
        LoseRound();
        // The earn-coins offer doesn't show after every loss, so rounds are lost until it does, at
        // most nine more; each start here leaves the game-over screen, and the start in LoseRound
        // begins the round.
        for (int round = 1; !Screen.Contains("earn coins: offer"); round++)
        {
            Assert.True(round < 10, "no offer to earn coins");
            Do("start");
            LoseRound();
        }
        Do("earn");
        Assert.Contains("earn coins: reward 10", Screen);
        Assert.Contains("ad: rewardedVideo shown", Log.ToString());
        Assert.Equal(10, Coins);
        // Launch shows that the 10 coins were saved.
        Launch();
        Assert.Equal(10, Coins);
    }

    [Fact]
    public void EveryThirdLossPlaysAVideoAfterAWarning()
    {
        // Two losses play no video; the third round is preceded by an ads warning, and ending it
        // plays the video.
        LoseRound();
        Do("start");
        LoseRound();
        Assert.DoesNotContain("ad: video shown", Log.ToString());
        Do("start", "start", "wait 1");
        Assert.Contains("ads warning", Screen);
        EndRound();
        Assert.Contains("ad: video shown", Log.ToString());
    }

    [Fact]
    public void RestartGoesBackToTheMainMenu()
    {
        // Start on the game-over screen leads to the main menu, not a new round, and resets the
        // points to 0, the camera y to -1.5 and the player to (0, -4).
        LoseRound(3);
        Assert.Contains("button: restart", Screen);
        Do("start", "wait 0.5");
        var screen = Screen;
        Assert.Contains("button: play", screen);
        Assert.Contains("points: 0", screen);
        Assert.DoesNotContain("game over", screen);
        Assert.Equal(-1.5f, S.Camera.transform.position.y);
        Assert.Equal(new Vector2(0f, -4f), (Vector2)S.Player.transform.position);
    }

    [Fact]
    public void ALocationIsUnlockedAndChosen()
    {
        // 30 coins pay location 1's price of 20 and leave 10; choosing unlocks it, closes the
        // screen, swaps the active side background and, once the round starts, the music.
        S.Player.CurrentCoins = 30;
        Do("locations", "right");
        Assert.Contains("location screen: 1, locked, price 20", Screen);
        Do("choose");
        var backgrounds = S.Level.LocationsBackgrounds;
        Assert.Equal(10, Coins);
        Assert.DoesNotContain("location screen", Screen);
        Assert.Contains("location: 1, background " + backgrounds[1].MainBackgroundColor, Screen);
        Assert.True(backgrounds[1].SideBackgroundSprites.gameObject.activeSelf);
        Assert.False(backgrounds[0].SideBackgroundSprites.gameObject.activeSelf);
        Do("start");
        Assert.Equal("song 2", S.Sound.music.name);
        // The relaunch checks the saved location index and that the screen now shows location 1 as
        // bought.
        Relaunch();
        Assert.Equal(1, PlayerPrefs.GetInt("CurrentLocation"));
        Do("locations", "right");
        Assert.Contains("location screen: 1, 20, play", Screen);
    }

    // A PNG of that size, made here.
    private string Photo(int width, int height)
    {
        string file = Path.Combine(Dir, "photo.png");
        // Every byte is 200, so every pixel has the same colour; width * height * 4 bytes give
        // four components per pixel.
        using (var stream = File.Create(file))
            new ImageWriter().WritePng(Enumerable.Repeat((byte)200, width * height * 4).ToArray(), width, height, ColorComponents.RedGreenBlueAlpha, stream);
        return file;
    }

    [Fact]
    public void APhotoBecomesTheBackground()
    {
        // Left from location 0 wraps to location 3, the photo location; a 4 x 8 gallery pick sets
        // its texture and writes playersTexture.jpg in the data folder.
        Do("locations", "left", "gallery " + Photo(4, 8));
        var texture = S.UI.Characterscreen.AllLocations[3].playerTexture;
        Assert.Equal(4, texture.mainTexture.width);
        Assert.True(File.Exists(Path.Combine(Dir, "playersTexture.jpg")));
        Assert.Contains("location screen: 3, Open, play, theme 0", Screen);
        Do("choose");
        // The 4 x 8 photo shows at 10.24 x 20.48, that is 2.56 units per pixel.
        Assert.Contains("photo background: 10.24 x 20.48", Screen);
        Assert.True(S.Level.LocationsBackgrounds[0].SideBackgroundSprites.gameObject.activeSelf);
        Do("locations", "theme-right", "right", "choose");
        Assert.All(S.Level.LocationsBackgrounds[0].Backgrounds, b => Assert.True(b.gameObject.activeSelf));
        // After the relaunch the saved photo loads again at width 4, and a camera pick then
        // replaces it.
        Relaunch();
        Do("locations", "left");
        Assert.Equal(4, S.UI.Characterscreen.AllLocations[3].playerTexture.mainTexture.width);
        Do("camera " + Photo(6, 2));
        Assert.Equal(6, S.UI.Characterscreen.AllLocations[3].playerTexture.mainTexture.width);
    }

    [Fact]
    public void SoundIsMutedAndRestoredAtLaunch()
    {
        // Muting sets the effect, music and listener volumes to 0; the mute outlives the relaunch,
        // and unmuting restores effects to 1 and music to 0.5.
        Do("sound");
        Assert.Equal(0f, S.Sound.volume);
        Assert.Equal(0f, S.Sound.musicVolume);
        Assert.Equal(0f, AudioListener.volume);
        Relaunch();
        Assert.Contains("sound off", Screen);
        Assert.Equal(0f, S.Sound.musicVolume);
        Do("sound");
        Assert.Equal(1f, S.Sound.volume);
        Assert.Equal(0.5f, S.Sound.musicVolume);
    }

    [Fact]
    public void TheSupportPurchaseUnlocksAllAndStopsAds()
    {
        Do("shop");
        Assert.Contains("purchase: price 0.99 USD", Screen);
        // The buy command alone changes neither the offer nor the flag; the purchase completes
        // only through the Unibiller test hook, which then unlocks every character.
        Do("buy");
        Assert.Contains("purchase: price 0.99 USD", Screen);
        Assert.False(S.Player.IsSupported);
        Unibiller.CompletePurchaseForTest("support_developer");
        Assert.Contains("purchase: thanks", Screen);
        Assert.True(S.Player.IsSupported);
        Assert.All(S.Level.allCharacters, c => Assert.False(c.isLocked));
        Do("close");
        // The same three-loss path as in the video test now shows no warning, plays no video and
        // offers no coins.
        LoseRound();
        Do("start");
        LoseRound();
        Do("start", "start", "wait 1");
        Assert.DoesNotContain("ads warning", Screen);
        EndRound();
        Assert.DoesNotContain("ad: video shown", Log.ToString());
        Assert.DoesNotContain("earn coins", Screen);
    }

    [Fact]
    public void TheBackKeyClosesScreensRestartsAndQuits()
    {
        // Back closes the location and shop screens and leaves game over for the menu; on the menu
        // the first back only shows an exit warning that is gone after 2 seconds, and a second
        // back while it shows quits.
        Do("wait 1", "locations", "back");
        Assert.DoesNotContain("location screen", Screen);
        Do("wait 1", "shop", "back");
        Assert.DoesNotContain("purchase", Screen);
        LoseRound();
        Do("back", "wait 0.5");
        Assert.Contains("button: play", Screen);
        Assert.DoesNotContain("game over", Screen);
        Do("wait 1", "back");
        Assert.Contains("exit warning", Screen);
        Do("wait 2");
        Assert.DoesNotContain("exit warning", Screen);
        Assert.False(Application.isQuitting);
        Do("back", "wait 1", "back");
        Assert.True(Application.isQuitting);
    }

    [Theory]
    [InlineData("ru_RU.UTF-8", "Открыть")]
    [InlineData("uk_UA.UTF-8", "Открыть")]
    [InlineData("be_BY.UTF-8", "Открыть")]
    [InlineData("en_GB.UTF-8", "Open")]
    public void TheSystemLanguagePicksTheTexts(string lang, string open)
    {
        // LANG is set before a new Launch so the scene reads it; Dispose restores the old value.
        // The first three locales share one text.
        Environment.SetEnvironmentVariable("LANG", lang);
        Launch();
        Do("locations");
        Assert.Contains("location screen: 0, " + open, Screen);
    }

    [Fact]
    public void TheProfileIsKeptEncryptedWithTheCryptoKey()
    {
        // The key name and the value don't appear in prefs.json, and a launch with another key
        // reads no coins.
        S.Player.CurrentCoins = 25;
        Relaunch();
        Assert.Equal(25, Coins);
        string saved = File.ReadAllText(Path.Combine(Dir, "prefs.json"));
        Assert.DoesNotContain("Coins", saved);
        Assert.DoesNotContain("25", saved);
        Relaunch("another key");
        Assert.Equal(0, Coins);
    }
}
