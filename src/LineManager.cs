/*
 * Keeps a fixed pool of thirty cable objects and drives the one selected by currentLine through
 * drawing, saving and dropping. A drag calls StartDrawLine to set style and width, DrawLine as the
 * end moves, then SaveLine or DropLine. SaveLine marks the slot used and moves currentLine to a
 * free one. activeCables counts started drags minus drops, and SaveConnection links two connectors
 * through the saved Line.
 */
using UnityEngine;

public class LineManager : MonoBehaviour {
	public GameObject linePrefab;
	
	private Line[] line = new Line[MAX_LINES];
	private bool[] lineUsed = new bool[MAX_LINES];
	private const int MAX_LINES = 30;
	private int currentLine;
	private Vector3 currentStartPoint;
	private int activeCables;
	/// <summary>
	/// Half-widths indexed by the type argument; valid types are 0 to 5.
	/// </summary>
	private float[] lineWidth = { .08f, .1f, .06f, .06f, .1f, .05f};

	/// <summary>
	/// Every slot starts unused and currentLine starts at 0, so the first drawing uses line0.
	/// </summary>
	void Start () {
		for (int i = 0; i < MAX_LINES; i++){
			GameObject go = (GameObject)Instantiate (linePrefab);
			go.name= "line" + i;
			go.transform.parent = transform;
			go.transform.position = Vector3.zero;

			line[i] = go.GetComponent<Line>();
			line[i].Init(i);
			lineUsed[i] = false;
		}
	}
	
	public void StartDrawLine (Vector3 startPoint, bool active, int type) {
		// All endpoints get the same z, so the distance SetLine samples by stays planar.
		startPoint.z = -.1f;
		currentStartPoint = startPoint;
		line[currentLine].LineIsActive(active);
		line[currentLine].SetLineWidth(lineWidth[type]);
		// Counted once per started drag; DrawLineFromTo and the indexed StartDrawLine leave the
		// counter alone.
		activeCables += 1;
		
	}

	/// <summary>
	/// Reselects an existing slot without changing its width or the counter.
	/// </summary>
	public void StartDrawLine(Vector3 startPoint, int index, bool active){
		currentLine = index;
		startPoint.z = -.1f;
		currentStartPoint = startPoint;
		line[currentLine].LineIsActive(active);
	}

	public void DrawLine (Vector3 endPoint, bool forward) {
		endPoint.z = -.1f;
		// With forward false the ends swap, so capStart lands on the moving point and capEnd on
		// the stored start.
		Vector3 start = forward ? currentStartPoint : endPoint;
		Vector3 end = forward ? endPoint : currentStartPoint;
		line[currentLine].SetLine(start, end, currentLine, false);
	}

	public void DrawLineFromTo(Vector3 startPoint, Vector3 endPoint, bool forward, int type, bool active){
		startPoint.z = -.1f;
		endPoint.z = -.1f;
		currentStartPoint = startPoint;
		line[currentLine].LineIsActive(active);
		line[currentLine].SetLineWidth(lineWidth[type]);

		Vector3 start = forward ? currentStartPoint : endPoint;
		Vector3 end = forward ? endPoint : currentStartPoint;
		// The material was chosen above by LineIsActive, using the slot's earlier hardwired value,
		// before this marks it hardwired.
		line[currentLine].SetLine(start, end, currentLine, true);
	}
	
	public Line SaveLine (bool active) {
		lineUsed[currentLine] = true;
		line[currentLine].LineIsActive(active);
		Line l = line[currentLine];
		bool allLinesSearched = false;
		// The loop never stops early, so currentLine ends on the highest-numbered unused slot; if
		// every slot is used, it stays on the line just saved.
		for (int i = 0; i < MAX_LINES && !allLinesSearched; i++){
			if (!lineUsed[i]){
				currentLine = i;
				allLinesSearched = false;
			}
		}
		return l;		
	}
	
	public void DropLine () {
		line[currentLine].Drop();
		lineUsed[currentLine] = false;
		activeCables -= 1;
	}

	public void DropLine(int index){
		line[index].Drop();
		lineUsed[index] = false;
		activeCables -= 1;
	}

	/// <summary>
	/// Hardwired lines survive unless force is set; only used non-hardwired lines lower the
	/// counter, so forced drops of hardwired lines leave it unchanged.
	/// </summary>
	public void DropAllLines (bool force) {
		for (int i = 0; i < MAX_LINES; i++){
			if(!line[i].hardwired || force){
				line[i].Drop();
				if(lineUsed[i] && !line[i].hardwired)
					activeCables -= 1;
				lineUsed[i] = false;
			}			
		}
	}

	public int GetCableCount () {
		return activeCables;
	}

	// sets a connection, that is visible as a line between two GameObjects
	public void SaveConnection (Connector startConnector, Connector destinationConnector, bool hardwired){
		// The output side is whichever connector is not an input, and its state picks the wire's
		// material.
		Connector fromConnector  = startConnector.isInput ? destinationConnector : startConnector;
		bool isActive = fromConnector.isActive;

		// Saves the current slot, so the cable must already be drawn into line[currentLine].
		Line l = SaveLine(isActive);
		destinationConnector.wire = l;
		startConnector.wire = l;

		startConnector.hardwired = hardwired;
		destinationConnector.hardwired = hardwired;

		destinationConnector.otherConnector = startConnector;
		startConnector.otherConnector = destinationConnector;

		destinationConnector.isFree = false;
		startConnector.isFree = false;

		startConnector.UpdateInputs(true, destinationConnector.isActive, destinationConnector.isActive, true);
		destinationConnector.UpdateInputs(true, startConnector.isActive, startConnector.isActive, true);	
	}
}
