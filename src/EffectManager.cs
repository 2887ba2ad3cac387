/*
 * Singleton that maps lowercased template names, with "effect" removed, to prefabs and spawns
 * them. Show returns the ParticleSystem of a new instance at a position, or null for an unknown
 * name. The map is built in Start, so Show works only after Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class EffectManager : MonoBehaviour {

	public GameObject[] EffectTemplates;

	private Dictionary<string, GameObject> m_arrEffects;

	static EffectManager instance = null;

	public static EffectManager GetInstance() {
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
		m_arrEffects = new Dictionary<string, GameObject>();

		foreach (GameObject template in EffectTemplates) {
			string name = template.name;

			name = name.ToLower();
			// Example: "ExplosionEffect" becomes "explosion". Two templates that reduce to the
			// same key make Add throw.
			name = name.Replace("effect", string.Empty);

			m_arrEffects.Add(name, template);
		}
	}

	public ParticleSystem Show(string name, Vector3 position) {
		// The lookup is exact, so callers must pass the already lowercased, stripped name.
		if (!m_arrEffects.ContainsKey(name)) {
			return null;
		}

		GameObject effectGO = Instantiate(m_arrEffects[name], position, Quaternion.identity) as GameObject;
		return effectGO.GetComponent<ParticleSystem>();
	}
	
}
