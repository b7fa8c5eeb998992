// The noodle game's first two scenes. Intro: the video with startupSceneManager. MainMenu: the desk
// with the disk, the adapter and the menu camera, whose Animators run the click-through into the
// game (the adapter's last state carries loadGame); the lamp whose flicker reveals the menu; the
// menu's buttons and language dropdown; TranslationHelper, which stays for the game.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.Video;
using static Player.SceneKit;
using static Player.Noodles.Kit;

namespace Player.Noodles
{
    internal static class Menus
    {
        internal static void Intro()
        {
            var video = Node<VideoPlayer>("Intro video", null, Vector3.zero);
            video.clip = AssetFiles.Load<VideoClip>("Noodles/Video/intro");
            video.gameObject.AddComponent<startupSceneManager>();
        }

        internal static void MainMenu()
        {
            Node<TranslationHelper>("TranslationHelper", null, Vector3.zero);
            Node<EventSystem>("EventSystem", null, Vector3.zero);

            // The desk seen by the menu camera: each prop sounds when the pointer comes over it.
            var camera = Node<Camera>("MainCamera", null, new Vector3(0, 1.2f, -1.2f), new Vector3(20, 0, 0));
            camera.tag = "MainCamera";
            camera.gameObject.AddComponent<AudioListener>();
            Animator cameraAnimator = camera.gameObject.AddComponent<Animator>();
            AnimatorStates.SetStart(cameraAnimator, "Desk");
            AnimatorStates.Add(cameraAnimator, "Desk", "next", "Adapter");
            Animator disk = Prop("Disk", new Vector3(-0.25f, 0.8f, 0), new Vector3(0.12f, 0.01f, 0.12f));
            AnimatorStates.SetStart(disk, "Idle");
            AnimatorStates.Add(disk, "Idle", "next", "Insert");
            AnimatorStates.Add(disk, "Insert", "next", "Inserted");
            Animator adapter = Prop("Adapter", new Vector3(0.25f, 0.8f, 0), new Vector3(0.15f, 0.06f, 0.1f));
            AnimatorStates.SetStart(adapter, "Idle");
            AnimatorStates.Add(adapter, "Idle", "next", "PlugIn", ScriptableObject.CreateInstance<loadGame>());

            // The canvas: the menu stays hidden until the lamp's flicker ends.
            GameObject canvas = Ui("Canvas", null, Vector2.zero);
            GameObject panel = Ui("MainMenuPanel", canvas.transform, Vector2.zero);
            panel.SetActive(false);
            GameObject hint = Label("LeftClickHint", canvas.transform, new Vector2(0, -400), "menuClickHint").gameObject;
            hint.SetActive(false);

            var menu = Node<MainMenu>("Menu", null, Vector3.zero);
            menu.mainMenu = panel;
            var animation = menu.gameObject.AddComponent<menuAnimation>();
            animation.enabled = false;
            animation.diskAnimator = disk;
            animation.cameraAnimator = cameraAnimator;
            animation.adapterAnimator = adapter;
            animation.leftClickHint = hint;

            MenuButton("Play", panel.transform, 120, "menuPlay", menu.Play);
            MenuButton("Credits", panel.transform, 0, "menuCredits", menu.Credits);
            MenuButton("Quit", panel.transform, -120, "menuQuit", menu.Quit);
            Label("LanguageLabel", panel.transform, new Vector2(-150, -240), "menuLanguage");
            Dropdown("Language", panel.transform, new Vector2(50, -240), menu.ChangeLanguage);

            var lamp = Light("Lamp", null, new Vector3(0, 2.2f, 0), LightType.Point, 800);
            Source(lamp.gameObject, "flicker");
            lamp.gameObject.AddComponent<soundFlicker>().menuObject = panel;
        }

        private static Animator Prop(string name, Vector3 position, Vector3 size)
        {
            GameObject prop = Box(name, null, position, size);
            Source(prop, "hover");
            prop.AddComponent<HoverSound>();
            return prop.AddComponent<Animator>();
        }

        private static void MenuButton(string name, Transform panel, float y, string key, UnityEngine.Events.UnityAction onClick)
        {
            var animation = Button(name, panel, new Vector2(0, y), key, onClick).gameObject.AddComponent<buttonAnimation>();
            animation.hoverSound = Clip("button-hover");
            animation.clickSound = Clip("button-click");
        }
    }
}
