/*
 * Represents one circuit part on the board and passes activity along its cables. Init spawns a
 * Connector for each input and output, picks a mesh from the plug counts, and a start part
 * activates itself at once. When activeInputs reaches inputCount, the part activates, or an end
 * part calls game.Win. UpdateAllConnectors then pushes the new state down each plugged output into
 * the next part's UpdateInputs, so activation and deactivation cascade along the wires. A switcher
 * swaps the types of its single input and output plugs.
 */
using UnityEngine;

public class Comp : MonoBehaviour {

	public GameObject[] plugPrefabs;
	public GameObject switcherPrefab;
	
	public Material componentMaterial;
	public Material componentMaterialActive;
	public Material componentMaterialBlank;
	public Material componentMaterialBlankActive;
	public Material plugMaterial;

	public Mesh mesh1x1;
	public Mesh mesh1x2;
	public Mesh mesh2x1;
	public Mesh mesh2x2;
	public Mesh meshSingle;
	public Mesh mesh1x1Blank;
	public Mesh mesh2x2Blank;
	public Mesh meshSwitcher;

	public Material startUVMeterMaterial;

	Game game;

	Connector[] input;
	Connector[] output;

	Transform switcherTransform;

	int inputCount;
	int outputCount;

	public int[] hardwiredTo;

	int activeInputs;

	bool startComponent;
	bool endComponent;

	float switcherAnimation = 1;

	bool active;

	bool blank;

	bool switcher;

	float zRotation;
	Vector3 origin;

	bool singleRow;

	int rowIndex;

	bool switchUp = false;

	float uvMeterTargetAngle = 0;

	public void Init(bool singleRow, int[] connectorTypes, int[] hardwiredTo, int inputCount, int outputCount, bool startComponent, bool endComponent, float zRotation, Game game, bool blank, int rowIndex, bool switcher)
	{
		this.singleRow = singleRow;
		this.inputCount = inputCount;
		this.hardwiredTo = hardwiredTo;
		this.endComponent = endComponent;
		this.startComponent = startComponent;
		this.outputCount = outputCount;
		this.zRotation = zRotation;
		this.blank = blank;
		this.rowIndex = rowIndex;
		this.switcher = switcher;

		origin = transform.position;

		input = new Connector[inputCount];
		this.game = game;
		output = new Connector[outputCount];

		if(switcher)
		{
			CreateSwitcher();
		}

		for(int i = 0; i < inputCount + outputCount; i++)
		{
			if(i < inputCount)
			{
				CreatePlug(connectorTypes[i],true, i, hardwiredTo[i]);
			}
			else
			{
				CreatePlug(connectorTypes[i],false, i, hardwiredTo[i]);
			}
		}

		// A start part is powered from the outset. Its plugs are all still free here, so
		// UpdateAllConnectors only marks them active.
		if(startComponent)
		{

			Activate(true);
			UpdateAllConnectors();
		}

		// Start and end parts keep their prefab look. Other parts choose a mesh in this order:
		// switcher, blank (1x1 or 2x2), single row, then by plug counts, with any other count
		// falling back to 2x2.
		if(!startComponent && !endComponent)
		{
			GetComponent<Renderer>().material = componentMaterial;

			if(switcher)
			{
				GetComponent<MeshFilter>().mesh = meshSwitcher;
			}
			else if(blank)
			{
				if(singleRow)
				{
					GetComponent<MeshFilter>().mesh = mesh1x1Blank;
				}
				else
				{
					GetComponent<MeshFilter>().mesh = mesh2x2Blank;
				}

				GetComponent<Renderer>().material = componentMaterialBlank;
			}
			else if(singleRow)
			{
				GetComponent<MeshFilter>().mesh = meshSingle;
			}
			else if(inputCount == 1 && outputCount == 1)
			{
				GetComponent<MeshFilter>().mesh = mesh1x1;
			}
			else if(inputCount == 1 && outputCount == 2)
			{
				GetComponent<MeshFilter>().mesh = mesh1x2;
			}
			else if(inputCount == 2 && outputCount == 1)
			{
				GetComponent<MeshFilter>().mesh = mesh2x1;
			}
			else
			{
				GetComponent<MeshFilter>().mesh = mesh2x2;
			}
		}

		transform.eulerAngles = new Vector3(0,180,zRotation);
		
	}

