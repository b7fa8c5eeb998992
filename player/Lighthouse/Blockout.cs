// Assets/Scenes/LighthouseBlockout.unity: the island with its terrace, tower and five stations, the
// keeper, the watch session, the sea director with the boat, kraken and shoal, the sea encounters,
// traffic, gulls, the coast environment and the sounds and lights they are wired to. North (+z) is
// the open sea; the keeper starts at the observation point north of the tower, with every station
// within reach of F.
using LighthouseGame;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using static Player.SceneKit;
using static Player.Lighthouse.Kit;

namespace Player.Lighthouse
{
    /// <summary>
    /// Builds the lighthouse scene in code by creating nodes and handing each component the
    /// objects, lights, materials and sounds it needs. Several steps look objects up by name with
    /// GameObject.Find, so the order of calls in Build matters. A renamed node in Island or
    /// Stations makes a later lookup return null.
    /// </summary>
    internal static class Blockout
    {
        /// <summary>
        /// These are assigned at the start of each Build and read by Island, Keeper, Director,
        /// Vessel, Stations and Gull, so none of those may run before Build sets them.
        /// </summary>
        private static Material s_Stone, s_Paint, s_Iron, s_Wood, s_Canvas, s_Brass;

        internal static void Build()
        {
            s_Stone = Wet("Terrace stone", new Color(.42f, .42f, .4f));
            s_Paint = Wet("Tower paint", new Color(.86f, .84f, .8f));
            s_Iron = Wet("Rail iron", new Color(.16f, .17f, .18f));
            s_Wood = Material("Lit", "Weathered wood", new Color(.36f, .27f, .2f));
            s_Canvas = Material("Lit", "Sail canvas", new Color(.86f, .82f, .72f));
            s_Brass = Material("Lit", "Brass", new Color(.7f, .55f, .25f));

            // The session comes first because Coast.Build, Keeper, Director, the observations,
            // soundscape, gameplay, HUD, traffic and both encounters are all handed it.
            var session = Node<BlockoutSession>("Session", null, Vector3.zero);
            CinematicEnvironment environment = Coast.Build(session, s_Stone, s_Paint, s_Iron);
            CoastalAmbience ambience = environment.Ambience;
            // Island must run before every GameObject.Find below. It builds Lantern, Flag, Beam
            // shaft and Broad beam, found here, and Lamp light, Beam, Beam glass and Lamp flame,
            // found inside Director.
            Island();

            // Keeper already gives the player the session; the next line sets the link in the
            // other direction.
            BlockoutPlayer player = Keeper(session);
            session.Player = player;
            // The observation point is the keeper's starting spot, (0, 0, 5.5). The sea event at z
            // 80 is where Director puts the glowing shoal.
            session.Observation = Node("Observation point", null, new Vector3(0, 0, 5.5f)).transform;
            session.SeaEvent = Node("Sea event", null, new Vector3(0, 0, 80)).transform;

            BlockoutDirector director = Director(session);
            session.Director = director;
            // Stations hands back the door and the radio's two sources, which are wired into the
            // soundscape further down.
            BlockoutInteractable door = Stations(out AudioSource radio, out AudioSource transmit);
            Transform lantern = GameObject.Find("Lantern").transform;

            var observations = Node<ObservationDirector>("Phenomena", null, Vector3.zero);
            observations.Session = session;
            observations.EffectMaterial = Material("ObservationRibbon", "Phenomenon ribbon");
            observations.WaterMaterial = Material("ObservationWater", "Phenomenon water");
            observations.Ghost = GhostShip();
            session.Observations = observations;

            var sounds = Node<KeeperSoundscape>("Soundscape", null, Vector3.zero);
            var shutter = Source("Camera shutter", sounds.transform, Vector3.zero, "shutter");
            // A spatialBlend of 0 makes the shutter play as flat 2D sound, at the same level
            // wherever the listener stands.
            shutter.spatialBlend = 0;
            // Each string names a field on the component it is passed with. It must change
            // together with that field, since the compiler does not check it.
            SceneKit.Set(sounds, "_session", session);
            SceneKit.Set(sounds, "_ambience", ambience);
            SceneKit.Set(sounds, "_shutter", shutter);
            SceneKit.Set(sounds, "_burner", Source("Burner", lantern, Vector3.zero, "burner", loop: true));
            SceneKit.Set(sounds, "_radio", radio);
            SceneKit.Set(sounds, "_radioTransmit", transmit);
            SceneKit.Set(sounds, "_door", Source("Door hinge", door.transform, Vector3.up, "door"));
            // "Lamp" is the lamp station made in Stations, so this lookup needs Stations to have
            // run. GameObject.Find matches the whole name, so "Lamp light" and "Lamp flame" are
            // not picked up here.
            SceneKit.Set(sounds, "_lampLever", Source("Lamp lever", GameObject.Find("Lamp").transform, Vector3.zero, "lamp-lever"));
            // This source has no parent and sits just above the north gallery deck, which Island
            // places at (0, 14, 3.5).
            SceneKit.Set(sounds, "_galleryCreak", Source("Gallery creak", null, new Vector3(0, 14.3f, 3.5f), "gallery-creak", muffled: true));
            SceneKit.Set(sounds, "_flag", Source("Flag flutter", GameObject.Find("Flag").transform, Vector3.zero, "flag", loop: true, muffled: true));
            SceneKit.Set(sounds, "_doorStation", door);
            SceneKit.Set(session, "_soundscape", sounds);

            // The gameplay node gets only the session, set by field name. The HUD below gets it
            // through its Session property instead.
            SceneKit.Set(Node<KeeperGameScene>("Gameplay", null, Vector3.zero), "_session", session);
            Node<BlockoutHUD>("HUD", null, Vector3.zero).Session = session;

            var lens = Node<RainLens>("Rain lens", null, Vector3.zero);
            lens.Template = Material("RainLens", "Rain on the lens");
            lens.Environment = environment;
            var lighting = Node<KeeperLighting>("Keeper lighting", null, Vector3.zero);
            lighting.Environment = environment;
            // The desk lamp hangs over the radio desk at (−2.2, 0.45, 4.2). The door lamp is 0.5 m
            // above the top of the 2.2 m door panel.
            lighting.RoomFill = Light("Room fill", null, new Vector3(0, 3, 0), LightType.Point, 180);
            lighting.DeskLight = Light("Desk lamp", null, new Vector3(-2.2f, 1.7f, 4.2f), LightType.Point, 65);
            lighting.DoorLight = Light("Door lamp", null, new Vector3(0, 2.7f, 2.8f), LightType.Point, 30);
            // The beacon is parented to the lantern at 20.5 m. It receives the director plus the
            // beam shaft and broad beam that Island built under the beam rotator.
            var beacon = Node<LighthouseBeacon>("Lighthouse beacon", lantern, Vector3.zero);
            beacon.Director = director;
            beacon.Shaft = GameObject.Find("Beam shaft").GetComponent<Renderer>();
            beacon.BroadBeam = GameObject.Find("Broad beam").GetComponent<Light>();
            var readability = Node<EncounterReadability>("Encounter readability", null, Vector3.zero);
            // Both readability lights are children at the readability node's origin, so they move
            // with that node.
            readability.SeaFill = Light("Sea fill", readability.transform, Vector3.zero, LightType.Point, 42000);
            readability.SeaRim = Light("Sea rim", readability.transform, Vector3.zero, LightType.Point, 30000);

            // Gull1 perches 0.05 m above the top of the gallery rail (centre 0.55 m, height 1.1
            // m). Gull2 sits at the same height over the landing rail. Only Gull2 starts airborne,
            // and their phases differ, at 0.3 and 0.7.
            Gull("Gull1", player, environment, new Vector3(8, 1.15f, 14.85f), .3f, false);
            Gull("Gull2", player, environment, new Vector3(10, 1.15f, -9.85f), .7f, true);
            Leviathan(session);
            WeepingGirl(session, ambience);
        }

