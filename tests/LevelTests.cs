/*
 * Plays levels through the Play helpers. Boot and OpenLevel bring the game to a level, and Drag,
 * Tap and Run drive input and return the text the engine printed meanwhile, such as sound: lines
 * the assertions search. Components are reached through Start, End and Component, connectors
 * through In and Out, and private flags through Field, as the Switcher, Blank and B properties do.
 * Tests that need a known level 2 pass TestLevel to a disposable LevelFile, and one seeds Random
 * so its generated level repeats.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

public class LevelTests
{
    static Camera LevelCamera => Named("LevelCamera").GetComponent<Camera>();
    static Comp Switcher => Components.First(c => Field<bool>(c, "switcher"));
    static Comp Blank => Components.First(c => Field<bool>(c, "blank"));
    /// <summary>
    /// B is the non-switcher component, other than End, with exactly two input connectors. In
    /// TestLevel its first input carries a fixed cable.
    /// </summary>
    static Comp B => Components.First(c => !Field<bool>(c, "switcher") && c.GetAllConnectors().Count(x => x.isInput) == 2 && c != End);

    [Fact]
    public void TappingALevelButtonOpensItWithTheLevelNumberSlidingAcross()
    {
        Boot();
        // The Slider tap reaches the level page and its first-play notice, which must be closed
        // before button 1 can be tapped.
        Tap(Named("Slider").transform);
        Run("wait 1", "press MessageOK");
        Tap(Named("1").transform);
        bool seen = false;
        // The label is polled in 0.05 s steps for up to 3 s, since the level number is only on
        // screen while it slides across.
        for (int i = 0; i < 60 && !seen; i++) seen = Run("wait 0.05", "show").Contains("text \"Level 1\"");
        Assert.True(seen);
        Assert.Equal(1, Find<Game>().GetLevel());
        Assert.Equal(3, Components.Length);
        // Three more seconds take the label off screen and leave the level 1 drag help showing.
        Run("wait 3");
        Assert.DoesNotContain("text \"Level 1\"", Run("show"));
        Assert.True(Find<HelpOverlay>().level1DragHelp.enabled);
    }

    [Fact]
    public void ACableJoinsMatchingConnectorsAndLightsTheComponentWhileWrongDragsDropIt()
    {
        Boot();
        OpenLevel(1);
        Comp c = Component(0);
        // Plugging the start's output into the component's input plays the plug sound and passes
        // the signal on, so the component lights and its output becomes active.
        Assert.Contains("sound: Plugin2", Drag(Out(Start, 0), In(c, 0)));
        Assert.False(In(c, 0).isFree);
        Assert.True(Lit(c));
        Assert.True(Out(c, 0).isActive);

        Drag(Out(c, 0), Out(c, 1));
        // This picks In(End,1) when the output's type equals In(End,0)'s, and In(End,0) otherwise,
        // so the target is an input of another type given End's two inputs differ. The plug is
        // expected to be refused like the output-to-output drag.
        Drag(Out(c, 0), In(End, Out(c, 0).type == In(End, 0).type ? 1 : 0));
        // The drag ends at (30, 200), on no connector, so nothing is plugged.
        Run("drag " + At(Out(c, 1)) + " 30 200");
        Assert.True(Out(c, 0).isFree && Out(c, 1).isFree && In(End, 0).isFree && In(End, 1).isFree);
        // Only the first cable remains, as the status line shows.
        Assert.Contains("level: 1 cables", Run("show"));
    }

    [Fact]
    public void DraggingFromAPluggedConnectorLiftsThatEndAndWithdrawsTheSignal()
    {
        Boot();
        OpenLevel(1);
        Comp c = Component(0);
        Drag(Out(Start, 0), In(c, 0));
        // Dragging from the plugged input lifts that cable from both ends and takes the signal
        // back.
        Run("drag " + At(In(c, 0)) + " 30 200");
        Assert.True(In(c, 0).isFree);
        Assert.True(Out(Start, 0).isFree);
        Assert.False(Lit(c));
        Assert.False(Out(c, 0).isActive);
    }

    [Fact]
    public void WinningSavesProgressAndStartsTheNextLevelWhoseRowsStartUnlit()
    {
        using var level2 = new LevelFile(2, TestLevel);
        Boot();
        OpenLevel(1);
        Assert.Contains("sound: StartAmp", WinLevel1());
        // After 4 s the win is saved and level 2, read from TestLevel, is running.
        Run("wait 4");
        Assert.Equal(2, Settings.GetMaxLevel());
        Assert.Equal(2, Find<Game>().GetLevel());
        Comp a = Component(0);
        Drag(Out(Start, 0), In(a, 0));
        Assert.True(Lit(a));
        // The comparison is by reference: Blank's shared material must be the very
        // componentMaterialBlankActive that lit component a holds, and lifting the cable swaps
        // back to componentMaterialBlank.
        Assert.Same(a.componentMaterialBlankActive, Blank.GetComponent<Renderer>().sharedMaterial);
        Run("drag " + At(In(a, 0)) + " 30 200");
        Assert.False(Lit(a));
        Assert.Same(a.componentMaterialBlank, Blank.GetComponent<Renderer>().sharedMaterial);
    }

    [Fact]
    public void TheFirstWinOfATwentiethLevelReturnsToTheMenuOnTheNewSet()
    {
        // Level 20 gets level 1's layout so WinLevel1 can solve it.
        using var level20 = new LevelFile(20, System.IO.File.ReadAllText(System.IO.Path.Combine(LevelFolder, "level1.xml")));
        Boot(20);
        OpenLevel(20);
        WinLevel1();
        // Six seconds after the win the game is gone and the menu sits at x 12, one page past the
        // first set's page at 6, with levels up to 21 open.
        Run("wait 6");
        Assert.Null(Find<Game>());
        Assert.Equal(12, Find<MainMenu>().transform.position.x);
        Assert.Equal(21, Settings.GetMaxLevel());
    }

    [Fact]
    public void FixedCablesAreDrawnAndTheSwitcherSwapsItsTypesAndDropsItsCables()
    {
        using var level2 = new LevelFile(2, TestLevel);
        Boot(2);
        OpenLevel(2);
        Comp a = Component(0), s = Switcher;
        // In TestLevel a's second output and B's first input are joined by a fixed cable, drawn as
        // a non-empty mesh.
        Assert.True(Out(a, 1).hardwired && !Out(a, 1).isFree && In(B, 0).hardwired);
        Assert.NotEmpty(Out(a, 1).wire.GetComponent<MeshFilter>().sharedMesh.vertices);

        Assert.Contains("sound: Switch", Tap(s.transform.GetChild(0)));
        // After the tap the help arrow sits one unit right of the switcher's first child, to 3
        // decimals.
        Assert.Equal(s.transform.GetChild(0).position.x + 1, Find<HelpOverlay>().switchArrowTransform.position.x, 3);
        Assert.Equal(4, In(s, 0).type);
        Assert.Equal(5, Out(s, 0).type);
        Drag(Out(Start, 0), In(a, 0));
        Drag(Out(a, 0), In(s, 0));
        Assert.True(Lit(s));
        // Each tap swaps the switcher's two types, here 4 and 5. With a cable plugged in, the tap
        // also drops that cable at both ends, so only the start cable remains.
        Tap(s.transform.GetChild(0));
        Assert.True(In(s, 0).isFree && Out(a, 0).isFree);
        Assert.Equal(1, Find<LineManager>().GetCableCount());
        Assert.False(Lit(s));
        Assert.Equal(5, In(s, 0).type);

        // A third tap restores the types the solution needs. Every open connector is then wired,
        // and after 4 s the win has raised the maximum to 3.
        Tap(s.transform.GetChild(0));
        Drag(Out(a, 0), In(s, 0));
        Drag(Out(Start, 1), In(B, 1));
        Drag(Out(B, 0), In(End, 0));
        Drag(Out(s, 0), In(End, 1));
        Run("wait 4");
        Assert.Equal(3, Settings.GetMaxLevel());
    }

    [Fact]
    public void StopAsksAndExitReturnsToTheMenuWhileCancelPlaysOn()
    {
        Boot();
        OpenLevel(1);
        Tap(Named("StopButton").transform);
        Assert.Contains("Leave this level?", Run("show"));
        // ButtonRight cancels and leaves the level playable, while ButtonLeft later confirms
        // leaving.
        Run("press ButtonRight");
        Assert.DoesNotContain("Leave this level?", Run("show"));
        Drag(Out(Start, 0), In(Component(0), 0));
        Assert.True(Lit(Component(0)));
        Tap(Named("StopButton").transform);
        Run("press ButtonLeft", "wait 1");
        Assert.Null(Find<Game>());
        Assert.Contains("screen of MainMenu", Run("show"));
    }

    [Theory]
    [InlineData("StopButton", "Leave this level?")]
    [InlineData("RevertButton", "Remove all your cables?")]
    public void StopAndRevertAnswerOverAConnectorScrolledUnderThem(string button, string question)
    {
        Boot(2);
        Random.InitState(2); // a level with a connector under each button once scrolled two rows
        OpenLevel(2);
        // After the scroll, some connector must lie within 50 px of the button on screen. The tap
        // must still reach the button and not plug a cable.
        Run("drag 360 300 360 780", "wait 1");
        Vector3 at = Player.ScreenPoint(Named(button).transform.position);
        Assert.Contains(Components.SelectMany(c => c.GetAllConnectors()), x => Vector3.Distance(Player.ScreenPoint(x.transform.position), at) < 50);
        Assert.DoesNotContain("sound: Plugin", Tap(Named(button).transform));
        Assert.Contains(question, Run("show"));
    }

    [Fact]
    public void RevertRemovesThePlayersCablesAndKeepsTheFixedOnes()
    {
        using var level2 = new LevelFile(2, TestLevel);
        Boot(2);
        OpenLevel(2);
        Comp a = Component(0);
        Drag(Out(Start, 0), In(a, 0));
        Tap(Named("RevertButton").transform);
        Assert.Contains("Remove all your cables?", Run("show"));
        // ButtonLeft confirms, so the player's cable goes while the fixed cable keeps its drawn
        // mesh.
        Run("press ButtonLeft");
        Assert.True(In(a, 0).isFree);
        Assert.False(Lit(a));
        Assert.Equal(0, Find<LineManager>().GetCableCount());
        Assert.False(Out(a, 1).isFree);
        Assert.NotEmpty(Out(a, 1).wire.GetComponent<MeshFilter>().sharedMesh.vertices);
    }

    [Fact]
    public void DraggingEmptySpaceScrollsTheLevelAndSnapsToARow()
    {
        Boot(2);
        OpenLevel(2);
        float top = LevelCamera.transform.position.y;
        // The drag scrolls the camera more than one unit below its start, and the wait lets it
        // settle.
        Run("drag 30 200 30 900", "wait 2");
        float y = LevelCamera.transform.position.y;
        Assert.True(y < top - 1);
        // A snapped camera gives a whole number for (y + 0.075) / 2.1: y = -4.275 gives -4.2 / 2.1
        // = -2.
        float rows = (y + 0.075f) / 2.1f;
        Assert.True(System.Math.Abs(rows - System.Math.Round(rows)) < 0.01);
    }

    [Fact]
    public void OnLevel22TheRateDialogOpensTheStorePageAndRecordsIt()
    {
        Boot(22);
        OpenLevel(22);
        Assert.Contains("Please rate it in the store.", Run("show"));
        // ButtonLeft opens the store page and stores the rated flag in PlayerPrefs as dataAppRated
        // = 1.
        Assert.Contains("open URL: market://details", Run("press ButtonLeft"));
        Assert.True(Settings.GetRated());
        Assert.Equal(1, PlayerPrefs.GetInt("dataAppRated"));
    }

    [Fact]
    public void TheInLevelDonationEndsInTheStoresUnpaidAnswerForFourSeconds()
    {
        Boot();
        OpenLevel(1);
        Find<GUI>().ShowDonateDialog();
        Assert.Contains("Do you like the game?", Run("wait 1", "show"));
        // ButtonLeft on the first question records that the player did not like the game. The next
        // dialog then takes ButtonRight twice to reach the store.
        Run("press ButtonLeft");
        Assert.True(Settings.GetDidntLike());
        Find<GUI>().ShowDonateDialog();
        Assert.Contains("Support us with a small donation?", Run("press ButtonRight", "show"));
        string answer = Run("press ButtonRight", "show");
        Assert.Contains("store: purchase of donate asked", answer);
        Assert.Contains("The payment did not go through.", answer);
        // The store answers unpaid, and 4 s later the thank-you container is gone with no donation
        // recorded.
        Run("wait 4");
        Assert.Null(Named("ThankYouContainer"));
        Assert.False(Settings.GetDonationOK());
    }

    [Fact]
    public void EscapeInALevelReturnsToTheMenu()
    {
        Boot();
        OpenLevel(1);
        Run("key Escape", "wait 1");
        Assert.Null(Find<Game>());
        Assert.Contains("screen of MainMenu", Run("show"));
    }

    [Fact]
    public void WiringShowsTheDragMarkerAndSnapCircles()
    {
        Boot();
        OpenLevel(1);
        var help = Find<HelpOverlay>();
        Vector3 from = Player.ScreenPoint(Out(Start, 0).transform.position), to = Player.ScreenPoint(In(Component(0), 0).transform.position);
        Engine.SetMouse(true, true, false, from);
        Engine.Frame();
        Engine.SetMouse(false, true, false, new Vector3(30, 200, 0));
        Engine.Frame();
        // The marker, child 0 of the overlay, follows the pointer's world x to 2 decimals. Over
        // the target input it shows 12 particles and reads x 10.
        Transform marker = help.transform.GetChild(0);
        Assert.Equal(LevelCamera.ScreenToWorldPoint(new Vector3(30, 200, 0)).x, marker.position.x, 2);
        Engine.SetMouse(false, true, false, to);
        Engine.Frame();
        Assert.Equal(12, help.GetComponent<ParticleSystem>().particleCount);
        Assert.Equal(10, marker.position.x);
    }

    [Fact]
    public void EffectsPlayWhenOnAndStayQuietWhenOff()
    {
        Boot(1);
        string on = OpenLevel(1) + Run("wait 1") + Drag(Out(Start, 0), In(Component(0), 0));
        Assert.Contains("sound: LevelStart", on);
        Assert.Contains("sound: Plugin", on);
        Assert.Contains("sound: snippet0_0", on);
        // The second run repeats the first with sfxOn false. The cable still lights the component,
        // but no line starting with sound: is printed.
        Boot(1, sfxOn: false);
        string off = OpenLevel(1) + Run("wait 1") + Drag(Out(Start, 0), In(Component(0), 0));
        Assert.True(Lit(Component(0)));
        Assert.DoesNotContain("sound:", off);
    }

    [Fact]
    public void ShufflePlaysLevel999AgainAndAgainCountingWins()
    {
        BuyAllLevels();
        Assert.Equal(100, Settings.GetMaxLevel());
        // On the menu with all 100 levels open, this drag starts shuffle play on level 999.
        Run("drag 360 300 360 1000", "wait 2");
        Assert.Equal(999, Find<Game>().GetLevel());
        // A shuffle win keeps level 999, raises the shuffle count instead of the maximum, and
        // shows the count after π on the level label.
        Find<Game>().Win();
        Run("wait 5");
        Assert.Equal(2, Settings.GetShuffleCount());
        Assert.Equal(999, Find<Game>().GetLevel());
        Assert.Equal(100, Settings.GetMaxLevel());
        Assert.Equal("π 2", Find<HelpOverlay>().levelNumberText.text);
    }

    [Fact]
    public void TheLastLevelWaitsForItsExitButtonToRecordTheWin()
    {
        BuyAllLevels();
        OpenLevel(100);
        Find<Game>().Win();
        // After 10 s the game still runs with no exit button. The next 11 s bring WinExitButton,
        // and only pressing it records 101 and leaves the game.
        Run("wait 10");
        Assert.NotNull(Find<Game>());
        Assert.DoesNotContain("WinExitButton", Run("show"));
        Run("wait 11");
        Run("press WinExitButton", "wait 1");
        Assert.Equal(101, Settings.GetMaxLevel());
        Assert.Null(Find<Game>());
    }
}
