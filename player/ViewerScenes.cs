// The viewer program's scene set-ups.
namespace Player
{
    public static class ViewerScenes
    {
        public static string Register() => null;
    }
}
