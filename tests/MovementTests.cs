// J2 walk and run, J3 jump and land, J24 moving platforms, and the grounding, slide, launch and
// landing rules of PlayerPhysics and PlayerController beneath them.
using System;
using PelneNix.Movement;
using Unity.Cinemachine;
using UnityEngine;
using Xunit;

/// <summary>
/// Exercises the player's movement in the running level, both by input and by placing the player
/// directly. Each fact starts the game, builds boxes or platforms with Piece and Mover, holds or
/// presses keys, steps frames, then checks PlayerController's state, the Animator and the player's
/// transform. Drop and Until bring the player to rest after a teleport, and Peak measures a jump
/// over one second. The expected numbers assume 60 steps a second, as the launch decay check shows.
/// </summary>
public class MovementTests
{
    static PlayerController Move => Game.Player.Movement;
    static Vector3 Pos => Game.Player.transform.position;
    static Animator Anim => Game.Player.Animator.Animator;

    static void Piece(Vector3 position, Vector3 size, string layer = "Default", float tilt = 0f, bool trigger = false)
    {
        var go = Level.Make("Piece", null, position, layer);
        // A negative tilt lowers the box toward -z, which is the way the slide checks expect the
        // player to go.
        go.transform.rotation = Quaternion.Euler(tilt, 0, 0);
        Level.Box(go, size, trigger);
    }

    // A MovingPlatform between a and b, awake once its fields are set.
    static MovingPlatform Mover(Vector3 a, Vector3 b, string layer)
    {
        var go = Level.Make("Mover", null, a, layer);
        go.SetActive(false);
        var ends = new[] { Level.Make("A", null, a).transform, Level.Make("B", null, b).transform };
        // The box collider is built on the inactive object and handed in with the end points,
        // speed 4 and a 1 s wait, so everything is set before activation.
        var m = Level.Add<MovingPlatform>(go, ("_positions", ends), ("_speed", 4f), ("_waitTime", 1f),
            ("_playerLayer", (LayerMask)LayerMask.GetMask("Player")), ("_boxCollider", Level.Box(go, new Vector3(4, 1, 4))));
        go.SetActive(true);
        return m;
    }

    static void Until(Func<bool> done)
    {
        // Stops at the condition or after 600 steps, about ten seconds, without reporting which
        // one ended it.
        for (int i = 0; i < 600 && !done(); i++) Host.Step();
    }

    // Puts the player at from and runs until it stands again.
    static void Drop(Vector3 from)
    {
        Game.Player.transform.position = from;
        // One step after the teleport clears the grounded state left from the old spot; without
        // it, Until could return before the fall even starts.
        Host.Step();
        Until(() => Move.IsGrounded);
    }

    // The highest the player gets within a second.
    static float Peak()
    {
        float top = Pos.y;
        // 60 steps make one second at the tests' frame rate.
        for (int i = 0; i < 60; i++) { Host.Step(); top = Mathf.Max(top, Pos.y); }
        return top;
    }

    [Fact]
    public void MoveWalksAlongTheActiveCameraSpeedingUpAndTurningItsWay()
    {
        Game.Start();
        // The side camera at x -6 faces +x with priority 10, so it becomes the active view and w
        // walks along +x instead of +z.
        var side = Level.Make("Side Camera", null, new Vector3(-6, 2, 0)).AddComponent<CinemachineCamera>();
        side.transform.rotation = Quaternion.Euler(0, 90, 0);
        side.Priority = 10;
        Host.Hold("<Keyboard>/w");
        Host.Step(10);
        // The run eases in: 10 steps give 0.5 to 2, and 150 more reach a top speed just under 8.
        Assert.InRange(Move.MoveSpeed, 0.5f, 2f);
        Host.Step(150);
        Assert.InRange(Move.MoveSpeed, 7.95f, 8f);
        Assert.True(Pos.x > 15f);
        Assert.Equal(0f, Pos.z, 2);
        Assert.True(Vector3.Dot(Game.Player.transform.forward, Vector3.right) > 0.99f);
        Assert.True(Move.IsGrounded);
    }

