/*
 * Runs the title screen that waits for any pad to press Start or A, plus a purchase screen drawn
 * over a thanks image. Update moves the title screen through a sequence: after a press the storage
 * device selector is opened and polled until it completes, LoadAndQuit loads achievements and high
 * scores for the gamer on that pad, and the screen fades out before the main menu is enabled.
 * getAlphaFraction gives the fade level that Draw applies to its text or image and that Update
 * checks to know the fade-out has finished.
 */
using System;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNACommon;

namespace RaldeRex
{
    public class PressStart
    {
        public enum ScreenType
        {
            TypeNormal = 0,
            TypePurchase
        }

        private Game1 mGame;
        public bool mActive;
        public bool mQuitting;
        private bool mQuitEntireGame;
        public float mActiveTimer;
        /// <summary>
        /// One second, used both for the fade-in after activation and the fade-out once quitting
        /// starts.
        /// </summary>
        private float mTextFadeInTime = 1f;
        private float mDeactivateTimer;
        /// <summary>
        /// Set once the purchase screen's thank-you sound has played; nothing here clears it, so it
        /// plays at most once per instance.
        /// </summary>
        private bool mThankyouPlayed;
        /// <summary>
        /// Non-null while a storage device selector is pending, which stops Update from opening a
        /// second one.
        /// </summary>
        private IAsyncResult mAsyncResult;
		private bool mStartPressed;
        public ScreenType mCurrentScreenType;

        public PressStart (Game1 game)
        {
            mGame = game;
        }

        public void Disable()
        {
            mDeactivateTimer = 0;
			mStartPressed = false;
            mActiveTimer = 0;
            mActive = false;
            mQuitting = false;
        }

        public void Draw(float timeStep)
        {
            if (!mActive)
                return;

            Color col = Color.White;
            col.A = (byte)(255.0f * getAlphaFraction());
            
            mGame.mSpriteBatch.Begin();

            if (mCurrentScreenType == ScreenType.TypePurchase)
            {
                Color col2 = Color.White;
                col2.A = col.A;
                mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mThanksScreen, Vector2.Zero, col2);
            }
            else
            {
                string text = "Press Start";
                // Example: with an mWindowWidth of 1280 the text sits at x = 840, y = 350.
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, new Microsoft.Xna.Framework.Vector2(mGame.mWindowWidth / 2 + 200, 350), text, col, 1, false);
            }