	void CreatePlug(int type, bool isInput, int index, int hardwiredToConnector)
	{
		GameObject plug = (GameObject) Instantiate(plugPrefabs[type]);
		Connector connector = plug.GetComponent<Connector>();
		connector.preciseType = type;
		// Types 2 and 3 use different prefabs through preciseType but match as type 2, so each
		// kind accepts the other.
		connector.type = type==3?2:type;
		connector.isInput = isInput;
		connector.parentComponent = this;
		
		plug.transform.parent = transform;
		plug.transform.localEulerAngles = Vector3.zero;
		plug.GetComponent<Renderer>().material = plugMaterial;

		float yPosition = 0;

		// Every plug on a start part sits at 0.47 and every plug on an end part at -0.75. On other
		// parts, inputs go on top at 0.49 and outputs below at -0.49.
		if(startComponent)
		{
			yPosition = 0.47f;
		}
		else if(endComponent)
		{
			yPosition = -0.75f;

		}
		else
		{
			if(isInput)
			{
				yPosition = 0.49f;
			}
			else
			{
				yPosition = -0.49f;
			}
		}


		if(isInput)
		{
			float xPosition = 0;
			
			// Inputs are one unit apart around the centre: two at -0.5 and 0.5, three at -1, 0 and
			// 1, a single one at 0. A switcher's input sits at -0.5, clear of the switch at 0.5.
			if(switcher)
			{
				xPosition = -0.5f;
			}
			else if(inputCount == 2)
			{
				xPosition = -0.5f + index;
			}
			else if(inputCount == 3)
			{
				xPosition = -1 + index;
			}

			plug.transform.localPosition = new Vector3(xPosition,yPosition,0.01f);
			
			input[index] = connector;
		}
		else
		{
			float xPosition = 0;

			if(switcher)
			{
				plug.transform.localPosition = new Vector3(-0.5f , yPosition,0.01f);
			}
			else if(outputCount == 1)
			{
				plug.transform.localPosition = new Vector3(xPosition , yPosition,0.01f);
			}
			else if(outputCount == 2)
			{
				// The side follows the parity of the overall plug index. After one input, indices
				// 1 and 2 give 0.5 and -0.5; after two inputs, indices 2 and 3 give -0.5 and 0.5.
				xPosition = index % 2 == 0?-0.5f:0.5f;
				plug.transform.localPosition = new Vector3(xPosition , yPosition,0.01f);
			}
			else if(outputCount == 3)
			{
				xPosition = -1 + index;
				plug.transform.localPosition = new Vector3(xPosition , yPosition,0.01f);
			}

			output[index-inputCount] = connector;
		}

		connector.Init (index, startComponent, endComponent, hardwiredToConnector);

	}

	void CreateSwitcher()
	{
		GameObject switcherObject = (GameObject) Instantiate(switcherPrefab);
		switcherTransform = switcherObject.transform;
		switcherTransform.parent = transform;
		switcherTransform.localEulerAngles = new Vector3(0,0,90);
		switcherObject.GetComponent<Renderer>().material = plugMaterial;
		switcherObject.transform.localPosition = new Vector3(0.5f,0,0.01f);
	}



	/// <summary>
	/// Flips the switch, unplugs any cable on its two plugs, and then swaps their meshes and types,
	/// so each plug accepts what the other did. The meshes are swapped first, while preciseType
	/// still holds the old values. The plugs shrink to zero and Update grows them back. Returns the
	/// new flipped state.
	/// </summary>
	public bool Switch()
	{
		if(switchUp)
		{
			switcherTransform.localScale = new Vector3(1,1,1);
			switchUp = false;
		}
		else
		{
			switcherTransform.localScale = new Vector3(-1,1,1);
			switchUp = true;

		}

		//if there are cables plugged in
		if(!input[0].isFree)
		{
			Unplug(input[0]);
		}
		
		if(!output[0].isFree)
		{
			Unplug(output[0]);
		}
		
		//invert contacts
		input[0].GetComponent<MeshFilter>().mesh = plugPrefabs[output[0].preciseType].GetComponent<MeshFilter>().sharedMesh;
		output[0].GetComponent<MeshFilter>().mesh = plugPrefabs[input[0].preciseType].GetComponent<MeshFilter>().sharedMesh;
		
		input[0].transform.localScale = Vector3.zero;
		output[0].transform.localScale = Vector3.zero;
		switcherAnimation = 0;
		
		int tmpType = input[0].type;
		int tmpPreType = input[0].preciseType;
		
		input[0].type = output[0].type;
		input[0].preciseType = output[0].preciseType;
		
		output[0].type = tmpType;
		output[0].preciseType = tmpPreType;

		return switchUp;

	}

	/// <summary>
	/// Frees both ends and hides their plugged look, then calls UpdateInputs on c with pluggedIn
	/// false and a plug change. The parent's count drops only if c is an input that was active.
	/// Finally it removes the wire's line, so c.wire must be set.
	/// </summary>
	void Unplug(Connector c)
	{
		c.isFree = true;
		c.SetPluggedMaterial(false);
		
		c.otherConnector.isFree = true;
		c.otherConnector.SetPluggedMaterial(false);

		bool wasActive = c.otherConnector.isActive;
		bool isActive = c.isActive;

		
		c.UpdateInputs(false, wasActive, isActive, true);

		game.lineManager.DropLine(c.wire.GetIndex());
	}

