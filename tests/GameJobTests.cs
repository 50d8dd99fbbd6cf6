/*
 * Plays Game1 from its title through each main menu entry, steering it from pad 0 and checking
 * Game1's fields, saved files and drawn pixels along the way. Every test hands PlayGame a script:
 * an iterator that yields steps such as Press, Until and Frames to Run, and yields whole helper
 * scripts (ToMainMenu, ChooseMenuItem, ToRace, PauseAndChoose) as single steps, so a test reads as
 * the path a player takes. Asserts between yields check the game as it stands at that step.
 * Guide.IsTrialMode is static and shared by every game in the process, so the one test that
 * changes it restores it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Stubs;
using Xunit;
using static RaldeRex.Tests.TestGame;

namespace RaldeRex.Tests
{
    /// <summary>
    /// Each of the program's jobs, run from the start through Game1 with pads.
    /// </summary>
    public class GameJobTests
    {
        /// <summary>
        /// Main menu entries counted from the top, as ChooseMenuItem counts DPadDown presses;
        /// pause-menu items are passed as bare numbers instead (0 resume, 1 restart, 2 quit).
        /// </summary>
        const int SINGLE_RACE = 0, TOURNAMENT = 1, SWARM = 2, FORMATION = 3, TUTORIAL = 4, CREDITS = 5, LEADERBOARDS = 6, PURCHASE = 7, QUIT = 8;

        static string Gamertag
        {
            // The stub signs in one local profile named after the system account, so this is the
            // name the game's high score tables are checked under.
            get { return Gamer.SignedInGamers[0].Gamertag; }
        }

        /// <summary>Runs the script in a new Game1 with a fresh save folder.</summary>
        internal static void PlayGame(Func<Game1, IEnumerable<object>> lScript, bool lbGameEnds = false)
        {
            NewGameSession();
            using (Game1 lGame = new Game1())
            {
                // Only the two tests whose script ends by quitting the program pass lbGameEnds as
                // true.
                Run(lGame, lScript(lGame), lbGameEnds);
            }
        }

        internal static IEnumerable<object> ToMainMenu(Game1 lGame)
        {
            // mPressStart is tested for null first because the title screen may not exist yet in
            // the earliest frames.
            yield return Until(() => lGame.mPressStart != null && lGame.mPressStart.mActive);
            yield return Press(0, Buttons.Start);
            yield return Until(() => lGame.mMenu.mEnabled);
        }

        /// <summary>
        /// Assumes the cursor starts on the first entry: for CREDITS (5) this presses DPadDown five
        /// times, then A.
        /// </summary>
        static IEnumerable<object> ChooseMenuItem(int lnItem)
        {
            for (int i = 0; i < lnItem; i++)
            {
                yield return Press(0, Buttons.DPadDown);
            }
            yield return Press(0, Buttons.A);
        }

        /// <summary>From the main menu through track and stream select to the start of a race.</summary>
        internal static IEnumerable<object> ToRace(Game1 lGame, int lnMenuItem, int lnColumn)
        {
            // Each DPadRight moves one track column; the single-race test shows column 1 becoming
            // mTournamentRaceNumber 1. Player Select is given 70 frames before A starts the race.
            yield return ChooseMenuItem(lnMenuItem);
            yield return Until(() => lGame.mLevelSelect.mActive);
            for (int i = 0; i < lnColumn; i++)
            {
                yield return Press(0, Buttons.DPadRight);
            }
            yield return Press(0, Buttons.A);
            yield return Until(() => lGame.mPlayerSelect.mActive);
            yield return Frames(70);
            yield return Press(0, Buttons.A);
            yield return Until(() => lGame.mRaceStarted);
        }

        /// <summary>
        /// Start has to open the pause menu within its own press step, since the assert runs before
        /// any wait.
        /// </summary>
        static IEnumerable<object> PauseAndChoose(Game1 lGame, int lnItem)
        {
            yield return Press(0, Buttons.Start);
            Assert.True(lGame.mPauseMenu.mEnabled);
            yield return ChooseMenuItem(lnItem);
        }

        [Fact]
        public void StartLoadsEveryAssetShowsTheTitleAndPressStartOpensTheMenu()
        {
            PlayGame(Script);

            IEnumerable<object> Script(Game1 lGame)
            {
                yield return Until(() => lGame.mPressStart != null && lGame.mPressStart.mActive);
                Assert.True(lGame.mRenderObjects.mbMusicLoaded);
                Assert.Equal(4, lGame.mRenderObjects.mTournament4.Count);
                Assert.NotNull(lGame.mRenderObjects.mFormationModeMap);
                Assert.NotNull(lGame.mRenderObjects.mFont);
                Assert.NotEmpty(lGame.mValidLogoParticlePositions);
                Assert.Equal(lGame.mValidLogoParticlePositions.Count, lGame.mValidLogoParticleColors.Count);
                Assert.Equal(Game1.RaceType.Attract, lGame.mCurrentRaceType);

                yield return ToMainMenu(lGame);
                // After Start the active gamer is the signed-in profile and the high scores have a
                // storage device.
                Assert.Equal(Gamertag, lGame.mActiveGamerName);
                Assert.NotNull(lGame.mHighScores.mDevice);
                Assert.False(lGame.mRaceStarted);

                // B on the main menu goes back to Press Start and disables the menu.
                yield return Press(0, Buttons.B);
                yield return Until(() => lGame.mPressStart.mActive);
                Assert.False(lGame.mMenu.mEnabled);
            }
        }

        [Fact]
        public void SingleRaceRunsToResultsAndKeepsTheBestPosition()
        {
            PlayGame(Script);

            IEnumerable<object> Script(Game1 lGame)
            {
                yield return ToMainMenu(lGame);
                // Column 1 is the second track, so the race number, best position and high score
                // table all use index 1; one pad means one human player.
                yield return ToRace(lGame, SINGLE_RACE, 1);
                Assert.Equal(Game1.GameMode.SingleRace, lGame.mCurrentGameMode);
                Assert.Equal(1, lGame.mTournamentRaceNumber);
                Assert.Equal(1, lGame.mNumHumanPlayersThisRace);

                yield return Until(() => lGame.mHighscoreTable.isActive());
                Player lHuman = lGame.mPlayers[0];
                Assert.True(lHuman.mHuman && lHuman.mFinishedRace);
                Assert.Equal(lHuman.mFinalRacePosition, lGame.mBestPositionInRace[1]);
                // With a fresh save folder this gamer's time is the only entry, so it ranks first
                // (0), and the stored score is the race time truncated by the int cast.
                Assert.Equal(0, lGame.mHighScores.GetGlobalPosition(Gamertag, 1));
                Assert.Equal((int)lHuman.mFinalRaceTime, lGame.mHighScores.getHighScore(0, 1).Score);

                // B turns from the results to the track's leaderboard; Start carries on from either.
                yield return Press(0, Buttons.B);
                yield return Press(0, Buttons.Start);
                yield return Until(() => lGame.mMenu.mEnabled);
                Assert.False(lGame.mRaceStarted);
                // The high scores file is written under the save root, in a folder named after the
                // game title, by the time the results are left.
                Assert.True(File.Exists(Path.Combine(StorageDevice.sRootPath, lGame.mGameTitle, "HighScores.xml")));
            }
        }

        [Fact]
        public void HighScoresSavedAfterResultsAreLoadedAtTheTitle()
        {
            // Written by the Race script and read by the Title script, which runs in a second
            // Game1 after ResetMonoGame; no NewGameSession comes between, so the first game's save
            // folder is still there.
            int lnRaceTime = 0;
            PlayGame(Race);

            ResetMonoGame();
            using (Game1 lGame = new Game1())
            {
                Run(lGame, Title(lGame));
            }

            IEnumerable<object> Race(Game1 lGame)
            {
                yield return ToMainMenu(lGame);
                yield return ToRace(lGame, SINGLE_RACE, 0);
                yield return Until(() => lGame.mHighscoreTable.isActive());
                lnRaceTime = (int)lGame.mPlayers[0].mFinalRaceTime;
                yield return Press(0, Buttons.Start);
                yield return Until(() => lGame.mMenu.mEnabled);
            }

            IEnumerable<object> Title(Game1 lGame)
            {
                yield return Until(() => lGame.mPressStart != null && lGame.mPressStart.mActive);
                // Scores are not loaded yet at the title: table 0 is empty until Start is pressed,
                // and then holds the earlier race time.
                Assert.Equal(0, lGame.mHighScores.getNumHighScores(0));
                yield return ToMainMenu(lGame);
                Assert.Equal(lnRaceTime, lGame.mHighScores.getHighScore(0, 0).Score);
                Assert.Equal(0, lGame.mHighScores.GetGlobalPosition(Gamertag, 19));
            }
        }

        [Fact]
        public void TournamentRunsFourRacesWithPointsThenReturnsToTheMenu()
        {
            PlayGame(Script);

            IEnumerable<object> Script(Game1 lGame)
            {
                yield return ToMainMenu(lGame);
                yield return ToRace(lGame, TOURNAMENT, 0);
                Assert.Equal(Game1.GameMode.Tournament, lGame.mCurrentGameMode);

                for (int lnRace = 0; lnRace < 4; lnRace++)
                {
                    Assert.Equal(lnRace, lGame.mTournamentRaceNumber);
                    yield return Until(() => lGame.mHighscoreTable.isActive());
                    yield return Press(0, Buttons.Start);
                    yield return Until(() => lGame.mTournamentPositions.isActive());
                    // After the positions screen the game either starts the next race or, after
                    // the fourth, returns to the menu; the loop waits for whichever comes first.
                    yield return Until(() => lGame.mRaceStarted || lGame.mMenu.mEnabled);
                }

                // The points per race sum to 39, so four races hand out 156 in total however they
                // were shared.
                Assert.True(lGame.mMenu.mEnabled);
                // Every race gives out 10, 8, 6, 5, 4, 3, 2 and 1 points.
                Assert.Equal(4 * 39, lGame.mPlayers.Sum(lPlayer => lPlayer.mTournamentPoints));
            }
        }

        [Fact]
        public void PauseMenuUnpausesRestartsForAPointAndQuitsTheRace()
        {
            PlayGame(Script);

            IEnumerable<object> Script(Game1 lGame)
            {
                yield return ToMainMenu(lGame);
                yield return ToRace(lGame, TOURNAMENT, 0);
                yield return Frames(20);

                yield return Press(0, Buttons.Start);
                Assert.True(lGame.mPauseMenu.mEnabled);
                // X is sampled while paused; 20 more frames must leave it unchanged, and five
                // frames after item 0 resumes it must have grown.
                float lrX = lGame.mPlayers[0].mPosition.X;
                yield return Frames(20);
                Assert.Equal(lrX, lGame.mPlayers[0].mPosition.X);
                yield return ChooseMenuItem(0);
                Assert.False(lGame.mPauseMenu.mEnabled);
                yield return Frames(5);
                Assert.True(lGame.mPlayers[0].mPosition.X > lrX);

                // Item 1 restarts the race and costs the human one tournament point: player 0
                // drops to -1 while player 1 stays at 0, and player 0 goes back to X 0.
                yield return PauseAndChoose(lGame, 1);
                yield return Until(() => lGame.mRaceStartRequired);
                Assert.Equal(-1, lGame.mPlayers[0].mTournamentPoints);
                Assert.Equal(0, lGame.mPlayers[1].mTournamentPoints);
                Assert.Equal(0, lGame.mPlayers[0].mPosition.X);

                yield return Until(() => lGame.mRaceStarted);
                // Item 2 quits to the main menu, leaving no race running or waiting to start.
                yield return PauseAndChoose(lGame, 2);
                yield return Until(() => lGame.mMenu.mEnabled);
                Assert.False(lGame.mRaceStarted || lGame.mRaceStartRequired);

                // Once the fade back from black is over, the closed pause menu is still drawn for
                // up to 3 s, faded out: none of the red "Quit Race" shows where it stood.
                yield return Until(() => !lGame.mPauseMenu.mFadingFromBlack);
                Assert.True(lGame.mPauseMenu.mTimeInactive < 3.0f);
                Color[] laPixels = new Color[400 * 80];
                lGame.GraphicsDevice.GetBackBufferData(new Rectangle(440, 380, 400, 80), laPixels, 0, laPixels.Length);
                Assert.DoesNotContain(laPixels, lPixel => lPixel.R > 180 && lPixel.G < 60 && lPixel.B < 60);
            }
        }

        [Fact]
        public void SwarmModeGivesEachPadTwoStreamsAndMovesOnToTheNextRace()
        {
            PlayGame(Script);

            IEnumerable<object> Script(Game1 lGame)
            {
                yield return ToMainMenu(lGame);
                yield return ChooseMenuItem(SWARM);
                yield return Until(() => lGame.mSwarmSelect.mActive);
                // Holding pad 0's left stick right through Swarm Select is enough to reach a race;
                // up to 900 frames (60 * 15) are allowed, and the stick is centred again once the
                // race is due.
                VirtualGamePads.SetStick(0, true, new Vector2(1, 0));
                yield return Until(() => lGame.mRaceStartRequired, 60 * 15);
                VirtualGamePads.SetStick(0, true, Vector2.Zero);

                Assert.Equal(Game1.RaceType.Swarm, lGame.mCurrentRaceType);
                // Four pads with two streams each make 8 human players; player 3 shares pad 1 and
                // steers with the right stick, while player 2 uses the left.
                Assert.Equal(8, lGame.mNumHumanPlayersThisRace);
                Assert.Equal(1, lGame.mPlayers[3].mPadIndex);
                Assert.True(lGame.mPlayers[2].mUseLeftAnalog && !lGame.mPlayers[3].mUseLeftAnalog);

                yield return Until(() => lGame.mTournamentPositions.isActive());
                yield return Until(() => lGame.mRaceStartRequired);
                // After the positions screen the next race is race 1; the test then quits it
                // through pause item 2.
                Assert.Equal(1, lGame.mTournamentRaceNumber);

                yield return Until(() => lGame.mRaceStarted);
                yield return PauseAndChoose(lGame, 2);
                yield return Until(() => lGame.mMenu.mEnabled);
            }
        }

        [Fact]
        public void FormationModeHandsThePadToTheNextLineEachLoop()
        {
            PlayGame(Script);

            IEnumerable<object> Script(Game1 lGame)
            {
                yield return ToMainMenu(lGame);
                yield return ChooseMenuItem(FORMATION);
                yield return Until(() => lGame.mRaceStarted);
                Assert.Equal(Game1.RaceType.Formation, lGame.mCurrentRaceType);
                Assert.Same(lGame.mRenderObjects.mFormationModeMap, lGame.getCurrentLevel());
                Assert.True(lGame.mPlayers[0].mHuman && !lGame.mPlayers[1].mHuman);

                VirtualGamePads.SetButton(0, Buttons.DPadUp, true);
                yield return Frames(10);
                VirtualGamePads.SetButton(0, Buttons.DPadUp, false);
                yield return Until(() => lGame.mActiveFormationModeLine == 1, 60 * 10);
                Assert.True(!lGame.mPlayers[0].mHuman && lGame.mPlayers[1].mHuman);
                // A line the pad has not steered yet holds its height: no track waypoints here.
                Assert.Equal(350 + 10 * 7, lGame.mPlayers[7].mPosition.Y);
                // The speed bar at the bottom left is drawn for the line the pad steers now.
                Color[] laSpeedBar = new Color[1];
                lGame.GraphicsDevice.GetBackBufferData(new Rectangle(41, lGame.mWindowHeight - 45, 1, 1), laSpeedBar, 0, 1);
                Assert.Equal(lGame.mPlayers[1].mColor, laSpeedBar[0]);

                // Line 0 now replays its recording: it rises again as it did under the pad.
                float lrY = lGame.mPlayers[0].mPosition.Y;
                yield return Frames(20);
                Assert.True(lGame.mPlayers[0].mPosition.Y < lrY);

                yield return PauseAndChoose(lGame, 2);
                yield return Until(() => lGame.mMenu.mEnabled);
            }
        }

        [Fact]
        public void LeaderboardsShowATracksTableAndGoBackToTrackSelect()
        {
            PlayGame(Script);

            IEnumerable<object> Script(Game1 lGame)
            {
                yield return ToMainMenu(lGame);
                yield return ChooseMenuItem(LEADERBOARDS);
                // Leaderboards reuse Track Select with the mode set to ViewingLeaderboards; A on
                // column 1 shows that track's table without racing.
                yield return Until(() => lGame.mLevelSelect.mActive);
                Assert.Equal(Game1.GameMode.ViewingLeaderboards, lGame.mCurrentGameMode);
                yield return Press(0, Buttons.DPadRight);
                yield return Press(0, Buttons.A);
                yield return Until(() => lGame.mHighscoreTable.isActive());
                Assert.Equal(1, lGame.mTournamentRaceNumber);
                Assert.False(lGame.mRaceStarted);

                // B leaves the table for Track Select, and the second B is pressed before its
                // fade-in ends; the Until shows that it still reaches the menu.
                yield return Press(0, Buttons.B);
                yield return Until(() => lGame.mLevelSelect.mActive);
                // Pressed while Track Select still fades in, the back waits for the fade-in.
                Assert.True(lGame.mFadeToBlackMenu.mFadingFromBlack);
                yield return Press(0, Buttons.B);
                yield return Until(() => lGame.mMenu.mEnabled);
            }
        }

        [Fact]
        public void TutorialShowsItsPagesInTurnThenTheMenu()
        {
            PlayGame(Script);

            IEnumerable<object> Script(Game1 lGame)
            {
                yield return ToMainMenu(lGame);
                yield return ChooseMenuItem(TUTORIAL);
                // The A that chose the entry opens the tutorial; five more presses leave it
                // showing, and the sixth returns to the menu, each checked right after its press.
                for (int i = 0; i < 5; i++)
                {
                    yield return Press(0, Buttons.A);
                    Assert.False(lGame.mMenu.mEnabled);
                }
                yield return Press(0, Buttons.A);
                Assert.True(lGame.mMenu.mEnabled);
            }
        }

        [Fact]
        public void CreditsShowUntilBackReturnsToTheMenu()
        {
            PlayGame(Script);

            IEnumerable<object> Script(Game1 lGame)
            {
                yield return ToMainMenu(lGame);
                yield return ChooseMenuItem(CREDITS);
                // The credits stay up on their own for at least 30 frames; B brings the menu back
                // within its one press.
                yield return Frames(30);
                Assert.False(lGame.mMenu.mEnabled);
                yield return Press(0, Buttons.B);
                Assert.True(lGame.mMenu.mEnabled);
            }
        }

        [Fact]
        public void TrialOpensOnlyTheFirstRowAndQuittingShowsThePurchaseScreen()
        {
            PlayGame(Script, true);

            IEnumerable<object> Script(Game1 lGame)
            {
                // The stub's Guide answers trial unless a test sets otherwise.
                Assert.True(Guide.IsTrialMode);
                yield return ToMainMenu(lGame);
                // Row 1 is unlocked by hand, so only the trial can keep it shut.
                lGame.mTournamentsUnlocked[1] = true;
                yield return ChooseMenuItem(TOURNAMENT);
                yield return Until(() => lGame.mLevelSelect.mActive);
                yield return Press(0, Buttons.DPadDown);
                yield return Press(0, Buttons.A);
                // 70 frames after A on the second row, Track Select is still showing and Player
                // Select never opened.
                yield return Frames(70);
                Assert.True(lGame.mLevelSelect.mActive);
                Assert.False(lGame.mPlayerSelect.mActive);
                yield return Press(0, Buttons.B);
                yield return Until(() => lGame.mMenu.mEnabled);

                // No gamer here is on Live, so the marketplace stays shut and the menu stays.
                yield return ChooseMenuItem(PURCHASE);
                Assert.True(lGame.mMenu.mEnabled);

                // The cursor stayed on Purchase, so one DPadDown (QUIT - PURCHASE = 1) reaches
                // Quit, which in trial leads to Press Start showing the purchase screen.
                yield return ChooseMenuItem(QUIT - PURCHASE);
                yield return Until(() => lGame.mPressStart.mActive);
                Assert.Equal(PressStart.ScreenType.TypePurchase, lGame.mPressStart.mCurrentScreenType);
                yield return Frames(60);
                yield return Press(0, Buttons.A);
                // The condition never holds, so this script ends only when the game does, which is
                // why PlayGame was told the game ends.
                yield return Until(() => false);
            }
        }

        [Fact]
        public void BoughtGameOpensUnlockedRowsAndQuitsAtOnce()
        {
            // Set before the game is made so it sees a bought copy; the finally puts trial back
            // even when an assert throws, since every other test expects it.
            Guide.IsTrialMode = false;
            try
            {
                PlayGame(Script, true);
            }
            finally
            {
                Guide.IsTrialMode = true;
            }

            IEnumerable<object> Script(Game1 lGame)
            {
                yield return ToMainMenu(lGame);
                lGame.mTournamentsUnlocked[1] = true;
                yield return ChooseMenuItem(TOURNAMENT);
                yield return Until(() => lGame.mLevelSelect.mActive);
                yield return Press(0, Buttons.DPadDown);
                yield return Press(0, Buttons.A);
                yield return Until(() => lGame.mPlayerSelect.mActive);
                // mTournamentIndex 1 confirms the second row was taken.
                Assert.Equal(1, lGame.mTournamentIndex);
                yield return Frames(70);
                yield return Press(0, Buttons.B);
                yield return Until(() => lGame.mLevelSelect.mActive);
                yield return Press(0, Buttons.B);
                yield return Until(() => lGame.mMenu.mEnabled);

                // When bought, Quit shows no purchase screen; the script again waits on a
                // condition that never holds until the game exits.
                yield return ChooseMenuItem(QUIT);
                yield return Until(() => false);
            }
        }
    }
}
