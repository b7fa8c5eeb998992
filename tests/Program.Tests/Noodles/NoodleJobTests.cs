// One test a job of the noodle game (N1-N17 of JOBS.md), each played through the player as a user
// plays it.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.StandIn;
using Xunit;

namespace Program.Tests.Noodles
{
    /// <summary>
    /// Plays the noodle game as a user does, starting from the intro, the menu or the kitchen
    /// through the base class's helpers. Use, Carry and PutOn act on objects by name, and Run sends
    /// keys, pointer moves and waits. Each job is checked by the scene, cursor and text lines of
    /// "show", by components found by object name, by animator states and by AudioLog's one-shot
    /// counts. Kitchen tests depend on timing: the monologue starts after four seconds, and doors,
    /// drawers and the microwave take about 1.2 s to move. So most steps wait before asserting.
    /// </summary>
    public class NoodleJobTests : NoodleTest
    {
        [Fact]
        public void N1_AnyKeyEndsTheIntro()
        {
            Start("noodles");
            // After one second the intro is still showing, and a key press moves on to the main
            // menu.
            Assert.Contains("scene: Intro", Run("wait 1", "show"));
            Assert.Contains("scene: MainMenu", Run("key space", "show"));
        }

        [Fact]
        public void N2_MainMenuSpeaksGermanShowsCreditsAndPlaysIntoTheKitchen()
        {
            OpenMenu();
            // Language choice 1 shows the German "Spielen" on the play button.
            Assert.Contains("text: Spielen", Run("type Language 1", "show"));
            Assert.Contains("Credits button clicked", Run("button Credits"));
            Run("button Play", "click");
            // After Play and one click the menu is still showing; the next click loads the
            // kitchen.
            Assert.Contains("scene: MainMenu", Run("show"));
            Assert.Contains("scene: MainScene", Run("click", "show"));
            AssertNoExceptions();
        }

        [Fact]
        public void N3_FlickerRevealsTheMenuAndPropsAndButtonsSound()
        {
            Start("noodles");
            // After Space, the menu text is still hidden at 3 s and shown by 4.5 s, with the lamp
            // lit.
            Assert.DoesNotContain("text: Play", Run("key space", "wait 3", "show"));
            Assert.Contains("text: Play", Run("wait 1.5", "show"));
            Assert.True(Find<Light>("Lamp").intensity > 0);

            // The disk's viewport position is scaled to screen pixels so the pointer can hover
            // over it, which plays its sound.
            Vector3 disk = Camera.main.WorldToViewportPoint(GameObject.Find("Disk").transform.position);
            Run(FormattableString.Invariant($"pointer {disk.x * Screen.width} {disk.y * Screen.height}"));
            Assert.True(Find<AudioSource>("Disk").isPlaying);

            Run("button Credits");
            // Pressing Credits must log two one-shots on its source.
            Assert.Equal(2, AudioLog.OneShots(Find<AudioSource>("Credits")));
        }

        [Fact]
        public void N4_TheMonologueStartsAfterFourSecondsThenTheFirstTask()
        {
            EnterKitchen();
            // The second line of "show" is the cursor state. At 3.5 s no text is shown, and the
            // monologue begins by 4.5 s.
            Assert.Equal("cursor: Locked, hidden", Run("wait 3.5", "show").Split('\n')[1]);
            Assert.DoesNotContain("text:", Run("show"));
            Assert.Contains("text: Ugh", Run("wait 1", "show"));
            ReadOn();
            Assert.Contains("text: Find the noodles", Run("show"));
        }

