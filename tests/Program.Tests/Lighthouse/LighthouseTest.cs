// A lighthouse game run through the player: the menu, a watch begun with its Play button, and the
// keeper's usual moves, each made of the player's commands.
using System;
using LighthouseGame;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UIElements;
using Xunit;

namespace Program.Tests.Lighthouse
{
    public abstract class LighthouseTest : ProgramTest
    {
        protected BlockoutSession Session => UnityEngine.Object.FindAnyObjectByType<BlockoutSession>();
        protected BlockoutPlayer Keeper => Session.Player;
        protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindAnyObjectByType<T>(FindObjectsInactive.Include);
        protected static T Find<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();

        /// <summary>Starts the game and shows its first frames: the main menu.</summary>
        protected void OpenMenu()
        {
            Start("lighthouse");
            Run("wait 0.1");
        }

        /// <summary>Starts the game on its main menu and begins a watch with the Play button.</summary>
        protected void Play()
        {
            OpenMenu();
            Assert.Contains("clicked play", Run("button play", "wait 0.5"));
        }

        /// <summary>Runs frames until the condition holds, at most the given seconds of game time.</summary>
        protected bool WaitUntil(Func<bool> condition, float seconds)
        {
            for (float waited = 0; !condition(); waited += 0.1f)
            {
                if (waited >= seconds) return false;
                Run("wait 0.1");
            }
            return true;
        }

        /// <summary>Waits with the fuel and the lamp kept up, so a long wait never ends the watch.</summary>
        protected bool Keep(Func<bool> condition, float seconds) => WaitUntil(() =>
        {
            Session.Fuel = Session.StartFuel;
            Session.Lamp = Session.LampInterval;
            return condition();
        }, seconds);

        /// <summary>Raises the camera to the eye, aims at the object and takes a photo; returns the notice.</summary>
        protected string Photo(string target)
        {
            Run("aim " + target, "press right", "wait 0.3", "click", "lift right", "wait 0.1");
            return Session.Message;
        }

        /// <summary>Lies down on the bed and wakes on the next day, the fuel and lamp topped up to keep the watch going.</summary>
        protected void SleepToNextDay()
        {
            int day = Session.Day;
            Session.Fuel = Session.StartFuel + Session.SleepFuelCost;
            Session.Lamp = Session.LampInterval;
            Run("aim Bed frame", "key f");
            Assert.True(WaitUntil(() => Session.Day == day + 1 && !Session.Sleeping, 5), "the keeper did not wake on the next day");
        }

        /// <summary>Moves the pointer over the centre of an element of the HUD or the radio (panels at scale 1).</summary>
        protected void Point(string element)
        {
            Rect bound = UiToolkit.Find(element).worldBound;
            var centre = new Vector2(bound.x + bound.width / 2, bound.y + bound.height / 2);
            Run(FormattableString.Invariant($"pointer {centre.x} {Screen.height - centre.y}"));
        }

        protected static bool Shown(string element) => UiToolkit.IsShown(UiToolkit.Find(element));
        protected static string Text(string element) => ((TextElement)UiToolkit.Find(element)).text;
    }
}
