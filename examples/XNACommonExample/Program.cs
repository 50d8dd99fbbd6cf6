// Example of the XNACommon jobs the game itself does not use, on input the example makes:
// an INI file read, changed and written; a particle's motion; and a camera track edited with
// the keys it reads (pressed here by the example through the stand-in's SDL key events), saved,
// played and loaded back.
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Stubs;
using XNACommon;

namespace XNACommonExample
{
    class ExampleGame : Game
    {
        /// <summary>
        /// Key codes that SetKey takes for P and W.
        /// </summary>
        const int SDLK_P = 112;
        const int SDLK_W = 119;

        GraphicsDeviceManager mGraphics;
        SpriteBatch mSpriteBatch;
        CameraTrack mTrack;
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
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            mSpriteBatch = new SpriteBatch(GraphicsDevice);
            IniExample();
            ParticleExample();

            mTrack = new CameraTrack();
            mTrack.mCameraTrackFileName = "example-track.xml";
            mTrack.mrGraphicsX = GraphicsDevice.Viewport.Width;
            mTrack.mrGraphicsY = GraphicsDevice.Viewport.Height;
            // Viewport sizes are set on the track before Init.
            mTrack.Init(GraphicsDevice.Viewport.AspectRatio, Content, mSpriteBatch, new StorageDevice());
            // The default track is saved first, so Load reads it back from the file.
            mTrack.SaveToDisk();
            mTrack.Load();
            // Edit mode is on before frame 1, when W goes down, so the held key moves node 0.
            mTrack.SetEditMode(true);
            Console.WriteLine("Camera track: editing node 0, holding W to move it forward");
        }

        static void IniExample()
        {
            // XNAIni is given only the bare name of the file written here under the title
            // location.
            File.WriteAllText(Path.Combine(StorageContainer.TitleLocation, "example.ini"), "[player]\nname=Rex\nlives=3\nspeed=1.5\nboost=true\n");
            XNAIni lIni = new XNAIni("example.ini");
            // The keys read below are looked up in the player section.
            lIni.SetSection("player");
            Console.WriteLine("INI: name " + lIni.GetString("name", "") + ", lives " + lIni.GetInteger("lives", 0) +
                              ", speed " + lIni.GetFloat("speed", 0) + ", boost " + lIni.GetBoolean("boost", false));
            // lives goes from 3 to 4 in memory before WriteToDisk. The second reader then shows
            // what reached the file.
            lIni.SetInteger("lives", lIni.GetInteger("lives", 0) + 1);
            lIni.WriteToDisk();

            XNAIni lWritten = new XNAIni("example.ini");
            lWritten.SetSection("player");
            Console.WriteLine("INI: written and read back, lives " + lWritten.GetInteger("lives", 0));
        }

        static void ParticleExample()
        {
            Particle lParticle = new Particle();
            lParticle.Init(null, 1.0f);
            lParticle.mbBounceOffZeroY = true;
            // The cast picks the model overload. The texture overload would throw on a null sprite
            // when it works out the origin.
            lParticle.Activate(new Vector3(0, 2, 0), new Vector3(4, 0, 0), true, true, 2.0f, (Model)null);
            // At 0.5 s a step and a 2 s life, the loop prints four lines. The particle falls from
            // y 2 to 0.75 and then to -1.74. There its downward 4.93 is flipped upward before
            // gravity takes 2.5 off. The fourth step ends its life.
            while (lParticle.mbActive)
            {
                lParticle.Update(0.5f);
                Console.WriteLine("Particle: at " + lParticle.mPos + ", moving " + lParticle.mMomentum + (lParticle.mbActive ? "" : ", life over"));
            }
        }

        protected override void Update(GameTime gameTime)
        {
            mnFrame++;
            // W is held from frame 1 until frame 31, then P is down for exactly one frame, so it
            // counts as one press.
            if (mnFrame == 1)
            {
                VirtualGamePads.SetKey(SDLK_W, true);
            }
            else if (mnFrame == 31)
            {
                VirtualGamePads.SetKey(SDLK_W, false);
                VirtualGamePads.SetKey(SDLK_P, true);
            }
            else if (mnFrame == 32)
            {
                VirtualGamePads.SetKey(SDLK_P, false);
            }
            else if (mnFrame == 40)
            {
                Console.WriteLine("Camera track: node 0 now at " + mTrack.GetPos() + ", saved with P; playing");
                // Leaving edit mode and rewinding starts playback from the first node.
                mTrack.SetEditMode(false);
                mTrack.Rewind();
            }
            else if (mnFrame == 340)
            {
                // 300 frames after the rewind is 5 seconds at the default 60 updates a second.
                Console.WriteLine("Camera track: 5 seconds in, halfway to node 1, camera at " + mTrack.GetPos());
                CameraTrack lLoaded = new CameraTrack();
                lLoaded.mCameraTrackFileName = mTrack.mCameraTrackFileName;
                lLoaded.Init(GraphicsDevice.Viewport.AspectRatio, Content, mSpriteBatch, new StorageDevice());
                lLoaded.LoadFromDisk();
                // The loaded track is run once with zero elapsed time before GetPos is read.
                lLoaded.Update(new GameTime(), Vector3.Zero, Vector3.Zero);
                Console.WriteLine("Camera track: loaded again, node 0 at " + lLoaded.GetPos());
                Exit();
            }

            // The track is updated every frame, including the frames where keys change.
            mTrack.Update(gameTime, Vector3.Zero, Vector3.Zero);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            mTrack.Render();
            base.Draw(gameTime);
        }
    }
}
