/*
 * Moves the player sprite between vertical zones with DOTween, drives its Animator, and stores
 * coins, unlocked locations, the current location and the sound setting in ObscuredPrefs and
 * PlayerPrefs. Awake caches the transform and half the body height, which MovePlayer uses to place
 * the sprite. Start begins an endless blink loop and loads or creates the unlocked-location array,
 * so UnlockLocation and UnlockAll depend on Start having run. A move tween resets rotation and the
 * Fall flag when it finishes. OnApplicationQuit flushes both stores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;

public class PlayerController : MonoBehaviour
{
	/// <summary>
	/// Every location array is this long, and a stored array must hold at least this many entries
	/// to be read.
	/// </summary>
	public const int LOCATIONCOUNT = 3;
	
	/// <summary>
	/// The child local positions of AnimTransorm, in child order, are the offsets of the game-over
	/// fall path.
	/// </summary>
	public TransformsForAnimation FallAnimationVectorDefines;

	public Transform cameraTransform;
	
	protected tk2dSprite Sprite;
	
	public Animator Animator;
    
	public SpriteRenderer SpriteBody;
	
	private Transform thisTransform;
	/// <summary>
	/// Half the body sprite's height, set in Awake and subtracted from the target y in low zones.
	/// </summary>
	protected float bodyYShift;
	
	public float movementTimeAnimation = 0.5f;
	
	protected ObscuredInt CoinsAmount;
	protected ObscuredBool[] UnlockedLocations;
	protected ObscuredInt CurrentLocationIndex;
	
	public Vector2 StartPosition = Vector2.zero;
	private ObscuredBool isSupported = false;
	
	[Serializable]
	public class TransformsForAnimation
	{
		public Transform AnimTransorm;
		
		private Vector3[] VectorAnimations;
		
		/// <summary>
		/// Builds a new array on each call, so FallGameOverAnim can change the points without
		/// moving the child transforms.
		/// </summary>
		public Vector3[] ReturnAnmations()
		{
			VectorAnimations = new Vector3[AnimTransorm.childCount];
			for (int i = 0; i < AnimTransorm.childCount; i ++)
			{
				VectorAnimations[i] = AnimTransorm.GetChild(i).localPosition;
			}
			return VectorAnimations;
		}
	}
	
	public int CurrentCoins
	{
		get {
			return CoinsAmount;
		}
		// Saves straight away, unlike the other setters, which wait for PlayerSaveAll.
		set {
			CoinsAmount = value;
			ObscuredPrefs.SetInt("Coins", CoinsAmount);
			ObscuredPrefs.Save();
		}
	}

	
	/// <summary>
	/// Write-only; GetCurrentLocation later replaces this value with the stored one.
	/// </summary>
	public int CurrentHero
	{
		set {
			CurrentLocationIndex = value;
		}
	}

	public ObscuredBool IsSupported
	{
		get
		{
			// Re-reads the stored flag on every get and returns false when no key exists.
			isSupported = ObscuredPrefs.HasKey("isSupported") ? ObscuredPrefs.GetBool("isSupported") : false;
			return isSupported;
		}
		set
		{
			isSupported = value;
			ObscuredPrefs.SetBool("isSupported", isSupported);
		}
	}

	public Transform ThisTransform
	{
		get {
			return thisTransform;
		}
	}
	
	void Awake()
	{
		Sprite = GetComponent<tk2dSprite>();
		thisTransform = GetComponent<Transform>();
		// SpriteBody must be assigned in the inspector before Awake runs.
		bodyYShift = SpriteBody.bounds.size.y/2f;
	}

	void OnApplicationQuit()
	{
		PlayerSaveAll();
	}

	void Start()
	{
		StartCoroutine(BlinkAnimation());
		
		GetAvailableLocations();
	}

	/// <summary>
	/// In each pass, a roll above 0.333 sets RandomBlink to 1 for 0.833 s. The loop then waits 3.5
	/// s with the value at 0, so a pass lasts either 4.333 s or 3.5 s.
	/// </summary>
	IEnumerator BlinkAnimation()
	{
		while (true)
		{
			float rand = UnityEngine.Random.Range(0f, 1f);
			if (rand > 0.333f)
			{
				Animator.SetFloat("RandomBlink", 1f);
				yield return new WaitForSeconds(0.833f);
			}
			Animator.SetFloat("RandomBlink", 0f);
			yield return new WaitForSeconds(3.5f);
		}
	}
	
	void ClimbAnimPlay()
	{
		Animator.SetTrigger("Fly");
	}
	
	void FallAnimPlay()
	{
		Animator.SetBool("Fall", true);
	}
	
	private void ResetSprite()
	{
		thisTransform.localEulerAngles = Vector3.zero;
		Animator.SetBool("Fall", false);
		Animator.SetFloat("RandomBlink", 0f);
	}
	
	private void MoveToPos(Vector2 pos, bool isFall)
	{
		// A fall takes half the climb time, for example 0.25 s when movementTimeAnimation is 0.5.
		thisTransform.DOMove(pos, isFall ? movementTimeAnimation / 2 : movementTimeAnimation).SetEase(Ease.Linear).OnComplete(()=>{ResetSprite();});
		return;
	}
	
	public void MovePlayer(int currZone, float zoneHeight, float yStart, Vector2 clickPos, bool isFail = false)
	{
		// In zones below 5, the random part lies between 0 and 3/4 of a zone. With zoneHeight 2,
		// currZone 1, yStart 0 and bodyYShift 0.5, y falls between 1.5 and 3. From zone 5 up, the
		// target is two zones above the camera, or two zones below it when isFail is set.
		Vector2 movePos = new Vector2(clickPos.x, currZone < 5 ? zoneHeight*currZone + yStart + UnityEngine.Random.Range(zoneHeight/2f, zoneHeight) - UnityEngine.Random.Range(zoneHeight/4f, zoneHeight/2f) - bodyYShift :
		                              cameraTransform.position.y + yStart + (isFail ? -zoneHeight*2f : zoneHeight*2f) );
		if (movePos.y > thisTransform.position.y)
		{
			MoveToPos(movePos, false);
			ClimbAnimPlay();
		}
		else
		{
			MoveToPos(movePos, true);
			FallAnimPlay();
		}
		// Uses the position before the tween moves the sprite. The x scale is -1 when the click is
		// to the right, and Sign(0) gives 1.
		thisTransform.localScale = new Vector3(Mathf.Sign(thisTransform.position.x-clickPos.x), 1f, 1f);

	}
	
	public void ResetPlayerPos()
	{
		thisTransform.position = StartPosition;
		// Stops running tweens so they do not pull the sprite away from the start position.
		thisTransform.DOKill();
		this.ResetSprite();
	}
	
	public void FallGameOverAnim(Action onComplete)
	{
		FallAnimPlay();
		Vector3[] path = FallAnimationVectorDefines.ReturnAnmations();
		for(int i = 0; i < path.Length; i++)
		{
			// Only points from index 3 onward are mirrored when the sprite faces left, so the
			// first three keep their x.
			if (i > 2)
			{
				if( thisTransform.localScale.x == -1 ) 
				{
					path[i].Set(-path[i].x, path[i].y,path[i].z);
				}
			}
			// Turns the offsets into local positions around where the player stands now.
			path[i] += thisTransform.localPosition;
		}
		
		// Takes 0.1 s to reach the first point, then follows the 1.5 s curved path upside down.
		// onComplete must not be null.
		thisTransform.DOLocalMove(path[0], 0.1f).OnComplete(()=>{
			thisTransform.DOPath(path, 1.5f, PathType.CatmullRom, PathMode.Sidescroller2D, 10, null).SetLoops(1).OnStart(()=>{
				thisTransform.localEulerAngles = new Vector3(0f,0f,180f);
				}).OnComplete(()=>{
					onComplete();
			});
		});
		
	}
	
	public int GetCurrentPointFromProfile()
	{
		// Writing back through CurrentCoins stores and saves the loaded value.
		CoinsAmount = ObscuredPrefs.GetInt("Coins");
		CurrentCoins = CoinsAmount;
		
		return CoinsAmount;
	}
	
	public bool[] GetAvailableLocations()
	{
		// Either branch writes the array back, so the key exists after the first call. With no
		// key, only location 0 starts unlocked.
		if (PlayerPrefs.HasKey("Locations"))
		{
			bool[] getLoc = PlayerPrefsX.GetBoolArray("Locations");
			UnlockedLocations = new ObscuredBool[LOCATIONCOUNT];
			for(int i = 0; i < UnlockedLocations.Length; i ++)
			{
				UnlockedLocations[i] = getLoc[i];
			}
		}
		else
		{
			UnlockedLocations = new ObscuredBool[LOCATIONCOUNT];
			for(int i = 0; i < UnlockedLocations.Length; i ++)
			{
				if (i == 0)
				{
					UnlockedLocations[i] = true;
				}
				else
				{
					UnlockedLocations[i] = false;
				}
			}
		}
		
		bool[] returnVar = new bool[LOCATIONCOUNT];
		for (int i = 0; i < UnlockedLocations.Length; i ++)
		{
			returnVar[i] = UnlockedLocations[i];
		}
		PlayerPrefsX.SetBoolArray("Locations", returnVar);
		
		return returnVar;
	}
	
	public void UnlockLocation(int index)
	{
		// index must be 0 to 2.
		UnlockedLocations[index] = true;
		bool[] locations = new bool[LOCATIONCOUNT];
		for (int i = 0; i < UnlockedLocations.Length; i ++)
		{
			locations[i] = UnlockedLocations[i];
		}
		PlayerPrefsX.SetBoolArray("Locations", locations);
		PlayerPrefs.Save();
	}
	
	public void UnlockAll()
	{
		for(int i = 0; i < UnlockedLocations.Length; i ++)
		{
			UnlockedLocations[i] = true;
		}
		
		bool[] returnVar = new bool[LOCATIONCOUNT];
		for (int i = 0; i < UnlockedLocations.Length; i ++)
		{
			returnVar[i] = UnlockedLocations[i];
		}
		PlayerPrefsX.SetBoolArray("Locations", returnVar);
		PlayerPrefs.Save();
	}
	
	public int GetCurrentLocation()
	{
		if (PlayerPrefs.HasKey("CurrentLocation"))
		{
			CurrentLocationIndex = PlayerPrefs.GetInt("CurrentLocation");
		}
		else
		{
			CurrentLocationIndex = 0;
		}
		return CurrentLocationIndex;
	}
	
	public void SetCurrentLocation(int locationIndex)
	{
		// Does not update CurrentLocationIndex, and the value is stored only on the next
		// PlayerPrefs.Save.
		PlayerPrefs.SetInt("CurrentLocation", locationIndex);
	}
	
	public void SetPlayerSoundSetting(bool val)
	{
		PlayerPrefsX.SetBool("Sound", val);
		PlayerPrefs.Save();
	}
	
	public bool GetPlayerSoundSetting()
	{
		return PlayerPrefsX.GetBool("Sound");
	}
	
	public void PlayerSaveAll()
	{
		ObscuredPrefs.Save();
		PlayerPrefs.Save();
	}
}
