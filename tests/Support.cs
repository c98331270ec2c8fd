// Shared test setup: the engine is one global world, so tests run one at a time, each on a fresh
// load of the level, with the devices released.
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
    // Loads the level anew and, unless told otherwise, plays through the intro.
    public static void Start(bool skipIntro = true)
    {
        foreach (var control in new[] { "<Keyboard>/w", "<Keyboard>/a", "<Keyboard>/s", "<Keyboard>/d", "<Keyboard>/space",
            "<Keyboard>/e", "<Keyboard>/q", "<Keyboard>/x", "<Keyboard>/r", "<Keyboard>/escape", "<Mouse>/leftButton", "<Mouse>/rightButton" })
            Host.Release(control);
        Time.timeScale = 1;
        Level.Register();
        SceneManager.LoadScene(Level.Name);
        if (skipIntro) Host.Step(Mathf.CeilToInt(Level.IntroLength * 60) + 2);
    }

    // Holds a control for a number of frames, then releases it for one.
    public static void Press(string control, int frames = 1)
    {
        Host.Hold(control);
        Host.Step(frames);
        Host.Release(control);
        Host.Step();
    }

    public static Player Player => GameManager.Singleton.Player;
}
