// The level, built in code as Unity would load it from the game's scene: the managers, the camera
// rig, the player rig, the HUD, a ground, the end waypoint, the pools the player uses and a playground
// of pieces to try the jobs on. Art is blank: clips, sprites and controllers are empty placeholders.
using System.Collections.Generic;
using PelneNix.Movement;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.Playables;
using UnityEngine.Rendering.Universal;
using UnityEngine.Timeline;
using UnityEngine.UI;
using UnityEngine.VFX;

public static class Level
{
    public const string Name = "Level";

    // The intro the scene's director plays on awake; its end gives the player control.
    public const float IntroLength = 1.5f;

    public static void Register() => Host.AddScene(Name, Build);

    // The inactive parent of the prefabs: they get no messages until instantiated.
    public static GameObject Prefabs { get; private set; }

    #region Building

    public static GameObject Make(string name, Transform parent = null, Vector3 position = default, string layer = "Default")
    {
        var go = new GameObject(name);
        go.layer = LayerMask.NameToLayer(layer);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        return go;
    }

    public static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
    {
        T c = go.AddComponent<T>();
        foreach (var (field, value) in fields) Host.Set(c, field, value);
        return c;
    }

    public static BoxCollider Box(GameObject go, Vector3 size, bool trigger = false)
    {
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    // A HUD screen, hidden at start; the passing ones hide themselves again after a while.
    static GameObject Screen(string name, Transform hud, float hideAfter = 0)
    {
        var go = Make(name, hud);
        go.SetActive(false);
        if (hideAfter > 0) Add<AutoDisabler>(go, ("_delay", hideAfter));
        return go;
    }

    static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        var t = Make(name, parent).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    #endregion

    // An enemy as the scenes hold it, a prefab under "Prefabs" on layer Enemy: its eyes for AIRecon
    // (targets on layer Player), aim targets, a Weapon with a fist contact point and a muzzle that
    // shoots the given pooled projectile, or melee without one.
    public static GameObject Enemy(string name = "Enemy", GameObject projectile = null)
    {
        var enemy = Make(name, Prefabs.transform, Vector3.zero, "Enemy");
        var e = enemy.transform;
        var eyes = Make("Eyes", e, new Vector3(0, 1.5f, 0.3f));
        var fist = Add<Interactor>(Make("Fist", e, new Vector3(0, 1, 0.8f), "Enemy"));
        var component = enemy.AddComponent<Enemy>();
        enemy.GetComponent<Rigidbody>().isKinematic = true;
        enemy.AddComponent<CapsuleCollider>().center = new Vector3(0, 1, 0);
        Host.Set(component, "_animator", enemy.GetComponent<Animator>());
        Host.Set(component, "_aiNav", enemy.GetComponent<AINavigation>());
        Host.Set(component, "_aiRecon", enemy.GetComponent<AIRecon>());
        Host.Set(component, "_health", enemy.GetComponent<Health>());
        Host.Set(enemy.GetComponent<AINavigation>(), "_walkPointRange", 10f);
        Host.Set(enemy.GetComponent<AIRecon>(), "_reconOrigin", eyes.transform);
        Host.Set(enemy.GetComponent<AIRecon>(), "_targetLayer", (LayerMask)LayerMask.GetMask("Player"));
        Host.Set(enemy.GetComponent<Aimer>(), "_target", Make("Aim Target", e, new Vector3(0, 1, 10)).transform);
        Host.Set(enemy.GetComponent<Aimer>(), "_defaultTarget", Make("Default Target", e, new Vector3(0, 1, 10)).transform);
        Host.Set(enemy.GetComponent<Health>(), "_maxHealth", 3);
        Host.Set(enemy.GetComponent<Health>(), "_maxLife", 1);
        var weapon = enemy.GetComponent<Weapon>();
        Host.Set(weapon, "_canShoot", projectile != null);
        Host.Set(weapon, "_selectedProjectile", projectile);
        Host.Set(weapon, "_maxAmmo", 20);
        Host.Set(weapon, "_contactPoints", new List<Interactor> { fist });
        Host.Set(weapon, "_ignoreLayers", (LayerMask)LayerMask.GetMask("Enemy"));
        Host.Set(weapon, "_force", 3f);
        Host.Set(weapon, "_shootingPoint", Make("Muzzle", e, new Vector3(0, 1, 0.8f)).transform);
        return enemy;
    }

    // The playground's pieces, each built as the scene holds it: every part in place before it wakes.
    public static GameObject Place(string name, Vector3 position, string layer, System.Action<GameObject> parts)
    {
        var go = Make(name, null, position, layer);
        go.SetActive(false);
        parts(go);
        go.SetActive(true);
        return go;
    }

    // A projectile prefab, for a pool.
    public static GameObject Bolt(string name = "Bolt", bool trigger = false)
    {
        var bolt = Make(name, Prefabs.transform, default, "Projectile");
        var sphere = bolt.AddComponent<SphereCollider>();
        sphere.radius = 0.2f;
        sphere.isTrigger = trigger;
        bolt.AddComponent<Rigidbody>();
        return Add<Projectile>(bolt, ("_damage", 1), ("_despawnTime", 2f)).gameObject;
    }

    // A gun lying on "Pickup" that shoots the pooled Bolts at 20.
    public static Weapon Gun(string name, Vector3 position, int ammo = 5, params (string field, object value)[] fields) => Place(name, position, "Pickup", go =>
    {
        Box(go, new Vector3(0.3f, 0.3f, 0.6f)).gameObject.AddComponent<Rigidbody>();
        var weapon = Add<Weapon>(go, ("_maxAmmo", ammo), ("_shootingPoint", Make("Muzzle", go.transform, new Vector3(0, 0, 0.5f)).transform),
            ("_selectedProjectile", Prefabs.transform.Find("Bolt").gameObject), ("_ignoreLayers", (LayerMask)LayerMask.GetMask("Player")),
            ("_minPower", 20f), ("_despawnTime", 1f));
        foreach (var (field, value) in fields) Host.Set(weapon, field, value);
    }).GetComponent<Weapon>();

    public static Health Dummy(Vector3 at, string layer = "Enemy", string name = "Dummy") => Place(name, at, layer, go =>
        Add<Health>(Box(go, Vector3.one).gameObject, ("_maxHealth", 10), ("_disappearOnDeath", false))).GetComponent<Health>();

    public static Damager Hazard(string name, Vector3 at, params (string, object)[] fields) =>
        Place(name, at, "Damage", go => Add<Damager>(Box(go, Vector3.one, true).gameObject, fields)).GetComponent<Damager>();

    // A Coin, Heart or Ticket with its spin and its burst.
    public static GameObject Pickup(string type, int amount, Vector3 position) => Place(type, position, "Collectible", go =>
    {
        Add<Collectible>(Box(go, Vector3.one, true).gameObject, ("_type", type), ("_amount", amount),
            ("_coin", Make("Spin", go.transform).AddComponent<ParticleSystem>()), ("_collect", Make("Burst", go.transform).AddComponent<ParticleSystem>()),
            ("_collectSound", go.AddComponent<AudioSource>()));
    });

    // A flat trigger on the ground running T.
    public static T Trigger<T>(string name, Vector3 position, params (string, object)[] fields) where T : Component =>
        Place(name, position, "Default", go => Add<T>(Box(go, new Vector3(3, 0.2f, 3), true).gameObject, fields)).GetComponent<T>();

    // A plate, its top, and a gate that rises 3 from A to B.
    public static PressurePlate Plate(Vector3 at, Vector3 gateAt, bool toggle, out Transform top, out Transform gate)
    {
        Transform g = gate = Box(Make("Gate", null, gateAt), new Vector3(0.5f, 3, 3)).transform;
        var plate = Place("Plate", at, "Default", go => Add<PressurePlate>(Box(go, new Vector3(3, 0.2f, 3), true).gameObject,
            ("_isToggle", toggle), ("_gate", g), ("_pressurePlate", Make("Top", go.transform).transform), ("_posA", Make("A", null, gateAt).transform),
            ("_posB", Make("B", null, gateAt + Vector3.up * 3).transform), ("_triggers", (LayerMask)LayerMask.GetMask("Player"))));
        top = plate.transform.Find("Top");
        return plate.GetComponent<PressurePlate>();
    }

    // A lever on "Interact" whose Activator raises the camera.
    public static Activator Lever(Vector3 at, CinemachineCamera camera) => Place("Lever", at, "Interact", go =>
        Host.Set(Add<Interactor>(Box(go, Vector3.one).gameObject).GetComponent<Activator>(), "_camera", camera)).GetComponent<Activator>();

    // An NPC to interact with, and its chat bubble with a trigger around it.
    public static TextBubble Npc(Vector3 position, params string[] sentences)
    {
        return Place("Robot", position, "Interact", go =>
        {
            Add<Interactor>(Box(go, Vector3.one).gameObject);
            var b = Make("Bubble", go.transform);
            var area = b.AddComponent<SphereCollider>();
            area.radius = 3;
            area.isTrigger = true;
            var speech = Make("Speech", b.transform);
            speech.SetActive(false);
            Add<TextBubble>(b, ("_activator", go.GetComponent<Activator>()), ("_sentences", sentences),
                ("_text", Text("Text", speech.transform)), ("_speechBubble", speech), ("_pressE", Make("Press E", b.transform)),
                ("_camera", Make("Chat Camera", b.transform, new Vector3(0, 0, -3)).AddComponent<CinemachineCamera>()));
        }).GetComponentInChildren<TextBubble>();
    }

    // An NPC selling a pooled Ticket from a loot box 3 to its left.
    public static Shop Shop(Vector3 at, int price, params string[] sentences)
    {
        var bubble = Npc(at, sentences);
        var npc = bubble.transform.parent.gameObject;
        npc.SetActive(false); // its shop parts in place before they wake
        var box = Add<LootBox>(Make("Loot Box", npc.transform, Vector3.left * 3), ("_activators", new Activator[0]), ("_canDropLoot", true),
            ("_loot", new List<GameObject> { Prefabs.transform.Find("Ticket").gameObject }), ("_dropAmount", 1), ("_dropPower", 5f));
        var shop = Add<Shop>(npc, ("_activator", npc.GetComponent<Activator>()), ("_lootBox", box), ("_txtBubble", bubble), ("_price", price));
        npc.SetActive(true);
        return shop;
    }

    // A chest on "Interact" that drops its loot when interacted with.
    public static LootBox Chest(Vector3 at, params (string, object)[] fields) => Place("Chest", at, "Interact", go =>
    {
        var activator = Add<Interactor>(Box(go, Vector3.one).gameObject).GetComponent<Activator>();
        var box = Add<LootBox>(go, ("_activators", new[] { activator }), ("_canDropLoot", true), ("_dropAmount", 3), ("_dropPower", 4f));
        foreach (var (field, value) in fields) Host.Set(box, field, value);
    }).GetComponent<LootBox>();

    // A crate of 1 health that breaks into three pieces, or explodes; a punch (power 250) throws the
    // pieces a few metres, an explosive one multiplying its power by 10.
    public static Shatterer Crate(Vector3 at, bool explosive)
    {
        var pieces = Make("Broken Crate", Prefabs.transform);
        for (int i = 0; i < 3; i++)
        {
            var piece = Box(Make("Piece", pieces.transform, new Vector3(i * 0.3f - 0.3f, 0, 0), "Debris"), Vector3.one * 0.3f).gameObject;
            piece.AddComponent<Rigidbody>().isKinematic = true;
            piece.AddComponent<MeshRenderer>();
        }
        return Place("Crate", at, "Default", go =>
        {
            Add<Health>(Box(go, Vector3.one).gameObject, ("_maxHealth", 1), ("_disappearOnDeath", false));
            go.AddComponent<MeshRenderer>();
            Add<Shatterer>(go, ("_brokenPrefab", pieces), ("_explosiveForce", explosive ? 0.2f : 2f), ("_isExplosive", explosive),
                ("_explosionPoint", Make("Hit", go.transform).transform), ("_altExplosionPoint", go.transform));
        }).GetComponent<Shatterer>();
    }

    static void Build()
    {
        var prefabs = Prefabs = Make("Prefabs");
        prefabs.SetActive(false);

        // Managers
        var game = Add<GameManager>(Make("Game Manager"));
        var input = Add<InputManager>(Make("Input Manager"));
        var ui = Add<UIManager>(Make("UI Manager"));
        var directorObject = Make("Director");
        var playable = directorObject.AddComponent<PlayableDirector>();
        var director = Add<Director>(directorObject, ("_dir", playable), ("_cutscenes", new List<TimelineAsset>()));
        var pooler = Add<ObjectPooler>(Make("Object Pooler"), ("_pools", new List<ObjectPooler.Pool>()));
        foreach (var effect in new[] { "Smoke Land", "Smoke Poof", "Impact", "Explosion" })
            pooler._pools.Add(new ObjectPooler.Pool { prefab = Make(effect, prefabs.transform), size = 5 });
        Add<AIManager>(Make("AI Manager"));

        // Camera rig: the main camera with the brain, and the player camera under a pivot
        var cameraObject = Make("Camera", null, new Vector3(0, 3, -6));
        cameraObject.tag = "MainCamera";
        var camera = cameraObject.AddComponent<Camera>();
        var brain = cameraObject.AddComponent<CinemachineBrain>();
        Host.Set(director, "_brain", brain);
        var pivot = Make("Camera Pivot", null, new Vector3(0, 1.5f, 0));
        var playerCamera = Make("Player Camera", pivot.transform, new Vector3(0, 1.5f, -6));
        var cineCamera = playerCamera.AddComponent<CinemachineCamera>();
        cineCamera.Priority = 1;
        playerCamera.AddComponent<CinemachineOrbitalFollow>();
        playerCamera.AddComponent<CinemachineCameraOffset>();
        var axisController = playerCamera.AddComponent<CinemachineInputAxisController>();
        var cameraImpulse = playerCamera.AddComponent<CinemachineImpulseSource>();
        Host.Set(input, "_axisController", axisController);

        // Player rig
        var player = Make("Player", null, Vector3.zero, "Player");
        var p = player.transform;
        var hips = Make("Hips", p, new Vector3(0, 1, 0), "Player");
        hips.AddComponent<SphereCollider>().radius = 0.3f;
        hips.AddComponent<Rigidbody>();
        var hand = Make("Hand", p, new Vector3(0.4f, 1.2f, 0.3f));
        var holdingPoint = Make("Holding Point", hand.transform);
        var aimTarget = Make("Aim Target", p, new Vector3(0, 1.5f, 10));
        var defaultTarget = Make("Default Target", p, new Vector3(0, 1.5f, 10));
        var aimRig = Make("Aim Rig", p);
        var aimConstraint = aimRig.AddComponent<MultiAimConstraint>();
        var handConstraint = Make("Hand Rig", p).AddComponent<TwoBoneIKConstraint>();
        var frontChecker = Add<Interactor>(Make("Front Checker", p, new Vector3(0, 1, 0.8f), "Player"));
        var triggerChecker = Add<Interactor>(Make("Trigger Checker", p, new Vector3(0, 1, 0), "Player"));
        var fist = Add<Interactor>(Make("Fist", p, new Vector3(0, 1.2f, 0.7f), "Player"));
        var smokeTrail = Make("Smoke Trail", p).AddComponent<VisualEffect>();
        var deathCamTarget = Make("Death Cam Target", p, new Vector3(0, 1, 0));
        var runningSound = Make("Running Sound", p).AddComponent<AudioSource>();
        var landingSound = Make("Landing Sound", p).AddComponent<AudioSource>();

        var playerComponent = player.AddComponent<Player>();
        var body = player.GetComponent<Rigidbody>();
        body.isKinematic = true;
        var capsule = player.GetComponent<CapsuleCollider>();
        capsule.height = 2;
        capsule.radius = 0.5f;
        capsule.center = new Vector3(0, 1, 0);
        player.GetComponent<Animator>().runtimeAnimatorController = new AnimatorOverrideController();
        Host.Set(playerComponent, "_camera", cineCamera);
        Host.Set(playerComponent, "_impulse", cameraImpulse);
        Host.Set(playerComponent, "_frontChecker", frontChecker);
        Host.Set(playerComponent, "_triggerChecker", triggerChecker);
        Host.Set(playerComponent, "_smokeTrail", smokeTrail);
        Host.Set(playerComponent, "_deathCamTarget", deathCamTarget);
        Host.Set(playerComponent, "_runningSound", runningSound);
        Host.Set(playerComponent, "_landingSound", landingSound);
        Host.Set(player.GetComponent<Health>(), "_maxHealth", 6);
        Host.Set(player.GetComponent<Health>(), "_maxLife", 3);
        // The player ragdolls rather than disappears at death, is invincible for a while after a hit
        // (its controls come back only then) and punches past its own body.
        Host.Set(player.GetComponent<Health>(), "_disappearOnDeath", false);
        Host.Set(player.GetComponent<Health>(), "_isInvinsibleOnDamage", true);
        Host.Set(player.GetComponent<Weapon>(), "_contactPoints", new List<Interactor> { fist });
        Host.Set(player.GetComponent<Weapon>(), "_canShoot", false);
        Host.Set(player.GetComponent<Weapon>(), "_ignoreLayers", (LayerMask)LayerMask.GetMask("Player"));
        Host.Set(player.GetComponent<Loadout>(), "_hand", hand.transform);
        Host.Set(player.GetComponent<Loadout>(), "_holdingPoint", holdingPoint.transform);
        var aimer = player.GetComponent<Aimer>();
        Host.Set(aimer, "_camera", camera);
        Host.Set(aimer, "_target", aimTarget.transform);
        Host.Set(aimer, "_defaultTarget", defaultTarget.transform);
        Host.Set(aimer, "_aimConstraint", aimConstraint);
        Host.Set(aimer, "_rHandConstraint", handConstraint);
        Host.Set(aimer, "_ignoreLayers", (LayerMask)LayerMask.GetMask("Player"));
        var ragdoll = player.GetComponent<Ragdoll>();
        ragdoll._ragdoll = hips;
        ragdoll._hipBone = hips.transform;
        var animatorController = player.GetComponent<AnimatorController>();
        Host.Set(animatorController, "_defaultAnimator", new AnimatorOverrideController());
        Host.Set(animatorController, "_hasBlasterAnimator", new AnimatorOverrideController());

        // Camera controller, on the player camera, following the player
        var cameraController = Add<CameraController>(playerCamera, ("_pivot", pivot.transform), ("_target", p),
            ("_collisionMask", (LayerMask)LayerMask.GetMask("Player")));

        // Managers' references; the end, 12 behind the start (-z)
        var end = Make("End", null, new Vector3(0, 0, -12));
        Box(end, new Vector3(4, 4, 4), true);
        var endWaypoint = Add<Waypoint>(end, ("_triggers", (LayerMask)LayerMask.GetMask("Player")));
        Host.Set(game, "_activator", end.GetComponent<Activator>());
        Host.Set(game, "_player", playerComponent);
        Host.Set(game, "_cam", cameraController);
        Host.Set(game, "_waypoints", new List<GameObject> { end });
        end.SetActive(false); // the last waypoint shows once the objectives are met

        // HUD
        var hud = Make("HUD", null, Vector3.zero, "UI");
        hud.AddComponent<Canvas>();
        var h = hud.transform;
        Host.Set(ui, "_gameOver", Screen("Game Over", h));
        Host.Set(ui, "_respawn", Screen("Respawn", h, 1));
        Host.Set(ui, "_pauseMenu", Screen("Pause Menu", h));
        Host.Set(ui, "_checkpointScreen", Screen("Checkpoint Screen", h, 2));
        Host.Set(ui, "_reticle", Screen("Reticle", h));
        Host.Set(ui, "_objectiveTickets", Text("Objective Tickets", h, "Objective 1: Collect 3 train tickets (0/3)"));
        Host.Set(ui, "_objectiveEnemies", Text("Objective Enemies", h, "Objective 2: Defeat 75 enemies (0/75)"));
        Host.Set(ui, "_objectiveDroids", Text("Objective Droids", h, "Optional: Find 6 droids (0/6)"));
        Host.Set(ui, "_heartsOverlay", Make("Hearts Overlay", h));
        var heart = new GameObject("Heart", typeof(RectTransform));
        heart.transform.SetParent(prefabs.transform, false);
        heart.AddComponent<Image>();
        Host.Set(ui, "_heart", heart);
        Host.Set(ui, "_healthBar", Make("Health Bar", h));
        var segment = new GameObject("Health Segment", typeof(RectTransform));
        segment.transform.SetParent(prefabs.transform, false);
        segment.AddComponent<Image>();
        Host.Set(ui, "_heartBar", segment);
        Host.Set(ui, "_coinCount", Text("Coin Count", h, "0").gameObject);
        var ammo = Text("Ammo Count", h);
        ammo.gameObject.AddComponent<Image>();
        Host.Set(ui, "_ammoCount", ammo.gameObject);
        var icon = Make("Selected Weapon Icon", h);
        icon.AddComponent<Image>();
        Host.Set(ui, "_selectedWeaponIcon", icon);
        Host.Set(ui, "_loadout", Make("Loadout", h));
        Host.Set(ui, "_weaponIcon", Make("Weapon Icon", h));
        Add<FPSDisplay>(Make("FPS", h), ("fpsText", Text("FPS Text", h)));

        // Ground
        var ground = Make("Ground", null, new Vector3(0, -0.5f, 0));
        Box(ground, new Vector3(200, 1, 200));

        // Cameras and cutscenes: a waypoint that plays a cutscene (-x), one that raises a shot camera
        // (+x), a camera area with its clear shot (-z); a popup sign (+z), the player's blob shadow,
        // the dropdown sample and the HUD's circle effect
        var cutscene = ScriptableObject.CreateInstance<TimelineAsset>();
        cutscene.name = "Cutscene";
        cutscene.durationMode = TimelineAsset.DurationMode.FixedLength;
        cutscene.fixedDuration = 3;
        director.Cutscenes.Add(cutscene);
        var shot = Make("Shot Camera", null, new Vector3(20, 6, -8)).AddComponent<CinemachineCamera>();
        foreach (var (name, x) in new[] { ("Cutscene Waypoint", -20f), ("Shot Waypoint", 20f) })
        {
            var go = Make(name, null, new Vector3(x, 1, 0));
            Box(go, new Vector3(2, 2, 40), true);
            Add<Waypoint>(go, ("_triggers", (LayerMask)LayerMask.GetMask("Player")));
            Host.Set(go.GetComponent<Activator>(), x < 0 ? "_cutscene" : "_camera", x < 0 ? cutscene : shot);
            Host.Set(go.GetComponent<Activator>(), "_duration", 2f);
        }
        var clearShot = Make("Clear Shot", null, new Vector3(-10, 8, -25)).AddComponent<CinemachineClearShot>();
        clearShot.transform.rotation = Quaternion.Euler(30, 90, 0);
        var area = Make("Camera Area", null, new Vector3(0, 1, -20));
        Box(area, new Vector3(8, 2, 4), true);
        Add<CameraArea>(area, ("_camera", clearShot), ("_playerCam", cineCamera), ("_trackingTarget", p));
        var popup = Make("Popup", Make("Sign", null, new Vector3(10, 0, 25)).transform);
        popup.AddComponent<Canvas>();
        Add<LookAt>(popup, ("_height", 2f));
        var blob = Add<BlobShadow>(Make("Blob Shadow", p, new Vector3(0, 0.5f, 0)));
        blob._shadow = Make("Shadow", blob.transform);
        blob._shadow.AddComponent<DecalProjector>();
        var dropdowns = Make("Dropdown Sample", null, Vector3.zero, "UI");
        dropdowns.AddComponent<Canvas>();
        var plain = Make("Dropdown", dropdowns.transform).AddComponent<TMP_Dropdown>();
        var withPlaceholder = Make("Dropdown With Placeholder", dropdowns.transform).AddComponent<TMP_Dropdown>();
        withPlaceholder.value = -1;
        Add<DropdownSample>(dropdowns, ("text", Text("Selection", dropdowns.transform)),
            ("dropdownWithoutPlaceholder", plain), ("dropdownWithPlaceholder", withPlaceholder));
        var circle = new GameObject("Circle Effect", typeof(RectTransform));
        circle.transform.SetParent(h, false);
        circle.AddComponent<CircleEffectUI>();

        // Movement pieces, ahead (+z) past the others: to the left (-x) a "Bounce" pad and a steep
        // slope; a cliff 20 high and, before it, a lift (a MovingPlatform of "Platform" ground) up to
        // its top and back.
        Box(Make("Bounce Pad", null, new Vector3(-12, -0.4f, 60), "Bounce"), new Vector3(6, 1, 6));
        var slope = Make("Slope", null, new Vector3(-24, 3, 60));
        slope.transform.rotation = Quaternion.Euler(0, 0, -50);
        Box(slope, new Vector3(12, 1, 6));
        Box(Make("Cliff", null, new Vector3(0, 10, 58)), new Vector3(6, 20, 10));
        var lift = Make("Lift", null, new Vector3(0, -0.4f, 50.5f), "Platform");
        var stops = new[] { Make("Lift Bottom", null, lift.transform.position).transform, Make("Lift Top", null, new Vector3(0, 19.6f, 50.5f)).transform };
        Add<MovingPlatform>(lift, ("_positions", stops), ("_speed", 4f), ("_waitTime", 5f),
            ("_playerLayer", (LayerMask)LayerMask.GetMask("Player")), ("_boxCollider", Box(lift, new Vector3(4, 1, 4))));

        // Enemies, out of the AI's 35-unit reach from the start: a guard (-x) facing the start that
        // keeps its place until it sees the player, a sentry (+z, before the lift) facing away that never moves, a
        // Spawner of the "Enemy" pool; the "Enemy Bolt" pool for shooting enemies
        var guard = Enemy("Guard");
        Host.Set(guard.GetComponent<AINavigation>(), "_canPatrol", false);
        Object.Instantiate(guard, new Vector3(-50, 0, 0), Quaternion.Euler(0, 90, 0)).name = "Guard";
        Host.Set(guard.GetComponent<AINavigation>(), "_canChase", false);
        Object.Instantiate(guard, new Vector3(0, 0, 40), Quaternion.identity).name = "Sentry";
        pooler._pools.Add(new ObjectPooler.Pool { prefab = Enemy(), size = 4 });
        var bolt = Make("Enemy Bolt", prefabs.transform, Vector3.zero, "Projectile");
        bolt.AddComponent<Rigidbody>();
        bolt.AddComponent<SphereCollider>().radius = 0.2f;
        Add<Projectile>(bolt, ("_force", 3f), ("_despawnTime", 3f));
        pooler._pools.Add(new ObjectPooler.Pool { prefab = bolt, size = 10 });
        Add<Spawner>(Make("Spawner", null, new Vector3(20, 0, 60)), ("_initialCount", 2));

        // The playground (+x, -z), beside a path at z = -24.8 from x = 23: a checkpoint with an explosive crate, a
        // coin, spikes, a heart, a pressure plate and its gate, a lever raising a camera, a dummy, a crate and a hanging
        // target that drop a pooled coin towards the path when hit, two guns, a chest, an NPC, a shop selling pooled
        // tickets, lava.
        var coin = Pickup("Coin", 5, default);
        foreach (var loot in new[] { coin, Pickup("Ticket", 1, default) })
        {
            loot.transform.SetParent(prefabs.transform);
            loot.AddComponent<Rigidbody>();
            loot.AddComponent<SphereCollider>().radius = 0.2f;
            pooler._pools.Add(new ObjectPooler.Pool { prefab = loot, size = 8 });
        }
        pooler._pools.Add(new ObjectPooler.Pool { prefab = Bolt(), size = 5 });
        Trigger<Checkpoint>("Droid", new Vector3(23.7f, 0, -24.8f));
        Crate(new Vector3(23.7f, 0.5f, -26.4f), true).name = "Explosive Crate";
        Pickup("Coin", 5, new Vector3(28.3f, 1, -24.8f));
        Hazard("Spikes", new Vector3(30.7f, 0.5f, -26.6f), ("_damage", 1), ("_force", 3f));
        Pickup("Heart", 1, new Vector3(33, 1, -24.8f));
        Lever(new Vector3(35.3f, 1, -23.2f), Make("Lever Camera", null, new Vector3(38, 6, -36)).AddComponent<CinemachineCamera>());
        Plate(new Vector3(35.3f, 0, -24.8f), new Vector3(38, 0, -28.5f), false, out _, out _);
        foreach (var health in new[] { Dummy(new Vector3(40, 1, -23.2f)), Crate(new Vector3(44.6f, 0.5f, -26.4f), false).GetComponent<Health>(),
            Dummy(new Vector3(46.5f, 3, -22), name: "Target") })
        {
            health.transform.rotation = Quaternion.LookRotation(Vector3.forward * (-24.8f - health.transform.position.z));
            Host.Set(health, "_dropsLoot", true);
            Host.Set(health, "_lootBox", Add<LootBox>(health.gameObject, ("_activators", new Activator[0]), ("_canDropLoot", true),
                ("_loot", new List<GameObject> { coin }), ("_dropAmount", 1), ("_dropPower", 3f)));
        }
        Gun("Blaster", new Vector3(44.2f, 0.5f, -23.4f));
        Gun("Zapper", new Vector3(45, 0.5f, -23.4f));
        Chest(new Vector3(49.3f, 0.5f, -23.2f), ("_loot", new List<GameObject> { coin, coin, coin })).transform.rotation = Quaternion.Euler(0, 180, 0);
        Npc(new Vector3(49.3f, 1, -26.4f), "Welcome to the playground!", "Mind the lava.");
        Shop(new Vector3(53.9f, 1, -23.2f), 25, "Train tickets, 25 coins.").transform.rotation = Quaternion.Euler(0, 180, 0);
        Hazard("Lava", new Vector3(58.6f, 0.5f, -26.6f), ("_instaKill", true));

        // The intro, as the scene's timeline runs it: its end (the scene's signal) lets the player
        // move and fall.
        var intro = ScriptableObject.CreateInstance<TimelineAsset>();
        intro.name = "Intro";
        intro.durationMode = TimelineAsset.DurationMode.FixedLength;
        intro.fixedDuration = IntroLength;
        playable.playableAsset = intro;
        playable.playOnAwake = true;
        var movement = player.GetComponent<PlayerController>();
        playable.stopped += d => { if (d.playableAsset == intro) movement.Inititalize(); };
    }
}