	/// <summary>
	/// Counts up when a live wire is plugged in, or when an upstream part on a plugged wire turns
	/// on. Counts down when a wire from a live source is unplugged, or when a plugged upstream part
	/// turns off. For example, with inputCount 2, the second live input makes 2 and activates the
	/// part; losing one drops it to 1 and deactivates it.
	/// </summary>
	public void UpdateInputs(bool pluggedIn, bool otherConnectorIsActive, bool otherConnectorWasActive, bool changeInPlugState)
	{
		if(pluggedIn && otherConnectorIsActive && (!otherConnectorWasActive || changeInPlugState))
		{
			activeInputs++;
			if(activeInputs == inputCount)
			{
				if(endComponent)
				{
					game.Win();
				}
				else
				{
					game.PlaySoundSnippet();
					Activate (true);
					UpdateAllConnectors();
				}
			}


		}
		else if((!pluggedIn && changeInPlugState && otherConnectorWasActive) || (pluggedIn && !changeInPlugState && otherConnectorWasActive && !otherConnectorIsActive))
		{
			activeInputs--;
			Debug.Log ("Unplug " + activeInputs);
			if(active)
			{
				Activate (false);
				UpdateAllConnectors();
			}

		}
	}

	void Activate(bool b)
	{
		if(b)
		{
			active = true;
			if(!endComponent && !startComponent)
				GetComponent<Renderer>().material = componentMaterialActive;
		}
		else
		{
			active = false;
			transform.eulerAngles = new Vector3(0,180,zRotation);

			if(!endComponent && !startComponent)
				GetComponent<Renderer>().material = componentMaterial;
		}

		//call all emitters on this row
		if(!endComponent && !startComponent)
		{
			game.UpdateComponents(rowIndex, b);
		}
	}

	/// <summary>
	/// Blank parts light up or dim with their row's state; other parts ignore the call.
	/// </summary>
	public void RowActive(int row, bool b)
	{
		if(row == rowIndex)
		{
			if(b)
			{
				if(blank)
				{
					GetComponent<Renderer>().material = componentMaterialBlankActive;
				}
			}
			else
			{
				if(blank)
				{
					GetComponent<Renderer>().material = componentMaterialBlank;
				}
			} 
		}
	}

	public void RowActive(bool b)
	{
		if(blank)
		{
			GetComponent<Renderer>().material = componentMaterialBlank;
		}
	}

	void UpdateAllConnectors()
	{
		for(int i = 0; i < outputCount; i++)
		{
			output[i].isActive = active;
			if(!output[i].isFree)
			{
				Debug.Log("Update: " + active + "   " + output[i].otherConnector.parentComponent.name);
				// The downstream input sees this part as now active and previously inactive (or
				// the reverse) with no plug change, which drives its count up or down.
				output[i].otherConnector.UpdateInputs(true, active, !active , false);
				output[i].wire.LineIsActive(active);
			}
		}

		for(int i = 0; i < inputCount; i++)
		{
			input[i].isActive = active;
		}
	}

	public void Reset()
	{
		for(int i = 0; i < inputCount; i++)
		{
			Destroy(input[i].gameObject);
		}
		
		for(int i = 0; i < outputCount; i++)
		{
			Destroy(output[i].gameObject);
		}
		
		activeInputs = 0;
		
		
	}

	public Connector[] GetAllConnectors()
	{

		Connector[] ret = new Connector[inputCount + outputCount];

		for(int i = 0; i < inputCount + outputCount; i++)
		{
			ret[i] = i<inputCount?input[i]:output[i - inputCount];
		}

		return ret;
	}

	/// <summary>
	/// With probability 0.6 (Random.value above 0.4), starts the switch flipped. It swaps plug
	/// meshes and types like Switch, but without unplugging or animating.
	/// </summary>
	public void RandomizeSwitcher()
	{
		if(UnityEngine.Random.value > 0.4f)
		{
			switcherTransform.localScale = new Vector3(-1,1,1);
			switchUp = true;

			input[0].GetComponent<MeshFilter>().mesh = plugPrefabs[output[0].preciseType].GetComponent<MeshFilter>().sharedMesh;
			output[0].GetComponent<MeshFilter>().mesh = plugPrefabs[input[0].preciseType].GetComponent<MeshFilter>().sharedMesh;
			
			int tmpType = input[0].type;
			int tmpPreType = input[0].preciseType;
			
			input[0].type = output[0].type;
			input[0].preciseType = output[0].preciseType;
			
			output[0].type = tmpType;
			output[0].preciseType = tmpPreType;
		}

	}

	void Update()
	{

		if(active && !startComponent)
		{
			transform.eulerAngles = new Vector3(0,180,Mathf.Sin(Time.time*100)*0.5f + zRotation);
		}
		if(switcherAnimation != 1)
		{
			// Growth speeds up as the value rises and snaps to 1 once it reaches 0.9. The scale is
			// clamp01(2x-1), so plugs stay hidden until 0.5 and reach full size at 1.
			switcherAnimation += Time.deltaTime*(0.1f + switcherAnimation) * 5;

			if(switcherAnimation >= 0.9)
			{
				switcherAnimation = 1;
			}

			float scale = Mathf.Clamp01(switcherAnimation*2-1);
			input[0].transform.localScale = Vector3.one*scale;
			output[0].transform.localScale = Vector3.one*scale;
		}

	}

	public void Startup(float animationFloat)
	{
		if(!startComponent && !endComponent)
		{
			// Blends the current position toward origin by 1 - animationFloat: at 0 the part moves
			// to origin, and at 1 it stays where it is.
			transform.position = animationFloat * transform.position + (1-animationFloat) * origin;
		}
	}
}