        /// <summary>
        /// Stone, tower paint and rail iron share these three smoothness values. The other
        /// materials are left as Material makes them.
        /// </summary>
        private static Material Wet(string name, Color colour)
        {
            Material material = Material("Lit", name, colour);
            material.SetFloat("_Smoothness", .25f);
            material.SetFloat("_SmoothnessRemapMin", 0);
            material.SetFloat("_SmoothnessRemapMax", .5f);
            return material;
        }

        /// <summary>
        /// The walkable terrace (COLL_Terrace, 30 × 30 m at sea level) with a bay broken out of its
        /// south-west corner, the tower and its gallery, the rails, the rock, the radio desk and the flag.
        /// </summary>
        private static void Island()
        {
            GameObject terrace = Node("COLL_Terrace", null, Vector3.zero);
            // The mesh has two quads. One spans x −9 to 15 by z −15 to 15 (24 × 30 m); the other
            // spans x −15 to −9 by z −9 to 15 (6 × 24 m). Together they cover the 30 × 30 m square
            // except the 6 × 6 m corner where x and z are both below −9. Vertex 6 repeats vertex
            // 3's position as a separate vertex.
            var mesh = new Mesh
            {
                name = "Terrace",
                vertices = new[]
                {
                    new Vector3(-9, 0, -15), new Vector3(15, 0, -15), new Vector3(15, 0, 15), new Vector3(-9, 0, 15),
                    new Vector3(-15, 0, -9), new Vector3(-9, 0, -9), new Vector3(-9, 0, 15), new Vector3(-15, 0, 15),
                },
                triangles = new[] { 0, 3, 2, 0, 2, 1, 4, 7, 6, 4, 6, 5 },
            };
            // Each triangle is wound so its normal points up. For 0, 3, 2, the cross product of
            // (0, 0, 30) and (24, 0, 30) is (0, 720, 0).
            mesh.RecalculateNormals();
            terrace.AddComponent<MeshFilter>().sharedMesh = mesh;
            terrace.AddComponent<MeshRenderer>().sharedMaterial = s_Stone;
            // The collider uses the same Mesh object the filter draws, so editing that mesh later
            // changes both.
            terrace.AddComponent<MeshCollider>().sharedMesh = mesh;
            // The broken flagstones sit inside the missing corner, 1.2 m below the terrace.
            Shape("Broken flagstones", null, new Vector3(-11.5f, -1.2f, -11.5f), new Vector3(1.5f, .3f, 1.2f), s_Stone);

            // Unity's cylinder primitive is 2 m tall and 1 m across, so a scale of (5, 10, 5)
            // makes the tower 20 m tall and 5 m wide. Centred at y 10, it rises from the terrace
            // to 20 m, just under the lantern at 20.5 m. The primitive also comes with its own
            // collider.
            GameObject tower = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            tower.name = "Lighthouse tower";
            tower.transform.position = new Vector3(0, 10, 0);
            tower.transform.localScale = new Vector3(5, 10, 5);
            tower.GetComponent<Renderer>().sharedMaterial = s_Paint;
            Solid("Gallery rail", null, new Vector3(0, .55f, 14.85f), new Vector3(30, 1.1f, .1f), s_Iron);
            Solid("Landing rail", null, new Vector3(10, .55f, -9.85f), new Vector3(6, 1.1f, .1f), s_Iron);
            Solid("Sitting rock", null, new Vector3(-11, .5f, 8), new Vector3(1.6f, 1, 1.4f), s_Stone);
            // The gallery round the tower at 14 m: who stands under it is indoors, by the code's rule
            // (anything overhead within 15 m).
            for (int side = 0; side < 4; side++)
                Solid("Gallery deck " + (side + 1), null, Quaternion.Euler(0, side * 90, 0) * new Vector3(0, 14, 3.5f), new Vector3(9, .3f, 2), s_Iron, new Vector3(0, side * 90, 0));
            // Each gallery deck above is (0, 14, 3.5) turned about y by side·90°, so side 1 sits
            // at (3.5, 14, 0). The radio desk at z 4.2 stands under the north deck, which spans z
            // 2.5 to 4.5.
            Solid("Radio desk", null, new Vector3(-2.2f, .45f, 4.2f), new Vector3(.9f, .9f, .6f), s_Wood);
            Solid("Flagpole", null, new Vector3(6, 3, -2), new Vector3(.1f, 6, .1f), s_Iron);
            // The flag waves its own mesh, pinned along x = 0.
            GameObject flag = Node("Flag", null, new Vector3(6.05f, 5.4f, -2));
            // The cloth is a 5 × 3 grid of vertices spaced 0.3 m across and 0.4 m up (1.2 × 0.8
            // m), indexed x·3 + y. Each of the 4 × 2 cells adds two triangles, 48 indices in all.
            var cloth = new Mesh { name = "Flag cloth" };
            var vertices = new Vector3[15];
            var triangles = new System.Collections.Generic.List<int>();
            for (int x = 0; x < 5; x++)
            for (int y = 0; y < 3; y++)
            {
                vertices[x * 3 + y] = new Vector3(x * .3f, y * .4f, 0);
                // For the cell at x 0, y 0 the triangles are 0, 1, 3 and 1, 4, 3: the vertex at y
                // + 1 has index + 1, and the one at x + 1 has index + 3.
                if (x < 4 && y < 2) triangles.AddRange(new[] { x * 3 + y, x * 3 + y + 1, x * 3 + y + 3, x * 3 + y + 1, x * 3 + y + 4, x * 3 + y + 3 });
            }
            cloth.vertices = vertices;
            cloth.triangles = triangles.ToArray();
            flag.AddComponent<MeshFilter>().sharedMesh = cloth;
            flag.AddComponent<MeshRenderer>().sharedMaterial = s_Canvas;
            flag.AddComponent<BlockoutMotion>().Type = BlockoutMotion.MotionType.Flag;

            // The lantern on top of the tower: the lamp, the turning beam and the flame.
            GameObject lantern = Node("Lantern", null, new Vector3(0, 20.5f, 0));
            Shape("Lamp room", lantern.transform, Vector3.zero, new Vector3(3.4f, 2.4f, 3.4f), s_Iron);
            Light("Lamp light", lantern.transform, Vector3.zero, LightType.Point, 5000).range = 40;
            // Both beams, the glass and the shaft are children of the rotator, so turning the
            // rotator turns them together. The shaft's centre at z 16 lies well ahead of the glass
            // at 0.8.
            GameObject rotator = Node("Beam rotator", lantern.transform, Vector3.zero);
            rotator.AddComponent<BlockoutMotion>().Type = BlockoutMotion.MotionType.Spin;
            Light("Beam", rotator.transform, new Vector3(0, 0, .5f), LightType.Spot, 650000, new Vector3(3, 0, 0));
            Light("Broad beam", rotator.transform, new Vector3(0, 0, .5f), LightType.Spot, 200000, new Vector3(6, 0, 0));
            Shape("Beam glass", rotator.transform, new Vector3(0, 0, .8f), new Vector3(.6f, .6f, 1.2f), s_Canvas);
            Shape("Beam shaft", rotator.transform, new Vector3(0, 0, 16), new Vector3(1, 1, 30), s_Canvas);
            MeshRenderer flame = Shape("Lamp flame", lantern.transform, new Vector3(0, -.4f, 0), new Vector3(.2f, .4f, .2f), Material("Lit", "Lamp flame"));
            flame.gameObject.AddComponent<BlockoutMotion>().Type = BlockoutMotion.MotionType.Flame;
            // The flame's own object gets a Light of its own, separate from the 5000 lamp light
            // above.
            flame.gameObject.AddComponent<Light>().intensity = 2.3f;
        }

