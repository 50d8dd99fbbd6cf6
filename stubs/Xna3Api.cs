// Stand-ins for XNA 3.1 API forms that MonoGame (the XNA 4 API) dropped.
using Microsoft.Xna.Framework.Audio;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode
    {
        None,
        AlphaBlend,
        Additive
    }

    public enum SaveStateMode
    {
        None,
        SaveState
    }

    /// <summary>
    /// XNA 3.1's SpriteBatch, whose Begin() blended as SpriteBlendMode.AlphaBlend: not premultiplied,
    /// so a colour whose alpha alone is lowered fades.
    /// </summary>
    public class Xna3SpriteBatch : SpriteBatch
    {
        public Xna3SpriteBatch(GraphicsDevice graphicsDevice) : base(graphicsDevice)
        {
        }

        public new void Begin()
        {
            Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
        }
    }

    public static class SpriteBatchXna3
    {
        /// <summary>XNA 3.1's Begin(blend, sort, save state); XNA 4 restores no state, so the last is moot.</summary>
        public static void Begin(this SpriteBatch spriteBatch, SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
            BlendState lBlend = BlendState.Opaque;
            if (blendMode == SpriteBlendMode.AlphaBlend)
            {
                lBlend = BlendState.NonPremultiplied;
            }
            else if (blendMode == SpriteBlendMode.Additive)
            {
                lBlend = BlendState.Additive;
            }
            spriteBatch.Begin(sortMode, lBlend);
        }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    public static class SoundEffectXna3
    {
        /// <summary>XNA 3.1's Play(volume, pitch, pan, loop), which returns the voice it plays on.</summary>
        public static SoundEffectInstance Play(this SoundEffect soundEffect, float volume, float pitch, float pan, bool loop)
        {
            SoundEffectInstance lInstance = soundEffect.CreateInstance();
            lInstance.Volume = volume;
            lInstance.Pitch = pitch;
            lInstance.Pan = pan;
            lInstance.IsLooped = loop;
            lInstance.Play();
            return lInstance;
        }
    }
}
