/*
 * Drives the main menu as a player would: from the splash through page swipes, level buttons,
 * donation and unlock purchases, the loudspeaker switch and its hold cheat, and Escape. The menu
 * page is read as MainMenu's x, where an on-screen swipe from x 600 to 100 moves 6 units on and
 * the reverse 6 units back. Level buttons are read through the TextMesh under the object named by
 * the level number. In these tests the store answers unpaid or declined unless
 * TestStore.ApproveNextPurchase is called first.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static Play;

public class MenuTests
{
    static float MenuX => Find<MainMenu>().transform.position.x;
    static string Label(int level) => Named("" + level).GetComponentInChildren<TextMesh>().text;

    [Fact]
    public void TheSplashFadesIntoTheMenuWithItsTitlePage()
    {
        PlayerPrefs.UseFile(null);
        PlayerPrefs.DeleteAll();
        Player.Boot();
        // With emptied prefs, the Loader screen shows at 1 s and the menu by 3 s with only level 1
        // open.
        Assert.Contains("screen of Loader", Run("wait 1", "show"));
        string menu = Run("wait 2", "show");
        Assert.Contains("screen of MainMenu", menu);
        Assert.Contains("text \"Play\"", menu);
        Assert.Contains("text \"Info\"", menu);
        Assert.False(Find<Aux>().bsidesLogo.activeSelf);
        Assert.Equal(1, Settings.GetMaxLevel());
    }

    [Fact]
    public void SwipesTurnThePagesAndPlayOpensTheFirstSetWithTheNoticeOnce()
    {
        Boot();
        Tap(Named("Slider").transform);
        Run("wait 1");
        // Tapping Slider turns to x 6 and, the first time only, shows the free-levels notice.
        Assert.Equal(6, MenuX);
        Assert.Contains("Levels 1 to 40 are free", Run("show"));
        Run("press MessageOK");
        Assert.False(Named("MessageCanvas") != null);
        // A swipe from 600 to 100 goes on to 12, two swipes back reach 0, and one more reaches the
        // help page at -6.
        Run("drag 600 640 100 640", "wait 1");
        Assert.Equal(12, MenuX);
        Run("drag 100 640 600 640", "drag 100 640 600 640", "wait 1");
        Assert.Equal(0, MenuX);
        Run("drag 100 640 600 640", "wait 1");
        Assert.Equal(-6, MenuX);
        Assert.Contains("A component lights up", Run("show"));
        Run("drag 600 640 100 640", "wait 1");
        // Back at 0, a new Slider tap returns to x 6 without the notice, which was closed once
        // already.
        Tap(Named("Slider").transform);
        Run("wait 1");
        Assert.Equal(6, MenuX);
        Assert.Null(Named("MessageCanvas"));
    }

    [Fact]
    public void LevelButtonsShowProgressWithThePurchaseButtonAtExactly41()
    {
        Boot(12);
        // After Boot(12), button 12 shows its number, 13 a dot and 41 the locked label, and the
        // number button's layer is 12.
        Assert.Equal("12", Label(12));
        Assert.Equal(12, Named("12").layer);
        Assert.Equal("·", Label(13));
        Assert.Equal("locked", Label(41));

        Boot(41);
        // Once 41 is reached it becomes the purchase button ($) on layer 13, while 40 shows its
        // number and 42 stays locked.
        Assert.Equal("$", Label(41));
        Assert.Equal(13, Named("41").layer);
        Assert.Equal("40", Label(40));
        Assert.Equal("locked", Label(42));
    }

    [Fact]
    public void HeartDonationAsksTheStoreWhichAnswersUnpaid()
    {
        Boot();
        Tap(Named("heartPlane").transform);
        Assert.Contains("Support us with a small donation?", Run("show"));
        // The store answers unpaid and the OK button goes. Four seconds later the dialog closes
        // with no donation recorded, and DonationAbort later closes it at once.
        string answer = Run("press DonationOK", "show");
        Assert.Contains("store: purchase of donate asked", answer);
        Assert.Contains("The payment did not go through.", answer);
        Assert.DoesNotContain("button DonationOK", answer);
        Run("wait 4");
        Assert.Null(Named("DonationCanvas"));
        Assert.False(Settings.GetDonationOK());

        Tap(Named("heartPlane").transform);
        Run("press DonationAbort");
        Assert.Null(Named("DonationCanvas"));
    }

    [Fact]
    public void UnlockIsDeclinedByTheStoreAndOnlyAnApprovedPurchaseUnlocks()
    {
        Boot(41);
        Tap(Named("Slider").transform);
        // Two swipes on from x 6 bring button 41 within reach of the tap.
        Run("drag 600 640 100 640", "drag 600 640 100 640", "wait 1");
        Tap(Named("41").transform);
        Assert.Contains("Unlock levels 41 to 100?", Run("show"));
        // Without approval the store declines, and the dialog closes after 4 s with nothing
        // changed.
        string declined = Run("press DonationOK", "show");
        Assert.Contains("Purchase failed. Reason: PaymentDeclined", declined);
        Run("wait 4");
        Assert.Null(Named("DonationCanvas"));
        Assert.Equal("$", Label(41));
        Assert.False(Settings.GetUnlockAllLevels());

        // The approved purchase unlocks all levels, so 41 turns into a number and 42 into a dot.
        TestStore.ApproveNextPurchase();
        Tap(Named("41").transform);
        Assert.Contains("Thank you very much!", Run("press DonationOK", "show"));
        Run("wait 4");
        Assert.True(Settings.GetUnlockAllLevels());
        Assert.Equal("41", Label(41));
        Assert.Equal("·", Label(42));
    }

    [Fact]
    public void OnIPhoneTheNoticeOffersARestoreThatFindsNothing()
    {
        // On an iPhone the notice offers a restore button. Restoring with nothing bought closes
        // both dialogs and unlocks nothing, and finally clears the variable for later tests.
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", "IPhonePlayer");
        try
        {
            Boot();
            Tap(Named("Slider").transform);
            Run("wait 1");
            Assert.Contains("button RestoreButton \"Already purchased\"", Run("show"));
            Run("press RestoreButton");
            Assert.Null(Named("FreeOrPurchaseCanvas"));
            Assert.Null(Named("DonationCanvas"));
            Assert.False(Settings.GetUnlockAllLevels());
            Assert.Equal(1, Settings.GetMaxLevel());
        }
        finally
        {
            Environment.SetEnvironmentVariable("UNITY_PLATFORM", null);
        }
    }

    [Fact]
    public void LoudspeakerTurnsEffectsOffAndOnAndIsRememberedBetweenRuns()
    {
        Boot();
        Tap(Named("loudspeakerPlane").transform);
        Assert.False(Settings.GetSFXOn());
        // Player.Boot restarts the game on the same prefs, so after the 3 s splash effects are
        // still off. The next tap turns them on and plays the select sound.
        Player.Boot();
        Run("wait 3");
        Assert.False(Settings.GetSFXOn());
        Assert.Contains("sound: select", Tap(Named("loudspeakerPlane").transform));
        Assert.True(Settings.GetSFXOn());
    }

    [Fact]
    public void FiveLongHoldsOnTheLoudspeakerUnlockUpTo41AndAShortTouchStartsOver()
    {
        Boot();
        // Each 1.6 s hold on the loudspeaker counts toward the cheat. The tap after four holds
        // restarts the count, so only the fifth hold of the second series unlocks.
        string hold = "hold " + At(Named("loudspeakerPlane").transform) + " 1.6";
        for (int i = 0; i < 4; i++) Run(hold);
        Tap(Named("loudspeakerPlane").transform);
        for (int i = 0; i < 4; i++) Run(hold);
        Assert.Equal(1, Settings.GetMaxLevel());
        Assert.Contains("sound: unlock", Run(hold));
        Run("wait 1");
        // One second after the unlock sound the maximum is 41 and button 41 shows the purchase
        // mark.
        Assert.Equal(41, Settings.GetMaxLevel());
        Assert.Equal("$", Label(41));
    }

    [Fact]
    public void AfterALoudspeakerTapLongHoldsElsewhereDoNotCountTowardTheCheat()
    {
        Boot();
        Tap(Named("loudspeakerPlane").transform);
        // Holds at (360, 200), away from the loudspeaker, unlock nothing, and the earlier tap
        // leaves effects off.
        for (int i = 0; i < 5; i++) Run("hold 360 200 1.6");
        Run("wait 1");
        Assert.Equal(1, Settings.GetMaxLevel());
        Assert.False(Settings.GetSFXOn());
    }

    [Fact]
    public void EscapeInTheMenuQuits()
    {
        Boot();
        Run("key Escape");
        Assert.True(Engine.QuitRequested);
    }
}
