/*
 * Loads sprite animations from a sprite sheet plus an XML description and plays them back frame by
 * frame, with an optional motion-blur trail. AnimationData is built with a content folder name and
 * needs Load called before any AnimatedSprite sharing it draws or updates, because those start by
 * indexing animation 0. Each AnimatedSprite keeps its own animation index, frame and timer. Update
 * advances the frame, Draw cuts the current frame out of the shared sheet and records it into a
 * trail list, and DrawAdditive replays that trail with rising alpha.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using System.Xml;

namespace RaldeRex
{
    /// <summary>
    /// One clip on the sheet: mNumFrames frames of size mSize laid side by side to the right of
    /// mTopLeft, each shown for mFrameDuration in the units Update receives.
    /// </summary>
    public class Animation
    {
        public int mNumFrames;
        public bool mLoop;
        public float mFrameDuration;
        public Vector2 mTopLeft;
        public Vector2 mSize;
        public string mName;
    }

    /// <summary>
    /// Snapshot of one drawn frame for the trail; mPosition is a world position, so the camera
    /// offset is applied only when the trail is drawn.
    /// </summary>
    public class MotionBlurFrame
    {
        public Rectangle mRectangle;
        public Vector2 mPosition;
        public bool mFlipHorizontal;
    }

    public class AnimationData
    {
        public Texture2D mSpriteSheet;
        public List<Animation> mAnimations;
        public string mFolderName;
        Game1 mGame;

        public AnimationData(Game1 game, string folderName)
        {
            mAnimations = new List<Animation>();
            mFolderName = folderName;
            mGame = game;
        }

        /// <summary>
        /// Walks the XML flat: each Animation element appends a new entry, and each recognised
        /// field element writes into the most recently appended entry, so field elements must come
        /// after an Animation element; nesting and unrecognised elements are ignored.
        /// </summary>
        public void Load()
        {
            mSpriteSheet = mGame.Content.Load<Texture2D>(mFolderName + "//SpriteSheet");

            using XmlTextReader reader = new XmlTextReader("Content//" + mFolderName + "//Animdata.xml");
            // With no resolver the reader does not fetch external resources such as DTDs
            // referenced by the file.
            reader.XmlResolver = null;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Animation")
                {
                    mAnimations.Add(new Animation());
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "name")
                {
                    mAnimations[mAnimations.Count() - 1].mName = reader.ReadElementContentAsString();
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "numFrames")
                {
                    mAnimations[mAnimations.Count() - 1].mNumFrames = reader.ReadElementContentAsInt();
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "loop")
                {
                    mAnimations[mAnimations.Count() - 1].mLoop = reader.ReadElementContentAsBoolean();
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "frameDuration")
                {
                    mAnimations[mAnimations.Count() - 1].mFrameDuration = reader.ReadElementContentAsFloat();
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "topLeftX")
                {
                    mAnimations[mAnimations.Count() - 1].mTopLeft.X = reader.ReadElementContentAsInt();
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "topLeftY")
                {
                    mAnimations[mAnimations.Count() - 1].mTopLeft.Y = reader.ReadElementContentAsInt();
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "sizeX")
                {
                    mAnimations[mAnimations.Count() - 1].mSize.X = reader.ReadElementContentAsInt();
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "sizeY")
                {
                    mAnimations[mAnimations.Count() - 1].mSize.Y = reader.ReadElementContentAsInt();
                }
            }
        }
    }

    public class AnimatedSprite
    {
        Game1 mGame;
        AnimationData mAnimData;
        /// <summary>
        /// Starts at 0, so the loaded data must hold at least one animation before Draw, Update or
        /// setAnimation runs.
        /// </summary>
        int mCurrentAnimation;
        int mCurrentFrame;
        float mTimer;

        List<MotionBlurFrame> mMotionBlur;
        int mMaxMotionBlurFrames;
        public bool mMotionBlurEnabled;
        public bool mFlipHorizontal;

        public AnimatedSprite(Game1 game, AnimationData animationData)
        {
            mGame = game;
            mAnimData = animationData;
            mCurrentFrame = 0;
            mMaxMotionBlurFrames = 60;
            mMotionBlurEnabled = false;
            mMotionBlur = new List<MotionBlurFrame>();
        }

        /// <summary>
        /// Draws the trail oldest first, with alpha growing with list position: entry n gets 50 * n
        /// / 60, so entry 0 is fully transparent and entry 30 gets 25.
        /// </summary>
        public void DrawAdditive(Vector2 position, Vector2 cameraPosition)
        {
            int lnWhich = 0;
            foreach (var lMotionBlurFrame in mMotionBlur)
            {
                Color lFadeColor = Color.White;

                lFadeColor.A = (byte)(50 * ((float)lnWhich / (float)mMaxMotionBlurFrames));

                Vector2 lDrawPosition = lMotionBlurFrame.mPosition - cameraPosition;

                if (lMotionBlurFrame.mFlipHorizontal)
                {
                    mGame.mSpriteBatch.Draw(mAnimData.mSpriteSheet, lDrawPosition, lMotionBlurFrame.mRectangle, lFadeColor, 0, new Vector2(0, 0), 1.0f, SpriteEffects.FlipHorizontally, 0);
                }
                else
                {
                    mGame.mSpriteBatch.Draw(mAnimData.mSpriteSheet, lDrawPosition, lMotionBlurFrame.mRectangle, lFadeColor);
                }
                lnWhich++;
            }
        }

        /// <summary>
        /// Steps mSize.X per frame from mTopLeft: with top-left (0, 64), size 32x48 and frame 3 the
        /// source rectangle is (96, 64, 32, 48). After drawing, the trail is updated.
        /// </summary>
        public void Draw(Vector2 position, Vector2 cameraPosition)
        {
            Animation lAnim = mAnimData.mAnimations[mCurrentAnimation];

            Rectangle lDrawRectangle = new Rectangle();
            lDrawRectangle.Width = (int)lAnim.mSize.X;
            lDrawRectangle.Height = (int)lAnim.mSize.Y;
            lDrawRectangle.X = (int)(lAnim.mTopLeft.X + (lAnim.mSize.X * mCurrentFrame));
            lDrawRectangle.Y = (int)lAnim.mTopLeft.Y;

            Vector2 lDrawPosition = position - cameraPosition;

            if (mFlipHorizontal)
            {
                mGame.mSpriteBatch.Draw(mAnimData.mSpriteSheet, lDrawPosition, lDrawRectangle, Color.White, 0, new Vector2(0, 0), 1.0f, SpriteEffects.FlipHorizontally, 0);
            }
            else
            {
                mGame.mSpriteBatch.Draw(mAnimData.mSpriteSheet, lDrawPosition, lDrawRectangle, Color.White);
            }

            // With blur off the trail loses one oldest entry per Draw, so an existing trail fades
            // out over several frames rather than vanishing at once.
            if (!mMotionBlurEnabled)
            {
                if (mMotionBlur.Count() > 0)
                {
                    mMotionBlur.RemoveAt(0);
                }
                return;
            }
            else
            {
                if (mMotionBlur.Count() > 0)
                {
                    // If neither frame nor position changed since the last entry, nothing new is
                    // recorded and the oldest entry is dropped, so a sprite standing still lets
                    // its trail shrink away.
                    if (mMotionBlur[mMotionBlur.Count() - 1].mRectangle == lDrawRectangle && mMotionBlur[mMotionBlur.Count() - 1].mPosition == position)
                    {
                        mMotionBlur.RemoveAt(0);
                        return;
                    }
                }

                MotionBlurFrame lMotionBlurFrame = new MotionBlurFrame();
                lMotionBlurFrame.mFlipHorizontal = mFlipHorizontal;
                lMotionBlurFrame.mRectangle = lDrawRectangle;
                lMotionBlurFrame.mPosition = position;
                mMotionBlur.Add(lMotionBlurFrame);
                if (mMotionBlur.Count() > mMaxMotionBlurFrames)
                {
                    mMotionBlur.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Advances at most one frame per call; leftover time carries over, e.g. with duration 0.1
        /// a timer reaching 0.15 moves one frame and leaves 0.05.
        /// </summary>
        public void Update(float timeStep)
        {
            mTimer += timeStep;

            Animation lAnim = mAnimData.mAnimations[mCurrentAnimation];

            if (mTimer >= lAnim.mFrameDuration)
            {
                mTimer = mTimer - lAnim.mFrameDuration;
                mCurrentFrame++;

                if (mCurrentFrame >= lAnim.mNumFrames)
                {
                    if (lAnim.mLoop)
                    {
                        mCurrentFrame = 0;
                        return;
                    }
                    // A non-looping clip holds on its last frame.
                    mCurrentFrame = lAnim.mNumFrames - 1;
                }
            }
        }

        /// <summary>
        /// Does nothing when the name is already playing, so calling it every frame doesn't restart
        /// the clip. An unknown name leaves the current animation as is; with duplicate names the
        /// last match wins.
        /// </summary>
        public void setAnimation(string animationName)
        {
            if (animationName != mAnimData.mAnimations[mCurrentAnimation].mName)
            {
                int lnCount = 0;
                foreach (var lAnim in mAnimData.mAnimations)
                {
                    if (lAnim.mName == animationName)
                    {
                        mCurrentAnimation = lnCount;
                        mCurrentFrame = 0;
                        mTimer = 0;
                    }
                    lnCount++;
                }
            }
        }
    }
}
