/*
 * Shows a results screen after a race and a scrollable leaderboard for the current track, then
 * slides it away when the player leaves. Activate picks a starting view from the screen mode,
 * copies the player's race time and position, and reads the world record, personal best and
 * leaderboard rows from the game's high score store. Update reacts to pad input each frame and
 * moves the horizontal slide between the two views. While quitting it also moves the vertical
 * slide, and when that ends it hands control to the next screen. Draw renders everything from the
 * cached values and scroll offsets, so Activate must run first; throughout, the track's board
 * index is the tournament index times four plus the race number.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using XNACommon;
namespace RaldeRex
{
    /// <summary>
    /// Takes the game object in its constructor and reaches all input, sounds, fonts, players and
    /// high scores through it; state lives in fields that Activate and Disable reset rather than in
    /// new instances.
    /// </summary>
    public class HighscoreTable
    {
        /// <summary>
        /// Which view is shown; Qutting drives the exit slide and ends in Disable.
        /// </summary>
        private enum CurrentState
        {
            ViewingRaceResults,
            ViewingLeaderboard,
            Qutting
        }

        /// <summary>
        /// Chosen by the caller of Activate. PostRace switches views with B and leaves with Start,
        /// MainMenu opens on the leaderboard and leaves with Back, and Multiplayer draws only the
        /// fading background and starts leaving on its first update.
        /// </summary>
        public enum ScreenMode
        {
            PostRace,
            MainMenu,
            Multiplayer
        }
        
        private Game1 mGame;

        /// <summary>
        /// Public, so other code can read or set it; Activate does nothing while it is true.
        /// </summary>
        public bool mActive;
        /// <summary>
        /// Seconds since Activate; both fade-ins are measured against it.
        /// </summary>
        private float mActiveTimer;
        private float mTextFadeInTime = 0.8f;
        /// <summary>
        /// Set to 3 seconds for PostRace and Multiplayer and to 0 for MainMenu, where the
        /// background is at full strength at once.
        /// </summary>
        private float mBackgroundFadeInTime;

        /// <summary>
        /// 0 centres the race results and mMaxXScrollValue centres the leaderboard; Draw offsets
        /// the two views by this value in opposite directions.
        /// </summary>
        private float mCurrentXScrollValue;
        /// <summary>
        /// Grows negative while quitting. Headings and the top three move by plus this value, while
        /// rows, results and buttons move by minus it, so the layout splits apart vertically.
        /// </summary>
        private float mCurrentYScrollValue;

        /// <summary>
        /// Times here are whole milliseconds, the unit getTimeString expects.
        /// </summary>
        private int mWorldRecordTime;
        private int mPersonalBestTime;
        private float mRaceTime;
        /// <summary>
        /// Zero-based, so 0 is first place.
        /// </summary>
        private int mRacePosition;

        /// <summary>
        /// Rows 0 to 2 of the board, drawn apart in podium colours.
        /// </summary>
        private List<XNACommon.HighScore> mLeaderboardTopThree;
        /// <summary>
        /// Up to mNumVisibleLeaderboardEntries rows, starting at mCurrentScoreIndex.
        /// </summary>
        private List<XNACommon.HighScore> mLeaderboardViewing;
        /// <summary>
        /// Board index of the first scrollable row; kept at 3 or more so the list never repeats the
        /// top three.
        /// </summary>
        int mCurrentScoreIndex = 3;

        private bool mShowUpArrow;
        private bool mShowDownArrow;

        CurrentState mCurrentState;
        ScreenMode mScreenMode;
        /// <summary>
        /// Kept so the PostRace button label in Draw stays the same while the screen slides out.
        /// </summary>
        CurrentState mStateBeforeQuit;

		/// <summary>
		/// When on, rows come from a fixed board slot and scores print as plain numbers instead of
		/// times.
		/// </summary>
		private bool mDebugTimePlayedMode;

        int mMaxBackgroundAlpha = 255;

        /// <summary>
        /// At 1500 per second a full switch between views takes 1000 / 1500, about 0.67 seconds.
        /// </summary>
        float mMaxXScrollValue = 1000f;
        float mXScrollSpeed = 1500f;
        int mNumVisibleLeaderboardEntries = 4;

        /// <summary>
        /// Quitting ends once the vertical offset passes -800; at 1000 per second that takes just
        /// over 0.8 seconds.
        /// </summary>
        float mMaxYScrollValue = 800f;
        float mYScrollSpeed = 1000f;

        /// <summary>
        /// Only stores the game and creates empty lists; nothing is read until Activate.
        /// </summary>
        public HighscoreTable(Game1 game)
        {
            mGame = game;

            mLeaderboardTopThree = new List<XNACommon.HighScore>();
            mLeaderboardViewing = new List<XNACommon.HighScore>();
        }

        public bool isActive()
        {
            return mActive;
        }

        public void Activate(ScreenMode mode)
        {
            // A repeated call while already active is ignored, so the timer, score index and
            // cached rows keep their values.
            if (!mActive)
            {
                mActive = true;
				mDebugTimePlayedMode = false;
                mActiveTimer = 0;

                mScreenMode = mode;
                // Each opening shows the list from its start, just after the top three.
                mCurrentScoreIndex = 3;
                // The main menu starts already scrolled to the leaderboard with no slide-in. Its
                // background fade time of 0 makes getAlphaFraction return 1 for any positive
                // timer.
                if (mScreenMode == ScreenMode.MainMenu)
                {
                    mCurrentState = CurrentState.ViewingLeaderboard;
                    mCurrentXScrollValue = mMaxXScrollValue;
                    mBackgroundFadeInTime = 0f;
                }
                else
                {
                    // Other modes start on the race results. The horizontal offset is left where
                    // it was, which the constructor and Disable both leave at 0.
                    mCurrentState = CurrentState.ViewingRaceResults;
                    mBackgroundFadeInTime = 3f;
                }

                // Cleared first so the fallbacks in GetRaceInformation start from zero before it
                // fills these from the first player and the high score store.
                mWorldRecordTime = 0;
                mPersonalBestTime = 0;
                mRaceTime = 0;
                mRacePosition = 0;
                GetRaceInformation();

                // Reads rows using the mCurrentScoreIndex and mDebugTimePlayedMode values set
                // above.
                getLeaderboardInformation();
            }
        }

        /// <summary>
        /// Hides the screen, clears the game's race-started flag, and resets scroll and state so
        /// the next Activate starts on the race results.
        /// </summary>
        public void Disable()
        {
            mCurrentYScrollValue = mMaxYScrollValue;
            mActive = false;
            mActiveTimer = 0;

            mGame.mRaceStarted = false;
            mCurrentXScrollValue = 0;
            mCurrentYScrollValue = 0;
            mCurrentState = CurrentState.ViewingRaceResults;
        }

        /// <summary>
        /// Handles input for the current mode, then advances the slide animations. When a quit
        /// slide completes, it saves scores and activates the next screen; it does nothing while
        /// inactive.
        /// </summary>
        public void Update(float timeStep)
        {
            if (mActive)
            {
                mActiveTimer += timeStep;

				// Only three fixed gamertags can toggle the time-played view with X, which reloads
				// the cached rows.
				if (mGame.mActiveGamerName == "DevTesterOne" || mGame.mActiveGamerName == "DevTesterTwo" || 
					mGame.mActiveGamerName == "DevTesterThree")
                {
					if (mGame.mInputController.wasButtonPressed (XNAInputController.XNAInputData.InputDataButtons.X, mGame.mActivePlayerIndex))
                    {
						mDebugTimePlayedMode = !mDebugTimePlayedMode;
						getLeaderboardInformation();
                    }
                }

				// Only PostRace can switch views. B plays the back sound, reloads the rows and
				// flips between results and leaderboard, and the horizontal slide below animates
				// the change.
				if (mScreenMode == ScreenMode.PostRace)
                {
					if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.B, mGame.mActivePlayerIndex))
                    {
						mGame.mRenderObjects.mBackPressed.Play(1f);
						getLeaderboardInformation();
						
                        if (mCurrentState == CurrentState.ViewingRaceResults)
                        {
                            mCurrentState = CurrentState.ViewingLeaderboard;
                        }
                        else if (mCurrentState == CurrentState.ViewingLeaderboard)
                        {
                            mCurrentState = CurrentState.ViewingRaceResults;
                        }
                    }
                }

                // Leaving happens on Back in the main menu, on Start in PostRace, and in
                // Multiplayer on every update without input. Each path saves the current view in
                // mStateBeforeQuit before entering Qutting.
                if (mScreenMode == ScreenMode.MainMenu)
                {
					if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.Back, mGame.mActivePlayerIndex))
                    {
                        mStateBeforeQuit = mCurrentState;
                        mCurrentState = CurrentState.Qutting;
                        mGame.mRenderObjects.mBackPressed.Play(1f);
                    }
                }
                else if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.Start,
					mGame.mActivePlayerIndex) || mScreenMode == ScreenMode.Multiplayer)
                {
                    mStateBeforeQuit = mCurrentState;
                    mCurrentState = CurrentState.Qutting;
                    if (mScreenMode != ScreenMode.Multiplayer)
                    {
                        mGame.mRenderObjects.mSelectPressed.Play(1f);
                    }
                }
                
                // Scrolls one row per press. Down is allowed only while a row remains past the
                // visible four: with 10 scores and index 6, the check 6 + 4 < 10 fails, so ranks 7
                // to 10 are the last shown. Up stops at index 3, and thumbstick thresholds of -0.2
                // and 0.2 count as presses.
                if (mCurrentState == CurrentState.ViewingLeaderboard)
                {
					if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPadDown, mGame.mActivePlayerIndex)
						|| mGame.mInputController.wasAnalogInputPressed(XNAInputController.XNAInputData.InputDataAnalogInputs.LeftThumbstickY, mGame.mActivePlayerIndex, -0.2f))
                    {
                        if (mCurrentScoreIndex + mNumVisibleLeaderboardEntries < mGame.mHighScores.getNumHighScores(mGame.mTournamentIndex * 4 + mGame.mTournamentRaceNumber))
                        {
                            mCurrentScoreIndex++;
                            getLeaderboardInformation();
                        }
                    }
					else if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.DPadUp, mGame.mActivePlayerIndex) 
						|| mGame.mInputController.wasAnalogInputPressed(XNAInputController.XNAInputData.InputDataAnalogInputs.LeftThumbstickY, mGame.mActivePlayerIndex, 0.2f))
                    {
                        if (mCurrentScoreIndex > 3)
                        {
                            mCurrentScoreIndex--;
                            getLeaderboardInformation();
                        }
                    }
                }



                // Slides toward the current view at mXScrollSpeed, clamped to the range 0 to
                // mMaxXScrollValue so a large time step cannot overshoot.
                if (mCurrentState == CurrentState.ViewingLeaderboard)
                {
                    if (mCurrentXScrollValue < mMaxXScrollValue)
                    {
                        mCurrentXScrollValue += mXScrollSpeed * timeStep;
                        if (mCurrentXScrollValue > mMaxXScrollValue) {
                            mCurrentXScrollValue = mMaxXScrollValue;
                        }
                    }
                }
                if (mCurrentState == CurrentState.ViewingRaceResults)
                {
                    if (mCurrentXScrollValue > 0)
                    {
                        mCurrentXScrollValue -= mXScrollSpeed * timeStep;
                        if (mCurrentXScrollValue < 0) {
                            mCurrentXScrollValue = 0;
                        }
                    }
                }

                // The offset moves down from 0. The exit completes only when it is below
                // -mMaxYScrollValue and the background has fully faded in, so in PostRace the
                // screen cannot close sooner than 3 seconds after Activate.
                if (mCurrentState == CurrentState.Qutting)
                {
                    if (mCurrentYScrollValue < mMaxYScrollValue) {

                        mCurrentYScrollValue -= mYScrollSpeed * timeStep;
                        if (mCurrentYScrollValue < -mMaxYScrollValue && getAlphaFraction(false) == 1f)
                        {
                            // Disable runs first so this screen is inactive before the next one
                            // activates; requestSave then stores the scores.
                            Disable();
                            mGame.mHighScores.requestSave();
                            // Multiplayer and tournament post-race both go to the standings. The
                            // last race (number mNumTournamentRaces - 1, for example 3 of 4) shows
                            // the final standings, and any other race shows the current ones.
                            if (mScreenMode == ScreenMode.Multiplayer)
                            {
                                if (mGame.mTournamentRaceNumber == mGame.mNumTournamentRaces - 1)
                                {
                                    mGame.mTournamentPositions.Activate(TournamentPositions.ScreenMode.FinalStandings);
                                }
                                else
                                {
                                    mGame.mTournamentPositions.Activate(TournamentPositions.ScreenMode.CurrentStandings);
                                }
                            }
                            else if (mGame.mCurrentGameMode == Game1.GameMode.Tournament && mScreenMode == ScreenMode.PostRace)
                            {
                                if (mGame.mTournamentRaceNumber == mGame.mNumTournamentRaces - 1)
                                {
                                    mGame.mTournamentPositions.Activate(TournamentPositions.ScreenMode.FinalStandings);
                                }
                                else
                                {
                                    mGame.mTournamentPositions.Activate(TournamentPositions.ScreenMode.CurrentStandings);
                                }
                            }
                            else if (mGame.mCurrentGameMode == Game1.GameMode.ViewingLeaderboards)
                            {
                                // Browsing leaderboards returns to level selection.
                                mGame.mLevelSelect.Activate();
                            }
                            else
                            {
                                // Any other case returns to the main menu: both particle systems
                                // are rebuilt with the window's aspect ratio and reset, and the
                                // next race is set to one human player.
                                mGame.mParticleSystem.Init((float)mGame.mWindowWidth / mGame.mWindowHeight, mGame.Content, mGame.mSpriteBatch, 8192);
                                mGame.mOSDParticleSystem.reset();
                                mGame.mParticleSystem.reset();
                                mGame.mMenu.enable(true);
                                mGame.mNumHumanPlayersThisRace = 1;
                            }
                        }
                    }      
                }
            }
        }

        /// <summary>
        /// Reads the first player's final time and position, then the track's world record from row
        /// 0 and the signed-in gamer's own row, found by gamertag. If the store, a gamer or a row
        /// is missing, the matching time falls back to this race's time, so with an empty board
        /// both show the race time and Draw labels the run a world record.
        /// </summary>
        public void GetRaceInformation()
        {
            XNACommon.HighScore GlobalHighScore = null;
            XNACommon.HighScore PersonalBestHighScore = null;
            mRaceTime = mGame.mPlayers[0].mFinalRaceTime;
            mRacePosition = mGame.mPlayers[0].mFinalRacePosition;

            if (mGame.mHighScores != null)
            {
                // Falls back to the first signed-in gamer when the active player index matches
                // none. The loop sets 0 after each miss and stops on a match; with no gamer
                // signed in it stays -1 and no record is read.
                int gamerindex = -1;
                for (int i = 0; i < Gamer.SignedInGamers.Count; ++i)
                {
                	if ((int)Gamer.SignedInGamers[i].PlayerIndex == mGame.mActivePlayerIndex)
                    {
                        gamerindex = i;
                        break;
                    }
                    gamerindex = 0;
                }
                if (gamerindex >= 0 && Gamer.SignedInGamers[gamerindex] != null)
                {
					// GetGlobalPosition gives the gamer's row on this board; a negative result
					// means they have none.
					int currentPlayerGlobalLeaderboardIndex = mGame.mHighScores.GetGlobalPosition(Gamer.SignedInGamers[gamerindex].Gamertag, 
						(mGame.mTournamentIndex * 4) + mGame.mTournamentRaceNumber);
                    
					GlobalHighScore = mGame.mHighScores.getHighScore(0, (mGame.mTournamentIndex * 4) + mGame.mTournamentRaceNumber);
                    if (currentPlayerGlobalLeaderboardIndex >= 0)
                    {
						PersonalBestHighScore = mGame.mHighScores.getHighScore(currentPlayerGlobalLeaderboardIndex, 
							(mGame.mTournamentIndex * 4) + mGame.mTournamentRaceNumber);
                    }

                    if (GlobalHighScore != null)
                    {
                        mWorldRecordTime = GlobalHighScore.Score;
                    }

                    if (PersonalBestHighScore != null)
                    {
                        mPersonalBestTime = PersonalBestHighScore.Score;
                    }
                }                
            }

            // The fallback truncates the float race time to whole milliseconds.
            if (GlobalHighScore == null)
            {
                mWorldRecordTime = (int)mRaceTime;
            }
            if (PersonalBestHighScore == null)
            {
                mPersonalBestTime = (int)mRaceTime;
            }
        }

        /// <summary>
        /// Rebuilds both cached lists from scratch: up to three rows from index 0, and up to
        /// mNumVisibleLeaderboardEntries rows from mCurrentScoreIndex. It runs on activation and
        /// after every scroll, view switch or mode toggle, so Draw never queries the store for
        /// rows.
        /// </summary>
        private void getLeaderboardInformation()
        {
            mLeaderboardTopThree.Clear();
            mLeaderboardViewing.Clear();

            int activeTournamentRaceIndex = mGame.mTournamentRaceNumber;
            int activeTournamentIndex = mGame.mTournamentIndex;

			// Replaces the track's indices with a fixed board so the same loops list that board
			// instead.
			if (mDebugTimePlayedMode)
			{
				activeTournamentRaceIndex = 19;
				activeTournamentIndex = 0;
			}

			for (int i = 0; i < mGame.mHighScores.getNumHighScores((activeTournamentIndex * 4) + activeTournamentRaceIndex); ++i)
            {
                if (i >= 3) break;

				XNACommon.HighScore highScore = mGame.mHighScores.getHighScore(i, (activeTournamentIndex * 4) + activeTournamentRaceIndex);
                mLeaderboardTopThree.Add(highScore);
            }

			// dispIndex counts the rows added and i the board row. For example, with index 5 and 7
			// scores, only rows 5 and 6 are added.
			for (int dispIndex = 0, i = mCurrentScoreIndex; i < mGame.mHighScores.getNumHighScores((activeTournamentIndex * 4) + activeTournamentRaceIndex); ++dispIndex, ++i)
            {
                if (dispIndex >= mNumVisibleLeaderboardEntries) break;

				XNACommon.HighScore highScore = mGame.mHighScores.getHighScore(i, (activeTournamentIndex * 4) + activeTournamentRaceIndex);
                mLeaderboardViewing.Add(highScore);
            }
        }

        /// <summary>
        /// Renders each frame from cached fields. Positions combine fixed screen coordinates with
        /// the two scroll offsets, so no layout state is kept.
        /// </summary>
        public void Draw(float timeStep)
        {
            if (!mActive)
            {
                return;
            }

            mGame.mSpriteBatch.Begin();

            Color backgroundColor = Color.Black;
            // The background alpha follows its own fade time; text below uses the 0.8 second fade.
            backgroundColor.A = (byte)(mMaxBackgroundAlpha * getAlphaFraction(false));


            mGame.mSpriteBatch.Draw(
                mGame.mRenderObjects.mPixelTexture,
                new Rectangle(0, 0, mGame.mWindowWidth, mGame.mWindowHeight),
                new Rectangle(0, 0, 1, 1),
                backgroundColor,
                0, new Vector2(0, 0), SpriteEffects.None, 0);

            // Multiplayer shows only the darkening background, and End must still run before
            // returning.
            if (mScreenMode == ScreenMode.Multiplayer)
            {
                mGame.mSpriteBatch.End();
                return;
            }

            Color textColor = Color.White;
            textColor.A = (byte)(255f * getAlphaFraction(true));
            
            if (mGame.mHighScores != null)
            {
                // Rank labels are 1-based: mCurrentScoreIndex plus the row plus one, so the first
                // visible row at index 3 reads 4.
                int index = 0;
                foreach (XNACommon.HighScore highScore in mLeaderboardViewing)
                {
                    mGame.DrawStringWithShadow(
                        mGame.mRenderObjects.mFont,
                        new Vector2((float)mGame.mWindowWidth / 2 + mMaxXScrollValue - mCurrentXScrollValue - 250, 390 + 50 * index - mCurrentYScrollValue), 
                        (mCurrentScoreIndex + 1 + index).ToString(), textColor, 0.8f, false);

                    mGame.DrawStringWithShadow(
                        mGame.mRenderObjects.mFont,
                        new Vector2((float)mGame.mWindowWidth / 2 + mMaxXScrollValue - mCurrentXScrollValue - 200, 390 + 50 * index - mCurrentYScrollValue),
                        highScore.Name, textColor, 0.8f, false);

                    if (!mDebugTimePlayedMode)
                    {
                        mGame.DrawStringWithShadow(
                            mGame.mRenderObjects.mFont,
                            new Vector2((float)mGame.mWindowWidth / 2 + mMaxXScrollValue - mCurrentXScrollValue + 100, 390 + 50 * index - mCurrentYScrollValue),
                            getTimeString(highScore.Score), textColor, 0.8f, false);
                    }
                    else
                    {
                        mGame.DrawStringWithShadow(
                            mGame.mRenderObjects.mFont,
                            new Vector2((float)mGame.mWindowWidth / 2 + mMaxXScrollValue - mCurrentXScrollValue + 100, 390 + 50 * index - mCurrentYScrollValue),
                            highScore.Score.ToString(), textColor, 0.8f, false);
                    }

                    ++index;
                }


                index = 0;
                // Podium colours go gold, gray, then chocolate by position, each taking the text's
                // fade alpha.
                foreach (XNACommon.HighScore highScore in mLeaderboardTopThree)
                {
                    Color color = Color.Gold;
                    if (index == 1) color = Color.Gray;
                    if (index == 2) color = Color.Chocolate;
                    color.A = textColor.A;

                    // A null row is skipped but still advances index, leaving its slot empty.
                    if (highScore != null)
                    {
                        if (!mDebugTimePlayedMode)
                        {
                            mGame.DrawStringWithShadow(
                            mGame.mRenderObjects.mFont,
                            new Vector2((float)mGame.mWindowWidth / 2 - mMaxXScrollValue + mCurrentXScrollValue, 200 + 60 * index + mCurrentYScrollValue),
                            highScore.Name + " " + getTimeString(highScore.Score), color, 1f, true);
                        }
                        else
                        {
                            mGame.DrawStringWithShadow(
                            mGame.mRenderObjects.mFont,
                            new Vector2((float)mGame.mWindowWidth / 2 - mMaxXScrollValue + mCurrentXScrollValue, 200 + 60 * index + mCurrentYScrollValue),
                            highScore.Name + " " + highScore.Score.ToString(), color, 1f, true);
                        }
                    }

                    ++index;
                }
            }

            mGame.DrawStringWithShadow(
                mGame.mRenderObjects.mFont,
                new Vector2((float)mGame.mWindowWidth / 2 + mCurrentXScrollValue, 100 + mCurrentYScrollValue), "race result", textColor, 1f, true);

            mGame.DrawStringWithShadow(
                mGame.mRenderObjects.mFont,
                new Vector2((float)mGame.mWindowWidth / 2 - mMaxXScrollValue + mCurrentXScrollValue, 100 + mCurrentYScrollValue), "leaderboard", textColor, 1f, true);

            // Looks up the track name by the same board index and draws it at 1.8 scale.
            mGame.DrawStringWithShadow(
                mGame.mRenderObjects.mFont,
                new Vector2((float)mGame.mWindowWidth / 2 + mCurrentXScrollValue, 180 + mCurrentYScrollValue),
                mGame.mRenderObjects.mTrackNames[(mGame.mTournamentIndex * 4) + mGame.mTournamentRaceNumber], textColor, 1.8f, true);

            mGame.DrawStringWithShadow(
                mGame.mRenderObjects.mFont,
                new Vector2((float)mGame.mWindowWidth / 2 + mCurrentXScrollValue, 260 + mCurrentYScrollValue), 
                "world record: " + getTimeString(mWorldRecordTime), textColor, 1, true);

            mGame.DrawStringWithShadow(
                mGame.mRenderObjects.mFont,
                new Vector2((float)mGame.mWindowWidth / 2 + mCurrentXScrollValue, 300 + mCurrentYScrollValue), 
                "personal best: " + getTimeString(mPersonalBestTime), textColor, 1, true);

            // Turns the zero-based position into an ordinal: 0 reads 1st, 1 reads 2nd, 2 reads 3rd
            // and 3 reads 4th.
            string positionString = (mRacePosition + 1).ToString();
            if (mRacePosition == 0)
            {
                positionString += "st";
            }
            else if (mRacePosition == 1)
            {
                positionString += "nd";
            }
            else if (mRacePosition == 2)
            {
                positionString += "rd";
            }
            else
            {
                positionString += "th";
            }

            mGame.DrawStringWithShadow(
                mGame.mRenderObjects.mFont,
                new Vector2((float)mGame.mWindowWidth / 2 - mCurrentXScrollValue, 390 - mCurrentYScrollValue), positionString, textColor, 1, true);

            mGame.DrawStringWithShadow(
                mGame.mRenderObjects.mFont, 
                new Vector2((float)mGame.mWindowWidth / 2 - mCurrentXScrollValue, 450 - mCurrentYScrollValue), 
                "time: " + getTimeString((int)mRaceTime), textColor, 1, true);

            // A time at or under the world record takes the gold label ahead of the personal best
            // check; both comparisons use whole milliseconds.
            Color goldColor = Color.Gold;
            goldColor.A = textColor.A;
            if ((int)mRaceTime <= mWorldRecordTime)
            {
                mGame.DrawStringWithShadow(
                    mGame.mRenderObjects.mFont, 
                    new Vector2((float)mGame.mWindowWidth / 2 - mCurrentXScrollValue, 510 - mCurrentYScrollValue), "World Record", goldColor, 1, true);
            }
            else if ((int)mRaceTime <= mPersonalBestTime)
            {
                mGame.DrawStringWithShadow(
                    mGame.mRenderObjects.mFont, 
                    new Vector2((float)mGame.mWindowWidth / 2 - mCurrentXScrollValue, 510 - mCurrentYScrollValue),
                    "Personal Best", goldColor, 1, true);
            }

            // The A button's size sets the source rectangle used for every button sprite.
            Rectangle buttonSourceRectangle = new Rectangle(0,0,mGame.mRenderObjects.mXboxAButtonTexture.Width, mGame.mRenderObjects.mXboxAButtonTexture.Height);
            // PostRace shows Continue and a label naming the other view; while quitting, the label
            // follows the view saved before quitting.
            if (mScreenMode == ScreenMode.PostRace)
            {
                mGame.mSpriteBatch.Draw(
                    mGame.mRenderObjects.mXboxAButtonTexture,
                    new Vector2((float)mGame.mWindowWidth / 4 + 100 - buttonSourceRectangle.Width/2, 600 - mCurrentYScrollValue), 
                    buttonSourceRectangle,
                    textColor,
                    0, Vector2.Zero,
                    0.5f,
                    SpriteEffects.None, 0);

                mGame.mSpriteBatch.Draw(
                    mGame.mRenderObjects.mXboxYButtonTexture,
                    new Vector2((float)mGame.mWindowWidth / 4 * 2 - buttonSourceRectangle.Width/2, 600 - mCurrentYScrollValue),
                    buttonSourceRectangle,
                    textColor,
                    0, Vector2.Zero,
                    0.5f,
                    SpriteEffects.None, 0);

                mGame.DrawStringWithShadow(
                    mGame.mRenderObjects.mFont, 
                    new Vector2((float)mGame.mWindowWidth / 4 + 115, 600 - mCurrentYScrollValue),
                    "Continue", textColor, 1, false);

                if (mCurrentState == CurrentState.ViewingLeaderboard || (mCurrentState == CurrentState.Qutting && mStateBeforeQuit == CurrentState.ViewingLeaderboard))
                {
                    mGame.DrawStringWithShadow(
                        mGame.mRenderObjects.mFont, 
                        new Vector2((float)mGame.mWindowWidth / 4 * 2 + 15, 600 - mCurrentYScrollValue), 
                        "View Results", textColor, 1, false);
                }
                else if (mCurrentState == CurrentState.ViewingRaceResults || (mCurrentState == CurrentState.Qutting && mStateBeforeQuit == CurrentState.ViewingRaceResults))
                {
                    mGame.DrawStringWithShadow(
                        mGame.mRenderObjects.mFont, 
                        new Vector2((float)mGame.mWindowWidth / 4 * 2 + 15, 600 - mCurrentYScrollValue),
                        "View Leaderboard", textColor, 1, false);
                }
            }
            else
            {
                // The main menu shows a single Back prompt.
                mGame.mSpriteBatch.Draw(
                    mGame.mRenderObjects.mXboxBButtonTexture,
                    new Vector2((float)mGame.mWindowWidth / 2 - buttonSourceRectangle.Width/2, 600 - mCurrentYScrollValue), 
                    buttonSourceRectangle,
                    textColor,
                    0, Vector2.Zero,
                    0.5f,
                    SpriteEffects.None, 0);

                mGame.DrawStringWithShadow(
                    mGame.mRenderObjects.mFont, 
                    new Vector2((float)mGame.mWindowWidth / 2 + 15, 600 - mCurrentYScrollValue), 
                    "Back", textColor, 1, false);
            }

            // The arrows mirror the scroll limits in Update and are drawn in plain white, without
            // the fade.
            if (mCurrentScoreIndex + mNumVisibleLeaderboardEntries < mGame.mHighScores.getNumHighScores(mGame.mTournamentIndex * 4 + mGame.mTournamentRaceNumber))
            {
                mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mLeaderboardArrowTexture,
                    new Vector2(300 + mMaxXScrollValue - mCurrentXScrollValue, 525 - mCurrentYScrollValue), null, Color.White,
                    0, Vector2.Zero, 0.8f, SpriteEffects.FlipVertically, 0);
            }

            if (mCurrentScoreIndex > 3)
            {
                mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mLeaderboardArrowTexture,
                    new Vector2(300 + mMaxXScrollValue - mCurrentXScrollValue, 390 - mCurrentYScrollValue), null, Color.White,
                    0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
            }

            mGame.mSpriteBatch.End();
        }

        /// <summary>
        /// Formats milliseconds as minutes, seconds and hundredths, so 83456 becomes 1''23''45.
        /// Only the minutes component is shown, so a time of 61 minutes reads as 1.
        /// </summary>
        public String getTimeString(int milliseconds)
        {
            TimeSpan ts = TimeSpan.FromMilliseconds((float)milliseconds);
            string timeString = string.Format("{0}''{1:00}''{2:00}", ts.Minutes, ts.Seconds, ts.Milliseconds / 10);

            return timeString;
        }

        /// <summary>
        /// Same format for a float input.
        /// </summary>
        public String getTimeString(float milliseconds)
        {
            TimeSpan ts = TimeSpan.FromMilliseconds(milliseconds);
            string timeString = string.Format("{0}''{1:00}''{2:00}", ts.Minutes, ts.Seconds, ts.Milliseconds / 10);

            return timeString;
        }

        /// <summary>
        /// Same fields separated by hyphens, for example 1-23-45.
        /// </summary>
        public String getOSDTimeString(float milliseconds)
        {
            TimeSpan ts = TimeSpan.FromMilliseconds(milliseconds);
            string timeString = string.Format("{0}-{1:00}-{2:00}", ts.Minutes, ts.Seconds, ts.Milliseconds / 10);

            return timeString;
        }

        /// <summary>
        /// Divides the timer by the text or background fade time and caps the result at 1. For
        /// example, 0.4 seconds into the 0.8 second text fade gives 0.5.
        /// </summary>
        public float getAlphaFraction(bool text)
        {
            float alphaFraction;
            if (text)
            {
                alphaFraction = mActiveTimer / mTextFadeInTime;
            }
            else
            {
                alphaFraction = mActiveTimer / mBackgroundFadeInTime;
            }

            if (alphaFraction > 1f)
            {
                alphaFraction = 1f;
            }

            return alphaFraction;
        }
    }
}
