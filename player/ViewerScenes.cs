// The viewer program's scene set-ups (player/Viewer/): boot, then MainMenu with the project list,
// then the room that the sample project's asset bundle names.
using Player.Viewer;
using UnityEngine.StandIn;

namespace Player
{
    public static class ViewerScenes
    {
        public static string Register()
        {
            Runtime.RegisterScene(Menu.BootPath, Menu.Boot);
            Runtime.RegisterScene(Menu.MenuPath, Menu.MainMenu);
            Runtime.RegisterScene(Room.ScenePath, Room.Build);
            return Menu.BootPath;
        }
    }
}
