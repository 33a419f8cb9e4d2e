using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace GameTests
{
/// <summary>
/// Base of the game tests: a fresh engine with its own PlayerPrefs file, StartScene loaded, the time server on this
/// machine, and the host's commands with the 2 game seconds the console host runs after each.
/// </summary>
public abstract class GameTest : IDisposable
{
    private static bool timeServerStarted;
    protected readonly string prefsFile = Path.GetTempFileName();

    protected GameTest()
    {
        StartTimeServer();
        UnityEngine.Random.InitState(1);
        StartGame();
    }

    /// <summary>A fresh engine on this test's PlayerPrefs file: StartScene, the time server on this machine, 2 seconds.</summary>
    private void StartGame()
    {
        Host.Reset(prefsFile);
        Host.LoadSceneNow("StartScene");
        GameManager.Instance.ntpServerName = "127.0.0.1";
        Host.RunSeconds(2);
    }

    public void Dispose()
    {
        File.Delete(prefsFile);
    }

    private static void StartTimeServer()
    {
        if (timeServerStarted) return;
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "Game.sln"))) dir = Path.GetDirectoryName(dir);
        Process p = Process.Start(new ProcessStartInfo("bash", Path.Combine(dir, "scripts", "timeserver.sh")) { UseShellExecute = false });
        p.WaitForExit();
        timeServerStarted = true;
    }

    /// <summary>Quits and starts the game again on the same PlayerPrefs file, as a new run of the console host does.</summary>
    protected void Restart()
    {
        Host.Quit();
        StartGame();
    }

    /// <summary>Presses a button as the host's click does, then runs 2 game seconds.</summary>
    protected static void Click(string name, int k = 1)
    {
        Host.Click(name, k);
        Host.RunSeconds(2);
    }

    protected static void Wait(float seconds)
    {
        Host.RunSeconds(seconds);
    }

    /// <summary>What the console host would print now.</summary>
    protected static string Screen()
    {
        return Host.Print();
    }

    protected static GameManager Game { get { return GameManager.Instance; } }

    /// <summary>Closes the front dialog: its close button is the last one on screen.</summary>
    protected static void CloseTop()
    {
        Host.Click(Host.Buttons().FindLast(b => b.name == "closeBtn"));
        Wait(2);
    }

    /// <summary>How many of the item the loaded game holds.</summary>
    protected static int Count(int itemId)
    {
        ItemModel item = Game.loadItem(itemId);
        return item == null ? 0 : item.haveCount;
    }

    /// <summary>Save slot 1 holding the given members, the first one the partner (no tutorial).</summary>
    protected static void MakeSave(params int[] charaIds)
    {
        Game.initGameData(1);
        foreach (int id in charaIds) Game.addMember(id);
        Game.setPartner(Game.loadMember(charaIds[0]));
    }

    /// <summary>Opens save slot 1 from the title, which goes to OfficeScene (or the saved dungeon).</summary>
    protected static void OpenSave()
    {
        Click("startBtn");
        Click("cellBtn");
        Wait(1);
    }

    /// <summary>Loads a village scene through the game's own transfer, as the move menu does.</summary>
    protected static void GoTo(string scene)
    {
        SceneManager.Instance.transfer(GameObject.FindGameObjectsWithTag("GameManager")[0], scene, "2DFantasyArt/background/background_12");
        Wait(2);
    }
}
}
