/*
 * Handles the in-level hints. StartLevel resets the hint objects and sets the level label, and
 * Update then slides the label across the screen. Once the label passes x = 6, the level-specific
 * hints run: drag help on level 1 and touch arrows on level 61. The switch arrows, the
 * drag-position ring of arrows built in Start, and the particle snap circles each run on their
 * own. EndLevel parks every hint object off-view and clears the flags. Start must run before the
 * marker methods or EndLevel, because it creates startMarkerTransform.
 */
using UnityEngine;

public class HelpOverlay : MonoBehaviour
{
	public GameObject helpArrowPrefab;
	public Renderer level1DragHelp;
	public Material dragArrowMaterial;
	public Transform levelNumberTransform;
	public TextMesh levelNumberText;
	public SpriteRenderer levelShuffleIcon;
	public Transform switchArrowTransform;
	public Transform touchArrow1Transform, touchArrow2Transform;

	/// <summary>
	/// Sets both marker array lengths and the spacing around the circle: 6 arrows are 60 degrees
	/// apart.
	/// </summary>
	private static int HELP_ARROWS = 6;
	private Transform[] markerTransform = new Transform[HELP_ARROWS];
	private Vector3[] markerNormalPosition = new Vector3[HELP_ARROWS];
	private Transform startMarkerTransform;
	/// <summary>
	/// Lets ShowSnapCircles(Connector) emit only once per connector until NoSnapCircle clears it.
	/// </summary>
	private Connector lastSnapConnector;
	
	// Animation
	private int level;
	private bool levelRunning;
	private float animationFloat;	
	private bool animatingLevelNumber;
	
	// Marker
	private bool markerEnabled;
	
	// Switch arrows
	private bool showingSwitchArrows;
	private float switchArrowAnimation;
	
	// Initial position markers
	void Start()
	{
		// Create initial position marker
		GameObject newPosMarker = new GameObject();
		startMarkerTransform = newPosMarker.transform;
		startMarkerTransform.parent = transform;
		startMarkerTransform.name = "Start Marker Transform";
		// (10,10,10) is the off-view parking spot that means hidden; EndLevel and
		// HideDragPositionMarker reuse it.
		startMarkerTransform.position = new Vector3(10, 10, 10);
		for(int i = 0; i < HELP_ARROWS; i++)
		{
			// Create
			GameObject arrow = (GameObject) Instantiate (helpArrowPrefab);
			markerTransform [i] = arrow.transform;
			
			// Parenting
			float angle = Mathf.PI * 2 * i / HELP_ARROWS;
			
			// Correct angle
			markerTransform[i].eulerAngles = new Vector3(0, 180, 90 + (360*i)/HELP_ARROWS);
			markerTransform[i].parent = startMarkerTransform;
			
			// Normal position (generic circle)
			float circleRadius = 0.8f;
			// Sine gives x and cosine gives y, so arrow 0 sits at the top (0, 0.8) and arrow 1 at
			// about (0.69, 0.4).
			markerNormalPosition[i] = new Vector3(Mathf.Sin(angle)*circleRadius, Mathf.Cos(angle)*circleRadius, 0);
			markerTransform[i].localPosition = markerNormalPosition[i];
		}
	}
	
	// Animate level number
	public void StartLevel(int level)
	{
		this.level = level;
		animatingLevelNumber = true;
		levelRunning = false;
		
		// Reset
		levelNumberTransform.position = new Vector3(-6, -2.15f, -1);
		touchArrow1Transform.position = new Vector3(-10, -10, -10);
		touchArrow2Transform.position = new Vector3(-10, -10, -10);
		
		// Set level number
		if(level != 999)
		{
			// Level 999 is the shuffle level, which shows the shuffle count and icon instead of a
			// number.
			levelNumberText.text = Language.GetText(ELang.LEVEL) + " " + level;
			levelShuffleIcon.enabled = false;
		}
		else
		{
			levelNumberText.text = "π " + Settings.GetShuffleCount();
			levelShuffleIcon.enabled = true;
		}
		
		// Reset animation
		animationFloat = 0.1f;
	}
	
