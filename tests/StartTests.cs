using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void TheGameStartsWithTheHudBuiltAndThePlayerOnTheGround()
    {
        Game.Start(false);
        Assert.NotNull(GameManager.Singleton);
        Assert.NotNull(InputManager.Singleton);
        Host.Step(10);
        Assert.Equal(Game.Player.Health.MaxHealth, GameObject.Find("Hearts Overlay").transform.childCount);
        Assert.Equal(Game.Player.Health.MaxHealth, GameObject.Find("Health Bar").transform.childCount);
        Host.Step(Mathf.CeilToInt(Level.IntroLength * 60));
        Assert.True(Game.Player.Movement.IsGrounded);
        Game.Press("<Keyboard>/w", 30);
        Assert.True(Game.Player.transform.position.z > 0.5f);
    }
}