        [Fact]
        public void N5_TheMonologueTypesInPartsSkipsWithEAndTheTaskLineSlidesIn()
        {
            EnterKitchen();
            Run("wait 4.5");
            string typed = Find<TMPro.TMP_Text>("MonologueText").text;
            // Half a second into the monologue the first line is only partly typed, under 30
            // characters.
            Assert.True(typed.Length > 0 && typed.Length < 30, typed);
            Run("key e", "wait 0.1");
            // E completes the line being typed at once.
            Assert.Contains("text: Ugh, what a day. My stomach is growling louder than the washing machine.\n", Run("show"));
            Run("key e", "wait 0.1");
            Use("StuckDrawer");
            // A stuck-drawer remark does not replace the monologue: the next line, starting
            // "There", still shows.
            Assert.StartsWith("There", Find<TMPro.TMP_Text>("MonologueText").text);
            Run("key e", "wait 0.1");
            string shown = Run("show");
            Assert.Contains("text: There has to be a cup of instant noodles somewhere in this kitchen. Time to find it!\n", shown);
            Assert.Contains("text: Find the noodles", shown);
            // Once the monologue is done, the task line reads "Find the noodles" and its animator
            // is in "Shown".
            Assert.Equal("Shown", AnimatorStates.Current(Find<Animator>("TaskText")));

            // A side remark shows once nothing else types, and closes by itself after its 4 seconds.
            Use("StuckDrawer");
            Run("wait 3");
            string[] stuck = Enumerable.Range(1, 6).Select(i => TranslationHelper.Instance.Get("stuck" + i)).ToArray();
            Assert.Contains(Find<TMPro.TMP_Text>("MonologueText").text, stuck);
            Run("wait 4");
            // After four more seconds the box itself is gone.
            Assert.Null(GameObject.Find("MonologueBox"));
        }

        [Fact]
        public void N6_EscapePausesAndTheMenuSetsVolumeSensitivityAndLanguage()
        {
            BeginTasks();
            string paused = Run("key escape", "show");
            Assert.Equal(0, Time.timeScale);
            Assert.Contains("cursor: None, visible", paused);
            Assert.Contains("text: Paused", paused);
            Run("type Volume 40", "type Sensitivity 200", "type Language 1");
            // Volume 40 maps to a listener volume of 0.4; sensitivity is stored as given, and
            // language 1 relabels the menu.
            Assert.Equal(0.4f, AudioListener.volume, 3);
            Assert.Equal(200, Find<playerMovement>("Player").mouseSensitivity);
            Assert.Contains("text: Weiter", Run("show"));
            string resumed = Run("key escape", "show");
            Assert.Equal(1, Time.timeScale);
            Assert.Contains("cursor: Locked, hidden", resumed);
            // The second Escape resumes time, locks the cursor and hides the menu.
            Assert.DoesNotContain("text: Weiter", resumed);
        }

        [Fact]
        public void N7_PKeyTogglesPathTracingAndHoldsTime()
        {
            EnterKitchen();
            Run("key p");
            Find<UnityEngine.Rendering.Volume>("Volume").profile.TryGet(out PathTracing pathTracing);
            // P turns on path tracing in the Volume's profile and freezes time; a second P undoes
            // both.
            Assert.True(pathTracing.active);
            Assert.Equal(0, Time.timeScale);
            Run("key p");
            Assert.False(pathTracing.active);
            Assert.Equal(1, Time.timeScale);
        }

        [Fact]
        public void N8_TheKeysWalkSprintJumpAndCrouchWithFootsteps()
        {
            EnterKitchen();
            Transform player = GameObject.Find("Player").transform;
            Run("hold w", "wait 0.15", "release w", "wait 0.1");
            float walked = player.position.z;
            // A 0.15 s hold of W moves the player about 0.5 m along z and plays footstep
            // one-shots.
            Assert.InRange(walked, 0.4f, 0.6f);
            Assert.True(AudioLog.OneShots(player.GetComponent<AudioSource>()) > 0);
            Run("hold leftShift", "hold s", "wait 0.15", "release s", "release leftShift", "wait 0.1");
            // Sprinting backwards for the same 0.15 s covers 0.9–1.2 m, about twice the walk.
            Assert.InRange(walked - player.position.z, 0.9f, 1.2f);

            Run("key space", "wait 0.15");
            // 0.15 s after Space the player is above 1.2.
            Assert.True(player.position.y > 1.2f);
            Run("wait 1", "hold c", "wait 0.3");
            // Holding C for 0.3 s halves the height scale, and letting go for 0.3 s restores it.
            Assert.Equal(0.5f, player.localScale.y, 3);
            Run("release c", "wait 0.3");
            Assert.Equal(1f, player.localScale.y, 3);

            // C let go before the crouch ends, then pressed again before the rise ends: the feet
            // stay on the floor.
            Run("wait 1");
            float standing = player.position.y;
            Run("hold c", "wait 0.1", "release c", "wait 0.25");
            Assert.Equal(standing, player.position.y, 2);
            // C is let go and pressed again within the rise, and the player still sinks exactly
            // 0.5 and comes back to the standing height.
            Run("hold c", "wait 0.3", "release c", "wait 0.1", "hold c", "wait 0.3");
            Assert.Equal(standing - 0.5f, player.position.y, 2);
            Run("release c", "wait 0.3");
            Assert.Equal(standing, player.position.y, 2);
        }

