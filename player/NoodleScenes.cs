// The noodle program's scene set-ups.
namespace Player
{
    public static class NoodleScenes
    {
        public static string Register() => null;
    }
}
