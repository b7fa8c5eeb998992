// The watch's jobs in the blockout level: the run, the keeper's moves, the camera and its photos,
// the stations, the lamp, the end of the watch, the pause menu and the HUD (L6-L14, L16).
using LighthouseGame;
using UnityEngine;
using Xunit;

namespace Program.Tests.Lighthouse
{
    /// <summary>
    /// Plays the lighthouse blockout level through the base class's commands and checks each job of
    /// the watch by the session, keeper and HUD state it leaves. Every test starts from Play: day
    /// one, 120 s of fuel, a 60 s lamp and about 15 s of preparation. Prices, fuel sums and clock
    /// texts below are traced from those starting values. Time passes only through Run("wait …").
    /// Several tests write Session fields such as Preparation, Lamp and Fuel directly, to reach a
    /// repair or the end of the watch at once. Each test ends with AssertNoExceptions.
    /// </summary>
    public class WatchJobTests : LighthouseTest
    {
        [Fact]
        public void L6_PlayLoadsTheLevelAndBeginsAWatch()
        {
            Play();
            string shown = Run("show");
            Assert.Contains("scene: LighthouseBlockout", shown);
            Assert.Contains("cursor: Locked, hidden", shown);
            // The fuel clock shows 120 s as mm:ss: 120 / 60 = 2 minutes, 0 seconds, so "02:00".
            Assert.Contains("text: 02:00", shown);
            Assert.True(Session.Running);
            Assert.Equal((120f, 60f, 1), (Session.Fuel, Session.Lamp, Session.Day));
            Assert.InRange(Session.Preparation, 14f, 15f);
            Assert.Equal(new Vector3(0, 0, 5.5f), Keeper.transform.position);
            AssertNoExceptions();
        }

        [Fact]
        public void L7_TheKeeperLooksWalksSprintsJumpsAndIsBroughtBackAfterAFall()
        {
            Play();
            // From the start over the whole terrace, across the inner edge at x = -9, to the broken corner.
            Run("aim Broken flagstones", "hold w");
            // Walking on towards the broken flagstones leaves the terrace. The keeper must be
            // brought back within 12, counted as one respawn, and placed within 0.6 of (5, 0, -6).
            Assert.True(WaitUntil(() => Session.Message == "Вернулись на площадку у входа.", 12));
            Run("release w");
            Assert.Equal(1, Keeper.Respawns);
            Assert.True(Vector3.Distance(new Vector3(5, 0, -6), Keeper.transform.position) < .6f);

            float yaw = Keeper.transform.eulerAngles.y;
            // 200 px of mouse turns the yaw by 18°, which is 0.09° a pixel; the opposite move
            // turns back so the keeper faces south again.
            Run("mouse 200 0");
            Assert.Equal(yaw + 18f, Keeper.transform.eulerAngles.y, 1);
            Run("mouse -200 0");

            // Back at the entrance the keeper faces south.
            Vector3 start = Keeper.transform.position;
            Run("hold w", "wait 1", "release w");
            // The keeper walks south, so distance is the fall in z.
            float walked = start.z - Keeper.transform.position.z;
            Run("hold leftShift", "hold w", "wait 1", "release w", "release leftShift");
            Assert.InRange(walked, 2.4f, 2.8f);
            // One second of walking covers 2.4–2.8 m. One second of sprinting is measured from
            // where the walk stopped and covers 3.7–4.2 m.
            Assert.InRange(start.z - Keeper.transform.position.z - walked, 3.7f, 4.2f);
            Run("key space", "wait 0.15");
            // 0.15 s after Space the keeper must be more than 0.3 above the ground.
            Assert.True(Keeper.transform.position.y > .3f);
            Run("wait 1", "hold w", "wait 3", "release w");
            // After landing, three more seconds of walking south must leave z above -15.
            Assert.True(Keeper.transform.position.z > -15, "the keeper walked off the terrace");
            AssertNoExceptions();
        }

