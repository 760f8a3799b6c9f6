/*
 * Reports a one-time "finished" event to a stats server. SubmitFinished starts a coroutine that
 * posts game, platform, language and device fields as a form, and a reply of "true" stores a
 * PlayerPrefs flag that stops later submissions.
 */
using UnityEngine;
using System.Collections;

public class Analytics : MonoBehaviour {

	private static string KEY_STARTED = "StartStatsSubmitted";
	private static string KEY_FINISHED = "FinishStatsSubmitted";

	public static void Init () {

	}

	public void SubmitFinished()
	{
		// The flag is written only after a successful reply, so a call made while a post is still
		// pending also starts a post.
		if (!PlayerPrefs.HasKey(KEY_FINISHED))
		{
			StartCoroutine(SubmitWWW("finished"));


		}
	}

	IEnumerator SubmitWWW(string state)
	{
		WWWForm form = new WWWForm();
		form.AddField("game", "AUX B");
		form.AddField("state", state);
		form.AddField("platform", Application.platform.ToString());
		form.AddField("language", Application.systemLanguage.ToString());
		form.AddField("device", SystemInfo.deviceModel);
		form.AddField("code", "YOUR_ANALYTICS_CODE");
		
		WWW www = new WWW("http://stats.example/analytics/game_analytics.php", form);
		yield return www;
		
		// On a network error, or on any reply text other than "true", the flag stays unset and the
		// next SubmitFinished call posts again.
		if (!string.IsNullOrEmpty(www.error)) 
		{
		}
		else if (www.text == "true")
		{
			PlayerPrefs.SetInt(KEY_FINISHED, 1);
			Debug.Log ("Submit ok");
		}
	}
}
