/*
 * Runs a timed colour-selection screen for swarm mode, where each of up to four pads picks two
 * stream colours by pointing its left and right sticks. Activate starts it; Update polls every pad
 * into mSwarmChoices and, once the countdown runs out or Back is pressed, scatters the particles
 * and starts a fade whose callback either builds the players or leaves the screen. Draw shows the
 * text and countdown and emits particles for all eight stick inputs, placed and coloured from each
 * stick's angle. SwarmSelectComplete reuses VectorToAngle and GetColorFromInput, so the chosen
 * colours match what was shown.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using XNACommon;

namespace RaldeRex
{
    public class SwarmSelect
    {
        /// <summary>
        /// Latest stick readings for one pad slot; the array holds structs, so Update writes
        /// through mSwarmChoices[i] to change the stored element rather than a copy.
        /// </summary>
        struct SwarmChoice
        {
            public Vector2 leftAnalog;
            public Vector2 rightAnalog;

            public bool connected;
        }

        Game1 mGame;

        public bool mActive;
        /// <summary>
        /// Set once an exit fade has started (timeout or Back); either one stops input polling
        /// until Activate clears them.
        /// </summary>
        bool mQuitting;
        bool mQuittingBack;

        /// <summary>
        /// Time since Activate, advanced in Update; drives the countdown, the timeout and the text
        /// fade-in.
        /// </summary>
        float mActiveTimer;
        float mTimeOutTime = 10.0f;

        float mTextFadeInTime = 0.8f;
        /// <summary>
        /// Animation clock advanced only in Draw and reset by Disable; it spins the idle orbit and
        /// the particle velocities.
        /// </summary>
        float mrTime;

        SwarmChoice[] mSwarmChoices;

        public SwarmSelect(Game1 game)
        {
            mGame = game;
            mSwarmChoices = new SwarmChoice[4];

            for (int i = 0; i < 4; i++) 
            {
                mSwarmChoices[i] = new SwarmChoice();
            }
        }

        public void Disable()
        {
            mActive = false;
            mrTime = 0;
        }

        public void Draw(float timeStep)
        {
            if (!mActive)
            {
                return;
            }

            mrTime += timeStep;

            // Counts the eight stick inputs in draw order (pad 0 left, pad 0 right, pad 1 left,
            // ...) so idle ones get staggered orbit phases.
            int lnWhich = 0;

            Color mCurrentColor = Color.White;
            mCurrentColor.A = (byte)(255 * getAlphaFraction());

            mGame.mSpriteBatch.Begin();

            string lsString = "Swarm Mode";
            string lsString1 = "Party play for 2-8 players";
            string lsString2 = "Two streams per pad - use left and right analog sticks";

            mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, new Vector2(mGame.mWindowWidth / 2, 100), lsString, mCurrentColor, 1.0f, true);
            mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, new Vector2(mGame.mWindowWidth / 2, 140), lsString1, mCurrentColor, 0.8f, true);
            mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, new Vector2(mGame.mWindowWidth / 2, 170), lsString2, mCurrentColor, 0.8f, true);

            string lsPress = "Select Stream Colors";
            mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, new Vector2(mGame.mWindowWidth / 2, 600), lsPress, mCurrentColor, 1.0f, true);

            // Whole seconds left, truncated: at 2.3 elapsed it shows 7.
            string lsTimer = ((int)(mTimeOutTime - mActiveTimer)).ToString();
            mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, new Vector2(mGame.mWindowWidth / 2, 390), lsTimer, mCurrentColor, 2, true);

            foreach (var lSwarmChoice in mSwarmChoices)
            {
                RenderSwarmChoice(ref lnWhich, lSwarmChoice.leftAnalog);
                RenderSwarmChoice(ref lnWhich, lSwarmChoice.rightAnalog);
            }

            mGame.mSpriteBatch.End();
        }

        // So we can handle  the angle->color once, not for all 8 inputs in both places
        private void RenderSwarmChoice(ref int lnWhich, Vector2 lSwarmChoice)
        {
            // A moved stick puts its particles on an outer ring of radius 168 at the stick's
            // angle; a centred stick orbits at radius 96 with phase mrTime + index / 2, so idle
            // inputs sit half a radian apart. Sine is negated because screen Y grows downward
            // while stick Y grows upward; (640, 380) is the ring centre.
            float lrAngle;

            float lrDistanceFromCenter = 96;

            if (lSwarmChoice.X != 0 || lSwarmChoice.Y != 0)
            {
                lSwarmChoice.Normalize();
                lrAngle = VectorToAngle(lSwarmChoice);
                lrDistanceFromCenter = 168;
            }
            else
            {
                lrAngle = mrTime + (lnWhich / 2.0f);
            }

            Vector3 lSwarmPosition = new Vector3((float)Math.Cos(lrAngle) * lrDistanceFromCenter, -1.0f * (float)Math.Sin(lrAngle) * lrDistanceFromCenter, 0);
            lSwarmPosition.X += 640;
            lSwarmPosition.Y += 380;

            Vector3 lSwarmVelocity = new Vector3((float)Math.Sin(mrTime), (float)Math.Cos(mrTime), 0);
            
            Vector3 lColor = GetColorFromInput(lrAngle);

            lnWhich++;

            // The radius doubles as the idle/pointed flag: idle inputs emit a random spread scaled
            // by 50, pointed ones a wider spread scaled by 250.
            if (lrDistanceFromCenter == 96)
            {
                mGame.mParticleSystem.AddDirectionalExpandingParticle(lSwarmPosition, lSwarmVelocity, mGame.mRenderObjects.mSmallGlow, false, false, 1.95f, 2.0f, new Vector4(lColor, 1), 0f, 2.0f, 1.4f);
                mGame.mParticleSystem.AddDirectionalExpandingParticle(lSwarmPosition, 
                    new Vector3((float)mGame.mRand.NextDouble() - 0.5f, 
                                (float)mGame.mRand.NextDouble() - 0.5f,
                                0) * 50, 
                    mGame.mRenderObjects.mSmallGlow, false, false, 
                    0.155f, 2.0f, new Vector4(lColor, 1), 0f, 2.0f, 0.75f);
            }
            else
            {
                mGame.mParticleSystem.AddDirectionalExpandingParticle(lSwarmPosition, lSwarmVelocity, mGame.mRenderObjects.mSmallGlow, false, false, 1.95f, 1.0f, new Vector4(lColor, 1), 0f, 2.0f, 1.4f);
                Vector3 lRandomOffset = new Vector3((float)mGame.mRand.NextDouble() - 0.5f,
                                (float)mGame.mRand.NextDouble() - 0.5f,
                                0);
                lRandomOffset *= 250;

                mGame.mParticleSystem.AddDirectionalExpandingParticle(lSwarmPosition, lRandomOffset, mGame.mRenderObjects.mSmallGlow, false, false,
                    0.855f, 0.5f, new Vector4(lColor, 1), 0f, 2.0f, 0.75f);
            }
        }

        /// <summary>
        /// Atan of Y/X covers only the right half-plane, so adding pi for negative X gives angles
        /// from about -pi/2 to 3pi/2: (1,1) gives pi/4 and (-1,0) gives pi. With X zero the result
        /// is pi/2 for positive Y and 3pi/2 otherwise, including the zero vector of an untouched
        /// stick.
        /// </summary>
        public float VectorToAngle(Vector2 lVector)
        {
            float lrAngle = 0;

            if (lVector.X != 0)
            {
                lrAngle = (float)Math.Atan(lVector.Y / lVector.X);

                if (lVector.X < 0)
                {
                    lrAngle += (float)Math.PI;
                }
            }
            else
            {
                if (lVector.Y > 0)
                {
                    lrAngle = (float)Math.PI / 2.0f;
                }
                else
                {
                    lrAngle = 3 * (float)Math.PI / 2.0f;
                }
            }
            return lrAngle;
        }

        /// <summary>
        /// Maps an angle to a colour wheel with three sine waves a third of a turn apart, each
        /// shifted from [-1,1] into [0,1] and floored at 0.05 so no channel is fully off; X, Y, Z
        /// become red, green, blue in Color. For pi/2 (stick up) red and green get sin(-pi/6) and
        /// sin(7pi/6), both 0.25, and blue gets 1.
        /// </summary>
        public Vector3 GetColorFromInput(float lrInput)
        {
            float lrDelta = (float)Math.PI * 2 / 3;

            lrInput -= lrDelta;
            Vector3 lColor;

            lColor = new Vector3();

            lColor.X = (float)Math.Sin(lrInput);

            lrInput += lrDelta;
            lColor.Z = (float)Math.Sin(lrInput);

            lrInput += lrDelta;
            lColor.Y = (float)Math.Sin(lrInput);

            lColor.X += 1.0f;
            lColor.X = lColor.X * 0.5f;

            lColor.Y += 1.0f;
            lColor.Y = lColor.Y * 0.5f;

            lColor.Z += 1.0f;
            lColor.Z = lColor.Z * 0.5f;

            if (lColor.X < 0.05f)
            {
                lColor.X = 0.05f;
            }

            if (lColor.Y < 0.05f)
            {
                lColor.Y = 0.05f;
            }

            if (lColor.Z < 0.05f)
            {
                lColor.Z = 0.05f;
            }

            return lColor;
        }

        public void Update(float timeStep)
        {
            if (mActive)
            {
                // A zero step becomes a 60th of a second so the countdown still advances.
                if (timeStep == 0)
                {
                    timeStep = 1 / 60.0f;
                }

                mActiveTimer += timeStep;

                if (!mQuitting && !mQuittingBack)
                {
                    // A disconnected pad keeps its last stick values but is marked unconnected,
                    // which is what SwarmSelectComplete checks.
                    for (int i = 0; i < 4; i++)
                    {
                        PlayerIndex lPlayerIndex = (PlayerIndex)i;
                        if (GamePad.GetState(lPlayerIndex).IsConnected)
                        {
                            mSwarmChoices[i].leftAnalog.X = mGame.mInputController.getAnalogValue(XNAInputController.XNAInputData.InputDataAnalogInputs.LeftThumbstickX, i);
                            mSwarmChoices[i].leftAnalog.Y = mGame.mInputController.getAnalogValue(XNAInputController.XNAInputData.InputDataAnalogInputs.LeftThumbstickY, i);

                            mSwarmChoices[i].rightAnalog.X = mGame.mInputController.getAnalogValue(XNAInputController.XNAInputData.InputDataAnalogInputs.INPUT_RIGHTX, i);
                            mSwarmChoices[i].rightAnalog.Y = mGame.mInputController.getAnalogValue(XNAInputController.XNAInputData.InputDataAnalogInputs.RightStickY, i);

                            mSwarmChoices[i].connected = true;
                        }
                        else
                        {
                            mSwarmChoices[i].connected = false;
                        }
                    }

                    // On timeout the particles are scattered and a fade is started with
                    // SwarmSelectComplete as its callback; mQuitting stops polling while the fade
                    // runs, and the return skips the Back check this frame.
                    if (mActiveTimer > mTimeOutTime)
                    {
                        if (!mQuitting)
                        {
                            MoveParticles();
                        }

                        mQuitting = true;
                        mGame.mFadeToBlackMenu.FadeToBlack(1.0f, new Game1.VoidCallback(SwarmSelectComplete));

                        mGame.mRenderObjects.mSelectPressed.Play(1.0f);

                        return;
                    }

                    // Back is read only from the mActivePlayerIndex pad and fades out to
                    // QuitSwarmSelect instead of starting a game.
                    if (mGame.mInputController.wasButtonPressed(XNACommon.XNAInputController.XNAInputData.InputDataButtons.Back, mGame.mActivePlayerIndex))
                    {
                        if (!mQuittingBack)
                        {
                            MoveParticles();
                        }

                        mQuittingBack = true;
                        mGame.mFadeToBlackMenu.FadeToBlack(1.0f, new Game1.VoidCallback(mGame.QuitSwarmSelect));
                        mGame.mRenderObjects.mBackPressed.Play(1.0f);
                    }
                }
            }
        }

        /// <summary>
        /// Switches on gravity for every particle currently in the system, each with a random
        /// direction whose components are integers from -500 to 499.
        /// </summary>
        public void MoveParticles()
        {
            for (int i = 0; i < mGame.mParticleSystem.maParticle.Count();i++)
            {
                Vector2 lMove =Vector2.Zero;
                lMove.X = mGame.mRand.Next(-500, 500);
                lMove.Y = mGame.mRand.Next(-500, 500);


                mGame.mParticleSystem.maParticle[i].mGravityDir = new Vector3(lMove, 0);
                mGame.mParticleSystem.maParticle[i].mbGravity = true;
            }
        }

        /// <summary>
        /// Runs when the timeout fade ends. If no pad was connected at the last poll it leaves the
        /// screen. Otherwise a connected pad in slot k makes players 2k and 2k+1 human, driven by
        /// that pad's left and right stick: a lone pad in slot 2 controls players 4 and 5, and slot
        /// 3 needs mPlayers to hold eight entries.
        /// </summary>
        public void SwarmSelectComplete()
        {
            Disable();

            bool lbHuman = false;

            foreach (var lSwarmChoice in mSwarmChoices)
            {
                if (lSwarmChoice.connected)
                {
                    lbHuman = true;
                }
            }

            if (!lbHuman)
            {
                mGame.QuitSwarmSelect();
                return;
            }

            // got this far, we can set up players
            foreach (Player player in mGame.mPlayers)
            {
                // Clear every player first so the slots of unconnected pads stay non-human.
                player.mHuman = false;
            }

            int lnWhichAnalogPair = 0;

            int i = 0;

            foreach (var lSwarmChoice in mSwarmChoices)
            {
                if (lSwarmChoice.connected)
                {
                    i = lnWhichAnalogPair * 2;
                    mGame.mPlayers[i].mHuman = true;
                    mGame.mPlayers[i + 1].mHuman = true;

                    // Colours come from the stick angles at the last poll; a stick left centred
                    // maps to 3pi/2, giving 0.75, 0.75, 0.05.
                    float lrAngleLeft = VectorToAngle(lSwarmChoice.leftAnalog);
                    float lrAngleRight = VectorToAngle(lSwarmChoice.rightAnalog);

                    Vector3 lLeftColor = GetColorFromInput(lrAngleLeft);
                    Vector3 lRightColor = GetColorFromInput(lrAngleRight);

                    mGame.mPlayers[i].mColor = new Color(lLeftColor);
                    mGame.mPlayers[i + 1].mColor = new Color(lRightColor);

                    mGame.mPlayers[i].mPlayerIndex = lnWhichAnalogPair;
                    mGame.mPlayers[i].mUseLeftAnalog = true;
                    mGame.mPlayers[i + 1].mPlayerIndex = lnWhichAnalogPair;
                    mGame.mPlayers[i + 1].mUseLeftAnalog = false;

                    mGame.mPlayers[i].mPadIndex = lnWhichAnalogPair;
                    mGame.mPlayers[i + 1].mPadIndex = lnWhichAnalogPair;
                }

                lnWhichAnalogPair++;
            }

            
            mGame.StartGame();
        }


        #region UI

        /// <summary>
        /// Resets the countdown and exit flags only when inactive, so repeated calls leave a
        /// running countdown alone.
        /// </summary>
        public void Activate()
        {
            if (!mActive)
            {
                mActive = true;
                mQuitting = false;
                mQuittingBack = false;
                mActiveTimer = 0;
            }
        }

        /// <summary>
        /// Fades text in over mTextFadeInTime: 0.4 elapsed gives 0.5, and anything past 0.8 stays
        /// at 1.
        /// </summary>
        public float getAlphaFraction()
        {
            float loutput = mActiveTimer / mTextFadeInTime;

            if (loutput > 1.0f)
            {
                loutput = 1.0f;
            }

            return loutput;
        }

        #endregion
    }
}
