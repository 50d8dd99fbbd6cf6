// Example of the Goals library on goals the example makes: goal types registered, one won with
// its notification shown, the gamer's score, and the goals saved and loaded per gamer and for
// all gamers.
using System;
using System.IO;
using Goals;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace GoalsExample
{
    class ExampleGame : Game
    {
        GraphicsDeviceManager mGraphics;
        GoalComponent mGoals;
        int mnFrame;

        static void Main(string[] args)
        {
            using (ExampleGame lGame = new ExampleGame())
            {
                lGame.Run();
            }
        }

        public ExampleGame()
        {
            mGraphics = new GraphicsDeviceManager(this);
            mGoals = new GoalComponent(this);
            // Being in Components lets the game's own startup call its Initialize. lOwn and lAll
            // below are never added, so they call Initialize themselves.
            Components.Add(mGoals);
        }

        /// <summary>
        /// All three components get these two types in the same order, so a name such as Gold means
        /// the same goal in each.
        /// </summary>
        static void AddGoalTypes(GoalComponent lGoals, Texture2D lIcon)
        {
            lGoals.AddGoalType("First Race", "Finish a race", lIcon, 10);
            lGoals.AddGoalType("Gold", "Win a race", lIcon, 25);
        }

        protected override void LoadContent()
        {
            // A 1 by 1 texture takes a one-element array, so this icon is a single gold pixel.
            Texture2D lIcon = new Texture2D(GraphicsDevice, 1, 1);
            lIcon.SetData(new[] { Color.Gold });
            AddGoalTypes(mGoals, lIcon);
        }

        protected override void Update(GameTime gameTime)
        {
            // The first signed-in gamer plays every part: the goal is won, saved and loaded for
            // this one gamer.
            Gamer lGamer = Gamer.SignedInGamers[0];
            mnFrame++;
            // Frame 1 wins the goal. Frame 360 comes about six seconds later at the default 60
            // updates a second.
            if (mnFrame == 1)
            {
                mGoals.WinGoal(lGamer, "Gold");
                Console.WriteLine(lGamer.Gamertag + " won \"Gold\": " + mGoals.GetGoalDescription("Gold") + ", score " + mGoals.GetGamerGoalScore(lGamer));
            }
            else if (mnFrame == 360)
            {
                string lFolder = Path.Combine(Path.GetTempPath(), "GoalsExample") + "/";
                // CreateDirectory makes the folder if it is missing and does nothing if it exists.
                Directory.CreateDirectory(lFolder);
                mGoals.SaveGoals(lFolder, lGamer);
                // Both files are written before either is loaded, each into a fresh component that
                // has won nothing.
                mGoals.SaveGoals(lFolder);

                GoalComponent lOwn = new GoalComponent(this);
                lOwn.Initialize();
                // The gold icon is taken back from mGoals, because the texture from LoadContent
                // was only a local there.
                AddGoalTypes(lOwn, mGoals.GetGoalIcon(0));
                lOwn.LoadGoals(lFolder, lGamer);
                Console.WriteLine("Loaded from the gamer's file: score " + lOwn.GetGamerGoalScore(lGamer));

                GoalComponent lAll = new GoalComponent(this);
                lAll.Initialize();
                AddGoalTypes(lAll, mGoals.GetGoalIcon(0));
                lAll.LoadGoals(lFolder);
                Console.WriteLine("Loaded from the file for all gamers: score " + lAll.GetGamerGoalScore(lGamer));
                Exit();
            }
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.DarkSlateBlue);
            base.Draw(gameTime);
        }
    }
}
