using UnityEngine;
using System.Collections;


public class Game : MonoBehaviour
{
	public static float COMPONENT_BORDER = 0.1f;	// 1 would add a full container width between containers
	public static int COMPONENT_SIZE = 2; // in containers
	
	private enum GameState {STARTING_LEVEL, PLAYING, WIN, ERASING_LEVEL};
	private GameState gameState;
	
	public Controller controller;
	public LineManager lineManager;
	public HelpOverlay helpOverlay;
	public Sound sound;
	public GUI gui;

	public GameObject componentPrefab;
	public Material componentMaterial, componentMaterialActive, componentMaterialBlank, componentMaterialBlankActive;
	public Comp startInput, endInput;
	public Transform borderLeft, borderRight, waveTransform;
	public ParticleSystem winExplositionParticleSystem;
	
	public Material[] styleBackgroundMaterial, styleBorderMaterial;
	public Color[] styleBlankColor, styleInputColor, styleOutputColor;
	public Color[] waveColors, styleBorderHorizontalColors, styleEndComponentColors, styleBorderTint;
	public Renderer backgroundRenderer;
	public Material borderHorizontalMaterial, startUVMeterMaterial, endComponentMaterial;

	public Renderer winBsidesRenderer;
	public Canvas winExitCanvas;

	/// <summary>
	/// Indexed by the running component count, so a level may place at most Levels.MAX_COMPONENTS
	/// non-empty components.
	/// </summary>
	private Comp[] component = new Comp[Levels.MAX_COMPONENTS];
	private int usedComponents = 0;
	private Connector[] allConnectors;
	
	/// <summary>
	/// One row per template, six entries each; the row count has to stay equal to templateNum.
	/// </summary>
	private static int[,] componentTemplates = new int[,] {{1, 1, 0, 2, 0, 0},
													{1, 1, 2, 0, 0, 0},
													{2, 2, 0, 0, 1, 1},
													{2, 2, 0, 1, 1, 1},
													{2, 2, 1, 1, 0, 0}}; // correspond to connector #0, #1 inputs and output of both styles
	private static int templateNum = 5; // all components are one of these templates

	// Used to animate the entrance and exit of the level
	private float animationFloat;
	private float visualVolume;
	
	// Returns to menu
	private bool winExplosion;
	
	// Last level
	private bool lastLevel = false;
	
	// Camera
	private float levelHeight;
	
	// See if we're running on the loader
	private Aux aux;

	// Data
	private int[] activeComponentsInRow = new int[Levels.MAX_COMPONENTS / 2];
	/// <summary>
	/// Overwritten from the loader when one exists; StartLevel adds one before loading, so without
	/// a loader level 90 is played.
	/// </summary>
	private int level = 89;
	private bool levelImageEnabled = true;

	// Take a picture of each level
	private int index = 10;
		
	// Startup
	void Start ()
	{
		// Connect to loader
		GameObject loader = GameObject.Find("Loader");
		if (loader != null) {
			aux = loader.GetComponent<Aux> ();
			// Less one because StartLevel adds one before loading, so the loader's level is the
			// one that gets played.
			level = aux.GetLevel () - 1;
		}
		
		if(Application.platform == RuntimePlatform.OSXEditor)
		{
			// The listener on this object is enabled only when it is the sole one in the scene, so
			// two listeners are never active.
			AudioListener[] listeners = FindObjectsOfType<AudioListener>(); // problems with several audio listeners potentially
			if(listeners.Length == 1)
			{
				GetComponent<AudioListener>().enabled = true;
				Settings.Init ();
			}
		}
		
		// Level startup
		StartLevel();
	}
	
