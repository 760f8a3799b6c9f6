/*
 * Drives the level-select menu: a camera the player swipes sideways between sets of 20 level
 * buttons and downward to start shuffle mode, plus sound, donation and unlock dialogs. Start reads
 * the saved progress from Settings, builds the buttons and places the corner buttons. Update then
 * handles touches only while state is STANDARD; every dialog moves state away from STANDARD, so
 * touches are ignored until a close method sets it back. Flags set on press are checked again on
 * release, so a target acts only if the finger lifts over the same kind of target it went down on.
 * Purchase and donation results come back through public callbacks that show a message and restore
 * the menu after four seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class MainMenu : MonoBehaviour {

  public TextMesh textPlay;
  public TextMesh textInfo;
  public Transform textShuffle;
  public Transform backgroundTransform;
  public Transform[] backgroundSetTransform;
  public Transform[] backgroundShadowTransform;
  public GameObject playPrefab;
  public GameObject playInactivePrefab;
  public GameObject playLockedPrefab;
  public AudioClip sfxSelect;
  public AudioClip sfxSwipe;
  /// <summary>
  /// Once a gesture moves more than 2% of the screen vertically, this stays set for the rest of the
  /// gesture and blocks the horizontal branch; draggingScreenHorizontally blocks the vertical
  /// branch the same way.
  /// </summary>
  private bool draggingScreenVertically;
  private bool draggingScreenHorizontally;
  /// <summary>
  /// Both are reset on each press: the start position feeds the 2% thresholds, and the last
  /// position is the previous frame's, so each frame moves only by the new delta.
  /// </summary>
  private Vector3 startTouchPosition;
  private Vector3 lastTouchPosition;
  /// <summary>
  /// World units the camera moved this frame; its sign sets draggingLeft.
  /// </summary>
  private float draggingScreenSpeed;
  /// <summary>
  /// The x the camera eases to while no finger is down; after a swipe it is a multiple of
  /// screenXDistance clamped to [-12, 30].
  /// </summary>
  private float targetXScreen;
  /// <summary>
  /// True when the last nonzero drag delta was negative (finger moving left or down); release uses
  /// it to snap onto the next screen in that direction.
  /// </summary>
  private bool draggingLeft;
  private bool buttonTouched;
  private bool loudspeakerTouched;
  private bool heartTouched;
  private Aux aux;
  public Material standardLevelButtonMaterial;
  public Canvas infoCanvas;
  public Texture2D[] loudspeakerTextures;
  /// <summary>
  /// First child renderer of the pressed level button: it turns cyan on press and gets
  /// standardLevelButtonMaterial back on release or on drag.
  /// </summary>
  private Renderer lastLevelButtonRenderer;
  public Renderer loudspeakerButtonRenderer;
  public Renderer heartButtonRenderer;
  public GameObject messageCanvasObject;
  public GameObject donationCanvasObject;
  public GameObject freeorPurchaseCanvasObject;
  public Text freeorPurchaseText;
  public Text freeorPurchaseTextOK;
  public Text freeorPurchaseTextAlreadyPurchased;
  public Text donationText;
  public Text donationButtonAbortText;
  public Text donationButtonOkText;
  public Text messageText;
  public Text[] uiText;
  public Cheats cheats;
  /// <summary>
  /// True once the max level is above 80; without it the shuffle entry is hidden and vertical
  /// swipes are ignored.
  /// </summary>
  private bool shuffleUnlocked;
  /// <summary>
  /// Makes the heart pulse every frame; set in Start and cleared whenever a message opens on the
  /// donation canvas.
  /// </summary>
  private bool donateButtonGlow;
  /// <summary>
  /// Once true, reaching x 6 no longer opens the free-levels message.
  /// </summary>
  private bool freeDialogShown;
  private bool sliderTouched;
  /// <summary>
  /// Indexed by level - 1 and rebuilt by UpdateLevelButtons.
  /// </summary>
  private GameObject[] levelButtonObject;
  private State state = State.STANDARD;
  /// <summary>
  /// 6 world units between level-set screens; with screenNum 5 the rightmost screen sits at x 30.
  /// </summary>
  private float screenXDistance = 6f;
  private float screenYDistance = 10f;
  private int screenNum = 5;
  private int currentScreen = 1;
  /// <summary>
  /// The camera rests at y 100; 90 is the shuffle screen, and easing below 91 starts shuffle.
  /// </summary>
  private float targetYScreen = 100f;
  private Vector3 backgroundTargetScale = Vector3.one;
  private Quaternion backgroundTargetRotation = Quaternion.Euler(0f, 180f, 0f);
  private bool sfxOn = true;

  private enum State {
    WAIT_FOR_LOAD,
    STANDARD,
    RUNNING_LEVEL,
    MESSAGE,
    DONATION,
    PURCHASE,
    THANK_YOU
  }

  /// <summary>
  /// With a Loader object present, takes its Aux and waits in WAIT_FOR_LOAD until LoadFinished. If
  /// Aux reports a set to show, the target moves to it: newSet 0 gives targetXScreen 6, newSet 2
  /// gives 18. Settings.Init must run before the Settings getters below, because they read the
  /// values it caches.
  /// </summary>
  void Start() {
    GameObject loader = GameObject.Find("Loader");
    if(loader != null) {
      aux = loader.GetComponent<Aux>();
      state = State.WAIT_FOR_LOAD;
      int newSet = aux.GetShowNewSet();
      if(newSet != -1) {
        targetXScreen = (newSet + 1) * screenXDistance;
      }
    }

    Settings.Init();
    int maxLevel = Settings.GetMaxLevel();
    // Shuffle needs a max level above 80; while it is locked its button's parent is hidden and the
    // play button moves down 0.9 units.
    shuffleUnlocked = maxLevel > 80;

    if(!shuffleUnlocked) {
      textShuffle.parent.gameObject.SetActive(false);
      textPlay.transform.parent.position -= Vector3.up * 0.9f;
    }

    UpdateLevelButtons();

    textPlay.text = Language.GetText(0);
    textInfo.text = Language.GetText(1);

    uiText[0].text = Language.GetText(20);
    uiText[1].text = Language.GetText(21);
    uiText[2].text = Language.GetText(22);
    uiText[3].text = Language.GetText(23);

    // The saved sound flag picks the loudspeaker texture: index 0 for on and 1 for off, the same
    // pairing the release handler switches between.
    sfxOn = Settings.GetSFXOn();
    if(sfxOn) {
      loudspeakerButtonRenderer.material.SetTexture("_MainTex", loudspeakerTextures[0]);
    } else {
      loudspeakerButtonRenderer.material.SetTexture("_MainTex", loudspeakerTextures[1]);
    }

    //place the corner buttons according to the screen aspect
    float cornerX = -0.45f + GetComponent<Camera>().aspect * 4f;
    // Example: aspect 1.5 gives cornerX -0.45 + 6 = 5.55, so the loudspeaker sits at x 5.55 and
    // the heart mirrors it at -5.55; y and z are kept.
    Vector3 loudspeakerPos = loudspeakerButtonRenderer.transform.position;
    loudspeakerButtonRenderer.transform.position = new Vector3(cornerX, loudspeakerPos.y, loudspeakerPos.z);
    Vector3 heartPos = heartButtonRenderer.transform.position;
    heartButtonRenderer.transform.position = new Vector3(-cornerX, heartPos.y, heartPos.z);

    // In the macOS editor, this camera's own listener is enabled only when exactly one
    // AudioListener exists in the scene.
    if(Application.platform == RuntimePlatform.OSXEditor) {
      AudioListener[] listeners = FindObjectsOfType<AudioListener>();
      if(listeners.Length == 1) {
        GetComponent<AudioListener>().enabled = true;
      }
    }

    // The heart pulses for players past level 30 who have not donated.
    donateButtonGlow = Settings.GetMaxLevel() > 30 && !Settings.GetDonationOK();
  }

  /// <summary>
  /// Destroys any earlier buttons and builds 20 per background set in a 5 by 4 grid, numbering
  /// levels from 1 across all sets. Each object is named with its level so a tap can parse the
  /// number back. Called from Start and again by ReloadApp, so unlocks from a purchase appear.
  /// </summary>
  void UpdateLevelButtons() {
    // The free dialog counts as shown when saved so, when all levels are unlocked, or when the max
    // level exceeds 40.
    freeDialogShown = Settings.GetFreeDialogShown() || Settings.GetUnlockAllLevels() || Settings.GetMaxLevel() > 40;

    if(levelButtonObject != null) {
      for(int i = 0; i < levelButtonObject.Length; i++) {
        Destroy(levelButtonObject[i]);
      }
    }

    GameObject button;
    int level = 1;
    float spacing = 0.948f;
    int maxLevel = Settings.GetMaxLevel();
    bool unlockAll = Settings.GetUnlockAllLevels();

    levelButtonObject = new GameObject[20 * backgroundSetTransform.Length];

    for(int set = 0; set < backgroundSetTransform.Length; set++) {
      for(int row = 0; row < 5; row++) {
        for(int column = 0; column < 4; column++) {
          // Level 41 gate. With nothing unlocked and max level exactly 41, level 41 becomes a "$"
          // button on layer 13, which a tap turns into the purchase dialog, and the levels after
          // it fall through to the locked prefab. With max level 40 or less, every level from 41
          // up is locked. Once all levels are unlocked or the max passes 41, the usual split
          // applies: levels up to the max are playable, the rest inactive.
          if(level == 41 && !unlockAll && maxLevel == 41) {
            button = Instantiate<GameObject>(playPrefab);
            button.GetComponentInChildren<TextMesh>().text = "$";
            button.layer = 13;
          } else if(level >= 41 && !unlockAll && maxLevel <= 41) {
            button = Instantiate<GameObject>(playLockedPrefab);
          } else if(level <= maxLevel) {
            button = Instantiate<GameObject>(playPrefab);
            button.GetComponentInChildren<TextMesh>().text = "" + level;
          } else {
            button = Instantiate<GameObject>(playInactivePrefab);
          }

          levelButtonObject[level - 1] = button;
          button.transform.parent = backgroundSetTransform[set];
          // x = (1.5 - column) * 0.948 and y = (1.54 - row) * 0.948: column 0 gives x 1.422 and
          // column 3 gives -1.422; row 0 gives y about 1.46 and row 4 about -2.33.
          button.transform.localPosition = new Vector3(4f * spacing - column * spacing - 2.5f * spacing, 5.04f * spacing - row * spacing - 3.5f * spacing, 0.1f);
          button.name = "" + level;
          level++;
        }
      }
    }
  }

  /// <summary>
  /// Ends WAIT_FOR_LOAD so Update accepts input again.
  /// </summary>
  public void LoadFinished() {
    state = State.STANDARD;
  }

  /// <summary>
  /// The press, hold, release and idle branches, the shadow animation and the random scale run only
  /// in STANDARD; the screenshot key and the heart glow run in every state.
  /// </summary>
  void Update() {
    if(state == State.STANDARD) {
      if(Input.GetMouseButtonDown(0)) {
        Ray ray = GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        // A press raycast of up to 99 units marks at most one target: a level button on layer 12
        // or 13, the loudspeaker, the heart or the slider. The press only highlights; the action
        // waits for release.
        if(Physics.Raycast(ray, out hit, 99f)) {
          GameObject hitObject = hit.collider.gameObject;
          if(hitObject.layer == 12 || hitObject.layer == 13) {
            lastLevelButtonRenderer = hit.collider.transform.GetChild(0).GetComponent<Renderer>();
            lastLevelButtonRenderer.material.SetColor("_Color", Color.cyan);
            buttonTouched = true;
          } else if(hitObject.name == "loudspeakerPlane") {
            loudspeakerButtonRenderer.material.SetColor("_Color", new Color(0.8f, 0.8f, 0f, 0f));
            loudspeakerTouched = true;
          } else if(hitObject.name == "heartPlane") {
            heartButtonRenderer.material.SetColor("_Color", new Color(0.8f, 0.8f, 0f, 0f));
            heartTouched = true;
          } else if(hitObject.name == "Slider") {
            sliderTouched = true;
          }
        }
        lastTouchPosition = Input.mousePosition;
        startTouchPosition = Input.mousePosition;
        cheats.StartTouch(loudspeakerTouched);
      } else if(Input.GetMouseButton(0)) {
        // Horizontal wins once the finger is more than 2% of the screen width from the start, and
        // draggingScreenHorizontally keeps it chosen; after a vertical drag has begun, this branch
        // is closed for the gesture.
        if((Mathf.Abs(startTouchPosition.x - Input.mousePosition.x) > Screen.width * 0.02f || draggingScreenHorizontally)
            && !draggingScreenVertically) {
          //horizontal swipe between level sets
          draggingScreenSpeed = 2f * GetComponent<Camera>().orthographicSize * GetComponent<Camera>().aspect * (Input.mousePosition.x - lastTouchPosition.x) / Screen.width;
          // The pixel delta becomes world units through the visible width 2 * orthographicSize *
          // aspect over Screen.width. For example, size 5, aspect 1.5 and a 1500 px screen give
          // 0.01 units per pixel, so a 40 px move shifts the camera 0.4 units, opposite to the
          // finger.
          if(draggingScreenSpeed < 0f) {
            draggingLeft = true;
          } else if(draggingScreenSpeed > 0f) {
            draggingLeft = false;
          }
          lastTouchPosition = Input.mousePosition;

          float minX = -(screenXDistance * 2f);
          // A step that would take x outside [-12, 30.6] is dropped whole for this frame; the
          // extra 0.1 screen lets the drag pass the last set slightly before release clamps to 30.
          if(transform.position.x - draggingScreenSpeed > screenXDistance * (screenNum + 0.1f) || transform.position.x - draggingScreenSpeed < minX) {
            draggingScreenSpeed = 0f;
          } else {
            transform.position -= Vector3.right * draggingScreenSpeed;
          }

          // The press highlight is removed once dragging starts, but the touched flag stays set
          // until release.
          ResetTouchedButtonWhileDragging();

          if(!draggingScreenHorizontally) {
            draggingScreenHorizontally = true;
          }
        } else if((Mathf.Abs(startTouchPosition.y - Input.mousePosition.y) > Screen.height * 0.02f || draggingScreenVertically)
            && !draggingScreenHorizontally && shuffleUnlocked) {
          //vertical swipe towards shuffle
          draggingScreenSpeed = 2f * GetComponent<Camera>().orthographicSize * GetComponent<Camera>().aspect * (Input.mousePosition.y - lastTouchPosition.y) / Screen.width;
          // Same conversion applied to the y delta; this branch needs shuffle unlocked and no
          // horizontal drag in this gesture.
          if(draggingScreenSpeed < 0f) {
            draggingLeft = true;
          } else if(draggingScreenSpeed > 0f) {
            draggingLeft = false;
          }
          lastTouchPosition = Input.mousePosition;

          // The camera's y is kept between 90 and 100; a step past either end is dropped for that
          // frame.
          if(transform.position.y - draggingScreenSpeed > 100f || transform.position.y - draggingScreenSpeed < 90f) {
            draggingScreenSpeed = 0f;
          } else {
            transform.position -= Vector3.up * draggingScreenSpeed;
          }

          ResetTouchedButtonWhileDragging();

          if(!draggingScreenVertically) {
            draggingScreenVertically = true;
          }
        }
      } else if(Input.GetMouseButtonUp(0)) {
        // A release after a horizontal drag snaps to a screen, pushed one screen in the drag
        // direction. For example, released at x 8 with the finger last moving left, Round(8 / 6) *
        // 6 = 6 lies behind, so the target becomes 12; with the finger moving right, 6 stays. The
        // clamp then keeps the target in [-12, 30].
        if(draggingScreenHorizontally) {
          targetXScreen = Mathf.Round(transform.position.x / screenXDistance) * screenXDistance;
          if(targetXScreen < transform.position.x && draggingLeft) {
            targetXScreen += screenXDistance;
          } else if(targetXScreen > transform.position.x && !draggingLeft) {
            targetXScreen -= screenXDistance;
          }
          float minX = -screenXDistance * 2f;
          targetXScreen = Mathf.Clamp(targetXScreen, minX, screenXDistance * screenNum);
          draggingScreenSpeed = 0f;
          draggingScreenHorizontally = false;
          if(sfxOn) {
            GetComponent<AudioSource>().PlayOneShot(sfxSwipe);
          }
        } else if(draggingScreenVertically) {
          // Same snap on y with 10-unit screens and a clamp to [90, 100], so a release settles on
          // either the main screen at 100 or the shuffle screen at 90.
          targetYScreen = Mathf.Round(transform.position.y / screenYDistance) * screenYDistance;
          if(targetYScreen < transform.position.y && draggingLeft) {
            targetYScreen += screenYDistance;
          } else if(targetYScreen > transform.position.y && !draggingLeft) {
            targetYScreen -= screenYDistance;
          }
          targetYScreen = Mathf.Clamp(targetYScreen, 90f, 100f);
          draggingScreenSpeed = 0f;
          draggingScreenVertically = false;
          if(sfxOn) {
            GetComponent<AudioSource>().PlayOneShot(sfxSwipe);
          }
        } else if(buttonTouched || loudspeakerTouched || heartTouched || sliderTouched) {
          Ray ray = GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
          RaycastHit hit;
          if(Physics.Raycast(ray, out hit, 99f)) {
            GameObject hitObject = hit.collider.gameObject;
            if(hitObject.layer == 12 && buttonTouched) {
              int level;
              // The collider's name is the level number set in UpdateLevelButtons; RUNNING_LEVEL
              // stops menu input while Aux loads the level.
              int.TryParse(hit.collider.name, out level);
              state = State.RUNNING_LEVEL;
              if(sfxOn) {
                GetComponent<AudioSource>().PlayOneShot(sfxSelect);
              }
              StartCoroutine(aux.LoadLevel(level));
            } else if(hitObject.layer == 13 && buttonTouched) {
              ShowPurchaseDialog();
            } else if(hitObject.name == "loudspeakerPlane" && loudspeakerTouched) {
              if(sfxOn) {
                loudspeakerButtonRenderer.material.SetTexture("_MainTex", loudspeakerTextures[1]);
                sfxOn = false;
                Settings.SetSFXOn(false);
              } else {
                loudspeakerButtonRenderer.material.SetTexture("_MainTex", loudspeakerTextures[0]);
                Settings.SetSFXOn(true);
                sfxOn = true;
                GetComponent<AudioSource>().PlayOneShot(sfxSelect);
              }
            } else if(hitObject.name == "heartPlane" && heartTouched) {
              ShowDonationDialog();
            } else if(hitObject.name == "Slider" && sliderTouched) {
              if(sfxOn) {
                GetComponent<AudioSource>().PlayOneShot(sfxSwipe);
              }
              // The slider sends the camera to the screen at x 6.
              targetXScreen = 6f;
            }
          }

          // Highlights are cleared whether or not an action ran.
          if(buttonTouched) {
            lastLevelButtonRenderer.material = standardLevelButtonMaterial;
          }
          if(loudspeakerTouched) {
            loudspeakerButtonRenderer.material.SetColor("_Color", new Color(0f, 0f, 0f, 0f));
          }
          if(heartTouched) {
            heartButtonRenderer.material.SetColor("_Color", new Color(0f, 0f, 0f, 0f));
          }
        }
        // Touch flags clear on every release, drags included.
        cheats.EndTouch();
        buttonTouched = false;
        loudspeakerTouched = false;
        heartTouched = false;
        sliderTouched = false;
      } else {
        //move smoothly to the target screen
        int smoothing = 10;
        // While idle, the camera eases toward its targets by the fraction deltaTime * 10 per frame
        // (about 0.17 at 60 fps) and jumps exactly onto the target once within 0.02; that exact
        // landing is what lets the x == 6 test below succeed.
        if(Mathf.Abs(targetXScreen - transform.position.x) > 0.02f) {
          transform.position = (1f - Time.deltaTime * smoothing) * transform.position + Time.deltaTime * smoothing * new Vector3(targetXScreen, transform.position.y, transform.position.z);
        } else {
          transform.position = new Vector3(targetXScreen, transform.position.y, transform.position.z);
        }

        if(Mathf.Abs(targetYScreen - transform.position.y) > 0.02f) {
          transform.position = (1f - Time.deltaTime * smoothing) * transform.position + Time.deltaTime * smoothing * new Vector3(transform.position.x, targetYScreen, transform.position.z);
        } else {
          transform.position = new Vector3(transform.position.x, targetYScreen, transform.position.z);
        }

        // Easing below y 91 on the way to 90 starts shuffle as level 999, or shows the locked
        // message, whose close sets targetYScreen back to 100.
        if(transform.position.y < 91f) {
          if(shuffleUnlocked) {
            state = State.RUNNING_LEVEL;
            StartCoroutine(aux.LoadLevel(999));
          } else {
            ShowShuffleLockedMessage();
          }
        }

        // Arriving exactly at x 6 opens the free-levels message once: the canvas with purchase
        // buttons on iPhone, the plain message elsewhere. Both set freeDialogShown and leave
        // STANDARD.
        if(transform.position.x == 6f && !freeDialogShown) {
          if(Application.platform == RuntimePlatform.IPhonePlayer) {
            ShowFreeOrPurchaseCanvas();
          } else {
            ShowFreeCanvas();
          }
        }
      }

      // shadow = sin(pi/2 * x / 6): x 0 or 12 gives 0 (no turn, scale 1.2 by 1.2); x 6 gives 1 (a
      // 90 degree turn, scale 1.35 by 1.05); x -6 gives -1 (-90 degrees, 1.05 by 1.35).
      for(int i = 0; i < backgroundShadowTransform.Length; i++) {
        float shadow = Mathf.Sin(Mathf.PI / 2f * transform.position.x / screenXDistance);
        backgroundShadowTransform[i].localEulerAngles = new Vector3(0f, 0f, 90f * shadow);
        backgroundShadowTransform[i].localScale = new Vector3(1.2f + 0.15f * shadow, 1.2f - 0.15f * shadow, 1f);
      }

      // A chance of deltaTime * 5 per frame gives about five new random scales in [1, 2] per
      // second.
      if(UnityEngine.Random.value < Time.deltaTime * 5f) {
        backgroundTargetScale = Vector3.one * UnityEngine.Random.Range(1f, 2f);
      }
    }

    // Editor-only screenshot on S, named with the UTC file time so each name differs.
    if(Input.GetKeyDown(KeyCode.S) && Application.platform == RuntimePlatform.OSXEditor) {
      Application.CaptureScreenshot("screenshot" + DateTime.Now.ToFileTimeUtc() + ".png");
    }

    // glow runs from 0.2 to 0.7 and blends the highlight yellow toward black. The else branch
    // keeps the heart black every frame except while it is held.
    if(donateButtonGlow) {
      float glow = Mathf.Abs(Mathf.Sin(Time.time * 5f)) * 0.5f + 0.2f;
      Color glowColor = (1f - glow) * new Color(0.8f, 0.8f, 0f, 0f) + glow * new Color(0f, 0f, 0f, 0f);
      heartButtonRenderer.material.SetColor("_Color", glowColor);
    } else if(!heartTouched) {
      heartButtonRenderer.material.SetColor("_Color", new Color(0f, 0f, 0f, 0f));
    }
  }

  /// <summary>
  /// Clears the highlight of whichever target was pressed; a press sets at most one flag, so the
  /// else chain covers each case.
  /// </summary>
  void ResetTouchedButtonWhileDragging() {
    if(buttonTouched) {
      lastLevelButtonRenderer.material = standardLevelButtonMaterial;
    } else if(loudspeakerTouched) {
      loudspeakerButtonRenderer.material.SetColor("_Color", new Color(0f, 0f, 0f, 0f));
    } else if(heartTouched) {
      heartButtonRenderer.material.SetColor("_Color", new Color(0f, 0f, 0f, 0f));
    }
  }

  public void OpenWebpage() {
    Application.OpenURL("http://www.studio.example");
  }

  public void OpenWebpageTalnotia() {
    Application.OpenURL("market://search?q=pub:Sample Publisher");
  }

  public void ReloadMainMenu() {
  }

  /// <summary>
  /// Reuses the donation canvas with purchase texts; the PURCHASE state is what makes
  /// DonationButtonOk buy instead of donate.
  /// </summary>
  public void ShowPurchaseDialog() {
    donationCanvasObject.SetActive(true);
    donateButtonGlow = false;
    donationText.text = Language.GetText(47);
    donationButtonAbortText.text = Language.GetText(49);
    donationButtonOkText.text = Language.GetText(48);
    donationButtonAbortText.transform.parent.gameObject.SetActive(true);
    donationButtonOkText.transform.parent.gameObject.SetActive(true);
    state = State.PURCHASE;
  }

  /// <summary>
  /// Same canvas with donation texts; DONATION makes the OK button call Donate.
  /// </summary>
  public void ShowDonationDialog() {
    donationCanvasObject.SetActive(true);
    donateButtonGlow = false;
    donationText.text = Language.GetText(38);
    donationButtonAbortText.text = Language.GetText(39);
    donationButtonOkText.text = Language.GetText(40);
    donationButtonAbortText.transform.parent.gameObject.SetActive(true);
    donationButtonOkText.transform.parent.gameObject.SetActive(true);
    state = State.DONATION;
  }

  /// <summary>
  /// An empty message selects text 46; any other message is shown itself. The buttons are hidden,
  /// and 4 s later ReloadApp rebuilds the buttons and closes the dialog. Invoke finds ReloadApp by
  /// its name, so the two must match.
  /// </summary>
  public void OnPurchaseCompleted(string errorMessage) {
    Debug.Log(errorMessage);
    if(errorMessage == "") {
      donationText.text = Language.GetText(46);
    } else {
      donationText.text = errorMessage;
    }
    Invoke("ReloadApp", 4f);
    state = State.THANK_YOU;
    donationCanvasObject.SetActive(true);
    donateButtonGlow = false;
    donationButtonAbortText.transform.parent.gameObject.SetActive(false);
    donationButtonOkText.transform.parent.gameObject.SetActive(false);
  }

  /// <summary>
  /// Shown while a store request runs. Hiding both buttons and setting THANK_YOU keeps Update idle
  /// until a callback arrives.
  /// </summary>
  public void PleaseWaitMessage() {
    donationText.text = Language.GetText(51);
    state = State.THANK_YOU;
    donationCanvasObject.SetActive(true);
    donateButtonGlow = false;
    donationButtonAbortText.transform.parent.gameObject.SetActive(false);
    donationButtonOkText.transform.parent.gameObject.SetActive(false);
  }

  /// <summary>
  /// The text depends on success, and HideDonationDialog runs 4 s later, found by its name through
  /// Invoke.
  /// </summary>
  public void OnDonationCompleted(bool success) {
    if(success) {
      donationText.text = Language.GetText(46);
    } else {
      donationText.text = Language.GetText(45);
    }
    state = State.THANK_YOU;
    donationCanvasObject.SetActive(true);
    donateButtonGlow = false;
    donationButtonAbortText.transform.parent.gameObject.SetActive(false);
    donationButtonOkText.transform.parent.gameObject.SetActive(false);
    Invoke("HideDonationDialog", 4f);
  }

  /// <summary>
  /// The OK button of the donation canvas: the unlock in PURCHASE, the donation in DONATION.
  /// </summary>
  public void DonationButtonOk() {
    if(state == State.PURCHASE) {
      Purchase();
    } else if(state == State.DONATION) {
      FindObjectOfType<InAppPurchase>().Donate();
    }
  }

  /// <summary>
  /// Order matters. Hiding and closing reset the state and canvases first, then PleaseWaitMessage
  /// reopens the donation canvas with the waiting text before the request starts. RestorePurchase
  /// follows the same steps.
  /// </summary>
  public void Purchase() {
    HideDonationDialog();
    CloseFreeOrPurchaseCanvas();
    PleaseWaitMessage();
    FindObjectOfType<InAppPurchase>().Purchase();
  }

  public void RestorePurchase() {
    HideDonationDialog();
    CloseFreeOrPurchaseCanvas();
    PleaseWaitMessage();
    FindObjectOfType<InAppPurchase>().RestorePurchases();
  }

  /// <summary>
  /// Rebuilds the buttons so they match the changed Settings, then returns to STANDARD.
  /// </summary>
  public void ReloadApp() {
    UpdateLevelButtons();
    HideDonationDialog();
  }

  /// <summary>
  /// Also clears buttonTouched so a stale press cannot act.
  /// </summary>
  public void HideDonationDialog() {
    donationCanvasObject.SetActive(false);
    buttonTouched = false;
    state = State.STANDARD;
  }

  /// <summary>
  /// iPhone variant that adds the OK and already-purchased texts.
  /// </summary>
  public void ShowFreeOrPurchaseCanvas() {
    freeorPurchaseCanvasObject.SetActive(true);
    freeDialogShown = true;
    freeorPurchaseText.text = Language.GetText(50);
    freeorPurchaseTextOK.text = Language.GetText(52);
    freeorPurchaseTextAlreadyPurchased.text = Language.GetText(53);
    state = State.MESSAGE;
  }

  public void ShowFreeCanvas() {
    messageCanvasObject.SetActive(true);
    freeDialogShown = true;
    messageText.text = Language.GetText(50);
    state = State.MESSAGE;
  }

  /// <summary>
  /// Goes through HideDonationDialog, so the donation canvas is hidden as well.
  /// </summary>
  public void CloseFreeOrPurchaseCanvas() {
    HideDonationDialog();
    freeorPurchaseCanvasObject.SetActive(false);
    buttonTouched = false;
    state = State.STANDARD;
  }

  public void ShowShuffleLockedMessage() {
    messageCanvasObject.SetActive(true);
    messageText.text = Language.GetText(37);
    state = State.MESSAGE;
  }

  /// <summary>
  /// Setting targetYScreen back to 100 lifts the camera off the shuffle screen; without it, the y
  /// &lt; 91 check would reopen the message on the next frame.
  /// </summary>
  public void CloseMessage() {
    messageCanvasObject.SetActive(false);
    state = State.STANDARD;
    targetYScreen = 100f;
  }
}
