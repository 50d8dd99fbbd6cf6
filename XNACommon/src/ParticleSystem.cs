using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XNACommon
{
    /// <summary>
    /// A fixed pool of sprite particles, drawn additively relative to a camera. When every
    /// particle is in use, a new one takes the place of the oldest.
    /// </summary>
    public class ParticleSystem
    {
        public Particle[] maParticle = new Particle[0];

        /// <summary>
        /// Particles are drawn at their position less this.
        /// </summary>
        public Vector2 mCamPos;

        SpriteBatch mSpriteBatch;
        int mnNextParticle;

        public void Init(float lrAspectRatio, ContentManager lContent, SpriteBatch lSpriteBatch, int lnMaxParticles)
        {
            mSpriteBatch = lSpriteBatch;
            maParticle = new Particle[lnMaxParticles];
            for (int i = 0; i < lnMaxParticles; i++)
            {
                maParticle[i] = new Particle();
                maParticle[i].Init(lContent, lrAspectRatio);
            }
            mnNextParticle = 0;
        }

        public void reset()
        {
            foreach (Particle lParticle in maParticle)
            {
                lParticle.mbActive = false;
            }
        }

        /// <summary>
        /// Starts a sprite particle moving from lPos at lVelocity (pixels a second), which speeds
        /// up along its path by lrAcceleration a second (a negative one slows it to a stop), and
        /// grows from lrScale by lrExpansion a second up to lrMaxScale. It fades out over its life.
        /// </summary>
        public void AddDirectionalExpandingParticle(Vector3 lPos, Vector3 lVelocity, Texture2D lTexture, bool lbGravity, bool lbFriction,
                                                    float lrScale, float lrLifeSpan, Vector4 lColour, float lrAcceleration, float lrMaxScale, float lrExpansion)
        {
            if (maParticle.Length == 0)
            {
                return;
            }

            Particle lParticle = maParticle[mnNextParticle];
            mnNextParticle = (mnNextParticle + 1) % maParticle.Length;

            lParticle.Activate(lPos, lVelocity, lbGravity, lbFriction, lrLifeSpan, lTexture);
            lParticle.mrScale = lrScale;
            lParticle.mrMaxScale = lrMaxScale;
            lParticle.mrExpansion = lrExpansion;
            lParticle.mrAcceleration = lrAcceleration;
            lParticle.mColour = lColour;
            lParticle.mrStartLifeSpan = lrLifeSpan;
        }

        public void Update(float lrElapsedSeconds, Vector2 lCamPos)
        {
            mCamPos = lCamPos;

            foreach (Particle lParticle in maParticle)
            {
                if (!lParticle.mbActive)
                {
                    continue;
                }

                float lrSpeed = lParticle.mMomentum.Length();
                if (lrSpeed > 0)
                {
                    float lrNewSpeed = Math.Max(0.0f, lrSpeed + lParticle.mrAcceleration * lrElapsedSeconds);
                    lParticle.mMomentum *= lrNewSpeed / lrSpeed;
                }

                lParticle.mrScale = Math.Min(lParticle.mrMaxScale, lParticle.mrScale + lParticle.mrExpansion * lrElapsedSeconds);

                lParticle.Update(lrElapsedSeconds);
            }
        }

        public void Draw()
        {
            mSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

            foreach (Particle lParticle in maParticle)
            {
                if (!lParticle.mbActive || lParticle.mSpriteTexture == null || lParticle.mrStartLifeSpan <= 0)
                {
                    continue;
                }

                float lrFade = lParticle.mrLifeSpan / lParticle.mrStartLifeSpan;
                Vector2 lScreenPos = new Vector2(lParticle.mPos.X - mCamPos.X, lParticle.mPos.Y - mCamPos.Y);
                float lrAngle = (float)Math.Atan2(lParticle.mMomentum.Y, lParticle.mMomentum.X);

                mSpriteBatch.Draw(lParticle.mSpriteTexture, lScreenPos, null, new Color(lParticle.mColour * lrFade), lrAngle,
                                  lParticle.mSpriteTextureOrigin, lParticle.mrScale, SpriteEffects.None, 0.0f);
            }

            mSpriteBatch.End();
        }
    }
}
