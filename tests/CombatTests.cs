// Combat on the Level: aim, shoot, projectiles, melee, damage and death, hazards, loot, breakables.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using Xunit;

public class CombatTests
{
    /// <summary>
    /// Control paths for aim, fire and interact, shared by every test here.
    /// </summary>
    const string Aim = "<Mouse>/rightButton", Fire = "<Mouse>/leftButton", Interact = "<Keyboard>/e";

    // Loads the level and lets build add what the test needs before the first frame, so that
    // ObjectPooler.Start sees its pools; then plays the intro and the 1.3 s of invincibility after it.
    static void Begin(System.Action build = null)
    {
        Game.Start(false);
        build?.Invoke();
        // Intro seconds are turned into steps at 60 a second and rounded up, then 82 steps cover
        // the 1.3 s; an intro of 2 s gives 120 + 82 = 202 steps.
        Host.Step(Mathf.CeilToInt(Level.IntroLength * 60) + 82);
    }

    static GameObject Pool(GameObject prefab, int size = 5)
    {
        // Works only when called from Begin's build action, before the pooler's Start reads its
        // pools; it returns the prefab so the call can be used inline.
        ObjectPooler.Singleton._pools.Add(new ObjectPooler.Pool { prefab = prefab, size = size });
        return prefab;
    }

    /// <summary>
    /// Returned objects stay in the dictionary, so only the active ones count as spawned.
    /// </summary>
    static List<GameObject> Spawned(string pool) => ObjectPooler.Singleton._poolDictionary[pool].Where(o => o.activeSelf).ToList();

    // A gun the player holds from the start (Loadout's default weapons).
    static Weapon Gun(int ammo, params (string, object)[] fields)
    {
        var gun = Level.Gun("Blaster", new Vector3(3, 1, 0), ammo, fields);
        // The player's default weapons become just this gun, set before the first frame.
        Host.Set(Game.Player.Loadout, "_defaultWeapons", new[] { gun.gameObject });
        return gun;
    }

    static void Hold(string control, int frames)
    {
        // Unlike Game.Press, this leaves the control held; the caller releases it.
        Host.Hold(control);
        Host.Step(frames);
    }

    static float Speed(GameObject o) => o.GetComponent<Rigidbody>().linearVelocity.magnitude;

    #region J4 aim

    [Fact]
    public void HoldingAimShowsTheReticleZoomsInAndAimsAtWhatTheViewHits()
    {
        // The wall is one unit thick and centred at z 8.5, so its front face is at z 8, where the
        // aim target must land.
        Begin(() => Level.Box(Level.Make("Wall", null, new Vector3(0, 0, 8.5f)), new Vector3(40, 40, 1)));
        var aimer = Game.Player.Aimer;
        var orbit = GameManager.Singleton.Cam.GetComponent<CinemachineOrbitalFollow>();
        Hold(Aim, 30);
        Assert.True(aimer.IsAiming);
        Assert.True(UIManager.Singleton.Reticle.activeSelf);
        Assert.Equal(1f, aimer.AimConstraint.weight);
        Assert.Equal(8f, aimer.Target.position.z, 2);
        // After thirty steps the orbit and offset are still closing in on 1.5 and 1, hence the
        // ranges.
        Assert.InRange(orbit.Orbits.Center.Radius, 1.5f, 1.6f);
        Assert.InRange(GameManager.Singleton.Cam.GetComponent<CinemachineCameraOffset>().Offset.x, 0.9f, 1f);
        Host.Release(Aim);
        Host.Step(30);
        Assert.False(aimer.IsAiming);
        Assert.False(UIManager.Singleton.Reticle.activeSelf);
        Assert.InRange(orbit.Orbits.Center.Radius, 3.4f, 3.5f);
    }

    [Fact]
    public void AimingReachesTenUnitsOverNothingStopsOnAHitAndToggles()
    {
        // With the cliff off, nothing lies ahead of the view, so the target stays about ten units
        // from the camera.
        Begin(() => GameObject.Find("Cliff").SetActive(false));
        var aimer = Game.Player.Aimer;
        Hold(Aim, 5);
        Assert.InRange(Vector3.Distance(aimer.Target.position, Camera.main.transform.position), 10f, 10.6f);
        // Taking a hit ends aiming and hides the reticle even though the aim button is still held.
        Game.Player.Health.TakeDamage(1, Vector3.zero, Vector3.zero, 0, 1);
        Host.Step(5);
        Assert.False(aimer.IsAiming);
        Assert.False(UIManager.Singleton.Reticle.activeSelf);
        Host.Release(Aim);
        Host.Step(60);
        // Sixty steps after release, the first Toggle starts aiming within thirty steps and the
        // second ends it within one.
        InputManager.Singleton.Toggle();
        Host.Step(30);
        Assert.True(aimer.IsAiming);
        InputManager.Singleton.Toggle();
        Host.Step();
        Assert.False(aimer.IsAiming);
    }

