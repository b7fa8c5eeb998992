// What `show` prints as the texts now shown on screen.
using System.Collections.Generic;

namespace Player
{
    public static class Texts
    {
        public static IEnumerable<string> Shown()
        {
            yield break;
        }
    }
}
