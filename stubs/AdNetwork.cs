// Stand-in for the ad network that AdsController talks to: shows no ad; a video is always ready and,
// once asked to show one, is reported watched. Each ad shown is logged.
using System;
using UnityEngine;

public static class AdNetwork
{
    public static bool IsVideoReady()
    {
        return true;
    }

    public static void ShowVideo(string placement, Action<bool> onFinished)
    {
        Debug.Log("ad: " + placement + " shown");
        onFinished?.Invoke(true);
    }
}
