// The noodle program's scene set-ups: the intro video, the main menu and the game (player/Noodles/).
using UnityEngine.StandIn;

namespace Player
{
    public static class NoodleScenes
    {
        public const string Intro = "Assets/Scenes/Intro.unity";

        public static string Register()
        {
            Runtime.RegisterScene(Intro, Noodles.Menus.Intro);
            Runtime.RegisterScene("Assets/Scenes/MainMenu.unity", Noodles.Menus.MainMenu);
            Runtime.RegisterScene("Assets/Scenes/MainScene.unity", Noodles.House.Build);
            return Intro;
        }
    }
}