        [Fact]
        public void N9_FKeyTogglesTheFlashlight()
        {
            EnterKitchen();
            Run("key f");
            // F enables the flashlight light and sets the player's clip to "flashlight".
            Assert.True(Find<Light>("Flashlight").enabled);
            Assert.Equal("flashlight", Find<AudioSource>("Player").clip.name);
            Run("key f");
            Assert.False(Find<Light>("Flashlight").enabled);
        }

        [Fact]
        public void N10_RightClickCarriesWhatCanBeGrabbedAndTheWheelSetsItsDistance()
        {
            EnterKitchen();
            var crosshair = Find<UnityEngine.UI.Image>("Crosshair");
            Run("aim Floor");
            Assert.Equal("crosshair", crosshair.sprite.texture.name);
            // The crosshair sprite changes on something grabbable. The same sprite object must
            // still be shown 0.1 s later.
            Run("aim Mug");
            Assert.Equal("crosshair-interact", crosshair.sprite.texture.name);
            Sprite shown = crosshair.sprite;
            Run("wait 0.1");
            Assert.Same(shown, crosshair.sprite);
            Run("click right");
            GameObject mug = GameObject.Find("Mug");
            // A right click grabs the mug: it is tagged "Grabbed" and hung on a SpringJoint.
            Assert.Equal("Grabbed", mug.tag);
            Assert.NotNull(mug.GetComponent<SpringJoint>());
            Scroll(5);
            // Five wheel steps set the anchor to 1.5 m ahead.
            Assert.Equal(1.5f, GameObject.Find("GrabAnchor").transform.localPosition.z, 3);
            Run("click right", "wait 0.1");
            Assert.Equal("Grabable", mug.tag);
            // Another right click drops the mug, restores its tag and removes the joint.
            Assert.Null(mug.GetComponent<SpringJoint>());
        }

        [Fact]
        public void N11_ClicksOpenAndCloseDoorsAndDrawersAndTheFifthOpeningSpeaks()
        {
            BeginTasks();
            Use("Drawer");
            Run("wait 1.2");
            // In 1.2 s the drawer slides to z 0.64 and the cabinet hinge turns to 100° and back to
            // 0.
            Assert.Equal(0.64f, GameObject.Find("Drawer").transform.position.z, 3);
            Transform hinge = GameObject.Find("CabinetMiddleHinge").transform;
            Use("CabinetMiddleDoor");
            Run("wait 1.2");
            Assert.Equal(100f, hinge.localEulerAngles.y, 1);
            Use("CabinetMiddleDoor");
            Run("wait 1.2");
            Assert.Equal(0f, hinge.localEulerAngles.y, 1);

            // The drawer closes and opens twice more: the fourth opening says nothing, the fifth speaks.
            for (int click = 0; click < 4; click++) Run("aim Drawer", "click", "wait 1.1");
            Assert.DoesNotContain("no noodles in here", Run("wait 1", "show"));
            // One more close and open brings the speech within three seconds.
            Run("aim Drawer", "click", "wait 1.1", "aim Drawer", "click", "wait 3");
            Assert.Contains("text: Hmm, no noodles in here. They must be somewhere else.", Run("show"));
        }