    [Fact]
    public void AnEnemyAimsAtThePlayerUntilAHitStunsIt()
    {
        Begin();
        var enemy = Level.Enemy();
        // Patrol is turned off on the template before it is copied, so the copy does not patrol.
        Host.Set(enemy.GetComponent<AINavigation>(), "_canPatrol", false);
        // The copy stands five units ahead of the player, facing it along -z; a hit ends its aim
        // within two steps.
        var aimer = Object.Instantiate(enemy, new Vector3(0, 0, 5), Quaternion.LookRotation(Vector3.back)).GetComponent<Aimer>();
        Host.Step(70);
        Assert.True(aimer.IsAiming);
        aimer.GetComponent<Health>().TakeDamage(1, Vector3.zero, Vector3.back, 0, 1);
        Host.Step(2);
        Assert.False(aimer.IsAiming);
    }

    #endregion

    #region J5 shoot, J6 projectiles

    [Fact]
    public void FireShootsOnceAnEmptyWeaponIsDroppedAndDespawns()
    {
        Weapon gun = null;
        Begin(() => gun = Gun(2));
        Game.Press(Fire, 10);
        // One press fires one bolt at about 20 units a second and spends one round, which the HUD
        // shows.
        var bolt = Assert.Single(Spawned("Bolt"));
        Assert.InRange(Speed(bolt), 19.5f, 20.5f);
        Assert.Equal(1, gun.CurrentAmmo);
        Assert.Equal("1", UIManager.Singleton.AmmoCount.GetComponent<TextMeshProUGUI>().text);
        Game.Press(Fire, 10);
        // Firing the last round drops the gun: no pickup is selected, the hands become the weapon,
        // the gun's collider is back on, and sixty steps later it is inactive.
        Assert.Equal(0, gun.CurrentAmmo);
        Assert.Null(Game.Player.Loadout.SelectedPickup);
        Assert.Same(Game.Player.Hands, Game.Player.SelectedWeapon);
        Assert.True(gun.GetComponent<Collider>().enabled);
        Host.Step(60);
        Assert.False(gun.gameObject.activeSelf);
    }

    [Fact]
    public void AutomaticWeaponsFireAtTheirRateAndChargedOnesLaunchOnReleaseWithTheChargedPower()
    {
        Weapon gun = null;
        Begin(() => gun = Gun(10, ("_isAutomatic", true), ("_rateOfFire", 0.25f)));
        // Fifty held steps are about 0.83 s; at one shot per 0.25 s that is shots at 0, 0.25, 0.5
        // and 0.75 s, so 10 becomes 6, and nothing fires after release.
        Hold(Fire, 50);
        Assert.Equal(6, gun.CurrentAmmo);
        Host.Release(Fire);
        Host.Step(30);
        Assert.Equal(6, gun.CurrentAmmo);

        // Begin reloads the level, so this charged gun replaces the automatic one.
        Begin(() => gun = Gun(3, ("_canChargeShot", true), ("_minPower", 5f), ("_maxPower", 8f), ("_chargeSpeed", 30f)));
        Hold(Fire, 40);
        // While held, power reaches the maximum of 8 and nothing is launched.
        Assert.True(gun.IsChargingShot);
        Assert.Equal(8f, gun.CurrentPower);
        Assert.Empty(Spawned("Bolt"));
        Host.Release(Fire);
        Host.Step();
        // The release launches one bolt at the charged power, about 8, spends a round and resets
        // power to the minimum of 5.
        Assert.InRange(Speed(Assert.Single(Spawned("Bolt"))), 7.9f, 8.3f);
        Assert.Equal(2, gun.CurrentAmmo);
        Assert.Equal(5f, gun.CurrentPower);
    }

