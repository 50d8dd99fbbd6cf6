/*
 * Menu entries that animate their text scale and tint toward a selected look and react to input
 * from the parent menu's active pad. The caller passes Update a flag saying whether the item is
 * now selected, then calls Draw with a fade alpha. MenuItem compares that flag with mSelected to
 * restart or advance a 0.1 second grow or shrink, and a press of A on a selected item calls
 * onItemPressed, which MenuButton uses to run a callback. MenuHorizontalSelectItem steps an option
 * index with left and right input before the base update runs, and its subclasses turn that index
 * into a number, an on/off flag or a string for display and for the value callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using XNACommon.XNAInputController;
using Microsoft.Xna.Framework.Graphics;

namespace RaldeRex
{
    internal class MenuItem
    {
        public string mTitle;
        protected bool mSelected;
        protected Game1 mGame;
        public float mFontScale;
        /// <summary>
        /// Seconds the scale takes to move between its resting and selected sizes; Update divides
        /// the elapsed time by this to get a 0 to 1 blend.
        /// </summary>
        private float mFontScaleTime = 0.1f;
        /// <summary>
        /// Full selected scale; the unselected scale is 1.0, so Draw maps mFontScale from the range
        /// 1.0 to 1.6 onto a 0 to 1 tint fraction.
        /// </summary>
        private float mMaxFontScale = 1.6f;
        public Vector2 mPosition;
        protected Menu mParentMenu;
        protected bool mCenterText;

        private float mTimeSinceStateChange;
        private int mUpdatesSinceStateChange;
        private Color mSelectColor;

        public MenuItem(Menu parentMenu, Game1 game, string title, bool topItem, bool centerText, Color selectColor) 
        {
            mParentMenu = parentMenu;
            mGame = game;
            mTitle = title;
            mFontScale = 1.0f;
            // Starting the timer at the full transition time means the first Update already lands
            // on the finished size: 1.6 for the top item, 1.0 for the rest.
            resetScaleTime(topItem);
            mCenterText = centerText;
            mSelectColor = selectColor;
        }
        
        /// <summary>
        /// Zeroing the update count also keeps an A press from reaching onItemPressed on the next
        /// Update.
        /// </summary>
        public void resetScaleTime(bool currentlySelected)
        {
            mUpdatesSinceStateChange = 0;
            mTimeSinceStateChange = mFontScaleTime;
            mSelected = currentlySelected;
        }
        
        public void setPosition(Vector2 position)
        {
            mPosition = position;
        }
        
        public virtual void Update(float timeStep, bool selected)
        {
            // A change of selection only restarts the timers and leaves the scale as it was for
            // this update; the blend below starts again from amount 0 on the next one.
            if (selected != mSelected) // state change
            {
                mTimeSinceStateChange = 0;
                mUpdatesSinceStateChange = 0;
            }
            else
            {
                mTimeSinceStateChange += timeStep;
                // Example: 0.05 s after becoming selected, amount is 0.5 and the scale is 1 + 0.6
                // * 0.5 = 1.3; past 0.1 s amount clamps at 1, giving 1.6, or 1.0 when unselected.
                float amount = mTimeSinceStateChange / mFontScaleTime;

                if (amount > 1.0f)
                    amount = 1.0f;

                if (mSelected)
                    mFontScale = 1.0f + (mMaxFontScale - 1.0f) * ( amount);
                else
                    mFontScale = mMaxFontScale - (mMaxFontScale - 1.0f) * (amount);
            }

            mSelected = selected;

            // Needs at least one update since the last selection change, so the update on which
            // the item becomes selected never triggers a press.
            if (mSelected && mUpdatesSinceStateChange > 0 && mGame.mInputController.wasButtonPressed(XNACommon.XNAInputController.XNAInputData.InputDataButtons.A, (int)(mParentMenu.mActivePadIndex)))
                onItemPressed();

            mUpdatesSinceStateChange++;
        }
        
        /// <summary>
        /// Base items do nothing when pressed; subclasses override this to act.
        /// </summary>
        public virtual void onItemPressed()
        {
        }

        public virtual void Draw(float alphaFraction)
        {
            Color col = Color.White;
            // frac is 0 at scale 1.0 and 1 at 1.6, so each channel moves from white toward
            // mSelectColor; with a pure red select colour and frac 0.5, green becomes 255 - 255 *
            // 0.5 = 127.5, stored as 127.
            float frac = (mFontScale - 1) / (mMaxFontScale - 1);

            int rDiff = col.R - mSelectColor.R;
            int gDiff = col.G - mSelectColor.G;
            int bDiff = col.B - mSelectColor.B;

            col.R = (byte)(255 - rDiff * frac);
            col.G = (byte)(255 - gDiff * frac);
            col.B = (byte)(255 - bDiff * frac);
            col.A = (byte)(255 * alphaFraction);

            Vector2 actualPosition = mPosition;
            // Lifts the text as it grows: 18 * 0.6 = 10.8 pixels at full scale.
            actualPosition.Y -= 18 * (mFontScale - 1.0f);

            if (mSelected)
            {
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, actualPosition, mTitle, col, mFontScale, mCenterText);
            
            }
            else
            {
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, actualPosition, mTitle, col, mFontScale, mCenterText); ;
            }
        }
    }

    /// <summary>
    /// Menu entry that runs a callback when pressed.
    /// </summary>
    internal class MenuButton : MenuItem
    {
        private Game1.VoidCallback mCallback;
        private SFXInstance mSelectSFX;
        public bool mFadeBeforeCallback;
        public bool mDisableParentMenuOnSelect;
        
        public MenuButton(Menu parentMenu, Game1 game, string title, bool selected, Game1.VoidCallback callback, SFXInstance selectSFX, bool centerText, Color selectColor) 
            : base(parentMenu, game, title, selected, centerText, selectColor)
        {
            mCallback = callback;
            mSelectSFX = selectSFX;
        }

        /// <summary>
        /// With no callback the press is ignored entirely, sound included. When mFadeBeforeCallback
        /// is set, FadeToBlack receives the callback instead of it running at once.
        /// </summary>
        public override void onItemPressed()
        {
            if (mCallback != null)
            {
                if (mSelectSFX != null)
                    mSelectSFX.Play(1.0f);
                
                if (mDisableParentMenuOnSelect)
                    mParentMenu.mEnabled = false;

                if (mFadeBeforeCallback)
                    mParentMenu.FadeToBlack(1.0f, mCallback);
                else
                    mCallback();
            }
        }
    }

    /// <summary>
    /// Entry whose value is an index from 0 to mNumOptions - 1, changed with the d-pad or the left
    /// thumbstick.
    /// </summary>
    internal class MenuHorizontalSelectItem : MenuItem
    {
        /// <summary>
        /// Set by subclasses as options are added; Update keeps mCurrentOptionIndex inside this
        /// count.
        /// </summary>
        protected int mNumOptions;
        public int mCurrentOptionIndex;
        protected float mTimeSinceHorzontalStateChange;
        protected Game1.SetIntegerValue mIntegerValueCallback;
        /// <summary>
        /// When set, stepping past either end jumps to the other end; otherwise the index stops at
        /// the end.
        /// </summary>
        public bool mWrapValues;
        
        public MenuHorizontalSelectItem(Menu parentMenu, Game1 game, string title, bool selected, Game1.SetIntegerValue callback,bool centerText,Color selectColor)
            : base(parentMenu, game, title, selected, centerText, selectColor)
        {
            mCurrentOptionIndex = 0;
            mTimeSinceHorzontalStateChange = 0;
            mIntegerValueCallback = callback;
        }
        
        public virtual void onItemChange()
        {
        }

        public override void Update(float timeStep, bool selected)
        {
            int prevIndex = mCurrentOptionIndex;

            // Reads mSelected before base.Update refreshes it, so left and right only act on an
            // item that was already selected on the previous update.
            if (mSelected)
            {
                // Left is tested first, so if left and right both register in one update only the
                // decrement happens; the thumbstick thresholds -0.2 and 0.2 are passed to
                // wasAnalogInputPressed.
                if (mGame.mInputController.wasButtonPressed(XNACommon.XNAInputController.XNAInputData.InputDataButtons.DPadLeft, (int)(mParentMenu.mActivePadIndex)) ||
                    mGame.mInputController.wasAnalogInputPressed(XNACommon.XNAInputController.XNAInputData.InputDataAnalogInputs.LeftThumbstickX, (int)(mParentMenu.mActivePadIndex),-0.2f))
                {
                    mCurrentOptionIndex--;
                }
                else if (mGame.mInputController.wasButtonPressed(XNACommon.XNAInputController.XNAInputData.InputDataButtons.DPadRight, (int)(mParentMenu.mActivePadIndex)) ||
                    mGame.mInputController.wasAnalogInputPressed(XNACommon.XNAInputController.XNAInputData.InputDataAnalogInputs.LeftThumbstickX, (int)(mParentMenu.mActivePadIndex), 0.2f))
                {
                    mCurrentOptionIndex++;
                }

                // Example with three options: stepping right from 2 gives 3, which becomes 0 when
                // wrapping or stays 2 when not.
                if (mCurrentOptionIndex >= mNumOptions)
                {
                    if (mWrapValues)
                        mCurrentOptionIndex = 0;
                    else
                        mCurrentOptionIndex = mNumOptions - 1;
                }
                if (mCurrentOptionIndex < 0)
                {
                    if (mWrapValues)
                        mCurrentOptionIndex = mNumOptions - 1;
                    else
                        mCurrentOptionIndex = 0;
                }

                // onItemChange fires only on a real change, so pushing against an end without
                // wrapping calls no callback.
                if (mCurrentOptionIndex != prevIndex)
                {
                    mTimeSinceHorzontalStateChange = 0;
                    onItemChange();
                }
                else
                {
                    mTimeSinceHorzontalStateChange += timeStep;
                }
            }

            // Runs last so the base updates the scale and checks for A with the new selection
            // state.
            base.Update(timeStep, selected);
        }
    }

    /// <summary>
    /// Option list of consecutive integers; the callback receives the chosen integer rather than
    /// its index.
    /// </summary>
    internal class MenuNumberSelectItem : MenuHorizontalSelectItem
    {
        private List<int> mValidChoices;
        
        public MenuNumberSelectItem(Menu parentMenu, Game1 game, string title, bool selected, Game1.SetIntegerValue callback, bool centerText, Color selectColor) 
            : base(parentMenu, game, title, selected, callback, centerText, selectColor)
        {
            mValidChoices = new List<int>();
        }
        
        public void addChoices(int startIndex, int numItems)
        {
            // Example: addChoices(5, 3) appends 5, 6 and 7; a second call appends after them, and
            // mNumOptions counts the whole list.
            for (int i = startIndex; i < startIndex + numItems; ++i)
            {
                mValidChoices.Add(i);
            }

            mNumOptions = mValidChoices.Count();
        }
        
        public override void onItemChange()
        {
            if (mIntegerValueCallback != null)
                mIntegerValueCallback(mValidChoices[mCurrentOptionIndex]);
        }

        /// <summary>
        /// Draws in red when selected instead of the base tint, with the chosen value after the
        /// title.
        /// </summary>
        public override void Draw(float alphaFraction)
        {
            Color col = Color.White;
            if (mSelected)
                col = Color.Red;

            col.A = (byte)(255 * alphaFraction);

            mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mPosition, mTitle + ": " + mValidChoices[mCurrentOptionIndex], col, mFontScale, mCenterText);
        }
    }

    /// <summary>
    /// Two-option toggle where index 0 shows On and 1 shows Off; it starts at Off.
    /// </summary>
    internal class MenuOnOffSelectItem : MenuHorizontalSelectItem
    {
        public MenuOnOffSelectItem(Menu parentMenu, Game1 game, string title, bool selected, Game1.SetIntegerValue callback, bool centerText, Color selectColor) 
            : base(parentMenu, game, title, selected, callback, centerText, selectColor)
        {
            mNumOptions = 2;
            mCurrentOptionIndex = 1;
        }

        public override void Draw(float alphaFraction)
        {
            Color col = Color.White;
            
            if (mSelected)
                col = Color.Red;

            col.A = (byte)(255 * alphaFraction);

            if (mCurrentOptionIndex == 0)
            {
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mPosition, mTitle + ": On", col, mFontScale, mCenterText);
            }
            else 
            {
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mPosition, mTitle + ": Off", col, mFontScale, mCenterText);
            }
        }
        
        public override void onItemChange()
        {
            // Passes the index itself, so the callback receives 0 for On and 1 for Off.
            if (mIntegerValueCallback != null)
                mIntegerValueCallback(mCurrentOptionIndex);
        }
    }

    /// <summary>
    /// Option list of strings; the callback receives the index of the chosen string.
    /// </summary>
    internal class MenuStringSelectItem : MenuHorizontalSelectItem
    {
        private List<string> mStrings;

        public MenuStringSelectItem(Menu parentMenu, Game1 game, string title, bool selected, Game1.SetIntegerValue callback, bool centerText, Color selectColor)
            : base(parentMenu, game, title, selected, callback, centerText, selectColor)
        {
            mCurrentOptionIndex = 0;
            mStrings = new List<string>();
        }
        
        public void addString(string newString)
        {
            mStrings.Add(newString);
            // mNumOptions follows the list, so the bounds Update enforces grow as strings are
            // added.
            mNumOptions = mStrings.Count();
        }

        public override void Draw(float alphaFraction)
        {
            // With no strings there is nothing to index, so nothing is drawn.
            if (mNumOptions == 0)
                return;

            Color col = Color.White;
            if (mSelected)
                col = Color.Red;
            
            col.A = (byte)(255 * alphaFraction);

            if (mCurrentOptionIndex == 0)
            {
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mPosition, mTitle + ": " + mStrings[mCurrentOptionIndex], col, mFontScale, mCenterText);
            }
            else
            {
                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, mPosition, mTitle + ": " + mStrings[mCurrentOptionIndex], col, mFontScale, mCenterText);
            }
        }
        
        public override void onItemChange()
        {
            if (mIntegerValueCallback != null)
                mIntegerValueCallback(mCurrentOptionIndex);
        }
    }
}