        /// <summary>The keeper: the controller, the view camera tagged MainCamera, the held camera and the respawn point.</summary>
        private static BlockoutPlayer Keeper(BlockoutSession session)
        {
            // The controller's centre sits 0.9 m up with a height of 1.8 m, so its base is at the
            // transform, and y 0 stands the keeper on the terrace surface.
            GameObject keeper = Node("Keeper", null, new Vector3(0, 0, 5.5f));
            var motor = keeper.AddComponent<CharacterController>();
            motor.radius = .3f;
            motor.height = 1.8f;
            motor.center = new Vector3(0, .9f, 0);
            var player = keeper.AddComponent<BlockoutPlayer>();
            // Eye height is 1.65 m. The held camera hangs 0.42 m in front of the view, well past
            // the 0.05 m near plane, and the 4000 m far plane reaches the leviathan about 600 m
            // out.
            var view = Node<Camera>("View", keeper.transform, new Vector3(0, 1.65f, 0));
            // The MainCamera tag is what makes Camera.main return this view, and CommandRunner's
            // aim command reads Camera.main.
            view.tag = "MainCamera";
            view.fieldOfView = 72;
            view.nearClipPlane = .05f;
            view.farClipPlane = 4000;
            view.gameObject.AddComponent<AudioListener>();
            GameObject held = Node("Held camera", view.transform, new Vector3(.18f, -.2f, .42f));
            Shape("Camera body", held.transform, Vector3.zero, new Vector3(.14f, .09f, .06f), s_Iron);
            Shape("CameraViewfinder", held.transform, new Vector3(-.04f, .06f, -.02f), new Vector3(.04f, .03f, .03f), s_Iron);
            player.View = view;
            player.HeldCamera = held.transform;
            // The spawn at (5, 0, −6) lies south-east of the tower. Its look point is 10 m further
            // south, at a height of 1.6 m.
            player.Spawn = Node("Spawn", null, new Vector3(5, 0, -6)).transform;
            player.LookAtSpawn = Node("Spawn view", null, new Vector3(5, 1.6f, -16)).transform;
            player.Session = session;
            return player;
        }

