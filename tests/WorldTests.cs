// The world's jobs through player input: interact, weapons, collectibles, checkpoints, pressure
// plates, waypoints and the end, NPC chat and the shop; each test builds what it needs on the Level.
using System;
using System.Collections.Generic;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using Xunit;

public class WorldTests
{
    /// <summary>
    /// Control paths for the input system. E interacts and picks up, Q cycles weapons, X drops the
    /// held one, and W and S walk so that Z rises or falls.
    /// </summary>
    const string E = "<Keyboard>/e", Q = "<Keyboard>/q", X = "<Keyboard>/x", W = "<Keyboard>/w", S = "<Keyboard>/s";

    static Player P => Game.Player;

    // Holds a key until the condition is met (within 10 s); the player glides on after.
    static void Walk(string key, Func<bool> until)
    {
        Host.Hold(key);
        // The condition is checked before each frame, so the key comes up on the first frame it
        // holds. If 600 frames pass without it, the assert after the release fails the test.
        for (int i = 0; i < 600 && !until(); i++) Host.Step();
        Host.Release(key);
        Assert.True(until());
    }

    static float Z => P.transform.position.z;

    /// <summary>
    /// The brain's active camera is cast so tests can compare it by reference with Assert.Same
    /// against the camera they expect to be live.
    /// </summary>
    static CinemachineVirtualCameraBase ActiveCamera => (CinemachineVirtualCameraBase)Camera.main.GetComponent<CinemachineBrain>().ActiveVirtualCamera;

    /// <summary>
    /// Passing true includes inactive children, so the typed text can be read even while the speech
    /// object is hidden.
    /// </summary>
    static string Said(TextBubble bubble) => bubble.GetComponentInChildren<TextMeshProUGUI>(true).text;

    #region Interact

    [Fact]
    public void InteractFacingALeverFiresItsActivatorThenRaisesItsCamera()
    {
        Game.Start();
        var cam = Level.Make("Lever Camera").AddComponent<CinemachineCamera>();
        // The value -1 means the handler never ran. Reading 0 later proves OnActivate fired before
        // the lever raised the camera's priority.
        int priorityAtActivation = -1;
        Level.Lever(new Vector3(0, 1, 1.5f), cam).OnActivate += () => priorityAtActivation = cam.Priority;
        Game.Press(E);
        Assert.Equal(0, priorityAtActivation);
        Assert.Equal(5, cam.Priority);
        Assert.Same(cam, ActiveCamera);
        // While the lever camera is live, the player cannot move, and the E press did not count as
        // a punch, so the combo counter stays 0.
        Assert.False(P.Movement.CanMove);
        Assert.Equal(0, P.Hands.ComboCounter);
        // After 60 frames (one second at the 60 frames a second Game.Start assumes), the priority
        // drops back to 0 and movement returns.
        Host.Step(60);
        Assert.Equal(0, cam.Priority);
        Assert.True(P.Movement.CanMove);
    }

    #endregion

    #region Weapons

    [Fact]
    public void InteractPicksUpWeaponsSwitchCyclesThemCancelDropsTheHeldOne()
    {
        Game.Start();
        var blaster = Level.Gun("Blaster", new Vector3(-0.4f, 0.5f, 1.4f));
        var zapper = Level.Gun("Zapper", new Vector3(0.4f, 0.5f, 1.4f));
        Game.Press(E);
        Assert.Same(blaster, P.SelectedWeapon);
        // A held weapon sits at the loadout's holding point, with a kinematic body and its
        // collider off, so it follows the player without physics.
        Assert.Equal(P.Loadout.HoldingPoint.position, blaster.transform.position);
        Assert.True(blaster.GetComponent<Rigidbody>().isKinematic);
        Assert.False(blaster.GetComponent<Collider>().enabled);
        Game.Press(E);
        Assert.Same(zapper, P.SelectedWeapon);
        // Picking up a second weapon selects it and deactivates the held one instead of dropping
        // it.
        Assert.False(blaster.gameObject.activeSelf);
        Game.Press(Q);
        Assert.Same(blaster, P.SelectedWeapon);
        Assert.True(blaster.gameObject.activeSelf);
        Assert.False(zapper.gameObject.activeSelf);
        // Dropping hands the selection to the remaining weapon. The dropped gun gets its physics
        // back, so 60 frames later it has fallen below 0.3 in y.
        Game.Press(X);
        Assert.Same(zapper, P.SelectedWeapon);
        Assert.False(blaster.GetComponent<Rigidbody>().isKinematic);
        Assert.True(blaster.GetComponent<Collider>().enabled);
        Host.Step(60);
        Assert.True(blaster.transform.position.y < 0.3f);
    }