    [Fact]
    public void AWallPushesThePlayerOut()
    {
        Game.Start();
        // The wall's near face is at z 2.5; the player stops 0.3 to 0.6 short of it and stays on
        // the floor.
        Piece(new Vector3(0, 2, 3), new Vector3(10, 4, 1));
        Game.Press("<Keyboard>/w", 90);
        Assert.InRange(Pos.z, 1.9f, 2.2f);
        Assert.Equal(0f, Pos.y, 2);
    }

    [Fact]
    public void ASlopeSteeperThanMinSlopeSlidesThePlayerDown()
    {
        Game.Start();
        Piece(new Vector3(0, 5, 10), new Vector3(10, 1, 20), tilt: -50);
        // The player lands on the 50-degree slope, which is steeper than MinSlope, and slides
        // toward -z and downward.
        Drop(new Vector3(0, 8, 8));
        Vector3 landed = Pos;
        Assert.True(Move.IsOnSteepSlope);
        Assert.Equal(50f, Move.SurfaceAngle, 1);
        Host.Step(40);
        Assert.True(Pos.y < landed.y - 1f && Pos.z < landed.z - 1f);
        Assert.True(Move.SlideDownVelocity.y < 0f && Move.SlideDownVelocity.z < 0f);
    }

    [Fact]
    public void JumpTwiceButNotThrice()
    {
        Game.Start();
        for (int jump = 1; jump <= 3; jump++)
        {
            float y = Pos.y;
            // Each press lasts 3 steps; the third press finds the count already at 2 and does not
            // lift the player.
            Game.Press("<Keyboard>/space", 3);
            Assert.Equal(Mathf.Min(jump, 2), Move.CurrentJumpNumber);
            Assert.Equal(jump < 3, Pos.y > y);
            // Waiting until the player falls makes every press after the first begin in mid-air.
            Until(() => Move.FallSpeed > 0f);
        }
        Until(() => Move.IsGrounded);
        Assert.Equal(0, Move.CurrentJumpNumber);
    }

    [Fact]
    public void HoldingJumpLongerJumpsHigher()
    {
        Game.Start();
        Game.Press("<Keyboard>/space");
        float tap = Peak();
        Until(() => Move.IsGrounded);
        // The 10-step press is compared with a single tap and must peak more than 0.3 higher.
        Game.Press("<Keyboard>/space", 10);
        Assert.True(Peak() > tap + 0.3f);
    }

    [Fact]
    public void LandingFromHighFiresOnLandAndTakesThreeHealth()
    {
        Game.Start();
        Host.Step(80); // out of the invincibility that follows the intro
        // The smoke already in the scene is switched off so that Find, which returns only active
        // objects, finds the one this landing spawns.
        GameObject.Find("Smoke Land(Clone)").SetActive(false);
        // Resetting Land makes the check below see only this landing.
        Anim.ResetTrigger("Land");
        Drop(new Vector3(5, 30, 0));
        // A 30-unit fall lands faster than 35 and costs 3 of the 6 health.
        Assert.True(Move.LandingSpeed > 35f);
        Assert.True(Anim.GetBool("Land"));
        Assert.True(Anim.GetBool("Is Floor Damage"));
        Assert.True(Vector3.Distance(new Vector3(5, 0, 0), GameObject.Find("Smoke Land(Clone)").transform.position) < 0.1f);
        Assert.Equal(3, Game.Player.Health.CurrentHealth);
    }

    [Fact]
    public void LandingOnBounceLaunchesThePlayerUp()
    {
        Game.Start();
        // The bounce box's top sits at y 0.1, just above the floor.
        Piece(new Vector3(0, -0.4f, 0), new Vector3(4, 1, 4), "Bounce");
        Drop(new Vector3(0, 3, 0));
        Assert.True(Move.IsBouncing && Anim.GetBool("Is Bouncing"));
        // A peak above 6 after a 3-unit drop shows that the bounce adds height.
        Assert.True(Peak() > 6f);
    }