	// Used to create a new level
	private void StartLevel()
	{
		// First level is 1
		level = Mathf.Clamp(level+1, 0, 999);
		
		// Create
		levelHeight = CreateObjects ();
		
		// Colors
		Color wallsColor = new Color (1, 0.95f, 0.9f, 1);
		Color wallsEmission = new Color (0.1f, 0, 0.1f, 0);
		// Twenty levels per style, so level 1 to 20 gives 0, 21 to 40 gives 1, and level 100 gives
		// 4.
		int colorIndex = Mathf.FloorToInt((level-1)/20f);
		// Level 101 and up gives 5, which takes the random colours below; every style array must
		// therefore have at least six entries.
		colorIndex = Mathf.Min(colorIndex, 5); // 5 color styles in total per n
		winBsidesRenderer.enabled = false;
		
		// Select style
		if(colorIndex < 5)
		{			
			// Color components
			componentMaterial.SetColor("_InputColor", styleInputColor[colorIndex]);
			componentMaterial.SetColor("_OutputColor", styleOutputColor[colorIndex]);		
			componentMaterialActive.SetColor("_InputColor", styleInputColor[colorIndex]);
			componentMaterialActive.SetColor("_OutputColor", styleOutputColor[colorIndex]);
		}
		else
		{		
			// Final level awesomeness mode
			int random = Random.Range(5,10);
			componentMaterial.SetColor("_InputColor", styleInputColor[random]);
			componentMaterial.SetColor("_OutputColor", styleOutputColor[random]);
			componentMaterialActive.SetColor("_InputColor", styleInputColor[random]);
			componentMaterialActive.SetColor("_OutputColor", styleOutputColor[random]);
		}
		
		// Components style		
		componentMaterialBlank.SetColor("_Color", styleBlankColor[colorIndex]);
		componentMaterialBlankActive.SetColor("_Color", styleBlankColor[colorIndex]);
		
		// Style
		endComponentMaterial.SetColor("_Color", styleEndComponentColors[colorIndex]);
		borderHorizontalMaterial.SetColor("_Color", styleBorderHorizontalColors[colorIndex]);
		borderLeft.GetComponent<Renderer>().material = styleBorderMaterial[colorIndex];
		borderRight.GetComponent<Renderer>().material = styleBorderMaterial[colorIndex];
		backgroundRenderer.material = styleBackgroundMaterial[colorIndex];
		// This edits the shared material asset, so the tint applies to every renderer that uses
		// it.
		styleBorderMaterial[colorIndex].SetColor("_Color", styleBorderTint[colorIndex]);
		
		// Only draw the level image in the editor
		if(Application.platform != RuntimePlatform.OSXEditor)
		{
			// Once cleared it stays false for every later level in this run.
			levelImageEnabled = false;
		}
		
		// Start accompanying level
		controller.StartLevel (levelHeight, levelImageEnabled);
		
		// Start state
		gameState = GameState.STARTING_LEVEL;
		
		// Start animation step
		borderLeft.localPosition = new Vector3(-1, 0, 0);
		borderRight.localPosition = new Vector3(1, 0, 0);
		animationFloat = 1;
		
		// See if this is the last level
		if(level == Levels.MAX_LEVEL)
		{
			lastLevel = true;
		}
		else
		{
			lastLevel = false;
		}
		
		// Sounds
		sound.SetStyle(colorIndex, lastLevel);

		// Size
		float width = Screen.width / Screen.dpi;
		float height = Screen.height / Screen.dpi;
		float hypo = Mathf.Sqrt(width * width + height * height);
		// Diagonal in inches; screens under 8 inches get a smaller orthographic size, so the level
		// appears larger.
		GetComponent<Camera> ().orthographicSize = hypo < 8 ? 4.15f : 5;
	}


	// Take a png of the level being shown now
	void Take ()
	{
		// The 2 is a supersize factor, so the image is saved at twice the screen resolution.
		Application.CaptureScreenshot ("img" + index + ".png", 2);
		index++;
		// The short delay gives the capture time to happen before the win state changes the view.
		Invoke ("Win", 0.1f);
	}

