using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using XNACommon.XNAInputController;
using Microsoft.Xna.Framework.Audio;
using InputDataButtons = XNACommon.XNAInputController.XNAInputData.InputDataButtons;
using InputDataAnalogInputs = XNACommon.XNAInputController.XNAInputData.InputDataAnalogInputs;

namespace RaldeRex
{
    public class PlayerSelect
    {
        private Game1 mGame;
        public bool mActive;
        /// <summary>
        /// Set once every joined pad has confirmed; it blocks input and makes Update stretch all
        /// eight lines without limit.
        /// </summary>
        private bool mQuitting;
        /// <summary>
        /// Set when the host pad backs out; it blocks input like mQuitting but leaves the line
        /// lengths alone.
        /// </summary>
        private bool mQuittingBack;
        private float mTextFadeInTime = 0.8f;
        /// <summary>
        /// Seconds the lines take to grow in from the left; Update ignores input and leaves line
        /// lengths untouched until this has passed.
        /// </summary>
        private float mLineOnTime = 1.0f;
        private float mQuitTime = 4.0f;
        private float mActiveTimer;
        private int mNumActivePads;
        /// <summary>
        /// Free lines shrink back toward mMinLineDist and held lines extend toward mMaxLineDist;
        /// with a 1280 px wide window these are about 553 and 753 px.
        /// </summary>
        private float mMinLineDist;
        private float mMaxLineDist;
        /// <summary>
        /// Pixels per second that a line grows or shrinks, so going from minimum to maximum takes
        /// 200 / 700 ≈ 0.29 s.
        /// </summary>
        private float mLineAcceleration = 700;
        /// <summary>
        /// Line index 0 to 7 held by each pad, or −1 while that pad has not joined; the join and
        /// move logic in Update keep joined pads on distinct lines.
        /// </summary>
        public int[] mCurrentlySelectedLine;
        public bool[] mPadIsActive;
        public bool[] mPadIsConfirmed;
        /// <summary>
        /// Current length in pixels of each of the eight lines, indexed like mGame.mPlayers; Draw
        /// uses it as the x of the line's right end.
        /// </summary>
        private float[] mLineLengths;
        private float mPlayerJoinFlashTime = 0.7f;
        private int mPlayerJoinFlashAlpha = 150;

        public PlayerSelect(Game1 game)
        {
            mGame = game;

            mLineLengths = new float[8];

            mMinLineDist = mGame.mWindowWidth / 1.7f - 200;
            mMaxLineDist = mGame.mWindowWidth / 1.7f;

            for (int i = 0; i < 8; i++)
                mLineLengths[i] = mMinLineDist;

            mCurrentlySelectedLine = new int[4];
            mPadIsActive = new bool[4];
            mPadIsConfirmed = new bool[4];
        }

        public void Disable()
        {
            // Resets the timer and line lengths so the grow-in plays again on the next Activate;
            // mQuittingBack is left for Activate to clear.
            mActiveTimer = 0.0f;
            mActive = false;
            mQuitting = false;
            for (int i = 0; i < 8; i++)
                mLineLengths[i] = mMinLineDist;
        }

        public void Draw(float timeStep)
        {
            if (!mActive)
                return;

            Color color = Color.White;
            color.A = (byte)(255 * getAlphaFraction());

            mGame.mSpriteBatch.Begin();

            // Black bands 110 px tall across the top and bottom of the screen.
            mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mPixelTexture, new Rectangle(0, 0, mGame.mWindowWidth, 110), new Rectangle(0, 0, 1, 1), Color.Black, 0, new Vector2(0, 0), SpriteEffects.None, 0);
            mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mPixelTexture, new Rectangle(0, mGame.mWindowHeight - 110, mGame.mWindowWidth, 110), new Rectangle(0, 0, 1, 1), Color.Black, 0, new Vector2(0, 0), SpriteEffects.None, 0);

