/*
 * Checks the single rules that the user jobs rest on: medal bounds, the best score, misses at zone
 * 0 and between taps, the video second chance, the coin check on unlocking, failing photo picks,
 * wrap-around on the location screen and a single quit after the level is re-enabled. It uses the
 * launch, command and round helpers of GameTest.
 */
using System.IO;
using System.Text.RegularExpressions;
using CodeStage.AntiCheat.ObscuredTypes;
using Xunit;

/// <summary>
/// The rules and error paths that the jobs rest on.
/// </summary>
public class RuleTests : GameTest
{
    /// <summary>
    /// Each bound is tested on both sides: 10 and 11, 24 and 25, 39 and 40. The first loss of a
    /// fresh profile also makes the score the best.
    /// </summary>
    [Theory]
    [InlineData(10, "none")]
    [InlineData(11, "Bronze")]
    [InlineData(24, "Bronze")]
    [InlineData(25, "Silver")]
    [InlineData(39, "Silver")]
    [InlineData(40, "Gold")]
    public void MedalsChangeAtTheirBounds(int score, string medal)
    {
        LoseRound(score);
        Assert.Contains("score " + score + ", best " + score + ", medal " + medal, Screen);
    }

    [Fact]
    public void TheBestScoreIsKeptUntilBeaten()
    {
        // A lower score leaves the stored best at 2; a higher one replaces it.
        LoseRound(2);
        Do("start");
        LoseRound(1);
        Assert.Contains("score 1, best 2", Screen);
        Assert.Equal(2, ObscuredPrefs.GetInt("bestScore"));
        Do("start");
        LoseRound(3);
        Assert.Contains("score 3, best 3", Screen);
    }

    [Fact]
    public void AMissAtZoneZeroIsIgnored()
    {
        // At zone 0 a miss is ignored; after one climb, the first miss drops back to 0 and the
        // second is again ignored.
        Do("start", "wait 1");
        Miss();
        Climb(1);
        Miss();
        Miss();
        Do("wait 8");
        Assert.Equal(0, Points);
        Assert.DoesNotContain("game over", Screen);
        Assert.DoesNotContain("second chance", Screen);
    }

    [Fact]
    public void AGoodTapBetweenTwoMissesKeepsTheRound()
    {
        // A climb between misses resets them: zone 3, a miss to 2, a climb to 3, a miss to 2, and
        // the round goes on.
        Do("start", "wait 1");
        Climb(3);
        Miss();
        Climb(1);
        Miss();
        Do("wait 8");
        Assert.Equal(2, Points);
        Assert.DoesNotContain("game over", Screen);
    }

    [Fact]
    public void WithoutCoinsTheSecondChanceCostsAVideo()
    {
        Do("start", "wait 1");
        Climb(2);
        Miss();
        Miss();
        // Rounds are replayed, up to nine more, until the video offer shows; each waits out the
        // round, leaves game over and starts again.
        for (int round = 1; !Screen.Contains("second chance: watch a video"); round++)
        {
            Assert.True(round < 10, "no second chance with a video");
            Do("wait 8", "start", "start", "wait 1");
            Climb(2);
            Miss();
            Miss();
        }
        // Taking it plays the forced video, costs no coins and turns touch back on.
        Do("save", "wait 0.5");
        Assert.Contains("ad: forcedVideo shown", Log.ToString());
        Assert.Equal(0, Coins);
        Assert.True(EasyTouch.enabled);
        Do("wait 8");
        Assert.DoesNotContain("game over", Screen);
    }

    [Fact]
    public void TooFewCoinsUnlockNothing()
    {
        // 19 is one short of the price of 20: choose leaves the screen open and the coins and the
        // lock as they were.
        S.Player.CurrentCoins = 19;
        Do("locations", "right", "choose");
        Assert.Contains("location screen: 1, locked, price 20", Screen);
        Assert.Equal(19, S.Player.CurrentCoins);
        Assert.True(S.Level.allCharacters[1].isLocked);
    }

    [Fact]
    public void APhotoPickThatFailsChangesNothing()
    {
        // A gallery pick without a path, a text file and a missing file all fail, so the photo
        // location can't be played and choose gets a non-empty answer.
        string notAnImage = Path.Combine(Dir, "notes.txt");
        File.WriteAllText(notAnImage, "not an image");
        Do("locations", "left", "gallery", "camera " + notAnImage, "gallery " + Path.Combine(Dir, "missing.png"));
        Assert.Null(S.UI.Characterscreen.AllLocations[3].playerTexture.mainTexture);
        Assert.False(File.Exists(Path.Combine(Dir, "playersTexture.jpg")));
        Assert.Contains("location screen: 3, Open, no play", Screen);
        Assert.Equal("not showing", S.Command("choose"));
    }

    [Fact]
    public void LocationsAndThemesWrapAround()
    {
        // Left of location 0 is 3, and themes wrap between 0 and 2.
        Do("locations", "left");
        Assert.Contains("location screen: 3", Screen);
        Do("theme-left");
        Assert.Contains("theme 2", Screen);
        Do("theme-right");
        Assert.Contains("theme 0", Screen);
        Do("right");
        Assert.Contains("location screen: 0", Screen);
    }

    [Fact]
    public void AReenabledLevelQuitsOnce()
    {
        // After the level is disabled and enabled again, two backs quit with one Debug.Break in
        // the log.
        S.Level.enabled = false;
        S.Level.enabled = true;
        Do("wait 1", "back", "wait 1", "back");
        Assert.Single(Regex.Matches(Log.ToString(), "Debug.Break"));
    }
}