	// Update
	void Update ()
	{
		switch(gameState)
		{
			case GameState.STARTING_LEVEL:				
				// Play the sound effect
				if(animationFloat == 1)
				{
					sound.PlaySFXLevelStart();
				}
				
				// Start animation
				animationFloat -= Time.deltaTime * (1+animationFloat*4);
				
				if(animationFloat <= 0)
				{
					// Show the HelpOverlay
					helpOverlay.StartLevel(level);
					
					// Change state to playing
					gameState = GameState.PLAYING;
					
					// Exact borders on the outer containers
					animationFloat = 0;

					// Show the rate dialog on some levels if not rated
					if(!Settings.GetRated())
					{
						if(level == 22 || level == 52 || level == 72)
						{
							gui.ShowRateDialog();
						}
					}

					// Show support dialog to those who aren't donating already, but not generally (not more than some levels)
					// Also doesn't show for those who have unlocked all levels by other means (rated, unlock all levels iap)
					if(!Settings.GetDonationOK() && !Settings.GetDidntLike() && !Settings.GetUnlockAllLevels())
					{
						// 999 is the shuffle level; there the dialog shows only when the shuffle
						// count mod 4 is 1, e.g. counts 1, 5 and 9.
						if(level == 62 || level == 82 || level == 92 || (Settings.GetShuffleCount() % 4 == 1 && level == 999))
						{
							gui.ShowDonateDialog();
						}
					}
				}
				
				// Animate containers
				borderLeft.localPosition = animationFloat*(new Vector3(-1, 0, 0));
				borderRight.localPosition = animationFloat*(new Vector3(1, 0, 0));

				// Animate components
				for(int i = 0; i < usedComponents; i++)
				{
					component[i].Startup(animationFloat);
				}
				break;
			
			case GameState.WIN: // End level and go back to start screen, but don't destroy the puzzle level yet
				/// An additional animation before jumping back to the add level screen
				Color animationColor = waveColors[Random.Range(0,waveColors.Length)]*Random.Range(0.5f,1.5f);
				// Alpha stays 0 for the first second of the win, then rises to full by the second
				// second.
				animationColor = new Color(animationColor.r, animationColor.g, animationColor.b, Mathf.Clamp01(animationFloat-1));
				waveTransform.GetComponent<Renderer>().material.SetColor("_Color", animationColor);
				
				/// Flash the white circle behind
				animationFloat += Time.deltaTime;
				// The flag makes the burst and its sounds fire once; animationFloat keeps rising
				// afterwards.
				if(animationFloat >= 1 && !winExplosion)
				{
					winExplosion = true;
					for(int i = 0; i < 12; i++)
					{
						float rot = Mathf.PI * 2 * i / 12;
						Vector3 blastPos = new Vector3(Mathf.Sin(rot), Mathf.Cos(rot), 0);
						// Twelve particles at 30 degree steps form a ring 0.3 units out, each
						// thrown outward at 6 to 10 units per second.
						winExplositionParticleSystem.Emit(waveTransform.position + blastPos*0.3f, blastPos*Random.Range(6f,10f),
						                                  Random.Range(0.5f,1.2f), 3, Color.white);
					}
										
					winExplositionParticleSystem.Play();
					
					if(lastLevel) // pick an epic end level track to play
					{
						// end game music
						sound.PlayLastLevelMusic();
					}
					else // any random sound to play
					{
						sound.PlaySFXSnippet(true);
					}
					
					// Explosion sound effect
					sound.PlaySFXAmpExplosion();
				}
				else if(animationFloat >= 3 && ! lastLevel)
				{
					// Clear up and exit after some AWESOMENESS
					sound.FadeOutSnippet();
					StartCoroutine(EraseLevel());
				}
				else if(animationFloat >= 20 && lastLevel)
				{
					// The last level never erases by itself; after 20 seconds the exit canvas
					// appears instead.
					winExitCanvas.enabled = true;
				}
				
				if(lastLevel)
				{
					// The level rotates faster and faster more and more epic XD
					// Time influence after 3 seconds, and power
					float timeFactor = Mathf.Max(animationFloat-3, 0);
					// Squared growth: 5 seconds in gives 2 squared times 0.1, so 0.4 radians per
					// second.
					timeFactor = timeFactor*timeFactor*0.1f;
					transform.RotateAround(Vector3.forward, Time.deltaTime*timeFactor);
					
					// Draw the glowing B sides
					winBsidesRenderer.material.SetColor("_Color", animationColor); // Awesome multiplied color
					// Reaches full alpha at about 28.6 seconds, since 1 divided by 0.035 is about
					// 28.6.
					winBsidesRenderer.material.SetFloat("_Alpha", animationFloat*0.035f);
				}
				
				// Camera shake
				float amount = winExplosion ? 1 : 0.2f;
				controller.CameraShake(amount);
				
				break;
			
			case GameState.ERASING_LEVEL:
				break;
		}


		// Take screenshot in the editor
		if(Input.GetKeyDown(KeyCode.S) && Application.platform == RuntimePlatform.OSXEditor)
		{
			Application.CaptureScreenshot("screenshot" + System.DateTime.Now.ToFileTimeUtc() + ".png");
		}
		
		// Amp meter effect on the sprite
		float smoothTranslation = 5;
		visualVolume = Mathf.Abs(Mathf.Sin(Time.time*10.4f)) * 0.6f +
					   Mathf.Abs(Mathf.Sin(Time.time*2.2f)) * 0.5f + 0.2f -
					   Random.value * 0.2f;
		// An exponential blend toward the target at 5 per second, so the needle lags and smooths
		// the noisy volume.
		float newAngle = (1-Time.deltaTime*smoothTranslation) * startUVMeterMaterial.GetFloat("_Angle") +
						 Time.deltaTime*smoothTranslation * (-visualVolume * 0.6f + 0.4f);
		startUVMeterMaterial.SetFloat("_Angle", newAngle);
		// Clamp to steps of 0.1
		float clampedVolume = Mathf.Round(visualVolume * 10) / 10;
		componentMaterialBlankActive.SetFloat("_Meter", 0.8f-clampedVolume * 0.71f);
	}