        [Fact]
        public void N12_TheSwitchTurnsTheLightOffAndFadesItOn()
        {
            EnterKitchen();
            var light = Find<Light>("CeilingLight");
            var shade = Find<Renderer>("LampShade");
            Run("wait 0.1");
            Assert.Equal("Lamp glowing", shade.sharedMaterial.name);
            Use("LightSwitch");
            Assert.False(light.enabled);
            Assert.Equal(0, light.intensity);
            // Switching off disables the light, zeroes it and swaps the shade to its dark
            // material.
            Assert.Equal("Lamp dark", shade.sharedMaterial.name);
            Run("click", "wait 0.4");
            Assert.True(light.enabled);
            // Switching back on fades the light in: it is part-way after 0.4 s and at the full
            // 12000 a second later.
            Assert.InRange(light.intensity, 1f, 11999f);
            Run("wait 1");
            Assert.Equal(12000, light.intensity);
        }

        [Fact]
        public void N13_TheCupIsFoundOpenedFilledCookedAndEaten()
        {
            BeginTasks();
            Use("TapHandle");
            foreach (string cabinet in new[] { "CabinetLeftDoor", "CabinetMiddleDoor", "CabinetRightDoor" }) Use(cabinet);
            Run("wait 1.2");
            var cup = Find<global::Noodles>("Noodles");
            // Opening the tap and all three cabinets leaves exactly one cup in the scene.
            Assert.Single(UnityEngine.Object.FindObjectsByType<global::Noodles>());

            Carry("Noodles");
            Assert.Equal(1, Game.taskManager.CurrentTaskID);
            // Picking the cup up advances the task to 1. Held under the stream with its lid on, it
            // does not fill.
            PutOn("Noodles", "WaterStream");
            Assert.False(cup.isWater);
            Use("Noodles");
            Assert.Equal(2, Game.taskManager.CurrentTaskID);
            Assert.Null(cup.deckel.transform.parent);
            Assert.Equal("Grabable", cup.deckel.tag);
            // Using the cup takes the lid off as a loose grabbable object, and the open cup then
            // fills within six seconds.
            Assert.True(WaitUntil(() => cup.isWater, 6));
            Assert.True(cup.water.activeSelf);
            Assert.Equal(3, Game.taskManager.CurrentTaskID);

            // The lid lies on the cup: it goes aside first.
            Carry("Deckel");
            PutOn("Deckel", "Cat");
            Carry("Noodles");
            Use("MicrowaveDoor");
            Run("wait 1.2");
            // The microwave door is opened, the cup is placed and the door is shut, each move with
            // its 1.2 s wait, before the button.
            PutOn("Noodles", "MicrowavePlate");
            Use("MicrowaveDoor");
            Run("wait 1.2");
            Use("MicrowaveButton");
            Assert.Contains("text: Door shut, button pressed.", Run("wait 3", "show"));
            // Cooking within eight seconds swaps the noodles' material and starts the steam.
            Assert.True(WaitUntil(() => cup.isCooked, 8));
            Assert.Equal("Cooked noodles", cup.noodles.GetComponent<Renderer>().sharedMaterial.name);
            Assert.True(cup.steamEffect.isPlaying);
            Assert.Contains("text: Ding!", Run("wait 1", "show"));

            Use("MicrowaveDoor");
            Run("wait 1.2");
            Use("Noodles");
            // Eating jumps the task id to 5, hides the noodles, speaks, and removes the eat task
            // from the screen.
            Assert.Equal(5, Game.taskManager.CurrentTaskID);
            Assert.False(cup.noodles.activeSelf);
            string shown = Run("wait 3", "show");
            Assert.Contains("text: Mmm, delicious!", shown);
            Assert.DoesNotContain("text: Eat the noodles", shown);
            AssertNoExceptions();
        }