            string text = "Stream Select";
            mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, new Vector2(mGame.mWindowWidth / 2, 80), text, color, 1, true);

            Color flashingTextColor = Color.White;
            // Alpha pulses between 150 and 255 as |cos(t / 0.7)|; names, A icons and join prompts
            // share it.
            flashingTextColor.A = (byte)(mPlayerJoinFlashAlpha + ((int)((255-mPlayerJoinFlashAlpha) * Math.Abs(Math.Cos(mActiveTimer / mPlayerJoinFlashTime)))));
            string textA = "New Player";
            string textB = "New Player";
            string textC = "New Player";
            string pressC = "Press Start to Join";
            int activeCount = 0;
            // The joined count decides the join prompts: the checks below draw one prompt per free
            // slot, filled from the right, e.g. two joined pads show prompts at 2/4 and 3/4 of the
            // width and four show none.
            for (int i = 0; i < 4; ++i)
                if (mPadIsActive[i]) activeCount++;
            if (activeCount == 1)
            {
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, new Vector2(mGame.mWindowWidth / 4, 630), textA, flashingTextColor, 0.6f, true);
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, new Vector2(mGame.mWindowWidth / 4, 660), pressC, flashingTextColor, 0.6f, true);
            }
            if (activeCount <= 2)
            {
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, new Vector2(2 * mGame.mWindowWidth / 4, 630), textB, flashingTextColor, 0.6f, true);
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, new Vector2(2 * mGame.mWindowWidth / 4, 660), pressC, flashingTextColor, 0.6f, true);
            }
            if (activeCount <= 3)
            {
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, new Vector2(3 * mGame.mWindowWidth / 4, 630), textC, flashingTextColor, 0.6f, true);
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, new Vector2(3 * mGame.mWindowWidth / 4, 660), pressC, flashingTextColor, 0.6f, true);
            }

            for (int i = 0; i < mGame.mPlayers.Count; i++)
            {
                Player p = mGame.mPlayers[i];

                // factor scales each line's drawn length from 0 to 1 over mLineOnTime, so the
                // lines grow in from the left.
                float factor = mActiveTimer / mLineOnTime;
                if (factor > 1)
                    factor = 1;

                Vector2 position = new Vector2();
                position.X = mLineLengths[i];
                position.Y = 140 + (60 * i) + 16;

                for (int padI = 0; padI < 4; padI++)
                {
                    string playerName = "Player " + (padI + 1);
                    // Only a joined pad's chosen line gets a label; it defaults to Player n for
                    // pad n − 1 and is replaced by the gamertag of a signed-in gamer on that pad.
                    if (i == mCurrentlySelectedLine[padI] && mPadIsActive[padI])
                    {
                        for (int gamerI = 0; gamerI < Gamer.SignedInGamers.Count; gamerI++)
                        {
                            if ((int)Gamer.SignedInGamers[gamerI].PlayerIndex == padI)
                            {
                                playerName = Gamer.SignedInGamers[gamerI].Gamertag;
                            }
                        }
                        // Right-justified 30 px above the line, so the name ends where the line
                        // ends.
                        mGame.DrawStringWithShadowJustifyRight(mGame.mRenderObjects.mFont, position + new Vector2(0, -30), playerName, flashingTextColor, 0.6f);
                        // Unconfirmed pads show an A icon at the line's tip and emit particles on
                        // every draw; once confirmed, both stop.
                        if (!mPadIsConfirmed[padI])
                        {
                            Rectangle buttonRect = new Rectangle(0, 0, mGame.mRenderObjects.mXboxAButtonTexture.Width, mGame.mRenderObjects.mXboxAButtonTexture.Height);
                            mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mXboxAButtonTexture, position + new Vector2(5, 5 - mGame.mRenderObjects.mXboxAButtonTexture.Height / 2), buttonRect, flashingTextColor, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);

                            // STAR PARTICLES
                            mGame.mCameraPosition *= 0.5f;
                            // Each draw with an unconfirmed pad halves mGame.mCameraPosition and
                            // zeroes the particle system's mCamPos before spawning.
                            mGame.mParticleSystem.mCamPos = Vector2.Zero;
                            // One particle starts at the visible tip of the line in the player's
                            // colour with an x velocity of −350 to −26; a second, with ten times
                            // that x velocity, starts at a random point with x 1000 to 1279 and y
                            // 0 to 719.
                            Vector3 loc = new Vector3(position.X * factor, position.Y, 0);
                            Vector4 color1 = p.mColor.ToVector4();
                            Vector3 vel = new Vector3(mGame.mRand.Next(-350, (int)-25), mGame.mRand.Next(-4, 4), 0);
                            mGame.mParticleSystem.AddDirectionalExpandingParticle(loc, vel, mGame.mRenderObjects.mSmallGlow, false, false, 0.95f, 5, color1, 0, 256, 0.4f);
                            vel.X *= 10;
                            loc.X = (int)mGame.mRand.Next(1000, 1280);
                            loc.Y = (int)mGame.mRand.Next(0, 720);
                            mGame.mParticleSystem.AddDirectionalExpandingParticle(loc, vel, mGame.mRenderObjects.mSmallGlow, false, false, 0.95f, 2, color1, 0, 2, 1.4f);
                        }
                    }
                }

                // The line itself is a 2 px bar in the player's colour from x = 0 to its current
                // grown-in length.
                mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mPixelTexture, new Rectangle(0, (int)position.Y, (int)(position.X * factor), 2), new Rectangle(0, 0, 1, 1), p.mColor, 0, new Vector2(0, 0), SpriteEffects.None, 0);
            }

            mGame.mSpriteBatch.End();
        }

        public void Update(float timeStep)
        {
            if (!mActive)
                return;

            // Adds the step as given, so the grow-in, fade and pulse advance only on nonzero
            // steps.
            mActiveTimer += timeStep;

            for (int i = 0; i < 4; i++)
            {
                if (GamePad.GetState((PlayerIndex)i).IsConnected)
                {
                    mNumActivePads++;
                }
            }
            mNumActivePads = 4;

            // Both input and the line animation wait until the timer passes mLineOnTime, 1 s after
            // Activate.
            if (mActiveTimer / mLineOnTime > 1)
            {
                if (!mQuitting && !mQuittingBack)
                {
                    for (int padI = 0; padI < 4; padI++)
                    {
                        // Only joined pads can move or confirm here; Start and B are checked for
                        // every pad below.
                        if (mPadIsActive[padI])
                        {
                            bool unique = false;
                            if (mGame.mInputController.wasButtonPressed(InputDataButtons.DPadDown, padI) ||
                                mGame.mInputController.wasAnalogInputPressed(InputDataAnalogInputs.LeftThumbstickY, padI, -0.2f))
                            {
                                
                                    while (!unique)
                                    {
                                        if (mCurrentlySelectedLine[padI] < 7)
                                        {
                                            mCurrentlySelectedLine[padI]++;
                                        }

                                        else
                                        {
                                            mCurrentlySelectedLine[padI] = 0;
                                        }
                                        unique = true;
                                        for (int i = 0; i < 4; i++)
                                        {
                                            if (i != padI)
                                            {
                                                if (mCurrentlySelectedLine[i] == mCurrentlySelectedLine[padI])
                                                    unique = false;
                                            }
                                        }
                                        if (!unique)
                                            continue;
                                        // The note for the new line plays only once the loop
                                        // settles on a free line, using a random one of six
                                        // variants.
                                        mGame.mRenderObjects.mSFXPlayerNote[mCurrentlySelectedLine[padI], mGame.mRand.Next(0, 6)].Play(1);
                                    }
                               
                            }
                            else if (mGame.mInputController.wasButtonPressed(InputDataButtons.DPadUp, padI) ||
                                mGame.mInputController.wasAnalogInputPressed(InputDataAnalogInputs.LeftThumbstickY, padI, +0.2f))
                            {
                               
                                    // Same search as moving down, stepping up and wrapping 0 to 7.
                                    while (!unique)
                                    {
                                        if (mCurrentlySelectedLine[padI] > 0)
                                        {
                                            mCurrentlySelectedLine[padI]--;
                                        }

                                        else
                                        {
                                            mCurrentlySelectedLine[padI] = 7;
                                        }
                                        unique = true;
                                        for (int i = 0; i < 4; i++)
                                        {
                                            if (i != padI)
                                            {
                                                if (mCurrentlySelectedLine[i] == mCurrentlySelectedLine[padI])
                                                    unique = false;
                                            }
                                        }
                                        if (!unique)
                                            continue;
                                        mGame.mRenderObjects.mSFXPlayerNote[mCurrentlySelectedLine[padI], mGame.mRand.Next(0, 6)].Play(1);
                                    }
                               
                            }
                            // Checked apart from the moves, so a pad can move and confirm in the
                            // same frame.
                            if (mGame.mInputController.wasButtonPressed(InputDataButtons.A, padI))
                            {
                                mGame.mRenderObjects.mSFXPlayerSpeeding[mCurrentlySelectedLine[padI], 0].Play(1);
                                mPadIsConfirmed[padI] = true;
                                // Quits only when no joined pad is still unconfirmed; unjoined
                                // pads are ignored, so a lone host confirms at once.
                                bool confirm = true;
                                for (int padi = 0; padi < 4; padi++)
                                {
                                    if (mPadIsActive[padi] && !mPadIsConfirmed[padi]) confirm = false;
                                }
                                if (confirm)
                                {
                                    mQuitting = true;
                                    mGame.mFadeToBlackMenu.FadeToBlack(1.0f, new Game1.VoidCallback(mGame.PlayerSelectComplete));
                                }
                            }
                        }
                        if (mGame.mInputController.wasButtonPressed(InputDataButtons.Start, padI) && mPadIsActive[padI] == false)
                        {
                            mPadIsActive[padI] = true;
                            for (int i = 0; i < 8; i++)
                            {
                                if (i != mCurrentlySelectedLine[0] && i != mCurrentlySelectedLine[1] && i != mCurrentlySelectedLine[2] && i != mCurrentlySelectedLine[3])
                                {
                                    mGame.mRenderObjects.mSelectPressed.Play(1);
                                    mCurrentlySelectedLine[padI] = i;
                                    break;
                                }
                            }
                        }
                        if (mGame.mInputController.wasButtonPressed(InputDataButtons.B, padI))
                        {
                            // B first undoes a confirmation; a further press removes a guest pad
                            // and frees its line, while the host pad cannot leave and instead
                            // backs out of the whole screen.
                            if (mPadIsConfirmed[padI])
                            {
                                mGame.mRenderObjects.mBackPressed.Play(1);
                                mPadIsConfirmed[padI] = false;
                            }
                            else if (mPadIsActive[padI] == true && padI != (int)mGame.mActivePlayerIndex)
                            {
                                mGame.mRenderObjects.mBackPressed.Play(1);
                                mPadIsActive[padI] = false;
                                mCurrentlySelectedLine[padI] = -1;
                            }
                            else if (mPadIsActive[padI] == true && padI == (int)mGame.mActivePlayerIndex)
                            {
                                mGame.mRenderObjects.mBackPressed.Play(1);
                                mQuittingBack = true;
                                mGame.mFadeToBlackMenu.FadeToBlack(1.0f, new Game1.VoidCallback(mGame.QuitPlayerSelect));
                            }
                        }
                    }
                }
                // Held lines grow toward mMaxLineDist and free ones shrink toward mMinLineDist by
                // mLineAcceleration × timeStep, so either can pass its limit by up to one step.
                for (int i = 0; i < 8; i++)
                {
                    bool active = false;
                    for (int padI = 0; padI < 4; padI++)
                    {
                        // While quitting this holds for all four pads, so every line grows four
                        // times per frame with no cap, e.g. 4 × 700 / 60 ≈ 47 px per 60 Hz frame,
                        // sweeping the lines off screen during the fade.
                        if ((i == mCurrentlySelectedLine[padI] && mPadIsActive[padI]) || mQuitting)
                        {
                            active = true;
                            if (mLineLengths[i] < mMaxLineDist || mQuitting)
                                mLineLengths[i] += mLineAcceleration * timeStep;
                        }
                    }

                    if (!active && mLineLengths[i] > mMinLineDist)
                        mLineLengths[i] -= mLineAcceleration * timeStep;
                }
            }
        }

        public void Activate()
        {
            if (!mActive)
            {
                // Colours mPlayers 0 to 7 and gives each player its own line index, so mPlayers
                // needs at least eight entries.
                mGame.mPlayers[0].mColor = new Color(1.0f, .1f, 0.2f, 1.0f);
                mGame.mPlayers[1].mColor = Color.OrangeRed;
                mGame.mPlayers[2].mColor = Color.Yellow;
                mGame.mPlayers[3].mColor = Color.Green;
                mGame.mPlayers[4].mColor = new Color(.1f, .2f, 1.0f, 1.0f);
                mGame.mPlayers[5].mColor = Color.Indigo;
                mGame.mPlayers[6].mColor = Color.Purple;
                mGame.mPlayers[7].mColor = Color.White;

                for (int i = 0; i < mGame.mPlayers.Count(); i++)
                    mGame.mPlayers[i].mnLineIndex = (int)i;

                for (int padI = 0; padI < 4; padI++)
                {
                    mPadIsConfirmed[padI] = false;
                    if (padI == (int)mGame.mActivePlayerIndex)
                    {
                        mPadIsActive[padI] = true;
                        mCurrentlySelectedLine[padI] = 0;
                    }
                    else
                    {
                        mPadIsActive[padI] = false;
                        mCurrentlySelectedLine[padI] = -1;
                    }
                }
                // Line lengths are not reset here; the constructor and Disable set them to
                // mMinLineDist.
                mActive = true;
                mQuitting = false;
                mQuittingBack = false;
                mActiveTimer = 0;
            }
        }

        public float getAlphaFraction()
        {
            // The same clamped fade as the level screen: 0 at Activate, rising to 1 after 0.8 s.
            float ret = mActiveTimer / mTextFadeInTime;
            if (ret > 1.0f)
                ret = 1.0f;
            return ret;
        }
    }
}