    [Fact]
    public void LoadoutSwapsTheHeldWeaponWhenFullAndHoldsHandsInAnEmptySlot()
    {
        Game.Start();
        Game.Press(Q);
        Game.Press(X);
        // Cycling and then dropping from the start leaves Hands as the selection.
        Assert.Same(P.Hands, P.SelectedWeapon);
        // A gun made with 0 as its last argument is not taken by E. It is deactivated afterwards
        // so later presses reach only the new guns.
        var empty = Level.Gun("Empty", new Vector3(0, 0.5f, 1.4f), 0);
        Game.Press(E);
        Assert.Same(P.Hands, P.SelectedWeapon);
        empty.gameObject.SetActive(false);
        var blaster = Level.Gun("Blaster", new Vector3(-0.4f, 0.5f, 1.4f));
        var zapper = Level.Gun("Zapper", new Vector3(0.4f, 0.5f, 1.4f));
        Game.Press(E);
        // Two presses take both guns, which fills the loadout.
        Game.Press(E);
        var duck = Level.Gun("Rubber Duck", new Vector3(0, 0.5f, 1.4f));
        Game.Press(E);
        // With the loadout full, the duck replaces the held zapper. The zapper goes back into the
        // world, active and collidable.
        Assert.Same(duck, P.SelectedWeapon);
        Assert.True(zapper.gameObject.activeSelf);
        Assert.True(zapper.GetComponent<Collider>().enabled);
        Game.Press(Q);
        Assert.Same(blaster, P.SelectedWeapon);
        Game.Press(Q);
        Assert.Same(duck, P.SelectedWeapon);
        // The order is blaster, then duck. Dropping the duck selects the blaster, and the next Q
        // lands on Hands in the freed slot.
        Game.Press(X);
        Assert.Same(blaster, P.SelectedWeapon);
        Game.Press(Q);
        Assert.Same(P.Hands, P.SelectedWeapon);
    }

    #endregion

    #region Collectibles

    [Fact]
    public void WalkingIntoACoinAddsItToTheCountAndTheHud()
    {
        Game.Start();
        // The coin is worth 5 and lies at z 3, so walking until Z passes 3 runs through it.
        var coin = Level.Pickup("Coin", 5, new Vector3(0, 1, 3));
        Walk(W, () => Z > 3);
        Assert.Equal(5, P.Collector.CoinCount);
        // CoinCount adds the coin's value, while CoinsCollected counts pickups: 5 against 1.
        Assert.Equal(1, GameManager.Singleton.CoinsCollected);
        Assert.Equal("5", GameObject.Find("Coin Count").GetComponent<TextMeshProUGUI>().text);
        Assert.True(coin.GetComponent<AudioSource>().isPlaying);
        Assert.True(coin.transform.Find("Burst").GetComponent<ParticleSystem>().isPlaying);
        Assert.False(coin.transform.Find("Spin").gameObject.activeSelf);
        // Sound and burst play and the spin child hides at once; the coin object itself is
        // disabled within 120 frames.
        Host.Step(120);
        Assert.False(coin.activeSelf);
        // A pool shows it again: it counts again.
        coin.transform.position = P.transform.position + Vector3.up;
        coin.SetActive(true);
        Host.Step();
        // Re-enabling the coin lets it count again: 5 + 5 = 10.
        Assert.Equal(10, P.Collector.CoinCount);
    }

