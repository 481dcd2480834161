// The start: does the engine's part (creates the first scene's objects and runs the frame loop), then presses what the arguments name.
using System;
using Example;
using Example.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        Build.RegisterScenes();
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine($"[{Time.unscaledTime:0.00}s] scene {scene.name} loaded");
        SceneManager.LoadScene("Splash");
        EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 3600);
        Player.Settle();
        Show();
        foreach (var name in args)
        {
            Console.WriteLine("> " + name + (Player.Press(name) ? "" : " (not shown)"));
            Player.Settle();
            Show();
        }
        return 0;
    }

    private static void Show() =>
        Console.WriteLine("Scene: " + SceneManager.GetActiveScene().name + "; buttons shown: " + string.Join(", ", Player.ShownLabels()));
}
