using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

#if NOT_XBOX
#endif

namespace XNACommon
{
    /// <summary>
    ///    Debugging Tool
    /// </summary>
    public class XNALog
    {
        static bool inited = false;

        public static void Init()
        {
            Init("IxmeNia");
        }

        public static void Init(string title)
        {
            if ( inited )
                return;
        }

        public static void debug() { }

        public static void debug( string output ) { }

        public static void Close() { }
    }
}
