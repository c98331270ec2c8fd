// The start: loads the level and runs it from console input. Each line names the controls to hold
// and, last, how many frames to run (default 1), e.g. "<Keyboard>/w <Keyboard>/space 20" or
// "<Gamepad>/leftStick=0,1 30"; the controls are released after, and one status line is printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main()
    {
        Level.Register();
        SceneManager.LoadScene(Level.Name);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            int frames = 1;
            var held = new List<string>();
            try
            {
                foreach (var word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    if (int.TryParse(word, out int n)) { frames = n; continue; }
                    string[] parts = word.Split('=');
                    if (parts.Length == 2)
                    {
                        float[] xy = parts[1].Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                        Host.Hold(parts[0], new Vector2(xy[0], xy[1]));
                    }
                    else Host.Hold(parts[0]);
                    held.Add(parts[0]);
                }
                Host.Step(frames);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("? " + e.Message);
            }
            foreach (var control in held) Host.Release(control);
            Console.WriteLine(Status());
        }
    }

    // Time, player position, grounded, health, lives, weapon and ammo, coins, the live camera and a
    // playing cutscene, then the HUD's active texts and screens.
    public static string Status()
    {
        var game = GameManager.Singleton;
        Player player = game.Player;
        var ui = UIManager.Singleton;
        Vector3 p = player.transform.position;
        var s = string.Format(CultureInfo.InvariantCulture, "t={0:0.00} pos=({1:0.00},{2:0.00},{3:0.00}) grounded={4} health={5}/{6} lives={7} weapon={8} ammo={9} coins={10}",
            Time.time, p.x, p.y, p.z, player.Movement.IsGrounded, player.Health.CurrentHealth, player.Health.MaxHealth,
            player.Health.LivesRemaining, player.SelectedWeapon ? player.SelectedWeapon.name : "-",
            player.SelectedWeapon ? player.SelectedWeapon.CurrentAmmo : 0, game.CoinsCollected);
        s += " cam=" + ((Component)Camera.main.GetComponent<CinemachineBrain>().ActiveVirtualCamera).name;
        if (Director.Singleton.Dir.state == PlayState.Playing) s += " [" + Director.Singleton.Dir.playableAsset.name + "]";
        foreach (var screen in new[] { ui.GameOver, ui.Respawn, ui.PauseMenu, ui.CheckPointScreen, ui.Reticle })
            if (screen.activeInHierarchy) s += " [" + screen.name + "]";
        foreach (var text in GameObject.Find("HUD").GetComponentsInChildren<TMP_Text>())
            s += " | " + text.name + ": " + text.text.Replace("\n", " ");
        return s;
    }
}
