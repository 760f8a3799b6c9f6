using UnityEngine;

/// <summary>
/// Plays the music snippets of the current colour style and the sound effects; nothing plays
/// while sound effects are off in Settings.
/// </summary>
public class Sound : MonoBehaviour {

	public AudioSource sfxSource;
	public AudioSource snippetSource;

	/// <summary>
	/// The snippets of the six colour styles, style after style, each with the same count.
	/// </summary>
	public AudioClip[] snippets;
	public AudioClip lastLevelMusic;
	public AudioClip sfxLevelStart, sfxAmpExplosion, sfxStartAmp, sfxPlugin, sfxPlugin2, sfxSelect, sfxSwitch, sfxSnap;

	int style;
	bool lastLevel;
	int nextSnippet;
	bool fadingOut;

	public void SetStyle(int colorIndex, bool lastLevel)
	{
		style = colorIndex;
		this.lastLevel = lastLevel;
		nextSnippet = 0;
	}

	/// <summary>
	/// The style's snippets play in turn, one for each lit component; a random one plays at a win.
	/// </summary>
	public void PlaySFXSnippet(bool random)
	{
		int perStyle = snippets.Length / 6;
		int i = random ? Random.Range(0, perStyle) : nextSnippet++ % perStyle;
		PlayMusic(snippets[style * perStyle + i]);
	}

	public void PlayLastLevelMusic()
	{
		PlayMusic(lastLevelMusic);
	}

	public void FadeOutSnippet()
	{
		fadingOut = snippetSource.isPlaying;
	}

	void PlayMusic(AudioClip clip)
	{
		if(!Settings.GetSFXOn())
			return;
		fadingOut = false;
		snippetSource.volume = 1;
		// The end track of the last level keeps playing while the level turns.
		snippetSource.loop = lastLevel;
		snippetSource.clip = clip;
		snippetSource.Play();
	}

	void Update()
	{
		if(fadingOut)
		{
			// About one second from full volume to silence.
			snippetSource.volume -= Time.deltaTime;
			if(snippetSource.volume <= 0)
			{
				snippetSource.Stop();
				fadingOut = false;
			}
		}
	}

	void Play(AudioClip clip)
	{
		if(Settings.GetSFXOn())
			sfxSource.PlayOneShot(clip);
	}

	public void PlaySFXLevelStart() { Play(sfxLevelStart); }
	public void PlaySFXAmpExplosion() { Play(sfxAmpExplosion); }
	public void PlaySFXStartAmp() { Play(sfxStartAmp); }
	public void PlaySFXPlugin() { Play(sfxPlugin); }
	public void PlaySFXPlugin2() { Play(sfxPlugin2); }
	public void PlaySFXSelect() { Play(sfxSelect); }
	public void PlaySFXSwitch() { Play(sfxSwitch); }
	public void PlaySFXSnap() { Play(sfxSnap); }
}