    [Fact]
    public void CollectiblesCountOnceHeartsHealToMaxTicketsCountAndFarOnesHide()
    {
        Game.Start();
        // Health is set to 2 through the private field so that the heart's healing can be seen.
        Host.Set(P.Health, "_currentHealth", 2);
        // All three pickups are placed at Vector3.up, on the spawned player, so they are collected
        // within the next frames.
        Level.Pickup("Heart", 10, Vector3.up);
        Level.Pickup("Ticket", 1, Vector3.up);
        var coin = Level.Pickup("Coin", 1, Vector3.up);
        var far = Level.Pickup("Coin", 1, new Vector3(0, 1, 50));
        Host.Step(2);
        // Moving a collected coin away and back while it stays active does not count it again, so
        // CoinCount ends at 1.
        coin.transform.position = new Vector3(0, 1, 20);
        Host.Step(2);
        coin.transform.position = Vector3.up;
        Host.Step(2);
        // A heart worth 10 on 2 health heals only up to MaxHealth.
        Assert.Equal(P.Health.MaxHealth, P.Health.CurrentHealth);
        Assert.Equal(1, GameManager.Singleton.TicketsCollected);
        Assert.Equal("Objective 1: Collect 3 train tickets (1/3)", UIManager.Singleton.ObjectiveTickets.text);
        Assert.Equal(1, P.Collector.CoinCount);
        // The coin at z 50 has its first child hidden, and moving it to z 30 shows it. The cutoff
        // distance therefore lies between 30 and 50.
        Assert.False(far.transform.GetChild(0).gameObject.activeSelf);
        far.transform.position = new Vector3(0, 1, 30);
        Host.Step();
        Assert.True(far.transform.GetChild(0).gameObject.activeSelf);
    }

    #endregion

    #region Checkpoints, plates and waypoints

    [Fact]
    public void WalkingIntoACheckpointShowsItsScreenSetsTheRespawnPointAndCountsItOnce()
    {
        Game.Start();
        var droid = Level.Trigger<Checkpoint>("Droid", new Vector3(0, 0, 3));
        Walk(W, () => Z > 5);
        Assert.True(UIManager.Singleton.CheckPointScreen.activeSelf);
        // The respawn point lands between z 1 and 2, short of the droid at z 3, not on it.
        Assert.InRange(GameManager.Singleton.RespawnPoint.z, 1, 2);
        Assert.Equal("Optional: Find 6 droids (1/6)", UIManager.Singleton.ObjectiveDroids.text);
        droid.transform.position = new Vector3(0, 0, -20);
        Host.Step();
        // Moving the droid away and back makes the player enter it again. The respawn point moves
        // to within 0.3 behind the player, but the droid count stays at 1.
        droid.transform.position = P.transform.position;
        Host.Step();
        Assert.InRange(GameManager.Singleton.RespawnPoint.z, Z - 0.3f, Z);
        Assert.Equal("Optional: Find 6 droids (1/6)", UIManager.Singleton.ObjectiveDroids.text);
        var second = Level.Trigger<Checkpoint>("Droid", new Vector3(0, 0, Z));
        Host.Step();
        Assert.Equal("Optional: Find 6 droids (2/6)", UIManager.Singleton.ObjectiveDroids.text);
        // A second droid raises the count to 2, and Checkpoints lists the droids in the order they
        // were touched.
        Assert.Equal(new List<GameObject> { droid.gameObject, second.gameObject }, GameManager.Singleton.Checkpoints);
    }

    [Fact]
    public void StandingOnAPressurePlateSinksItMovesItsGateAndFiresItsActivator()
    {
        Game.Start();
        // The plate sits under the spawned player with its gate at x 5. The false argument makes
        // it a non-toggle plate.
        var plate = Level.Plate(Vector3.zero, new Vector3(5, 0, 0), false, out var top, out var gate);
        int fired = 0;
        plate.GetComponent<Activator>().OnActivate += () => fired++;
        Host.Step(40);
        Assert.True(plate.Pressed);
        Assert.True(fired > 0);
        // After 40 frames the plate top has sunk to -0.1 and the gate has risen to 3.
        Assert.Equal(-0.1f, top.position.y, 3);
        Assert.Equal(3, gate.position.y, 3);
        Walk(W, () => !plate.Pressed);
        // Stepping off releases the plate, and within 40 frames both the top and the gate are back
        // at 0.
        Host.Step(40);
        Assert.False(plate.Pressed);
        Assert.Equal(0, top.position.y, 3);
        Assert.Equal(0, gate.position.y, 3);
    }