	// Animate level number
	void Update ()
	{
		// Level animation
		if(levelRunning)
		{
			switch(level)
			{
				case 1:
					// First level special effects
					if(Input.GetMouseButton(0))
					{
						level1DragHelp.enabled = false;
						animationFloat = 0;
					}
					else
					{
						level1DragHelp.enabled = true;
						animationFloat += Time.deltaTime*0.8f;
						dragArrowMaterial.SetFloat("_Animate", animationFloat);
					}
					break;
				
				case 61:
					// Special animation
					float xPosLeft = -Mathf.Abs(Mathf.Sin(Time.time*5))*0.2f - 0.718f;
					float xPosRight = -Mathf.Abs(Mathf.Cos(Time.time*5))*0.2f - 0.718f;
					touchArrow1Transform.position = new Vector3(xPosLeft, -3.193f, 0);
					touchArrow2Transform.position = new Vector3(xPosRight, -1.077f, 0);
					break;
			}
		}
		else if(animatingLevelNumber)
		{
			levelNumberTransform.position += Vector3.right * animationFloat*Time.deltaTime * 4;
			// Speed is |x| + 0.1: fast at x = -6, slowest near 0, then faster again until x passes
			// 6.
			animationFloat = Mathf.Abs(levelNumberTransform.position.x)+0.1f;
			if(levelNumberTransform.position.x > 6)
			{
				animatingLevelNumber = false;
				levelRunning = true;
				animationFloat = 0;
			}
		}
		
		// Switch arrows
		if(showingSwitchArrows)
		{
			// Eases toward 1.1 rather than 1 so the value does cross 1 and ends the animation. At
			// 60 fps the first step from 0 is about 0.11.
			switchArrowAnimation += Time.deltaTime*(1.1f - switchArrowAnimation)*6;
			dragArrowMaterial.SetFloat("_Animate", Mathf.Clamp01(0.45f + switchArrowAnimation*0.25f));
			if(switchArrowAnimation >= 1)
			{
				showingSwitchArrows = false;
				switchArrowTransform.position = new Vector3(10, 10, 10);
			}
		}
		
		// Start marker circles
		if(markerEnabled)
		{
		}
	}
	
	public void ShowSwitchArrows(Vector3 pos, bool up)
	{
		switchArrowTransform.position = pos + Vector3.right;
		// A negative x scale mirrors the arrows for the down direction.
		switchArrowTransform.localScale = up ? new Vector3(1,1,1) : new Vector3(-1,1,1);
		showingSwitchArrows = true;
		switchArrowAnimation = 0;
		dragArrowMaterial.SetFloat("_Animate", 0.45f);
	}
	
	// Exit level
	public void EndLevel()
	{
		// Disable assets
		level1DragHelp.enabled = false;
		levelRunning = false;
		animatingLevelNumber = false;
		startMarkerTransform.position = new Vector3(10, 10, 10);
		levelNumberTransform.position = new Vector3(-6, -2.15f, -1);
		touchArrow1Transform.position = new Vector3(-10, -10, -10);
		touchArrow2Transform.position = new Vector3(-10, -10, -10);
		
		// Disable marker
		markerEnabled = false;
		
		// Disable switch arrows
		showingSwitchArrows = false;
		switchArrowTransform.position = new Vector3(10, 10, 10);
	}
	
	public void ShowDragPositionMarker(Vector3 pos)
	{
		Vector3 newPos = new Vector3(pos.x, pos.y, -2);
		// The distance moved is used as the rotation in radians, so the ring spins as it is
		// dragged.
		float rotation = Vector3.Distance(newPos, startMarkerTransform.position);
		startMarkerTransform.position = newPos;
		startMarkerTransform.RotateAround(Vector3.forward, rotation);
		markerEnabled = true;
	}
	
	public void HideDragPositionMarker()
	{
		startMarkerTransform.position = new Vector3(10, 10, 10);
		markerEnabled = false;
	}
	
	public void ShowSnapCircles(Connector c)
	{
		if(c != lastSnapConnector)
		{
			ShowSnapCircles(c.transform.position);
			lastSnapConnector = c;
		}
	}
	
	public void ShowSnapCircles(Vector3 pos)
	{
		// Particles
		ParticleSystem system = GetComponent<ParticleSystem>();
		// 12 particles are spaced 30 degrees apart on a unit circle, each moving outward at speed
		// 1 with size 0.2 and a 0.5 s lifetime.
		int particleCount = 12;
		for(int i = 0; i < particleCount; i++)
		{
			float x = Mathf.Sin(Mathf.PI*2*i / particleCount);
			float y = Mathf.Cos(Mathf.PI*2*i / particleCount);
			Vector3 rand = new Vector3(x, y, 0);
			system.Emit(pos + rand*1, rand, 0.2f, 0.5f, Color.white);
		}
		Debug.Log (system.particleCount);
	}
	
	public void NoSnapCircle()
	{
		lastSnapConnector = null;
	}
}