        /// <summary>The sea director with the boat (one fleet of four vessels), the kraken, the shoal, the sea anchor, the lantern's lights and the kraken encounter.</summary>
        private static BlockoutDirector Director(BlockoutSession session)
        {
            var director = Node<BlockoutDirector>("Director", null, Vector3.zero);
            director.Session = session;
            // The anchor is 60 m north, and the kraken below sits 20 m under it.
            director.SeaAnchor = Node("Sea anchor", null, new Vector3(0, 0, 60)).transform;
            // The boat is the one fleet built with destructible true; the three traffic ships pass
            // false.
            director.Boat = Fleet("Director boat", Vector3.zero, destructible: true).transform;
            // These four lookups need Island to have built the lantern first. GameObject.Find
            // returns null for a missing name, and calling GetComponent on that null then throws.
            director.LampLight = GameObject.Find("Lamp light").GetComponent<Light>();
            director.BeamLight = GameObject.Find("Beam").GetComponent<Light>();
            director.BeamMesh = GameObject.Find("Beam glass").GetComponent<Renderer>();
            director.FlameMesh = GameObject.Find("Lamp flame").GetComponent<Renderer>();

            GameObject kraken = Node("Kraken", null, new Vector3(0, -20, 60));
            // i·0.785 radians is about i·45°, so the eight tentacles sit on a 3 m circle round the
            // kraken, each also turned by i·45° about y.
            for (int i = 1; i <= 8; i++)
                Shape("ANIM_Tentacle_" + i, kraken.transform, new Vector3(Mathf.Cos(i * .785f) * 3, 0, Mathf.Sin(i * .785f) * 3), new Vector3(.8f, .8f, 6), s_Wood, new Vector3(0, i * 45, 0));
            // Both bodies are children of the kraken. The colossal body, at 9 × 7 × 12, is far
            // larger than the octopus body at 3 × 2.5 × 3.4.
            Transform octopus = Shape("Octopus body", kraken.transform, new Vector3(0, 1, 0), new Vector3(3, 2.5f, 3.4f), s_Wood).transform;
            Transform colossal = Shape("Colossal body", kraken.transform, new Vector3(0, 3, 0), new Vector3(9, 7, 12), s_Wood).transform;
            director.Kraken = kraken.transform;

            GameObject shoal = Node("Glowing shoal", null, new Vector3(0, 0, 80));
            // All seven fish start at the shoal's origin, 80 m north.
            for (int i = 0; i < 7; i++) Shape("Shoal fish " + (i + 1), shoal.transform, Vector3.zero, new Vector3(.5f, .35f, 1.3f), s_Brass);
            director.Shoal = shoal.transform;

            var traffic = Node<MarineTraffic>("Traffic", null, Vector3.zero);
            traffic.Session = session;
            // The ships stand 47 m apart on the north axis, at z 140, 187 and 234.
            traffic.Ships = new[] { Fleet("Coastal ship 1", new Vector3(0, 0, 140), false), Fleet("Coastal ship 2", new Vector3(0, 0, 187), false), Fleet("Coastal ship 3", new Vector3(0, 0, 234), false) };
            director.Traffic = traffic;

            var encounter = Node<KrakenEncounter>("Encounter", null, Vector3.zero);
            encounter.Director = director;
            encounter.Skin = Material("Lit", "Octopus skin");
            encounter.Suckers = Material("Lit", "Octopus suckers");
            encounter.ColossalSkin = Material("Lit", "Kraken skin");
            encounter.ColossalSuckers = Material("Lit", "Kraken suckers");
            // The disturbance and the wreck are children of the encounter node, and all six planks
            // start at the wreck's origin.
            encounter.Disturbance = Node<WaterDecal>("Kraken disturbance", encounter.transform, Vector3.zero);
            encounter.Disturbance.material = Material("Foam", "Kraken foam");
            GameObject wreck = Node("Octopus wreck", encounter.transform, Vector3.zero);
            for (int i = 1; i <= 6; i++) Shape("Cutter plank " + i, wreck.transform, Vector3.zero, new Vector3(.4f, .15f, 2.4f), s_Wood);
            encounter.Debris = wreck.transform;
            encounter.OctopusBody = octopus;
            encounter.ColossalBody = colossal;
            var presentation = Node<EncounterPresentation>("Sea event presentation", encounter.transform, Vector3.zero);
            presentation.Clips = new AudioClip[8];
            // The clip names run from sea-event-1 to sea-event-8, filling all eight slots.
            for (int i = 0; i < 8; i++) presentation.Clips[i] = Clip("sea-event-" + (i + 1));
            presentation.SprayMaterial = Material("Spray", "Impact spray");
            encounter.Presentation = presentation;
            director.Encounter = encounter;
            return director;
        }

