using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

public class JobTests : GameTest
{
    [Fact]
    public void TappingTheTargetClimbs()
    {
        Do("start", "wait 1");
        var still = Target;
        Do("wait 1");
        Assert.Equal(still, Target);
        Climb(1);
        Assert.Equal(2f, S.Camera.transform.position.y, 3);
        Assert.True(S.Player.transform.position.y > -4f);
        var moving = Target;
        Do("wait 0.5");
        Assert.NotEqual(moving, Target);
    }

    [Fact]
    public void MedalsTime()
    {
        LoseRound(40);
        Assert.Contains("medal Gold", Screen);
    }
}