        [Fact]
        public void L8_TheCameraAimsZoomsAndTakesFivePhotosADayPricedByWhatIsInFrame()
        {
            Play();
            // The camera starts equipped, so the first E puts it away. The second E takes it out,
            // and holding right aims it and narrows the field of view below 45.
            Run("key e");
            Assert.False(Keeper.CameraEquipped);
            Run("key e", "press right", "wait 0.5");
            Assert.True(Keeper.IsAiming);
            Assert.True(Keeper.View.fieldOfView < 45);
            Run("lift right");

            // A ship's first photo pays 80, and four of the day's five frames remain.
            Assert.Equal("Фрегат «Меридиан»: +80 очк. Осталось кадров: 4", Photo("Coastal ship 1"));
            Run("wait 2");
            // Each repeat of the same ship halves its price: 80, then 40. The third shot of ship 1
            // pays 20, so 80 + 40 + 100 + 0 + 20 = 240.
            Assert.StartsWith("Фрегат «Меридиан»: +40 очк.", Photo("Coastal ship 1"));
            Run("wait 2");
            Assert.StartsWith("Барк «Пилигрим»: +100 очк.", Photo("Coastal ship 2"));
            Run("wait 2");
            Assert.StartsWith("Пустой кадр: +0 очк.", Photo("Lighthouse tower"));
            Run("wait 2");
            Photo("Coastal ship 1");
            Run("wait 2");
            // A sixth photo is refused, so Shots stays at five.
            Assert.StartsWith("Все 5 кадров использованы.", Photo("Coastal ship 3"));
            Assert.Equal(5, Session.Shots.Count);
            Assert.Equal(240, Session.Score);
            Assert.Contains("text: +100", Run("show"));
            AssertNoExceptions();
        }

        [Fact]
        public void L9_PhotoSlotsAreSelectedCycledInspectedAndSwapped()
        {
            Play();
            // Five shots of ship 1, more than 2 s apart, are priced 80, 40, 20, 10 and 5 by the
            // halving rule.
            for (int i = 0; i < 5; i++)
            {
                Photo("Coastal ship 1");
                Run("wait 2.1");
            }
            // Digit 2 puts the camera away and selects the second slot (index 1), whose price is
            // +40.
            Run("key digit2");
            Assert.False(Keeper.CameraEquipped);
            Assert.Equal("+40", Text("held-price"));
            Run("key rightArrow");
            // SelectedSlot counts from zero: right arrow moves from index 1 to 2, and one wheel
            // step up moves back to 1.
            Assert.Equal(2, Keeper.SelectedSlot);
            Run("scroll 1");
            Assert.Equal(1, Keeper.SelectedSlot);

            Run("click");
            Assert.True(Keeper.IsInspecting && Shown("inspector"));
            Assert.Contains("cursor: None", Run("show"));
            Run("button inspect-next");
            // The inspector numbers photos from one: index 1 is "СНИМОК 2", and the next is
            // "СНИМОК 3" at +20.
            Assert.Equal(("СНИМОК 3", "+20 очк."), (Text("inspect-index"), Text("inspect-price")));
            Run("button inspect-prev");
            Assert.Equal("СНИМОК 2", Text("inspect-index"));

            // The fifth slot, taken with the pointer, trades places with the fourth on Shift+Left.
            Point("slot-5");
            Run("click", "hold leftShift", "key leftArrow", "release leftShift");
            // After the swap, the zero-based slots 3 and 4 hold 5 and 10 instead of 10 and 5.
            Assert.Equal((5, 10), (Keeper.PhotoAt(3).Price, Keeper.PhotoAt(4).Price));
            Run("button inspect-close");
            Assert.False(Keeper.IsInspecting);
            Assert.Contains("cursor: Locked", Run("show"));
            AssertNoExceptions();
        }