        [Fact]
        public void N14_TheMicrowaveRunsOnlyShutAndBlowsUpWithAMugInside()
        {
            EnterKitchen();
            var ball = Find<Rigidbody>("Ball");
            var light = Find<Light>("MicrowaveLight");
            var hum = Find<AudioSource>("Microwave");
            Use("MicrowaveDoor");
            Run("wait 1.2");
            Use("MicrowaveButton");
            // With the door open the button starts nothing.
            Assert.False(hum.isPlaying);

            Carry("Mug");
            PutOn("Mug", "MicrowavePlate");
            Use("MicrowaveDoor");
            Run("wait 1.2");
            Use("MicrowaveButton");
            Run("wait 0.5");
            // With the mug inside and the door shut, the light is on and the plate has turned
            // within half a second.
            Assert.True(light.enabled);
            Assert.NotEqual(Quaternion.Euler(-90, 0, 0), Find<Plate>("MicrowavePlate").transform.rotation);
            Run("wait 2");
            // Two seconds later the mug and the microwave are gone, and the smoke and the
            // explosion clone are in the scene.
            Assert.Null(GameObject.Find("Mug"));
            Assert.Null(GameObject.Find("Microwave"));
            Assert.NotNull(GameObject.Find("Nebel"));
            Assert.NotNull(GameObject.Find("Explosion(Clone)"));
            // The Ball, about 2.5 m away, is within the blast's 3 m.
            Assert.NotEqual(Vector3.zero, ball.linearVelocity);
            Assert.Contains("text: Guess the microwave", Run("wait 2", "show"));
        }

        [Fact]
        public void N15_TheTapRunsWaterAndLoopsItsSoundWhileOpen()
        {
            EnterKitchen();
            var tap = Find<Wasserhahn>("Tap");
            Use("TapHandle");
            // Opening the tap starts the water particles and its sound.
            Assert.True(tap.waterParticles.isPlaying);
            Assert.True(tap.audioSource.isPlaying);
            tap.audioSource.time = 16.9f;
            Run("wait 0.1");
            // Set near its end at 16.9 s, the sound wraps back to about 5 s within 0.1 s, so the
            // loop runs from about 5 s.
            Assert.InRange(tap.audioSource.time, 5f, 5.2f);
            Use("TapHandle");
            Run("wait 0.1");
            Assert.False(tap.waterParticles.isPlaying);
            // Closing stops the particles; the sound time is then at 16.8 s or later.
            Assert.True(tap.audioSource.time >= 16.8f);
        }

        [Fact]
        public void N16_TheToiletFlushesTheStuckDrawerRattlesAndTheScreenTakesTheView()
        {
            BeginTasks();
            var toilet = Find<toilet>("Toilet");
            Use("ToiletFlush");
            Assert.Equal("Flushing", AnimatorStates.Current(toilet.animator));
            // Flushing with the lid shut plays "flush-closed".
            Assert.Equal("flush-closed", toilet.audioSource.clip.name);
            Use("ToiletLid");
            Run("wait 4");
            Use("ToiletFlush");
            // With the lid opened and the first flush over after four seconds, the next flush
            // plays "flush-open".
            Assert.Equal("flush-open", toilet.audioSource.clip.name);

            Use("StuckDrawer");
            Assert.True(Find<AudioSource>("StuckDrawer").isPlaying);
            // The stuck drawer rattles, and within three seconds one of the six translated "stuck"
            // lines is shown.
            Assert.Contains(Run("wait 3", "show").Split('\n'), line => line.StartsWith("text: ") && Enumerable.Range(1, 6).Any(i => line == "text: " + TranslationHelper.Instance.Get("stuck" + i)));

            Transform camera = Camera.main.transform;
            Use("Bildschirm");
            Run("wait 0.7");
            Assert.True(GameObject.Find("ScreenViewPoint").transform.position == camera.position);
            // Using the screen moves the camera onto ScreenViewPoint within 0.7 s and locks
            // movement.
            Assert.True(Find<playerMovement>("Player").locked);
            Run("click", "wait 0.7");
            // A click returns the camera to its local spot at (0, 0.6, 0) and unlocks movement.
            Assert.True(new Vector3(0, 0.6f, 0) == camera.localPosition);
            Assert.False(Find<playerMovement>("Player").locked);
        }

