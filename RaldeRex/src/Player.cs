/*
 * Simulates one racing ship that travels rightward along a track between a top and a bottom wall
 * and steers up and down, with speed, tile boosts, wall hits, beat-timed notes, particles and a
 * drawn trail. Update runs UpdateInput, which takes pad input or AI waypoint steering and adjusts
 * the steering value mCurrentXProportion, the speed and the tile boost, and then runs UpdateNotes
 * to queue quantised sounds. UpdatePosition is called separately; it turns speed and steering into
 * movement and records trail corners. The trail, plus an index with one entry per 10 units of X,
 * answers other players' IsOccupyingPosition and GetYPositionAtPoint queries, which drive
 * slipstreaming and auto-correction. DrawAdditive draws the trail and stores the camera position
 * that UpdateNotes later uses for volume.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using System;
using System.Collections.Generic;
using System.Linq;
using XNACommon;
using Goals;

namespace RaldeRex
{
    /// <summary>
    /// Each instance holds its own copy of every field below, so mRecordedInputs, the trail and the
    /// tuning values are per ship. Its only link to other players is mGame.
    /// </summary>
    public class Player
    {
        #region Private Variables
        /// <summary>
        /// Reset restores this to 150. ResetSpeed sets it to 0, and the next clamp through
        /// LimitSpeedX raises it back to mMinSpeed.
        /// </summary>
        private float mCurrentSpeed = 150.0f;

        /// <summary>
        /// Vertical steering value: negative values lower Y (moving up), positive values raise Y
        /// (moving down). UpdateInput clamps it to ±0.5 each step, and UpdatePosition multiplies it
        /// into both the vertical and the forward speed.
        /// </summary>
        private float mCurrentXProportion;
        /// <summary>
        /// UpdatePosition compares against this value so that it also records the frame on which
        /// steering returns to zero, which gives the trail its corner point.
        /// </summary>
        private float mCurrentXProportionLastFrame;
        private float mMaxSpeed = 500.0f;
        private float mMinSpeed = 150.0f;
        private float mAcceleration = 70.0f;
        private float mDecceleration = 25.0f;
        private float mVerticalAcceleration = 3.0f;
        /// <summary>
        /// Speed lost per second while a wall tile slows the player. At 60 steps per second this is
        /// about 8.3 per step.
        /// </summary>
        private float mWallCollisionSlowDown = 500.0f;
        /// <summary>
        /// Largest Y gap at which a horizontal trail segment still counts as occupying a queried
        /// point.
        /// </summary>
        private float mMinYDistanceBetweenPlayers = 8.0f;
        /// <summary>
        /// Scales the steering lookahead in UpdateInput: the probe sits 40 × 2 × steering below the
        /// ship (above it when steering is negative).
        /// </summary>
        private float mWallCollisionCheckDist = 40.0f;
        private float mRivalPlayerCollisionCheckDist = 60.0f;
        private float mAnalogDeadzone = 0.01f;
        private float mWaypointDistanceLeeway = 30.0f;
        /// <summary>
        /// Tile boost gained per second on a speed tile. It is also the boost lost per second while
        /// hitting a wall.
        /// </summary>
        private float mSpeedTileBoost = 2000f;
        private float mMaxTileBoostAmount = 400f;
        private float mSpeedTileBoostLoss = 200f;
        private float mSlipstreamAccelerationBoost = 1.75f;
        private float mPositionBasedAccelerationBoost = 0.05f;
        private float mSlipstreamMaxSpeedBoost = 1.0f;
        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        private int mPositionBasedSpeedBoost = 3;
        /// <summary>
        /// In Swarm races, picks which thumbstick wasUpPressed and wasDownPressed read.
        /// </summary>
        public bool mUseLeftAnalog = true;

        /// <summary>
        /// Set when another player's trail lies 30 units ahead and 10 units above or below. It
        /// brightens the trail and adds the indicator glows in DrawAdditive.
        /// </summary>
        private bool mPlayerSlipStreaming;

        private float mTimeInStraightLine;

        public bool mDebugWaypoints;
        public int mRacePosition;
        public int mCurrentLap;

        public Vector2 mPosition;
        /// <summary>
        /// Trail points in the order they were recorded. The first is the start position, and later
        /// points are added only while steering, so consecutive points with equal Y form horizontal
        /// segments.
        /// </summary>
        private List<Vector2> mPrevPositions;
               
        /// <summary>
        /// Entry k holds the index of the last trail point at the moment mPosition.X first passed
        /// 10 × (k + 1). This lets lookups jump near a given X instead of scanning from the start.
        /// </summary>
        private List<int> mPrevPositionIndexes;
        /// <summary>
        /// X threshold for the last entry added to mPrevPositionIndexes; it advances in steps of
        /// 10.
        /// </summary>
        private int mPositionOfLastIndex;

        /// <summary>
        /// Length of the mRecordedInputs ring. UpdateInput advances the ring index once per step
        /// with a positive time step and wraps it back to 0 here.
        /// </summary>
        private int mRecordedInputBufferSize = 480;

        /// <summary>
        /// Set only by wasAIMovementRequested in Formation races. UpdateNotes reads it to play a
        /// note even when no stick input was counted.
        /// </summary>
        private bool mFormationModeMoveUp;
        private bool mFormationModeMoveDown;

        public bool mHuman;
        #endregion
        #region Private Member Methods
        /// <summary>
        /// Waypoint the AI steers toward. It is dropped once its X falls behind the ship, and a new
        /// one is searched for from mNextWaypointIndex.
        /// </summary>
        private AIController.AIWaypoint mNextWaypoint;
        private AIController.AIWaypoint mPrevWaypoint;
        private int mNextWaypointIndex;
        private float mTileBoostAmount;


        /// <summary>
        /// Latched when LimitProportionX first clamps at +max, so Formation single notes fire once
        /// per reach rather than every frame. Cleared as soon as the steering value is back inside
        /// the range.
        /// </summary>
        private bool mbAtMaxY;
        private bool mbAtMinY;
        public bool mDisqualified;

        /// <summary>
        /// Race time accumulated by Update. wasAIMovementRequested uses it to skip one 1/60 s slot
        /// in every second.
        /// </summary>
        private float mrTime;
        /// <summary>
        /// Counts updates while racing. LimitProportionX uses it modulo 6 to pick a note sample.
        /// </summary>
        private int mnUpdates;
        /// <summary>
        /// When false, wasUpPressed and wasDownPressed return 0, the Start button no longer pauses,
        /// and wasAIMovementRequested steers the ship even if it is human. RaceComplete clears it
        /// for human players in ordinary races, and Update clears it in Attract races.
        /// </summary>
        private bool mHumanControlAllowed;
        #endregion

        public bool mFinishedRace;
        public float mFinalRaceTime;
        public int mFinalRacePosition;

        Game1 mGame;
        public Color mColor;
        public int mPlayerIndex;
        public int mPadIndex;
        public int mTournamentPoints;


        public int mnLineIndex;

        /// <summary>
        /// Written by DrawAdditive and read by UpdateNotes and UpdateInput, so volume and pan use
        /// the camera from the last draw.
        /// </summary>
        private Vector2 mLastCameraPos;

        /// <summary>
        /// Ring of per-step steering records: 1 for up, -1 for down, 0 for none. For humans,
        /// UpdateInput writes 0 at the start of each step and overwrites it when a stick or pad
        /// move is applied.
        /// </summary>
        private int[] mRecordedInputs;
        private int mCurrentRecordedInputIndex;

        /// <summary>
        /// Incremented once per beat on which any note played. Its parity picks between the two
        /// samples of each note pair.
        /// </summary>
        private int mnBeatsOnLoop;
        private int mnBeatsGoingFast;
        private int mnBeatsCrashing;
        private bool mbCrashing;
        private bool mbBoosting;

        /// <summary>
        /// Holds the last beat count that was handled, so a beat that lasts several frames triggers
        /// notes only once.
        /// </summary>
        private int mnLastBeat;

        /// <summary>
        /// StyleSingleNote plays a note from LimitProportionX when steering reaches its limit, and
        /// UpdateNotes returns early. StyleNoteSequence lets UpdateNotes play beat-quantised up,
        /// down and boost notes.
        /// </summary>
        public enum FormationNoteStyle
        {
            StyleSingleNote,
            StyleNoteSequence
        };

        private float mrPanVol;
        private float mrPan;

        public FormationNoteStyle mFormationNoteStyle;

        /// <summary>
        /// Starting Y is 350 + 10 × playerIndex; for example, player 2 starts at (0, 370). The line
        /// index starts equal to the player index, and the trail starts with that one point.
        /// </summary>
        public Player(Game1 game, Color color, int playerIndex, bool human)
        {
            mGame = game;
            mColor = color;

            mPosition = new Vector2(0, 350+10*playerIndex);
            // This capacity is used only for the first race, because Reset replaces the list with
            // one of capacity 10000.
            mPrevPositions = new List<Vector2>(1000000);
            mPrevPositionIndexes = new List<int>(10000);
            mPositionOfLastIndex = 0;

            mPrevPositions.Add(mPosition);

            mPlayerIndex = playerIndex;
            mnLineIndex = playerIndex;
            mDisqualified = false;
            mHumanControlAllowed = true;

            mHuman = human;

            mCurrentLap = 0;

            mRecordedInputs = new int[mRecordedInputBufferSize];

            mnLastBeat = 0;
        }

        /// <summary>
        /// Only the motion values are cleared; the trail, position and waypoints stay as they are.
        /// </summary>
        public void ResetSpeed()
        {
            mCurrentSpeed = 0;
            mCurrentXProportion = 0;
            mTimeInStraightLine = 0;
            mTileBoostAmount = 0;
        }

        /// <summary>
        /// Must run before each race. It moves the ship back to the start line, rebuilds the trail
        /// and its X index, restores speed and waypoint search, and zeroes the recorded input ring.
        /// Tournament points, race position and the beat counters are left unchanged.
        /// </summary>
        public void Reset()
        {
            // Swarm races place ships by line index rather than player index, both using 10 units
            // of spacing from Y = 350.
            mPosition = new Vector2(0, 350+10*mPlayerIndex);
            if (mGame.mCurrentRaceType == Game1.RaceType.Swarm)
            {
                mPosition = new Vector2(0, 350 + 10 * mnLineIndex);
            }
            mPrevPositions.Clear();
            mPrevPositionIndexes.Clear();
            mPositionOfLastIndex = 0;
            // The cleared list is replaced by a new, smaller one; the single start point is then
            // added so that Last() always has an element.
            mPrevPositions = new List<Vector2>(10000);
            mPrevPositions.Add(mPosition);
            mPlayerSlipStreaming = false;
            mCurrentSpeed = 150.0f;
            mNextWaypoint = null;
            mPrevWaypoint = null;
            mHumanControlAllowed = true;

            mNextWaypointIndex = 0;

            mCurrentXProportion = 0;

            mFinalRacePosition = 0;

            mCurrentLap = 0;

            mDisqualified = false;

            mTimeInStraightLine = 0;
            mTileBoostAmount = 0;

            mFinishedRace = false;
            mrTime = 0;

            for (int i=0;i<mRecordedInputBufferSize;i++)
            {
                mRecordedInputs[i] = 0;
            }

            mCurrentRecordedInputIndex = 0;
		}

        /// <summary>
        /// Points accumulate across races through RaceComplete, so this must be called at the start
        /// of each tournament.
        /// </summary>
        public void ResetTournament()
        {
            mTournamentPoints = 0;
        }

        /// <summary>
        /// Records the finishing time in milliseconds and the final position, then awards
        /// tournament points and high-score entries. The mFinishedRace guard makes every later call
        /// do nothing.
        /// </summary>
        public void RaceComplete()
        {
            // only do anything the first time (could be disqualified)
            if (mFinishedRace == false)
            {
                mFinalRaceTime = mGame.mGameTimer * 1000;
                mFinalRacePosition = mRacePosition;
                mFinishedRace = true;

                // Points by position (0 = first): 10, 8, 6, then 5 − (position − 3). So fourth
                // place (3) gets 5, fifth gets 4, eighth gets 1, and the ninth place and below get
                // zero or less.
                if (mGame.mCurrentRaceType != Game1.RaceType.Swarm)
                {
                    if (mRacePosition == 0)
                    {
                        mTournamentPoints += 10;
                    }
                    else if (mRacePosition == 1)
                    {
                        mTournamentPoints += 8;
                    }
                    else if (mRacePosition == 2)
                    {
                        mTournamentPoints += 6;
                    }
                    else
                    {
                        mTournamentPoints += 5 - (mRacePosition - 3);
                    }
                }

                // High scores and best positions are kept only for humans in ordinary races, not
                // in Attract, Swarm or Formation races.
                if ((mHuman == true) && (mGame.mCurrentRaceType != Game1.RaceType.Attract) && (mGame.mCurrentRaceType != Game1.RaceType.Swarm) && (mGame.mCurrentRaceType != Game1.RaceType.Formation))
                {

                    // Matches a signed-in gamer to this ship by comparing the gamer's controller
                    // index with mPadIndex.
                    for (int i = 0; i < Gamer.SignedInGamers.Count; i++ )
                    {
                        if ((int)Gamer.SignedInGamers[i].PlayerIndex == mPadIndex)
                        {
                            SignedInGamer gamertag = Gamer.SignedInGamers[i];
                            if (gamertag != null)
                            {
                                // Race tables are numbered tournamentIndex × 4 + raceNumber; for
                                // example, tournament 2, race 1 uses table 9.
                                mGame.mHighScores.AddHighScore(gamertag.Gamertag, (int)mFinalRaceTime, (mGame.mTournamentIndex * 4) + mGame.mTournamentRaceNumber);
                                mGame.mHighScores.AddHighScore(gamertag.Gamertag, (mGame.mThisPlayTimeMinutes+mGame.mSavedPlayTimeMinutes), Game1.V_PLAY_TIME_TABLE); // top players
                            }
                        }
                    }

                    // Lower positions are better, so a stored entry is replaced only by a strictly
                    // smaller position.
                    if(mFinalRacePosition < mGame.mBestPositionInRace[4 * mGame.mTournamentIndex + mGame.mTournamentRaceNumber])
                    {
                        mGame.mBestPositionInRace[4 * mGame.mTournamentIndex + mGame.mTournamentRaceNumber] = mFinalRacePosition;
                    }

                    
                    // From here on, UpdateInput ignores the pad and wasAIMovementRequested drives
                    // the finished human ship along the waypoints.
                    mHumanControlAllowed = false;
                }
            }
        }

        /// <summary>
        /// Non-human ships in Swarm races are neither updated nor drawn. Input, time and notes run
        /// only once the race no longer needs a start, but the trail's X index is extended on every
        /// call.
        /// </summary>
        public void Update(float timeStep)
        {
            if ((mGame.mCurrentRaceType == Game1.RaceType.Swarm) && (!mHuman))
            {
                return;
            }

            if (!mGame.mRaceStartRequired)
            {
                mnUpdates++;

                // UpdateInput runs before UpdateNotes, so the Formation move flags it sets are
                // seen by the notes in the same frame.
                UpdateInput(timeStep);
                mrTime += timeStep;

                Vector2 lastVec = mPrevPositions.Last();

                UpdateNotes();

                if (mHumanControlAllowed == true)
                {
                    if (mGame.mCurrentRaceType == Game1.RaceType.Attract)
                    {
                        mHumanControlAllowed = false;
                    }
                }
            }

            // A while loop rather than an if, so a large jump in X adds one index entry per 10
            // units crossed. For example, going from X = 5 to X = 37 adds entries for 10, 20 and
            // 30, all pointing at the current last trail point.
            while(mPosition.X > mPositionOfLastIndex + 10)
            {
                mPrevPositionIndexes.Add(mPrevPositions.Count() - 1);
                mPositionOfLastIndex += 10;
            }
        }

        /// <summary>
        /// Plays beat-quantised sounds when this ship starts moving up or down, or while it is on a
        /// speed tile. Volume falls with horizontal distance from the last drawn camera.
        /// </summary>
        private void UpdateNotes()
        {
            if (mDisqualified)
            {
                return;
            }

            // get the volume level value from distance to the camera position
            mrPanVol = 1.0f;
            // AI ships outside Formation races start at half volume.
            if (!mHuman && mGame.mCurrentRaceType != Game1.RaceType.Formation)
            {
                mrPanVol /= 2.0f;
            }
            // Offset from the camera in units of 640. For example, a ship 3840 units right of the
            // camera gives (3840 − 640) / 640 = 5, so an AI ship gets 0.5 − 5/16 = 0.1875 volume.
            mrPan = mPosition.X - mLastCameraPos.X;
            mrPan -= 640.0f;
            mrPan /= 640.0f;
            mrPanVol -= Math.Abs((mrPan) / 16.0f);
            // Ships far enough off screen play nothing. With 16 in the divisor, an AI ship goes
            // silent beyond 8 units of offset and a human ship beyond 16.
            if (mrPanVol < 0)
            {
                return;
            }
            if (mrPanVol > 1)
            {
                mrPanVol = 1;
            }
            if (mHuman)
            {
                mrPanVol = 1;
                mrPan = 0;
            }
            if (mrPan > 0)
            {
                mrPan *= mrPan;
            }
            else
            {
                mrPan *= -mrPan;
            }

            mrPan = 0;

            if (mGame.mCurrentRaceType == Game1.RaceType.Formation)
            {
                if (mFormationNoteStyle == FormationNoteStyle.StyleSingleNote)
                {
                    return;
                }
            }

            int nBeat = mGame.mnBeats;
            // Notes are considered only on every fourth beat.
            if ((nBeat % 4) != 0)
            {
                return;
            }

            if (mnLastBeat == nBeat)
            {
                return;
            }
            mnLastBeat = nBeat;

            bool bPlayNote = false;
            // A stick or pad press counts only outside Formation races or on the active formation
            // line. A Formation move decided by wasAIMovementRequested counts on any line. Up
            // takes priority over down.
            if ((((wasUpPressed() != 0) && ((mGame.mCurrentRaceType != Game1.RaceType.Formation) || (mnLineIndex == mGame.mActiveFormationModeLine))) || (mFormationModeMoveUp)))
            {
                if ((mnBeatsOnLoop % 2) == 0)
                {
                    mGame.RequestQuantisedSound(mGame.mRenderObjects.mSFXPlayerUp[mnLineIndex,0], mrPanVol, 0);
                }
                else
                {
                    mGame.RequestQuantisedSound(mGame.mRenderObjects.mSFXPlayerUp[mnLineIndex, 1], mrPanVol, 0);
                }
                bPlayNote = true;
            }
            else if ((((wasDownPressed() != 0) && ((mGame.mCurrentRaceType != Game1.RaceType.Formation) || (mnLineIndex == mGame.mActiveFormationModeLine))) || (mFormationModeMoveDown)))
            {
                if ((mnBeatsOnLoop % 2) == 0)
                {
                    mGame.RequestQuantisedSound(mGame.mRenderObjects.mSFXPlayerDown[mnLineIndex, 0], mrPanVol, 0);
                }
                else
                {
                    mGame.RequestQuantisedSound(mGame.mRenderObjects.mSFXPlayerDown[mnLineIndex, 1], mrPanVol, 0);
                }
                bPlayNote = true;
            }

            // The boost note is independent of up and down, so both can be queued on the same
            // beat.
            if (mbBoosting)
            {
                if (mnBeatsOnLoop % 2 == 0)
                {
                    mGame.RequestQuantisedSound(mGame.mRenderObjects.mSFXPlayerSpeeding[mnLineIndex,0], mrPanVol, 0);
                }
                else
                {
                    mGame.RequestQuantisedSound(mGame.mRenderObjects.mSFXPlayerSpeeding[mnLineIndex, 1], mrPanVol, 0);
                }
                bPlayNote = true;
            }

            // The loop counter advances once per beat however many notes were queued, which
            // alternates the sample choice on the next note beat.
            if (bPlayNote)
            {
                mnBeatsOnLoop++;
                AddMovementSpark(16);
            }
        }

        /// <summary>
        /// Handles the per-step control and physics for one ship: pause input, wall lookahead,
        /// steering from AI, pad or auto-correction, recording the input, clamping the steering,
        /// and speed and tile boost changes. It does nothing for disqualified ships, and with a
        /// zero time step it only checks the Start button.
        /// </summary>
        public void UpdateInput(float timeStep)
        {
            if (mDisqualified)
            {
                return;
            }
            if ((mGame.mRaceStarted) && (mHumanControlAllowed) && (!mFinishedRace))
            {
                // process controller inputs
                if (mGame.mInputController.wasButtonPressed(XNAInputController.XNAInputData.InputDataButtons.Start, mPadIndex))
                {
                    mGame.mPauseMenu.mActivePadIndex = (PlayerIndex)mPadIndex;
                    mGame.mPauseMenu.enable(true);
                }
            }

            if (timeStep > 0)
            {
                // get the tile at this position
                Vector2 tilePos = mPosition;
                Vector2 topPos = mPosition;
                Vector2 bottomPos = mPosition;

                // Ranges from 0 to 1, because mTileBoostAmount is clamped to
                // 0..mMaxTileBoostAmount at the end of each step.
                float fBoostProportion = mTileBoostAmount / mMaxTileBoostAmount;
                int nAutoCorrectAmount = 0;
                // The lookahead reaches 10 to 20 units further in the steering direction as the
                // boost grows. For example, steering 0.5 with half boost gives 10 + 5 = 15, so the
                // probe sits 40 × 1 + 15 = 55 units below the ship.
                if (mCurrentXProportion > 0)
                {
                    nAutoCorrectAmount = 10;
                    nAutoCorrectAmount += (int)(10 * fBoostProportion);
                }
                else if (mCurrentXProportion < 0)
                {
                    nAutoCorrectAmount = -10;
                    nAutoCorrectAmount -= (int)(10 * fBoostProportion);
                }

                tilePos.Y += mWallCollisionCheckDist * (2 * (mCurrentXProportion)) + nAutoCorrectAmount;
                topPos.Y -= 10;  // be a bit generous here - the hull is ~ 20 pixels high
                bottomPos.Y += 10; // be a bit generous here - the hull is ~ 20 pixels high

                AddTrailSpark();

                if ((mRacePosition == 0) && (mHuman == true))
                {
                    mGame.mbHumanInFirstPlace = true;
                }

                if (mTileBoostAmount > 1)
                {
                    AddBoostSpark();
                }

                // These ±10 hull edges block new steering toward a wall. The longer lookahead in
                // tilePos decides when existing steering must be slowed.
                bool bAtMinY = (topPos.Y <= Game1.V_TOP_WALL_Y);
                bool bAtMaxY = (bottomPos.Y >= Game1.V_BOTTOM_WALL_Y);

                bool bMoveRequested = false;

                float fUpRequest = wasUpPressed();
                float fDownRequest = wasDownPressed();
                // The down value is negative, so its absolute value is compared with the up value;
                // the larger magnitude is used to scale deceleration.
                float fMoveRequest = Math.Max(fUpRequest, Math.Abs(fDownRequest));
                mFormationModeMoveUp = false;
                mFormationModeMoveDown = false;

                if (mHuman == true)
                {
                    // Assumes no move this step; the pad branches below overwrite it with 1 or -1.
                    mRecordedInputs[mCurrentRecordedInputIndex] = 0;
                }

                // lets also get the tile that our next position will occupy
                bool bMovingIntoWallY = (tilePos.Y <= Game1.V_TOP_WALL_Y);
                bool bMovingIntoWallAtMaxY = (tilePos.Y >= Game1.V_BOTTOM_WALL_Y);

                // Only steering toward the wall the probe has reached is damped. Steering away
                // from it falls through to the normal branches.
                if ((bMovingIntoWallY && (mCurrentXProportion < 0)) || (bMovingIntoWallAtMaxY && (mCurrentXProportion > 0)))
                {
                    SlowDownVertically(timeStep); // we're moving along a wall
                }
                else if (!wasAIMovementRequested(timeStep, bAtMinY, bAtMaxY))
                {
                    if ((mHuman) && (fUpRequest != 0) && (!bAtMinY))
                    {
                        mRecordedInputs[mCurrentRecordedInputIndex] = 1;

                        // Emits the 64-spark burst only when a move starts from nearly straight
                        // travel (|steering| ≤ 0.02), not on every frame of a held move.
                        if (Math.Abs(mCurrentXProportion) <= 0.02f)
                        {
                            float lrFinalVol = 1;
                            if ((!mHuman) && ((mGame.mCurrentRaceType != Game1.RaceType.Formation)))
                            {
                                lrFinalVol /= 2.0f;
                            }

                            float lrPan = (mPosition.X - mLastCameraPos.X);
                            lrPan -= 640.0f;
                            lrPan /= 640.0f;
                            if (lrPan > 0)
                            {
                                lrPan *= lrPan;
                            }
                            else
                            {
                                lrPan *= -lrPan;
                            }
                            lrPan = 0;

                            if (mHuman)
                            {
                                mrPanVol = 1;
                                mrPan = 0;
                            }

                            var lnSpeedIncrement = (int)((mPosition.Y - Game1.V_TOP_WALL_Y) / 77.0f);
                            if (lnSpeedIncrement > 5)
                            {
                                lnSpeedIncrement = 5;
                            }

                            AddMovementSpark(64);
                        }
                        // The up value is positive, so subtracting it makes the steering more
                        // negative, which lowers Y. A full press for 1/60 s changes steering by
                        // 3/60 = 0.05.
                        mCurrentXProportion -= (fUpRequest) * (mVerticalAcceleration * timeStep);
                    }
                    else if ((mHuman) && (fDownRequest != 0) && (!bAtMaxY))
                    {
                        mRecordedInputs[mCurrentRecordedInputIndex] = -1;

                        if (Math.Abs(mCurrentXProportion) <= 0.02f)
                        {
                            float lrFinalVol = 1;
                            if ((!mHuman) && ((mGame.mCurrentRaceType != Game1.RaceType.Formation)))
                            {
                                lrFinalVol /= 2.0f;
                            }

                            float lrPan = (mPosition.X - mLastCameraPos.X);
                            lrPan -= 640.0f;
                            lrPan /= 640.0f;
                            if (lrPan > 0)
                            {
                                lrPan *= lrPan;
                            }
                            else
                            {
                                lrPan *= -lrPan;
                            }
                            lrPan = 0;

                            if (mHuman)
                            {
                                mrPanVol = 1;
                                mrPan = 0;
                            }

                            var lnSpeedIncrement = (int)((mPosition.Y - Game1.V_TOP_WALL_Y) / 77.0f);
                            if (lnSpeedIncrement > 5)
                            {
                                lnSpeedIncrement = 5;
                            }

                            AddMovementSpark(64);
                        }
                        mCurrentXProportion += Math.Abs(fDownRequest) * (mVerticalAcceleration * timeStep);
                    }
                    else
                    {
                        // With no input, the ship may keep or start a sideways move to avoid
                        // another trail; the result decides below whether the ship accelerates or
                        // decelerates.
                        bMoveRequested = handleAutoCorrect(timeStep);
                    }
                }

                // Advances even for AI ships, so every player's ring index stays in step with its
                // own update count.
                mCurrentRecordedInputIndex++;
                if (mCurrentRecordedInputIndex >= mRecordedInputBufferSize)
                {
                    mCurrentRecordedInputIndex = 0;
                }

                // stop players from moving up and down too fast - the calculations are done each frame, but it shouldn't carry on far after the wall is visible
                mCurrentXProportion = LimitProportionX(mCurrentXProportion, 0.5f); // clamp the y speed of the player to 0.5

                // The lap is passed along so that tile lookups can vary by lap.
                int tileID = mGame.getTileIDAtPosition(mPosition, mCurrentLap);

                // slow the player down if they collide
                if (mGame.doesTileSlowPlayer(tileID, mPosition))
                {
                    if (mHuman)
                    {
                        mGame.mbHumanCrashing = true;
                        mbCrashing = true;
                    }
                }
                else
                {
                    mbCrashing = false;
                }

                // The wall penalty applies only above minimum speed. At or below it, the else
                // branch runs and the ship accelerates even on a slowing tile.
                if ((mCurrentSpeed > mMinSpeed) && mGame.doesTileSlowPlayer(tileID, mPosition))
                {
                    // if it's at the front of the pile or not a rival player, get slowed down by the wall
                    if ((mHuman) || (!(mPosition.X < mGame.mCameraPosition.X) || (((mGame.mCurrentRaceType == Game1.RaceType.PvE) && (mGame.mNumHumanPlayersThisRace == 2)))))
                    {
                        AddCollisionSpark(2);
                        mCurrentSpeed -= mWallCollisionSlowDown * timeStep;

                        // Hitting a wall drains the tile boost four times faster than the normal
                        // decay. The value may go below zero here until the boost section below
                        // clamps it.
                        mTileBoostAmount -= mSpeedTileBoost * timeStep;

                        if ((mGame.mCurrentRaceType != Game1.RaceType.Attract) && (mGame.mCurrentRaceType != Game1.RaceType.Swarm))
                        {
                            mGame.mInputController.RumblePad(mPlayerIndex, 0.2f, 0.0f, 0.3f);
                        }
                    }
                }
                else // player is not actively colliding with the wall
                {
                    // Acceleration happens when travelling straight, in Formation races, or during
                    // an auto-correct move. Other steering decelerates the ship instead.
                    if ((mGame.mCurrentRaceType == Game1.RaceType.Formation) || (mCurrentXProportion == 0) || bMoveRequested)
                    {
                        // ok, the player is either slip streaming or decelerating

                        // firstly, find if we're slip streaming

                        // check there's another player within range ahead
                        int occupyingPlayerIndex = mGame.getPlayerOccupyingPosition(this, mPosition + new Vector2(30,10));
                        int occupyingPlayerIndex2 = mGame.getPlayerOccupyingPosition(this, mPosition + new Vector2(30, -10));

                        // Ships further down the order accelerate faster; for example, position 3
                        // gives 1 + 3 × 0.05 = 1.15. This is forced to 1 while the race still
                        // requires a start.
                        float lfSpeedIncrement = 1.0f + (mRacePosition * mPositionBasedAccelerationBoost); // the higher up the field you are, the faster you speed up

                        if (mGame.mRaceStartRequired)
                        {
                            lfSpeedIncrement = 1;
                        }

                        if ((occupyingPlayerIndex != -1) || (occupyingPlayerIndex2 != -1))
                        {
                            mPlayerSlipStreaming = true;
                            if ((mHuman) && (mCurrentXProportion == 0))
                            {
                                // The slipstream multiplier applies only to human ships travelling
                                // straight. At 60 steps per second with factor 1.15, this adds 70
                                // × 1.75 × 1.15 / 60 ≈ 2.35 per step.
                                mCurrentSpeed += (mAcceleration * mSlipstreamAccelerationBoost * lfSpeedIncrement) * timeStep;
                                // mSlipstreamMaxSpeedBoost is added before the clamp, but
                                // LimitSpeedX still caps the result at mMaxSpeed.
                                mCurrentSpeed = LimitSpeedX(mCurrentSpeed + mSlipstreamMaxSpeedBoost, mMaxSpeed); // slip streaming can temporarily boost the player's speed cap
                            }
                            else
                            {
                                mCurrentSpeed += (mAcceleration * lfSpeedIncrement) * timeStep;
                                mCurrentSpeed = LimitSpeedX(mCurrentSpeed, mMaxSpeed);
                            }
                        }
                        else
                        {
                            mPlayerSlipStreaming = false;
                            mCurrentSpeed += (mAcceleration * lfSpeedIncrement) * timeStep;
                            mCurrentSpeed = LimitSpeedX(mCurrentSpeed, mMaxSpeed);
                        }
                    }
                    else
                    {
                        // Deceleration scales with the fraction of top speed and with stick
                        // magnitude. For example, at 500 speed with a full press, the ship loses
                        // 25 per second; at 250 speed it loses 12.5.
                        float lfSpeedChange = mCurrentSpeed / mMaxSpeed;
                        if (lfSpeedChange > 1)
                        {
                            lfSpeedChange = 1;
                        }

                        mCurrentSpeed -= (fMoveRequest * lfSpeedChange) * (mDecceleration * timeStep); // decelerate more quickly at higher speeds

                        // Also enforces the floor at mMinSpeed.
                        mCurrentSpeed = LimitSpeedX(mCurrentSpeed, mMaxSpeed);
                    }
                }

                if (mGame.doesTileSpeedUpPlayer(tileID))
                {
                    if (mHuman)
                    {
                        mGame.mbHumanBoosting = true;
                    }

                    mbBoosting = true;

                    if (mHuman)
                    {
                        // Humans gain 2000 per second. At 60 steps per second that is about 33 per
                        // step, so the 400 cap is reached in 12 steps. AI ships gain 1/1.2 of
                        // that.
                        mTileBoostAmount += mSpeedTileBoost * timeStep;        
                    }
                    else
                    {
                        mTileBoostAmount += (mSpeedTileBoost * timeStep)/1.2f;
                        
                    }

                    if (mTileBoostAmount > mMaxTileBoostAmount)
                    {
                        mTileBoostAmount = mMaxTileBoostAmount;
                    }

                }
                else
                {
                    mbBoosting = false;

                    // Off speed tiles, the boost decays by 200 per second, so a full 400 boost is
                    // gone after 2 seconds.
                    mTileBoostAmount -= (mSpeedTileBoostLoss * timeStep);
                    if (mTileBoostAmount < 0)
                    {
                        mTileBoostAmount = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Probes 60 × steering units above or below the ship. If another player's trail is there,
        /// the ship keeps pushing the same way, or if straight it picks a direction from that
        /// trail's Y. Otherwise it eases the steering back toward zero. It returns true only when
        /// another trail was found.
        /// </summary>
        private bool handleAutoCorrect(float timeStep)
        {
            bool bMoveRequested = false;

            // automatically attempt to correct course up or down if we're not going to collide with other ships
            // check to see if another ship will collide
            Vector2 correctionPos = mPosition;
            // With zero steering the probe is the ship's own position, so a trail already at this
            // height triggers the direction choice below.
            correctionPos.Y += mRivalPlayerCollisionCheckDist * mCurrentXProportion; // be a bit generous here - the hull is ~ 20 pixels high

            int occupyingPlayerIndex = mGame.getPlayerOccupyingPosition(this, correctionPos);

            // see whether there is an occupying Y position on the line ahead (hopefully not a line that disappears)
            if (occupyingPlayerIndex != -1)
            {
                if (mCurrentXProportion > 0) // if we're moving downwards and there's another player there, continue moving cos another ship will block us
                {
                    mCurrentXProportion += mVerticalAcceleration * timeStep;
                    bMoveRequested = true;
                }
                else if (mCurrentXProportion < 0) // if we're moving upwards and there's another player there, continue moving cos another ship will block us
                {
                    mCurrentXProportion -= mVerticalAcceleration * timeStep;
                    bMoveRequested = true;
                }
                else // if we're NOT moving across the screen, we need to find an empty space to move into
                {
                    // When the trail is found above (smaller Y), the steering is increased, which
                    // moves the ship down, away from it. Otherwise it is decreased.
                    float lYPos = mGame.mPlayers[occupyingPlayerIndex].GetYPositionAtPoint(correctionPos);
                    if (lYPos < mPosition.Y) // if the line ahead is above us, move up
                    {
                        mCurrentXProportion += mVerticalAcceleration * timeStep;
                        bMoveRequested = true;
                    }
                    else // if the line ahead is below us, move down
                    {
                        mCurrentXProportion -= mVerticalAcceleration * timeStep;
                        bMoveRequested = true;
                    }
                }
            }
            else // slow down the proportion if the ship is moving across screen and no other ships require it
            {
                SlowDownVertically(timeStep);
            }

            return bMoveRequested;
        }

        /// <summary>
        /// Moves the steering toward zero by 3 per second without crossing it; for example, 0.5
        /// takes about 0.17 s to reach 0.
        /// </summary>
        private void SlowDownVertically(float timeStep)
        {
            if (mCurrentXProportion > 0)
            {
                mCurrentXProportion -= mVerticalAcceleration * timeStep;
                if (mCurrentXProportion < 0)
                {
                    mCurrentXProportion = 0; // don't go into regions where we'll hit the box
                }
            }
            else if (mCurrentXProportion < 0)
            {
                mCurrentXProportion += mVerticalAcceleration * timeStep;
                if (mCurrentXProportion > 0)
                {
                    mCurrentXProportion = 0; // don't go into regions where we'll hit the box
                }
            }
        }

        /// <summary>
        /// Random directions within ±150 on each axis. Human and AI ships other than player index 0
        /// emit nothing.
        /// </summary>
        private void AddCollisionSpark(int lnSparks)
        {
            if (!mDisqualified)
            {
                if (mPlayerIndex == 0)
                    { // only do big particle effects for player 1 in order to not slow the game down
                        Vector3 vec = new Vector3(mPosition.X, mPosition.Y, 0f);

                        var lColor = mColor.ToVector4();

                        for (int i = 0; i < lnSparks; i++)
                        {
                            Vector3 dir = new Vector3(mGame.mRand.Next(-150, 150), mGame.mRand.Next(-150, 150), 0);
                            mGame.mParticleSystem.AddDirectionalExpandingParticle(vec, dir, mGame.mRenderObjects.mSmallGlow, false, true,
                                                                                    0.95f, 10.0f, lColor, -4.0f, 256.0f, 0.1f);
                        }
                    }
            }
        }

        /// <summary>
        /// Each spark's direction is random and scaled to length 72. Human sparks get a kick value
        /// of 10 instead of 2.5.
        /// </summary>
        private void AddMovementSpark(int lnSparks)
        {
            if (!mDisqualified)
            {
                Vector3 vec = new Vector3(mPosition.X, mPosition.Y, 0f);

                var lColor = mColor.ToVector4();
                float lrKickPower = 2.5f;
                if (mHuman)
                {
                    lrKickPower = 10.0f;
                }

                for (int i = 0; i < lnSparks; i++)
                {
                    Vector3 dir = new Vector3(mGame.mRand.Next(-72, 72), mGame.mRand.Next(-72, 72), 0);
                    dir.Normalize();
                    dir *= 72;
                    mGame.mParticleSystem.AddDirectionalExpandingParticle(vec, dir, mGame.mRenderObjects.mSmallGlow, false, true,
                                                                            0.95f, lrKickPower, lColor, -4.0f, 256.0f, 0.1f);
                }
            }
        }

        /// <summary>
        /// Only human ships emit boost particles: one mostly forward spark (X 240..255, Y −26..24)
        /// and 16 random ones around the ship. The last argument of each spark grows with speed as
        /// a fraction of top speed.
        /// </summary>
        private void AddBoostSpark()
        {
            if (!mDisqualified)
            {
                if (mHuman)
                {
                    Vector3 vec = new Vector3(mPosition.X, mPosition.Y, 0f);
                    Vector3 dir = new Vector3(mGame.mRand.Next(-16, 0), mGame.mRand.Next(-16, 16), 0);
                    dir.Y += (mGame.mRand.Next(-10, 10));
                    dir.X += 256;

                    var lColor = new Vector4(1);
                    lColor = Vector4.One;
                    mGame.mParticleSystem.AddDirectionalExpandingParticle(vec, dir, mGame.mRenderObjects.mSmallGlow, false, true,
                                                                        0.1f + mGame.mrNormalisedKick * 3.0f, 5.0f, lColor, -8.0f, 256.0f, mCurrentSpeed / mMaxSpeed / 2);


                for (int i = 0; i < 16; i++)
                {
                    lColor = mColor.ToVector4();
                    dir = new Vector3(mGame.mRand.Next(-64, 64), mGame.mRand.Next(-64, 64), 0);

                    mGame.mParticleSystem.AddDirectionalExpandingParticle(vec, dir, mGame.mRenderObjects.mSmallGlow, false, true,
                                                                            1.0f + mGame.mrNormalisedKick * 1.5f, 0.1f, lColor, -8.0f, 256.0f, mCurrentSpeed / mMaxSpeed / 2);
                }
                }
            }
        }
        

        /// <summary>
        /// AI trail sparks appear only while mGame.mrNormalisedKick is at least 0.5. The spark's Y
        /// velocity follows the current vertical motion, speed × steering / 2.
        /// </summary>
        private void AddTrailSpark()
        {
            if (!mDisqualified)
            {
                if (mHuman || (mGame.mrNormalisedKick >= 0.5f))
                {
                        Vector3 vec = new Vector3(mPosition.X, mPosition.Y, 0f);
                        Vector3 dir = new Vector3(mGame.mRand.Next(-32, -8), mGame.mRand.Next(-32, 32), 0);
                        dir.Y += mCurrentSpeed * mCurrentXProportion / 2;

                        var lColor = mColor.ToVector4();

                        mGame.mParticleSystem.AddDirectionalExpandingParticle(vec, dir, mGame.mRenderObjects.mSmallGlow, false, true,
                                                                                0.2f + mGame.mrNormalisedKick * 1.0f, 5.0f, lColor, -8.0f, 256.0f, mCurrentSpeed / mMaxSpeed / 2);
                }
            }
        }

        /// <summary>
        /// Moves the ship using speed, boost and steering. Outside Formation races, the forward
        /// speed is (speed + 2·speed·|s| + boost)(1 − |s|), capped at speed + boost. With no boost
        /// and |s| ≤ 0.5 the cap always applies: for speed 300 and s = 0.25, this gives 450 × 0.75
        /// = 337.5, capped to 300 forward, and 112.5 vertical.
        /// </summary>
        public void UpdatePosition(float timeStep)
        {
            if (mDisqualified)
            {
                return;
            }
            // update body position of the player
            if((mCurrentXProportion != 0) || (mCurrentXProportionLastFrame != 0))
            {
                // The point is stored before moving, so each recorded point marks where a steering
                // frame began. Straight runs add no points, and their segment ends at the next
                // recorded point or at mPosition.
                mPrevPositions.Add(mPosition);
            }


            // cap the horizontal speed to lower when the player is mid-way motivating across the track
            float lrExtraProgress = (mCurrentSpeed * 2) * Math.Abs(mCurrentXProportion);
            if (mGame.mCurrentRaceType == Game1.RaceType.Formation)
            {
                // Formation ships always advance in X at base speed; boost and the extra-progress
                // term affect only the vertical motion.
                mPosition.X += mCurrentSpeed * timeStep;
                mPosition.Y += ((mCurrentSpeed + lrExtraProgress+mTileBoostAmount) * (mCurrentXProportion)) * timeStep;
            }
            else
            {
                // With boost b and steering s, the forward speed drops below speed + b once b
                // exceeds speed × (1 − 2s). For example, speed 300, boost 400, s = 0.25 gives 850
                // × 0.75 = 637.5 instead of 700.
                float lrForwardSpeed = (mCurrentSpeed + lrExtraProgress+mTileBoostAmount) * (1 - Math.Abs(mCurrentXProportion));
                if (lrForwardSpeed > (mCurrentSpeed+mTileBoostAmount))
                {
                    lrForwardSpeed = mCurrentSpeed+mTileBoostAmount;
                }
                mPosition.X += lrForwardSpeed * timeStep;
                mPosition.Y += ((mCurrentSpeed + lrExtraProgress+mTileBoostAmount) * (mCurrentXProportion)) * timeStep;
            }

            mCurrentXProportionLastFrame = mCurrentXProportion;
        }

        /// <summary>
        /// Turns an X into a starting trail index through the 10-unit table. X = 35 gives table
        /// slot 3 and so entry 2, recorded when X passed 30. X below 10 or an empty table gives 0,
        /// and an X beyond the table gives its last entry.
        /// </summary>
        private int getNearestPrevPositionIndex(Vector2 position)
        {
            int nIndex;

            int nTileXIndex = (int)Math.Floor(position.X / 10.0f);

            nIndex = 0;
            if (nTileXIndex >= mPrevPositionIndexes.Count() && mPrevPositionIndexes.Count() > 0)
            {
                nIndex = mPrevPositionIndexes.Last();
            }
            else if (nTileXIndex > 0 && mPrevPositionIndexes.Count() > 0)
            {
                nIndex = mPrevPositionIndexes[nTileXIndex - 1];
            }
            else
            {
                nIndex = 0;
            }

            return nIndex;
        }

        /// <summary>
        /// Scans at most 20 trail segments from the indexed start. It returns true on a horizontal
        /// segment within 8 units in Y whose X range contains the point.
        /// </summary>
        public bool IsOccupyingPosition(Vector2 position)
        {
            int nIndex = getNearestPrevPositionIndex(position);

            // only go 20 length turns along the length of the track
            int nLooped = 0;
            for (int i = nIndex; (i < mPrevPositions.Count) && (nLooped < 20); i++)
            {
                nLooped++;

                Vector2 startPos = mPrevPositions[i];
                Vector2 nextPos;
                // When the point equals the last recorded point, its segment runs to the current
                // position, so the open straight run up to the ship counts too.
                if ((startPos == mPrevPositions.Last()))
                {
                    nextPos = mPosition;
                }
                else
                {
                    nextPos = mPrevPositions[i + 1];
                }
                
                // Segments with different start and end Y (the sloped parts of a move) never count
                // as occupying.
                if ((startPos.Y == nextPos.Y) && (Math.Abs(startPos.Y - position.Y) < mMinYDistanceBetweenPlayers))
                        { /* code below assume this is true */ }
                else
                    { continue; }

                if (position.X >= startPos.X && position.X <= nextPos.X)
                { // we found the position where the player is occupying
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same scan as IsOccupyingPosition but returns the matching segment's Y. It
        /// returns 0 when nothing matches within 20 segments.
        /// </summary>
        public float GetYPositionAtPoint(Vector2 position)
        {
            int nIndex = getNearestPrevPositionIndex(position);
            
            // only go 20 length turns along the length of the track
            int nLooped = 0;
            for (int i = nIndex; (i < mPrevPositions.Count) && (nLooped < 20); i++)
            {
                nLooped++;

                Vector2 startPos = mPrevPositions[i];
                Vector2 nextPos;
                if ((startPos == mPrevPositions.Last()))
                {
                    nextPos = mPosition;
                }
                else
                {
                    nextPos = mPrevPositions[i + 1];
                }

                if ((startPos.Y == nextPos.Y) && (Math.Abs(startPos.Y - position.Y) < mMinYDistanceBetweenPlayers))
                { /* code below assume this is true */ }
                else
                { continue; }

                if (position.X >= startPos.X && position.X <= nextPos.X)
                { // we found the position where the player is occupying
                    return startPos.Y;
                }
            }

            return 0;
        }

        /// <summary>
        /// Draws the visible part of the trail as 3-pixel-high rotated lines from the camera's
        /// index onward, then the ship glow and, for humans, the indicator glows. It stores the
        /// camera position for later sound panning.
        /// </summary>
        public void DrawAdditive(float timeStep, Vector2 cameraPos, bool drawHumanIndicators)
        {
            if ((mGame.mCurrentRaceType == Game1.RaceType.Swarm) && (!mHuman))
            {
                return;
            }
            // draw the trail - from the rearmost to the frontmost
            mLastCameraPos = cameraPos;

            int i1 = getNearestPrevPositionIndex(cameraPos);
            // Starts one index earlier so the segment that crosses the left screen edge is drawn
            // too.
            i1--;
            if(i1 <= 0)
            {
                i1 = 0;
            }

            for (int i = i1; i < mPrevPositions.Count; i++)
            {
                Vector2 startPos = mPrevPositions[i];
                Vector2 nextPos;
                if ((startPos == mPrevPositions.Last()))
                {
                    nextPos = mPosition;
                }
                else
                {
                    // i1 starts equal to i and advances with it, so this is the point after the
                    // current one.
                    nextPos = mPrevPositions[i1 + 1];
                }

                Vector2 distPos = nextPos - startPos;

                Vector2 startPosScreen = startPos - cameraPos;
                Vector2 nextPosScreen = nextPos - cameraPos;

                // Points are in increasing X, so the first segment fully past the right edge ends
                // the trail drawing. That return also skips the waypoint debug line and glows for
                // this frame.
                if ((startPosScreen.X > mGame.mWindowWidth) && (nextPosScreen.X > mGame.mWindowWidth))
                {
                    // over
                    return;
                }
                else
                {
                    float lrDist = Vector2.Distance(startPos, nextPos);
                    float angle = (float)Math.Atan2(distPos.Y, distPos.X);

                    var lColor = mColor;
                    if ((mHuman == true) && (mPlayerSlipStreaming == true) && (mHumanControlAllowed))
                    {
                        float lrPower = mGame.mrNormalisedKick;
                        // Slipstreaming humans get their colour multiplied by 1 + 2 × kick, with
                        // each component clamped at 1; kick 0.5 doubles it.
                        lrPower = 1 + (lrPower * 2.0f);
                        var lvec = mColor.ToVector4() * lrPower;
                        if (lvec.X > 1)
                        {
                            lvec.X = 1;
                        }
                        if (lvec.Y > 1)
                        {
                            lvec.Y = 1;
                        }
                        if (lvec.Z > 1)
                        {
                            lvec.Z = 1;
                        }
                        if (lvec.W > 1)
                        {
                            lvec.W = 1;
                        }
                        lColor = new Color(lvec);
                    }

                    mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mPixelTexture, new Rectangle((int)(startPosScreen.X), (int)(startPosScreen.Y-1), (int)(lrDist), 3), new Rectangle(0, 0, 1, 1), lColor,
                    angle, new Vector2(0f, 0f), SpriteEffects.None, 0.0f);

                    i1++;
                }
            }

            if (mDebugWaypoints)
            {
                // draw AI info
                if (mNextWaypoint != null)
                {
                    Vector2 line = mPosition - cameraPos;
                    Vector2 dir = mNextWaypoint.mPosition - mPosition;
                    float lrLen = Vector2.Distance(mPosition, mNextWaypoint.mPosition);

                    float angle = (float)Math.Atan2(dir.Y, dir.X);

                    var lColor = Color.White;
                    lColor.A = 128;
                    mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mPixelTexture, new Rectangle((int)line.X, (int)line.Y, (int)lrLen, 2), new Rectangle(0, 0, 1, 1), lColor,
                                    angle, new Vector2(0f, 0f), SpriteEffects.None, 0.0f);
                }
            }

            var vec = mColor.ToVector4();
            // The glow's alpha follows cos(−1.57 + kick × 3.14): near 0 when kick is 0 or 1, and
            // full at kick 0.5.
            float kickFactor = (float)Math.Cos(-1.57f + (mGame.mrNormalisedKick * 3.14f));
            vec.W *= kickFactor;
            mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mSmallGlow, new Rectangle((int)(mPosition.X - cameraPos.X) + 1, (int)(mPosition.Y - cameraPos.Y) + 1, 32, 32), null, new Color(vec),
                                0.0f, new Vector2(8f, 8f), SpriteEffects.None, 0.0f);
            
            if (mHuman == true)
            {
                if(drawHumanIndicators)
                {
                    // The indicator rotates by one radian every three beats; slipstreaming adds
                    // copies turned a further quarter turn.
                    mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mSmallGlow, new Rectangle((int)(mPosition.X - cameraPos.X) + 1, (int)(mPosition.Y - cameraPos.Y) + 1, 96, 32), null, new Color(vec),
                                        mGame.mnBeats / 3.0f, new Vector2(8f, 8f), SpriteEffects.None, 0.0f);

                    if (mPlayerSlipStreaming == true)
                    {
                        mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mSmallGlow, new Rectangle((int)(mPosition.X - cameraPos.X) + 1, (int)(mPosition.Y - cameraPos.Y) + 1, 96, 32), null, new Color(vec),
                                            mGame.mnBeats / 3.0f, new Vector2(8f, 8f), SpriteEffects.None, 0.0f);
                        mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mSmallGlow, new Rectangle((int)(mPosition.X - cameraPos.X) + 1, (int)(mPosition.Y - cameraPos.Y) + 1, 96, 32), null, new Color(vec),
                                            mGame.mnBeats / 3.0f + 1.57075f, new Vector2(8f, 8f), SpriteEffects.None, 0.0f);
                        mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mSmallGlow, new Rectangle((int)(mPosition.X - cameraPos.X) + 1, (int)(mPosition.Y - cameraPos.Y) + 1, 96, 32), null, new Color(vec),
                                            mGame.mnBeats / 3.0f + 1.57075f, new Vector2(8f, 8f), SpriteEffects.None, 0.0f);
                    }

                    mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mSmallGlow, new Rectangle((int)(mPosition.X - cameraPos.X) + 1, (int)(mPosition.Y - cameraPos.Y) + 1, 16, 16), null, Color.White,
                                        0.0f, new Vector2(8f, 8f), SpriteEffects.None, 0.0f);
                }
            }
            
        }
        
        public void DrawNonAdditive(float timeStep, Vector2 cameraPos)
        {
        }

        /// <summary>
        /// Clamps to the range from mMinSpeed to speedLimit.
        /// </summary>
        private float LimitSpeedX(float currentSpeed, float speedLimit)
        {
            if (currentSpeed > speedLimit)
            {
                return speedLimit;
            }
            else if (currentSpeed < mMinSpeed)
            {
                return mMinSpeed;
            }
            return currentSpeed;
        }

        /// <summary>
        /// Clamps the steering to ±maxProportion. The first frame at either limit sets the matching
        /// latch and, in Formation single-note races, queues a note (sample mnUpdates % 6) with a
        /// spark burst. Any value inside the range clears both latches.
        /// </summary>
        private float LimitProportionX(float currentProportion, float maxProportion)
        {
            if (currentProportion > maxProportion)
            {
                if (mbAtMaxY == false)
                {
                    mbAtMaxY = true;
                    if ((mGame.mCurrentRaceType == Game1.RaceType.Formation) && (mFormationNoteStyle == FormationNoteStyle.StyleSingleNote))
                    {
                        mGame.RequestQuantisedSound(mGame.mRenderObjects.mSFXPlayerNote[mnLineIndex, mnUpdates % 6], mrPanVol, mrPan);
                        AddMovementSpark(32);
                    }
                }
                return maxProportion;
            }
            else if (currentProportion < -maxProportion)
            {
                if (mbAtMinY == false)
                {
                    mbAtMinY = true;
                    if ((mGame.mCurrentRaceType == Game1.RaceType.Formation) && (mFormationNoteStyle == FormationNoteStyle.StyleSingleNote))
                    {
                        mGame.RequestQuantisedSound(mGame.mRenderObjects.mSFXPlayerNote[mnLineIndex, mnUpdates % 6], mrPanVol, mrPan);
                        AddMovementSpark(32);
                    }
                }
                return -maxProportion;
            }

            mbAtMinY = false;
            mbAtMaxY = false;
            return currentProportion;
        }

        private bool canMoveThroughTile(int tileID)
        {
            if (mGame.isTrackBarrier(tileID))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Combined speed and boost as a fraction of their maxima; for example, 150 speed with no
        /// boost gives 150 / 900 ≈ 0.17.
        /// </summary>
        public float getMaxSpeedFraction()
        {
            return ((mCurrentSpeed + mTileBoostAmount) / (mMaxSpeed + mMaxTileBoostAmount));
        }

        /// <summary>
        /// Returns a negative value (−1 from the pad, or the stick value below −deadzone), or 0 for
        /// no input or no control. Callers use its absolute value. Swarm races read only the chosen
        /// stick; other races try the pad first and then the left stick.
        /// </summary>
        private float wasDownPressed()
        {
            if (mHumanControlAllowed == false)
            {
                return 0;
            }

            if (mGame.mCurrentRaceType == Game1.RaceType.Swarm)
            {
                if (mUseLeftAnalog)
                {
                    if (mGame.mInputController.getAnalogValue(XNAInputController.XNAInputData.InputDataAnalogInputs.LeftThumbstickY, mPadIndex) < -mAnalogDeadzone)
                    {
                        return mGame.mInputController.getAnalogValue(XNAInputController.XNAInputData.InputDataAnalogInputs.LeftThumbstickY, mPadIndex);
                    }
                } 
                else
                {
                    if (mGame.mInputController.getAnalogValue(XNAInputController.XNAInputData.InputDataAnalogInputs.RightStickY, mPadIndex) < -mAnalogDeadzone)
                    {
                        return mGame.mInputController.getAnalogValue(XNAInputController.XNAInputData.InputDataAnalogInputs.RightStickY, mPadIndex);
                    }
                }
            }
            else
            {
                if (mGame.mInputController.wasButtonHeld(XNAInputController.XNAInputData.InputDataButtons.DPadDown, mPadIndex, 0f))
                {
                    return -1;
                }
                else if (mGame.mInputController.getAnalogValue(XNAInputController.XNAInputData.InputDataAnalogInputs.LeftThumbstickY, mPadIndex) < -mAnalogDeadzone)
                {
                    return mGame.mInputController.getAnalogValue(XNAInputController.XNAInputData.InputDataAnalogInputs.LeftThumbstickY, mPadIndex);
                }
            }
            return 0;
        }


        /// <summary>
        /// Mirror of wasDownPressed: returns +1 from the pad or a stick value above the deadzone,
        /// otherwise 0.
        /// </summary>
        private float wasUpPressed()
        {
            if (mHumanControlAllowed == false)
            {
                return 0;
            }

            if (mGame.mCurrentRaceType == Game1.RaceType.Swarm)
            {
                if (mUseLeftAnalog)
                {
                    if (mGame.mInputController.getAnalogValue(XNAInputController.XNAInputData.InputDataAnalogInputs.LeftThumbstickY, mPadIndex) > mAnalogDeadzone)
                    {
                        return mGame.mInputController.getAnalogValue(XNAInputController.XNAInputData.InputDataAnalogInputs.LeftThumbstickY, mPadIndex);
                    }
                }
                else
                {
                    if (mGame.mInputController.getAnalogValue(XNAInputController.XNAInputData.InputDataAnalogInputs.RightStickY, mPadIndex) > mAnalogDeadzone)
                    {
                        return mGame.mInputController.getAnalogValue(XNAInputController.XNAInputData.InputDataAnalogInputs.RightStickY, mPadIndex);
                    }
                }
            }
            else
            {
                if (mGame.mInputController.wasButtonHeld(XNAInputController.XNAInputData.InputDataButtons.DPadUp, mPadIndex, 0f))
                {
                    return 1;
                }
                else if (mGame.mInputController.getAnalogValue(XNAInputController.XNAInputData.InputDataAnalogInputs.LeftThumbstickY, mPadIndex) > mAnalogDeadzone)
                {
                    return mGame.mInputController.getAnalogValue(XNAInputController.XNAInputData.InputDataAnalogInputs.LeftThumbstickY, mPadIndex);
                }
            }
            return 0;
        }

        /// <summary>
        /// Steers ships not under pad control. A Formation race first replays this player's
        /// recorded entry, then the ship heads for the next waypoint. It returns true when it
        /// changed the steering, which stops UpdateInput from running the pad and auto-correct
        /// branches.
        /// </summary>
        private bool wasAIMovementRequested(float timeStep, bool collisionTileUp, bool collisionTileDown)
        {
            if ((mHuman == false) || (mHuman && mHumanControlAllowed == false))
            {
                if (mGame.mCurrentRaceType == Game1.RaceType.Formation)
                {
                    mFormationModeMoveUp = false;
                    mFormationModeMoveDown = false;
                    // Reads the ring slot that UpdateInput has not yet advanced this step. A move
                    // toward a wall the hull is already touching is skipped and falls through to
                    // waypoint steering.
                    if (mRecordedInputs[mCurrentRecordedInputIndex] == 1)
                    {
                        if (!collisionTileUp)
                        {
                            mFormationModeMoveUp = true;
                            mCurrentXProportion -= mVerticalAcceleration * timeStep;
                            return true;
                        }
                    }
                    else if (mRecordedInputs[mCurrentRecordedInputIndex] == -1)
                    {
                        if (!collisionTileDown)
                        {
                            mFormationModeMoveDown = true;
                            mCurrentXProportion += mVerticalAcceleration * timeStep;
                            return true;
                        }
                    }
                }
                
                if (mNextWaypoint != null)
                {
                    if (mNextWaypoint.mPosition.X < mPosition.X)  // move on if the next waypoint is behind the player
                    {
                        mPrevWaypoint = mNextWaypoint;
                        mNextWaypoint = null;
                    }
                }

                // set the current waypoint
                if (mNextWaypoint == null)
                {
                    // Normally searches 200 waypoints from the last one found. When the game marks
                    // waypoint sorting invalid, it searches all of them from index 0.
                    int lnLength = 200;
                    int lnStartIndex = mNextWaypointIndex;
                    if (mGame.mWaypointSortingInvalid)
                    {
                        lnLength = mGame.mAIController.getNumWaypoints();
                        lnStartIndex = 0;
                    }

                    int index = mGame.mAIController.getNextWaypoint(mPosition, lnStartIndex, lnLength, false, true, true);
                    // A negative index means none was found. The ship then keeps no target and
                    // only the Formation replay can steer it.
                    if (index >= 0)
                    {
                        mNextWaypointIndex = index;
                        mNextWaypoint = mGame.mAIController.getWaypoint(mNextWaypointIndex);
                    }
                }

                // now find out whether the AI needs to move up or down to the next waypoint
                if ((mNextWaypoint != null) && ((int)(mrTime * 60.0f) % 60) != 10)
                {
                    float dist = mWaypointDistanceLeeway;
                    // The dead band grows with the waypoint's mMaxUses: 8 gives 30 units and 4
                    // gives 15.
                    dist *= mNextWaypoint.mMaxUses / 8.0f;

                    // A target above the dead band (smaller Y) decreases the steering to move up;
                    // one below increases it. Inside the band, the method returns false and
                    // auto-correct takes over.
                    if (mNextWaypoint.mPosition.Y < mPosition.Y - dist)
                    {
                        mCurrentXProportion -= mVerticalAcceleration * timeStep;
                        return true;       
                    }
                    else if (mNextWaypoint.mPosition.Y > mPosition.Y + dist)
                    {
                        mCurrentXProportion += mVerticalAcceleration * timeStep;
                        return true;
                        
                    }
                }
            }
            return false;
        }
    }
}
