using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine is static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets its own data folder and a scene loaded as the start loads it; the log is kept.
/// </summary>
public abstract class GameTest : IDisposable
{
    private readonly TextWriter stdout = Console.Out;
    private readonly string lang = Environment.GetEnvironmentVariable("LANG");
    protected readonly string Dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid());
    protected readonly StringWriter Log = new StringWriter();
    protected Scene S;

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", Dir);
        Console.SetOut(Log);
        Launch();
    }

    public void Dispose()
    {
        Engine.Unload();
        Console.SetOut(stdout);
        Environment.SetEnvironmentVariable("LANG", lang);
        Directory.Delete(Dir, true);
    }

    // A new launch: the scene loads anew and reads the saved profile.
    protected void Launch(string cryptoKey = Scene.CryptoKey)
    {
        Engine.Unload();
        S = Scene.Load(cryptoKey);
        Engine.Frame();
        UnityEngine.Random.seed = 7;
    }

    // The user quits, then starts the game again.
    protected void Relaunch(string cryptoKey = Scene.CryptoKey)
    {
        Do("quit");
        Launch(cryptoKey);
    }

    protected void Do(params string[] commands)
    {
        foreach (var command in commands)
            Assert.Equal("", S.Command(command));
    }

    protected string Screen => S.Show();
    protected int Points => int.Parse(S.UI.HudElements.PointsLabel.text);
    protected int Coins => int.Parse(S.UI.HudElements.CoinsLabel.text);
    protected Vector2 Target => S.TapZone.transform.position;

    protected void Tap(Vector2 point)
    {
        Do(FormattableString.Invariant($"tap {point.x} {point.y}"), "wait 0.8");
    }

    // Taps the target until the player has climbed that many zones (a tap may take the coin).
    protected void Climb(int zones)
    {
        int goal = Points + zones;
        for (int taps = 0; Points < goal; taps++)
        {
            Assert.True(taps < zones * 3, "the target was not hit");
            Tap(Target);
        }
    }

    protected void Miss() => Tap(new Vector2(0f, -100f));

    // Starts a round and ends it with that score.
    protected void LoseRound(int score = 1)
    {
        Do("start", "wait 1");
        EndRound(score);
    }

    // Climbs to score + 1 and misses twice; the round ends (a second chance offered with a video is
    // let run out).
    protected void EndRound(int score = 1)
    {
        Climb(score + 1);
        Miss();
        Miss();
        Do("wait 8");
        Assert.Contains("game over", Screen);
    }
}
