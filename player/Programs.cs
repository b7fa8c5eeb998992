// The three programs' scene set-ups: each registers its scenes and returns the first to load, or
// null while its scenes are not in the build.
namespace Player
{
    public static class Programs
    {
        public static string Lighthouse() => null;
        public static string Noodles() => null;
        public static string Viewer() => null;
    }
}
