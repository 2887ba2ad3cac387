/*
 * A persistent singleton that builds one GamePowerup per PowerupType slot, picks which powerup to
 * spawn for a given score, and updates all of them every frame. Start keeps the first instance and
 * removes only the component of any later one. It then fills an array indexed by the enum value;
 * slot 0 (None) stays null, so every loop skips nulls. Five types (Slow, Fast, Magnet, Wildcard,
 * Life) also get a button icon and a SetBuyable call with a color, two numbers, a key and an
 * action on the scene's MainLogic. The array is null until Start has run, so the public methods
 * depend on that having happened.
 */
using System.Linq;
using UnityEngine;

using System;

public class PowerupManager : MonoBehaviour {
	// ------------------------------------------
	// ENUMS
	// ------------------------------------------
	/// <summary>
	/// Enum identifying all available powerups
	/// </summary>
	public enum PowerupType { 
		/// <summary>
		/// Serves both as the "no powerup" result of GetRandomPowerup and as the index of the one
		/// empty array slot.
		/// </summary>
		None = 0, 
		Speed, 		
		MoreColors,	
		Flip,
		Slow,	
		Fast,		
		Magnet,
		RandomColor,
		Monochrome,
		Wildcard,
		Rewind,
		Life,
		Level2,		
		LoseLife,	
		MultiplayerLoseLife,	
		/// <summary>
		/// Not a real powerup: it is the array length, the exclusive upper bound of the random
		/// pick, and the point where the search wraps.
		/// </summary>
		MaxPowerups
	}
	
	// ------------------------------------------
	// ATTRIBUTES
	// ------------------------------------------
	// --- Templates
	public GameObject		PowerupTemplate;
	/// <summary>
	/// Cloned only for powerups whose IsBuyable is true; PowerupText is cloned once for every
	/// powerup.
	/// </summary>
	public SpriteRenderer	ToolSprite;
	public TextMesh			PowerupText;

	// --- Hack for testing
	public static bool 		ForcePowerups = false;

	// --- Textures
	public Sprite		ToolBackground;
	public Sprite		ToolBackgroundWeb;

	public Sprite		SpeedTexture;
	public Sprite		MoreTexture;
	public Sprite		FlipTexture;
	public Sprite		SlowTexture;			public Sprite		SlowTextureSmall;		public Sprite		SlowTextureButton;		public Sprite		SlowTextureButtonWeb;
	public Sprite		FastTexture;			public Sprite		FastTextureSmall;		public Sprite		FastTextureButton;		public Sprite		FastTextureButtonWeb;
	public Sprite		MagnetTexture;			public Sprite		MagnetTextureSmall;		public Sprite		MagnetTextureButton;	public Sprite		MagnetTextureButtonWeb;
	public Sprite		RandomTexture;
	public Sprite		MonochromeTexture;		public Sprite		MonochromeTextureSmall;
	public Sprite		WildcardTexture;		public Sprite		WildcardTextureSmall;	public Sprite		WildcardTextureButton;	public Sprite		WildcardTextureButtonWeb;
	public Sprite		RewindTexture;
	public Sprite		LifeTexture;			public Sprite		LifeTextureButton;		public Sprite		LifeTextureButtonWeb;
	public Sprite		Level2Texture;
	public Sprite		LoseLifeTexture;
	public Sprite		MultiplayerLoseLifeTexture;
	
	// --- Power-Up state
	private int? 	m_nBuyablePowerups;
	
	/// <summary>
	/// Length MaxPowerups and indexed by (int)PowerupType.
	/// </summary>
	private GamePowerup[]	m_arrPowerups;

	// ------------------------------------------
	// METHODS
	// ------------------------------------------
	private static PowerupManager instance = null;
	/// <summary>
	/// Returns null until some instance's Start has run.
	/// </summary>
	public static PowerupManager GetInstance() {
		return instance;
	}
	
