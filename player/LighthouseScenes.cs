// The lighthouse program's scene set-ups: the main menu (KeeperMenu over the coast) and the blockout
// level (player/Lighthouse/Blockout.cs).
using LighthouseGame;
using Player.Lighthouse;
using UnityEngine;
using UnityEngine.StandIn;
using static Player.SceneKit;
using static Player.Lighthouse.Kit;

namespace Player
{
    public static class LighthouseScenes
    {
        public static string Register()
        {
            Runtime.RegisterScene(KeeperMenu.ScenePath, MainMenu);
            Runtime.RegisterScene(KeeperGameScene.ScenePath, Blockout.Build);
            return KeeperMenu.ScenePath;
        }

        /// <summary>Assets/Scenes/MainMenu.unity: the menu camera over the evening sea, the menu and its music.</summary>
        private static void MainMenu()
        {
            var camera = Node<Camera>("Menu camera", null, new Vector3(0, 9, -24), new Vector3(4, 0, 0));
            camera.tag = "MainCamera";
            camera.fieldOfView = 50;
            camera.farClipPlane = 4000;
            Node<AudioListener>("Menu listener", camera.transform, Vector3.zero);
            // The menu's audio preview sets the coast ambience's level (KeeperMenu.ApplyAudio).
            Coast.Build(null);
            GameObject menu = Node("Keeper menu", null, Vector3.zero);
            var music = Source("Menu music", menu.transform, Vector3.zero, "menu-theme", loop: true);
            music.spatialBlend = 0;
            SceneKit.Set(menu.AddComponent<KeeperMenu>(), "_camera", camera);
            SceneKit.Set(menu.GetComponent<KeeperMenu>(), "_music", music);
        }
    }
}
