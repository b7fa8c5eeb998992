// The rules, branches and error paths that the noodle game's jobs rest on.
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Program.Tests.Noodles
{
    /// <summary>
    /// Each fact drives the game through printed player commands and asserts on the "scene:" and
    /// "text:" lines it shows. xUnit builds a new instance for every fact, so the NoodleTest
    /// constructor clears TranslationHelper.Instance and Game.inMenu before each one.
    /// </summary>
    public class NoodleRulesTests : NoodleTest
    {
        [Fact]
        public void TheIntroEndsWithItsVideo()
        {
            Start("noodles");
            // The intro is not skipped here. It is still showing at 12 s and has become the main
            // menu by 13 s, so the switch falls within that second.
            Assert.Contains("scene: Intro", Run("wait 12", "show"));
            Assert.Contains("scene: MainMenu", Run("wait 1", "show"));
        }

        [Fact]
        public void TheClickHintComesAfterAPauseAndGoesWithAClick()
        {
            OpenMenu();
            // Six seconds after Play, no hint has appeared yet. One more second brings it in, and
            // the click below removes it.
            Assert.DoesNotContain("Left click", Run("button Play", "wait 6", "show"));
            Assert.Contains("text: Left click to continue", Run("wait 1", "show"));
            Assert.DoesNotContain("Left click", Run("click", "show"));
        }

        [Fact]
        public void QuittingFromThePauseMenuLeavesTimeRunningForTheMainMenu()
        {
            BeginTasks();
            Assert.Contains("scene: MainMenu", Run("key escape", "button Quit", "show"));
            // Quitting from the pause menu must leave timeScale at 1. The 4.5 s wait below only
            // reveals Play if game time actually advances.
            Assert.Equal(1, Time.timeScale);
            Assert.Contains("text: Play", Run("wait 4.5", "show"));
        }

        [Fact]
        public void ARestartStartsTheSceneAfresh()
        {
            BeginTasks();
            // DoorCount is static, so it is set to a stale 4 before the restart. The drawer click
            // afterwards must then print 1, which shows the count was restarted.
            Door.DoorCount = 4;
            Run("key escape", "button Restart", "wait 4.5");
            ReadOn();
            Run("aim Drawer", "click", "wait 3");
            // This reads the whole Output rather than the Run result, because the count may have
            // been printed during any of the commands since the restart.
            Assert.Contains("DoorCount: 1", Output.ToString());
            Assert.DoesNotContain("no noodles in here", Run("show"));
            Use("Mug", "right");
            // After the restart, the Mug's SpringJoint must attach to the fresh scene's GrabAnchor
            // body.
            Assert.Equal(Find<Rigidbody>("GrabAnchor"), Find<SpringJoint>("Mug").connectedBody);
        }

        [Fact]
        public void AnUnknownLanguageFallsBackMissingKeysShowAndQuitEndsTheGame()
        {
            OpenMenu();
            // Selection 1 is accepted, but 5 is reported as invalid. The menu still reads "Play"
            // afterwards.
            Assert.Contains("Invalid language selection", Run("type Language 1", "type Language 5"));
            Assert.Contains("text: Play", Run("show"));
            TranslationHelper.Instance.SetLanguage("FR");
            // With "FR" set, menuPlay resolves to "Spielen". A key that has no entry comes back as
            // "[missing:" plus the key plus "]".
            Assert.Equal("Spielen", TranslationHelper.Instance.Get("menuPlay"));
            Assert.Equal("[missing:menuPause]", TranslationHelper.Instance.Get("menuPause"));
            Run("button Quit");
            // Quit on the main menu ends the player's run, so Player.Finished becomes true.
            Assert.True(Player.Finished);
        }

        [Fact]
        public void ALabelEnabledBeforeTheTranslationsLoadGetsItsTextWithThem()
        {
            Start("noodles");
            // The label and its TranslatedText are enabled while TranslationHelper.Instance is
            // still null. Only the AddComponent of the helper afterwards must give the label its
            // text, with no frame stepped in between.
            var label = new GameObject("Early label", typeof(RectTransform)).AddComponent<TMPro.TextMeshProUGUI>();
            label.gameObject.AddComponent<TranslatedText>().key = "menuPlay";
            new GameObject("TranslationHelper").AddComponent<TranslationHelper>();
            Assert.Equal("Play", label.text);
            AssertNoExceptions();
        }

        [Fact]
        public void TasksOnlyGoForward()
        {
            BeginTasks();
            // Opening all three cabinet doors and then using the Noodles moves the task ID from 0
            // to 2.
            foreach (string cabinet in new[] { "CabinetLeftDoor", "CabinetMiddleDoor", "CabinetRightDoor" }) Use(cabinet);
            Run("wait 1.2");
            Use("Noodles");
            Assert.Equal(2, Game.taskManager.CurrentTaskID);
            // Grabbing the Noodles again is refused as completed task 1, and CurrentTaskID stays
            // at 2.
            Assert.Contains("Task '1' has already been completed", Use("Noodles", "right"));
            Assert.Equal(2, Game.taskManager.CurrentTaskID);
        }

        [Fact]
        public void LongTextsSplitAtSentencesThenMarksThenSpacesThenHardAndAReplacedTextStillGivesItsTask()
        {
            EnterKitchen();
            TaskDisplayer display = Game.taskDisplayer;
            // FirstPart shows the text, presses E once to finish typing, and returns whatever part
            // is then on screen.
            string FirstPart(string text)
            {
                display.DisplayMonologue(text);
                Run("wait 0.1", "key e", "wait 0.1");
                return display.monologueText.text;
            }
            // This gives 60 a's, a space and 60 b's, 121 characters in all.
            string words = string.Join(" ", new string('a', 60), new string('b', 60));
            // A sentence end comes first: the visible part is "One. " plus 50 a's plus the period,
            // 56 characters, and the ". " break is cut after its period.
            Assert.Equal("One. " + words.Substring(0, 50) + ".", FirstPart("One. " + words.Substring(0, 50) + ". " + words));
            // With no sentence end available, the cut falls after the comma, leaving "Two, ", 60
            // a's and ",", 66 characters.
            Assert.Equal("Two, " + new string('a', 60) + ",", FirstPart("Two, " + new string('a', 60) + ", " + new string('b', 60)));
            // With no marks at all, the text breaks at its only space, showing the 60 a's alone.
            Assert.Equal(new string('a', 60), FirstPart(words));
            // A run of 150 c's has no break point, so the hard cut leaves a first part of 101
            // characters.
            Assert.Equal(101, FirstPart(new string('c', 150)).Length);

            bool replaced = false;
            // Showing a new monologue before this one finishes must still run the replaced
            // monologue's callback.
            display.DisplayMonologue("First words that will not be finished.", 8, () => replaced = true);
            display.DisplayMonologue("Second words.");
            Assert.True(replaced);

            // A long side remark closes after its time, waiting part and all: its callback runs and
            // the next side remark shows (all before the opening monologue, 4 s in).
            bool closed = false;
            Run("wait 1");
            display.DisplayMonologue("Side. " + new string('d', 150), 1, () => closed = true, true);
            Run("wait 1.5");
            Assert.False(display.taskObject.activeSelf);
            Assert.True(closed);
            display.DisplayMonologue("Another remark.", 1, null, true);
            Assert.True(display.taskObject.activeSelf);
        }

        [Fact]
        public void ACupOnlyTakesWaterOpenAndOnlyCooksWatered()
        {
            EnterKitchen();
            Run("wait 0.1");
            // Inside namespace Program.Tests.Noodles, a bare Noodles would resolve to the
            // namespace, so global:: reaches the type.
            var cup = Find<global::Noodles>("Noodles");
            IWaterFillable fillable = cup;
            // While the cup is closed, FillWater refuses water and cook() leaves it uncooked.
            Assert.False(fillable.FillWater(1));
            cup.cook();
            Assert.False(cup.isCooked);

            // Opened and set under the closed tap, it stays dry; the open tap fills it, with the
            // pouring sound starting as far into its clip as the cup is full.
            cup.isOpen = true;
            cup.transform.position = GameObject.Find("WaterStream").transform.position;
            var filler = Find<waterFiller>("WaterStream");
            Run("wait 0.5");
            Assert.Equal(0, fillable.waterLevel);
            // The level is preset to 0.5 so that the clip position checked below reflects a
            // half-full cup.
            fillable.waterLevel = 0.5f;
            Use("TapHandle");
            Run("wait 0.2");
            Assert.True(filler.audioSource.isPlaying);
            Assert.InRange(filler.audioSource.time, 2f, 2.4f);
            // This allows up to 3 s of game time, polled in 0.1 s steps, for the cup to count as
            // watered.
            Assert.True(WaitUntil(() => cup.isWater, 3));
            Run("wait 0.1");
            // A watered cup refuses more water, and the pouring sound stops.
            Assert.False(fillable.FillWater(0.1f));
            Assert.False(filler.audioSource.isPlaying);
        }

        [Fact]
        public void OpeningTheMicrowaveStopsItsRunUncooked()
        {
            EnterKitchen();
            Run("wait 0.1");
            var cup = Find<global::Noodles>("Noodles");
            // The cup is set open and watered directly rather than through the tap.
            cup.isOpen = cup.isWater = true;
            // Placing it 0.06 m above the plate's centre lets it settle onto the plate.
            cup.transform.position = GameObject.Find("MicrowavePlate").transform.position + Vector3.up * 0.06f;
            // The plate turned the other way round takes the cup along its way.
            Transform plate = GameObject.Find("MicrowavePlate").transform;
            Find<Mikrowelle>("Microwave").plateRotationSpeed = -50;
            Quaternion plateStart = plate.rotation, cupStart = cup.transform.rotation;
            Use("MicrowaveButton");
            Run("wait 1");
            // The plate's turn since its start is applied to the cup's start rotation; if the cup
            // is within 1° of that, it has turned with the plate.
            Assert.True(Quaternion.Angle(plate.rotation * Quaternion.Inverse(plateStart) * cupStart, cup.transform.rotation) < 1f);
            Assert.True(Find<Light>("MicrowaveLight").enabled);
            Use("MicrowaveDoor");
            Run("wait 0.1");
            Assert.False(Find<AudioSource>("Microwave").isPlaying);
            Assert.False(Find<Light>("MicrowaveLight").enabled);
            // Nine more seconds pass after the door opens, and the cup must still be uncooked, so
            // the stopped run does not resume.
            Run("wait 9");
            Assert.False(cup.isCooked);

            // What is destroyed while it rests on the plate leaves the plate's set.
            GameObject mug = GameObject.Find("Mug");
            // The mug is set 0.11 m off the plate's centre, high enough to land on it.
            mug.transform.position = plate.position + new Vector3(0.11f, 0.06f, 0);
            Run("wait 0.2");
            Assert.Contains(mug, plate.GetComponent<Plate>().collidingObjects);
            UnityEngine.Object.Destroy(mug);
            Run("wait 0.1");
            // UnityEngine.Object overrides ==, so a destroyed entry compares equal to null. This
            // check therefore catches stale entries left in the set.
            Assert.DoesNotContain(plate.GetComponent<Plate>().collidingObjects, o => o == null);
        }

        [Fact]
        public void A2DExploderPushesWhatItsProbesHitAndTellsOnlyEnabledComponents()
        {
            // A second into the run, the exploder's time counts from its own start.
            Runtime.Step(1f);
            var target = new GameObject("Crate");
            target.transform.position = new Vector3(2, 0, 0);
            // The crate is 10 m tall at x = 2, so rays spread from the origin hit it well within
            // the 5 m radius.
            target.AddComponent<BoxCollider2D>().size = new Vector2(1, 10);
            target.AddComponent<Rigidbody2D>();
            var bomb = new GameObject("Bomb");
            var exploder = bomb.AddComponent<Exploder2D>();
            // The blast goes off 0.1 s after the exploder starts and lasts 0.2 s.
            exploder.explosionTime = 0.1f;
            exploder.radius = 5;
            exploder.power = 50;
            exploder.explodeDuration = 0.2f;
            // A wall without a body to the left, and a crate beyond the blast's 5 m that only a probe
            // bouncing off the wall could reach if the bounce forgot the way already travelled.
            var wall = new GameObject("Wall");
            wall.transform.position = new Vector3(-4, 0.5f, 0);
            wall.AddComponent<BoxCollider2D>().size = new Vector2(0.2f, 5);
            var far = new GameObject("Far crate");
            // The far crate sits at (-3, 5.2), about 6.0 m from the bomb (√(9 + 27.04)), which is
            // outside the 5 m radius.
            far.transform.position = new Vector3(-3, 5.2f, 0);
            far.AddComponent<BoxCollider2D>().size = new Vector2(1.6f, 1);
            far.AddComponent<Rigidbody2D>();
            var particles = bomb.AddComponent<ParticleComponent>();
            particles.explosionEffectsContainer = new GameObject("Sparks");
            var light = bomb.AddComponent<LightComponent>();
            // The disabled LightComponent must not be told, so no Flash clone should ever appear.
            light.enabled = false;
            light.lightning = new GameObject("Flash").AddComponent<Light>();

            // At 0.05 s, before the 0.1 s explosion time, no sparks exist yet.
            Runtime.Step(0.05f);
            Assert.Null(GameObject.Find("Sparks(Clone)"));
            // Thirty 1/60 s frames add 0.5 s, which carries the run past both the explosion and
            // its 0.2 s duration.
            for (int frame = 0; frame < 30; frame++) Runtime.Step(1 / 60f);
            Assert.NotNull(GameObject.Find("Sparks(Clone)"));
            Assert.Null(GameObject.Find("Flash(Clone)"));
            Assert.True(target.transform.position.x > 2.01f);
            // The far crate keeps exactly its starting position, so no bounced probe reached it.
            Assert.Equal(new Vector3(-3, 5.2f, 0), far.transform.position);
        }
    }
}
