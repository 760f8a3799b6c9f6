/*
 * Turns pointer input into wire editing, button presses, switch toggles and vertical camera
 * scrolling for a wiring puzzle, and moves the camera between fixed scroll positions. Update only
 * reads input while gameState is PLAYING. A press decides the gesture: a connector hit starts a
 * wire, a button or switch hit arms that control, and empty space starts a scroll. Held frames
 * carry the gesture on, and release commits it. WireDestinationOK validates the wire end on every
 * held frame and again on release. GUI and Game call back through OpenGUI, CloseGUI, RevertLevel
 * and Win, which change gameState.
 */
using UnityEngine;

public class Controller : MonoBehaviour
{
    /// <summary>
    /// STARTING_LEVEL is the first member, so it is the state until StartLevel sets PLAYING. Update
    /// handles input only in PLAYING and eases the camera only in WIN. In every state the leftover
    /// scroll speed is still applied and decayed.
    /// </summary>
    private enum GameState { STARTING_LEVEL, PLAYING, WIN, GUI };
    private GameState gameState;
    public LineManager lineManager;
    public Game game;
    public Sound sound;
    public HelpOverlay helpOverlay;
    public Renderer backgroundRenderer;
    float backgroundTextureYScale;
    public GUI gui;

    /// <summary>
    /// At most one of these gesture flags is meant to be active. Each is set on press, and all of
    /// them are cleared together on release.
    /// </summary>
    private bool draggingWire = false;
    private bool draggingScreen = false;
    private bool isDraggingInput;
    private bool touchingStopButton;
    private bool touchingRevertButton;
    private bool touchingSwitcher;
    Vector3 touchStartPosition;
    
    /// <summary>
    /// World units the camera moves down per frame. Each Update subtracts it from the camera's y
    /// and then decays it, which gives the scroll some inertia.
    /// </summary>
    float draggingScreenSpeed = 0;
    float lastYTouch;
    /// <summary>
    /// levelBottom and levelTop are the lowest and highest camera y allowed. Both are recomputed by
    /// StartLevel.
    /// </summary>
    float levelBottom = 5, levelTop;
    /// <summary>
    /// Used only for the bounds in StartLevel. Update reads the Camera component's own
    /// orthographicSize instead.
    /// </summary>
    float orthographicSize = 4.15f;
    // Size of one screen height down
    float stepSize = 2.1f;
    private Connector startConnector;
    /// <summary>
    /// The connector currently showing as a snap target. WireDestinationOK compares against it so
    /// the snap sound plays once per new target rather than every frame.
    /// </summary>
    private Connector lastSnapConnector;
    private Material lastButtonMaterial;
    private Vector3 targetWinCameraPosition;
    private bool levelImageEnabled = true;

    public void StartLevel(float levelHeight, bool levelImageEnabled)
    {
        this.levelImageEnabled = levelImageEnabled;
        // Both bounds are rounded onto the grid k*stepSize - 0.075, which is the same grid the
        // idle snap in Update uses. For example, a raw value of -2.0 gives round(-1.925/2.1) = -1,
        // so the bound becomes -2.1 - 0.075 = -2.175.
        levelBottom = -levelHeight + orthographicSize - Game.COMPONENT_SIZE;
        levelTop = -orthographicSize + Game.COMPONENT_SIZE;
        levelBottom = Mathf.Round((levelBottom+0.075f) / stepSize)*stepSize-0.075f;
        levelTop = Mathf.Round((levelTop+0.075f) / stepSize) * stepSize - 0.075f;
        // The camera starts at the top bound. Its z of -10 matches what CameraShake resets it to.
        transform.position = new Vector3(0, levelTop, -10);
        // Read once per level so the background offset in Update scales with the material's
        // tiling.
        backgroundTextureYScale = backgroundRenderer.sharedMaterial.GetTextureScale("_MainTex").y;
        gameState = GameState.PLAYING;
    }