    [Fact]
    public void ALoadoutWithoutAnAimerHoldsAGunThatHasShotAlongTheHand()
    {
        Weapon gun = null;
        Begin(() => gun = Level.Gun("Blaster", new Vector3(3, 1, 0), 3));
        var carrier = Level.Make("Carrier");
        var hand = Level.Make("Hand", carrier.transform, Vector3.up).transform;
        // A bare carrier with a hand one unit up and a hold point in it, but no Aimer; its Loadout
        // methods are called directly, awake before start, with Health already on the object.
        var loadout = Level.Add<Loadout>(carrier, ("_hand", hand), ("_holdingPoint", Level.Make("Hold", hand).transform));
        carrier.AddComponent<Health>();
        loadout.AwakeMe();
        loadout.StartMe();
        loadout.PickUp(gun.GetComponent<Collider>());
        gun.FirePress();
        loadout.LateUpdateMe();
        // After a shot, LateUpdateMe turns the gun to the hand's rotation.
        Assert.True(gun.transform.rotation == hand.rotation);
    }

    [Fact]
    public void AProjectileDamagesWhatItHitsWithKnockBackAndStops()
    {
        Health target = null;
        Begin(() => { Gun(3); target = Level.Dummy(new Vector3(0.4f, 1.2f, 6)); });
        Vector3 knockBack = default;
        target.OnDamageTaken += (damage, direction, power, recover) => knockBack = direction;
        Game.Press(Fire);
        Host.Step(20);
        // One bolt takes the dummy from 10 to 9.
        Assert.Equal(9, target.CurrentHealth);
        // The knock-back passed to OnDamageTaken has y exactly 2 and z above 0.9, along the bolt's
        // flight; afterwards the bolt is back in the pool.
        Assert.Equal(2f, knockBack.y);
        Assert.True(knockBack.z > 0.9f);
        Assert.Empty(Spawned("Bolt"));
    }

    [Fact]
    public void AProjectileSparesIgnoredLayersHitsAsATriggerAndDespawnsAfterItsTime()
    {
        Health ghost = null, target = null;
        // The ghost, on the Player layer, stands under the bolt; the target stands under a bolt
        // from a second pool, Spark, made as a trigger.
        Begin(() => { Pool(Level.Bolt("Spark", true)); ghost = Level.Dummy(new Vector3(3, 1, 3), "Player"); target = Level.Dummy(new Vector3(-3, 1, 3)); });
        var bolt = ObjectPooler.Singleton.SpawnFromPool("Bolt", new Vector3(3, 2, 3));
        // Ignoring the Player layer lets the bolt pass the ghost without harming it and stay
        // active.
        bolt.GetComponent<Projectile>().IgnoreLayers = LayerMask.GetMask("Player");
        ObjectPooler.Singleton.SpawnFromPool("Spark", new Vector3(-3, 2, 3));
        Host.Step(60);
        Assert.Equal(10, ghost.CurrentHealth);
        Assert.True(bolt.activeSelf);
        Assert.Equal(9, target.CurrentHealth);
        Assert.Empty(Spawned("Spark"));
        // The bolt's lifetime runs out between 61 and 125 steps after it spawned.
        Host.Step(65);
        Assert.False(bolt.activeSelf);
    }

    #endregion

    #region J7 melee

    [Fact]
    public void InteractWithNothingAroundPunchesEachHealthOnceASwing()
    {
        Health target = null;
        Begin(() =>
        {
            target = Level.Dummy(new Vector3(0, 1, 1.5f));
            // A second contact point on the Player layer, so one swing has two fists that could
            // reach the dummy 1.5 ahead.
            var fist = Level.Add<Interactor>(Level.Make("Other Fist", Game.Player.transform, new Vector3(0, 1.2f, 0.7f), "Player"));
            Game.Player.Hands.ContactPoints.Add(fist);
        });
        Game.Press(Interact);
        Assert.Equal(1, Game.Player.Hands.ComboCounter);
        Host.Step(30);
        // 10 down to 8 is one punch, not two, and the player's own 6 health is untouched by its
        // extra fist.
        Assert.Equal(8, target.CurrentHealth);
        Assert.Equal(6, Game.Player.Health.CurrentHealth);
        var impact = Assert.Single(Spawned("Impact"));
        // The impact effect is placed at z 1.
        Assert.Equal(1f, impact.transform.position.z);
    }

    [Fact]
    public void AHeldGunWithoutContactPointsSwingsFromItself()
    {
        Health target = null;
        Begin(() => { Gun(3); target = Level.Dummy(new Vector3(0, 1, 1.5f)); });
        // With a gun held and no contact points on it, the swing still takes the dummy to 8.
        Game.Press(Interact);
        Host.Step(30);
        Assert.Equal(8, target.CurrentHealth);
    }

