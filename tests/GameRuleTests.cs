/*
 * Checks game rules inside a running Game1: each test reaches the main menu, sometimes enters a
 * race, sets public fields directly and asserts race ranking, points, best places, AI steering,
 * beat-timed sound and tournament unlocks. Scripts yield nested waits (ToMainMenu, ToRace, Until,
 * Frames) that TestGame's runner steps once per drawn frame, so an assertion after a yield sees at
 * least one more frame of game updates. AtTheMenu runs a synchronous test body once the menu is
 * up, and Finish drives a Player's own race-completion calls outside any race.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;
using static RaldeRex.Tests.GameJobTests;
using static RaldeRex.Tests.TestGame;

namespace RaldeRex.Tests
{
    /// <summary>
    /// The rules the jobs rest on, in a running game.
    /// </summary>
    public class GameRuleTests
    {
        /// <summary>
        /// lTest runs inside a single script step, so no game frame passes while it runs. The
        /// script ends right after it, and the runner exits the game on that same frame.
        /// </summary>
        static void AtTheMenu(System.Action<Game1> lTest)
        {
            PlayGame(Script);

            IEnumerable<object> Script(Game1 lGame)
            {
                yield return ToMainMenu(lGame);
                lTest(lGame);
            }
        }

        [Fact]
        public void RacersRankByDistanceLapByLapAndFinishersKeepTheirPlaces()
        {
            PlayGame(Script);

            IEnumerable<object> Script(Game1 lGame)
            {
                yield return ToMainMenu(lGame);
                yield return ToRace(lGame, 0, 0);
                // One lap in world units is the map width in tiles times the tile width. Racers
                // are placed at whole multiples of it along X.
                float lrLap = lGame.getCurrentLevel().MapWidth * lGame.getCurrentLevel().TileWidth;
                Player lFifth = lGame.mPlayers[5];
                Player lSixth = lGame.mPlayers[6];

                // Two laps plus 100 puts player 5 ahead of everyone still on the first lap, so it
                // should rank first (0) with two laps counted but not yet finished.
                lFifth.mPosition.X = 2 * lrLap + 100;
                yield return null;
                Assert.Equal(0, lFifth.mRacePosition);
                Assert.Equal(2, lFifth.mCurrentLap);
                Assert.False(lFifth.mFinishedRace);

                // Just past three laps counts as finishing. First place is expected to be worth 10
                // points.
                lFifth.mPosition.X = 3 * lrLap + 1;
                yield return null;
                Assert.True(lFifth.mFinishedRace);
                Assert.Equal(10, lFifth.mTournamentPoints);

                // Player 6 ends further along than player 5 but finishes later, so it gets final
                // place 1 and 8 points while player 5 keeps place 0. Finishing order, not
                // distance, ranks the finishers, and player 0 must rank behind both.
                lSixth.mPosition.X = 3 * lrLap + 500;
                yield return null;
                Assert.Equal(1, lSixth.mFinalRacePosition);
                Assert.Equal(0, lFifth.mRacePosition);
                Assert.Equal(8, lSixth.mTournamentPoints);
                Assert.True(lGame.mPlayers[0].mRacePosition >= 2);
            }
        }

        [Fact]
        public void AnAIRacerSteersTowardsTheWaypointItTakesAsItsNext()
        {
            PlayGame(Script);

            IEnumerable<object> Script(Game1 lGame)
            {
                yield return ToMainMenu(lGame);
                yield return ToRace(lGame, 0, 0);
                Player lRacer = lGame.mPlayers[4];
                // mNextWaypoint is private, so it is read by reflection. It stays null until the
                // AI picks a waypoint, hence the wait of about a second of frames below.
                FieldInfo lNextWaypoint = typeof(Player).GetField("mNextWaypoint", BindingFlags.NonPublic | BindingFlags.Instance);
                yield return Until(() => lNextWaypoint.GetValue(lRacer) != null, 60);
                AIController.AIWaypoint lWaypoint = (AIController.AIWaypoint)lNextWaypoint.GetValue(lRacer);
                // Racers advance along X, so the vertical gap shows steering. The test expects it
                // to shrink within 30 frames.
                float lrGap = Math.Abs(lWaypoint.mPosition.Y - lRacer.mPosition.Y);
                yield return Frames(30);
                Assert.True(Math.Abs(lWaypoint.mPosition.Y - lRacer.mPosition.Y) < lrGap);
            }
        }

        [Fact]
        public void PlacesScorePointsAndAHumansBestPlaceIsKept()
        {
            AtTheMenu(lGame =>
            {
                // The test expects this tournament and race number to file the best place under
                // mBestPositionInRace index 6.
                lGame.mCurrentRaceType = Game1.RaceType.PvE;
                lGame.mTournamentIndex = 1;
                lGame.mTournamentRaceNumber = 2;
                // Each of players 0 to 7 finishes in place 0 to 7 with its tally reset, so the
                // array is the points table by place.
                int[] laPoints = Enumerable.Range(0, 8).Select(lnPlace => Finish(lGame.mPlayers[lnPlace], lnPlace, false)).ToArray();
                Assert.Equal(new[] { 10, 8, 6, 5, 4, 3, 2, 1 }, laPoints);

                Player lHuman = lGame.mPlayers[0];
                lHuman.mHuman = true;
                // Points are kept and the player is human, so the best place is tracked: 3rd
                // (index 2) then 5th leaves 2, and 2nd (index 1) replaces it.
                Finish(lHuman, 2, true);
                Finish(lHuman, 4, true);
                Assert.Equal(2, lGame.mBestPositionInRace[6]);
                Finish(lHuman, 1, true);
                Assert.Equal(1, lGame.mBestPositionInRace[6]);
                // Finishing also files a high score for race 6, where the signed-in gamer should
                // now rank first.
                Assert.Equal(0, lGame.mHighScores.GetGlobalPosition(Gamer.SignedInGamers[0].Gamertag, 6));

                lGame.mCurrentRaceType = Game1.RaceType.Swarm;
                // In a Swarm race even first place is expected to earn nothing.
                Assert.Equal(0, Finish(lGame.mPlayers[3], 0, false));
            });
        }

        /// <summary>Finishes a racer in the given place; the points it earned.</summary>
        static int Finish(Player lPlayer, int lnPlace, bool lbKeepPoints)
        {
            // Reset clears the racer's race state first. When points are not kept, ResetTournament
            // also zeroes the tally, so the return value is just this race's points.
            lPlayer.Reset();
            if (!lbKeepPoints)
            {
                lPlayer.ResetTournament();
            }
            lPlayer.mRacePosition = lnPlace;
            // RaceComplete is called twice, yet the test at 90 expects single-race amounts, so a
            // second call must add nothing.
            lPlayer.RaceComplete();
            lPlayer.RaceComplete();
            return lPlayer.mTournamentPoints;
        }

        [Fact]
        public void QuantisedSoundsWaitForTheNextSixteenthOfTheBeat()
        {
            PlayGame(Script);

            IEnumerable<object> Script(Game1 lGame)
            {
                yield return ToMainMenu(lGame);
                // Waiting for the count to turn from 0 to 1 makes the request land just after a
                // beat starts, so its timing is known.
                yield return Until(() => lGame.mnBeats == 0);
                yield return Until(() => lGame.mnBeats == 1);
                SFXInstance lSound = new SFXInstance(lGame.mRenderObjects.mSnare.SFX, 1);
                lGame.RequestQuantisedSound(lSound, 1.0f, 0);
                // The request does not play at once: slot 0 of the instance is still empty.
                Assert.Null(lSound.instance[0]);
                yield return Until(() => lGame.mnBeats == 2);
                // By beat 2 the sound has started. The test also expects mrNormalisedKick below
                // 0.75 here and above 0.75 by beat 4.
                Assert.NotNull(lSound.instance[0]);
                Assert.True(lGame.mrNormalisedKick < 0.75f);
                yield return Until(() => lGame.mnBeats == 4);
                Assert.True(lGame.mrNormalisedKick > 0.75f);
            }
        }

        [Fact]
        public void OnlyAHumanLeadingTheFinalStandingsUnlocksTheNextTournament()
        {
            PlayGame(Script);

            IEnumerable<object> Script(Game1 lGame)
            {
                yield return ToMainMenu(lGame);
                lGame.mCurrentGameMode = Game1.GameMode.Tournament;
                lGame.mCurrentRaceType = Game1.RaceType.PvE;
                lGame.mPlayers[0].mHuman = true;
                // Human player 0 has 10 points, behind AI player 3 with 20.
                lGame.mPlayers[0].mTournamentPoints = 10;
                lGame.mPlayers[3].mTournamentPoints = 20;

                lGame.mTournamentPositions.Activate(TournamentPositions.ScreenMode.FinalStandings);
                yield return Frames(10);
                // Final standings with the human second unlock nothing.
                Assert.False(lGame.mTournamentsUnlocked[1]);

                // Disable comes before each Activate, so the screen starts over in the new mode.
                lGame.mTournamentPositions.Disable();
                lGame.mPlayers[0].mTournamentPoints = 30;
                lGame.mTournamentPositions.Activate(TournamentPositions.ScreenMode.CurrentStandings);
                yield return Frames(10);
                // The human now leads with 30, but current standings alone do not unlock.
                Assert.False(lGame.mTournamentsUnlocked[1]);

                lGame.mTournamentPositions.Disable();
                lGame.mTournamentPositions.Activate(TournamentPositions.ScreenMode.FinalStandings);
                yield return Frames(10);
                // Final standings with the human leading unlock tournament 1 only.
                Assert.True(lGame.mTournamentsUnlocked[1]);
                Assert.False(lGame.mTournamentsUnlocked[2]);
            }
        }
    }
}
