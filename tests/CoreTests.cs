// The jobs that need only the core: the small helpers and the pooler (J28), the editor tools (J29),
// platforms and rotators (J24) and Health's own rules (J11).
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives single components in isolation through the Level, Host and Game helpers. Each fact builds
/// objects, sets private fields by name, advances frames with Host.Step and then asserts on active
/// state, transforms, logs or Health values. A frame counts as a sixtieth of a second, so a 0.5 s
/// delay falls between 25 and 35 steps. Components that read their fields on start-up are built
/// inactive, set up and only then activated. Logs captures console output around a single call.
/// Every fact begins with Game.Start, so none relies on a scene left by another.
/// </summary>
public class CoreTests
{
    // An object built inactive, as a scene holds it before it loads: its fields are set first.
    static GameObject Inactive(string name, Vector3 position = default)
    {
        var go = Level.Make(name, null, position);
        // Adding components to an inactive object delays their start-up until SetActive(true), so
        // fields set in between are already in place when it runs.
        go.SetActive(false);
        return go;
    }

    // What is logged while the action runs, as "Type: message".
    static List<string> Logs(Action action)
    {
        var logs = new List<string>();
        Application.LogCallback log = (message, stack, type) => logs.Add(type + ": " + message);
        Application.logMessageReceived += log;
        // The finally unsubscribes even when the action throws or an assertion inside it fails, so
        // the handler never picks up messages from later code.
        try { action(); }
        finally { Application.logMessageReceived -= log; }
        return logs;
    }

    static Health MakeHealth(int max, params (string field, object value)[] fields)
    {
        var go = Inactive("Target");
        var health = Level.Add<Health>(go, fields);
        // Max health and a life count of 2 are set after the given fields but still before
        // activation. Two lives let the death in the Health fact leave LivesRemaining at 1.
        Host.Set(health, "_maxHealth", max);
        Host.Set(health, "_maxLife", 2);
        go.SetActive(true);
        // One step runs the freshly activated component's first frame before the caller touches
        // it.
        Host.Step();
        return health;
    }

    /// <summary>
    /// Only damage and power vary between calls; the point is the origin, the direction is forward
    /// and the last argument is 0.
    /// </summary>
    static void Hit(Health health, int damage, float power) => health.TakeDamage(damage, Vector3.zero, Vector3.forward, power, 0);

    [Fact]
    public void SmallHelpersDisableHideReattachAndDestroy()
    {
        Game.Start();
        var timed = Inactive("Timed");
        Level.Add<AutoDisabler>(timed, ("_delay", 0.5f));
        timed.SetActive(true);
        // 25 steps are about 0.42 s, short of the 0.5 s delay; 10 more reach about 0.58 s, past
        // it.
        Host.Step(25);
        Assert.True(timed.activeSelf);
        Host.Step(10);
        Assert.False(timed.activeSelf);

        var target = Level.Make("Temp Target");
        target.AddComponent<TempEnemyTarget>();
        // 590 steps, about 9.8 s, leave the target active, and 20 more, about 10.2 s, switch it
        // off.
        Host.Step(590);
        Assert.True(target.activeSelf);
        Host.Step(20);
        Assert.False(target.activeSelf);

        var hidden = Level.Make("Hidden");
        // Hide deactivates immediately, with no step in between.
        hidden.AddComponent<Deactivator>().Hide();
        Assert.False(hidden.activeSelf);

        // A stopped effect goes back to its parent object at zero local pose, or is destroyed.
        var holder = Level.Make("Holder", null, new Vector3(3, 0, 0));
        var effect = Level.Make("Effect", null, new Vector3(9, 9, 9));
        effect.transform.eulerAngles = new Vector3(0, 45, 0);
        Level.Add<HS_CallBackParent>(effect, ("parentObject", holder.transform));
        var loose = Level.Make("Loose");
        loose.AddComponent<HS_CallBackParent>();
        // Each object's particles are stopped right after playing, and the checks that follow run
        // before any further step.
        foreach (var go in new[] { effect, loose })
        {
            var particles = go.AddComponent<ParticleSystem>();
            particles.Play();
            particles.Stop();
        }
        Assert.Same(holder.transform, effect.transform.parent);
        // A zero local pose under the holder at (3, 0, 0) puts the effect's world position there
        // as well, discarding its own (9, 9, 9) and its 45-degree turn.
        Assert.True(effect.transform.position == holder.transform.position);
        Assert.True(effect.transform.localRotation == Quaternion.identity);

        DestroyHelper.Destroy(hidden);
        // Destruction waits for the end of the frame. Both objects therefore still test true here
        // and are gone only after the next step.
        Assert.True(loose && hidden);
        Host.Step();
        Assert.False(loose || hidden);
    }