	// Level creation
	private float CreateObjects()
	{
		// Number of active containers
		float hPos = 0;
		int vPos = 0;
		usedComponents = 0;
		
		// Create the level
		Debug.Log (level);
		// Gives the number of slots; empty slots still take up grid space but create no component.
		int componentCount = Levels.LoadLevel(level);
		for(int i = 0; i < componentCount; i++)
		{
			// Create position
			bool singleWidth = Levels.GetCurrentSingleAt(i);
			bool centered = Levels.GetCurrentCenteredAt(i);
			bool emptyComponent = Levels.GetCurrentComponentIsBlank(i);
			
			// Normal components for level
			if(!Levels.GetCurrentComponentIsEmpty(i))
			{
				// Instantiate Component prefab
				GameObject component = (GameObject) Instantiate(componentPrefab, new Vector3 (0, 0, 0), Quaternion.Euler(0, 180, 0));
				component.name = "Component_" + usedComponents;
				// The x spacing is 2.1 units per full-width slot, and rows step down by 2.1 from
				// -1.11.
				component.transform.position = new Vector3((hPos - 0.5f) * (COMPONENT_BORDER + Game.COMPONENT_SIZE), -1.11f - vPos * (COMPONENT_BORDER + Game.COMPONENT_SIZE), 0);
				if(singleWidth)
				{
					component.transform.position -= new Vector3(0.5f, 0, 0);
				}
				if(centered)
				{
					component.transform.position -= new Vector3(0, 1.075f, 0);
				}
				this.component[usedComponents] = component.GetComponent<Comp>();
				
				// Init component
				int inputCount = Levels.GetCurrentInputCountAt(i);
				int outputCount = Levels.GetCurrentOutputCountAt(i);
				int[] types = Levels.GetCurrentComponentTypes(i);
				int[] hardWiredTo = Levels.GetCurrentHardWiredTo(i);
				bool switcher = Levels.GetCurrentComponentIsSwitcher(i);
				float rotation = Levels.GetCurrentComponentRotation(i);
				component.GetComponent<Comp>().Init(singleWidth, types, hardWiredTo, inputCount, outputCount, false, false, rotation, this, emptyComponent, vPos, switcher);
				
				// Randomize special component nodes (in this case initiate switch bits with a random value at start)
				if(level > Levels.MAX_LEVEL && switcher)
				{
					component.GetComponent<Comp>().RandomizeSwitcher();
				}

				// Next
				usedComponents++;
			}
			else
			{
				// Nothing for this slot
			}
			
			hPos += singleWidth ? 0.5f : 1; // x position next
			// Two full widths, or four half widths, fill a row: at 2 the position wraps to the
			// next row.
			if(hPos > 1.5f)
			{
				hPos = 0; // x position for row now
				vPos++;   // increase y position, containers grow towards the bottom
				activeComponentsInRow[vPos - 1] = 0; // that row is not active yet
			}
		}
		
		// Links
		for(int comp0 = 0; comp0 < usedComponents; comp0++)
		{
			for(int slot0 = 0; slot0 < component[comp0].hardwiredTo.Length; slot0++)
			{
				// Positive ids mark hard-wired links; two connectors with equal ids are linked
				// once, because comp1 starts after comp0.
				if(component[comp0].hardwiredTo[slot0] > 0)
				{
					// Look for matching links
					for(int comp1 = comp0+1; comp1 < usedComponents; comp1++)
					{
						for(int slot1 = 0; slot1 < component[comp1].hardwiredTo.Length; slot1++)
						{						
							if(component[comp0].hardwiredTo[slot0] == component[comp1].hardwiredTo[slot1])
							{
								// Create a line
								Connector startConnector;
								Connector endConnector;
								
								// Sort inputs and outputs properly, order can vary
								if(component[comp0].GetAllConnectors()[slot0].isInput)
								{
									startConnector = component[comp0].GetAllConnectors()[slot0];
									endConnector = component[comp1].GetAllConnectors()[slot1];
								}
								else
								{
									startConnector = component[comp1].GetAllConnectors()[slot1];
									endConnector = component[comp0].GetAllConnectors()[slot0];
								}
								
								// Let the line manager do it's magic
								lineManager.DrawLineFromTo(startConnector.transform.position, endConnector.transform.position, true, startConnector.type, false);
								lineManager.SaveConnection(startConnector, endConnector, true);
							}
						}
					}
				}
			}
		}
		
		// End connector(s) position
		float endPos = COMPONENT_BORDER + (Game.COMPONENT_SIZE + COMPONENT_BORDER) * vPos;
		endInput.transform.position = new Vector3(0, -endPos, 0);
		
		// Start component
		int[] startTypes = Levels.GetCurrentStartComponentTypes();
		int startOutputCount = Levels.GetCurrentStartComponentOutputCount();
		int[] emptyLinks = {-1, -1, -1, -1};
		startInput.Init (false, startTypes, emptyLinks, 0, startOutputCount, true, false, 0, this, false, -1, false);
		
		// Prepare end component
		int[] endTypes = Levels.GetCurrentEndComponentTypes();
		int endInputCount = Levels.GetCurrentEndComponentInputCount();
		// 999 is passed as the row of the end component, and -1 as that of the start.
		endInput.Init (false, endTypes, emptyLinks, endInputCount, 0, false, true, 0, this, false, 999, false);
		
		// Find all connectors for easy management
		StartCoroutine (FindAllConnectors());
		
		// For camera
		return endPos;
	}
	
