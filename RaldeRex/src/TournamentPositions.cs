/*
 * Shows the standings or race results screen after a race and moves the game on once it has been
 * up long enough. Activate sets the mode and restarts the timer, Update only advances that timer,
 * and Draw does the rest: it fades the text in, lists players by tournament position with a place
 * or their points, grows a coloured line and particles for each, may unlock the next tournament,
 * and after mQuitTime starts a single fade to the next race or to the end of the tournament.
 */
namespace RaldeRex
{
    public class TournamentPositions
    {
        public enum ScreenMode
        {
            CurrentStandings = 0,
            FinalStandings
        }
        
        private Game1 mGame;
        private bool mActive;
        /// <summary>
        /// The text fades in over 0.8 s, each player's line grows over 2 s, and the screen starts
        /// leaving after 4 s.
        /// </summary>
        private float mTextFadeInTime = 0.8f;
        private float mLineOnTime = 2f;
        private float mQuitTime = 4f;
        private bool mQuitting;
        private float mActiveTimer;
        private bool mDrawTournamentUnlockedString;
        private ScreenMode mCurrentMode;

        public TournamentPositions(Game1 game)
        {
            mGame = game;
        }

        public bool isActive()
        {
            return mActive;
        }

        public void Disable()
        {
            mActiveTimer = 0;
            mActive = false;
            mQuitting = false;
        }

        public void Draw(float timeStep)
        {
            if (!mActive)
                return;

            Microsoft.Xna.Framework.Color col = Microsoft.Xna.Framework.Color.White;
            col.A = (byte)(255.0f * getAlphaFraction());

            mGame.mSpriteBatch.Begin();

            string mod = "Current Standings";
            if (mCurrentMode == ScreenMode.FinalStandings)
                mod = "Final Standings";

			// In tournament mode outside Swarm races the heading is always "Race Results",
			// whatever the screen mode.
			if ( Game1.GameMode.Tournament == mGame.mCurrentGameMode && mGame.mCurrentRaceType != Game1.RaceType.Swarm )
                mod = "Race Results";

            mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, new Microsoft.Xna.Framework.Vector2(mGame.mWindowWidth / 2, 100), mod, col);