    [Fact]
    public void ThePoolerSpawnsInTheWorldAndOnTheCanvasDisablesAndWarnsOfMissingPools()
    {
        Game.Start(false);
        var pooler = ObjectPooler.Singleton;
        var popup = new GameObject("Popup", typeof(RectTransform));
        popup.SetActive(false);
        // Neither pool is given a tag; the spawn calls below find them by the prefab names Spark
        // and Popup.
        pooler._pools.Add(new ObjectPooler.Pool { prefab = Inactive("Spark"), size = 2 });
        pooler._pools.Add(new ObjectPooler.Pool { prefab = popup, size = 1 });
        Host.Step();

        var a = pooler.SpawnFromPool("Spark", new Vector3(1, 2, 3));
        var b = pooler.SpawnFromPool("Spark", Vector3.zero, Quaternion.Euler(0, 90, 0));
        Assert.True(a.activeSelf && b.activeSelf && a != b);
        Assert.True(a.transform.position == new Vector3(1, 2, 3));
        Assert.True(b.transform.rotation == Quaternion.Euler(0, 90, 0));
        // DisableFromPool hands back a, the first one spawned, and deactivates it. The next spawn
        // then returns b, not the just-freed a.
        Assert.Same(a, pooler.DisableFromPool("Spark"));
        Assert.False(a.activeSelf);
        Assert.Same(b, pooler.SpawnFromPool("Spark", Vector3.one));

        var shown = pooler.SpawnOnCanvas("Popup", new Vector3(10, 20, 0));
        Assert.True(shown.activeSelf);
        // The canvas spawn is checked by the RectTransform's local position rather than its world
        // position.
        Assert.True(shown.GetComponent<RectTransform>().localPosition == new Vector3(10, 20, 0));

        // An unknown tag returns null and logs exactly one warning, captured as "Type: message".
        var logs = Logs(() => Assert.Null(pooler.SpawnFromPool("Nothing", Vector3.zero)));
        Assert.Equal(new[] { "Warning: Pool with tag Nothing doesn't exist." }, logs);
    }

    [Fact]
    public void EditorToolsFollowInEditModeStripRagdollsAndReportLayers()
    {
        Game.Start();
        var leader = Level.Make("Leader", null, new Vector3(1, 0, 0));
        var follower = Inactive("Follower", new Vector3(1, 2, 3));
        Level.Add<LockPositionEditor>(follower, ("objectToFollow", leader.transform));
        try
        {
            // Edit mode is switched on before the follower activates. The finally switches it off
            // even if an assertion fails, so the rest of this fact and the other facts run in play
            // mode.
            Host.EditMode = true;
            follower.SetActive(true);
            leader.transform.position = new Vector3(5, 0, 0);
            Host.Step();
            // The leader moved from x 1 to x 5 and the follower's x went with it, while its y of 2
            // and z of 3 stayed.
            Assert.True(follower.transform.position == new Vector3(5, 2, 3));
        }
        finally { Host.EditMode = false; }
        var played = Level.Make("Played").AddComponent<LockPositionEditor>();
        // Outside edit mode the component is already disabled right after AddComponent.
        Assert.False(played.enabled);

        var ragdoll = Level.Make("Ragdoll", null, new Vector3(20, 0, 20));
        var remover = ragdoll.AddComponent<RagdollRemover>();
        foreach (var name in new[] { "Hips", "Head" })
        {
            var bone = Level.Make(name, ragdoll.transform);
            bone.AddComponent<Rigidbody>().isKinematic = true;
            bone.AddComponent<CharacterJoint>();
            bone.AddComponent<CapsuleCollider>();
        }
        // One capsule per bone plus a sphere and a box on the root make the four colliders counted
        // after the first step.
        ragdoll.AddComponent<SphereCollider>();
        ragdoll.AddComponent<BoxCollider>();
        Host.Step();
        Assert.Equal(4, ragdoll.GetComponentsInChildren<Collider>().Length);
        // Removal stays off until this flag is set. The next step strips every collider, rigidbody
        // and joint, the root's own colliders included, yet keeps both bone objects.
        Host.Set(remover, "_removeRagdoll", true);
        Host.Step();
        Assert.Empty(ragdoll.GetComponentsInChildren<Collider>());
        Assert.Empty(ragdoll.GetComponentsInChildren<Rigidbody>());
        Assert.Empty(ragdoll.GetComponentsInChildren<CharacterJoint>());
        Assert.Equal(2, ragdoll.transform.childCount);

        var layers = ragdoll.AddComponent<LayerManager>();
        // With the names the component starts with, CreateLayers logs nothing.
        Assert.Empty(Logs(layers.CreateLayers));
        Host.Set(layers, "layerNames", new[] { "Player", "", "Secret" });
        // Player raises no warning; the empty entry and Secret raise one each, in list order.
        Assert.Equal(new[] { "Warning: Layer name cannot be empty.", "Warning: Layer Secret does not exist." }, Logs(layers.CreateLayers));
        Host.Set(layers, "layerNames", new string[0]);
        Assert.Equal(new[] { "Warning: No layer names provided." }, Logs(layers.CreateLayers));
    }

