// The three programs' scene set-ups: each registers its scenes and returns the first to load.
namespace Player
{
    public static class Programs
    {
        public static string Lighthouse() => LighthouseScenes.Register();
        public static string Noodles() => NoodleScenes.Register();
        public static string Viewer() => ViewerScenes.Register();
    }
}