    [Fact]
    public void AProjectileRestingOnAPlatePressesItUntilItDespawns()
    {
        Game.Start();
        var plate = Level.Plate(new Vector3(0, 0, 6), new Vector3(5, 0, 6), false, out _, out var gate);
        // The plate's private trigger mask is narrowed to the Projectile layer, so only the bolt
        // can press it.
        Host.Set(plate, "_triggers", (LayerMask)LayerMask.GetMask("Projectile"));
        var bolt = UnityEngine.Object.Instantiate(Level.Prefabs.transform.Find("Bolt").gameObject, new Vector3(0, 0.5f, 6), Quaternion.identity);
        // Turning off disable-on-impact keeps the bolt from vanishing when it hits the plate, so
        // it comes to rest there.
        Host.Set(bolt.GetComponent<Projectile>(), "_disableOnImpact", false);
        Host.Step(60);
        Assert.True(plate.Pressed);
        Assert.Equal(3, gate.position.y, 3);
        Host.Step(120);
        // 120 frames later the bolt has despawned and the plate is released.
        Assert.False(plate.Pressed);
    }

    [Fact]
    public void ATogglePlateFlipsOnEachEntryOnly()
    {
        Game.Start();
        // Passing true makes a toggle plate. Moving the plate to z 10 and back stands in for
        // leaving and re-entering it without moving the player.
        var plate = Level.Plate(Vector3.zero, new Vector3(5, 0, 0), true, out _, out _);
        int fired = 0;
        plate.GetComponent<Activator>().OnActivate += () => fired++;
        Host.Step();
        Assert.True(plate.Pressed);
        plate.transform.position = new Vector3(0, 0, 10);
        Host.Step();
        // Leaving a toggle plate does not release it.
        Assert.True(plate.Pressed);
        plate.transform.position = Vector3.zero;
        Host.Step();
        Assert.False(plate.Pressed);
        plate.transform.position = new Vector3(0, 0, 10);
        Host.Step();
        plate.transform.position = Vector3.zero;
        Host.Step();
        Assert.True(plate.Pressed);
        // The activator fires only when the plate switches on. The three entries go on, off, on,
        // which gives 2 firings.
        Assert.Equal(2, fired);
    }

    [Fact]
    public void WaypointsFireOnEnterAndExitTheEndShowsOnceObjectivesAreMetAndStopsThePlayer()
    {
        Game.Start();
        // The waypoint lies behind the player at z -3, and the tuple sets its private trigger mask
        // to the Player layer.
        var waypoint = Level.Trigger<Waypoint>("Waypoint", new Vector3(0, 0, -3), ("_triggers", (LayerMask)LayerMask.GetMask("Player"))).GetComponent<Activator>();
        var log = new List<string>();
        waypoint.OnActivate += () => log.Add("enter");
        waypoint.OnDeactivate += () => log.Add("exit");
        Walk(S, () => Z < -6);
        // Walking through it logs one enter and then one exit.
        Assert.Equal(new[] { "enter", "exit" }, log);
        // The End object only appears after 3 tickets and 75 kills are set and a frame has run.
        Assert.Null(GameObject.Find("End"));
        GameManager.Singleton.TicketsCollected = 3;
        GameManager.Singleton.EnemiesKilled = 75;
        Host.Step();
        var ui = UIManager.Singleton;
        Assert.Equal("Objective: Get to the train", ui.ObjectiveTickets.text);
        // Once the objectives are met, the enemy and droid lines are hidden.
        Assert.False(ui.ObjectiveEnemies.gameObject.activeSelf);
        Assert.False(ui.ObjectiveDroids.gameObject.activeSelf);
        var end = GameObject.Find("End").transform.position;
        Walk(S, () => !P.Movement.CanMove);
        // The end stops the player within 3 units of its z.
        Assert.InRange(Z, end.z - 3, end.z + 3);
    }

