/*
 * One plug on a Comp. It records its cable link in isFree, otherConnector and wire. It passes plug
 * and activity changes from input plugs up to its parent and shows the plugged and end-part
 * visuals. HighlightOn and HighlightOff resize or disable its sphere collider to mark which plugs
 * can take a dragged cable.
 */
using UnityEngine;

public class Connector : MonoBehaviour {

	public Material freeMaterial;
	public Material pluggedMaterial;

	public GameObject plugBackgroundPrefab;
	public Material plugEndActiveMaterial;
	public Material plugEndInactiveMaterial;

	public int type;
	public int preciseType;
	
	public Comp parentComponent;

	public bool isFree = true;

	public bool isActive;

	public bool hardwired;

	public Line wire;

	public Connector otherConnector;

	SphereCollider sphereCollider;

	Renderer plugBackgroundRenderer;
	
	bool startComponent;
	bool endComponent;
	
	int index;

	public Renderer pluggedInRenderer;

	public Color defaultCableColor;
	public Color hardwiredCableColor;

	public bool isInput = true;

	// Use this for initialization
	public void Init (int index, bool startComponent, bool endComponent, int hardwired) {
		sphereCollider = GetComponent<Collider>() as SphereCollider;
		this.index = index;
		this.startComponent = startComponent;
		this.endComponent = endComponent;
		// Any positive value marks the plug as fixed and turns off its collider, so it can't be
		// picked.
		this.hardwired = hardwired > 0;
		if(this.hardwired)
		{
			sphereCollider.enabled = false;
		}
		if(endComponent)
		{
			GameObject bg = (GameObject) Instantiate(plugBackgroundPrefab,transform.position + Vector3.forward * 0.005f,Quaternion.Euler(0,180,0));
			bg.transform.parent = transform;
			plugBackgroundRenderer = bg.GetComponent<Renderer>();
			plugBackgroundRenderer.material = plugEndInactiveMaterial;
		}

		Color c = this.hardwired ? hardwiredCableColor : defaultCableColor;

		pluggedInRenderer.material.SetColor("_Color", c);

	}

	public void BecomesInactive()
	{
	}

	/// <summary>
	/// An output plug only toggles its plugged-in visual. An input forwards the change to its
	/// parent and, on an end part, switches the backdrop between the active and inactive materials.
	/// </summary>
	public void UpdateInputs(bool pluggedIn, bool otherConnectorIsActive, bool otherConnectorWasActive, bool changeInPlugState)
	{

		if(isInput)
		{
			parentComponent.UpdateInputs(pluggedIn, otherConnectorIsActive, otherConnectorWasActive, changeInPlugState);

			if(endComponent)
			{
				plugBackgroundRenderer.material = otherConnectorIsActive && pluggedIn ? plugEndActiveMaterial : plugEndInactiveMaterial;
			}
			if(otherConnectorIsActive && pluggedIn)
			{
				isActive = true;
			}
		}

		pluggedInRenderer.enabled = pluggedIn;
	}

	public void SetPluggedMaterial(bool b)
	{
		pluggedInRenderer.enabled = b;
	}

	public bool HighlightOn(int type, bool isInput, Comp parent)
	{
		// A match needs the same type, the opposite direction, a free plug and a different parent;
		// it gets a wider 0.6 radius. Other plugs lose their collider until HighlightOff restores
		// the 0.35 radius and re-enables it unless the plug is hardwired.
		if(type == this.type && isInput != this.isInput && isFree && parent != parentComponent)
		{
			sphereCollider.radius = 0.6f;
			
			return true;
		}
		else
		{
			sphereCollider.enabled = false;
		}
		
		return false;
	}
	
	public void HighlightOff()
	{
		sphereCollider.radius = 0.35f;
		sphereCollider.enabled = !hardwired;
	}
}
