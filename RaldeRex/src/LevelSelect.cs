/*
 * Runs the track or tournament selection screen as a 4 by 4 grid of icons, where each row is one
 * tournament and each column one track within it. Activate resets the cursor and timer. Update
 * moves the cursor from the active player's pad and starts a one-second fade with a callback on
 * the game to continue or back out. Draw renders the header, title, icons and pulsing outline, and
 * spawns sparkles through the game's shared particle system. Draw and DrawOutline both read
 * mActiveTimer, so the screen fades in after activation, and once a quit flag is set input is
 * ignored until the next Activate.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using XNACommon.XNAInputController;
using Microsoft.Xna.Framework.Input;
using InputDataButtons = XNACommon.XNAInputController.XNAInputData.InputDataButtons;
using InputDataAnalogInputs = XNACommon.XNAInputController.XNAInputData.InputDataAnalogInputs;

namespace RaldeRex
{
    public class LevelSelect
    {
        private Game1 mGame;
        /// <summary>
        /// Gates both Update and Draw; Activate only resets the screen when this is false, so
        /// calling it again while active keeps the current cursor.
        /// </summary>
        public bool mActive;
        /// <summary>
        /// Set by confirming with A or backing out with B; either one blocks further input and
        /// switches the outline from spawning sparkles to draining them, and only Activate clears
        /// them.
        /// </summary>
        private bool mQuitting;
        private bool mQuittingBack;
        /// <summary>
        /// Seconds since Activate; drives the fade-in and the outline's pulse, and Disable leaves
        /// it unchanged.
        /// </summary>
        private float mActiveTimer;
        private float mTextFadeInTime = 0.8f;
        private float mPlayerJoinFlashTime = 0.7f;
        private int mPlayerJoinFlashAlpha = 150;
        /// <summary>
        /// Cursor row, 0 to 3; it picks the tournament, and together with mCurrentlySelectedColumn
        /// the track at index row * 4 + column.
        /// </summary>
        public int mCurrentlySelectedRow;
        public int mCurrentlySelectedColumn;
        /// <summary>
        /// Counts Draw calls and is never reset; medal icons spawn a sparkle only on draws where
        /// this is a multiple of the medal's modulus.
        /// </summary>
        private int mnUpdates;

        /// <summary>
        /// With these values the icon columns start at x = 162, 418, 674 and 930 and the rows at y
        /// = 162, 290, 418 and 546, so the grid spans x 162 to 1122.
        /// </summary>
        private int mTrackIconXOffset = 162; // This is the x coordinate of the first track
        private int mTrackIconYOffset = 162; // This is the y coordinate of the first track
        private int mTrackIconWidth = 192; // This is how wide the track icon is
        private int mTrackIconHeight = 64; // This is how tall they are
        private int mTrackIconXSpacing = 256; // This is the difference in x between icons
        private int mTrackIconYSpacing = 128; // This is the difference in y between icons

        public LevelSelect(Game1 game)
        {
            mGame = game;
            mnUpdates = 0;
        }

        public void Disable()
        {
            mActive = false;
        }

        public void Draw(float timeStep)
        {
            if (!mActive)
                return;

            Color color = Color.White;
            // Fades in from transparent over mTextFadeInTime; for example 0.4 s after Activate the
            // fraction is 0.5 and the alpha 127.
            color.A = (byte)(255 * getAlphaFraction());

            mGame.mSpriteBatch.Begin();

            string text = "Select Track";
            if (mGame.mCurrentGameMode == Game1.GameMode.Tournament)
            {
                text = "Select Tournament";
            }

            mnUpdates++;

            // Header
            mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, new Vector2(mGame.mWindowWidth / 2, 100), text, color, 1, true);

            // Row 1, column 2 reads track name index 6; in tournament mode only the row matters.
            string trackTitle = mGame.mRenderObjects.mTrackNames[mCurrentlySelectedRow * 4 + mCurrentlySelectedColumn];
            if (mGame.mCurrentGameMode == Game1.GameMode.Tournament)
            {
                trackTitle = mGame.mRenderObjects.mTournamentNames[mCurrentlySelectedRow];
            }

            // Footer
            mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, new Vector2(mGame.mWindowWidth / 2, 660), trackTitle, color, .7f, true);

            // Level/Track Icons
            for (int j = 0; j < 4; j++)
            {
                for (int i = 0; i < 4; i++)
                {
                    float xPos = mTrackIconXOffset + (mTrackIconXSpacing * i);
                    float yPos = mTrackIconYOffset + (mTrackIconYSpacing * j);
                    Texture2D track = mGame.mRenderObjects.mLevelUnattempted;

                    int sparkleModulus = -1;
                    Color sparkleColor = Color.LightGoldenrodYellow;

                    // A row is playable only if its tournament is unlocked, and in trial mode only
                    // row 0 is; Update applies the same rule before accepting A.
                    if (!mGame.mTournamentsUnlocked[j] || (Guide.IsTrialMode && j > 0))
                    {
                        track = mGame.mRenderObjects.mLevelLocked;
                    }
                    else if (mGame.mBestPositionInRace[j * 4 + i] == 0)
                    {
                        track = mGame.mRenderObjects.mLevelGold;
                        // Gold sparkles every 3rd draw, silver every 5th and bronze every 10th, so
                        // better medals glitter more often.
                        sparkleModulus = 3;
                        sparkleColor = Color.LightGoldenrodYellow;
                    }
                    else if (mGame.mBestPositionInRace[j * 4 + i] == 1)
                    {
                        track = mGame.mRenderObjects.mLevelSilver;
                        sparkleModulus = 5;
                        sparkleColor = Color.Silver;
                    }
                    else if (mGame.mBestPositionInRace[j * 4 + i] == 2)
                    {
                        track = mGame.mRenderObjects.mLevelBronze;
                        sparkleModulus = 10;
                        sparkleColor = Color.Chocolate;
                    }

                    mGame.mSpriteBatch.Draw(track, new Vector2(xPos, yPos), color);

                    if (mGame.mTournamentsUnlocked[j] && (!Guide.IsTrialMode || j == 0))
                    {
                        if (sparkleModulus >= 0 && mnUpdates % sparkleModulus == 0)
                        {

                            Vector2 sparkleLoc = Vector2.Zero;
                            // A random point inside the icon's texture bounds; Random.Next
                            // excludes the upper bound.
                            sparkleLoc.X = mGame.mRand.Next((int)xPos, (int)xPos + track.Width);
                            sparkleLoc.Y = mGame.mRand.Next((int)yPos, (int)yPos + track.Height);
                            Vector3 sparkleVelocity = Vector3.Zero;
                            // The velocity points from (xPos + 64, yPos + 32) to the spawn point,
                            // so a sparkle born left of or above that point drifts left or up.
                            sparkleVelocity.X = sparkleLoc.X - (xPos + 64);
                            sparkleVelocity.Y = sparkleLoc.Y - (yPos + 32);
                            mGame.mParticleSystem.AddDirectionalExpandingParticle(new Vector3(sparkleLoc, 0), sparkleVelocity,
                             mGame.mRenderObjects.mSmallGlow, true, true, 0.95f, 3,
                            sparkleColor.ToVector4(), 0, 256, 0.4f);
                        }
                    }

                }
            }

            // Outline of selected unlocked track
            DrawOutline();

            mGame.mSpriteBatch.End();
        }

        private void DrawOutline()
        {
            Color color = Color.White;
            // Pulses between 150 and 255 as |cos(mActiveTimer / 0.7)|, peaking about every π × 0.7
            // ≈ 2.2 s, and is then scaled by the same fade-in fraction as the rest of the screen.
            color.A = (byte)(mPlayerJoinFlashAlpha + ((int)((255 - mPlayerJoinFlashAlpha) * Math.Abs(Math.Cos((double)(mActiveTimer
                / (double)mPlayerJoinFlashTime))))));
            color.A = (byte)(color.A * getAlphaFraction());

            if (!mQuittingBack && !mQuitting) // Only draw extra stuff if it isn't quitting
            {
                // Draw some sparkly stuff explode from the selected area
                Vector3 sparkleLoc = new Vector3(mTrackIconXOffset + (mTrackIconXSpacing * (mCurrentlySelectedColumn - 1)),
                    mTrackIconYOffset + (mTrackIconYSpacing * (mCurrentlySelectedRow - 1)), 0);
                sparkleLoc.X += mTrackIconWidth/4;
                sparkleLoc.X += 300;

                sparkleLoc.Y += 200;
                // Each colour channel is random in 0.75 to 1.0, giving a pale, nearly white tint.
                Vector4 sparkleColor = new Vector4((float)(mGame.mRand.NextDouble() / 4.0) + 0.75f, (float)(mGame.mRand.NextDouble() / 4.0) + 0.75f, (float)(mGame.mRand.NextDouble() / 4.0) + 0.75f, 1);

                // Mostly horizontal spread: x from −150 to 149, y from −4 to 3.
                Vector3 sparkleVelocity = new Vector3(mGame.mRand.Next(-150, 150), mGame.mRand.Next(-4, 4), 0);
                if (mGame.mCurrentGameMode == Game1.GameMode.Tournament)
                {
                    sparkleLoc.X = 640; // Middle of screen for tournaments
                    sparkleVelocity.X *= 5; // Tournaments are big lets make them special
                }
                mGame.mParticleSystem.AddDirectionalExpandingParticle(sparkleLoc, sparkleVelocity,
                    mGame.mRenderObjects.mSmallGlow, true, true, 0.95f, 3,
                    sparkleColor, -4, 256, 0.4f);
                sparkleLoc.Y -= 78;
                mGame.mParticleSystem.AddDirectionalExpandingParticle(sparkleLoc, sparkleVelocity,
    mGame.mRenderObjects.mSmallGlow, true, true, 0.95f, 3,
    sparkleColor, -4, 256, 0.4f);
            }
            else // Make sparkles disappear
            {
                // Advances the shared particle system by one 1/60 s step per draw while no new
                // sparkles are spawned, so existing ones age out during the fade.
                mGame.mParticleSystem.Update(1.0f / 60.0f, Vector2.Zero);
            }

            if (mGame.mCurrentGameMode == Game1.GameMode.Tournament)
            {
                // The two 2 px bars sit 6 px above and 4 px below the 64 px icon row; in
                // tournament mode they run 960 px, the span of all four icons (3 × 256 + 192).
                mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mPixelTexture, new Rectangle(mTrackIconXOffset,
                    mTrackIconYOffset + (mTrackIconYSpacing * (mCurrentlySelectedRow)) - 6,
                    960, 2), new Rectangle(0, 0, 1, 1), color, 0, new Vector2(0, 0), SpriteEffects.None, 0);
                mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mPixelTexture, new Rectangle(mTrackIconXOffset,
                    mTrackIconYOffset + (mTrackIconYSpacing * (mCurrentlySelectedRow)) + 68,
                    960, 2), new Rectangle(0, 0, 1, 1), color, 0, new Vector2(0, 0), SpriteEffects.None, 0);
            }
            else // Draw it regularly for not tournaments
            {
                // A 1×1 texel of mPixelTexture stretched over the rectangle draws a plain bar one
                // icon wide.
                mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mPixelTexture, new Rectangle(mTrackIconXOffset + (mTrackIconXSpacing * mCurrentlySelectedColumn),
                    mTrackIconYOffset + (mTrackIconYSpacing * (mCurrentlySelectedRow)) - 6,
                    mTrackIconWidth, 2), new Rectangle(0, 0, 1, 1), color, 0, new Vector2(0, 0), SpriteEffects.None, 0);
                mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mPixelTexture, new Rectangle(mTrackIconXOffset + (mTrackIconXSpacing * mCurrentlySelectedColumn),
                    mTrackIconYOffset + (mTrackIconYSpacing * (mCurrentlySelectedRow)) + 68,
                    mTrackIconWidth, 2), new Rectangle(0, 0, 1, 1), color, 0, new Vector2(0, 0), SpriteEffects.None, 0);
            }
        }

        public void Update(float timeStep)
        {
            if (mActive)
            {
                // A zero step is treated as one 60 Hz frame so the fade-in and pulse keep
                // advancing.
                if (timeStep == 0) timeStep = 1.0f / 60.0f;
                mActiveTimer += timeStep;
                if (!mQuitting && !mQuittingBack)
                {
                    // The else-if chain handles at most one input per frame, checked in the order
                    // down, up, right, left, A, B, and only from the active player's pad.
                    if (mGame.mInputController.wasButtonPressed(InputDataButtons.DPadDown, (int)mGame.mActivePlayerIndex) ||
                    mGame.mInputController.wasAnalogInputPressed(InputDataAnalogInputs.LeftThumbstickY, (int)mGame.mActivePlayerIndex, -0.2f))
                    {
                        mGame.mRenderObjects.mMenuSelectVariety.Play(1);
                        mCurrentlySelectedRow++;
                        // Row and column wrap around the grid, e.g. moving down from row 3 returns
                        // to row 0.
                        if (mCurrentlySelectedRow >= 4) mCurrentlySelectedRow = 0;
                    }
                    else if (mGame.mInputController.wasButtonPressed(InputDataButtons.DPadUp, (int)mGame.mActivePlayerIndex) ||
                    mGame.mInputController.wasAnalogInputPressed(InputDataAnalogInputs.LeftThumbstickY, (int)mGame.mActivePlayerIndex, 0.2f))
                    {
                        mGame.mRenderObjects.mMenuSelectVariety.Play(1);
                        mCurrentlySelectedRow--;
                        if (mCurrentlySelectedRow < 0) mCurrentlySelectedRow = 3;
                    }
                    else if (mGame.mInputController.wasButtonPressed(InputDataButtons.DPadRight, (int)mGame.mActivePlayerIndex) ||
                    mGame.mInputController.wasAnalogInputPressed(InputDataAnalogInputs.LeftThumbstickX, (int)mGame.mActivePlayerIndex, 0.2f))
                    {
                        mGame.mRenderObjects.mMenuSelectVariety.Play(1);
                        mCurrentlySelectedColumn++;
                        if (mCurrentlySelectedColumn >= 4) mCurrentlySelectedColumn = 0;
                    }
                    else if (mGame.mInputController.wasButtonPressed(InputDataButtons.DPadLeft, (int)mGame.mActivePlayerIndex) ||
                    mGame.mInputController.wasAnalogInputPressed(InputDataAnalogInputs.LeftThumbstickX, (int)mGame.mActivePlayerIndex, -0.2f))
                    {
                        mGame.mRenderObjects.mMenuSelectVariety.Play(1);
                        mCurrentlySelectedColumn--;
                        if (mCurrentlySelectedColumn < 0) mCurrentlySelectedColumn = 3;
                    }
                    else if (mGame.mInputController.wasButtonPressed(InputDataButtons.A, (int)mGame.mActivePlayerIndex))
                    {
                       
                        // Only the row is checked, so every track in an unlocked tournament can be
                        // chosen; pressing A on a locked row does nothing.
                        if (mGame.mTournamentsUnlocked[mCurrentlySelectedRow]
                            && (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode || mCurrentlySelectedRow == 0))
                        {
                            // Setting the flag before starting the fade makes later frames skip
                            // all input, so only one fade and callback are started.
                            mQuitting = true;
                            mGame.mFadeToBlackMenu.FadeToBlack(1.0f, new Game1.VoidCallback(mGame.LevelSelectComplete));
                            mGame.mRenderObjects.mSelectPressed.Play(1);
                        }
                    }
                    else if (mGame.mInputController.wasButtonPressed(InputDataButtons.B, (int)mGame.mActivePlayerIndex))
                    {
                        // Backing out is always allowed, even on a locked row.
                        mQuittingBack = true;
                        mGame.mFadeToBlackMenu.FadeToBlack(1.0f, new Game1.VoidCallback(mGame.QuitLevelSelect));
                        mGame.mRenderObjects.mBackPressed.Play(1);
                    }
                }
            }
        }

        public void Activate()
        {
            // Does nothing if already active, so the cursor, timer and quit flags reset only on
            // entry from an inactive state.
            if (!mActive)
            {
                mActive = true;
                mQuitting = false;
                mQuittingBack = false;
                mActiveTimer = 0;
                mCurrentlySelectedRow = 0;
                mCurrentlySelectedColumn = 0;
            }
        }

        public float getAlphaFraction()
        {
            // Clamped at 1, so the fraction rises from 0 to 1 over the first 0.8 s after Activate
            // and then stays at 1.
            float ret = mActiveTimer / mTextFadeInTime;
            if (ret > 1.0f)
                ret = 1.0f;
            return ret;
        }
    }
}