        [Fact]
        public void L10_TheFlashlightAndTheCleanViewToggle()
        {
            Play();
            Run("key q");
            // Q lights the flashlight and its label switches to "Выключить"; the HUD button turns
            // it off again.
            Assert.True(Keeper.FlashlightOn);
            Assert.Equal("Выключить", Text("torch-action"));
            Run("button torch-button");
            Assert.False(Keeper.FlashlightOn);
            // Tab hides the whole HUD, and Tab again brings it back.
            Run("key tab");
            Assert.True(Keeper.UIHidden);
            Assert.False(Shown("hud"));
            Run("key tab");
            Assert.True(Shown("hud"));
            AssertNoExceptions();
        }

        [Fact]
        public void L11_StationsAnswerF()
        {
            Play();
            var door = Find<BlockoutInteractable>("Door");
            Quaternion closed = door.transform.rotation;
            Run("aim Door panel");
            Assert.Equal("— Открыть дверь", Text("door-label"));
            Run("key f", "wait 1.1");
            Assert.True(door.Open);
            // After 1.1 s the door has swung 100° from its closed rotation.
            Assert.Equal(100f, Quaternion.Angle(closed, door.transform.rotation), 1);

            Run("aim Telescope tube", "key f");
            // The telescope answers F only with a hint message.
            Assert.Equal("ПКМ — приблизить вид. ЛКМ — сделать снимок.", Session.Message);

            Run("aim Radio cabinet", "key f");
            Assert.True(Session.Radio.ControlsOpen && Shown("radio-overlay"));
            Run("button radio-close");

            // Sleep costs 20 s of fuel on the first night; every 100 points confirmed pay 10 s.
            Photo("Coastal ship 1");
            Run("wait 2");
            // Two photos score 80 + 100 = 180, which confirms one whole hundred and so pays 10 s.
            Photo("Coastal ship 2");
            Run("wait 2");
            float fuel = Session.Fuel;
            Run("aim Bed frame", "key f", "wait 2");
            Assert.Equal(2, Session.Day);
            Assert.Equal("День 2. Топливо: остаток + 10 секунд, сон − 20 секунд.", Session.Message);
            // Fuel after the sleep is the earlier fuel + 10 − 20. The lower bound allows for up to
            // 1 s more burned during the two-second wait.
            Assert.InRange(Session.Fuel, fuel + 10 - 20 - 1, fuel + 10 - 20);
            // The new day starts with no shots.
            Assert.Empty(Session.Shots);
            AssertNoExceptions();
        }

        [Fact]
        public void L12_TheLampBurnsOutAndFivePumpStrokesLightItAgain()
        {
            Play();
            // With preparation over and 1 s of lamp left, a two-second wait burns the lamp out.
            // Darkness then rises above 0.9 and the warning shows.
            Session.Preparation = 0;
            Session.Lamp = 1;
            Run("wait 2");
            Assert.Equal(0f, Session.Lamp);
            Assert.True(Session.Darkness > .9f);
            Assert.True(Shown("lamp-warning"));

            Run("aim Lamp", "key f");
            Assert.True(Session.IsRepairingLamp);
            // One stroke is 36 pointer moves of 300 px right and then 36 back. After the fifth
            // stroke the repair ends with the lamp refilled to about 60 s.
            for (int stroke = 0; stroke < 5; stroke++)
            {
                for (int i = 0; i < 36; i++) Run("mouse 300 0");
                for (int i = 0; i < 36; i++) Run("mouse -300 0");
            }
            Assert.False(Session.IsRepairingLamp);
            Assert.InRange(Session.Lamp, 59.9f, 60f);
            Assert.Equal(0f, Session.Darkness);
            Assert.False(Shown("lamp-warning"));
            AssertNoExceptions();
        }