	private void Start() {
		if(instance == null)
		{
			instance = this;
			DontDestroyOnLoad(this);
		}
		else
		{
			DestroyImmediate(this);
			return;
		}
		
		// Slots are assigned by enum value, so the order in which they are created below does not
		// matter for lookups.
		m_arrPowerups = new GamePowerup[(int)PowerupType.MaxPowerups];
		
		m_arrPowerups[(int)PowerupType.Speed] = new GamePowerup(this, PowerupType.Speed, SpeedTexture, "TXT_GAME_SPEED", -1, 5, 100, 0);
		m_arrPowerups[(int)PowerupType.MoreColors] = new GamePowerup(this, PowerupType.MoreColors, MoreTexture, "TXT_GAME_MORE", -1, 6, 100, 0);
		m_arrPowerups[(int)PowerupType.Flip] = new GamePowerup(this, PowerupType.Flip, FlipTexture, "TXT_GAME_FLIP", -1, 10, 70, 0);

		// The buyable ones are kept in locals while their icon and buy action are set, and are
		// placed into the array further down.
		GamePowerup powerupSlow = new GamePowerup(this, PowerupType.Slow, SlowTexture, "TXT_GAME_SLOW", 0, 11, 500, 480);
		GamePowerup powerupFast = new GamePowerup(this, PowerupType.Fast, FastTexture, "TXT_GAME_FAST", 1, 20, 500, 480);
		GamePowerup powerupMagnet = new GamePowerup(this, PowerupType.Magnet, MagnetTexture, "TXT_GAME_MAGNET", 2, 21, 500, 480);
			
		m_arrPowerups[(int)PowerupType.RandomColor] = new GamePowerup(this, PowerupType.RandomColor, RandomTexture, "TXT_GAME_CHANGE", -1, 30, 70, 0);
		m_arrPowerups[(int)PowerupType.Monochrome] = new GamePowerup(this, PowerupType.Monochrome, MonochromeTexture, "TXT_GAME_BLIND", 3, 51, 800, 700);

		GamePowerup powerupWildCard = new GamePowerup(this, PowerupType.Wildcard, WildcardTexture, "TXT_GAME_VOID", 4, 40, 300, 200);

		m_arrPowerups[(int)PowerupType.Rewind] = new GamePowerup(this, PowerupType.Rewind, RewindTexture, "TXT_GAME_REWIND", -1, 41, 70, 0);
		
		GamePowerup powerupLife = new GamePowerup(this, PowerupType.Life, LifeTexture, "TXT_GAME_LIFE", -1, 50, 70, 0);

		m_arrPowerups[(int)PowerupType.Level2] = new GamePowerup(this, PowerupType.Level2, Level2Texture, "TXT_GAME_LEVEL2", -1, 100, 600, 0);
		
		m_arrPowerups[(int)PowerupType.LoseLife] = new GamePowerup(this, PowerupType.LoseLife, LoseLifeTexture, "TXT_GAME_LOSELIFE", -1, -1, 200, 0);
		m_arrPowerups[(int)PowerupType.MultiplayerLoseLife] = new GamePowerup(this, PowerupType.MultiplayerLoseLife, MultiplayerLoseLifeTexture, "-5", -1, -1, 200, 0);
		
		powerupSlow.SetButtonIcon(SlowTextureButton);
		powerupFast.SetButtonIcon(FastTextureButton);
		powerupMagnet.SetButtonIcon(MagnetTextureButton);
		powerupWildCard.SetButtonIcon(WildcardTextureButton);
		powerupLife.SetButtonIcon(LifeTextureButton);

		// The action looks up MainGame when it runs, not now, so it uses whichever scene is loaded
		// then. If no such object exists, Find returns null and the call throws.
		powerupSlow.SetBuyable(null, () => {
			GameObject.Find("MainGame").GetComponent<MainLogic>().Slowdown(true);
		}, new Color(1f, 0.73f, 0.16f), 100, 300, "SLOWDOWN");
		powerupFast.SetBuyable(null, () => {
			GameObject.Find("MainGame").GetComponent<MainLogic>().Fastforward();
		}, new Color(0.28f, 0.66f, 0.13f), 100, 300, "FASTFORWARD");
		powerupMagnet.SetBuyable(null, () => {
			GameObject.Find("MainGame").GetComponent<MainLogic>().Magnet();
		}, new Color(0.27f, 0.67f, 0.94f), 200, 500, "MAGNET");
		powerupWildCard.SetBuyable(null, () => {
			GameObject.Find("MainGame").GetComponent<MainLogic>().Wildcard();
		}, new Color(0.67f, 0.38f, 0.84f), 400, 1200, "VOID");
		powerupLife.SetBuyable(null, () => {
			GameObject.Find("MainGame").GetComponent<MainLogic>().AddLife();
		}, new Color(0.96f, 0.18f, 0.33f), 500, 1600, "LIFE");
		
		m_arrPowerups[(int)PowerupType.Slow] = powerupSlow;
		m_arrPowerups[(int)PowerupType.Fast] = powerupFast;
		m_arrPowerups[(int)PowerupType.Magnet] = powerupMagnet;
		m_arrPowerups[(int)PowerupType.Wildcard] = powerupWildCard;
		m_arrPowerups[(int)PowerupType.Life] = powerupLife;
		
		// Only these five types get a small icon; Life, although buyable, does not.
		m_arrPowerups[(int)PowerupType.Slow].SetSmallIcon(SlowTextureSmall);
		m_arrPowerups[(int)PowerupType.Fast].SetSmallIcon(FastTextureSmall);
		m_arrPowerups[(int)PowerupType.Magnet].SetSmallIcon(MagnetTextureSmall);
		m_arrPowerups[(int)PowerupType.Wildcard].SetSmallIcon(WildcardTextureSmall);
		m_arrPowerups[(int)PowerupType.Monochrome].SetSmallIcon(MonochromeTextureSmall);
		
		// Skips the null None slot. Each powerup gets its own prefab and label clone, all kept
		// across scene loads like the manager itself.
		foreach (GamePowerup gamePowerup in m_arrPowerups) {
			if(gamePowerup == null)
				continue;

			GameObject prefab = Instantiate(PowerupTemplate) as GameObject;
			TextMesh label = Instantiate(PowerupText) as TextMesh;
			
			label.transform.position = new Vector3(0, -10, 50);
			// The label starts hidden at (0, -10, 50); it is handed to the powerup through
			// AssignGameObject.
			label.GetComponent<MeshRenderer>().enabled = false;
			
			gamePowerup.AssignGameObject(prefab, label);
			
			if(gamePowerup.IsBuyable())
			{
				SpriteRenderer sprite = Instantiate(ToolSprite) as SpriteRenderer;
				gamePowerup.AssignButton(sprite, ToolBackground);
				
				DontDestroyOnLoad(sprite);
			}
			
			DontDestroyOnLoad(prefab);
			DontDestroyOnLoad(label);
		}
	}

