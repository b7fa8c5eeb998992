// MainScene: Game with TaskManager and TaskDisplayer and their HUD and pause menu, the player, and
// the household the tasks walk through. The player starts in the middle of the kitchen facing the
// counter (+z): the wall cabinets with the noodle cups, the microwave on the left, the tap on the
// right, the drawers below; the light switch and the washing machine to the left, the screen and
// the radio to the right, the bathroom behind. Everything is within reach from the start.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static Player.SceneKit;
using static Player.Noodles.Kit;

namespace Player.Noodles
{
    /// <summary>
    /// Builds MainScene in code: a floor, the player rig, the HUD with the game controller and
    /// pause menu, the kitchen and the other rooms, with each component wired to the objects it
    /// drives.
    /// </summary>
    internal static class House
    {
        /// <summary>
        /// Order matters here. Player comes first because Hud hands the playerMovement its
        /// crosshair and reads its mouse sensitivity, and Rooms needs both the player and its
        /// camera. Kitchen depends on neither.
        /// </summary>
        internal static void Build()
        {
            Node<EventSystem>("EventSystem", null, Vector3.zero);
            // A centre at y = -0.5 and a height of 1 put the floor's top face at y = 0, the height
            // the player, washer and ball are placed against.
            Box("Floor", null, new Vector3(0, -0.5f, 0), new Vector3(12, 1, 12));
            playerMovement player = Player(out Camera camera);
            Hud(player);
            Kitchen();
            Rooms(player, camera);
        }

        private static playerMovement Player(out Camera camera)
        {
            // At y = 1 the 2-high capsule spans 0 to 2, so the player stands on the floor from the
            // first frame.
            GameObject body = Node("Player", null, new Vector3(0, 1, 0));
            var capsule = body.AddComponent<CapsuleCollider>();
            capsule.radius = 0.3f;
            capsule.height = 2f;
            var rigidbody = body.AddComponent<Rigidbody>();
            Source(body);
            var movement = body.AddComponent<playerMovement>();
            movement.jumpForce = 4f;
            movement.crouchAnimationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
            movement.flashLightSounds = Clips("flashlight");
            movement.stepSounds = Clips("step-1", "step-2");
            movement.stepSoundsSprinting = Clips("step-sprint-1", "step-sprint-2");

            // The camera sits 0.6 above the body's centre, an eye height of 1.6. GrabAnchor, one
            // unit in front of it, is kinematic and gravity-free, so it follows the view instead
            // of falling or being pushed.
            camera = Node<Camera>("MainCamera", body.transform, new Vector3(0, 0.6f, 0));
            camera.tag = "MainCamera";
            camera.gameObject.AddComponent<AudioListener>();
            var anchor = Node<Rigidbody>("GrabAnchor", camera.transform, Vector3.forward);
            anchor.isKinematic = true;
            anchor.useGravity = false;
            movement.grabAnchor = anchor;
            movement.flashLight = Light("Flashlight", camera.transform, Vector3.zero, LightType.Spot, 1200);
            movement.flashLight.enabled = false;

            // GroundCheck sits 1 below the body centre, at the feet. As a trigger it never pushes
            // the player, and the Ignore Raycast layer keeps it out of default raycasts.
            GameObject ground = Box("GroundCheck", body.transform, new Vector3(0, -1, 0), new Vector3(0.4f, 0.2f, 0.4f));
            ground.layer = IgnoreRaycast;
            ground.GetComponent<Collider>().isTrigger = true;
            movement.GroundDetector = ground.AddComponent<collisionCheck>();

            // The wind component gets the same rigidbody the player moves with, plus a force field
            // child that travels with the player.
            var wind = body.AddComponent<PlayerMovementWind>();
            wind.playerRigidbody = rigidbody;
            wind.forceField = Node<ParticleSystemForceField>("Wind", body.transform, Vector3.zero);
            return movement;
        }

