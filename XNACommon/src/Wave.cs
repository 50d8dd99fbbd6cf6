/*
 * Plain data holder for one wave's settings; it has no behaviour, callers set every field.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace XNACommon
{
    public class Wave
    {
        public Vector2 mK;
        public float mLength;
        public float mAmplitude;
        public float mFrequency;
        public float mPhase;
        public float mHeightAmp;
    }
}
