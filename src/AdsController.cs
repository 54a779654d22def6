using UnityEngine;

/// <summary>
/// Shows the game's video ads through the ad network. RewardVideoEvent gets the coins won once a
/// rewarded video has been watched.
/// </summary>
public class AdsController : MonoBehaviour
{
    public RewardVideoFinished RewardVideoEvent;
    public int amount = 10;

    // The video played after every few losses
    public void ShowVideo()
    {
        AdNetwork.ShowVideo("video", null);
    }

    // The video that pays for a second chance
    public void ShowForcedVideo()
    {
        AdNetwork.ShowVideo("forcedVideo", null);
    }

    public void ShowRewardedVideo()
    {
        AdNetwork.ShowVideo("rewardedVideo", watched =>
        {
            if (watched)
            {
                RewardVideoEvent(amount);
            }
        });
    }

    public bool IsVideoAvailableRightNow()
    {
        return AdNetwork.IsVideoReady();
    }
}