	void Update ()
    {
        if (gameState == GameState.PLAYING)
        {
            // Start dragging stuff
            if (Input.GetMouseButtonDown(0) && Input.touchCount <= 1)
            {
                touchStartPosition = Input.mousePosition;
                // Casting ray from camera to touch position
                Ray ray = GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
                RaycastHit hit = new RaycastHit();

                // Check if ray touch connector or comp
                if (Physics.Raycast(ray, out hit, 99))
                {
                    // If connector
                    if (hit.collider.gameObject.layer == 8)
                    {
                        startConnector = hit.collider.GetComponent<Connector>();
                        if (startConnector.isFree)
                        {
                            // An output connector that is currently active draws its line in
                            // reverse.
                            bool drawReverse = !startConnector.isInput && startConnector.isActive;
                            lineManager.StartDrawLine(hit.collider.transform.position, drawReverse, startConnector.type);
                        }
                        else
                        {
                            // Starting to change wiring on existing connection
                            // Split in two connections with new connetors                            
                            startConnector.isFree = true;
                            startConnector.otherConnector.isFree = true;
                            bool otherConnectorIsActive = startConnector.otherConnector.isActive;
                            bool connectorIsActive = startConnector.isActive;
                            // Input other connector from this connector
                            startConnector.UpdateInputs(false, otherConnectorIsActive, otherConnectorIsActive, true);
                            // input from starting connector
                            startConnector.otherConnector.UpdateInputs(false, connectorIsActive, connectorIsActive, true);

                            // From here on startConnector is the end that stays put. The plugged
                            // material, game.StartDrawWire and the validity checks in
                            // WireDestinationOK all use this end.
                            startConnector = startConnector.otherConnector;
                            bool drawReverse = !startConnector.isInput && startConnector.isActive;
                            // Start edit on connection
                            // fetch other connector
                            lineManager.StartDrawLine(startConnector.transform.position, startConnector.wire.GetIndex(), drawReverse);
                        }

                        // Seeding lastSnapConnector with the start means the first
                        // WireDestinationOK call does not reset the start connector's plugged
                        // material.
                        lastSnapConnector = startConnector;
                        startConnector.SetPluggedMaterial(true);
                        game.StartDrawWire(startConnector.type, startConnector.isInput, startConnector.parentComponent);
                        draggingWire = true;
                        sound.PlaySFXPlugin();
                    }
                    // If touching button
                    else if (hit.collider.gameObject.layer == 9)
                    {
                        if (hit.collider.name == "StopButton")
                        {
                            // Renderer.material gives this renderer its own material instance, so
                            // the tint affects only the touched button. The tint is reset to black
                            // on release.
                            lastButtonMaterial = hit.collider.GetComponent<Renderer>().material;
                            lastButtonMaterial.color = new Color(0.5f, 0.5f, 0.4f, 1);
                            touchingStopButton = true;
                            sound.PlaySFXSelect();
                        }
                        else if (hit.collider.name == "RevertButton")
                        {
                            touchingRevertButton = true;
                            lastButtonMaterial = hit.collider.GetComponent<Renderer>().material;
                            lastButtonMaterial.color = new Color(0.5f, 0.5f, 0.4f, 1);
                            sound.PlaySFXSelect();
                        }
                    }
                    else if (hit.collider.gameObject.layer == 11)
                    {
                        // The switch is not toggled yet. It flips on release unless the pointer
                        // moves far enough to turn the gesture into a scroll.
                        touchingSwitcher = true;
                        
                    }

                }
                // Touching empty space, drag screen
                else
                {
                    // Scrolling works from the change in y since the last frame, so the start y is
                    // stored here.
                    draggingScreen = true;
                    lastYTouch = Input.mousePosition.y;
                }
            }
            // If dragging in progress
            else if (Input.GetMouseButton(0))
            {
                if (draggingScreen)
                {
                    // Converts pixel movement to world units. The visible height is 2 *
                    // orthographicSize. With size 4.15, a 1000 px tall screen and a 100 px move,
                    // the speed is 8.3 * 0.1 = 0.83 units for that frame.
                    draggingScreenSpeed = GetComponent<Camera>().orthographicSize * 2 * ((Input.mousePosition.y - lastYTouch) / Screen.height);
                    lastYTouch = Input.mousePosition.y;

                }
                else if (draggingWire)
                {
                    Vector3 destinationPoint = Vector3.zero;
                    Connector destinationConnector = startConnector;
                    // On held frames the result is ignored. The call is made for its side effects:
                    // redrawing the line, the snap circles and the drag marker.
                    WireDestinationOK(ref destinationPoint, ref destinationConnector);
                }
                else if (touchingSwitcher)
                {
                    // A move of more than 2% of the screen height, for example 20 px on a 1000 px
                    // screen, turns a switch tap into a screen drag.
                    if (Vector3.Distance(touchStartPosition, Input.mousePosition) > Screen.height*0.02f)
                    {
                        touchingSwitcher = false;
                        draggingScreen = true;
                        lastYTouch = Input.mousePosition.y;
                    }
                }
            }
            // If mouse lifted
            else if (Input.GetMouseButtonUp(0))
            {
                if (draggingWire)
                {
                    Vector3 destinationPoint = Vector3.zero;
                    Connector destinationConnector = startConnector;
                    // The destination is checked once more at the release position. Only a valid
                    // target gets the connection saved. Otherwise the line is dropped and the
                    // start connector's plugged look is cleared.
                    if (WireDestinationOK(ref destinationPoint, ref destinationConnector))
                    {
                        lineManager.SaveConnection(startConnector, destinationConnector, false);
                        helpOverlay.NoSnapCircle();
                        lastSnapConnector = null;
                        sound.PlaySFXPlugin2();
                    }
                    // If wiring was aborted, drop line
                    else
                    {
                        startConnector.SetPluggedMaterial(false);
                        lineManager.DropLine();
                    }
                    helpOverlay.HideDragPositionMarker();
                    game.EndDrawWire();
                }
                else if (touchingStopButton || touchingRevertButton)
                {
                    // The raycast is repeated on the button layer only, so a dialog opens only if
                    // the release is still over a button. The tint is cleared either way.
                    RaycastHit hit = new RaycastHit();
                    Ray ray = GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
                    if (Physics.Raycast(ray, out hit, 99, 1 << 9))
                    {
                        if (hit.collider.name == "StopButton")
                        {
                            gui.ShowExitLevelDialog();
                            // Setting GUI here stops Update from handling input while the dialog
                            // is open. GUI.RightButtonHandler's default case or RevertLevel sets
                            // it back to PLAYING.
                            gameState = GameState.GUI;
                        }
                        else if (hit.collider.name == "RevertButton")
                        {
                            gameState = GameState.GUI;
                            gui.ShowRevertLevelDialog();
                        }
                    }
                    lastButtonMaterial.color = Color.black;
                }
                else if (touchingSwitcher)
                {
                    RaycastHit hit = new RaycastHit();
                    Ray ray = GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
                    if (Physics.Raycast(ray, out hit, 99, 1 << 11))
                    {
                        // Comp.Switch lives on the hit collider's parent. Its result picks which
                        // way the arrows point.
                        bool active = hit.collider.transform.parent.GetComponent<Comp>().Switch();
                        helpOverlay.ShowSnapCircles(hit.collider.transform.position);
                        helpOverlay.ShowSwitchArrows(hit.collider.transform.position, active);
                        sound.PlaySFXSwitch();
                    }
                }
                // Every gesture flag is cleared on release, whatever branch ran above.
                draggingWire = false;
                draggingScreen = false;
                touchingRevertButton = false;
                touchingStopButton = false;
                touchingSwitcher = false;

            }

            // Camera should snap to levelpos if no drag is done
            else if(Mathf.Abs(draggingScreenSpeed) < 0.01f)
            {
                //fget the upper pos
                float nearestTopPos = Mathf.Round((transform.position.y + 0.075f) / stepSize) * stepSize - 0.075f;
                float t = 0.35f;
                // A slow drift past 35% of a step downward, or 23% of a step upward, moves the
                // target on to the next grid position. With the target at -0.075 and y = -1.0,
                // -0.075 - 0.735 is greater than -1.0, so a small positive speed retargets to
                // -2.175.
                if (nearestTopPos - t*stepSize > transform.position.y && draggingScreenSpeed > 0)
                {
                    Debug.Log("Jump 1 " + Time.time+"    "+ draggingScreenSpeed);
                    nearestTopPos -= stepSize;
                    draggingScreenSpeed = 0;
                } else if (nearestTopPos + 0.23f * stepSize < transform.position.y && draggingScreenSpeed < 0)
                {
                    Debug.Log("Jump 2 " + Time.time + "    " + draggingScreenSpeed);
                    nearestTopPos += stepSize;
                    draggingScreenSpeed = 0;
                } else
                {
                    draggingScreenSpeed = 0;
                }
                draggingScreenSpeed = 0;
                // The target is clamped to the level bounds. The camera then moves a fraction
                // deltaTime*10 of the way there each frame, which is about 17% at 60 fps, so it
                // eases in rather than jumping.
                nearestTopPos = Mathf.Clamp(nearestTopPos, levelBottom, levelTop);
                float easeOut = 10;
                transform.position = (1 - (Time.deltaTime * easeOut)) * transform.position + (Time.deltaTime * easeOut) * new Vector3(transform.position.x, nearestTopPos, transform.position.z);
            }

        }
        // Ease out of start
        else if (gameState == GameState.WIN)
        {
            // Eases toward the position chosen in Win by a fraction deltaTime*6 per frame.
            transform.position = (1 - (Time.deltaTime * 6)) * transform.position + (Time.deltaTime * 6) * targetWinCameraPosition;
        }

        // The scroll step is applied only if the resulting y stays within [levelBottom, levelTop].
        // Otherwise the camera holds its position for this frame.
        if ((transform.position.y - draggingScreenSpeed > levelTop) || (transform.position.y - draggingScreenSpeed < levelBottom))
        {
        }
        else
        {
            transform.position -= Vector3.up * draggingScreenSpeed;
        }
        // Frame-rate dependent decay: at 60 fps the speed keeps about 83% per frame, so a flick
        // fades out within a fraction of a second.
        draggingScreenSpeed *= 1 - (Time.deltaTime * 10);
        // Update rear wall
        backgroundRenderer.sharedMaterial.SetTextureOffset("_MainTex", new Vector2(0, transform.position.y * 0.09f * backgroundTextureYScale));
    }

