// Cutscenes and camera shots, camera follow and areas, billboards and shadows, and the FPS,
// dropdown and circle effect bits of the HUD.
using System;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

public class CameraTests
{
    /// <summary>
    /// Read through Director.Singleton on every access, so it follows whichever director the latest
    /// Game.Start made.
    /// </summary>
    static PlayableDirector Dir => Director.Singleton.Dir;
    /// <summary>
    /// Name of the camera the main camera's CinemachineBrain reports as active; the cast to
    /// Component is what gives access to the name.
    /// </summary>
    static string Live => ((Component)Camera.main.GetComponent<CinemachineBrain>().ActiveVirtualCamera).name;
    /// <summary>
    /// Evaluated on every read, so tests copy it into a local when they need an earlier position to
    /// compare against.
    /// </summary>
    static Vector3 At => Game.Player.transform.position;
    static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

    // Holds a key until the condition holds, then releases it.
    static void WalkUntil(string key, Func<bool> done)
    {
        Host.Hold(key);
        // Gives up after 600 steps; if the condition is still false, the assertion below throws
        // before the key is released.
        for (int i = 0; i < 600 && !done(); i++) Host.Step();
        Assert.True(done());
        Host.Release(key);
        // One more step after the release, so the caller's checks run on a frame without the key.
        Host.Step();
    }

    #region Jobs

    [Fact]
    public void ACutsceneDisablesThePlayerUntilJumpSkipsIt()
    {
        Game.Start();
        // Walking left brings the director to Playing; the asset name then confirms it is the
        // Cutscene timeline.
        WalkUntil("<Keyboard>/a", () => Dir.state == PlayState.Playing);
        Assert.Equal("Cutscene", Dir.playableAsset.name);
        Vector3 at = At;
        // Thirty steps of D and five of aim during the cutscene must leave the player exactly
        // where it was and not zoomed.
        Game.Press("<Keyboard>/d", 30);
        Host.Hold("<Mouse>/rightButton");
        Host.Step(5);
        Assert.Equal(at, At);
        Assert.False(GameManager.Singleton.Cam.IsZoomingIn);
        Host.Release("<Mouse>/rightButton");
        // Jump skips by pausing the director rather than stopping it; the same height to three
        // places shows that the press did not also make the player jump.
        Game.Press("<Keyboard>/space");
        Assert.Equal(PlayState.Paused, Dir.state);
        Assert.Equal(at.y, At.y, 3);
        Assert.True(UIManager.Singleton.Respawn.activeSelf);
        // Control is back after the skip: thirty steps of D move the player more than one unit.
        Game.Press("<Keyboard>/d", 30);
        Assert.True((At - at).magnitude > 1);
    }

    [Fact]
    public void TheCameraFollowsZoomsWhileAimingAndAnAreaHandsOnItsAngle()
    {
        Game.Start();
        var pivot = GameObject.Find("Camera Pivot").transform;
        var orbit = Find<CinemachineOrbitalFollow>("Player Camera");
        Game.Press("<Keyboard>/w", 40);
        // After forty steps of W the pivot trails the player: its z is at least 1 but half a unit
        // or more behind.
        Assert.InRange(pivot.position.z, 1, At.z - 0.5f);
        Host.Hold("<Mouse>/rightButton");
        Host.Step(90);
        // Ninety held aim steps settle the centre orbit at radius 1.5 and the shoulder offset at
        // 1; ninety steps after release bring the offset back to 0.
        Assert.Equal(1.5f, orbit.Orbits.Center.Radius, 2);
        Assert.Equal(1f, Find<CinemachineCameraOffset>("Player Camera").Offset.x, 2);
        Host.Release("<Mouse>/rightButton");
        Host.Step(90);
        Assert.Equal(3.5f, orbit.Orbits.Top.Height, 2);
        Assert.Equal(0f, Find<CinemachineCameraOffset>("Player Camera").Offset.x, 2);
        // At rest the pivot sits one unit to the player's +x and at most one unit behind; that
        // offset is kept as the rest pose for the shake check.
        Assert.Equal(At.x + 1, pivot.position.x, 3);
        Assert.InRange(At.z - pivot.position.z, 0, 1);
        Vector3 rest = pivot.position - At;
        GameManager.Singleton.Cam.Shake(1, 2, 1);
        Host.Step(60);
        Assert.True(pivot.position.z - At.z - rest.z > 1);

        // Backing up with S enters the area that makes Clear Shot live, then leaves it and returns
        // to Player Camera.
        WalkUntil("<Keyboard>/s", () => Live == "Clear Shot");
        WalkUntil("<Keyboard>/s", () => Live == "Player Camera");
        // Converts the player's yaw to the axis angle: facing +z (yaw 0) gives 90, facing +x (yaw
        // 90) gives 0, and Repeat folds the result into 0 to 360.
        float heading = Mathf.Repeat(90 - Game.Player.transform.eulerAngles.y, 360);
        Assert.InRange(Mathf.DeltaAngle(heading, orbit.HorizontalAxis.Value), -5, 5);
        // Another body leaving the area keeps the angle.
        orbit.HorizontalAxis.Value = 0;
        // The kinematic ball is placed at z -20, then moved ten units to z -30 a step later, so it
        // crosses out without the player.
        var ball = Level.Make("Ball", null, new Vector3(0, 1, -20));
        ball.AddComponent<SphereCollider>();
        ball.AddComponent<Rigidbody>().isKinematic = true;
        Host.Step();
        ball.transform.position += new Vector3(0, 0, -10);
        Host.Step();
        Assert.Equal(0f, orbit.HorizontalAxis.Value);
    }

