/*
 * Plays looping background music on one dedicated AudioSource and sound effects on a pool of
 * further AudioSources, with clips looked up by name from the Clips array. Asking for new music
 * while a track plays stores a pending name that Update fades toward: volume drops 0.01 per frame
 * to zero, the new track starts, and volume climbs back to 1 unless muted. The mute flag is kept
 * in PlayerPrefs across sessions.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour {
	#region ATTRIBUTES

	// CLIPS //
	public AudioClip[] Clips;
	
	// INTERNALS //
	private AudioSource m_musicSource;
	private List<AudioSource> m_arrAudioSources;
	private Dictionary<string, AudioClip> m_arrClips;
	
	private bool m_bMuted;
	
	// WAITING MUSIC //
	private string m_strWaitingMusic;
	
	// VOLUME //
	private float m_fVolume;
	
	// INSTANCE //
	private static SoundManager instance;

	#endregion

	#region METHODS

	// MANAGER INSTANCE //
	public static SoundManager GetInstance()
	{
		return instance;
	}	

	/// <summary>
	/// Setup runs in Start, so GetInstance returns null to callers that ask before this Start has
	/// run.
	/// </summary>
	void Start() {
		// SINGLETON CONTROL //
		if(instance == null) {
			instance = this;
		} else {
			Destroy(this.gameObject);
			return;
		}
		
		DontDestroyOnLoad(this);
		
		m_arrAudioSources = new List<AudioSource>();		
		m_musicSource = this.gameObject.AddComponent<AudioSource>();
		m_musicSource.volume = 1;
		
		// SOUND? 
		m_bMuted = PlayerPrefs.GetInt("MUTED", 0) == 1; 
		m_musicSource.volume = (m_bMuted ? 0 : 1); 
		
		// CLIPS //
		m_arrClips = new Dictionary<string, AudioClip>();
		foreach(AudioClip clip in Clips) {
			
			// Null clips are skipped, and when two clips share a name the first one is kept.
			if(clip == null || m_arrClips.ContainsKey(clip.name))
				continue;
			
			m_arrClips.Add(clip.name, clip);
		}
	}
	
	// MUTE //
	public bool IsMuted()
	{
		return m_bMuted;
	}

	public void SetMute(bool _muted)
	{
		m_bMuted = _muted;
		
		// SAVE //
		PlayerPrefs.SetInt("MUTED", m_bMuted ? 1 : 0);
		
		// MUTE MUSIC //
		m_musicSource.volume = (m_bMuted ? 0 : 1); 
	}
	
	public void StopSound(string sound) {
		foreach(AudioSource source in m_arrAudioSources) {
			if(source.isPlaying && source.clip.name == sound) {
				source.Stop();
				break;
			}
		}		
	}
	
	#region MUSIC API
	
	// PLAY BACKGROUND MUSIC //
	public void PlayMusic(string music)
	{
		if(m_musicSource.isPlaying) {
			// A null name is stored as empty, so Update still fades out and stops the current
			// track but starts nothing after it.
			m_strWaitingMusic = music == null ? string.Empty : music;
			return;
		}
		
		if(string.IsNullOrEmpty(music) || !m_arrClips.ContainsKey(music))
			return;
		
		m_musicSource.clip = m_arrClips[music];
		m_musicSource.loop = true;
		m_musicSource.Play();
	}
	
	#endregion
	
	#region SFX API
	
	public void Update() {
		
		// WAITING MUSIC //
		if(m_strWaitingMusic != null) {
			m_musicSource.volume -= 0.01f;
			
			if(m_musicSource.volume <= 0) {
				
				m_musicSource.Stop();
				
				if(!string.IsNullOrEmpty(m_strWaitingMusic)) {
					PlayMusic(m_strWaitingMusic);
				}
				m_strWaitingMusic = null;				
			} 
			
		} else if(m_musicSource.volume < 1) {
			
			// While muted, volume stays at zero instead of fading back in.
			if(!m_bMuted)
				m_musicSource.volume += 0.01f;
		}
	}
	
	// PLAYS A SFX SOUND //
	public void PlaySound(string sound, bool loop = false) {
		
		// Effects requested while muted are dropped rather than started silently.
		if(m_bMuted)
			return;
		
		// Reuses the first idle source and adds a new AudioSource only when all are busy, so the
		// pool grows to the peak number of overlapping sounds.
		AudioSource source = null; 
		foreach(AudioSource s in m_arrAudioSources) {
			if(!s.isPlaying) {
				source = s;
				break;
			}
		}
		
		if(source == null) {
			source = this.gameObject.AddComponent<AudioSource>();
			source.volume = 1;
			
			m_arrAudioSources.Add(source);
		}
		source.loop = loop; 
		
		// GET CLIP //
		AudioClip clip = null;
		if(m_arrClips.ContainsKey(sound))
			clip = m_arrClips[sound];
		
		if(clip != null) {
			source.clip = clip;
			source.Play();
		}
	}
	
	#endregion
	#endregion
}
