/*
 * Controls one on-screen circle. It builds two child layered sprites, a left half showing the
 * chosen item's image and a right half showing the shared frame, each with Main, Halo and HalfHalo
 * layers. Items come from a static list that all circles share. The first circle to run Awake
 * after ResetItems builds that list. Update animates the growth pulses, the magnet wobble, the
 * wildcard spin and colour, and the colorblind arrow. SameColor compares the current items of two
 * circles under the active challenge filters.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// Logic for the circle controller, which should be attached to every circle prefab
public class CircleLogic : MonoBehaviour {
	
	/// <summary>
	/// Shared by all circles; when true, SameColor returns the negation of its computed result,
	/// except when an enemy item is involved.
	/// </summary>
	public static bool ReversePsychology;
	/// <summary>
	/// Index into the shared item list, set by SetColor(int); SetColor(Texture2D) resets it to 0.
	/// </summary>
	public int ColorIndex;
	public bool Marked;
	public int Index;
	public GameObject Wildcard; // The wildcard object, usually a gem with the question mark in it (disabled by default)
	public GameObject Arrow; // The arrow object, usually a down arrow that says which object is marked when UserManager.ColorblindMode is enabled (disabled by default)	
	public GameObject Magnet; // The magnet object, usually a gem with a horseshoe magnet (disabled by default)	
	public TextMesh Timer;
	public TextMesh Description;
	
	LayeredSprite m_objLeft; // The left component that will have the image of the icon or emoji selected for the stage
	LayeredSprite m_objRight; // The right component that will have the "frame.png" texture
	bool m_bMagnet;
	/// <summary>
	/// Decremented once per frame while the magnet is active and never reset in this class; it only
	/// drives the sine wobble.
	/// </summary>
	int m_nMagnetTimer;
	bool m_bWildcard;
	bool m_bWildcardTimer = true;
	/// <summary>
	/// Set to CIRCLE_WILDCARD_TIMER by SetWildcard(true), then counted down each frame to drive the
	/// text, colour and scale.
	/// </summary>
	int m_nWildcardTimer;
	bool m_bColorBlind;
	/// <summary>
	/// The paused flag only blocks GrowToMax; a Grow pulse still runs while it is set.
	/// </summary>
	bool m_bGrowingPaused;
	bool m_bGrowing;
	bool m_bGrowToMax;
	bool m_bArrow;
	bool m_bHalo;
	bool m_bHalfHalo;
	bool m_bFlipped;
	/// <summary>
	/// Its sign flips at each end of a Grow pulse, so after a full pulse it is back to its starting
	/// sign.
	/// </summary>
	float m_fInc = ConstantManager.CIRCLE_SCALE_INC;
	float m_fScale = ConstantManager.CIRCLE_MIN_SCALE;
	float m_fArrowScale = 2.05f;
	float m_fArrowInc = ConstantManager.CIRCLE_ARROW_SCALE_INC;
	ItemManager.Item m_currentItem;
	// List that contains all of the items available for the current stage
	static List<ItemManager.Item> m_arrItems;
	static Sprite m_frame;
	public static bool ColorBlind = false;
	
	/// <summary>
	/// Count of enemy items, which always occupy the first positions in the list.
	/// </summary>
	static int m_nEnemyOffset;
	// Total number of items available for the current stage
	public static int TotalOptions;
	
	// Reset items list
	public static void ResetItems() {
		// Nulling, not just clearing, makes the next Awake rebuild the list from ItemManager and
		// the current player preferences.
		if(m_arrItems != null){
			m_arrItems.Clear();
		}
		m_arrItems = null;
	}

	void Awake() {
		float fontSize = 1;
		Timer.fontSize = (int)(20 * fontSize);
		// Order is enemies, then women if SELECT_WOMEN is 1, then men if SELECT_MEN is 1; e.g. 3
		// enemies, 4 women, men off gives indices 0-2 enemies, 3-6 women, TotalOptions 7.
		if(m_arrItems == null) {
			m_arrItems = new List<ItemManager.Item>();
			m_arrItems.AddRange(ItemManager.GetInstance().GetItems("enemy", 0));
			m_nEnemyOffset = m_arrItems.Count;
			if(PlayerPrefs.GetInt("SELECT_WOMEN", 0) == 1) {
				m_arrItems.AddRange(ItemManager.GetInstance().GetItems("woman", 1));
			}
			if(PlayerPrefs.GetInt("SELECT_MEN", 0) == 1) {
				m_arrItems.AddRange(ItemManager.GetInstance().GetItems("man", 1));
			}
			// Renumbers so each item's Index equals its position in the combined list.
			int n = 0;
			foreach(ItemManager.Item item in m_arrItems) {
				item.Index = n++;
			}
			TotalOptions = m_arrItems.Count;
		}
		if(m_frame == null) {
			m_frame = SkinManager.GetTexture("frame").ToSprite();
		}		
		m_objLeft = AddLayeredSprite("Left");
		m_objRight = AddLayeredSprite("Right");
		m_objLeft.Add(new string[] {"Main", "Halo", "HalfHalo"});
		m_objRight.Add(new string[] {"Main", "Halo", "HalfHalo"});
		m_objLeft.SetSprite(m_frame);
		m_objRight.SetSprite(m_frame);
		//update order layer
		m_objLeft.GetRenderer("Main").sortingOrder = GetComponent<SpriteRenderer>().sortingOrder + 10;
		m_objRight.GetRenderer("Main").sortingOrder = GetComponent<SpriteRenderer>().sortingOrder + 20;
		m_objLeft.GetRenderer("Halo").sortingOrder = GetComponent<SpriteRenderer>().sortingOrder + 1;
		m_objRight.GetRenderer("Halo").sortingOrder = GetComponent<SpriteRenderer>().sortingOrder + 2;

		if(Description != null) {
			Description.fontSize = 45;
			Description.renderer.sortingOrder = GetComponent<SpriteRenderer>().sortingOrder + 30;
		}
		Init();
	}
	
	/// <summary>
	/// Resets per-round visuals so a circle can be reused; it re-enables both halves, undoing
	/// SetBroken. m_bMagnet is not cleared, so SetMagnet reapplies the current magnet state.
	/// </summary>
	public void Init() {
		m_bGrowing = false;
		m_bGrowToMax = false;
		m_bArrow = false;
		m_bHalo = false;
		m_bHalfHalo = false;
		m_bFlipped = false;
		Marked = false;
		SetArrow(m_bArrow);
		SetMagnet(m_bMagnet);
		SetHalo(m_bHalo);
		SetHalfHalo(m_bHalfHalo);
		SetFlipped(m_bFlipped);
		m_objLeft.gameObject.SetActive(true);
		m_objRight.gameObject.SetActive(true);
		m_fScale = ConstantManager.CIRCLE_MIN_SCALE;
		transform.localScale = Vector3.one * m_fScale;
		// Half halos take the camera background colour; Update repeats this each frame while the
		// half halo is on, so they follow background changes.
		SpriteRenderer halfHaloLeft = m_objLeft.GetRenderer("HalfHalo");						
		Color colorHalo = Camera.main.backgroundColor;
		m_objRight.GetRenderer("HalfHalo").color = colorHalo;
		halfHaloLeft.color = colorHalo;
	  

		Transform transformHaloLeft = m_objLeft.Get("Halo").transform;
		Vector3 halo = Vector3.one * 2.1f;
		m_objRight.Get("Halo").transform.localScale = halo;
		transformHaloLeft.localScale = halo;
		
		Transform transformHalfHaloLeft = m_objLeft.Get("HalfHalo").transform;
		 halo = Vector3.one * 2.1f;
		m_objRight.Get("HalfHalo").transform.localScale = halo;
		transformHalfHaloLeft.localScale = halo;


		SpriteRenderer haloLeft = m_objLeft.GetRenderer("Halo");
		Color colorHalof = Color.black;
		m_objRight.GetRenderer("Halo").color = colorHalof;
		haloLeft.color = colorHalof;

		 	 	
		
		//update order layer
		m_objLeft.GetRenderer("Main").sortingOrder = GetComponent<SpriteRenderer>().sortingOrder + 10;
		m_objRight.GetRenderer("Main").sortingOrder = GetComponent<SpriteRenderer>().sortingOrder + 20;
		m_objLeft.GetRenderer("Halo").sortingOrder = GetComponent<SpriteRenderer>().sortingOrder + 1;
		m_objRight.GetRenderer("Halo").sortingOrder = GetComponent<SpriteRenderer>().sortingOrder + 2;
		
		if(Description != null) {
			Description.fontSize = 45;			
			Description.renderer.sortingOrder = GetComponent<SpriteRenderer>().sortingOrder + 30;
		}
	}	
	
	/// <summary>
	/// The local scale is copied after parenting, so it compounds with this circle's scale.
	/// </summary>
	LayeredSprite AddLayeredSprite(string name) {
		GameObject objSprite = new GameObject();
		LayeredSprite layeredSprite = objSprite.AddComponent<LayeredSprite>();
		objSprite.name = name;
		objSprite.transform.parent = this.transform;
		objSprite.transform.localScale = this.transform.localScale;
		objSprite.transform.position = this.transform.position;
		return layeredSprite;
	}	
	
	// Disable the left or right component, this used when stages have a broken circle feature
	public void SetBroken(bool right) {
		if(right)
			m_objRight.gameObject.SetActive(false);
		else
			m_objLeft.gameObject.SetActive(false);
	}

	// Is the circle broken
	public bool IsBroken() {
		// True when either half has been hidden by SetBroken.
		return m_objRight.gameObject.activeSelf == false || m_objLeft.gameObject.activeSelf == false;
	}
	
	// Is the circle right
	public bool IsRight() {
		// Also true for an unbroken circle; for a broken one, true means the left half was
		// removed.
		return m_objRight.gameObject.activeSelf;
	}
	
	// Pause the growing to max operation
	public void PauseGrowing(bool growingPaused) {
		m_bGrowingPaused = growingPaused;
	}
	
	// Update is called once per frame
	void Update () {
		// While a popup shows, nothing animates and neither countdown advances.
		if(PopupManager.IsShowing()) return;
		if(m_objLeft == null || m_objRight == null) return;
		if(ColorBlind != m_bColorBlind){
			m_bColorBlind = ColorBlind;
		}
		if(m_bHalfHalo==true)
		{
	    	SpriteRenderer halfHaloLeft = m_objLeft.GetRenderer("HalfHalo");						
	    	Color colorHalo = Camera.main.backgroundColor;
	    	m_objRight.GetRenderer("HalfHalo").color = colorHalo;
	    	halfHaloLeft.color = colorHalo;
	  	}
		// Hidden while a wildcard is shown; x is mirrored when flipped, and this per-frame
		// rotation overwrites the 180-degree turn from SetFlipped.
		if(m_bMagnet) {
			Magnet.SetActive(!m_bWildcard);
			m_nMagnetTimer--;
			Magnet.transform.localScale = new Vector3(1.6f * (m_bFlipped ? -1 : 1), 1.6f, 1) + new Vector3(.1f * Mathf.Sin(.1f * m_nMagnetTimer), .1f * Mathf.Sin(.1f * m_nMagnetTimer + 180), 1);
			Magnet.transform.rotation = Quaternion.Euler(0, 0, 1.5f * Mathf.Sin(2 * m_nMagnetTimer));
		}
		if(m_bWildcard) {
			m_nWildcardTimer--;
			SpriteRenderer sprite = Wildcard.GetComponent<SpriteRenderer>();
			// In colorblind mode all three channels pulse equally, giving grey; otherwise green
			// stays at .01 while red and blue pulse out of phase.
			Color col = ColorBlind ? new Color(.01f + .2f * Mathf.Sin(m_nWildcardTimer * .2f), .01f + .2f * Mathf.Sin(m_nWildcardTimer * .2f), .01f + .2f * Mathf.Sin(m_nWildcardTimer * .2f)) : new Color(.01f + .2f * Mathf.Sin(m_nWildcardTimer * .2f + 5), .01f, .01f + .2f * Mathf.Sin(m_nWildcardTimer * .2f));
			Timer.color = col;
			sprite.color = col;
			
			// The scale pulses around 1.9 and shrinks linearly once fewer than 50 steps remain
			// before the count reaches -200; e.g. a count of -175 gives timer 25, so the scale is
			// halved.
			int timer = (200 + m_nWildcardTimer);
			float scale = 1.9f + .2f * Mathf.Sin(timer * .1f);
			scale *= (timer > 50) ? 1 : timer / 50f;
			Wildcard.transform.localScale = new Vector3(scale, scale, 1);
			Wildcard.transform.position = new Vector3(Wildcard.transform.position.x, Wildcard.transform.position.y, 1);
			// Integer division and remainder by 60; e.g. a count of 125 shows "2:5".
			Timer.text = string.Empty + m_nWildcardTimer / 60 + ":" + m_nWildcardTimer % 60;
			// Main layers are tinted to the background colour every frame while the wildcard is
			// shown.
			SpriteRenderer mainLeft = m_objLeft.GetRenderer("Main");
			Color color = Camera.main.backgroundColor;
			m_objRight.GetRenderer("Main").color = color;
			mainLeft.color = color;		
			Wildcard.transform.Rotate(new Vector3(0, 0, ConstantManager.WILDCARD_ROTATION_SPEED));
		}
		if(m_bGrowing) {
			// The step is normalised to 60 fps with time scale removed and clamped to 1, so one
			// frame adds at most 2 * m_fInc, exactly that at 60 fps.
			m_fScale += m_fInc * 2 * Mathf.Clamp01(Time.smoothDeltaTime * (60f / Time.timeScale));
			// Passing max reverses direction; reaching min stops the pulse and flips the sign back
			// so the next Grow starts by growing.
			if(m_fScale > ConstantManager.CIRCLE_MAX_SCALE) {
				m_fInc = -m_fInc; 
				m_fScale = ConstantManager.CIRCLE_MAX_SCALE;
			}
			if(m_fScale <= ConstantManager.CIRCLE_MIN_SCALE) {
				m_bGrowing = false;
				m_fInc = -m_fInc; 
				m_fScale = ConstantManager.CIRCLE_MIN_SCALE;
			}
			transform.localScale = Vector3.one * m_fScale;
		} else if(m_bGrowToMax && !m_bGrowingPaused) {
			m_fScale += m_fInc * 2 * Mathf.Clamp01(Time.smoothDeltaTime * (60f / Time.timeScale));
			if(m_fScale >= ConstantManager.CIRCLE_MAX_SCALE) {
				m_fScale = ConstantManager.CIRCLE_MAX_SCALE;
				m_bGrowToMax = false;
			}
			transform.localScale = Vector3.one * m_fScale;
		}
		
		if(m_bArrow && UserManager.ColorblindMode) {
			Arrow.transform.localScale = Vector3.one * m_fArrowScale;
			m_fArrowScale += m_fArrowInc;				
			// Stepping back twice the increment lands inside the range; e.g. with a max of 2.2 and
			// inc .01, 2.205 becomes 2.185 with inc -.01.
			if(m_fArrowScale > ConstantManager.CIRCLE_ARROW_MAX_SCALE || m_fArrowScale < ConstantManager.CIRCLE_ARROW_MIN_SCALE) {
				m_fArrowInc = -m_fArrowInc;
				m_fArrowScale += m_fArrowInc * 2;
				
			}
		}
	}
	
	// Set whether the circle is flipped
	public void SetFlipped(bool flipped) {
		m_bFlipped = flipped;
		// The magnet's rotation here only lasts until Update runs with the magnet active.
		Arrow.transform.rotation = Quaternion.Euler(0, 0, m_bFlipped ? 180 : 0);
		Magnet.transform.rotation = Quaternion.Euler(0, 0, m_bFlipped ? 180 : 0);
	}

	// Set wildcard
	public void SetWildcard(bool wildcard, bool showText) {
		// The Timer mesh is hidden in both branches; disabling reloads the item image through
		// SetColor(ColorIndex).
		m_bWildcard = wildcard;
		m_bWildcardTimer = showText;
		Wildcard.GetComponent<SpriteRenderer>().enabled = wildcard;
		Timer.GetComponent<MeshRenderer>().enabled =  (false);
		if(wildcard) {
			m_nWildcardTimer = ConstantManager.CIRCLE_WILDCARD_TIMER; 
			if(m_objLeft != null && m_objRight != null) {
				SpriteRenderer mainLeft = m_objLeft.GetRenderer("Main");						
				Color color = Camera.main.backgroundColor;
				m_objRight.GetRenderer("Main").color = color;
				mainLeft.color = color;
		  	}
		} else {
			SetColor(ColorIndex);
		}
	}

	public void SetWildcard(bool wildcard) {

	}

	// Set Magnet
	public void SetMagnet(bool magnet) {		
		// Magnet is null-checked here, unlike Arrow in SetArrow.
		m_bMagnet = magnet;
		if(Magnet != null) {
			Magnet.SetActive(magnet);
		}
	}
	
	// Make the circle grow from a tiny scale to max (usually 1.05)
	public void GrowToMax() {
		// Update then grows from this tiny scale towards max unless growth is paused.
		m_fScale = ConstantManager.CIRCLE_TINY_SCALE;		
		transform.localScale = Vector3.one * m_fScale;
		m_bGrowToMax = true;
	}
	
	// Set the color of the left sprite by texture2D
	public void SetColor(Texture2D tex) {
		// Leaves Description and m_currentItem untouched, so SameColor still sees the previously
		// set item.
		ColorIndex = 0;
		if(m_objLeft == null || m_objRight == null) return;
		m_objLeft.SetSprite(tex.ToSprite());
		m_objRight.SetSprite(m_frame);
	}

	// Set the color of the left sprite by sprite name
	public void SetColor(string sprite) {
		SetColor(SkinManager.GetTexture(sprite));
	}
	
	// Set the color of the left circle by index in the list
	public void SetColor(int colorIndex) {
		// ColorIndex must be within 0 to TotalOptions - 1; before Awake only the index is stored.
		ColorIndex = colorIndex;
		if(m_objLeft == null || m_objRight == null) return;
		m_objLeft.SetSprite(m_arrItems[ColorIndex].Image);
		m_objRight.SetSprite(m_frame);
		if(Description != null) {
			Description.text = string.Empty;
			m_currentItem = m_arrItems[colorIndex];
			//update order layer
			Description.renderer.sortingOrder = GetComponent<SpriteRenderer>().sortingOrder + 30;
			if(m_currentItem != null) {
				// An age of 30 shows "name, 30"; an age of 0 or less shows the name only.
				Description.text = m_currentItem.Name + (m_currentItem.Age <= 0 ? string.Empty : ", " + m_currentItem.Age);
			}
		}
	}

	public void SetDescription(string message) {
		if(Description != null) {
			Description.text = message;
		}
	}

	// Set arrow, only shown in colorblind mode
	public void SetArrow(bool arrow) {
		// Stays off unless both the request and UserManager.ColorblindMode are true.
		m_bArrow = arrow && UserManager.ColorblindMode;
		Arrow.SetActive(m_bArrow);
	}

	// Make circle grow
	public void Grow() {
		m_bGrowing = true;
	}
	
	// Enable / Disable halo
	public void SetHalo(bool enabled) {
		m_bHalo = enabled;
		m_objLeft.GetRenderer("Halo").enabled = m_objRight.GetRenderer("Halo").enabled = enabled;
	}

	// Enable / Disable half halo
	public void SetHalfHalo(bool enabled) {
		m_bHalfHalo = enabled;
		m_objLeft.GetRenderer("HalfHalo").enabled = m_objRight.GetRenderer("HalfHalo").enabled = enabled;
	}
	
	// Does circle has the same color as the current circle next to it
	public bool SameColor(CircleLogic logic) {
		// An enemy on either side returns false before ReversePsychology applies. Otherwise the
		// result starts true, and each challenge filter only needs one of the two items to pass;
		// e.g. with AgeBracket {18, 30}, ages 40 and 25 stay true, while 40 and 50 give false, or
		// true under ReversePsychology.
		bool isEnemy = (m_currentItem != null && m_currentItem.Group == "enemy") || (logic.m_currentItem != null && logic.m_currentItem.Group == "enemy");
		bool isNotEnemy = m_currentItem == null || m_currentItem.Group != "enemy";
		bool otherIsNotEnemy = logic.m_currentItem == null || logic.m_currentItem.Group != "enemy";
		bool toRet = isNotEnemy && otherIsNotEnemy;
		if(isEnemy) return false;
		if(MainLogic.ChallengeData != null) {
			if(MainLogic.ChallengeData.Mask != null && MainLogic.ChallengeData.Mask.Length > 0) {
				// Any exception inside a filter check is swallowed, leaving the result as it was.
				try {
					bool isMainMask = m_currentItem == null ? false : m_currentItem.Attributes.ContainsAll(MainLogic.ChallengeData.Mask);
					bool isOtherMask = logic.m_currentItem == null ? false : logic.m_currentItem.Attributes.ContainsAll(MainLogic.ChallengeData.Mask);
					if(!isMainMask && !isOtherMask) toRet = false;
		    	} catch {
				}
			}
			if(MainLogic.ChallengeData.AgeBracket != null && MainLogic.ChallengeData.AgeBracket.Length > 0) {
				try{		
					// Both bracket ends are inclusive.
					bool isMainAge = m_currentItem == null ? false : m_currentItem.Age >= MainLogic.ChallengeData.AgeBracket[0] && m_currentItem.Age <= MainLogic.ChallengeData.AgeBracket[1];
					bool isOtherAge = logic.m_currentItem == null ? false : logic.m_currentItem.Age >= MainLogic.ChallengeData.AgeBracket[0] && logic.m_currentItem.Age <= MainLogic.ChallengeData.AgeBracket[1];
					if(!isMainAge && !isOtherAge) toRet = false;
				} catch {
				}
			}
		}
		return ReversePsychology ? !toRet : toRet;
	}
}
