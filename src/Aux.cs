/*
 * Drives scene flow as a small state machine on an object that persists across scene loads. Start
 * either keeps this object alive and loads the main menu, or goes straight to the menu state when
 * a menu camera already exists. Update polls Application.isLoadingLevel to finish each pending
 * load and turns off this object's camera once a scene is up. The coroutines enable the loading
 * canvas, wait one frame so it can draw, start a load and set the matching loading state. Escape
 * quits from the menu and returns to the menu from a running level.
 */
using UnityEngine;
using System.Collections;

public class Aux : MonoBehaviour {

	enum State {IDLE, LOADING_MAINMENU, FADE_TO_WHITE, MAINMENU, LOADING_LEVEL, RUNNING_LEVEL, LOADING_CONTEST, RUN_CONTEST};

	private State state;

	private int level = 0;

	private float startTime = 0;

	private float animationFloat = 0;

	public GameObject bsidesLogo;
	Canvas loadingCanvas;

	/// <summary>
	/// Index reported once to the menu; -1 means none, and GetShowNewSet returns it and resets it
	/// to -1.
	/// </summary>
	private int showNewSet = -1;

	// Use this for initialization
	void Start () {
		startTime = Time.time;
		

		GameObject camera = GameObject.Find("Menu Camera");

		// Without a menu camera the menu scene is not loaded yet, and this object must outlive
		// that load to run the logo fade-in.
		if(camera == null)
		{
			DontDestroyOnLoad(this.gameObject);

			Application.LoadLevel("mainmenu");
			state = State.LOADING_MAINMENU;
		}
		else
		{
			state = State.MAINMENU;
			GetComponent<Camera>().enabled = false;
		}

		// Inches per axis from pixels over dpi: 1920x1080 at 400 dpi gives 4.8 and 2.7, a diagonal
		// of about 5.5. The result is only logged.
		float dpiX = Screen.width / Screen.dpi;
		float dpiY = Screen.height / Screen.dpi;
		float diagonal = Mathf.Sqrt (dpiX * dpiX + dpiY * dpiY);
		Debug.Log ("Screen dpi: " + Screen.dpi + "  Screen diagonal (inched): " + diagonal);
	}
	
	// Update is called once per frame
	void Update () {
		if(state == State.LOADING_MAINMENU && !Application.isLoadingLevel)
		{
			// Two seconds after Start, brightness rises by 2.5 per second. The shader value is
			// clamped to 1, but the counter keeps rising to 1.3, so the full logo holds for about
			// 0.12 s before the menu takes over.
			if(Time.time - 2 > startTime)
			{
				animationFloat += Time.deltaTime * 2.5f;

				bsidesLogo.GetComponent<Renderer>().material.SetFloat("_Brightness",Mathf.Clamp01(animationFloat));

				if(animationFloat >= 1.3f)
				{
					state = State.MAINMENU;
					GetComponent<Camera>().enabled = false;

					GameObject menu = GameObject.Find("MainMenu");
					// LoadLevel, ReturnToMainMenu and the LOADING_LEVEL branch rely on
					// loadingCanvas, which is assigned only here.
					loadingCanvas = GameObject.Find ("LoadingCanvas").GetComponent<Canvas>();
					UnityEngine.UI.Text loadingText = GameObject.Find ("loadingCanvasText").GetComponent<UnityEngine.UI.Text>();
					loadingText.text = Language.GetText(9);

					bsidesLogo.SetActive(false);
					loadingCanvas.enabled = false;

					menu.GetComponent<MainMenu>().LoadFinished();
				}
			}
		}
		else if(state == State.LOADING_LEVEL && !Application.isLoadingLevel)
		{
			loadingCanvas.enabled = false;
			
			state = State.RUNNING_LEVEL;
			GetComponent<Camera>().enabled = false;
		}
		else if(state == State.LOADING_CONTEST && !Application.isLoadingLevel)
		{
			state = State.RUN_CONTEST;
			GetComponent<Camera>().enabled = false;
		}
		
		//android back button
		if(Input.GetKeyDown (KeyCode.Escape))
		{
			if(state == State.MAINMENU)
			{
				Application.Quit();
			}
			else if(state == State.RUNNING_LEVEL)
			{
				StartCoroutine(ReturnToMainMenu());
			}
		}

	}


	public IEnumerator LoadLevel(int i)
	{
		level = i;
		loadingCanvas.enabled = true;

		yield return 0;

		state = State.LOADING_LEVEL;
		Application.LoadLevelAdditive("main");
	}

	public IEnumerator ExitContest()
	{
		Debug.Log("Exit contest");
		yield return 0;
		Application.LoadLevel("mainmenu");

		state = State.LOADING_MAINMENU;
	}
	
	public IEnumerator ReturnToMainMenu()
	{
		Debug.Log ("Return to main menu");
		loadingCanvas.enabled = true;

		yield return 0;
		
		Application.LoadLevel("mainmenu");
		state = State.LOADING_MAINMENU;
	}

	public void UnlockNewSet(int i)
	{
		// An index below 4 is kept for the menu to read through GetShowNewSet, and 4 or more is
		// reset to -1. Both paths return to the main menu.
		showNewSet = i;

		if(showNewSet < 4)
		{
			StartCoroutine(ReturnToMainMenu());
		}
		else
		{
			showNewSet = -1;
			StartCoroutine(ReturnToMainMenu());
		}
	}

	public void ReloadApp()
	{
		Debug.Log("reload");
		Application.LoadLevel("loader");
		Destroy (this.gameObject);

	}

	public void LastLevelPlayed()
	{
		StartCoroutine(ReturnToMainMenu());
	}

	public int GetShowNewSet()
	{
		int ret = showNewSet;

		showNewSet = -1;

		return ret;
	}

	public int GetLevel()
	{
		return level;
	}
}