        private static void Hud(playerMovement player)
        {
            // The crosshair image and its default and interact textures go to an
            // InteractableVisualisation, which the player holds as interactableVisualisation.
            GameObject canvas = Ui("Canvas", null, Vector2.zero);
            var crosshair = Ui("Crosshair", canvas.transform, Vector2.zero).AddComponent<Image>();
            var visualisation = crosshair.gameObject.AddComponent<InteractableVisualisation>();
            visualisation.Crosshair = crosshair;
            visualisation.defaultCrosshair = Texture("crosshair");
            visualisation.interactCrosshair = Texture("crosshair-interact");
            player.interactableVisualisation = visualisation;

            // The monologue group sits low on the canvas. Its box starts inactive, and the
            // TaskDisplayer below gets that box, not the CanvasGroup, as taskObject.
            var monologue = Ui("Monologue", canvas.transform, new Vector2(0, -380)).AddComponent<CanvasGroup>();
            GameObject box = Ui("MonologueBox", monologue.transform, Vector2.zero);
            box.AddComponent<Image>();
            TextMeshProUGUI monologueText = Text("MonologueText", box.transform, Vector2.zero);
            box.SetActive(false);
            // TaskText sits at the top left and starts inactive. Its Animator starts in Hidden,
            // with Slide leading to Shown from both Hidden and Shown.
            TextMeshProUGUI taskText = Text("TaskText", canvas.transform, new Vector2(-760, 440));
            var slide = taskText.gameObject.AddComponent<Animator>();
            AnimatorStates.SetStart(slide, "Hidden");
            AnimatorStates.Add(slide, "Hidden", "Slide", "Shown");
            AnimatorStates.Add(slide, "Shown", "Slide", "Shown");
            taskText.gameObject.SetActive(false);

            // One Game object carries Game, TaskManager, TaskDisplayer and an audio source. The
            // displayer gets the monologue text and box, the task text with its animator, 25 as
            // charsPerSecond and three talk clips.
            GameObject gameObject = Node("Game", null, Vector3.zero);
            var game = gameObject.AddComponent<Game>();
            gameObject.AddComponent<TaskManager>();
            var tasks = gameObject.AddComponent<TaskDisplayer>();
            Source(gameObject);
            tasks.taskObject = box;
            tasks.monologueText = monologueText;
            tasks.taskText = taskText;
            tasks.taskTextAnimator = slide;
            tasks.charsPerSecond = 25;
            tasks.talkClips = Clips("talk-1", "talk-2", "talk-3");
            game.monologueGroup = monologue;

            var volume = Node<Volume>("Volume", null, Vector3.zero);
            volume.sharedProfile = ScriptableObject.CreateInstance<VolumeProfile>();
            volume.sharedProfile.name = "Noodle volume profile";
            // PathTracing is added without overrides and switched inactive, so as built it has no
            // effect. Game keeps a reference to this volume.
            volume.sharedProfile.Add<PathTracing>().active = false;
            game.volume = volume;

            // The pause menu: its widgets call Game and the player as the scene wires them.
            GameObject menu = Ui("PauseMenu", canvas.transform, Vector2.zero);
            // Game holds the panel as menu, and each button takes a Game method as its callback.
            menu.AddComponent<Image>();
            game.menu = menu;
            Label("Title", menu.transform, new Vector2(0, 300), "pauseTitle");
            Button("Resume", menu.transform, new Vector2(0, 180), "pauseResume", game.hideMenu);
            Button("Restart", menu.transform, new Vector2(0, 80), "pauseRestart", game.Restart);
            Button("Quit", menu.transform, new Vector2(0, -20), "pauseQuit", game.Quit);
            Label("VolumeLabel", menu.transform, new Vector2(-200, -120), "pauseVolume");
            // The volume slider runs 0 to 100 and starts at 100. The sensitivity slider runs 10 to
            // 300 and starts at player.mouseSensitivity as read at build time.
            Slider("Volume", menu.transform, new Vector2(100, -120), 0, 100, 100, game.ChangeVolume);
            Label("SensitivityLabel", menu.transform, new Vector2(-200, -200), "pauseSensitivity");
            Slider("Sensitivity", menu.transform, new Vector2(100, -200), 10, 300, player.mouseSensitivity, player.changeMouseSens);
            Label("LanguageLabel", menu.transform, new Vector2(-200, -280), "menuLanguage");
            Dropdown("Language", menu.transform, new Vector2(100, -280), game.ChangeLanguage);
        }