    [Fact]
    public void SwingsComboOneTwoThreeAndBackWithinTheirWindowAndTwoAirSwingsSlowTheFall()
    {
        Begin();
        var hands = Game.Player.Hands;
        var swings = new List<int>();
        hands.OnMelee += swings.Add;
        // Four presses ten steps apart run the combo 1, 2, 3 and wrap to 1; sixty idle steps reset
        // the counter.
        for (int i = 0; i < 4; i++)
        {
            Game.Press(Interact);
            Host.Step(10);
        }
        Host.Step(60);
        Assert.Equal(new[] { 1, 2, 3, 1 }, swings);
        Assert.Equal(0, hands.ComboCounter);
        // A press twenty steps after the last continues the combo to 2; one sixty steps later
        // starts again at 1.
        Game.Press(Interact);
        Host.Step(20);
        Game.Press(Interact);
        Host.Step(60);
        Game.Press(Interact);
        Assert.Equal(new[] { 1, 2, 3, 1, 1, 2, 1 }, swings);

        var movement = Game.Player.Movement;
        // At height 100 the player is airborne; each of the first two air swings sets gravity to
        // 0.35 for less than 35 steps, and a third leaves it at 1.
        Game.Player.transform.position = Vector3.up * 100;
        Host.Step(10);
        Game.Press(Interact);
        Assert.Equal(0.35f, movement.GravityMultiplier);
        Host.Step(35);
        Assert.Equal(1f, movement.GravityMultiplier);
        Game.Press(Interact);
        Assert.Equal(0.35f, movement.GravityMultiplier);
        Host.Step(35);
        Game.Press(Interact);
        Assert.Equal(1f, movement.GravityMultiplier);
        Assert.False(movement.IsGrounded);
    }

    #endregion

    #region J11 damage and death, J13 hazards

    /// <summary>
    /// Six damage, the player's full health, so a hit that lands kills.
    /// </summary>
    static void Kill() => Game.Player.Health.TakeDamage(6, Vector3.zero, Vector3.back, 5, 1);

    [Fact]
    public void DeathRagdollsShowsGameOverThenRespawnsAtTheCheckpoint()
    {
        Begin();
        var player = Game.Player;
        // With a checkpoint added, death respawns the player at RespawnPoint instead of
        // restarting.
        GameManager.Singleton.AddCheckpoint(Level.Make("Checkpoint"));
        GameManager.Singleton.RespawnPoint = new Vector3(5, 0, 5);
        // Dying while aiming, as lava kills, ends the aim.
        Hold(Aim, 20);
        player.Health.Die(Vector3.zero, Vector3.back, 5);
        Host.Step();
        Host.Release(Aim);
        Assert.True(player.Health.IsDead);
        Assert.True(player.Ragdoll.Enabled);
        Assert.Equal("Hips", GameManager.Singleton.Cam.Target.name);
        // Game over shows between 126 and 135 steps after death; 170 steps later the player is
        // back at full health at (5, 0, 5), with the camera on it again.
        Host.Step(125);
        Assert.False(UIManager.Singleton.GameOver.activeSelf);
        Host.Step(10);
        Assert.True(UIManager.Singleton.GameOver.activeSelf);
        Host.Step(170);
        Assert.True(player.gameObject.activeSelf);
        Assert.False(player.Health.IsDead);
        Assert.Equal(6, player.Health.CurrentHealth);
        Assert.Equal(2, player.Health.LivesRemaining);
        Assert.True(Vector3.Distance(new Vector3(5, 0, 5), player.transform.position) < 0.01f);
        Assert.False(player.Ragdoll.Enabled);
        Assert.Same(player.transform, GameManager.Singleton.Cam.Target);
        Assert.True(UIManager.Singleton.Respawn.activeSelf);
        Assert.False(UIManager.Singleton.GameOver.activeSelf);
        Assert.False(player.Aimer.IsAiming || GameManager.Singleton.Cam.IsZoomingIn);
    }

