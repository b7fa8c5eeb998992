// The noodle game run through the player: the intro skipped with a key, the menu revealed by the
// lamp's flicker, Play clicked through into the kitchen, and the moves a player makes there.
using System;
using UnityEngine;
using Xunit;

namespace Program.Tests.Noodles
{
    public abstract class NoodleTest : ProgramTest
    {
        // The statics a fresh start of the game would have.
        protected NoodleTest()
        {
            TranslationHelper.Instance = null;
            Game.inMenu = false;
        }

        protected static T Find<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();

        /// <summary>Skips the intro and waits for the lamp's flicker to reveal the main menu.</summary>
        protected void OpenMenu()
        {
            Start("noodles");
            Run("key space", "wait 4.5");
        }

        /// <summary>Plays from the main menu: Play and two clicks run the animation into the kitchen.</summary>
        protected void EnterKitchen()
        {
            OpenMenu();
            Run("button Play", "click", "click", "wait 0.1");
        }

        /// <summary>Enters the kitchen and reads the opening monologue away with E until the first task shows.</summary>
        protected void BeginTasks()
        {
            EnterKitchen();
            Run("wait 4.5");
            ReadOn();
            Assert.Equal(0, Game.taskManager.CurrentTaskID);
        }

        /// <summary>Presses E three times, a moment apart: the text typed so far completes, the next part follows and completes.</summary>
        protected void ReadOn() => Run("key e", "wait 0.1", "key e", "wait 0.1", "key e", "wait 0.1");

        /// <summary>Aims at the object and clicks the button (left: Attack, right: Grab).</summary>
        protected string Use(string objectName, string button = "left") => Run($"aim {objectName}", $"click {button}");

        /// <summary>Turns the wheel a notch at a time, a tenth of a metre of grab distance each.</summary>
        protected void Scroll(int notches)
        {
            for (int i = 0; i < Math.Abs(notches); i++) Run($"scroll {Math.Sign(notches)}", "wait 0.02");
        }

        /// <summary>Grabs the object and pulls it in close, so that it can be carried around.</summary>
        protected void Carry(string objectName)
        {
            Use(objectName, "right");
            Scroll(-10);
        }

        /// <summary>Turns to the place, wheels the carried object out to it and lets it go there.</summary>
        protected void PutOn(string carried, string place)
        {
            Run($"aim {place}", "wait 0.3");
            Vector3 eye = Camera.main.transform.position;
            float gap = Vector3.Distance(eye, GameObject.Find(place).transform.position) - Vector3.Distance(eye, GameObject.Find(carried).transform.position);
            Scroll(Mathf.RoundToInt(gap / 0.1f));
            Run("wait 1", "click right", "wait 0.5");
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
    }
}