        private static void Kitchen()
        {
            // The counter is 0.9 high and 0.6 deep around z = 1.3, so its top is at y = 0.9 and
            // its front face at z = 1.0. The drawers, mug and microwave are placed against these.
            var wood = Material("Cabinet wood", new Color(0.55f, 0.4f, 0.28f));
            Box("Counter", null, new Vector3(0, 0.45f, 1.3f), new Vector3(2.4f, 0.9f, 0.6f));

            // Three wall cabinets, each with a cup on its shelf; NoodleSpawner keeps one cup. The outer
            // doors hinge on their outer edges, so an open door never stands between the player and a cup.
            Node<NoodleSpawner>("NoodleSpawner", null, Vector3.zero);
            // A negative hingeX puts the hinge on the cabinet's left edge and a positive one on
            // its right. The left cabinet (x -0.65) hinges at -0.9, the middle at -0.25, and the
            // right (x 0.65) at 0.9.
            Cabinet("CabinetLeft", -0.65f, -0.25f, wood);
            Cabinet("CabinetMiddle", 0, -0.25f, wood);
            Cabinet("CabinetRight", 0.65f, 0.25f, wood);

            // Below the counter top: a drawer that opens and one that is stuck.
            GameObject drawer = Box("Drawer", null, new Vector3(0, 0.75f, 0.99f), new Vector3(0.4f, 0.15f, 0.02f));
            // The drawer face spans z 0.98 to 1.00, flush with the counter front. Its Door gets no
            // rotation and a second point 0.35 nearer the player (z 0.64), where the cabinet doors
            // pass a rotation and default.
            drawer.tag = "Interactable";
            Door(drawer, Vector3.zero, new Vector3(0, 0.75f, 0.64f), "drawer-open", "drawer-close");
            GameObject stuck = Box("StuckDrawer", null, new Vector3(0, 0.45f, 0.99f), new Vector3(0.4f, 0.15f, 0.02f));
            stuck.tag = "Interactable";
            // The stuck drawer has no Door, only an audio source with the stuck clip and
            // KlemmendeSchublade.
            Source(stuck, "stuck");
            stuck.AddComponent<KlemmendeSchublade>();

            Microwave();
            Tap();

            // A mug on the counter: something else to carry, and to put into the microwave.
            GameObject mug = Box("Mug", null, new Vector3(1.0f, 0.95f, 1.2f), new Vector3(0.08f, 0.1f, 0.08f));
            // The mug's centre at 0.95 and height 0.1 rest it on the counter top at 0.9. Like the
            // cups and the ball, it is Grabable, with a rigidbody and impact sounds.
            mug.tag = "Grabable";
            mug.AddComponent<Rigidbody>();
            Source(mug);
            mug.AddComponent<CollideSound>().collisionSounds = Clips("impact");
        }

        private static void Cabinet(string name, float x, float hingeX, Material wood)
        {
            // The shelf's top is at 1.475 + 0.025 = 1.5, the same height as the cup's bottom (1.55
            // - 0.05), so each cup starts resting on its shelf.
            Box(name + "Shelf", null, new Vector3(x, 1.475f, 1.45f), new Vector3(0.5f, 0.05f, 0.3f));
            // The panel is offset by -hingeX, which puts its centre back at x. Its half width of
            // 0.25 equals |hingeX|, so the hinge lies on the panel's edge. At z 1.29 the door
            // stands just in front of the shelf, which begins at z 1.3.
            GameObject hinge = Node(name + "Hinge", null, new Vector3(x + hingeX, 1.7f, 1.29f));
            GameObject panel = Box(name + "Door", hinge.transform, new Vector3(-hingeX, 0, 0), new Vector3(0.5f, 0.44f, 0.02f));
            panel.tag = "Interactable";
            Shape(panel, wood);
            // The door turns 100 degrees about y, positive for a left hinge and negative for a
            // right one. Either way, the panel's free edge swings toward -z, toward the player.
            Door(hinge, new Vector3(0, hingeX < 0 ? 100 : -100, 0), default, "door-open", "door-close");
            Cup(new Vector3(x, 1.55f, 1.45f));
        }

