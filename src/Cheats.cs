/*
 * Unlocks a cheat after five long presses on the loudspeaker in a row. A release more than 1.5 s
 * after a loudspeaker touch counts as a long press, and any shorter touch resets the count.
 */
using UnityEngine;

public class Cheats : MonoBehaviour {

	public AudioClip unlockSound;

	Aux aux;

	int step;
	float startTouchTime;

	// Use this for initialization
	void Start () {
		aux = FindObjectOfType<Aux>();
	}

	void Reset()
	{
		step = 0;
	}

	public void StartTouch(bool loudspeakerTouched)
	{
		// A touch elsewhere sets a start time far in the future, so the elapsed time is negative
		// and the count resets.
		startTouchTime = loudspeakerTouched ? Time.time : 100000000;
	}

	public void EndTouch()
	{
		
		if(Time.time - startTouchTime > 1.5f)
		{
			step++;
			
			if(step == 5)
			{
				Debug.Log ("Unlock cheat");
				Settings.UnlockCheat();
				GetComponent<AudioSource>().PlayOneShot(unlockSound);
				StartCoroutine(aux.ReturnToMainMenu());
			}
		}
		else
		{
			step = 0;
		}
	}
}