        [Fact]
        public void L13_TheWatchEndsInDarknessOrWithoutFuelAndTheResultLeadsOn()
        {
            Play();
            // A single photo scores 80, which becomes the stored best.
            Photo("Coastal ship 1");
            Session.Preparation = 0;
            Session.Lamp = 0;
            // With the lamp out and preparation over, the watch must end within 20.1 s with the
            // darkness reason.
            Run("wait 20.1");
            Assert.True(Session.GameOver);
            Assert.Equal("Не успели починить маяк.", Session.EndReason);
            Assert.Equal(80, PlayerPrefs.GetInt("Lighthouse.Blockout.Best"));
            // The result screen shows after six more seconds, with a free cursor, its title and
            // the photographed ship.
            Run("wait 6");
            string result = Run("show");
            Assert.Contains("cursor: None, visible", result);
            Assert.Contains("text: Вахта окончена", result);
            Assert.Contains("text: Фрегат «Меридиан»", result);

            Run("button restart", "wait 0.2");
            Assert.True(Session.Running && !Session.GameOver);
            // Restart keeps the best score of 80 from the watch before.
            Assert.Equal(80, Session.Best);
            Session.Preparation = 0;
            // 0.05 s of fuel runs out within the six-second wait and gives the fuel reason.
            Session.Fuel = .05f;
            Run("wait 6");
            Assert.Equal("Топливо кончилось. Маяк погас.", Session.EndReason);
            Run("button result-menu", "wait 0.5");
            Assert.Contains("scene: MainMenu", Run("show"));
            AssertNoExceptions();
        }

        [Fact]
        public void L14_EscapePausesTheWatchAndThePauseMenuLeadsToSettingsOrTheMainMenu()
        {
            Play();
            Run("key escape");
            string paused = Run("show");
            Assert.Contains("text: Пауза", paused);
            Assert.Contains("cursor: None, visible", paused);
            // Pausing sets timeScale to 0, and fuel must not change across the one-second wait.
            Assert.Equal(0f, Time.timeScale);
            float fuel = Session.Fuel;
            Run("wait 1");
            Assert.Equal(fuel, Session.Fuel);

            Run("button pause-settings");
            Assert.True(Shown("settings"));
            // Back from the settings, Escape resumes the watch at normal time and locks the cursor
            // again.
            Run("button settings-back", "key escape");
            Assert.Equal(1f, Time.timeScale);
            Assert.Contains("cursor: Locked", Run("show"));

            Run("key escape", "button pause-exit", "wait 0.5");
            Assert.Contains("scene: MainMenu", Run("show"));
            // Leaving through the pause menu must restore timeScale to 1 in the main menu.
            Assert.Equal(1f, Time.timeScale);
            AssertNoExceptions();
        }

        [Fact]
        public void L16_TheHudShowsFuelScoreNoticesWorkTheLampWarningAndTheStationCard()
        {
            Play();
            Assert.False(Shown("lamp-warning"));
            Photo("Coastal ship 1");
            Assert.Equal("80", Text("score"));
            Assert.True(Shown("notice"));
            // After a photo the score shows 80, and the notice and a two-second work status
            // appear; both are gone by 5.1 s.
            Assert.Equal("Действие… 2 с", Text("work-status"));
            Run("wait 5.1");
            Assert.False(Shown("notice") || Shown("work-status"));
            Run("wait 12");
            int fuel = Mathf.CeilToInt(Session.Fuel);
            Assert.True(fuel < 120);
            // The fuel text is the ceiling of the fuel as mm:ss. For example, 103.4 s becomes 104,
            // shown as "01:44".
            Assert.Equal($"{fuel / 60:00}:{fuel % 60:00}", Text("fuel"));

            Run("aim Lamp");
            // Aiming at the lamp shows its card. With the lamp set to 0, the action label and the
            // warning change within 1.1 s.
            Assert.True(Shown("world-card"));
            Assert.Equal(("Лампа маяка", "Ремонт не требуется"), (Text("object-title"), Text("object-action-label")));
            Session.Lamp = 0;
            Run("wait 1.1");
            Assert.Equal("Починить маяк", Text("object-action-label"));
            Assert.True(Shown("lamp-warning"));
            AssertNoExceptions();
        }
    }
}