        [Fact]
        public void N16_TheRadioPlaysMusicOrStaticTheWasherOpensAndTKeyTurnsDayToNight()
        {
            EnterKitchen();
            var radio = Find<Radio>("Radio");
            Use("Radio");
            Run("wait 0.1");
            // Switching the radio on plays the music at full volume with the static silent.
            Assert.Equal((1f, 0f), (radio.musicSource.volume, radio.staticSource.volume));
            Use("RadioAntenna");
            Run("wait 0.1");
            // The antenna swaps the music for the static.
            Assert.Equal((0f, 1f), (radio.musicSource.volume, radio.staticSource.volume));
            Use("Radio");
            Run("wait 0.1");
            // Using the radio again silences both.
            Assert.Equal((0f, 0f), (radio.musicSource.volume, radio.staticSource.volume));

            Use("Waschmaschine");
            Run("wait 0.1");
            Assert.Null(GameObject.Find("Waschmaschine"));
            // The closed washer is replaced by a clone of the open one.
            Assert.NotNull(GameObject.Find("Waschmaschine offen(Clone)"));

            var sky = Find<dayNight>("Window");
            Run("key t");
            // T sets the night colour, 15000 K and the night sky material; T again returns to day.
            Assert.Equal((sky.nightColor, 15000f), (sky.lightSource.color, sky.lightSource.colorTemperature));
            Assert.Equal("Sky night", sky.GetComponent<Renderer>().sharedMaterial.name);
            Run("key t");
            Assert.True(sky.isDay);
            // Gone with its scene, the window no longer answers T.
            Run("key escape", "button Quit", "key t");
            Assert.True(sky.isDay);
        }

        [Fact]
        public void N17_TheCatWatchesTheWindBlowsAndADroppedBallSounds()
        {
            EnterKitchen();
            Transform head = GameObject.Find("CatHead").transform;
            Run("wait 2");
            Vector3 toPlayer = Camera.main.transform.position - head.position;
            // After two seconds the cat's head, compared on the ground plane only, points within
            // 3° of the camera.
            Assert.True(Vector3.Angle(new Vector3(head.forward.x, 0, head.forward.z), new Vector3(toPlayer.x, 0, toPlayer.z)) < 3f);

            var wind = Find<ParticleSystemForceField>("Wind");
            Run("hold w", "wait 0.2");
            // Walking raises the wind's z force above 1. A second after stopping it has fallen
            // below 0.1.
            Assert.True(wind.directionZ.constant > 1f);
            Run("release w", "wait 1");
            Assert.True(wind.directionZ.constant < 0.1f);

            Carry("Ball");
            // The ball is carried towards the cabinet door and released, and it must log at least
            // one impact one-shot.
            Run("wait 0.5", "aim CabinetMiddleDoor", "wait 0.5", "click right", "wait 1");
            Assert.True(AudioLog.OneShots(Find<AudioSource>("Ball")) > 0);
        }

        [Fact]
        public void N17_TheExplosionPushesFlashesAndBurstsIntoParticles()
        {
            EnterKitchen();
            GameObject prefab = Find<Mikrowelle>("Microwave").explosionPrefab;
            var ball = Find<Rigidbody>("Ball");
            // The explosion is spawned 1 m on the ball's negative-x side, so the push must send
            // the ball along +x faster than 0.5.
            UnityEngine.Object.Instantiate(prefab, ball.transform.position - Vector3.right, Quaternion.identity);
            Run("wait 0.2");
            Assert.True(ball.linearVelocity.x > 0.5f);
            var flash = GameObject.Find("Explosion flash(Clone)").GetComponent<Light>();
            // After 0.2 s the flash is part-way through its fade, with a range of 3 m; the fire's
            // particles start at size 0.5.
            Assert.InRange(flash.intensity, 1f, 49999f);
            Assert.Equal(3f, flash.range);
            Assert.Equal(0.5f, GameObject.Find("Fire").GetComponent<ParticleSystem>().startSize);
            Run("wait 0.5");
            // By 0.7 s the flash object is gone.
            Assert.Null(GameObject.Find("Explosion flash(Clone)"));
        }
    }
}