    /// <summary>
    /// Finds where the wire being dragged would end and draws the line there. It returns true only
    /// when the pointer is on a connector that can accept it, and in that case it fills
    /// destinationConnector and destinationPoint. Otherwise destinationPoint follows the pointer at
    /// the clamped height.
    /// </summary>
    private bool WireDestinationOK(ref Vector3 destinationPoint, ref Connector destinationConnector)
    {
        // Clear last point connector material
        if (lastSnapConnector != null && lastSnapConnector != startConnector)
        {
            lastSnapConnector.SetPluggedMaterial(false);
        }
        // New destination raycast
        Ray ray = GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
        // The wire's reach is limited to 6.5 units above or below the start connector. With the
        // start at y = 0 and the pointer ray at y = -8, the difference is 8, so the ray and the
        // line end are moved to y = -6.5.
        float heightDifference = startConnector.transform.position.y - ray.origin.y;
        float viewSize = 6.5f;
        float lineY = ray.origin.y;
        if (heightDifference > viewSize)
        {
            lineY = startConnector.transform.position.y - viewSize;
            ray.origin = new Vector3(ray.origin.x, lineY, ray.origin.z);
        }
        else if (heightDifference < -viewSize)
        {
            lineY = startConnector.transform.position.y + viewSize;
            ray.origin = new Vector3(ray.origin.x, lineY, ray.origin.z);
        }
        // Check snapping
        RaycastHit hit = new RaycastHit();
        // Only layer 8 is tested here, which is the layer the press handler treats as connectors.
        if (Physics.Raycast(ray, out hit, 99, 1 << 8))
        {
            destinationConnector = hit.collider.GetComponent<Connector>();
            // A connection is valid only if the target is free, has the same type, is on the
            // opposite input/output side and belongs to another component.
            if (destinationConnector.isFree &&
                startConnector.type == destinationConnector.type &&
                startConnector.isInput != destinationConnector.isInput &&
                startConnector.parentComponent != destinationConnector.parentComponent)
            {
                // Snapping is valid
                destinationPoint = hit.collider.transform.position;

                // The snap sound plays only when the target changes, not on every held frame over
                // the same connector.
                if (destinationConnector != lastSnapConnector)
                {
                    if (!levelImageEnabled)
                    {
                        helpOverlay.ShowSnapCircles(destinationConnector);
                    }
                    sound.PlaySFXSnap();
                    lastSnapConnector = destinationConnector;
                }
                
                helpOverlay.ShowSnapCircles(destinationConnector);
                helpOverlay.HideDragPositionMarker();
                lastSnapConnector = destinationConnector;
                // The plugged look is set after the reset at the top of the method, so a held
                // connector keeps it.
                destinationConnector.SetPluggedMaterial(true);
                lineManager.DrawLine(destinationPoint, startConnector.isInput);
                return true;
            }
            // Not valid destination
            // Stop snapping here
            destinationPoint = GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition) + Vector3.forward;
            destinationPoint.y = lineY;
            helpOverlay.NoSnapCircle();
            helpOverlay.ShowDragPositionMarker(destinationPoint);
            lineManager.DrawLine(destinationPoint, startConnector.isInput);
            // Clearing lastSnapConnector makes re-entering the same connector count as a new snap,
            // so the sound plays again.
            lastSnapConnector = null;
            return false;
        }
        // Touching no connnector
        destinationPoint = GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition) + Vector3.forward;
        destinationPoint.y = lineY;
        helpOverlay.NoSnapCircle();
        helpOverlay.ShowDragPositionMarker(destinationPoint);
        lineManager.DrawLine(destinationPoint, startConnector.isInput);
        lastSnapConnector = null;
        return false;
    }

    public void CameraShake(float v)
    {
        // Each axis gets an offset of up to ±0.1*v, so v = 2 gives up to ±0.2. x and z are reset
        // to 0 and -10 first, so shakes do not accumulate.
        Vector3 shake = new Vector3(Random.Range(-0.1f,0.1f), Random.Range(-0.1f, 0.1f), 0)*v;
        transform.position = new Vector3(0, transform.position.y, -10)+shake;
    }

    public void Win()
    {
        // The win target is 2.5 component sizes below the bottom bound. The last level uses a
        // fixed y instead.
        targetWinCameraPosition = new Vector3(transform.position.x, (levelBottom - Game.COMPONENT_SIZE*2.5f), transform.position.z);
        if (game.GetLevel() == Levels.MAX_LEVEL)
        {
            targetWinCameraPosition.y = -25.09f;
        }
        gameState = GameState.WIN;
    }

    public void RevertLevel()
    {
        // Only connected output connectors that are not hardwired are visited, so each wire is
        // undone once, from its output side. Both ends are freed and refreshed the same way as in
        // the press handler.
        Connector[] allConnectors = game.GetAllConnectors();
        for (int i = 0; i < allConnectors.Length; i++)
        {
            if (!allConnectors[i].isInput && !allConnectors[i].isFree && !allConnectors[i].hardwired)
            {
                allConnectors[i].isFree = true;
                allConnectors[i].otherConnector.isFree = true;
                bool otherConnectorIsActive = allConnectors[i].otherConnector.isActive;
                bool connectorIsActive = allConnectors[i].isActive;
                // Input other connector from this connector
                allConnectors[i].UpdateInputs(false, otherConnectorIsActive, otherConnectorIsActive, true);
                // input from starting connector
                allConnectors[i].otherConnector.UpdateInputs(false, connectorIsActive, connectorIsActive, true);
                helpOverlay.ShowSnapCircles(allConnectors[i]);
                helpOverlay.ShowSnapCircles(allConnectors[i].otherConnector);
            }
        }
        // The line visuals are removed after the connector state is reset. The game then reverts
        // its own state, and input resumes.
        lineManager.DropAllLines(false);
        game.RevertLevel();
        gameState = GameState.PLAYING;
    }
    public void CloseGUI()
    {
        // Used by GUI when a dialog is dismissed. It resumes input handling in Update.
        gameState = GameState.PLAYING;
    }

    public void OpenGUI()
    {
        // Used by GUI for dialogs it opens on its own. Update stops handling input until CloseGUI
        // runs.
        gameState = GameState.GUI;
    }

    public void ExitLevel()
    {
        game.ExitLevel();
    }
}
