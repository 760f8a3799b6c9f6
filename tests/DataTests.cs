/*
 * Checks the level, language, settings and analytics code directly rather than through screens,
 * except for the analytics post. Levels come from files or, where none exists, are chained from
 * templates, and one test checks structural rules over 300 seeded generated levels. The settings
 * and analytics tests start from emptied PlayerPrefs. The analytics test points HttpClient's
 * default proxy at a local StatsServer so each post reaches it, then runs engine frames until the
 * Analytics coroutine ends. Environment variables, Console.Error and the proxy are put back in
 * finally blocks so later tests see the usual state.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class DataTests
{
    [Fact]
    public void Level1IsReadFromItsFile()
    {
        // LoadLevel returns the number of component places, and that count includes the empty ones
        // at index 0 and 2.
        Assert.Equal(3, Levels.LoadLevel(1));
        Assert.Equal(1, Levels.GetCurrentStartComponentOutputCount());
        Assert.Equal(2, Levels.GetCurrentEndComponentInputCount());
        Assert.True(Levels.GetCurrentComponentIsEmpty(0) && Levels.GetCurrentComponentIsEmpty(2));
        Assert.Equal(new[] { 1, 2 }, new[] { Levels.GetCurrentInputCountAt(1), Levels.GetCurrentOutputCountAt(1) });
    }

    [Fact]
    public void LevelsWithoutAFileAreChainedFromTemplates()
    {
        var log = new StringWriter();
        var before = Console.Error;
        // Generation notes go to Console.Error, so capturing it lets the test see which template
        // opened each chain.
        Console.SetError(log);
        try
        {
            for (int seed = 0; seed < 300; seed++)
            {
                // The log is cleared for each seed so the template check reads only this level's
                // notes.
                log.GetStringBuilder().Clear();
                UnityEngine.Random.InitState(seed);
                // Even seeds ask for level 999 and odd ones for level 50, both expected to have no
                // level file and so to be built from templates.
                int count = Levels.LoadLevel(seed % 2 == 0 ? 999 : 50);
                Assert.InRange(count, 1, Levels.MAX_COMPONENTS);
                // A log naming template_1_2_ means the first component after the start takes one
                // input, so the start must offer one output, otherwise two.
                int firstMainIns = log.ToString().Contains("template_1_2_") ? 1 : 2;
                Assert.Equal(firstMainIns, Levels.GetCurrentStartComponentOutputCount());
                Assert.Equal(2, Levels.GetCurrentEndComponentInputCount());
                // Only the first inputs-plus-outputs entries of a non-empty component's hard-wire
                // list count. Every positive id among them must then appear exactly twice, once at
                // each end of a fixed cable: ids 3,3,5,5 pass, a lone 3 fails.
                var ids = Enumerable.Range(0, count).Where(i => !Levels.GetCurrentComponentIsEmpty(i))
                    .SelectMany(i => Levels.GetCurrentHardWiredTo(i).Take(Levels.GetCurrentInputCountAt(i) + Levels.GetCurrentOutputCountAt(i)))
                    .Where(id => id > 0).GroupBy(id => id);
                Assert.All(ids, g => Assert.Equal(2, g.Count()));
                // A single component counts half a place and any other a whole one, and the sum
                // must be a multiple of 2. For example, two singles and three others give 4.
                float width = Enumerable.Range(0, count).Sum(i => Levels.GetCurrentSingleAt(i) ? 0.5f : 1);
                Assert.Equal(0, width % 2);
            }
        }
        finally
        {
            // Restored even on failure so later tests write errors to the real stream.
            Console.SetError(before);
        }
    }

    [Fact]
    public void TheEditorsRandomLevelIsSavedAsAFileThatLoadLevelReads()
    {
        using var level2 = new Play.LevelFile(2, Play.TestLevel);
        // With the platform reported as the macOS editor, SetRandomLevel is expected to write the
        // level it builds to level77.xml in the level folder.
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", "OSXEditor");
        string saved = Path.Combine(Play.LevelFolder, "level77.xml");
        try
        {
            Levels.LoadLevel(2);
            int count = Levels.SetRandomLevel(77, 1);
            Assert.False(Levels.GetCurrentCenteredAt(1));
            Assert.True(File.Exists(saved));
            // The count SetRandomLevel returned must match what LoadLevel reads back from the
            // saved file, and the end still takes two inputs.
            Assert.Equal(count, Levels.LoadLevel(77));
            Assert.Equal(2, Levels.GetCurrentEndComponentInputCount());
        }
        finally
        {
            // Clearing the platform and deleting the file in finally keeps the editor path and the
            // stray level77.xml away from other tests.
            Environment.SetEnvironmentVariable("UNITY_PLATFORM", null);
            File.Delete(saved);
        }
    }

    [Theory]
    [InlineData("de_DE.UTF-8", "Spielen")]
    [InlineData("ja_JP.UTF-8", "プレイ")]
    [InlineData("en_US.UTF-8", "Play")]
    public void TextsComeInTheSystemLanguage(string lang, string play)
    {
        string before = Environment.GetEnvironmentVariable("LANG");
        Environment.SetEnvironmentVariable("LANG", lang);
        try
        {
            // Init runs after each LANG change so the texts follow the new language. Index 0 is
            // the play label, and index 10 gives an empty string.
            Language.Init();
            Assert.Equal(play, Language.GetText(0));
            Assert.False(string.IsNullOrEmpty(Language.GetText(ELang.LEVEL)));
            Assert.Equal("", Language.GetText(10));
        }
        finally
        {
            Environment.SetEnvironmentVariable("LANG", before);
            // Re-initialising with the earlier LANG leaves other tests with their usual language.
            Language.Init();
        }
    }

    [Fact]
    public void SettingsKeepProgressThroughPlayerPrefs()
    {
        PlayerPrefs.UseFile(null);
        // DeleteAll empties the prefs, so Init sees first-run values: level 1, effects on, shuffle
        // count 1, nothing bought.
        PlayerPrefs.DeleteAll();
        Settings.Init();
        Assert.Equal(1, Settings.GetMaxLevel());
        Assert.True(Settings.GetSFXOn());
        Assert.Equal(1, Settings.GetShuffleCount());
        Assert.False(Settings.GetUnlockAllLevels());

        // A first win of the highest open level raises the maximum and returns true, and a repeat
        // returns false. Level 999 returns false and leaves the maximum at 2, and after these
        // three calls the shuffle count reads 2.
        Assert.True(Settings.WinLevel(1));
        Assert.False(Settings.WinLevel(1));
        Assert.False(Settings.WinLevel(999));
        Assert.Equal(2, Settings.GetMaxLevel());
        Assert.Equal(2, Settings.GetShuffleCount());
        Settings.SetSFXOn(false);
        // The cheat lifts the maximum to 41, and a second call does not move it further.
        Settings.UnlockCheat();
        Assert.Equal(41, Settings.GetMaxLevel());
        Settings.UnlockCheat();
        Assert.Equal(41, Settings.GetMaxLevel());

        // Init reads back from PlayerPrefs, so the win, shuffle count, cheat and sound switch all
        // survive it.
        Settings.Init();
        Assert.Equal(41, Settings.GetMaxLevel());
        Assert.Equal(2, Settings.GetShuffleCount());
        Assert.False(Settings.GetSFXOn());
        Settings.SetUnlockAllLevels();
        // With all levels bought, the cheat reaches 100 instead of 41.
        Settings.UnlockCheat();
        Assert.Equal(100, Settings.GetMaxLevel());
    }

    [Fact]
    public void FinishedStatsArePostedOnceAndKeptWhenTheServerSaysTrue()
    {
        PlayerPrefs.UseFile(null);
        PlayerPrefs.DeleteAll();
        Player.Boot();
        var analytics = new GameObject("Analytics").AddComponent<Analytics>();
        UnityEngine.Object.DontDestroyOnLoad(analytics);
        var records = new List<string>();
        // Port 0 lets the system pick a free port. The server is stopped at once, so the first
        // post finds nothing listening there.
        var server = StatsServer.Start(0, r => { lock (records) records.Add(r); });
        int port = ((IPEndPoint)server.LocalEndpoint).Port;
        server.Stop();
        var proxyBefore = HttpClient.DefaultProxy;
        try
        {
            // Every request goes through this proxy address, so the stats server receives whatever
            // URL the game posts to.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port);
            analytics.SubmitFinished();
            // The post fails with nothing listening, so no submitted flag is stored.
            Frames();
            Assert.False(PlayerPrefs.HasKey("FinishStatsSubmitted"));

            // Restarted on the same port, the server records each request it gets.
            server = StatsServer.Start(port, r => { lock (records) records.Add(r); });
            analytics.SubmitFinished();
            Frames();
            Assert.True(PlayerPrefs.HasKey("FinishStatsSubmitted"));
            // After a successful submission a third call posts nothing, which leaves exactly one
            // record.
            analytics.SubmitFinished();
            Frames();
            Assert.Single(records);
            Assert.Contains("state=finished", records[0]);
        }
        finally
        {
            HttpClient.DefaultProxy = proxyBefore;
            server.Stop();
        }
    }

    // Runs frames until the post has its answer (five seconds at the most).
    static void Frames()
    {
        // The private coroutines list of MonoBehaviour is read by reflection from the Analytics
        // object, and an empty list means the post's coroutine has ended.
        var coroutines = (System.Collections.IList)typeof(MonoBehaviour)
            .GetField("coroutines", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .GetValue(UnityEngine.Object.FindObjectOfType<Analytics>());
        // The 10 ms sleep between frames gives the HTTP task real time to complete.
        for (var until = DateTime.Now.AddSeconds(5); coroutines.Count > 0 && DateTime.Now < until; System.Threading.Thread.Sleep(10))
            Engine.Frame();
    }
}
