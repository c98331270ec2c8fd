// Enemies (J14), the spawner (J15) and squishing an enemy (J3), on the level with the player in it;
// then the rules they rest on.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Plays enemies against the player in the running level. Each fact starts the game, places
/// instances of the level's enemy prefab, steps frames until a condition holds, then checks AI
/// state, Animator bools, Health and AIManager's private attack queue. Prefab switches patrolling
/// per fact. Place turns each instance toward the origin or away from it, which decides whether it
/// faces the approaching player. Until bounds every wait by a frame count, so a missing behaviour
/// fails an assertion instead of hanging. AIManager lists new enemies only about a second after
/// placement, which is why several facts step 65 frames first.
/// </summary>
public class EnemyTests
{
    /// <summary>
    /// Read fresh on every use, so it follows the player as it walks or is teleported.
    /// </summary>
    static Vector3 P => Game.Player.transform.position;

    // The level's enemy prefab; one that does not patrol stands still until it has a target.
    static GameObject Prefab(bool patrols = true)
    {
        var prefab = Level.Enemy();
        // The flag is set on the prefab, so every instance placed after this inherits it.
        Host.Set(prefab.GetComponent<AINavigation>(), "_canPatrol", patrols);
        return prefab;
    }

    // An instance, facing the player's start or away from it.
    static Enemy Place(GameObject prefab, float x, float z, bool facing = true) => UnityEngine.Object.Instantiate(prefab,
        new Vector3(x, 0, z), Quaternion.LookRotation(new Vector3(x, 0, z) * (facing ? -1 : 1))).GetComponent<Enemy>();

    static bool Until(Func<bool> done, int frames = 600)
    {
        // done is tested before each step and once more after the loop, so a condition met on the
        // last allowed step still returns true.
        for (int i = 0; i < frames && !done(); i++) Host.Step();
        return done();
    }