    [Fact]
    public void PopupsFaceTheCameraNearThePlayerAndTheShadowShrinksWithHeight()
    {
        Game.Start();
        var popup = GameObject.Find("Popup").transform;
        Host.Step();
        Assert.False(popup.GetComponent<Canvas>().enabled);
        Assert.Equal(2f, popup.position.y, 3);
        WalkUntil("<Keyboard>/w", () => popup.GetComponent<Canvas>().enabled);
        Vector3 look = popup.position - Camera.main.transform.position;
        // Compares the popup's yaw with the yaw of the camera-to-popup direction, so its forward
        // must point away from the camera to within two degrees.
        Assert.InRange(Mathf.DeltaAngle(Quaternion.LookRotation(look).eulerAngles.y, popup.eulerAngles.y), -2, 2);

        var shadow = GameObject.Find("Shadow");
        Game.Press("<Keyboard>/space", 10);
        Assert.True(At.y > 0.3f);
        Assert.Equal(0f, shadow.transform.position.y, 2);
        // The expected size shrinks linearly with height: at y 1.5 the factor is (1.5 + 0.5) / 10
        // = 0.2, giving 0.9.
        Assert.Equal(Mathf.Lerp(1, 0.5f, (At.y + 0.5f) / 10), shadow.GetComponent<DecalProjector>().size.x, 2);
    }

    [Fact]
    public void TheHudShowsFpsTheDropdownChoiceAndTheCircleStencil()
    {
        Game.Start();
        var fps = Find<TMP_Text>("FPS Text");
        Assert.Equal("60 FPS", fps.text);
        Game.Press("<Keyboard>/escape");
        Host.Step(5);
        Assert.Equal("60 FPS", fps.text);

        var sample = Find<DropdownSample>("Dropdown Sample");
        var dropdowns = sample.GetComponentsInChildren<TMP_Dropdown>();
        // With no selection the click gives the error; after the second dropdown is set to 2, the
        // text lists each dropdown's value in order, 0 and 2.
        sample.OnButtonClick();
        Assert.Equal("Error: Please make a selection", Find<TMP_Text>("Selection").text);
        dropdowns[1].value = 2;
        sample.OnButtonClick();
        Assert.Equal("Selected values:\n0 - 2", Find<TMP_Text>("Selection").text);

        var circle = Find<CircleEffectUI>("Circle Effect");
        Material rendered = circle.materialForRendering;
        // The rendering material is a separate instance from the base and the same one on every
        // read; only it carries the NotEqual stencil comparison.
        Assert.NotSame(circle.material, rendered);
        Assert.Same(rendered, circle.materialForRendering);
        Assert.Equal((int)CompareFunction.NotEqual, rendered.GetInt("_StencilComp"));
        Assert.Equal(0, circle.material.GetInt("_StencilComp"));
    }

    #endregion

    #region Rules