    [Fact]
    public void ThePlayerIsInvincibleAfterTheIntroAndRestartsWithoutCheckpointsOrLives()
    {
        // Game.Start, unlike Begin, does not wait out the intro, so the first hit is ignored;
        // eighty steps later a hit counts.
        Game.Start();
        var health = Game.Player.Health;
        health.TakeDamage(1, Vector3.zero, Vector3.zero, 0, 1);
        Assert.Equal(6, health.CurrentHealth);
        Host.Step(80);
        health.TakeDamage(1, Vector3.zero, Vector3.zero, 0, 1);
        Assert.Equal(5, health.CurrentHealth);

        // A hit leaves the player invincible while stunned (0.5 s at power 0) and 1 s more.
        var game = GameManager.Singleton;
        // The last hit landed at step 80; one second later the player is still invincible, but 100
        // steps (about 1.67 s) after that hit the kill lands, past the 1.5 s.
        Host.Step(60);
        Kill();
        Assert.False(health.IsDead);
        Host.Step(40);
        Kill();
        // Without a checkpoint, death restarts: a new GameManager appears between 291 and 310
        // steps later.
        Host.Step(290);
        Assert.Same(game, GameManager.Singleton);
        Host.Step(20);
        Assert.NotSame(game, GameManager.Singleton);

        Begin();
        game = GameManager.Singleton;
        game.AddCheckpoint(Level.Make("Checkpoint"));
        // With one life left, death restarts even though a checkpoint exists.
        Host.Set(Game.Player.Health, "_livesRemaining", 1);
        Kill();
        Host.Step(310);
        Assert.NotSame(game, GameManager.Singleton);
    }

    [Fact]
    public void AHazardHurtsWithKnockBackOrKillsAtOnce()
    {
        Begin(() => Level.Hazard("Spikes", new Vector3(0, 0.5f, 1.5f), ("_damage", 1)));
        var player = Game.Player;
        // Thirty steps of W walk into spikes 1.5 ahead: one damage, and the player is thrown up
        // and back past the start.
        Hold("<Keyboard>/w", 30);
        Host.Release("<Keyboard>/w");
        Host.Step(10);
        Assert.Equal(5, player.Health.CurrentHealth);
        Assert.True(player.transform.position.y > 1);
        Assert.True(player.transform.position.z < 0);

        // Spikes beside the player throw it away from them, not back from where it faces.
        Begin(() => Level.Hazard("Spikes", new Vector3(0.9f, 0.5f, 0), ("_damage", 1)));
        Host.Step(10);
        Assert.Equal(5, Game.Player.Health.CurrentHealth);
        // Spikes at x 0.9 throw the player past x -0.5, with z still about 0.
        Assert.True(Game.Player.transform.position.x < -0.5f);
        Assert.Equal(0f, Game.Player.transform.position.z, 1);

        // Lava kills at once on contact.
        Begin(() => Level.Hazard("Lava", new Vector3(0, 0.5f, 1.5f), ("_instaKill", true)));
        Hold("<Keyboard>/w", 30);
        Assert.True(Game.Player.Health.IsDead);
        Assert.Equal(2, Game.Player.Health.LivesRemaining);
    }

    #endregion

    #region J22 loot, J23 breakables

    [Fact]
    public void InteractingWithALootBoxDropsItsItemsOneByOneOnce()
    {
        Begin(() =>
        {
            var coin = Level.Prefabs.transform.Find("Coin").gameObject;
            Level.Chest(new Vector3(0, 0.5f, 1.5f), ("_loot", new List<GameObject> { coin, coin, coin }));
        });
        Game.Press(Interact);
        // The first item drops on the press and one more every twenty steps, all beyond the chest
        // in +z.
        Assert.Single(Spawned("Coin"));
        Host.Step(20);
        Assert.Equal(2, Spawned("Coin").Count);
        Host.Step(20);
        Assert.Equal(3, Spawned("Coin").Count);
        Assert.All(Spawned("Coin"), c => Assert.True(c.transform.position.z > 1.5f));
        // Opening the chest does not count as a swing, and a press after the chest is empty drops
        // nothing more.
        Assert.Equal(0, Game.Player.Hands.ComboCounter);
        Host.Step(20);
        Game.Press(Interact);
        Host.Step(40);
        Assert.Equal(3, Spawned("Coin").Count);
    }