	/// <summary>
	/// Returns the generated array of powerups
	/// </summary>
	public GamePowerup[] GetPowerups() { 
		return m_arrPowerups;
	}

	/// <summary>
	/// Resets all powerup states
	/// </summary>
	public void NewGame() {
		// Resets every non-null slot.
		foreach (GamePowerup powerup in m_arrPowerups) {
			if(powerup != null)
			{
				powerup.Reset();
			}
		}
	}
	
	/// <summary>
	/// The count is cached, but a cached 0 is treated as not computed, so a table with no buyable
	/// powerup is recounted on every call. Called before Start, the loop over the null array
	/// throws.
	/// </summary>
	public int GetBuyablePowerups()
	{
		if(m_nBuyablePowerups == null || m_nBuyablePowerups == 0)
		{
			m_nBuyablePowerups = 0;
			foreach (GamePowerup powerup in m_arrPowerups) {
				if(powerup != null && powerup.IsBuyable())
				{
					m_nBuyablePowerups++;
				}
			}
		}
		return (int)m_nBuyablePowerups;
	}
	
	/// <summary>
	/// Pick a random powerup
	/// </summary>
	/// <returns>The type of the powerup: PowerupManager.PowerupType.None or one of the non-empty others</returns>
	public PowerupType GetRandomPowerup(int score, PowerupType[] exceptionList) {
		// Check: Level2 powerup?
		if(score == m_arrPowerups[(int)PowerupType.Level2].GetThreshold() && !exceptionList.Contains(PowerupType.Level2))
		{
			m_arrPowerups[(int)PowerupType.Slow].Init();
			return PowerupType.Level2;
		}
		
		// An integer Range excludes its upper bound, so a powerup is considered with chance 1 in
		// GAME_POWERUP_FREQUENCY; for example, a value of 4 gives 25%. ForcePowerups skips this
		// roll.
		if(UnityEngine.Random.Range(0, ConstantManager.GAME_POWERUP_FREQUENCY) != 0 && !ForcePowerups)
			return PowerupType.None;

		bool bAllChecked = false;
		// Picks a random start slot and then probes upward for the first usable one. This favors
		// types that sit just after a run of unusable slots.
		int nPowerUpType = UnityEngine.Random.Range(0, (int)PowerupType.MaxPowerups);

		// choose one that is available
		while(m_arrPowerups[nPowerUpType] == null
			|| ((!m_arrPowerups[nPowerUpType].IsAvailable(score) && !ForcePowerups)
			|| exceptionList.Contains((PowerupType)nPowerUpType)))
		{
			nPowerUpType++;
			
			// reached end!
			if(nPowerUpType == (int)PowerupType.MaxPowerups)
			{
				if(bAllChecked)
				{
					return PowerupType.None;
				}
				nPowerUpType = 0;
				bAllChecked = true;
			}
		}
			
		return (PowerupType)nPowerUpType;
	}
	
	/// <summary>
	/// Initializes a powerup, including hiding all other powerups
	/// </summary>
	/// <param name="type">The type of powerup</param>
	public void InitPowerup(PowerupType type) {
		// hide all other powerups
		foreach (GamePowerup powerup in m_arrPowerups) {
			// Every visible powerup is switched to SetFast before the requested one is
			// initialised.
			if(powerup != null && powerup.IsVisible())
			{
				powerup.SetFast();
			}
		}

		// Passing None indexes the null slot 0 and throws.
		m_arrPowerups[(int)type].Init();
	}
	
	/// <summary>
	/// Same as usual Update()
	/// </summary>
	public void Update() {
		// vanishes at PAUSE (as it's persistent...)
		if(PopupManager.IsShowing())
			return;
		
		foreach (GamePowerup powerup in m_arrPowerups) {
			if(powerup != null)
			{
				powerup.Update();
			}
		}
	}

	public void OnLevelWasLoaded(int level) {
	}
}