        /// <summary>
        /// A fleet of the four coastal vessels (cutter, frigate, barque, steamer), one shown at a
        /// time, floating on the ocean. The boat's sailing ships break apart: intact and broken
        /// canvas, masts, three hull pieces and deck planks that ShipDestruction releases.
        /// </summary>
        private static CoastalFleet Fleet(string name, Vector3 position, bool destructible)
        {
            GameObject root = Node(name, null, position);
            var fleet = root.AddComponent<CoastalFleet>();
            // The ocean is looked up rather than passed in. FindAnyObjectByType returns null when
            // no WaterSurface exists yet, so Fleet must run after whatever creates one.
            root.AddComponent<OceanBuoyancy>().Ocean = Object.FindAnyObjectByType<WaterSurface>();
            // The cutter has no masts and passes false, so it is never destructible. The frigate
            // and barque get three masts and the steamer one, and those three follow the fleet's
            // destructible flag.
            fleet.Vessels = new[]
            {
                Vessel(root.transform, "Pilot cutter", 14, 4, 2, 0, false),
                Vessel(root.transform, "Frigate Meridian", 44, 11, 4, 3, destructible),
                Vessel(root.transform, "Barque Pilgrim", 51, 11, 4, 3, destructible),
                Vessel(root.transform, "Steamer Severny", 56, 11, 5, 1, destructible),
            };
            return fleet;
        }