    [Fact]
    public void AMovingPlatformTravelsWaitsTurnsBackAndHaltsOverThePlayer()
    {
        Game.Start();
        var m = Mover(new Vector3(-10, 2.7f, 0), new Vector3(10, 2.7f, 0), "Default");
        Func<float> x = () => m.transform.position.x;
        // 50 steps fall inside the 1 s wait at x -10.
        Host.Step(50);
        Assert.Equal(-10f, x());
        Host.Step(150);
        // After 150 more steps the platform has halted between x -3 and -2, near the player at the
        // origin, and 30 more do not move it.
        float halted = x();
        Host.Step(30);
        Assert.Equal(halted, x());
        Assert.InRange(halted, -3f, -2f);
        // Walking back for 60 steps takes the player out from under it, and the platform goes on
        // to x 10.
        Game.Press("<Keyboard>/s", 60);
        Until(() => x() == 10f);
        // 40 steps fall inside the wait at x 10; 30 more pass it, the platform heads back and
        // _index is back at 0.
        Host.Step(40);
        Assert.Equal(10f, x());
        Host.Step(30);
        Assert.True(x() < 10f);
        Assert.Equal(0, m._index);
    }

    [Fact]
    public void ThePlayerRidesPlatformGround()
    {
        Game.Start();
        var m = Mover(new Vector3(0, 1, 0), new Vector3(10, 1, 0), "Platform");
        // Placed on the platform's 1-unit box, whose top is at y 1.5.
        Game.Player.transform.position = new Vector3(0, 1.5f, 0);
        Host.Step(120);
        // After two seconds the player is a child of the platform and shares its x, which is past
        // 3.
        Assert.Equal(m.transform, Game.Player.transform.parent);
        Assert.Equal(m.transform.position.x, Pos.x, 2);
        Assert.True(Pos.x > 3f);
        // Jumping clears the parent within the 5 steps of the press.
        Game.Press("<Keyboard>/space", 5);
        Assert.Null(Game.Player.transform.parent);
    }

    [Fact]
    public void GroundingSkipsIgnoredLayersAndTriggersAndFindsEdges()
    {
        Game.Start();
        Assert.Equal(GameObject.Find("Ground"), Move.Ground);
        Assert.Equal("Default", Move.GroundType);
        // A Debris box at y 3 and a trigger box at y 1.5 both lie under the drop point, and the
        // player falls through both to the floor.
        Piece(new Vector3(0, 3, 0), new Vector3(4, 1, 4), "Debris");
        Piece(new Vector3(0, 1.5f, 0), new Vector3(4, 1, 4), trigger: true);
        Drop(new Vector3(0, 3.6f, 0));
        Assert.Equal(0f, Pos.y, 1);
        // The box's top is at y 2 and its far edge at z 12, so a drop at z 12.2 leaves the player
        // over the edge.
        Piece(new Vector3(0, 1, 10), new Vector3(4, 2, 4));
        Drop(new Vector3(0, 2.1f, 12.2f));
        Assert.True(Move.IsStandingOnEdge && Move.SurfaceAngle > Move.MinSlope && !Move.IsOnSteepSlope);
        int falls = Move.NumberOfFalls;
        Host.Hold("<Keyboard>/w");
        // Walking on from the edge counts one fall and leaves the ground before the player lands
        // on the floor.
        Until(() => Move.HasFallen);
        Assert.Equal(falls + 1, Move.NumberOfFalls);
        Assert.False(Move.IsGrounded);
        Until(() => Move.IsGrounded);
        Assert.Equal(0f, Pos.y, 1);
    }