	// Find all connectors in the new level
	private IEnumerator FindAllConnectors()
	{
		yield return 0;
		allConnectors = FindObjectsOfType<Connector>();
	}

	// Also called from prototype HelpOverlay
	public Connector[] GetAllConnectors()
	{
		// Stays null until one frame after level creation.
		return allConnectors;
	}

	// Take full image of the current level
	public IEnumerator TakeFullImage()
	{
		// Widens the view, then waits a frame so the capture uses the new camera size.
		GetComponent<Camera>().orthographicSize = 13;
		yield return 0;
		transform.position = new Vector3(0, -levelHeight*0.5f, -10);
		Application.CaptureScreenshot("level" + level + ".png", 10);
		Win();
	}
	
	public void Win()
	{
		// Completes the level
		Debug.Log ("All end connectors plugged in.");
		
		// Let the levels know we won as well
		controller.Win ();
		
		// Visual eye candy before ending the game
		gameState = GameState.WIN;
		waveTransform.GetComponent<Renderer>().material.SetColor("_Color", new Color(0.5f, 0.5f, 0.5f, 0));
		// The WIN branch of Update counts up from here: explosion at 1 second, erase at 3, exit
		// canvas at 20.
		animationFloat = 0;

		// Win eye candy
		winExplosion = false;
		
		// White wave option 1
		helpOverlay.EndLevel();
		
		// Special case, last level (B sides lasting sadly 0:32)
		if(lastLevel)
		{
			winBsidesRenderer.enabled = true;
			winBsidesRenderer.material.SetFloat("_Alpha", 0);
		}
		waveTransform.GetComponent<Renderer>().enabled = true;
		
		// Sound effect
		sound.PlaySFXStartAmp();
	}
	
