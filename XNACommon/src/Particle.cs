using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace XNACommon
{
    public class Particle
    {
        float mAspectRatio;

        ContentManager mContent;

        /// <summary>
        /// Current position in 3D space
        /// </summary>
        public Vector3 mPos;

        /// <summary>
        /// Current momentum - direction and speed!
        /// </summary>
        public Vector3 mMomentum;

        /// <summary>
        /// Active Flag - particle is about but not displayed - can be inactive before life span is reached.
        /// </summary>
        public bool mbActive;

        /// <summary>
        /// Model to display for this particle
        /// </summary>
        public Model mModel;

        /// <summary>
        /// Particle Rotation
        /// </summary>
        public Vector3 mRotation;

        /// <summary>
        /// If set then this texture will be used as the sprite
        /// </summary>
        public Texture2D mSpriteTexture;

        /// <summary>
        /// Attract this particle towards gravity
        /// </summary>
        public bool mbGravity;

        /// <summary>
        /// Attract this particle friction in current environment - i.e. not bouncing for ever.
        /// </summary>
        bool mbFriction;

        /// <summary>
        /// Life Span in Seconds
        /// </summary>
        public float mrLifeSpan;

        /// <summary>
        /// Look of a particle system's particle: size, the size it grows to and how fast, its
        /// speed change along its path, colour, and the life span it started with.
        /// </summary>
        public float mrScale;
        public float mrMaxScale;
        public float mrExpansion;
        public float mrAcceleration;
        public Vector4 mColour;
        public float mrStartLifeSpan;

        /// <summary>
        /// Gravity Direction and Pull
        /// </summary>
        public Vector3 mGravityDir;

        /// <summary>
        /// For making the model move
        /// </summary>
        public BasicEffect mBasicEffect;

        /// <summary>
        /// Bounce?
        /// </summary>
        public bool mbBounceOffZeroY;

        /// <summary>
        /// Sprite origin - being centre point of sprite!
        /// </summary>
        public Vector2 mSpriteTextureOrigin;

        /// <summary>
        /// Set active false for inactive - new'ing class so no real need for now.
        /// </summary>
        public Particle()
        {
            mbActive = false;
        }

        /// <summary>
        /// Supply all variables, using a sprite texture.
        /// </summary>
        /// <param name="lStartPos"></param>
        /// <param name="lMomentum"></param>
        /// <param name="lbGravity"></param>
        /// <param name="lbFriction"></param>
        /// <param name="lLifeSpan"></param>
        /// <param name="lSpriteTexture"></param>
        public void Activate(Vector3 lStartPos, Vector3 lMomentum, bool lbGravity, bool lbFriction, float lLifeSpan, Texture2D lSpriteTexture)
        {

                        
            mPos = lStartPos;
            mMomentum = lMomentum;
            mbGravity = lbGravity;
            mbFriction = lbFriction;
            mrLifeSpan = lLifeSpan;
            // Rotation starts from the start position and then grows with momentum, so it is not
            // an angle in any fixed range.
            mRotation = mPos;
        

            mSpriteTexture = lSpriteTexture;
            // This needs a non-null texture, or it throws. The origin is the centre of the
            // texture, e.g. 32, 32 for a 64 by 64 sprite.
            mSpriteTextureOrigin = new Vector2(mSpriteTexture.Width / 2.0f, mSpriteTexture.Height / 2.0f);
            mbActive = true;
            mModel = null;
        }

        public void Activate(Vector3 lStartPos, Vector3 lMomentum, bool lbGravity, bool lbFriction, float lLifeSpan, Model lModel)
        {
            mPos = lStartPos;
            mMomentum = lMomentum;
            mbGravity = lbGravity;
            mbFriction = lbFriction;
            mrLifeSpan = lLifeSpan;
            mRotation = mPos;

            mModel = lModel;
            mbActive = true;
            mSpriteTexture = null;
            mSpriteTextureOrigin = Vector2.Zero;
        }

        /// <summary>
        /// Set everything
        /// </summary>
        /// <param name="lContent"></param>
        /// <param name="lAspectRatio"></param>
        public void Init(ContentManager lContent, float lAspectRatio)
        {
            mAspectRatio = lAspectRatio;
            mContent = lContent;
            // Default pull is 5 units per second squared, downward on Y.
            mGravityDir = new Vector3(0.0f, -5.0f, 0.0f);
            mbActive = false;
            mbBounceOffZeroY = false;
        }

        /// <summary>
        /// Update - frame - not ticks - we don't need smooth animation in this way
        /// </summary>
        /// <param name="elapsedSeconds"></param>
        public void Update(float elapsedSeconds)
        {
            if (mbActive)
            {
                // Position uses the momentum from before this frame's gravity, which is only added
                // at the end of the method.
                mPos += mMomentum * elapsedSeconds; // compensate for frame rate to give finished movements a consistant tick count.
                mRotation += mMomentum * elapsedSeconds; // compensate for frame rate to give finished movements a consistant tick count.

                if (mbFriction) // relaxation!
                {
                    // This damping is per frame, not per second, so particles slow faster at
                    // higher frame rates.
                    mMomentum *= 0.99f;
                }

                mrLifeSpan -= elapsedSeconds;
                if (mrLifeSpan <= 0.0f) // deactivate if life span has quit
                {
                    mbActive = false;
                }

                // This might be a bit simple but may be effective?
                if ((mbBounceOffZeroY) && 
                    (mPos.Y <= 0.0f))
                {
                    // Only downward momentum is flipped, so a particle that is already rising
                    // below zero is not flipped back.
                    if (mMomentum.Y < 0.0f)
                    {
                        mMomentum.Y = -mMomentum.Y;
                    }
                }

                if (mbGravity) // add gravity momentum
                {
                    mMomentum += mGravityDir * elapsedSeconds;
                }
            }
        }
    }
}
