/*
 * Builds and restyles the mesh of one sagging cable between two points. Init must run first,
 * because it creates the Mesh that SetLine fills and Drop clears. SetLineWidth must come before
 * SetLine, since the width field starts at zero and sets the strip's half-width. SetLine samples a
 * sagging curve, widens it sideways into a strip with two vertices per point, moves the two end
 * caps and records whether the cable is hardwired. LineIsActive then reads that flag to choose
 * between the two material pairs.
 */
using UnityEngine;

public class Line : MonoBehaviour {
	public Transform capStart; 
	public Transform capEnd;
	public Material activeMaterial;
	public Material inactiveMaterial;
	public Material hardWireactiveMaterial;
	public Material hardWireinactiveMaterial;

	public bool hardwired = false;

	private int index;
	private Mesh mesh;
	private Vector3[] vertices;
	private Vector3[] normals;
	private int[] triangles;
	private Color[] colors;
	private Vector2[] uvs;
	private MeshFilter meshFilter;
	private float lineWidth;

	public void Init(int index){
		this.index = index;
		meshFilter = GetComponent<MeshFilter>();	
		mesh = new Mesh();
		meshFilter.mesh = mesh;

		GetComponent<Renderer>().material = inactiveMaterial;
		capStart.GetComponent<Renderer>().material = inactiveMaterial;
		capEnd.GetComponent<Renderer>().material = inactiveMaterial;
	}
	
	public void SetLine (Vector3 startPoint, Vector3 endPoint, int index, bool hardwired) {
		this.hardwired = hardwired;

		// Eight samples per world unit of straight-line distance, truncated; a span of 2.5 units
		// gives 20 points and 40 strip vertices.
		int numVertices = (int)(Vector3.Distance(startPoint, endPoint) * 8);

		vertices = new Vector3[numVertices * 2];
		normals = new Vector3[numVertices * 2];
		colors = new Color[numVertices * 2];
		uvs = new Vector2[numVertices * 2];
		triangles = new int[numVertices * 6];
		
		Vector3[] points = new Vector3[numVertices];
		Vector3 currentNormal = Vector3.zero;
		Vector3 helper = Vector3.zero;
		Vector3 currentPerpendicular = Vector3.zero;
		Vector3 up = new Vector3(0, 0, 1);

		// Sag depth is half the horizontal span, so endpoints at x=0 and x=2 pull the midpoint 1
		// unit down.
		float lowPoint = Mathf.Abs(startPoint.x - endPoint.x) * 0.5f;

		float[] lineWidthModifier = new float[numVertices];

		for (int i = 0; i < numVertices; i++) {
			points[i] = (numVertices - 1 - i) / (float) (numVertices - 1) * startPoint + i / (float) (numVertices - 1) * endPoint;

			// sag follows sin(0)..sin(pi), so both ends stay at sin(0)
			float coeff = Mathf.Sin(Mathf.PI * i / (numVertices - 1));
			points[i].y -= coeff * lowPoint;
			// Depth runs from -0.5 at the ends to -1 at the middle, replacing the input z
			// entirely.
			points[i].z = -0.5f - coeff * 0.5f;

			// Vertex colour follows the sag coefficient: black and transparent at the ends, white
			// and opaque at the centre.
			colors[i * 2] = new Color(coeff, coeff, coeff, coeff);
			colors[i * 2 + 1] = new Color(coeff, coeff, coeff, coeff);

			lineWidthModifier[i] = 1.0f;
		}

		for (int i = 0; i < numVertices; i++) {
			if (i != numVertices - 1) {
                currentNormal = points[i + 1] - points[i]; 
			}

			// if i is last point, currenNormal is already set.
            helper = Vector3.Cross(currentNormal, up).normalized * lineWidth * lineWidthModifier[i];

            // The offset is the segment direction crossed with the z axis, a sideways vector in
            // the XY plane of length lineWidth; the two strip edges sit at plus and minus that
            // offset.
            vertices[i * 2] = points[i] + helper;
            vertices[i * 2 + 1] = points[i] - helper;

			normals[i * 2] = helper;
			normals[i * 2 + 1] = helper;

			// U is the point index, so a texture repeats once per segment, while V selects the
			// edge.
			uvs[i * 2] = new Vector2(i, 0f);
			uvs[i * 2 + 1] = new Vector2(i, 1f);
        }

		// Each step joins points i/2 and i/2+1 with two triangles that share the edge between
		// vertices i+1 and i+2.
		for (int i = 0; i < vertices.Length - 2; i += 2) {
			triangles[i * 3] = i;
			triangles[i * 3 + 1] = i + 1;
			triangles[i * 3 + 2] = i + 2;
			triangles[i * 3 + 3] = i + 2;
			triangles[i * 3 + 4] = i + 1;
			triangles[i * 3 + 5] = i + 3;
		}

		// Clearing first keeps old triangle indices from pointing past a new, possibly shorter,
		// vertex array.
		mesh.Clear ();
		mesh.vertices 	= vertices;
		mesh.triangles 	= triangles;
		mesh.normals	= normals;
		mesh.colors		= colors;
		mesh.uv			= uvs;
		capStart.position = startPoint;
		capEnd.position = endPoint;
    }

	public int GetIndex(){
		return index;
	}

	public void SetLineWidth(float lineWidth){
		this.lineWidth = lineWidth;
	}

	// activate / deactivate line with active / inactive material.
	public void LineIsActive(bool b){
		// The hardwired flag here is the value last passed to SetLine, so calling this before
		// SetLine uses the previous cable's state.
		if(!hardwired){
			GetComponent<Renderer>().material = b ? activeMaterial : inactiveMaterial;
			capStart.GetComponent<Renderer>().material = b ? activeMaterial : inactiveMaterial;
			capEnd.GetComponent<Renderer>().material = b ? activeMaterial : inactiveMaterial;			
		} else {
			GetComponent<Renderer>().material = b ? hardWireactiveMaterial : hardWireinactiveMaterial;
			capStart.GetComponent<Renderer>().material = b ? hardWireactiveMaterial : hardWireinactiveMaterial;
			capEnd.GetComponent<Renderer>().material = b ? hardWireactiveMaterial : hardWireinactiveMaterial;
		}
	}

	/// <summary>
	/// Empties the mesh but leaves it assigned, so a later SetLine can redraw the same Line.
	/// </summary>
	public void Drop () {
		mesh.Clear();
	}
}