	public void ExitLevel()
	{
		StartCoroutine(aux.ReturnToMainMenu());
	}
	
	// Connector said something
	public void StartDrawWire(int type, bool isInput, Comp parent)
	{
		// A connector 'started drawing a wire'
		for(int i = 0; i < allConnectors.Length; i++)
		{
			if(allConnectors[i].HighlightOn(type, isInput, parent))
			{
				// a connector that was fit to connect to started to highlight (this can still be buggy with hardwired connections)
			}
		}
	}
	
	// Connector said something
	public void EndDrawWire()
	{
		for(int i = 0; i < allConnectors.Length; i++)
		{
			// Disable highlights
			allConnectors[i].HighlightOff();
		}
	}
	
	// Other connector/component wants to play a sound
	public void PlaySoundSnippet()
	{
		// Play a snippet of music
		sound.PlaySFXSnippet(false);
	}
	
	// Animate row feedback
	public void UpdateComponents(int index, bool active)
	{
		// Each pre-increment writes the array before the assignment, so the value changes by
		// exactly one per call.
		activeComponentsInRow[index] = active ? ++activeComponentsInRow[index] : --activeComponentsInRow[index];
		// The row stays active while any of its components is active, so calls for the same row
		// must balance.
		bool rowActive = activeComponentsInRow[index] != 0;

		for(int i = 0; i < usedComponents; i++)
		{
			// Animation
			component[i].RowActive(index, rowActive);
		}
	}
	
	// Revert the level back to start
	public void RevertLevel()
	{
		// Reset controllers/helpers
		for(int i = 0; i < activeComponentsInRow.Length; i++)
		{
			activeComponentsInRow[i] = 0;
		}
		
		// Deactive all components (stop them from glowing etc.)
		for(int i = 0; i < usedComponents; i++)
		{			
			// Deactivate
			component[i].RowActive(false);
		}
	}
	
	// Tap to exit the level when just won
	public void ExitWinLevel()
	{
		// Sounds out (less response time but nicer?)
		sound.FadeOutSnippet();
		// Graphics
		StartCoroutine(EraseLevel());
	}
	
	// Used to get the level the player wants to play next
	public int GetLevel()
	{
		return level;
	}
	
	// End the level, play the animation and shut up our levels, ready for the new one
	private IEnumerator EraseLevel()
	{
		// Animations begin
		gameState = GameState.ERASING_LEVEL;
		winExplositionParticleSystem.Stop();
		winExplositionParticleSystem.Clear();
		
		// See if the player unlocked a new set
		bool firstTimeWin = Settings.WinLevel(level);
		Debug.Log ("New level unlocked: " + firstTimeWin);
		
		// Every twentieth level unlocks a set the first time it is won, e.g. level 40 unlocks set
		// 2, and the next level is not loaded.
		if(firstTimeWin && level % 20 == 0)
		{
			// Animate the unlocking of a new set and show the set menu
			aux.UnlockNewSet((int) (level / 20f));
		}
		else if(level == Levels.MAX_LEVEL)
		{
			// Further animating is pointless, WIN effect is gone, don't animate anything
			aux.LastLevelPlayed();
		}
		else
		{
			// Prepare to start a new level, just destroy the old one first and start again
			Debug.Log ("Erasing level.");

			// Disable wave
			waveTransform.GetComponent<Renderer>().enabled = false;
			
			// Destroy the components of the old level
			for(int i = 0; i < usedComponents; i++)
			{
				Destroy (component[i].gameObject);
			}
			
			// All connectors in the level were disconnected
			lineManager.DropAllLines(true);
			
			// Reset start splitter (not necessary though with the next level ready to go)
			startInput.Reset();
			endInput.Reset();
	
			// Still playing game so set back usedComponents to 0
			usedComponents = 0;
			
			// Frame delay
			yield return 0;
			
			// Create a new level
			StartLevel();
		}
	}
}
