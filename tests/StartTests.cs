using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;

public class StartTests
{
    static int IntroFrames => Mathf.CeilToInt(Level.IntroLength * 60);
    static int Hearts => GameObject.Find("Hearts Overlay").transform.childCount;
    static string HudText(string name) => GameObject.Find(name).GetComponent<TextMeshProUGUI>().text;

    [Fact]
    public void J1_TheGameStartsWithTheHudBuiltAndThePlayerOnTheGround()
    {
        Game.Start(false);
        Assert.True(GameManager.Singleton && InputManager.Singleton && UIManager.Singleton && Director.Singleton
            && ObjectPooler.Singleton && AIManager.Singleton);
        Host.Step(10);
        Assert.Equal(Game.Player.Health.MaxHealth, Hearts);
        Assert.Equal(Game.Player.Health.MaxHealth, GameObject.Find("Health Bar").transform.childCount);
        Host.Step(IntroFrames);
        Assert.True(Game.Player.Movement.IsGrounded);
        Game.Press("<Keyboard>/w", 30);
        Assert.True(Game.Player.transform.position.z > 0.5f);
    }

    // The intro holds the player: it cannot move or be hurt; control comes at its end and the
    // start-up invincibility lasts 1.3 s more. Its own fists never hit it.
    [Fact]
    public void TheIntroHoldsThePlayerAndItsFistsSpareIt()
    {
        Game.Start(false);
        Game.Press("<Keyboard>/w", 30);
        Game.Player.Health.TakeDamage(2, Vector3.zero, Vector3.forward, 1, 0);
        Assert.Equal(0, Game.Player.transform.position.z, 3);
        Assert.Equal(6, Game.Player.Health.CurrentHealth);
        Host.Step(IntroFrames);
        Game.Player.Health.TakeDamage(2, Vector3.zero, Vector3.forward, 1, 0);
        Assert.Equal(6, Game.Player.Health.CurrentHealth);
        Host.Step(80);
        Game.Press("<Keyboard>/e", 20);
        Assert.Equal(6, Game.Player.Health.CurrentHealth);
        Game.Player.Health.TakeDamage(2, Vector3.zero, Vector3.forward, 1, 0);
        Assert.Equal(4, Game.Player.Health.CurrentHealth);
    }

    // Pause freezes time and shows the menu, input other than pause is ignored, again resumes;
    // restart (even while paused) builds the scene anew, running, without errors.
    [Fact]
    public void J25_PauseFreezesAndResumesAndRestartBuildsTheSceneAnew()
    {
        Game.Start();
        var errors = new List<string>();
        Application.LogCallback log = (m, s, t) => { if (t == LogType.Exception) errors.Add(m); };
        Application.logMessageReceived += log;
        Game.Press("<Keyboard>/escape");
        Assert.Equal(0, Time.timeScale);
        Assert.True(UIManager.Singleton.PauseMenu.activeSelf);
        Game.Press("<Mouse>/rightButton", 10);
        Assert.False(UIManager.Singleton.Reticle.activeSelf);
        Game.Press("<Keyboard>/escape");
        Assert.Equal(1, Time.timeScale);
        Assert.False(UIManager.Singleton.PauseMenu.activeSelf);
        Game.Press("<Keyboard>/w", 30);
        Player old = Game.Player;
        Assert.True(old.transform.position.z > 0.5f);
        Game.Press("<Keyboard>/escape");
        Game.Press("<Keyboard>/r");
        Application.logMessageReceived -= log;
        Assert.Empty(errors);
        Assert.False(old);
        Assert.Equal(1, Time.timeScale);
        Assert.False(UIManager.Singleton.PauseMenu.activeSelf);
        Host.Step(IntroFrames + 2);
        Game.Press("<Keyboard>/w", 30);
        Assert.True(Game.Player.transform.position.z > 0.5f);
    }

    // Hearts follow health (one a frame), the coin text the Collector's count, the ammo text the
    // selected weapon: the hands (-1), then a picked-up weapon as it fires; a pickup icon shows as the
    // selected weapon's icon.
    [Fact]
    public void J27_TheHudFollowsHealthCoinsAndAmmo()
    {
        Game.Start();
        Assert.Equal("-1", HudText("Ammo Count"));
        var blaster = Level.Make("Blaster", null, new Vector3(0, 1, 1.5f), "Pickup");
        Level.Box(blaster, Vector3.one * 0.5f);
        blaster.SetActive(false);
        Level.Add<Weapon>(blaster, ("_maxAmmo", 3), ("_shootingPoint", blaster.transform),
            ("_selectedProjectile", ObjectPooler.Singleton._pools.Find(p => p.prefab.name == "Impact").prefab));
        blaster.SetActive(true);
        Game.Press("<Keyboard>/e");
        Assert.Equal("3", HudText("Ammo Count"));
        Game.Press("<Mouse>/leftButton", 5);
        Assert.Equal("2", HudText("Ammo Count"));

        Host.Step(80);
        Game.Player.Health.TakeDamage(2, Vector3.zero, Vector3.forward, 1, 0);
        Host.Step(3);
        Assert.Equal(4, Hearts);
        Game.Player.Collector.Collect("Heart", 1);
        Host.Step(3);
        Assert.Equal(5, Hearts);
        Assert.Equal(6, GameObject.Find("Health Bar").transform.childCount);

        Game.Player.Collector.Collect("Coin", 5);
        Assert.Equal("5", HudText("Coin Count"));

        var icon = new Sprite();
        UIManager.Singleton.SetPickupIcon(icon);
        Assert.Same(icon, GameObject.Find("Selected Weapon Icon").GetComponent<UnityEngine.UI.Image>().sprite);
    }
}
