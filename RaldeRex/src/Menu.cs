/*
 * Runs one on-screen menu: it holds a list of items, moves a selection through them from one
 * gamepad's input, and slides the menu and black overlay bars in and out over mActivationTime
 * seconds. Update advances the shared timers (fade, mTimeActive, mTimeInactive) and handles input,
 * and Draw turns those timers into alpha values and bar positions. Items come in through the add
 * methods, and each add lays out every item again, either in a column or in a row that is kept
 * centred on the selection. A separate full-screen fade to or from black uses its own timer and
 * can fire one callback when the screen is fully dark.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using XNACommon;

namespace RaldeRex
{
    public class Menu
    {
        private Game1 mGame;
        /// <summary>
        /// Set through enable(); while false, Update only counts mTimeInactive and returns before
        /// reading any input.
        /// </summary>
        public bool mEnabled;
        public bool mDrawOverlayBars = true;
        private string mMenuTitle;
        private Vector2 mTitlePosition;
        /// <summary>
        /// While true, Update scrolls mCurrentTipXCoord left and DrawOverlayBars adds a
        /// half-transparent strip (alpha 127) above the bottom bar.
        /// </summary>
        public bool mGameTipActive = true;
        private List<MenuItem> maMenuItems;
        /// <summary>
        /// Index into maMenuItems; it may step one past either end during input handling and is
        /// wrapped or clamped later in the same Update.
        /// </summary>
        private int mSelectedItemIndex;
        /// <summary>
        /// Column layout: pixels between rows. Row layout: pixels per two characters of an item's
        /// title (see updateItemPositions).
        /// </summary>
        public int mItemSpacing;
        private bool mHorizontalSelect;
        public bool mForceOverlayBars;

        /// <summary>
        /// mFadeToBlackTimer runs from 0 up to mFadeToBlackDuration while fading to black and from
        /// the duration down to 0 while fading from black, so timer over duration gives the
        /// darkness that Draw uses.
        /// </summary>
        public bool mFadingToBlack;
        public bool mFadingFromBlack;
        public float mFadeToBlackTimer;
        public float mFadeToBlackDuration;
        public Game1.VoidCallback mCallbackOnceFaded;

        /// <summary>
        /// Read only by updateItemPositions, so a change takes effect when the next item is added.
        /// </summary>
        public int mYOffset;

        /// <summary>
        /// X of the scrolling game tip; it is reset to 50 px past the right edge of the back buffer
        /// and moved left in Update while mGameTipActive is set.
        /// </summary>
        public int mCurrentTipXCoord;

        /// <summary>
        /// Seconds since enable(true); zeroed there and increased at the end of each enabled
        /// Update.
        /// </summary>
        public float mTimeActive;
        /// <summary>
        /// Seconds the slide-in and slide-out take in Draw.
        /// </summary>
        public float mActivationTime = 0.3f;
        /// <summary>
        /// Seconds since the menu was last enabled-and-updated; it stops growing once it reaches
        /// 10, and the constructor starts it at 10 so a new menu is not drawn until it is enabled.
        /// </summary>
        public float mTimeInactive;

        /// <summary>
        /// Gates the navigation sound, the logo particle burst and the wind effect.
        /// </summary>
        public bool mPlaySFX;

        /// <summary>
        /// Seconds since the last up or down move in the column layout; compared with
        /// mParticleWindTime to trigger the wind.
        /// </summary>
        private float mParticleTimeInactive;
        private float mParticleWindTime = 1.5f;
        private bool mWindActivated = true;

        /// <summary>
        /// Held at 0 while disabled and reset by each navigation press.
        /// </summary>
        public float mTimeSinceLastButtonPress;

        /// <summary>
        /// Dims the whole screen with black up to alpha 150, scaled by activeFraction.
        /// </summary>
        public bool mfadeScreenWhenActive;

        /// <summary>
        /// Applied only in the column layout.
        /// </summary>
        public int mMenuXOffset;
        public int mMenuYOffset;
        /// <summary>
        /// Only this pad drives the menu; it is cast to int for the input controller.
        /// </summary>
        public PlayerIndex mActivePadIndex;
        /// <summary>
        /// Invoked on both SELECT and Back while the menu is enabled.
        /// </summary>
        public Game1.VoidCallback mBackPressedCallback;
        /// <summary>
        /// When false, SELECT and Start no longer close the menu from inside Update.
        /// </summary>
        public bool mBackValid = true;
   

        /// <summary>
        /// Sets a spacing of 70 px for a column and 50 px for a row. mWindActivated is set false
        /// here, overriding its initializer, and mParticleTimeInactive is set to 9999. With
        /// mPlaySFX set, the first enabled column frame without navigation therefore already
        /// applies wind to existing particles.
        /// </summary>
        public Menu(Game1 game, string title, bool horizontalSelect)
        {
            mGame = game;
            mHorizontalSelect = horizontalSelect;
            mSelectedItemIndex = 0;
            if (!horizontalSelect)
            {
                mItemSpacing = 70;
            }
            else
            {
                mItemSpacing = 50;
            }
            mMenuTitle = title;
            mTimeInactive = 10;
            maMenuItems = new List<MenuItem>();
            mParticleTimeInactive = 9999f;
            mWindActivated = false;
        }

        /// <summary>
        /// Reads the graphics manager's back-buffer width, so it must run after that is set; it
        /// parks the tip 50 px past the right edge.
        /// </summary>
        public void LoadContent()
        {
            mCurrentTipXCoord = mGame.mGraphics.PreferredBackBufferWidth + 50;
        }

        /// <summary>
        /// Only a change from disabled to enabled resets the selection to the first item, zeroes
        /// mTimeActive so the slide-in restarts, and tells each item whether it is selected.
        /// Disabling, or enabling twice, only stores the flag.
        /// </summary>
        public void enable(bool enable)
        {
            if (mEnabled != enable)
            {
                if (enable)
                {
                    mSelectedItemIndex = 0;
                    int selectNum = 0;
                    mTimeActive = 0;
                    foreach (MenuItem item in maMenuItems)
                    {
                        item.resetScaleTime(selectNum == mSelectedItemIndex);
                        selectNum++;
                    }
                }
            }
            mEnabled = enable;
        }

        /// <summary>
        /// firstItem is true only for the first item added. Every add re-runs the layout, so
        /// earlier items move as the count grows.
        /// </summary>
        public void addSimpleMenuItem(string itemTitle, Color selectColor)
        {
            bool firstItem = maMenuItems.Count() == 0;
            MenuItem newMenuItem = new MenuItem(this, mGame, itemTitle, firstItem, true, selectColor);
            maMenuItems.Add(newMenuItem);
            updateItemPositions();
        }

        /// <summary>
        /// Same as addSimpleMenuItem, but builds an on/off item and passes null for its extra
        /// argument.
        /// </summary>
        public void addOnOffMenuItem(string itemTitle, Color selectColor)
        {
            bool firstItem = maMenuItems.Count() == 0;
            MenuItem newMenuItem = new MenuOnOffSelectItem(this, mGame, itemTitle, firstItem, null, true,  selectColor);
            maMenuItems.Add(newMenuItem);
            updateItemPositions();
        }

        /// <summary>
        /// Ignored while a fade to black is running or waiting, so its callback is never
        /// replaced. Requested during a fade-in, it starts once the fade-in has finished; the
        /// timer is rescaled to the new duration so the darkness does not jump.
        /// </summary>
        public void FadeToBlack(float duration, Game1.VoidCallback callbackOnceFaded)
        {
            if (!mFadingToBlack)
            {
                if (mFadingFromBlack)
                    mFadeToBlackTimer *= duration / mFadeToBlackDuration;
                mFadingToBlack = true;
                mFadeToBlackDuration = duration;
                mCallbackOnceFaded = callbackOnceFaded;
            }
        }

        /// <summary>
        /// Starts fully dark, with the timer equal to the duration. It cancels a running fade to
        /// black without calling that fade's callback.
        /// </summary>
        public void FadeFromBlack(float duration)
        {
            mFadeToBlackDuration = duration;
            mFadeToBlackTimer = duration;
            mFadingToBlack = false;
            mFadingFromBlack = true;
        }

        /// <summary>
        /// Each particle picks a random logo point together with the colour at the same index,
        /// which makes the two lists parallel. It then gets a random speed and a lifetime that
        /// shortens with speed.
        /// </summary>
        public void AddLogoParticles(int numParticles)
        {
            for (int num = 0; num < numParticles; num++)
            {
                int particlePosIndex = mGame.mRand.Next(0, mGame.mValidLogoParticlePositions.Count);
                int playerIndex = mGame.mRand.Next(0, mGame.mPlayers.Count);

                // vecLength lies in [0.1, 1.1). Raising it to the fifth power keeps most speeds
                // small: 0.5 gives about 0.03 and 1.1 gives about 1.61.
                float vecLength = (float)mGame.mRand.NextDouble() + 0.1f;
                float vecLength2 = vecLength * vecLength;
                float vecLength4 = vecLength2 * vecLength2;
                float vecLength5 = vecLength4 * vecLength;
                // Each component is drawn from -50 to 49 before scaling.
                Vector3 particleSpeedVector = new Vector3((float)mGame.mRand.Next(-50, 50), (float)mGame.mRand.Next(-50, 50), 0)*vecLength5;
                Vector4 particleColor = new Vector4(mGame.mValidLogoParticleColors[particlePosIndex], 1f);
                // Faster particles live shorter: speed 0 gives 5 s and speed 62 gives 1 s.
                // Anything faster is held at 1 s by the check below.
                float particleSeconds = 5.0f - particleSpeedVector.Length()/15.5f;
                if (particleSeconds < 1)
                {
                    particleSeconds = 1;
                }
                // Staggers lifetimes by loop order after the clamp: particle 300 loses 1 s and
                // particle 639 about 2.13 s.
                particleSeconds -= (float)num/300.0f;

                // The logo point is scaled by two and offset by (130, 120).
                mGame.mParticleSystem.AddDirectionalExpandingParticle(new Vector3(130f, 120, 0) + mGame.mValidLogoParticlePositions[particlePosIndex] * 2.0f, particleSpeedVector, mGame.mRenderObjects.mSmallGlow, false, false, 0.55f, particleSeconds, particleColor, -4.0f, 256, 0.5f);
            }
        }

        /// <summary>
        /// Per call, the fade timer is advanced first. Then, only if enabled, come navigation, the
        /// back callback, tip scroll, close on SELECT/Start, wrap or clamp of the selection, item
        /// updates, row centring, and finally the activity timers.
        /// </summary>
        public void Update(float timeStep)
        {
            // Fading from black takes priority, so a fade-to-black requested during a fade-in
            // waits until the fade-in has finished.
            if (mFadingFromBlack)
            {
                mFadeToBlackTimer -= timeStep;
                if (mFadeToBlackTimer < 0)
                {
                    mFadeToBlackTimer = 0;
                    mFadingFromBlack = false;

                }
            }
            else if (mFadingToBlack)
            {
                mFadeToBlackTimer += timeStep;
                if (mFadeToBlackTimer > mFadeToBlackDuration)
                {
                    // Reaching full dark switches straight to fading back in over the same
                    // duration, so every completed fade to black is followed by a fade-in. The
                    // callback runs once and is then cleared.
                    mFadeToBlackTimer = mFadeToBlackDuration;
                    mFadingToBlack = false;
                    mFadingFromBlack = true;
                    if (mCallbackOnceFaded != null)
                    {
                        mCallbackOnceFaded();
                        mCallbackOnceFaded = null;
                    }
                }
            }
            if (!mEnabled)
            {
                // mTimeInactive stops growing once it reaches 10; Draw stops drawing the menu
                // after it passes 3.
                if (mTimeInactive < 10)
                {
                    mTimeInactive += timeStep;
                }
                mTimeSinceLastButtonPress = 0;
                return;
            }
            mTimeSinceLastButtonPress += timeStep;

            // The row layout reads only D-pad left and right, with no sound or particles.
            if (mHorizontalSelect)
            {
                if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPadRight, (int)mActivePadIndex))
                {
                    mTimeSinceLastButtonPress = 0;
                    mSelectedItemIndex++;
                }
                else if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPadLeft, (int)mActivePadIndex))
                {
                    mTimeSinceLastButtonPress = 0;
                    mSelectedItemIndex--;
                }
            }
            else
            {
                // Column layout: D-pad down, or the left stick queried with -0.2, moves down a
                // row. D-pad up, or the stick queried with 0.2, moves up.
                if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPadDown, (int)mActivePadIndex) ||
                    mGame.mInputController.wasAnalogInputPressed(XNAInputController.XNAInputData.InputDataAnalogInputs.LeftThumbstickY, (int)mActivePadIndex, -0.2f))
                {
                    if (mPlaySFX)
                    {
                        // Only menus with more than three items burst 640 logo particles and
                        // re-arm the wind; smaller menus just play the sound.
                        if (maMenuItems.Count() > 3)
                        {
                            mParticleTimeInactive = 0.0f;
                            AddLogoParticles(640);
                            mWindActivated = false;
                        }
                        mGame.mRenderObjects.mMenuSelectVariety.Play(1.0f);
                    }
                    mTimeSinceLastButtonPress = 0;
                    mSelectedItemIndex++;
                }
                else if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPadUp, (int)mActivePadIndex) ||
                         mGame.mInputController.wasAnalogInputPressed(XNAInputController.XNAInputData.InputDataAnalogInputs.LeftThumbstickY, (int)mActivePadIndex, 0.2f))
                {
                    if (mPlaySFX)
                    {
                        if (maMenuItems.Count() > 3)
                        {
                            mParticleTimeInactive = 0.0f;
                            AddLogoParticles(640);
                            mWindActivated = false;
                        }
                        mGame.mRenderObjects.mMenuSelectVariety.Play(1.0f);
                    }
                    mTimeSinceLastButtonPress = 0;
                    mSelectedItemIndex--;
                }
                else
                {
                    // No navigation this frame: the idle time is counted, and once it passes
                    // mParticleWindTime (1.5 s) a wind is applied to every live particle.
                    mParticleTimeInactive += timeStep;
                    if (mPlaySFX && mParticleTimeInactive > mParticleWindTime && !mWindActivated)
                    {
                        for (int i = 0; i < mGame.mParticleSystem.maParticle.Count(); i++)
                        {
                            Vector2 direction = new Vector2(mGame.mRand.Next(-100, 100), mGame.mRand.Next(-100, 100));
                            // The wind depends on each particle's position: X is cos(posY/25)*50,
                            // and Y is cos(posX/25)*10 plus jitter in [-10, 9]. This gives a wavy
                            // field instead of one shared direction.
                            direction.X = (float)Math.Cos(mGame.mParticleSystem.maParticle[i].mPos.Y / 25f) * 50f;
                            direction.Y = (float)Math.Cos(mGame.mParticleSystem.maParticle[i].mPos.X / 25f) * 10f;
                            direction.Y += mGame.mRand.Next(-10, 10);
                            mGame.mParticleSystem.maParticle[i].mGravityDir = new Vector3(direction, 0f);
                            mGame.mParticleSystem.maParticle[i].mbGravity = true;
                        }
                        mWindActivated = true; //only wind up the particles once while in the menu.
                    }
                }
            }

            // SELECT and Back both run the back callback. When mBackValid is set and mTimeActive
            // is above zero, SELECT also closes the menu further down in the same call.
            if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.SELECT, (int)mActivePadIndex))
            {
                if (mBackPressedCallback != null)
                {
                    mBackPressedCallback();
                }
            }
            if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.Back, (int)mActivePadIndex))
            {
                if (mBackPressedCallback != null)
                {
                    mBackPressedCallback();
                }
            }
            if (mGameTipActive)
            {
                // The per-frame int cast truncates. At a 1/60 s step, 150*(1/60) = 2.5 moves the
                // tip 2 px, so it travels about 120 px per second.
                mCurrentTipXCoord -= (int)(150.0f*timeStep);
            }
            else
            {
                mCurrentTipXCoord = mGame.mGraphics.PreferredBackBufferWidth + 50;
            }
            // mTimeActive is still 0 on the first Update after enable(true), so a SELECT or Start
            // press in that frame cannot close the menu. Closing returns before the selection and
            // items are updated.
            if (mTimeActive > 0)
            {
                if (mBackValid && mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.SELECT, (int)mActivePadIndex))
                {
                    enable(false);
                    return;
                }
                if (mBackValid && mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.Start, (int)mActivePadIndex))
                {
                    enable(false);
                    return;
                }
            }
            // Columns wrap around and rows stop at the ends. With 4 items, index 4 becomes 0 in a
            // column or 3 in a row, and -1 becomes 3 in a column or 0 in a row.
            if (mSelectedItemIndex >= maMenuItems.Count())
            {
                if (mHorizontalSelect)
                {
                    mSelectedItemIndex = maMenuItems.Count()-1;
                }
                else
                {
                    mSelectedItemIndex = 0;
                }
            }
            if (mSelectedItemIndex < 0)
            {
                if (mHorizontalSelect)
                {
                    mSelectedItemIndex = 0;
                }
                else
                {
                    mSelectedItemIndex = maMenuItems.Count()-1;
                }
            }
            int selectNum = 0;
            foreach (MenuItem item in maMenuItems)
            {
                // Each item learns whether it is the selection this frame.
                item.Update(timeStep, selectNum == mSelectedItemIndex);
                selectNum++;
            }

            //component that horizontally moves the front center item to the middle
            if (mHorizontalSelect)
            {
                float posOffset = 0;
                // Slides the whole row at up to 1500 px/s until the selected item's X equals half
                // the back-buffer width. The last step is clamped so it does not overshoot; at a
                // 1/60 s step the slide moves 25 px per frame.
                if (maMenuItems[mSelectedItemIndex].mPosition.X < mGame.mGraphics.PreferredBackBufferWidth / 2)
                {
                    posOffset = 1500*timeStep;
                    if (maMenuItems[mSelectedItemIndex].mPosition.X + posOffset > mGame.mGraphics.PreferredBackBufferWidth / 2)
                    {
                        posOffset = mGame.mGraphics.PreferredBackBufferWidth / 2 - maMenuItems[mSelectedItemIndex].mPosition.X;
                    }
                }
                else if (maMenuItems[mSelectedItemIndex].mPosition.X > mGame.mGraphics.PreferredBackBufferWidth / 2)
                {
                    posOffset = -1500*timeStep;
                    if (maMenuItems[mSelectedItemIndex].mPosition.X + posOffset < mGame.mGraphics.PreferredBackBufferWidth / 2)
                    {
                        posOffset = mGame.mGraphics.PreferredBackBufferWidth / 2 - maMenuItems[mSelectedItemIndex].mPosition.X;
                    }
                }
                foreach (MenuItem item in maMenuItems)
                {
                    item.mPosition.X += posOffset;
                }
            }
            // Zero inactivity makes Draw take activeFraction from mTimeActive.
            mTimeInactive = 0;
            mTimeActive += timeStep;
        }

        /// <summary>
        /// The menu itself is drawn only while it has been inactive for at most 3 s. The forced
        /// bars and the fade overlay are drawn independently of that, and each part begins and ends
        /// its own sprite batch.
        /// </summary>
        public void Draw()
        {
            if (mTimeInactive <= 3.0f)
            {
                mGame.mSpriteBatch.Begin();
                
                // activeFraction rises from 0 to 1 over mActivationTime after enabling and falls
                // back after disabling. With 0.3 s, 0.15 s active gives 0.5, and 0.06 s inactive
                // gives 0.8.
                float activeFraction = mTimeActive/mActivationTime;
                if (mTimeInactive > 0)
                {
                    activeFraction = 1.0f - (mTimeInactive/mActivationTime);
                }
                if (activeFraction >= 1f)
                {
                    activeFraction = 1f;
                }
                // Once the slide-out has finished, the tip is parked off screen again.
                if (activeFraction < 0)
                {
                    mCurrentTipXCoord = mGame.mGraphics.PreferredBackBufferWidth + 50;
                    activeFraction = 0;
                }
                if (mfadeScreenWhenActive)
                {
                    Color fadeCol = Color.Black;
                    // Reaches alpha 150 at full activity; at an activeFraction of 0.5 it is 75.
                    fadeCol.A = (byte)(150*activeFraction);
                    Rectangle fadeRect = new Rectangle(0, 0, mGame.mGraphics.PreferredBackBufferWidth, mGame.mGraphics.PreferredBackBufferWidth);
                    mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mPixelTexture, fadeRect, fadeCol);
                }
                Color col2 = Color.Red;
                col2.A = (byte)(255*activeFraction);   
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mTitlePosition, mMenuTitle, col2, 2.0f, true);
                foreach (MenuItem item in maMenuItems)
                {
                    item.Draw(activeFraction);
                }
                if (mDrawOverlayBars)
                {
                    DrawOverlayBars(activeFraction);
                }

                // Only a three-item menu in tournament mode shows the restart cost, faded in by
                // the second item's font scale. A scale of 1 gives 0 and 1.7 gives full strength;
                // 1.35 gives alpha 127 once the menu is fully active.
                if (maMenuItems.Count() == 3 && mGame.mCurrentGameMode == Game1.GameMode.Tournament)
                {
                    float restartStringFraction = (maMenuItems[1].mFontScale - 1.0f) / 0.7f;
                    string restartCostString = "Restarting costs 1 tournament point";
                    Color textCol = Color.White;
                    textCol.A = (byte)(255 * restartStringFraction * activeFraction);
                    mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, new Vector2(mGame.mWindowWidth/2, 200 + mGame.mWindowHeight/2), restartCostString, textCol, 1.0f, true);
                }
                mGame.mSpriteBatch.End();
            }
            // Draws the bars fully in place even while the menu itself is hidden.
            if (mForceOverlayBars)
            {
                mGame.mSpriteBatch.Begin();
                DrawOverlayBars(1.0f);
                mGame.mSpriteBatch.End();
            }

            if (mFadingFromBlack || mFadingToBlack)
            {
                mGame.mSpriteBatch.Begin();
                Color fadeCol = Color.Black;
                // Darkness is timer over duration: fading from black with a 2 s duration and 0.5 s
                // left gives alpha 63.
                fadeCol.A = (byte)(255f*(mFadeToBlackTimer/mFadeToBlackDuration));
                Rectangle fadeRect = new Rectangle(0, 0, mGame.mGraphics.PreferredBackBufferWidth, mGame.mGraphics.PreferredBackBufferWidth);
                mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mPixelTexture, fadeRect, fadeCol);
                mGame.mSpriteBatch.End();
            }
        }

        /// <summary>
        /// Slides a black bar down from the top and another up from the bottom as activeFraction
        /// goes from 0 to 1. With a back buffer 720 px tall, the top bar is 170 px and moves from y
        /// -170 to 0, and the bottom bar is 80 px and moves from y 720 to 640.
        /// </summary>
        private void DrawOverlayBars(float activeFraction)
        {
            int bitHeightTop = 50 + mGame.mGraphics.PreferredBackBufferHeight/6;
            int bitHeightBottom = mGame.mGraphics.PreferredBackBufferHeight/9;
            Rectangle topRect = new Rectangle(0, -bitHeightTop + (int)((float)bitHeightTop * activeFraction), mGame.mGraphics.PreferredBackBufferWidth, bitHeightTop) ;
            mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mPixelTexture, topRect, Color.Black);

            if (mGameTipActive)
            {
                Color dimCol = Color.Black;
                dimCol.A = 127;
                // The tip strip is as tall as the top bar minus the bottom bar (90 px at a height
                // of 720). At full activity it sits directly above the bottom bar, from y 550 to
                // 640.
                Rectangle dimRect = new Rectangle(0, bitHeightTop - (int)((float)bitHeightTop*activeFraction) + mGame.mGraphics.PreferredBackBufferHeight - bitHeightTop, mGame.mGraphics.PreferredBackBufferWidth, bitHeightTop - bitHeightBottom);
                mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mPixelTexture, dimRect, dimCol);
            }
            Rectangle botRect = new Rectangle(0, bitHeightBottom- (int)((float)bitHeightBottom * activeFraction) + mGame.mGraphics.PreferredBackBufferHeight - bitHeightBottom,  mGame.mGraphics.PreferredBackBufferWidth, bitHeightBottom);
            mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mPixelTexture, botRect, Color.Black);
        }

        /// <summary>
        /// Recomputes every item's position from scratch, which is why it runs after each add. It
        /// reads mYOffset and, in the column layout, mMenuXOffset and mMenuYOffset at that moment.
        /// </summary>
        private void updateItemPositions()
        {
            if (!mHorizontalSelect)
            {
                int itemX = mGame.mGraphics.PreferredBackBufferWidth/2;
                // Integer division puts the first row count/2 rows above centre. With 3 items, 70
                // px spacing, a 720 px tall buffer and zero offsets, the rows land at 290, 360 and
                // 430 and the title at 220.
                int itemY = mYOffset + (mGame.mGraphics.PreferredBackBufferHeight/2) - (maMenuItems.Count/2*mItemSpacing);

                itemX += mMenuXOffset;
                itemY += mMenuYOffset;

                mTitlePosition = new Vector2(itemX, itemY - 70);
                foreach (MenuItem item in maMenuItems)
                {
                    item.setPosition(new Vector2(itemX, itemY));
                    itemY += mItemSpacing;
                }
            }
            else
            {
                // The row starts count/2 spacings left of centre and sits one sixth of the height
                // above the bottom edge; the title uses that start point.
                int itemX = mGame.mGraphics.PreferredBackBufferWidth/2 - (maMenuItems.Count/2*mItemSpacing);
                int itemY = mYOffset + mGame.mGraphics.PreferredBackBufferHeight - mGame.mGraphics.PreferredBackBufferHeight/6;

                mTitlePosition = new Vector2(itemX, itemY - 70);

                foreach (MenuItem item in maMenuItems)
                {
                    // Each item is centred in a span of two half-title widths. A 3-letter title
                    // gets 3/2*50 = 50 px before and after it, and a 1-letter title gets 0.
                    itemX += item.mTitle.Length / 2 * mItemSpacing;
                    item.setPosition(new Vector2(itemX, itemY));
                    itemX += item.mTitle.Length/2*mItemSpacing;
                }
            }
        }

        /// <summary>
        /// Button that runs StartSingleRace with its own sound. It fades before the callback and
        /// disables this menu when selected.
        /// </summary>
        public void addSingleRaceCallbackButton(string itemTitle)
        {
            bool firstButton = maMenuItems.Count() == 0;
            MenuButton newMenuItem = new MenuButton(this, mGame, itemTitle, firstButton, mGame.StartSingleRace, mGame.mRenderObjects.mSFXBeginSingleRace, false, Color.Yellow );
            newMenuItem.mFadeBeforeCallback = true;
            newMenuItem.mDisableParentMenuOnSelect = true;
            maMenuItems.Add(newMenuItem);
            updateItemPositions();
        }

        /// <summary>
        /// Disables this menu when selected but leaves mFadeBeforeCallback as MenuButton sets it.
        /// </summary>
        public void addTutorial(string itemTitle)
        {
            bool firstButton = maMenuItems.Count() == 0;
            MenuButton newMenuItem = new MenuButton(this, mGame, itemTitle, firstButton, mGame.StartTutorial, mGame.mRenderObjects.mSFXTutorial, false, new Color(1f, 0.1f, 0.2f, 1f));
            newMenuItem.mDisableParentMenuOnSelect = true;

            maMenuItems.Add(newMenuItem);
            updateItemPositions();
        }

        /// <summary>
        /// Like addTutorial, but calls StartCredits.
        /// </summary>
        public void addCredits(string itemTitle)
        {
            bool firstButton = maMenuItems.Count() == 0;
            MenuButton newMenuItem = new MenuButton(this, mGame, itemTitle, firstButton, mGame.StartCredits, mGame.mRenderObjects.mSFXCredits, false, Color.Purple);
            newMenuItem.mDisableParentMenuOnSelect = true;
            maMenuItems.Add(newMenuItem);
            updateItemPositions();
        }

        /// <summary>
        /// Same flags as the single-race button, but calls StartTournament.
        /// </summary>
        public void addTournamentCallbackButton(string itemTitle)
        {
            bool firstButton = maMenuItems.Count() == 0;
            MenuButton newMenuItem = new MenuButton(this, mGame, itemTitle, firstButton, mGame.StartTournament, mGame.mRenderObjects.mSFXBeginTourney, false, Color.OrangeRed );
            newMenuItem.mFadeBeforeCallback = true;
            newMenuItem.mDisableParentMenuOnSelect = true;
            maMenuItems.Add(newMenuItem);
            updateItemPositions();
        }

        /// <summary>
        /// Same flags as the single-race button, but calls ViewHighscores.
        /// </summary>
        public void addViewHighscoresCallbackButton(string itemTitle)
        {
            bool firstButton = maMenuItems.Count() == 0;
            MenuButton newMenuItem = new MenuButton(this, mGame, itemTitle, firstButton, mGame.ViewHighscores, mGame.mRenderObjects.mSFXLeaderBoards, false, Color.Indigo);
            newMenuItem.mFadeBeforeCallback = true;
            newMenuItem.mDisableParentMenuOnSelect = true;
            maMenuItems.Add(newMenuItem);
            updateItemPositions();
        }

        /// <summary>
        /// Both flags are explicitly false, so selecting it neither fades nor disables this menu.
        /// </summary>
        public void addPurchaseGameCallbackButton(string itemTitle)
        {
            bool firstButton = maMenuItems.Count() == 0;
            MenuButton newMenuItem = new MenuButton(this, mGame, itemTitle, firstButton, mGame.PurchaseGame, mGame.mRenderObjects.mSFXPurchase, false, Color.Cyan);
            newMenuItem.mFadeBeforeCallback = false;
            newMenuItem.mDisableParentMenuOnSelect = false;
            maMenuItems.Add(newMenuItem);
            updateItemPositions();
        }

        /// <summary>
        /// Sets only the fade flag; mDisableParentMenuOnSelect keeps MenuButton's own value.
        /// </summary>
        public void addQuitGameCallbackButton(string itemTitle)
        {
            bool firstButton = maMenuItems.Count() == 0;
            MenuButton newMenuItem = new MenuButton(this, mGame, itemTitle, firstButton, mGame.QuitGame, mGame.mRenderObjects.mSFXGoodbye, false, Color.White);
            newMenuItem.mFadeBeforeCallback = true;

            maMenuItems.Add(newMenuItem);
            updateItemPositions();
        }

        /// <summary>
        /// Shares mSelectPressed and the true argument with the restart and quit-race buttons. It
        /// disables this menu without fading.
        /// </summary>
        public void addUnpauseGameCallbackButton(string itemTitle)
        {
            bool firstButton = maMenuItems.Count() == 0;
            MenuButton newMenuItem = new MenuButton(this, mGame, itemTitle, firstButton, mGame.UnpauseGame, mGame.mRenderObjects.mSelectPressed, true, Color.Green );
            newMenuItem.mFadeBeforeCallback = false;
            newMenuItem.mDisableParentMenuOnSelect = true;
            maMenuItems.Add(newMenuItem);
            updateItemPositions();
        }

        /// <summary>
        /// Calls RestartRaceAndDeductPoints; Draw's restart-cost line assumes this is the second of
        /// three items.
        /// </summary>
        public void addRestartRaceCallbackButton(string itemTitle)
        {
            bool firstButton = maMenuItems.Count() == 0;
            MenuButton newMenuItem = new MenuButton(this, mGame, itemTitle, firstButton, mGame.RestartRaceAndDeductPoints, mGame.mRenderObjects.mSelectPressed, true, Color.Yellow);
            newMenuItem.mFadeBeforeCallback = true;
            newMenuItem.mDisableParentMenuOnSelect = true;
            maMenuItems.Add(newMenuItem);
            updateItemPositions();
        }

        /// <summary>
        /// Like the restart button, but calls QuitRace.
        /// </summary>
        public void addQuitRaceCallbackButton(string itemTitle)
        {
            bool firstButton = maMenuItems.Count() == 0;
            MenuButton newMenuItem = new MenuButton(this, mGame, itemTitle, firstButton, mGame.QuitRace, mGame.mRenderObjects.mSelectPressed, true, Color.Red);
            newMenuItem.mFadeBeforeCallback = true;
            newMenuItem.mDisableParentMenuOnSelect = true;
            maMenuItems.Add(newMenuItem);
            updateItemPositions();
        }

        /// <summary>
        /// Calls StartSwarmMode with fade and menu disabling.
        /// </summary>
        public void addSwarmModeCallbackButton(string itemTitle)
        {
            bool firstButton = maMenuItems.Count() == 0;
            MenuButton newMenuItem = new MenuButton(this, mGame, itemTitle, firstButton, mGame.StartSwarmMode, mGame.mRenderObjects.mSFXBeginSwarm, false, new Color(0.1f, 0.2f, 1.0f, 1.0f));
            newMenuItem.mFadeBeforeCallback = true;
            newMenuItem.mDisableParentMenuOnSelect = true;

            maMenuItems.Add(newMenuItem);
            updateItemPositions();
        }

        /// <summary>
        /// Calls StartFormationMode with fade and menu disabling.
        /// </summary>
        public void addFormationModeCallbackButton(string itemTitle)
        {
            bool firstButton = maMenuItems.Count() == 0;
            MenuButton newMenuItem = new MenuButton(this, mGame, itemTitle, firstButton, mGame.StartFormationMode, mGame.mRenderObjects.mSFXBeginFreeStyle, false, Color.Green);
            newMenuItem.mFadeBeforeCallback = true;
            newMenuItem.mDisableParentMenuOnSelect = true;
            maMenuItems.Add(newMenuItem);
            updateItemPositions();
        }

    }
}
