// The lighthouse program's scene set-ups.
namespace Player
{
    public static class LighthouseScenes
    {
        public static string Register() => null;
    }
}