        private static void Cup(Vector3 position)
        {
            // global:: is needed because inside Player.Noodles the bare name Noodles resolves to
            // the namespace. The lid's centre at 0.055 = 0.05 + 0.005 sets it on the cup's top
            // face.
            GameObject cup = Box("Noodles", null, position, new Vector3(0.12f, 0.1f, 0.12f));
            cup.tag = "Grabable";
            cup.AddComponent<Rigidbody>();
            Source(cup);
            var noodles = cup.AddComponent<global::Noodles>();
            noodles.deckel = Box("Deckel", cup.transform, new Vector3(0, 0.055f, 0), new Vector3(0.12f, 0.01f, 0.12f));
            // The lid's collider starts disabled, so the lid takes no part in collisions while it
            // sits on the cup. Water starts hidden, and the cooked material is only stored on the
            // component.
            noodles.deckel.GetComponent<Collider>().enabled = false;
            noodles.water = Node("Water", cup.transform, Vector3.zero);
            noodles.water.SetActive(false);
            noodles.noodles = Node("NoodleBlock", cup.transform, Vector3.zero);
            Shape(noodles.noodles, Material("Dry noodles", new Color(0.95f, 0.85f, 0.5f)));
            noodles.cookedMaterial = Material("Cooked noodles", new Color(0.98f, 0.9f, 0.65f));
            noodles.openSound = Clip("lid-open");
            noodles.eatSound = Clip("eat");
            noodles.DeckelCollideSounds = Clips("lid-hit");
            noodles.steamEffect = Node<ParticleSystem>("Steam", cup.transform, new Vector3(0, 0.1f, 0));
            // MainModule is a struct, but its setters write through to the particle system.
            // Setting playOnAwake on this copy therefore holds, and the steam does not start by
            // itself.
            ParticleSystem.MainModule steam = noodles.steamEffect.main;
            steam.playOnAwake = false;
        }

        private static void Microwave()
        {
            GameObject root = Node("Microwave", null, new Vector3(-0.6f, 0.9f, 1.35f));
            Source(root, "microwave");
            var microwave = root.AddComponent<Mikrowelle>();
            // The plate lies with its z axis up, as a model made z-up comes in, so that Rotate(forward) turns it flat.
            GameObject plate = Box("MicrowavePlate", root.transform, new Vector3(0, 0.03f, 0), new Vector3(0.28f, 0.28f, 0.02f), new Vector3(-90, 0, 0));
            microwave.plate = plate.transform;
            microwave.plateScript = plate.AddComponent<Plate>();
            // The hinge at x -0.2 marks the door's left edge, with the panel offset 0.2 to its
            // centre. Like a left cabinet door, it opens with +100 degrees about y.
            GameObject hinge = Node("MicrowaveHinge", root.transform, new Vector3(-0.2f, 0, -0.25f));
            Box("MicrowaveDoor", hinge.transform, new Vector3(0.2f, 0.15f, 0), new Vector3(0.4f, 0.3f, 0.02f)).tag = "Interactable";
            microwave.door = Door(hinge, new Vector3(0, 100, 0), default, "door-open", "door-close");
            // The button is 0.12 wide at x 0.275, so it spans 0.215 to 0.335, just right of the
            // door's edge at 0.2. Its collider, not the door's, is the microwave's
            // interactCollider.
            GameObject button = Box("MicrowaveButton", root.transform, new Vector3(0.275f, 0.15f, -0.25f), new Vector3(0.12f, 0.28f, 0.02f));
            button.tag = "Interactable";
            microwave.interactCollider = button.GetComponent<Collider>();
            // The inside light and the Nebel object both start off. Nebel is unparented and placed
            // in world space above the microwave's front.
            microwave.microwaveLight = Light("MicrowaveLight", root.transform, new Vector3(0, 0.25f, 0), LightType.Point, 40);
            microwave.microwaveLight.enabled = false;

            GameObject fog = Node<ParticleSystem>("Nebel", null, new Vector3(-0.6f, 1.2f, 1.2f)).gameObject;
            fog.SetActive(false);
            microwave.nebel = fog;
            microwave.explosionPrefab = Explosion();
        }

        /// <summary>The microwave's explosion: the exploder pushes what is near, with a flash and a burst of particles.</summary>
        private static GameObject Explosion()
        {
            // The flash light and the effects container are separate prefabs. The explosion's
            // LightComponent and ParticleComponent reference them; they are not parented to the
            // explosion.
            GameObject explosion = Runtime.NewPrefab("Explosion");
            explosion.AddComponent<SphereCollider>().radius = 0.2f;
            var exploder = explosion.AddComponent<SphereExploder>();
            exploder.radius = 3;
            exploder.power = 10;
            explosion.AddComponent<LightComponent>().lightning = Runtime.NewPrefab("Explosion flash").AddComponent<Light>();
            explosion.GetComponent<LightComponent>().lightning.intensity = 50000;
            GameObject effects = Runtime.NewPrefab("Explosion effects");
            Node<ParticleSystem>("Fire", effects.transform, Vector3.zero);
            Node<ParticleSystem>("Smoke", effects.transform, Vector3.zero);
            var particles = explosion.AddComponent<ParticleComponent>();
            particles.explosionEffectsContainer = effects;
            particles.scale = 0.5f;
            return explosion;
        }