    [Fact]
    public void EndlessLootKeepsDroppingAndHealthDropsLootByItsRules()
    {
        var boxes = new List<LootBox>();
        var dummies = new List<Health>();
        Begin(() =>
        {
            // A Token prefab on the Collectible layer, pooled 12 deep: 3 from the endless chest
            // plus 3 + 1 + 2 from the dummies makes 9.
            var coin = Pool(Level.Make("Token", Level.Prefabs.transform, default, "Collectible"), 12);
            var loot = new List<GameObject> { coin, coin, coin };
            // The endless chest holds one token and drops one per press; three presses give three
            // tokens near x 0.
            Level.Chest(new Vector3(0, 0.5f, 1.5f), ("_loot", loot.Take(1).ToList()), ("_infiniteLoot", true), ("_dropAmount", 1));
            foreach (var rule in new[] { "_dropsLoot", "_dropsLootOnDeath", "_randomize" })
            {
                // Chests at x 3, 6 and 9, each with health 3 that drops through its own box and
                // stays after death.
                var box = Level.Chest(new Vector3(dummies.Count * 3 + 3, 0.5f, 5), ("_loot", loot), ("_dropAmount", 1));
                var health = Level.Add<Health>(box.gameObject, ("_maxHealth", 3), ("_dropsLoot", true), ("_lootBox", box), ("_disappearOnDeath", false));
                // _dropsLoot is already set, so the first chest keeps the per-hit rule; the others
                // add the on-death or randomized rule.
                if (rule != "_dropsLoot") Host.Set(health, rule, true);
                boxes.Add(box);
                dummies.Add(health);
            }
        });
        for (int i = 0; i < 3; i++)
        {
            Game.Press(Interact);
            Host.Step(30);
        }
        Assert.Equal(3, Spawned("Token").Count(c => c.transform.position.x < 1));
        for (int hit = 0; hit < 3; hit++)
        {
            // Three rounds of one damage take every dummy from 3 to 0; tokens are matched to a box
            // by spawning exactly at its position.
            foreach (var health in dummies) health.TakeDamage(1, Vector3.zero, Vector3.zero, 0, 1);
            Host.Step(30);
        }
        // Every hit drops; only the death drops; health 3 drops from 1 (Random.Range(1, 2)) down.
        Assert.Equal(new[] { 3, 1, 2 }, boxes.Select(b => Spawned("Token").Count(c => c.transform.position == b.transform.position)));
    }

    // Punches the level's crate of that name from the path beside it; its pieces, thrown out.
    static Transform[] Punch(string name, float x)
    {
        // Puts the player on the path at z -24.9 facing -z, toward the crate, and steps once
        // before punching.
        Game.Player.transform.position = new Vector3(x, 0, -24.9f);
        Game.Player.transform.rotation = Quaternion.LookRotation(Vector3.back);
        Host.Step();
        Game.Press(Interact);
        var crate = GameObject.Find(name);
        // The crate hides its renderer and collider rather than vanishing at once.
        Assert.False(crate.GetComponent<Renderer>().enabled);
        Assert.False(crate.GetComponent<Collider>().enabled);
        // The pieces are the Rigidbodies under the instantiated broken crate, found by its clone
        // name.
        var pieces = GameObject.Find("Broken Crate(Clone)").GetComponentsInChildren<Rigidbody>().Select(r => r.transform).ToArray();
        Host.Step(90);
        // Ninety steps later every piece is asleep 1.5 to 6 units from the crate, resting 0.1 to
        // 0.2 above the ground.
        Assert.All(pieces, p => Assert.True(p.GetComponent<Rigidbody>().IsSleeping()));
        Assert.All(pieces, p => Assert.InRange(Vector3.Distance(p.position, crate.transform.position), 1.5f, 6f));
        Assert.All(pieces, p => Assert.InRange(p.position.y, 0.1f, 0.2f));
        return pieces;
    }

    [Fact]
    public void ABreakableSwapsInPiecesThatFlyApartSinkAndGoWithIt()
    {
        Begin();
        var crate = GameObject.Find("Crate");
        var pieces = Punch("Crate", 44.6f);
        // After 360 more steps the pieces have sunk below ground; 240 after that, the crate and
        // its pieces are destroyed, which Unity's overloaded == reports as null.
        Host.Step(360);
        Assert.True(pieces[0].position.y < 0);
        Host.Step(240);
        Assert.True(crate == null);
        Assert.All(pieces, p => Assert.True(p == null));
    }

    [Fact]
    public void AnExplosiveBreakableSpawnsAnExplosionThatHurtsHealthAround()
    {
        Health far = null;
        Begin(() => far = Level.Dummy(new Vector3(20.5f, 0.5f, -26.4f)));
        Punch("Explosive Crate", 23.7f);
        var explosion = Assert.Single(Spawned("Explosion"));
        // The player at (23.7, 0, -24.9) is √(0.25 + 2.25) ≈ 1.58 from the explosion and drops
        // from 6 to 4; the dummy 3.2 away along x keeps 10.
        Assert.Equal(new Vector3(23.7f, 0.5f, -26.4f), explosion.transform.position);
        Assert.Equal(4, Game.Player.Health.CurrentHealth);
        Assert.Equal(10, far.CurrentHealth);
    }

    #endregion
}