        private static Transform Vessel(Transform fleet, string name, float length, float width, float height, int masts, bool destructible)
        {
            // The deckhouse goes under the vessel itself, outside STATE_Intact, 0.3 of the length
            // aft of centre.
            GameObject vessel = Node(name, fleet, Vector3.zero);
            Transform intact = Node("STATE_Intact", vessel.transform, Vector3.zero).transform;
            Shape("Deckhouse", vessel.transform, new Vector3(0, height + 1, -length * .3f), new Vector3(width * .5f, 2, length * .15f), s_Wood);
            if (destructible)
            {
                vessel.AddComponent<ShipDestruction>().Vessel = fleet;
                string[] hull = { "BREAK_Hull_Bow", "BREAK_Hull_Waist", "BREAK_Hull_Stern" };
                // Each hull piece is a third of the length, centred at +L/3, 0 and −L/3, so the
                // pieces abut. For the 44 m frigate they sit at z 14.67, 0 and −14.67 and together
                // span −22 to 22.
                for (int i = 0; i < hull.Length; i++) Shape(hull[i], vessel.transform, new Vector3(0, height * .5f, (1 - i) * length / 3), new Vector3(width, height, length / 3), s_Iron);
                // The deck planks sit at −0.2L, 0 and +0.2L, just above the hull top: −8.8, 0 and
                // 8.8 m on the frigate.
                for (int i = 1; i <= 3; i++) Shape("BREAK_Deck_" + i, vessel.transform, new Vector3(0, height + .2f, (i - 2) * length * .2f), new Vector3(width * .8f, .3f, 2), s_Wood);
                Transform broken = Node("STATE_Broken", vessel.transform, Vector3.zero).transform;
                Shape("Torn canvas", broken, new Vector3(0, height + 4, 0), new Vector3(width, 3, .2f), s_Canvas);
                // The broken state starts hidden, and only destructible vessels have one.
                // Non-destructible vessels get a single whole hull instead.
                broken.gameObject.SetActive(false);
            }
            else Shape("Hull", vessel.transform, new Vector3(0, height * .5f, 0), new Vector3(width, height, length), s_Iron);
            for (int i = 0; i < masts; i++)
            {
                // With three masts they stand at −0.28L, 0 and +0.28L, which is −12.32, 0 and
                // 12.32 m on the frigate; a single mast stands amidships. Masts hang off the
                // vessel, and only the sails go under STATE_Intact.
                float z = masts == 1 ? 0 : (i - 1) * length * .28f;
                Shape(destructible ? "BREAK_Mast_" + (i + 1) : "Mast " + (i + 1), vessel.transform, new Vector3(0, height + 9, z), new Vector3(.6f, 18, .6f), s_Wood);
                Shape("ANIM_Sail_" + (i + 1), intact, new Vector3(0, height + 10, z + .6f), new Vector3(width * 1.5f, 11, .2f), s_Canvas);
            }
            // The ensign sits at the stern, half the length aft of centre, under STATE_Intact.
            Shape("ANIM_Ensign", intact, new Vector3(0, height + 3, -length * .5f), new Vector3(.05f, 1, 1.5f), s_Canvas);
            return vessel.transform;
        }

        /// <summary>The five stations, each with a collider for the keeper's look ray; returns the door.</summary>
        private static BlockoutInteractable Stations(out AudioSource radio, out AudioSource transmit)
        {
            // The door hangs on its hinge, so it swings about the hinge, and is placed shut.
            BlockoutInteractable door = Station("Door", BlockoutInteractable.Station.Door, "Дверь маяка", new Vector3(-.5f, 0, 2.6f), default, null);
            // The panel's centre is 0.5 m along x from the door node, so its 1 m width runs from
            // the node outward, leaving the node on one edge at world x −0.5. No size is passed,
            // so the door node itself gets no BoxCollider.
            Solid("Door panel", door.transform, new Vector3(.5f, 1.1f, 0), new Vector3(1, 2.2f, .08f), s_Wood);

            BlockoutInteractable telescope = Station("Telescope", BlockoutInteractable.Station.Telescope, "Подзорная труба", new Vector3(2.2f, 0, 7.2f), default, new Vector3(.5f, 1.5f, 1.1f));
            Shape("Telescope stand", telescope.transform, new Vector3(0, .6f, 0), new Vector3(.12f, 1.2f, .12f), s_Brass);
            Shape("Telescope tube", telescope.transform, new Vector3(0, 1.3f, 0), new Vector3(.14f, .14f, 1), s_Brass).gameObject.AddComponent<BlockoutMotion>().Type = BlockoutMotion.MotionType.Telescope;

            // The pump of the lamp, modelled lying on its back: its local up (forward) is the
            // world's up and its front (down) faces the keeper.
            BlockoutInteractable lamp = Station("Lamp", BlockoutInteractable.Station.Lamp, "Лампа маяка", new Vector3(2.4f, 1, 4.2f), new Vector3(-90, 0, 0), new Vector3(.7f, .5f, 1.2f));
            // The lamp node is already 1 m up at its body's centre, so its collider stays centred
            // on the node.
            Shape("Pump housing", lamp.transform, Vector3.zero, new Vector3(.6f, .4f, 1.1f), s_Iron);
            Shape("ANIM_Pump", lamp.transform, new Vector3(.32f, -.1f, .2f), new Vector3(.05f, .05f, .5f), s_Iron).gameObject.AddComponent<BlockoutMotion>().Type = BlockoutMotion.MotionType.Pump;
            Shape("VIS_Gauge_Face", lamp.transform, new Vector3(0, -.21f, .25f), new Vector3(.3f, .02f, .3f), s_Canvas);
            Shape("VIS_Gauge_Needle", lamp.transform, new Vector3(0, -.23f, .28f), new Vector3(.015f, .01f, .12f), s_Iron);
            Shape("VIS_Detail_Coast_Brass_Valve", lamp.transform, new Vector3(-.2f, -.2f, -.3f), new Vector3(.08f, .08f, .08f), s_Brass);
            Shape("VIS_Detail_Coast_Iron_Frame", lamp.transform, new Vector3(0, 0, -.55f), new Vector3(.62f, .42f, .04f), s_Iron);

            // The radio sits on the desk: the desk's top is at 0.9 m, and the 0.35 m cabinet
            // centred at 1.1 m starts at 0.925 m.
            BlockoutInteractable set = Station("Radio", BlockoutInteractable.Station.Radio, "Радиостанция", new Vector3(-2.2f, 1.1f, 4.2f), default, new Vector3(.6f, .35f, .4f));
            Shape("Radio cabinet", set.transform, Vector3.zero, new Vector3(.6f, .35f, .4f), s_Wood);
            for (int i = 0; i < 2; i++)
                Shape("Radio dial " + (i + 1), set.transform, new Vector3(-.15f + i * .3f, 0, .21f), new Vector3(.08f, .08f, .02f), s_Brass).gameObject.AddComponent<BlockoutMotion>().Type = BlockoutMotion.MotionType.Dial;
            // Both radio sources start with no clip and are handed back through the out parameters
            // for the soundscape.
            radio = Source("Radio speaker", set.transform, Vector3.zero, null);
            transmit = Source("Radio voice", set.transform, Vector3.zero, null);

            BlockoutInteractable bed = Station("Bed", BlockoutInteractable.Station.Bed, "Кровать", new Vector3(-2.4f, 0, 7.6f), default, new Vector3(1, .5f, 2));
            Shape("Bed frame", bed.transform, new Vector3(0, .2f, 0), new Vector3(1, .4f, 2), s_Wood);
            Shape("Blanket", bed.transform, new Vector3(0, .45f, -.2f), new Vector3(.9f, .1f, 1.4f), s_Canvas).gameObject.AddComponent<BlockoutMotion>().Type = BlockoutMotion.MotionType.Blanket;

            // World help labels over each station.
            foreach (BlockoutInteractable station in new[] { door, telescope, lamp, set, bed })
                Shape("Label · " + station.name, null, station.transform.position + Vector3.up * (station == door ? 2.6f : 1.2f), new Vector3(.6f, .15f, .01f), s_Canvas).gameObject.AddComponent<BlockoutLabel>();
            // The labels just placed have no parent. They float 2.6 m over the door (its panel is
            // 2.2 m tall) and 1.2 m over the other stations, so a swinging door leaves its label
            // where it is.
            return door;
        }

