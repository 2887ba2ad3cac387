using UnityEngine;
using System.Collections.Generic;

// Holds the HUD overlays: the level objects named "PurchaseOverlay" and "ToolOverlay", which carry the
// components of those names. It finds them with GameObject.Find and keeps them across levels.
public class OverlayManager : MonoBehaviour {

	private static readonly string[] OVERLAYS = new string[] { "PurchaseOverlay", "ToolOverlay" };

	private Dictionary<string, GameObject> m_arrOverlays = new Dictionary<string, GameObject>();

	static OverlayManager instance = null;

	public static OverlayManager GetInstance() {
		return instance;
	}

	public void Awake() {
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(this);
		} else {
			DestroyImmediate(this);
		}
	}

	public void Start() {
		foreach (string name in OVERLAYS) {
			GetOverlay(name);
		}
	}

	public GameObject GetOverlay(string name) {
		GameObject overlay;
		if (!m_arrOverlays.TryGetValue(name, out overlay) || overlay == null) {
			overlay = GameObject.Find(name);
			if (overlay != null) {
				DontDestroyOnLoad(overlay);
			}
			m_arrOverlays[name] = overlay;
		}
		return overlay;
	}

	public void SetVisible(bool visible) {
		foreach (string name in OVERLAYS) {
			SetVisible(visible, name);
		}
	}

	public void SetVisible(bool visible, string name) {
		BaseOverlay overlay = GetOverlay(name).GetComponent<BaseOverlay>();
		if (visible) {
			overlay.AnimateIn();
		} else {
			overlay.AnimateOut();
		}
	}
}
