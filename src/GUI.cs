/*
 * Runs one shared dialog canvas, with a text and two buttons, for every prompt. Each Show method
 * fills the three texts from Language ids, activates the canvas and records which dialog is open
 * in guiState. LeftButtonHandler and RightButtonHandler then branch on guiState. Controller's
 * gameState is put into GUI while a dialog is up and set back to PLAYING through CloseGUI. A
 * separate thank-you canvas reports the donation result and hides itself after four seconds.
 */
using UnityEngine;
using UnityEngine.UI;



public class GUI : MonoBehaviour
{
    /// <summary>
    /// Records which prompt the shared canvas shows, so each button handler knows what the press
    /// means.
    /// </summary>
    private enum GUIState
    {
        IDLE,
        REVERT_LEVEL_DIALOG,
        EXIT_LEVEL_DIALOG,
        RATE_DIALOG,
        DONATE_DIALOG,
        DONATE_DIALOG_2,
        THANK_YOU_DIALOG
    };
    private GUIState guiState;

    public Controller controller;
    public GameObject canvasContainer;
    public Text buttonLeftText;
    public Text buttonRightText;
    public Text dialogText;
    public GameObject thankYoucanvasContainer;
    public Text thankYouText;

    public Sound sound;


    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// Does not call controller.OpenGUI. Controller sets its own GUI state before calling this
    /// method and ShowRevertLevelDialog.
    /// </summary>
    public void ShowExitLevelDialog()
    {
        dialogText.text = Language.GetText(2);
        buttonLeftText.text = Language.GetText(3);
        buttonRightText.text = Language.GetText(4);
        canvasContainer.SetActive(true);
        guiState = GUIState.EXIT_LEVEL_DIALOG;
    }

    public void ShowRevertLevelDialog()
    {
        dialogText.text = Language.GetText(5);
        buttonLeftText.text = Language.GetText(6);
        buttonRightText.text = Language.GetText(7);
        canvasContainer.SetActive(true);
        guiState = GUIState.REVERT_LEVEL_DIALOG;
    }

    public void ShowRateDialog()
    {
        dialogText.text = Language.GetText(34);
        buttonLeftText.text = Language.GetText(35);
        buttonRightText.text = Language.GetText(36);
        canvasContainer.SetActive(true);
        guiState = GUIState.RATE_DIALOG;
    }


    public void ShowDonateDialog()
    {
        Debug.Log("Open rate dialog.");
        dialogText.text = Language.GetText(41);
        buttonLeftText.text = Language.GetText(42);
        buttonRightText.text = Language.GetText(43);
        canvasContainer.SetActive(true);
        guiState = GUIState.DONATE_DIALOG;
        // Called from outside Controller, so it blocks play input itself.
        controller.OpenGUI();
    }
    public void ShowDonateDialog2()
    {
        dialogText.text = Language.GetText(38);
        buttonLeftText.text = Language.GetText(39);
        buttonRightText.text = Language.GetText(40);
        canvasContainer.SetActive(true);
        guiState = GUIState.DONATE_DIALOG_2;
        controller.OpenGUI();
    }

    /// <summary>
    /// The left button confirms in the exit and revert dialogs and declines in the donate dialogs.
    /// The select sound and the canvas hide run for every state after the switch.
    /// </summary>
    public void LeftButtonHandler()
    {
        switch (guiState)
        {
            case GUIState.EXIT_LEVEL_DIALOG:
                controller.ExitLevel();
                break;
            case GUIState.REVERT_LEVEL_DIALOG:
                controller.RevertLevel();
                break;
            // Records the rating choice in Settings and opens an external page through
            // Application.OpenURL.
            case GUIState.RATE_DIALOG:
                Debug.Log("Rate game");
                Settings.SetRated(true);
                Application.OpenURL("market://details?id=com.example.aux");
                break;
            case GUIState.DONATE_DIALOG:
                // Declining the first donate prompt is stored in Settings before play resumes.
                Settings.SetDidntLike(true);
                controller.CloseGUI();
                break;
            case GUIState.DONATE_DIALOG_2:
                controller.CloseGUI();
                break;
        }
        sound.PlaySFXSelect();
        canvasContainer.SetActive(false);

    }

    public void RightButtonHandler()
    {
        switch (guiState)
        {
            // The first step is hidden and the second donate prompt is shown in its place.
            case GUIState.DONATE_DIALOG:
                canvasContainer.SetActive(false);
                ShowDonateDialog2();
                break;
            case GUIState.DONATE_DIALOG_2:
                Debug.Log("Donate");
                // The donation is handed to the InAppPurchase instance found in the scene. The
                // outcome comes back later through OnDonationCompleted.
                FindObjectOfType<InAppPurchase>().Donate();
                controller.CloseGUI();
                canvasContainer.SetActive(false);
                break;
            // Any other state, including the exit and revert dialogs, treats the right button as
            // cancel and resumes play.
            default:
                canvasContainer.SetActive(false);
                controller.CloseGUI();
                sound.PlaySFXSelect();
                break;
        }
    }

    /// <summary>
    /// Picks the thank-you text by result, shows its canvas and blocks play input while it is
    /// visible.
    /// </summary>
    public void OnDonationCompleted(bool success)
    {
        if (success)
        {
            thankYouText.text = Language.GetText(44);
        }
        else
        {
            thankYouText.text = Language.GetText(45);
        }
        thankYoucanvasContainer.SetActive(true);
        guiState = GUIState.THANK_YOU_DIALOG;
        controller.OpenGUI();
        // Invoke calls the method by name after 4 seconds, so renaming CloseThankYouDialog breaks
        // the auto-close.
        Invoke("CloseThankYouDialog", 4f);
    }

    void CloseThankYouDialog()
    {
        thankYoucanvasContainer.SetActive(false);
        controller.CloseGUI();
    }
}