            mGame.mSpriteBatch.End();
        }

        private void LoadAndQuit()
        {
            // The gamer signed in on the chosen pad, wherever they stand among the signed-in gamers.
            SignedInGamer gamer = null;
            foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
            {
                if ((int)signedInGamer.PlayerIndex == mGame.mActivePlayerIndex)
                {
                    gamer = signedInGamer;
                }
            }
            if (gamer != null)
            {
				try
				{
	                // Exceptions from loading goals are discarded, so high scores are still
	                // requested and the gamertag still recorded.
	                mGame.mAchievements.LoadGoals(mGame.mGameTitle, gamer);
				}
				catch( System.Exception )
				{
				}
                mGame.mHighScores.mActivePlayerIndex = (PlayerIndex)mGame.mActivePlayerIndex;
                mGame.mHighScores.mbSafeToAccessDisk = true;
                mGame.mHighScores.requestLoad();
                mGame.mActiveGamerName = gamer.Gamertag;
            }
            else
            {
                // With no gamer on that pad nothing is loaded and the name is cleared, but the
                // sound still plays and the fade-out still starts.
                mGame.mActiveGamerName = null;
            }
            mGame.mRenderObjects.mSFXBitStream.Play(1.0f);
            mQuitting = true;
        }

        public void Update(float timeStep)
        {
            // Counts only while quitting, which drives the fade-out in getAlphaFraction.
            if (mQuitting)
                mDeactivateTimer += timeStep;

            if (mActive)
            {
                mActiveTimer += timeStep;

                // Once the game is no longer in trial mode, the purchase screen fades to black and
                // hands over to SignedOut.
                if (mCurrentScreenType == ScreenType.TypePurchase && !Guide.IsTrialMode)
                    mGame.mFadeToBlackMenu.FadeToBlack(0.5f, mGame.SignedOut);

                if (mCurrentScreenType == ScreenType.TypeNormal)
                {
                    Microsoft.Xna.Framework.Vector3 part = new Microsoft.Xna.Framework.Vector3();
                    // The glow moves around beside the text: at timer 0 it spawns at x offset 0
                    // and y 350 + 64, near 1.57 s at x offset 256 and y 350; the absolute value
                    // keeps it at or right of mWindowWidth / 2 + 328.
                    part.X = (float)(System.Math.Sin(mActiveTimer) * 256);
                    if (part.X < 0)
                        part.X = -part.X;

                    part.Y = (float)(System.Math.Cos(mActiveTimer) * 64);

                    part.X += (mGame.mWindowWidth / 2 + 200) + 128;
                    part.Y += 350;

                    Microsoft.Xna.Framework.Vector3 vel = new Microsoft.Xna.Framework.Vector3();
                    // The velocity follows the same timer, swinging within ±5 horizontally and ±10
                    // vertically, and one further argument wobbles by sin(t) / 15 around 0.25.
                    vel.X = (float)(System.Math.Sin(mActiveTimer));
                    vel.Y = (float)(System.Math.Cos(mActiveTimer)) * 2;
                    vel *= 5.0f;
                    mGame.mParticleSystem.AddDirectionalExpandingParticle(part, vel,
                         mGame.mRenderObjects.mSmallGlow, false, false, 0.25f + (float)(System.Math.Sin(mActiveTimer / 1.0f)) / 15, 20, Vector4.One, -20, 256, 0.1f);
                }

				// After a press the order is: open the selector, poll it until done, call
				// LoadAndQuit, then wait for the fade to reach zero before handing over to the
				// menu.
				if( mStartPressed )
				{
					if( !mQuitting )
					{
			            // A new selector opens only when the Guide is hidden and none is pending.
			            if (!Guide.IsVisible && mAsyncResult == null)
			            {
			                mAsyncResult = Guide.BeginShowStorageDeviceSelector( (Microsoft.Xna.Framework.PlayerIndex)mGame.mActivePlayerIndex, null, null);
			            }
			            else if (mAsyncResult != null && mAsyncResult.IsCompleted)
			            {
			                mGame.mHighScores.mDevice = Guide.EndShowStorageDeviceSelector(mAsyncResult);
			                mAsyncResult = null;
			                LoadAndQuit();
			            }
					}
					else if (getAlphaFraction() == 0)
					{
						// Disable clears the press and quit state so a later Activate starts from
						// the press-to-start state again; the race is then set to one human
						// player.
						Disable();
						mGame.mMenu.enable(true);
						mGame.mNumHumanPlayersThisRace = 1;
					}
				}
				else
				{
		            // Checks pads 0 to 3; if several press in the same update the highest index
		            // wins, since each overwrites the previous one.
		            for( int i = 0; i < 4; ++i )
		            {
		                if (mCurrentScreenType == ScreenType.TypeNormal)
		                {
                            if (mGame.mInputController.wasButtonPressed(XNACommon.XNAInputController.XNAInputData.InputDataButtons.Start, i) ||
                                mGame.mInputController.wasButtonPressed(XNACommon.XNAInputController.XNAInputData.InputDataButtons.A, i))
		                    {
		                        mGame.mActivePlayerIndex = (int)i;
		                        mGame.mMenu.mActivePadIndex = (PlayerIndex)i;
		                        mGame.mPauseMenu.mActivePadIndex = (PlayerIndex)i;
                                // Player 0 is bound to the pad that pressed.
                                mGame.mPlayers[0].mPadIndex = i;
                                mStartPressed = true;
		                    }
		                }
		                else if (!mQuitEntireGame) // purchase screen
		                {
                            if (mGame.mInputController.wasButtonPressed(XNACommon.XNAInputController.XNAInputData.InputDataButtons.A, i))
		                    {
		                        mGame.mRenderObjects.mSFXGoodbye.Play(1);
		                        mGame.mFadeToBlackMenu.FadeToBlack(2, mGame.QuitGame);
		                        mQuitEntireGame = true;
		                    }
                            if (mGame.mInputController.wasButtonPressed(XNACommon.XNAInputController.XNAInputData.InputDataButtons.Y, i))
		                    {
		                        // Indexes the signed-in gamer list by pad number and opens the
		                        // Marketplace only for a gamer signed in to Live.
		                        if (i < Gamer.SignedInGamers.Count && Gamer.SignedInGamers[i] != null && Gamer.SignedInGamers[i].IsSignedInToLive)
		                        {
		                            Guide.ShowMarketplace( (Microsoft.Xna.Framework.PlayerIndex)i );
		                        }
		                    }
		                }
		            }
		        }
		    }
        }

        public void Activate()
        {
            if (mActive)
                return;

            // Forces a garbage collection before the screen appears.
            System.GC.Collect();
            mActive = true;
            mQuitting = false;
			mStartPressed = false;
            mActiveTimer = 0;
        }

        public float getAlphaFraction()
        {
            float tempval;

            // Example: 0.25 s into quitting the fraction is 0.75; from one second on it stays at
            // 0, which Update waits for.
            if (mQuitting)
            {
                tempval = 1.0f - (mDeactivateTimer / mTextFadeInTime);

                if (tempval < 0)
                    tempval = 0;
            }
            else
            {
                tempval = mActiveTimer / mTextFadeInTime;
                if (tempval > 1.0f)
                {
                    // Called from Draw, this plays the thank-you sound the first time the purchase
                    // screen finishes fading in.
                    if (mCurrentScreenType == ScreenType.TypePurchase && !mThankyouPlayed)
                    {
                        mThankyouPlayed = true;
                        mGame.mRenderObjects.mSFXThankYou.Play(1);
                    }
                    tempval = 1.0f;
                }
            }
            return tempval;
        }


    }
}