        /// <summary>A station object whose collider (centred half its height up, or its children's) takes the keeper's look ray.</summary>
        private static BlockoutInteractable Station(string name, BlockoutInteractable.Station kind, string label, Vector3 position, Vector3 euler, Vector3? size)
        {
            var station = Node<BlockoutInteractable>(name, null, position, euler);
            station.Kind = kind;
            station.Label = label;
            if (size is { } s)
            {
                var collider = station.gameObject.AddComponent<BoxCollider>();
                collider.size = s;
                // The telescope and bed nodes stand at floor level, so only their collider centres
                // are raised. The bed's 0.5 m box then spans 0 to 0.5 m, and the telescope's spans
                // 0 to 1.5 m.
                collider.center = kind == BlockoutInteractable.Station.Telescope || kind == BlockoutInteractable.Station.Bed ? Vector3.up * s.y * .5f : Vector3.zero;
            }
            return station;
        }

        private static SkyGhostShip GhostShip()
        {
            var ghost = Node<SkyGhostShip>("Sky ghost ship", null, Vector3.zero);
            Material hull = Material("GhostShip", "Ghost hull");
            GameObject vessel = Node("Ghost vessel", ghost.transform, Vector3.zero);
            // All three surfaces are passed the one hull material, and the wisps below are given
            // it too.
            ghost.Surfaces = new Renderer[]
            {
                Shape("Ghost hull", vessel.transform, Vector3.zero, new Vector3(7, 5, 32), hull),
                Shape("Ghost mast", vessel.transform, new Vector3(0, 10, 0), new Vector3(.6f, 16, .6f), hull),
                Shape("Ghost sail", vessel.transform, new Vector3(0, 11, .5f), new Vector3(10, 10, .3f), hull),
            };
            ghost.Vessel = vessel.transform;
            ghost.Wisps = new LineRenderer[3];
            for (int i = 0; i < 3; i++)
            {
                ghost.Wisps[i] = Node<LineRenderer>("Ghost wisp " + (i + 1), ghost.transform, Vector3.zero);
                ghost.Wisps[i].sharedMaterial = hull;
            }
            return ghost;
        }

