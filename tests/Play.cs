using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the game through the player's scenes and commands, as a user would, and reads the scene.
/// </summary>
public static class Play
{
    public static readonly string LevelFolder = Path.Combine(Application.dataPath, "Resources", "Levels");

    // A level of two rows: A and a centred blank; a switcher and B, which a fixed cable (id 1) joins
    // to A. The end needs the switcher turned.
    public const string TestLevel = @"<level><start><out>0</out><out>1</out></start>
<component single=""False""><in>0</in><out>4</out><out hardwiredto=""1"">2</out></component>
<blank single=""False"" centered=""True""/>
<switcher><in>5</in><out>4</out></switcher>
<component single=""False""><in hardwiredto=""1"">2</in><in>1</in><out>5</out></component>
<end><in>5</in><in>5</in></end></level>";

    // Starts the game on a new player (or with the given progress) and waits for the menu.
    public static void Boot(int maxLevel = 0, bool sfxOn = true)
    {
        PlayerPrefs.UseFile(null);
        PlayerPrefs.DeleteAll();
        if (maxLevel > 0)
        {
            PlayerPrefs.SetInt("dataInit", 1);
            PlayerPrefs.SetInt("dataMaxLevels", maxLevel);
            PlayerPrefs.SetInt("dataSFXOn", sfxOn ? 1 : 0);
        }
        Player.Boot();
        Run("wait 3");
    }

    // Runs commands and returns what they printed.
    public static string Run(params string[] lines)
    {
        var before = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            foreach (var line in lines) output.WriteLine(Player.Run(line));
        }
        finally
        {
            Console.SetOut(before);
        }
        return output.ToString();
    }

    public static string At(Component c)
    {
        var p = Player.ScreenPoint(c.transform.position);
        return Math.Round(p.x) + " " + Math.Round(p.y);
    }

    public static string Tap(Component c) => Run("tap " + At(c));
    public static string Drag(Component from, Component to) => Run("drag " + At(from) + " " + At(to));
    public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    public static GameObject Named(string name) => GameObject.Find(name);
    public static T Field<T>(object o, string name) => Player.Field<T>(o, name);

    // From the menu's title page: Play, close the notice, turn to the level's set and tap its button.
    public static string OpenLevel(int level)
    {
        Tap(Named("Slider").transform);
        Run("wait 1");
        if (Named("MessageCanvas") != null) Run("press MessageOK");
        for (int set = 0; set < (level - 1) / 20; set++) Run("drag 600 640 100 640");
        string output = Tap(Named("" + level).transform);
        Run("wait 2");
        return output;
    }

    // Buys the unlock at level 41 (the test approves the purchase), then the cheat raises progress
    // to level 100.
    public static void BuyAllLevels()
    {
        Boot(41);
        UnityEngine.Purchasing.TestStore.ApproveNextPurchase();
        Tap(Named("Slider").transform);
        Run("wait 1", "drag 600 640 100 640", "drag 600 640 100 640", "wait 1");
        Tap(Named("41").transform);
        Run("press DonationOK", "wait 4");
        string hold = "hold " + At(Named("loudspeakerPlane").transform) + " 1.6";
        for (int i = 0; i < 5; i++) Run(hold);
        Run("wait 1");
    }

    public static Comp[] Components => UnityEngine.Object.FindObjectsOfType<Comp>();
    public static Comp Start => Components.First(c => Field<bool>(c, "startComponent"));
    public static Comp End => Components.First(c => Field<bool>(c, "endComponent"));
    public static Comp Component(int i) => Named("Component_" + i).GetComponent<Comp>();
    public static bool Lit(Comp c) => Field<bool>(c, "active");
    public static Connector In(Comp c, int i) => c.GetAllConnectors().Where(x => x.isInput).ElementAt(i);
    public static Connector Out(Comp c, int i) => c.GetAllConnectors().Where(x => !x.isInput).ElementAt(i);

    // Level 1: the start's output into the component, its two outputs into the end.
    public static string WinLevel1()
    {
        Comp c = Component(0);
        return Drag(Out(Start, 0), In(c, 0)) + Drag(Out(c, 0), In(End, Out(c, 0).type == In(End, 0).type ? 0 : 1))
            + Drag(Out(c, 1), In(End, Out(c, 1).type == In(End, 0).type ? 0 : 1));
    }

    // Writes a level file for the test and removes it when disposed.
    public sealed class LevelFile : IDisposable
    {
        readonly string path;
        public LevelFile(int level, string xml)
        {
            path = Path.Combine(LevelFolder, "level" + level + ".xml");
            File.WriteAllText(path, xml);
        }
        public void Dispose() => File.Delete(path);
    }
}