    [Fact]
    public void SlidingNeedsASteepSlopeIsCappedAndStopsOnOtherGround()
    {
        Game.Start();
        Piece(new Vector3(0, 5, 10), new Vector3(10, 1, 20), tilt: -30);
        Drop(new Vector3(0, 8, 8));
        Vector3 landed = Pos;
        Host.Step(30);
        // At 30 degrees the player stays put and SlideDownVelocity stays zero.
        Assert.True(Vector3.Distance(landed, Pos) < 0.02f);
        Assert.Equal(Vector3.zero, Move.SlideDownVelocity);
        Piece(new Vector3(20, 38, 40), new Vector3(10, 1, 100), tilt: -50);
        Drop(new Vector3(20, 64, 60));
        Host.Step(150);
        // On the long 50-degree slope the slide speed reads 22 after 150 steps, compared to three
        // places.
        Assert.Equal(22f, Move.SlideDownVelocity.magnitude, 3);
        // Once the player is back on the level's Ground of type Default, one more step zeroes the
        // slide.
        Until(() => Move.GroundType == "Default" && Move.Ground.name == "Ground");
        Host.Step();
        Assert.Equal(Vector3.zero, Move.SlideDownVelocity);
    }

    [Fact]
    public void ALaunchDecaysUpFastSidewaysSlowAndAJumpCutsIt()
    {
        Game.Start();
        // Tilted 20 degrees, the bounce also throws the player along +z, faster than 7.
        Piece(new Vector3(0, -0.4f, 0), new Vector3(4, 1, 4), "Bounce", 20);
        Drop(new Vector3(0, 3, 0));
        Host.Step(5);
        Vector3 v = Move.LaunchVelocity;
        Assert.True(Move.IsBouncing && v.z > 7f);
        Host.Step(10);
        // Over 10 steps y falls by 38.1 a second and z by 0.5: 10 × 38.1 / 60 is 6.35, and 10 ×
        // 0.5 / 60 is about 0.083.
        Assert.Equal(v.y - 10 * 38.1f / 60, Move.LaunchVelocity.y, 2);
        Assert.Equal(v.z - 10 * 0.5f / 60, Move.LaunchVelocity.z, 2);
        v = Move.LaunchVelocity;
        Game.Press("<Keyboard>/space");
        // A jump cuts the sideways launch to between 39 and 40 percent of its value.
        Assert.InRange(Move.LaunchVelocity.z, 0.39f * v.z, 0.4f * v.z);
        Until(() => !Move.HasLaunched);
        // When the launch ends, bouncing clears and the upward part reads zero.
        Assert.False(Move.IsBouncing);
        Assert.Equal(0f, Move.LaunchVelocity.y);
    }

    [Fact]
    public void LandingHalvesTheRunAndCountsOnceWithoutHarmBelowThirtyFive()
    {
        Game.Start();
        // 80 steps outlast the start-up invincibility, so a harmful landing would show in health.
        Host.Step(80);
        int landings = Move.NumberOfLandings;
        Host.Hold("<Keyboard>/w");
        Host.Step(40);
        // Lifting the player 3 units mid-run makes a short fall; speed keeps the last run speed
        // read before the landing frame.
        Game.Player.transform.position += Vector3.up * 3;
        float speed = 0;
        Until(() => { if (Move.HasLanded) return true; speed = Move.MoveSpeed; return false; });
        // Landing cuts the speed below 60 percent of that value and counts exactly one landing.
        Assert.True(Move.MoveSpeed < 0.6f * speed);
        Assert.Equal(landings + 1, Move.NumberOfLandings);
        Assert.InRange(Move.LandingSpeed, 5f, 35f);
        Assert.Equal(Move.LandingSpeed, Anim.GetFloat("Landing Speed"));
        Assert.False(Anim.GetBool("Is Bouncing") || Anim.GetBool("Is Floor Damage"));
        // HasLanded lasts a single frame, and this modest landing leaves all 6 health.
        Host.Step();
        Assert.False(Move.HasLanded);
        Assert.Equal(6, Game.Player.Health.CurrentHealth);
    }
}
