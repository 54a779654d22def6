/*
 * Declares delegate signatures only, with no behaviour of their own. UnityEngine is needed just
 * for the Vector2 click position of the two tap zone outcomes, and RewardVideoFinished is what
 * AdsController calls with its coin amount.
 */
using UnityEngine;

// Event types shared by the controllers.
public delegate void CommonGameDelegate();
public delegate void CommonGameBoolDelegate(bool value);
public delegate void LocationChanged(int index);
public delegate void LocationThemeChanged(int index, int themeIndex);
public delegate void OnTapZonePrepare(int zoneNum, float zoneHeight, float yStart);
public delegate void OnTapZoneSuccess(Vector2 clickPos);
public delegate void OnTapZoneFailure(Vector2 clickPos);
public delegate void OnCoinZoneSuccess();
public delegate void OnCoinZonePrepare(int zoneNum);
public delegate void OnCoinZoneFailed();
public delegate void Callback();
public delegate void RewardVideoFinished(int amount);
