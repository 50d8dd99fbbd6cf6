using Microsoft.Xna.Framework;

namespace Goals
{
    /// <summary>
    /// Placeholder art for the notification frame: blank palette-indexed images of the sizes that
    /// GoalComponent builds its textures at (128x128 frame pieces, a 256x32 flash).
    /// </summary>
    public static class Textures3
    {
        public static byte[] texleft = new byte[128 * 128];
        public static byte[] texmiddle = new byte[128 * 128];
        public static byte[] texright = new byte[128 * 128];
        public static byte[] texflash = new byte[256 * 32];

        public static Color[] texleftPallette = { Color.Black };
        public static Color[] texmiddlePallette = { Color.Black };
        public static Color[] texrightPallette = { Color.Black };
        public static Color[] texflashPallette = { Color.White };
    }
}