    [Fact]
    public void PlatformsLoopThroughTheirPointsAndRotatorsSpin()
    {
        Game.Start();
        var a = Level.Make("A", null, new Vector3(1, 0, 0));
        var b = Level.Make("B", null, new Vector3(1, 0, 1));
        var platform = Inactive("Platform");
        Level.Add<Platform>(platform, ("_destinations", new[] { a.transform, b.transform }), ("_speed", 6.6f));
        var spinner = Inactive("Spinner");
        Level.Add<Rotator>(spinner, ("_rotationAxis", Vector3.up), ("_rotationSpeed", 60f));
        platform.SetActive(true);
        spinner.SetActive(true);

        // 0.11 a frame: 10 frames to A, one to turn, 10 to B, one to turn, 10 back to A.
        Host.Step(10);
        Assert.True(platform.transform.position == a.transform.position);
        Host.Step(11);
        Assert.True(platform.transform.position == b.transform.position);
        Host.Step(11);
        Assert.True(platform.transform.position == a.transform.position);
        // 32 steps at 60 degrees a second turn the spinner 32 degrees about y, compared to two
        // decimals.
        Assert.Equal(32f, spinner.transform.eulerAngles.y, 2);
    }

    [Fact]
    public void HealthStunsByPowerTakesOneHitAWindowDiesAtZeroAndRevives()
    {
        Game.Start();
        var health = MakeHealth(3, ("_recoverStunNormal", 1f), ("_recoverStunHard", 2f), ("_isInvinsibleOnDamage", true));
        int recovers = 0, deaths = 0;
        health.OnRecover += () => recovers++;
        health.OnDeath += (h, point, direction, power) => deaths++;

        health.IsInvinsible = true;
        // While IsInvinsible is set, a hard hit neither lowers health nor stuns; the flag is
        // cleared before the next hit.
        Hit(health, 1, 10);
        Assert.Equal(3, health.CurrentHealth);
        Assert.False(health.IsStunned);
        health.IsInvinsible = false;

        // A hard hit stuns for 2 s; no more damage until stun + 1 s recover have passed.
        Hit(health, 1, 10);
        // This second hit falls inside the window and is ignored, so health stays at 2 after both
        // hits.
        Hit(health, 1, 10);
        Assert.Equal(2, health.CurrentHealth);
        Assert.True(health.IsStunned);
        Assert.Equal(2f, health.StunRecoverTime);
        // 125 steps are about 2.08 s: the 2 s stun has ended and OnRecover has fired once, but the
        // extra second is not over.
        Host.Step(125);
        Assert.False(health.IsStunned);
        Assert.Equal(1, recovers);
        // Still inside the window, this hit leaves health at 2, yet StunRecoverTime now reads 1
        // for power 6.
        Hit(health, 1, 6);
        Assert.Equal(2, health.CurrentHealth);
        Assert.Equal(1f, health.StunRecoverTime);
        // After 60 more steps, about 3.08 s in all, the hit at power 5 lands and its stun time
        // reads 0.5.
        Host.Step(60);
        Hit(health, 1, 5);
        Assert.Equal(1, health.CurrentHealth);
        Assert.Equal(0.5f, health.StunRecoverTime);

        // AddHealth stops at the maximum: 1 plus 5 reads 3.
        health.AddHealth(5);
        Assert.Equal(3, health.CurrentHealth);
        // 95 steps, about 1.58 s, outlast the 0.5 s stun plus the 1 s window, so the killing hit
        // counts.
        Host.Step(95);
        // Five damage from 3 ends at 0, not below; one of the two lives is used and OnDeath fires
        // once.
        Hit(health, 5, 1);
        Assert.True(health.IsDead);
        Assert.Equal(0, health.CurrentHealth);
        Assert.Equal(1, health.LivesRemaining);
        Assert.Equal(1, deaths);
        Host.Step(95);
        // About 1.58 s after death the object has switched itself off.
        Assert.False(health.gameObject.activeSelf);

        // The object is reactivated before Revive, which restores full health and clears IsDead.
        health.gameObject.SetActive(true);
        health.Revive();
        Assert.Equal(3, health.CurrentHealth);
        Assert.False(health.IsDead);
    }
}