    #endregion

    #region Chat and shop

    [Fact]
    public void InteractNearAnNpcOpensItsBubbleTypesEachSentenceThenCloses()
    {
        Game.Start();
        // The extra step before E lets the player register the NPC two units ahead before the
        // press.
        var bubble = Level.Npc(new Vector3(0, 1, 2), "Hello there.", "Bye.");
        var speech = bubble.transform.Find("Speech").gameObject;
        Host.Step();
        Game.Press(E);
        // 30 frames give the first sentence time to finish typing.
        Host.Step(30);
        Assert.True(speech.activeSelf);
        Assert.False(bubble.transform.Find("Press E").gameObject.activeSelf);
        Assert.Equal("Hello there.", Said(bubble));
        Assert.Same(bubble.GetComponentInChildren<CinemachineCamera>(), ActiveCamera);
        // During the chat, the bubble's camera is live and the bubble's forward lines up, within a
        // degree, with the direction from the player to the bubble.
        Assert.True(Vector3.Angle(bubble.transform.forward, bubble.transform.position - P.transform.position) < 1);
        Game.Press(E);
        Host.Step(30);
        Assert.Equal("Bye.", Said(bubble));
        // A press after the last sentence closes the bubble and shows the Press E prompt again,
        // and no punch was counted.
        Game.Press(E);
        Assert.False(speech.activeSelf);
        Assert.True(bubble.transform.Find("Press E").gameObject.activeSelf);
        Assert.Equal(0, P.Hands.ComboCounter);
    }

    [Fact]
    public void WalkingAwayEndsTheChatAndInteractFarAwayDoesNotChat()
    {
        Game.Start();
        const string Line = "Hello there. Mind the lava, it is hot.";
        var bubble = Level.Npc(new Vector3(0, 1, 2), Line);
        var speech = bubble.transform.Find("Speech").gameObject;
        Host.Step();
        Game.Press(E);
        Assert.True(speech.activeSelf);
        // Leaving while it types and chatting again types the sentence once.
        var npc = bubble.transform.parent;
        npc.position = new Vector3(0, 1, 20);
        Host.Step();
        npc.position = new Vector3(0, 1, 2);
        Host.Step();
        Game.Press(E);
        Host.Step(90);
        // After the chat was cut off mid-typing and restarted, the text equals Line exactly, with
        // no leftover characters.
        Assert.Equal(Line, Said(bubble));
        Walk(S, () => Z < -3);
        Assert.False(speech.activeSelf);
        // Walking away ends the chat and clears IsInteracting. E pressed from afar then opens
        // nothing.
        Assert.False(P.FrontChecker.IsInteracting);
        Game.Press(E);
        Assert.False(speech.activeSelf);
    }

    [Fact]
    public void AShopDropsItsLootAndThanksOnlyWithEnoughCoins()
    {
        Game.Start();
        var bubble = Level.Shop(new Vector3(0, 1, 2), 250, "Tickets, 250 coins.").GetComponentInChildren<TextBubble>();
        // 100 coins is less than the price of 250.
        Host.Set(P.Collector, "_coinCount", 100);
        Host.Step();
        Game.Press(E);
        Host.Step(60);
        Assert.Equal("Tickets, 250 coins.", Said(bubble));
        Assert.Null(GameObject.Find("Ticket"));
        // This press closes the unsuccessful chat before the coins are raised to 300 for a second
        // attempt.
        Game.Press(E);
        Host.Set(P.Collector, "_coinCount", 300);
        Host.Step();
        Game.Press(E);
        Host.Step(90);
        Assert.Equal("A fine choice! Come back anytime.", Said(bubble));
        // The purchase takes 250 from 300 and the HUD shows the remaining 50.
        Assert.Equal("50", GameObject.Find("Coin Count").GetComponent<TextMeshProUGUI>().text);
        var dropped = GameObject.Find("Ticket");
        Assert.NotNull(dropped);
        // The dropped ticket must lie more than 1 unit from (-3, 1, 2).
        Assert.True(Vector3.Distance(dropped.transform.position, new Vector3(-3, 1, 2)) > 1);
    }

    #endregion
}
