using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RaldeRex.Tests
{
    /// <summary>
    /// Runs a game through its own loop (Game.Run, as Program does) while a script steps once a
    /// frame, with four virtual pads; the script's yields wait a frame each.
    /// </summary>
    public static class TestGame
    {
        /// <summary>
        /// With lbGameEnds the game must quit by itself while the script still waits.
        /// </summary>
        public static void Run(Game lGame, IEnumerable<object> lScript, bool lbGameEnds = false, int lnMaxFrames = 60 * 240)
        {
            VirtualGamePads.Attach(4);
            ScriptComponent lRunner = new ScriptComponent(lGame, lScript.GetEnumerator(), lnMaxFrames);
            lGame.Components.Add(lRunner);
            lGame.Run();
            if (lRunner.mFailure != null)
            {
                throw new Exception("The script failed", lRunner.mFailure);
            }
            Assert.True(lRunner.mbFinished != lbGameEnds, lbGameEnds ? "The game did not quit" : "The game ended before the script did");
        }

        /// <summary>
        /// Call before creating a game: a fresh save folder, and MonoGame reset.
        /// </summary>
        public static string NewGameSession()
        {
            ResetMonoGame();
            return NewSaveFolder();
        }

        /// <summary>
        /// Call before creating another game in this process: clears what MonoGame keeps from the
        /// one before (a GL context it deletes after SDL has stopped, a sound system it takes for
        /// started and the voices that were playing in it, the thread it takes for the UI).
        /// </summary>
        public static void ResetMonoGame()
        {
            ((System.Collections.IList)typeof(GraphicsDevice).GetField("_disposeContexts", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            FieldInfo lSoundState = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
            lSoundState.SetValue(null, Enum.ToObject(lSoundState.FieldType, 0));
            typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetField("_mainThreadId", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, Environment.CurrentManagedThreadId);
            Type lPool = typeof(SoundEffect).Assembly.GetType("Microsoft.Xna.Framework.Audio.SoundEffectInstancePool");
            foreach (string lList in new[] { "_playingInstances", "_pooledInstances" })
            {
                ((System.Collections.IList)lPool.GetField(lList, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            }
        }

        /// <summary>A fresh folder for the storage device's containers.</summary>
        public static string NewSaveFolder()
        {
            string lPath = Path.Combine(Path.GetTempPath(), "RaldeRexTests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(lPath);
            StorageDevice.sRootPath = lPath;
            return lPath;
        }

        public static IEnumerable<object> Until(Func<bool> lCondition, int lnMaxFrames = 60 * 60, [CallerLineNumber] int lnLine = 0)
        {
            for (int i = 0; !lCondition(); i++)
            {
                if (i > lnMaxFrames)
                {
                    throw new TimeoutException("The wait at line " + lnLine + " ran out of time");
                }
                yield return null;
            }
        }

        public static IEnumerable<object> Frames(int lnFrames)
        {
            for (int i = 0; i < lnFrames; i++)
            {
                yield return null;
            }
        }

        /// <summary>A game with nothing in it but a graphics device.</summary>
        public class PlainGame : Game
        {
            public PlainGame()
            {
                new GraphicsDeviceManager(this);
            }
        }

        /// <summary>Down for one frame, then up; the game sees one press.</summary>
        public static IEnumerable<object> Press(int lnPad, Buttons lButton)
        {
            VirtualGamePads.SetButton(lnPad, lButton, true);
            yield return null;
            yield return null;
            VirtualGamePads.SetButton(lnPad, lButton, false);
            yield return null;
            yield return null;
        }

        /// <summary>
        /// Steps the script once a drawn frame (SDL's events are pumped once a drawn frame, while
        /// a slow frame may hold several updates); a script may yield another script, which runs
        /// in its place until it ends.
        /// </summary>
        class ScriptComponent : DrawableGameComponent
        {
            Stack<IEnumerator<object>> maScripts = new Stack<IEnumerator<object>>();
            int mnFramesLeft;
            public Exception mFailure;
            public bool mbFinished;

            public ScriptComponent(Game lGame, IEnumerator<object> lScript, int lnMaxFrames) : base(lGame)
            {
                maScripts.Push(lScript);
                mnFramesLeft = lnMaxFrames;
                DrawOrder = int.MaxValue;
            }

            public override void Draw(GameTime gameTime)
            {
                if (mbFinished || mFailure != null)
                {
                    return;
                }
                try
                {
                    if (--mnFramesLeft < 0)
                    {
                        throw new TimeoutException("The script ran out of frames");
                    }
                    while (maScripts.Count > 0)
                    {
                        IEnumerator<object> lTop = maScripts.Peek();
                        if (!lTop.MoveNext())
                        {
                            maScripts.Pop();
                        }
                        else if (lTop.Current is IEnumerable<object>)
                        {
                            maScripts.Push(((IEnumerable<object>)lTop.Current).GetEnumerator());
                        }
                        else
                        {
                            return;
                        }
                    }
                    mbFinished = true;
                    Game.Exit();
                }
                catch (Exception e)
                {
                    mFailure = e;
                    Game.Exit();
                }
            }
        }
    }
}