        private static void Tap()
        {
            // The handle is a Door turning 90 degrees about y, with no sounds. waterFiller and
            // Wasserhahn both hold this same Door, so the handle is the state they share.
            GameObject handle = Box("TapHandle", null, new Vector3(0.8f, 1.0f, 1.5f), new Vector3(0.08f, 0.08f, 0.08f));
            handle.tag = "Interactable";
            Door tapDoor = Door(handle, new Vector3(0, 90, 0));
            // The stream box spans y 0.9 to 1.2, up from the counter top. As a trigger on Ignore
            // Raycast it is left out of default raycasts, and it also serves as the Wasserhahn's
            // fillCollider.
            GameObject stream = Box("WaterStream", null, new Vector3(0.6f, 1.05f, 1.4f), new Vector3(0.2f, 0.3f, 0.2f));
            stream.layer = IgnoreRaycast;
            stream.GetComponent<Collider>().isTrigger = true;
            var filler = stream.AddComponent<waterFiller>();
            filler.door = tapDoor;
            filler.audioSource = Source(stream, "fill");

            var spout = Node<ParticleSystem>("Tap", null, new Vector3(0.6f, 1.25f, 1.45f));
            var tap = spout.gameObject.AddComponent<Wasserhahn>();
            Source(spout.gameObject, "tap");
            tap.door = tapDoor;
            tap.waterParticles = spout;
            tap.fillCollider = stream.GetComponent<Collider>();
        }