    /// <summary>
    /// Fetched by reflection on every access, so callers see the manager's current list object.
    /// </summary>
    static List<Enemy> Queue => (List<Enemy>)typeof(AIManager).GetField("_attackQueue",
        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(AIManager.Singleton);

    [Fact]
    public void AnEnemyJoinsSpotsComesToAndHitsThePlayerThenDiesIntoTheObjective()
    {
        Game.Start();
        var enemy = Place(Prefab(false), 0, 13);
        // The extra 20-degree turn leaves it facing beside the player, so the later angle check
        // shows that it turned.
        enemy.transform.rotation *= Quaternion.Euler(0, 20, 0);
        // After 55 steps AIManager does not yet list the enemy; 10 more steps and it does.
        Host.Step(55);
        Assert.DoesNotContain(enemy, AIManager.Singleton.Enemies);
        Host.Step(10);
        Assert.Contains(enemy, AIManager.Singleton.Enemies);
        Assert.Null(enemy.AIRecon.Target);
        // Holding w walks the player from its start toward the enemy at z 13 until the enemy
        // targets it.
        Host.Hold("<Keyboard>/w");
        Assert.True(Until(() => enemy.AIRecon.Target == Game.Player.transform));
        Host.Release("<Keyboard>/w");
        Assert.True(enemy.GetComponent<Animator>().GetBool("Has Target"));
        Host.Step();
        // The angle is measured on the ground plane, so any height difference between the two is
        // ignored.
        Assert.True(Vector3.Angle(enemy.transform.forward, Vector3.ProjectOnPlane(P - enemy.transform.position, Vector3.up)) < 1);
        // The player hops as it comes: it keeps to the ground.
        Assert.True(Until(() => { if (Game.Player.Movement.IsGrounded) Game.Press("<Keyboard>/space"); return Vector3.Distance(enemy.transform.position, P) < 3; }));
        Assert.Equal(0f, enemy.transform.position.y, 3);
        Assert.True(Until(() => Game.Player.Health.CurrentHealth < 6));
        // Health is read on the first frame it drops below 6, so a single enemy hit costs 2.
        Assert.Equal(4, Game.Player.Health.CurrentHealth);
        Assert.InRange(Vector3.Distance(enemy.transform.position, P), 1f, 2.2f);

        // Three damage kills the unsquished enemy. The step lets the death take hold before the
        // agent, collider and objective text are checked.
        enemy.Health.TakeDamage(3, enemy.transform.position, Vector3.back, 1, 1);
        Host.Step();
        Assert.True(enemy.GetComponent<Animator>().GetBool("Is Dead"));
        Assert.False(enemy.GetComponent<Animator>().GetBool("Get Squished"));
        Assert.False(enemy.AINav.Agent.enabled);
        Assert.False(enemy.GetComponent<Collider>().enabled);
        Assert.Equal("Objective 2: Defeat 75 enemies (1/75)", UIManager.Singleton.ObjectiveEnemies.text);
    }

    [Fact]
    public void ASpawnerSpawnsItsCountOfPooledEnemiesAtItsPlaceOneByOne()
    {
        Game.Start();
        // With delay 1 and count 2, the first enemy appears about a second in and the second a
        // second after that.
        var spawner = Level.Add<Spawner>(Level.Make("Spawner", null, new Vector3(-40, 0, 0)), ("_spawnDelay", 1f), ("_initialCount", 2));
        // Only active enemies standing on the spawner's point count, which leaves out the level's
        // other enemies.
        Func<Enemy[]> spawned = () => AIManager.Singleton.Enemies.Where(e => e.isActiveAndEnabled && e.transform.position == spawner.transform.position).ToArray();
        Host.Step(55);
        Assert.Empty(spawned());
        Host.Step(10);
        var first = Assert.Single(spawned());
        Assert.Equal("Enemy(Clone)", first.name);
        Assert.Equal(spawner.transform.position, first.AINav.WalkPoint);
        Host.Step(60);
        Assert.Equal(2, spawned().Length);
        // Three more seconds add none: the spawner stops at its count of 2.
        Host.Step(180);
        Assert.Equal(2, spawned().Length);
    }

    [Fact]
    public void LandingOnAnEnemySquishesItAndBouncesThePlayerUpWhenFast()
    {
        Game.Start();
        var prefab = Prefab(false);
        // Both face away from the origin, where the player comes from; other stands at x 10, off
        // the player's path.
        var enemy = Place(prefab, 0, 6, false);
        var other = Place(prefab, 10, 0, false);
        Host.Hold("<Keyboard>/w");
        Until(() => P.z >= 3);
        // Two jump presses, 8 and 10 frames long, carry the player up and onto the enemy at z 6.
        Game.Press("<Keyboard>/space", 8);
        Game.Press("<Keyboard>/space", 10);
        Host.Release("<Keyboard>/w");
        Assert.True(Until(() => enemy.IsSquished, 60));
        Assert.True(enemy.Health.IsStunned);
        // Squishing stuns without costing health, which is still 3.
        Assert.Equal(3, enemy.Health.CurrentHealth);
        Assert.True(Game.Player.Movement.LandingSpeed <= 5);   // too slow to bounce
        // No upward launch appears within three steps of this slow landing.
        Assert.False(Until(() => Game.Player.Movement.LaunchVelocity.y > 0, 3));

        // A fast landing bounces the player, also off an enemy that cannot be squished.
        Host.Set(other, "_canBeSquished", false);
        // Dropped 5 units above other, the player lands fast enough to launch upward, and it
        // reports other as its ground.
        Game.Player.transform.position = other.transform.position + new Vector3(0, 5, 0);
        Assert.True(Until(() => Game.Player.Movement.LaunchVelocity.y > 10, 120));
        Assert.Equal(other.gameObject, Game.Player.Movement.Ground);
        Assert.False(other.IsSquished || other.Health.IsStunned);

        enemy.Health.TakeDamage(3, enemy.transform.position, Vector3.back, 1, 1);
        // Killing the squished enemy sets Get Squished, unlike the plain death in the first fact.
        Assert.True(enemy.GetComponent<Animator>().GetBool("Get Squished"));
    }

    [Fact]
    public void EnemiesTakeThePlayerInViewAlertThoseAroundAndLoseItOutOfRange()
    {
        Game.Start();
        var prefab = Prefab(false);
        // With chasing off, the enemies stay where they were placed, so targets change without
        // anyone moving.
        Host.Set(prefab.GetComponent<AINavigation>(), "_canChase", false);
        var seer = Place(prefab, 0, 13);
        var near = Place(prefab, 4, 17, false);
        var behind = Place(prefab, 6, 0, false);
        Host.Step(65);
        Host.Hold("<Keyboard>/w");
        Assert.True(Until(() => seer.AIRecon.Target));
        Host.Release("<Keyboard>/w");
        // near has no target on the frame seer gains one; it has the player within 70 steps.
        Assert.Null(near.AIRecon.Target);
        Assert.True(Until(() => near.AIRecon.Target, 70));
        Assert.Equal(Game.Player.transform, near.AIRecon.Target);
        Assert.Null(behind.AIRecon.Target);
        Assert.True(seer.GetComponent<Animator>().GetBool("Has Target"));

        // Teleporting the player 15 units to the side keeps near's target for at least a second;
        // both lose it later, within Until's 600 steps.
        Game.Player.transform.position = new Vector3(-15, 0, P.z);
        Host.Step(60);
        Assert.True(near.AIRecon.Target);
        Assert.True(Until(() => !seer.AIRecon.Target && !near.AIRecon.Target));
        Assert.False(seer.GetComponent<Animator>().GetBool("Has Target"));
        // behind, facing away near the origin, never takes a target during the whole fact.
        Assert.Null(behind.AIRecon.Target);
    }

    [Fact]
    public void TargetedEnemiesTakeRingPointsByIndexAndQueueThereOneAttackingAtATime()
    {
        Game.Start();
        var prefab = Prefab(false);
        // Invincibility keeps the player alive through the attacks of the 300 steps below.
        Game.Player.Health.IsInvinsible = true;
        // The three stand 6 units out at 0, 120 and 240 degrees around the player's start, all
        // facing it.
        var enemies = new[] { Place(prefab, 0, 6), Place(prefab, 5.2f, -3), Place(prefab, -5.2f, -3) };
        Assert.True(Until(() => enemies.All(e => e.AIRecon.Target)));
        // Index i gets the point at i times 120 degrees and radius 3, 3.5 or 4. For index 1 that
        // is 3.5 times (sin 120, cos 120), about (3.03, 0, -1.75) from the player.
        float[] radii = { 3, 3.5f, 4 };
        for (int i = 0; i < 3; i++)
        {
            float a = i * 120 * Mathf.Deg2Rad;
            Assert.True(Vector3.Distance(P + new Vector3(Mathf.Sin(a), 0, Mathf.Cos(a)) * radii[i], enemies[i].AINav.ChasePoint) < 0.01f);
        }
        Assert.True(Until(() => Queue.Count == 3));
        // Host.Step runs in the increment, so the attack count is checked before each of the 300
        // steps.
        for (int f = 0; f < 300; f++, Host.Step())
            Assert.True(enemies.Count(e => e.IsAttacking) <= 1);
        Enemy attacker = null;
        // The assignment inside the lambda keeps the first enemy found attacking for the checks
        // that follow.
        Assert.True(Until(() => attacker = enemies.FirstOrDefault(e => e.IsAttacking)));

        // The hit removes the attacker from the queue within one step and halts it. It holds its
        // position for 20 steps and moves again within 60 more.
        attacker.Health.TakeDamage(1, attacker.transform.position, Vector3.back, 1, 1);
        Host.Step();
        Assert.DoesNotContain(attacker, Queue);
        Assert.False(attacker.IsAttacking);
        Assert.True(attacker.AINav.HasStopped);
        Vector3 at = attacker.transform.position;
        Host.Step(20);
        Assert.Equal(at, attacker.transform.position);
        Assert.True(Until(() => !attacker.AINav.HasStopped, 60));

        // Idle enemies leave the queue once the target moves their ring point away; attackers stay.
        Assert.True(Until(() => Queue.Count == 3 && enemies.Any(e => e.IsAttacking)));
        // A queued enemy that is disabled leaves the queue.
        var idle = Queue.First(e => !e.IsAttacking);
        // Disabling an idle queued enemy drops it from the queue by the next step.
        idle.gameObject.SetActive(false);
        Host.Step();
        Assert.DoesNotContain(idle, Queue);
        // Moving the player 5 units back shifts every ring point, and only the attacking enemy
        // stays queued.
        Game.Player.transform.position += new Vector3(0, 0, -5);
        Assert.True(Until(() => Queue.Count == 1 && Queue[0].IsAttacking, 300));
    }

    [Fact]
    public void PatrollersPickWalkPointsAroundTheirStartAwayFromOthersAndTheirLast()
    {
        Game.Start();
        var prefab = Prefab();
        // Two patrollers start 3 units apart facing away from the origin; stuck stands far off and
        // is given a walk range of 0.
        var pair = new[] { Place(prefab, -22, 0, false), Place(prefab, -22, 3, false) };
        var stuck = Place(prefab, 22, 0, false);
        Host.Set(stuck.AINav, "_walkPointRange", 0f);
        var last = pair.Select(e => e.transform.position).ToArray();
        // last holds each patroller's previous walk point; start keeps the placed positions for
        // the range check.
        var start = (Vector3[])last.Clone();
        int[] picks = { 0, 0 };
        for (int f = 0; f < 900; f++)
        {
            Host.Step();
            for (int i = 0; i < 2; i++)
            {
                // Each frame where HasLeftLastPoint holds is taken as a new pick. Its walk point
                // then becomes last, so the next pick must lie more than 3 away from it.
                if (!pair[i].AINav.HasLeftLastPoint) continue;
                Vector3 w = pair[i].AINav.WalkPoint, d = w - start[i];
                var other = pair[1 - i].AINav;
                Assert.True(Mathf.Abs(d.x) <= 10 && Mathf.Abs(d.z) <= 10);
                Assert.True(Vector3.Distance(w, last[i]) > 3);
                // The 5-unit spacing is skipped while the other's walk point is its own position.
                Assert.True(other.WalkPoint == other.transform.position || Vector3.Distance(w, other.WalkPoint) > 5);
                last[i] = w;
                picks[i]++;
            }
        }
        // Over 900 steps, about 15 s, each patroller picks at least twice.
        Assert.True(picks.All(n => n >= 2));
        // With range 0, stuck never leaves (22, 0, 0) and never gets a destination.
        Assert.Equal(new Vector3(22, 0, 0), stuck.transform.position);
        Assert.False(stuck.AINav.HasDestination);
    }

    [Fact]
    public void ShootingEnemiesFireSingleAutomaticAndChargedShotsFromThePool()
    {
        // Each tuple names a field to switch on, the expected bolt speed and the ammo left 40
        // steps after the first shot; the automatic shooter spends one shot more in that time.
        foreach (var (mode, speed, ammo) in new[] { ("", 30f, 19), ("_isAutomatic", 30f, 18), ("_canChargeShot", 18f, 19) })
        {
            // Game.Start runs once per mode, so each shooter meets a fresh scene and a player at
            // full health.
            Game.Start();
            var bolt = ObjectPooler.Singleton._pools.Find(p => p.tag == "Enemy Bolt").prefab;
            var prefab = Level.Enemy("Shooter", bolt);
            if (mode != "") Host.Set(prefab.GetComponent<Weapon>(), mode, true);
            var weapon = Place(prefab, 0, 6).GetComponent<Weapon>();
            // Ammo below 20 marks the first shot; up to 900 steps are allowed for it.
            Assert.True(Until(() => weapon.CurrentAmmo < 20, 900));
            Assert.Equal(speed, weapon.SelectedProjectile.GetComponent<Rigidbody>().linearVelocity.magnitude, 3);
            Host.Step(40);
            Assert.Equal(ammo, weapon.CurrentAmmo);
            Assert.True(Game.Player.Health.CurrentHealth < 6);
        }
    }

    [Fact]
    public void AnAutomaticShooterStopsItsBurstWhenKilled()
    {
        Game.Start();
        var prefab = Level.Enemy("Shooter", ObjectPooler.Singleton._pools.Find(p => p.tag == "Enemy Bolt").prefab);
        Host.Set(prefab.GetComponent<Weapon>(), "_isAutomatic", true);
        var enemy = Place(prefab, 0, 6);
        var weapon = enemy.GetComponent<Weapon>();
        Assert.True(Until(() => weapon.CurrentAmmo < 20, 900));
        enemy.Health.TakeDamage(3, enemy.transform.position, Vector3.back, 1, 1);
        // Ammo is read right after the killing hit, and 120 more steps must leave it unchanged, so
        // no shot of the burst follows the death.
        int ammo = weapon.CurrentAmmo;
        Host.Step(120);
        Assert.Equal(ammo, weapon.CurrentAmmo);
    }
}