            if (mDrawTournamentUnlockedString)
            {
                if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                {
                    mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, new Microsoft.Xna.Framework.Vector2(mGame.mWindowWidth / 2, 660), "New Tournament Unlocked! Purchase the full game to play!", col);
                }
                else
                {
                    mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, new Microsoft.Xna.Framework.Vector2(mGame.mWindowWidth / 2, 660), "New Tournament Unlocked!", col);
                }
            }
            // getPlayerInTournamentPosition(i) returns players in order of position, so i is the
            // place shown.
            for (int i = 0; i < mGame.mPlayers.Count; ++i)
            {
                Player player = mGame.getPlayerInTournamentPosition(i);

                // Swarm races list only human players, but skipped players keep their slot, so
                // rows below them stay at their positions.
                if (mGame.mCurrentRaceType == Game1.RaceType.Swarm && !player.mHuman)
                    continue;

                // A human leader on the final standings of a non-Swarm race unlocks the next
                // tournament for tournament indexes 0 to 2; because the flag is checked first this
                // happens once, and the message then stays for the rest of this showing.
                if (mCurrentMode == ScreenMode.FinalStandings && mGame.mCurrentRaceType != Game1.RaceType.Swarm &&
                    i == 0 && player.mHuman && mGame.mTournamentIndex < 3 && !mGame.mTournamentsUnlocked[mGame.mTournamentIndex + 1])
                {
                    mGame.mTournamentsUnlocked[mGame.mTournamentIndex + 1] = true;
                    mDrawTournamentUnlockedString = true;
                }

                string str;

				// Tournament races show places from 1st to 8th; other modes, and Swarm races, show
				// each player's points.
				if ( Game1.GameMode.Tournament == mGame.mCurrentGameMode && mGame.mCurrentRaceType != Game1.RaceType.Swarm )
                {
                    str = "1st";
                    if (i == 1)
                        str = "2nd";
                    if (i == 2)
                        str = "3rd";
                    if (i == 3)
                        str = "4th";
                    if (i == 4)
                        str = "5th";
                    if (i == 5)
                        str = "6th";
                    if (i == 6)
                        str = "7th";
                    if (i == 7)
                        str = "8th";

                    // Example: with an mWindowWidth of 1280, place 0 sits at x ≈ 752.9, y = 160,
                    // and each lower place moves 30 pixels left and 60 down.
                    mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont,
                        new Microsoft.Xna.Framework.Vector2(mGame.mWindowWidth / 1.7f - 30 * i, 160 + 60 * i), str, col, 1, false);
                }
                else
                {
                    str = player.mTournamentPoints.ToString();
                    mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont,
                        new Microsoft.Xna.Framework.Vector2(mGame.mWindowWidth / 1.7f - 30 * i, 160 + 60 * i), str, col, 1, false);
                }

                float timeFraction = (mActiveTimer / mLineOnTime);

                if (timeFraction > 1.0f)
                    timeFraction = 1.0f;

                // The check sits inside the loop after the Swarm skip, so it runs only while at
                // least one player is drawn; mQuitting makes it fire only once.
                if (mActiveTimer > mQuitTime && !mQuitting)
                {
                    mQuitting = true;
                    // Swarm races move to the next swarm race, final standings or tournament mode
                    // end the tournament, and anything else moves to the next tournament race with
                    // a shorter one-second fade.
                    if (mGame.mCurrentRaceType == Game1.RaceType.Swarm)
                    {
                        mGame.mFadeToBlackMenu.FadeToBlack(2, mGame.MoveToNextSwarmRace);
                    }
                    else if (mCurrentMode == ScreenMode.FinalStandings || Game1.GameMode.Tournament == mGame.mCurrentGameMode)
                    {
                        mGame.mFadeToBlackMenu.FadeToBlack(2, mGame.TournamentComplete);
                    }
                    else
                    {
                        mGame.mFadeToBlackMenu.FadeToBlack(1, mGame.MoveToNextTournamentRace);
                    }
                }

                Microsoft.Xna.Framework.Vector2 pos = new Microsoft.Xna.Framework.Vector2();
                // The line runs from the left edge, 16 pixels below the text row, to 10 pixels
                // left of the text, and its length scales with timeFraction, so at 1 s it is half
                // drawn.
                pos.X = mGame.mWindowWidth / 1.7f - 10 - (30 * i);
                pos.Y = 160 + 60 * i + 16;
                mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mPixelTexture,
                   new Microsoft.Xna.Framework.Rectangle(0, (int)(pos.Y), (int)(pos.X * timeFraction), 2), new Microsoft.Xna.Framework.Rectangle(0, 0, 1, 1), player.mColor);

                Microsoft.Xna.Framework.Vector3 position = new Microsoft.Xna.Framework.Vector3(pos.X * timeFraction, pos.Y, 0);
                Microsoft.Xna.Framework.Vector4 particleCol = player.mColor.ToVector4();
                Microsoft.Xna.Framework.Vector3 velocity = new Microsoft.Xna.Framework.Vector3();
                // A glow spawns at the tip of the line with an x velocity from -350 to -26 and a y
                // velocity from -4 to 3, since Next excludes its upper bound.
                velocity.X = mGame.mRand.Next(-350, -25);
                velocity.Y = mGame.mRand.Next(-4, 4);
                velocity.Z = 0;

                mGame.mParticleSystem.AddDirectionalExpandingParticle(position, velocity,
                     mGame.mRenderObjects.mSmallGlow, false, false, 0.95f, 5, particleCol, 0, 256, 0.4f);

                // The leader also gets a glow at a random point with x from 1000 to 1279 and y
                // from 0 to 719, moving left ten times faster.
                if (i == 0)
                {
                    velocity.X = velocity.X * 10;
                    position.X = mGame.mRand.Next(1000, 1280);
                    position.Y = mGame.mRand.Next(0, 720);
                    mGame.mParticleSystem.AddDirectionalExpandingParticle(position, velocity,
                        mGame.mRenderObjects.mSmallGlow, false, false, 0.95f, 2, particleCol, 0, 2, 1.4f);
                }
            }

            mGame.mSpriteBatch.End();
        }

        public void Update(float timeStep)
        {
            if (mActive)
                mActiveTimer += timeStep;
        }

        public void Activate(ScreenMode currentMode)
        {
            if (mActive)
                return;

            // Clearing the unlocked flag and the OSD particles drops anything left over from the
            // previous showing.
            mDrawTournamentUnlockedString = false;
            
            mGame.mOSDParticleSystem.reset();
            mActive = true;
            mQuitting = false;
            mActiveTimer = 0;

            mCurrentMode = currentMode;
        }

        public float getAlphaFraction()
        {
            // There is no fade-out: the fraction rises from 0 to 1 over 0.8 s and then stays at 1.
            float tempFrac = mActiveTimer / mTextFadeInTime;
            if (tempFrac > 1.0f)
                tempFrac = 1.0f;

            return tempFrac;
        }

    }
}