        private static void Rooms(playerMovement player, Camera camera)
        {
            // The ceiling light with its switch on the left wall, and the lamp shade that glows while it burns.
            Light ceiling = Light("CeilingLight", null, new Vector3(0, 2.7f, 0.5f), LightType.Point, 12000);
            // LightSwitch and the shade's lightMaterialChanger both reference the same ceiling
            // light, which is their only link to each other.
            GameObject switchBox = Box("LightSwitch", null, new Vector3(-1.5f, 1.3f, 0.3f), new Vector3(0.02f, 0.12f, 0.08f));
            switchBox.tag = "Interactable";
            Source(switchBox);
            var lightSwitch = switchBox.AddComponent<LightSwitch>();
            lightSwitch.switchHitbox = switchBox.GetComponent<Collider>();
            lightSwitch.lightCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
            lightSwitch.lightSource = ceiling;
            lightSwitch.audioClips = Clips("switch");
            GameObject shade = Node("LampShade", null, new Vector3(0, 2.8f, 0.5f));
            var changer = shade.AddComponent<lightMaterialChanger>();
            changer.onMaterial = Material("Lamp glowing", Color.white);
            changer.offMaterial = Material("Lamp dark", Color.gray);
            changer.lightSource = ceiling;
            Shape(shade, changer.offMaterial);

            // A centre at y 0.425, half the 0.85 height, stands the washer on the floor. The
            // open-state prefab gets a box collider of the same 0.6 × 0.85 × 0.6 size.
            GameObject washer = Box("Waschmaschine", null, new Vector3(-1.5f, 0.425f, -1.0f), new Vector3(0.6f, 0.85f, 0.6f));
            washer.tag = "Interactable";
            var washing = washer.AddComponent<Waschmaschine>();
            washing.interactionCollider = washer.GetComponent<Collider>();
            washing.prefab = Runtime.NewPrefab("Waschmaschine offen");
            washing.prefab.AddComponent<BoxCollider>().size = new Vector3(0.6f, 0.85f, 0.6f);

            // The screen on the desk to the right, and the radio with its antenna.
            GameObject screen = Box("Bildschirm", null, new Vector3(1.6f, 1.2f, 0.3f), new Vector3(0.05f, 0.35f, 0.55f));
            screen.tag = "Interactable";
            var watch = screen.AddComponent<BildschirmAnschauen>();
            watch.playerMovement = player;
            watch.playerCamera = camera.transform;
            // The view point is 0.45 in front of the screen (x 1.15 against 1.6) and turned 90
            // degrees about y. That makes its forward axis point +x, at the screen.
            watch.screenViewPoint = Node("ScreenViewPoint", null, new Vector3(1.15f, 1.2f, 0.3f), new Vector3(0, 90, 0)).transform;

            GameObject radioBox = Box("Radio", null, new Vector3(1.5f, 1.0f, -0.8f), new Vector3(0.3f, 0.18f, 0.12f));
            radioBox.tag = "Interactable";
            var radio = radioBox.AddComponent<Radio>();
            radio.interactColliders = new List<Collider> { radioBox.GetComponent<Collider>() };
            // Both radio sources loop and are set to play on awake at volume 0.
            radio.musicSource = Source(Node("RadioMusic", radioBox.transform, Vector3.zero), "radio-music", loop: true, playOnAwake: true, volume: 0);
            radio.staticSource = Source(Node("RadioStatic", radioBox.transform, Vector3.zero), "radio-static", loop: true, playOnAwake: true, volume: 0);
            GameObject antenna = Box("RadioAntenna", radioBox.transform, new Vector3(0.1f, 0.25f, 0), new Vector3(0.02f, 0.3f, 0.02f));
            antenna.tag = "Interactable";
            // The antenna is a Door turning 70 degrees about z. Radio holds it as antenna, and
            // Antenne gets its transform.
            radio.antenna = Door(antenna, new Vector3(0, 0, 70));
            radioBox.AddComponent<Antenne>().antenna = antenna.transform;

            // The bathroom behind the player: the toilet's lid decides which flush sounds.
            GameObject toiletRoot = Node("Toilet", null, new Vector3(0, 0, -1.7f));
            // The lid hangs 0.2 along +z from its hinge. Turning -100 degrees about x swings +z
            // toward +y, so opening lifts the lid's far edge.
            GameObject lidHinge = Node("ToiletLidHinge", toiletRoot.transform, new Vector3(0, 0.45f, 0.1f));
            Box("ToiletLid", lidHinge.transform, new Vector3(0, 0, 0.2f), new Vector3(0.38f, 0.02f, 0.4f)).tag = "Interactable";
            Door lid = Door(lidHinge, new Vector3(-100, 0, 0), default, "door-open", "door-close");
            GameObject flush = Box("ToiletFlush", toiletRoot.transform, new Vector3(0.3f, 0.9f, -0.1f), new Vector3(0.08f, 0.04f, 0.08f));
            flush.tag = "Interactable";
            var toilet = toiletRoot.AddComponent<toilet>();
            toilet.interactCollider = flush.GetComponent<Collider>();
            toilet.door = lid;
            toilet.soundOpen = Clip("flush-open");
            toilet.soundClose = Clip("flush-closed");
            toilet.audioSource = Source(toiletRoot);
            // Same pattern as the task text: the animator starts in Idle, with Flush leading to
            // Flushing from both states.
            toilet.animator = toiletRoot.AddComponent<Animator>();
            AnimatorStates.SetStart(toilet.animator, "Idle");
            AnimatorStates.Add(toilet.animator, "Idle", "Flush", "Flushing");
            AnimatorStates.Add(toilet.animator, "Flushing", "Flush", "Flushing");

            // Day and night: the sun's light and the window's sky.
            Light sun = Light("Sun", null, new Vector3(0, 10, 0), LightType.Directional, 100000, new Vector3(50, -30, 0));
            // dayNight gets the sun, the day and night sky materials and the two light colours.
            // The window starts drawn with the day material.
            GameObject window = Node("Window", null, new Vector3(-2, 1.6f, 1.6f));
            var sky = window.AddComponent<dayNight>();
            sky.dayMaterial = Material("Sky day", new Color(0.55f, 0.75f, 1f));
            sky.nightMaterial = Material("Sky night", new Color(0.05f, 0.07f, 0.2f));
            sky.lightSource = sun;
            sky.dayColor = new Color(1f, 0.95f, 0.85f);
            sky.nightColor = new Color(0.4f, 0.5f, 0.9f);
            Shape(window, sky.dayMaterial);

            // The cat on the counter follows the player with its head; the ball rolls about the floor.
            GameObject cat = Node("Cat", null, new Vector3(1.0f, 0.9f, 1.45f), new Vector3(0, 180, 0));
            // The cat is turned 180 degrees to face -z, toward the player. Its head tracks the
            // camera's transform, not the body's.
            Node<trackPlayer>("CatHead", cat.transform, new Vector3(0, 0.2f, 0)).transToTrack = camera.transform;
            // At y 0.1, the ball's 0.1 radius rests it on the floor.
            GameObject ball = Node("Ball", null, new Vector3(0.8f, 0.1f, -0.6f));
            ball.AddComponent<SphereCollider>().radius = 0.1f;
            ball.tag = "Grabable";
            ball.AddComponent<Rigidbody>();
            Source(ball);
            ball.AddComponent<CollideSound>().collisionSounds = Clips("impact");
        }
    }
}