    [Fact]
    public void JumpSkipsOnlyAPlayingCutsceneAndOnlyOnce()
    {
        Game.Start();
        int stops = 0;
        Dir.stopped += d => stops++;
        var brain = Camera.main.GetComponent<CinemachineBrain>();
        // A jump outside a cutscene must neither show the respawn UI nor change this blend,
        // checked sixty steps later.
        var blend = brain.DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Styles.EaseInOut, 2);
        Game.Press("<Keyboard>/space", 10);
        Assert.True(At.y > 0.3f);
        Assert.False(UIManager.Singleton.Respawn.activeSelf);
        Host.Step(60);
        Assert.Equal(blend, brain.DefaultBlend);

        var cutscene = Director.Singleton.Cutscenes[0];
        Director.Singleton.PlayCutscene(cutscene);
        Host.Step(60);
        // Two presses during one playing cutscene stop it once; replaying it and pressing again
        // gives the second stop.
        Game.Press("<Keyboard>/space");
        Game.Press("<Keyboard>/space");
        Assert.Equal(1, stops);
        Director.Singleton.PlayCutscene(cutscene);
        Game.Press("<Keyboard>/space");
        Assert.Equal(2, stops);
        Host.Step(60);

        Director.Singleton.PlayCutscene(cutscene);
        // Left alone, the cutscene ends between 176 and 185 steps after PlayCutscene; jump then
        // works again.
        Host.Step(175);
        Assert.Equal(2, stops);
        Host.Step(10);
        Assert.Equal(3, stops);
        Game.Press("<Keyboard>/space", 10);
        Assert.True(At.y > 0.3f);
    }

    [Fact]
    public void AShotCameraOutranksTheOthersForItsDurationOnly()
    {
        Game.Start();
        var shot = Find<CinemachineCamera>("Shot Camera");
        WalkUntil("<Keyboard>/d", () => shot.Priority == 5);
        Assert.Equal("Shot Camera", Live);
        // Clear Shot raised to 2 still ranks below the shot's 5, so the shot stays live and the
        // player cannot move.
        Find<CinemachineClearShot>("Clear Shot").Priority = 2;
        Vector3 at = At;
        Game.Press("<Keyboard>/a", 100);
        Assert.Equal(at, At);
        Assert.Equal("Shot Camera", Live);
        Host.Step(20);
        // Twenty steps later the shot's priority is back to 0, Clear Shot at 2 takes over, and the
        // player moves again.
        Assert.Equal(0, shot.Priority);
        Assert.Equal("Clear Shot", Live);
        Game.Press("<Keyboard>/a", 30);
        Assert.NotEqual(at, At);
    }

    [Fact]
    public void PopupsCanFaceTheLiveCameraOrAwayAndShadowsShrinkToHalf()
    {
        Game.Start();
        var crate = Level.Make("Crate", null, new Vector3(3, 12, 0));
        var shadow = Level.Make("Crate Shadow", crate.transform);
        shadow.AddComponent<DecalProjector>();
        Level.Add<BlobShadow>(crate, ("_shadow", shadow));
        var popup = Level.Make("Crate Popup", crate.transform);
        var canvas = popup.AddComponent<Canvas>();
        var look = Level.Add<LookAt>(popup, ("_lookAtCamera", true));
        Host.Step(2);
        // With the crate at height 12, the shadow moves down to local y -12, onto the ground; its
        // size of 0.5 matches the earlier formula, whose factor 12.5 / 10 Mathf.Lerp clamps to 1.
        Assert.Equal(0.5f, shadow.GetComponent<DecalProjector>().size.x, 3);
        Assert.Equal(-12f, shadow.transform.localPosition.y, 3);
        Assert.True(canvas.enabled);
        Vector3 away = popup.transform.position - GameObject.Find("Player Camera").transform.position;
        Assert.True(Vector3.Angle(away, popup.transform.forward) < 1);

        // Hidden, the canvas turns off; inverted with vertical locked, its forward points at the
        // main camera along the ground, so the y of that direction is zeroed.
        look._isVisible = false;
        look._lookAtCamera = false;
        look._invertDirection = true;
        look._lockVertical = true;
        Host.Step();
        Assert.False(canvas.enabled);
        Vector3 toward = Camera.main.transform.position - popup.transform.position;
        toward.y = 0;
        Assert.True(Vector3.Angle(toward, popup.transform.forward) < 1);
    }

    #endregion
}
