/*
 * Exercises GoalComponent on its own inside a PlainGame. InGame resets MonoGame's statics, lets
 * one frame pass so the graphics device exists, then runs the test synchronously. Each test builds
 * fresh components with NewGoals and calls Update itself with hand-made GameTime values, because
 * the components are never added to the game. The private notification queue is counted by
 * reflection, and saves go to unique temporary folders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Goals;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using static RaldeRex.Tests.TestGame;

namespace RaldeRex.Tests
{
    /// <summary>
    /// GoalComponent in a running game, for its graphics device and font; each test makes its
    /// own components and drives them itself.
    /// </summary>
    public class GoalsTests
    {
        /// <summary>
        /// The first signed-in gamer, used as the owner of every goal in these tests.
        /// </summary>
        static Gamer Player1
        {
            get { return Gamer.SignedInGamers[0]; }
        }

        /// <summary>
        /// NewGameSession must run before creating a game, because MonoGame keeps static state from
        /// the previous game in the process.
        /// </summary>
        static void InGame(Action<Game> lTest)
        {
            NewGameSession();
            using (PlainGame lGame = new PlainGame())
            {
                Run(lGame, Script());

                IEnumerable<object> Script()
                {
                    // One frame passes before the test body runs.
                    yield return null;
                    lTest(lGame);
                }
            }
        }

        /// <summary>"First" (10 points), "Second" (20) and "Third" (0).</summary>
        static GoalComponent NewGoals(Game lGame)
        {
            // Initialize is called by hand since the component is not in the game's component
            // list. Goals get indexes 0, 1 and 2 in the order they are added below, and "Third"
            // relies on the default score.
            GoalComponent lGoals = new GoalComponent(lGame);
            lGoals.Initialize();
            Texture2D lIcon = new Texture2D(lGame.GraphicsDevice, 1, 1);
            lGoals.AddGoalType("First", "Win one", lIcon, 10);
            lGoals.AddGoalType("Second", "Win two", lIcon, 20);
            lGoals.AddGoalType("Third", "Win three", lIcon);
            return lGoals;
        }

        static int QueuedNotifications(GoalComponent lGoals)
        {
            // goalEvents is private, so it is read by reflection and counted as an ICollection.
            // Each entry is one queued notification.
            return ((ICollection)typeof(GoalComponent).GetField("goalEvents", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lGoals)).Count;
        }

        static string NewFolder()
        {
            // The trailing "/" matters because file names are appended to this path by plain
            // string concatenation below.
            string lPath = Path.Combine(Path.GetTempPath(), "RaldeRexGoals", Guid.NewGuid().ToString()) + "/";
            Directory.CreateDirectory(lPath);
            return lPath;
        }

        [Fact]
        public void GoalScoresMustBeMultiplesOfFiveUpTo250()
        {
            InGame(lGame =>
            {
                GoalComponent lGoals = new GoalComponent(lGame);
                lGoals.Initialize();
                // Assert.Throws needs the exact type, so these must throw plain Exception: 255 is
                // over 250 and 7 is not a multiple of 5.
                Assert.Throws<Exception>(() => lGoals.AddGoalType("Big", "", null, 255));
                Assert.Throws<Exception>(() => lGoals.AddGoalType("Odd", "", null, 7));
                // 250 is accepted, and a null icon is allowed.
                lGoals.AddGoalType("Top", "", null, 250);
                Assert.Equal("Top", lGoals.GetGoalName(0));
            });
        }

        [Fact]
        public void WinningGoalsScoresThemOnceAndQueuesOneNotificationEach()
        {
            InGame(lGame =>
            {
                GoalComponent lGoals = NewGoals(lGame);
                Assert.Equal(0u, lGoals.GetGamerGoalScore(Player1));

                // A name and an index reach two different goals. Winning "First" again adds
                // neither score nor notification: 10 + 20 = 30, with 2 queued.
                lGoals.WinGoal(Player1, "First");
                lGoals.WinGoal(Player1, 1);
                lGoals.WinGoal(Player1, "First");
                Assert.Equal(30u, lGoals.GetGamerGoalScore(Player1));
                Assert.Equal(2, QueuedNotifications(lGoals));

                // Names are case-sensitive, and index 3 is past the three goals. Both fail with
                // IndexOutOfRangeException.
                Assert.Throws<IndexOutOfRangeException>(() => lGoals.WinGoal(Player1, "first"));
                Assert.Throws<IndexOutOfRangeException>(() => lGoals.WinGoal(Player1, 3));
            });
        }

        [Fact]
        public void NotificationsShowInTurnWithAGapBetween()
        {
            InGame(lGame =>
            {
                GoalComponent lGoals = NewGoals(lGame);
                lGoals.WinGoal(Player1, 0);
                lGoals.WinGoal(Player1, 1);

                // A 5.1 s update finishes the first notification. The second still waits after 0.6
                // + 0.6 + 4.9 = 6.1 s more and clears by 6.3 s, which covers the gap plus its own
                // showing time.
                lGoals.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(5.1)));
                Assert.Equal(1, QueuedNotifications(lGoals));
                lGoals.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.6)));
                lGoals.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.6)));
                lGoals.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(4.9)));
                Assert.Equal(1, QueuedNotifications(lGoals));
                lGoals.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.2)));
                Assert.Equal(0, QueuedNotifications(lGoals));
            });
        }

        [Fact]
        public void NotificationPositionStaysInsideTheMiddleBand()
        {
            InGame(lGame =>
            {
                GoalComponent lGoals = NewGoals(lGame);
                Vector2 lStart = lGoals.NotificationPosition;
                // Y is 300 both times, so X = 10 is out of band and is ignored (the value stays
                // lStart), while X = 400 is kept as given.
                lGoals.NotificationPosition = new Vector2(10, 300);
                Assert.Equal(lStart, lGoals.NotificationPosition);
                lGoals.NotificationPosition = new Vector2(400, 300);
                Assert.Equal(new Vector2(400, 300), lGoals.NotificationPosition);
            });
        }

        [Fact]
        public void GamersGoalsSaveAndLoadPerGamerAndForAll()
        {
            InGame(lGame =>
            {
                string lFolder = NewFolder();
                GoalComponent lGoals = NewGoals(lGame);
                lGoals.WinGoal(Player1, "Second");
                // Both the per-gamer file and the all-gamers file go into the same folder, and
                // each load path restores the 20 points on its own.
                lGoals.SaveGoals(lFolder, Player1);
                lGoals.SaveGoals(lFolder);

                GoalComponent lOwn = NewGoals(lGame);
                lOwn.LoadGoals(lFolder, Player1);
                Assert.Equal(20u, lOwn.GetGamerGoalScore(Player1));

                GoalComponent lAll = NewGoals(lGame);
                lAll.LoadGoals(lFolder);
                Assert.Equal(20u, lAll.GetGamerGoalScore(Player1));
                lAll.WinGoal(Player1, "Second");
                // After loading, the goal counts as already won, so winning it again queues
                // nothing.
                Assert.Equal(0, QueuedNotifications(lAll));
            });
        }

        [Fact]
        public void LoadingAFileOfTheOtherKindFails()
        {
            InGame(lGame =>
            {
                string lFolder = NewFolder();
                GoalComponent lGoals = NewGoals(lGame);
                lGoals.SaveGoals(lFolder, Player1);
                // The per-gamer file is the gamertag plus "goals.bdg" and the all-gamers file is
                // "allgoals.bdg". Swapping the names makes each loader read the other kind, which
                // must throw.
                File.Move(lFolder + Player1.Gamertag + "goals.bdg", lFolder + "allgoals.bdg");
                Assert.Throws<Exception>(() => lGoals.LoadGoals(lFolder));

                lFolder = NewFolder();
                lGoals.SaveGoals(lFolder);
                File.Move(lFolder + "allgoals.bdg", lFolder + Player1.Gamertag + "goals.bdg");
                Assert.Throws<Exception>(() => lGoals.LoadGoals(lFolder, Player1));
            });
        }
    }
}