        /// <summary>A gull on its perch over the gallery rail, with a body of three wing shapes, its voice and wings.</summary>
        private static void Gull(string name, BlockoutPlayer player, CinematicEnvironment environment, Vector3 perch, float phase, bool airborne)
        {
            var gull = Node<CoastalGull>(name, null, perch);
            SceneKit.Set(gull, "_player", player);
            SceneKit.Set(gull, "_environment", environment);
            // The perch is its own object, kept apart from the gull's transform; both start at the
            // perch position.
            SceneKit.Set(gull, "_perch", Node(name + " perch", null, perch).transform);
            // The body's three blend shapes, Up, Down and Fold, are passed as name and offset
            // pairs of a few centimetres.
            SceneKit.Set(gull, "_body", Body(name + " body", gull.transform, Vector3.zero, new Vector3(.5f, .25f, .6f), s_Canvas,
                ("Up", new Vector3(0, .15f, 0)), ("Down", new Vector3(0, -.1f, 0)), ("Fold", new Vector3(0, -.05f, 0))));
            SceneKit.Set(gull, "_voice", Source(name + " voice", gull.transform, Vector3.zero, null, muffled: true));
            SceneKit.Set(gull, "_wings", Source(name + " wings", gull.transform, Vector3.zero, "gull-wings", muffled: true));
            SceneKit.Set(gull, "_calls", new[] { Clip("gull-call-1"), Clip("gull-call-2") });
            SceneKit.Set(gull, "_phase", phase);
            SceneKit.Set(gull, "_startAirborne", airborne);
        }

        /// <summary>The leviathan: 27 spine bones under it, its body riding on the head bone.</summary>
        private static void Leviathan(BlockoutSession session)
        {
            // The leviathan node sits 80 m down and 600 m north.
            var leviathan = Node<LeviathanEncounter>("Leviathan", null, new Vector3(0, -80, 600));
            var spine = new Transform[LeviathanBreach.BoneCount];
            // Bone i sits at local (0, −8 − 6i, −110), so each bone is 6 m deeper than the last,
            // and bone 0 is at world (0, −88, 490). The "00" format zero-pads the index, giving
            // names like "Leviathan spine 00" and "Leviathan spine 01".
            for (int i = 0; i < spine.Length; i++) spine[i] = Node("Leviathan spine " + i.ToString("00"), leviathan.transform, new Vector3(0, -8 - i * 6, -110)).transform;
            // The body rides on bone 0, placed 14 m back along that bone's z.
            var body = Node<SkinnedMeshRenderer>("Leviathan body", spine[0], new Vector3(0, 0, -14));
            body.sharedMesh = Box("Leviathan body", new Vector3(10, 8, 36));
            body.sharedMaterial = Material("Lit", "Leviathan hide");
            SceneKit.Set(leviathan, "_session", session);
            SceneKit.Set(leviathan, "_body", body);
            SceneKit.Set(leviathan, "_spine", spine);
            SceneKit.Set(leviathan, "_sprayMaterial", Material("Spray", "Leviathan spray"));
            SceneKit.Set(leviathan, "_foamMaterial", Material("Foam", "Leviathan foam"));
            SceneKit.Set(leviathan, "_splashClip", Clip("leviathan-splash"));
            SceneKit.Set(leviathan, "_roarClip", Clip("leviathan-roar"));
        }

        /// <summary>The weeping girl seated on the rock west of the keeper's room; her encounter stays outside her figure.</summary>
        private static void WeepingGirl(BlockoutSession session, CoastalAmbience ambience)
        {
            // This spot is the top of the sitting rock, whose centre is 0.5 m up with a height of
            // 1 m, at x −11, z 8.
            var position = new Vector3(-11, 1, 8);
            // Turned 90° about y, her local forward points along +x, toward the room near x −2.4.
            GameObject figure = Node("Weeping girl", null, position, new Vector3(0, 90, 0));
            var shapes = new (string, Vector3)[14];
            // Rise_00 to Rise_08 lift 0.07 m per step, up to 0.56 m.
            for (int i = 0; i < 9; i++) shapes[i] = ("Rise_" + i.ToString("00"), new Vector3(0, i * .07f, 0));
            shapes[9] = ("LookUp", new Vector3(0, .03f, .02f));
            shapes[10] = ("LookDown", new Vector3(0, -.03f, .02f));
            shapes[11] = ("LookLeft", new Vector3(-.03f, 0, 0));
            shapes[12] = ("LookRight", new Vector3(.03f, 0, 0));
            shapes[13] = ("Sob", new Vector3(0, -.02f, .01f));
            SkinnedMeshRenderer body = Body("Weeping girl body", figure.transform, Vector3.zero, new Vector3(.45f, 1.1f, .4f), Material("Lit", "Girl"), shapes);
            // The encounter node is separate from the figure but at the same position. Its cry
            // source sits 1 m above it, and its looping signal sits at its origin.
            var encounter = Node<WeepingGirlEncounter>("WeepingGirl", null, position);
            SceneKit.Set(encounter, "_session", session);
            SceneKit.Set(encounter, "_figure", figure.transform);
            SceneKit.Set(encounter, "_body", body);
            SceneKit.Set(encounter, "_interferenceTemplate", Material("SignalLoss", "Analogue signal loss"));
            SceneKit.Set(encounter, "_cry", Source("Crying", encounter.transform, Vector3.up, "girl-cry", muffled: true));
            AudioSource signal = Source("Signal", encounter.transform, Vector3.zero, "girl-signal", loop: true);
            // Like the shutter, the signal becomes flat 2D sound with a spatialBlend of 0.
            signal.spatialBlend = 0;
            SceneKit.Set(encounter, "_signal", signal);
            SceneKit.Set(encounter, "_ambience", ambience);
        }
    }
}
