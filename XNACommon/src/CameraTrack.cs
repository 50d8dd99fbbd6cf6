/*
 * Moves a camera along a timed list of nodes, placing its position and look-at target on a
 * straight line between the current node and the next, and lets that track be edited live from the
 * keyboard and saved as XML. Init builds a default track and stores the storage device, and Load
 * then replaces those nodes with a saved file if one exists. Each frame Update turns the track
 * time into a fraction along the current segment and positions the camera through UpdateCamera. It
 * then either advances time and node countdown (play) or applies the edit keys (edit mode). Render
 * draws a status line, plus help text and a node timeline when editing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Xna.Framework.Storage;


namespace XNACommon
{
    public class CameraTrack
    {
        /// <summary>
        /// Number of nodes Init creates, and the node count used afterwards for stepping limits and
        /// for the timeline labels.
        /// </summary>
        const int V_MAX_CAMERA_NODES = 64;

        CameraTrackData mTrackData;

        float mAspectRatio;

        ContentManager mContent;

        bool mbInEditMode;

        /// <summary>
        /// Play-mode countdown in seconds; when it reaches zero Update calls MoveToNextNode, so the
        /// segment index advances by this countdown while the lerp fraction comes from mrTrackTime.
        /// </summary>
        float mrTimeUntilNextNode;
        /// <summary>
        /// Screen width in pixels, set from outside; help text is right-aligned 300 pixels from it
        /// and the timeline is scaled to it.
        /// </summary>
        public float mrGraphicsX;
        /// <summary>
        /// Screen height in pixels, set from outside; only used to place the "Saved" banner a
        /// quarter of the way down.
        /// </summary>
        public float mrGraphicsY;

        /// <summary>
        /// Seconds since the start of the track. It stops at mrTotalTime, and in edit mode it is
        /// clamped to the range 0 to mrTotalTime.
        /// </summary>
        float mrTrackTime;
        /// <summary>
        /// Set in Init to the time of the last default node; LoadFromDisk leaves it unchanged.
        /// </summary>
        public float mrTotalTime;

        /// <summary>
        /// Index of the segment's end node; Update resets it to mnCurrentNode + 1 at its start and
        /// again after editing.
        /// </summary>
        int mnNextNode;
        /// <summary>
        /// Node count that the play and edit limits check against; Init sets it to
        /// V_MAX_CAMERA_NODES and LoadFromDisk leaves it unchanged.
        /// </summary>
        int mnNumNodes;
        /// <summary>
        /// Index of the segment's start node, which is also the node the edit keys change.
        /// </summary>
        int mnCurrentNode;


        /// <summary>
        /// Outputs of UpdateCamera, read by callers through GetPos and GetTarget.
        /// </summary>
        Vector3 mCameraPos;
        Vector3 mCameraTarget;

        /// <summary>
        /// Fraction of the way from the current node to the next, as worked out by Update and shown
        /// by Render.
        /// </summary>
        float mrLerp;

        SpriteFont mFont;
        SpriteBatch mSpriteBatch;

        /// <summary>
        /// Stepping latches set by NumPad9 (next) and NumPad7 (previous); each stays set across
        /// frames until the track time reaches the node, so one press moves a whole segment. Each
        /// is only set while the other is clear.
        /// </summary>
        bool mbMoveToNextNode;
        bool mbMoveToPrevNode;


        /// <summary>
        /// Frame countdown for the "Saved" banner: P sets it to 100 and each edit-mode Update takes
        /// one off.
        /// </summary>
        int mnShowSaved;

        /// <summary>
        /// File name inside the storage container; it must be set before Load, SaveToDisk or
        /// LoadFromDisk.
        /// </summary>
        public string mCameraTrackFileName;


        /// <summary>
        /// Storage device given to Init; both disk methods open their container on it.
        /// </summary>
        StorageDevice mDevice;

        /// <summary>
        /// Externally turn edit mode on and off - done by deug menu on edit track. The countdown to
        /// the next node is taken again from the track time, which editing may have moved.
        /// </summary>
        /// <param name="lbEditMode"></param>
        public void SetEditMode(bool lbEditMode)
        {
            mbInEditMode = lbEditMode;
            mrTimeUntilNextNode = mTrackData.maNodes[mnCurrentNode + 1].mTime - mrTrackTime;
        }

        /// <summary>
        /// Get the track back to it's beginning
        /// </summary>
        public void Rewind()
        {
            // Countdown restarts at node 1's time, which equals the segment length only when node
            // 0 sits at time 0.
            mrTrackTime = 0.0f;
            mnCurrentNode = 0;
            mnNextNode = 1;
            mrTimeUntilNextNode = mTrackData.maNodes[1].mTime;
        }

        public CameraTrack()
        {
            mTrackData = new CameraTrackData();
        }


        public Vector3 GetPos()
        {
            return mCameraPos;
        }

        /// <summary>
        /// Vector of where the camera should be looking
        /// </summary>
        /// <returns></returns>
        public Vector3 GetTarget()
        {
            return mCameraTarget;
        }


        /// <summary>
        /// Must run before Load, since it sets the content manager and storage device that Load and
        /// the disk methods use.
        /// </summary>
        public void Init(float aspectRatio, ContentManager Content, SpriteBatch lSpriteBatch, StorageDevice device)
        {
            mDevice = device;
            mAspectRatio = aspectRatio;
            mContent = Content;
            mSpriteBatch = lSpriteBatch;

            mnNumNodes = 2;

            Vector3 lFrom = new Vector3(0.0f, 0.0f, -200.0f);
            Vector3 lTarg = new Vector3(0.0f, 0.0f, 0.0f);

            // Every default node gets the same position and target, given times 0, 10, 20 and so
            // on, so the default track holds the camera still.
            for (int i = 0; i < V_MAX_CAMERA_NODES; i++)
            {
                mTrackData.AddNode(lFrom, lTarg, i * 10);
            }

            mnNumNodes = V_MAX_CAMERA_NODES;

            // Start at 'the beginning'
            mrTrackTime = 0.0f;
            mrTotalTime = mTrackData.maNodes[V_MAX_CAMERA_NODES-1].mTime;

            mnCurrentNode = 0;
            mnNextNode = 1;
            mbMoveToNextNode = false;
            mbMoveToNextNode = false;
            mnShowSaved = 0;

            mrTimeUntilNextNode = mTrackData.maNodes[1].mTime;

            // Places the camera exactly on node 0 before the first Update.
            UpdateCamera(0.0f);
        }

        /// <summary>
        /// Linear interpolation between the current and next node. With node 0 at z -200, node 1 at
        /// z -100 and lrLerp 0.25, the camera goes to z -175. When the next index equals the node
        /// count the camera keeps its previous values.
        /// </summary>
        private void UpdateCamera(float lrLerp)
        {
            if (mnNextNode == mnNumNodes)
            {
                return;
            }

            Vector3 diffPos;
            diffPos = mTrackData.maNodes[mnNextNode].mPos - mTrackData.maNodes[mnCurrentNode].mPos;


            Vector3 diffTarget;
            diffTarget = mTrackData.maNodes[mnNextNode].mTarget - mTrackData.maNodes[mnCurrentNode].mTarget;

            diffPos *= lrLerp;
            diffTarget *= lrLerp;

            mCameraPos = mTrackData.maNodes[mnCurrentNode].mPos + diffPos;
            mCameraTarget = mTrackData.maNodes[mnCurrentNode].mTarget + diffTarget;
        }

        /// <summary>
        /// Load sprite font, and file defining track.
        /// </summary>
        public void Load()
        {
            mFont = mContent.Load<SpriteFont>("Courier New");
            // A saved track replaces the default nodes that Init built. Init must run before Load,
            // since the storage device is set there.
            LoadFromDisk();
        }


        /// <summary>
        /// Creates or overwrites the file with the whole node set serialized as XML; mDevice must
        /// already be set by Init.
        /// </summary>
        public void SaveToDisk()
        {
            using (StorageContainer _container = mDevice.OpenContainer("X-Fighter"))
            {
                string filename = Path.Combine(_container.Path, mCameraTrackFileName);

                using (FileStream file = File.Open(filename, FileMode.Create))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(CameraTrackData));
                    serializer.Serialize(file, mTrackData);
                }
            }
        }

        /// <summary>
        /// On success the node set becomes a new object read from the file, and any in-memory edits
        /// are lost.
        /// </summary>
        public void LoadFromDisk()
        {
            using (StorageContainer _container = mDevice.OpenContainer("X-Fighter"))
            {
                string filename = Path.Combine(_container.Path, mCameraTrackFileName);

                // Until a track file is saved, the track keeps the nodes it has.
                if (!File.Exists(filename))
                {
                    return;
                }

                using (FileStream file = File.Open(filename, FileMode.Open))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(CameraTrackData));
                    mTrackData = ((CameraTrackData)(serializer.Deserialize(file)));
                }
            }
        }


        /// <summary>
        /// Calls Begin and End on the shared SpriteBatch itself, so it must be called outside any
        /// other Begin/End pair on that batch.
        /// </summary>
        public void Render()
        {
            string strTime;

            if (mbInEditMode)
            {
                mSpriteBatch.Begin();
                strTime = "Current Time [" + mrTrackTime + "] - Lerp [" + mrLerp + "]";
                DrawString(strTime, 0.0f, 0.0f, Color.LightGreen, 1.0f);

                strTime = "Camera Pos [" + mCameraPos.X + ":"
                                    + mCameraPos.Y + ":"
                                    + mCameraPos.Z + "]";
                DrawString(strTime, 0.0f, 32.0f, Color.LightGreen, 1.0f);
                DrawString("Current Node [" + mnCurrentNode + "]", 0.0f, 64.0f, Color.LightGreen, 1.0f);

                DrawString("WASD    - Move Camera", mrGraphicsX - 300.0f, 0.0f, Color.LightGreen, 1.0f);
                DrawString("Cursors - Aim Camera", mrGraphicsX - 300.0f, 16.0f, Color.LightGreen, 1.0f);
                DrawString("P - Save Track", mrGraphicsX - 300.0f, 32.0f, Color.LightGreen, 1.0f);
                if (mnShowSaved > 0)
                {
                    DrawString("Saved", 0.0f, mrGraphicsY / 4.0f, Color.Goldenrod, 4.0f);
                }

                float lrScale;

                // Converts track seconds to screen pixels, so the whole track spans the screen width.
                // With width 1280 and total 630 the scale is about 2.03, so node 1 at 10 seconds is
                // drawn near x 20.
                lrScale = mrGraphicsX / mrTotalTime;

                // Draw Timeline
                for (int i = 0; i < 96; i++)
                {
                    DrawString("-", (i*8), 500.0f, Color.DarkGray, 0.75f);
                }

                // Draw node positions on time line
                for (int i = 0; i < mnNumNodes; i++)
                {
                    // Each label is placed at its node's time times lrScale, so nodes bunch
                    // together or spread out with their timing.
                    DrawString("[" + i + "]", mTrackData.maNodes[i].mTime * lrScale, 500.0f, Color.LightGoldenrodYellow, 1.0f);
                }

                // Draw the current tick
                DrawString(" |", mrTrackTime * lrScale, 492.0f, Color.White, 2.0f);
  
                mSpriteBatch.End();
            }
            else
            {
                mSpriteBatch.Begin();
                strTime = "Current Time [" + mrTrackTime + "] - Lerp [" + mrLerp + "]";
                DrawString(strTime, 0.0f,0.0f, Color.LightGreen, 1.0f);
                mSpriteBatch.End();
            }
        }

        /// <summary>
        /// Draws the text twice at the same depth: first in black shifted two pixels right and down
        /// as a shadow, then in the given colour, which lands on top because it is drawn later.
        /// </summary>
        private void DrawString(string lString, float lrX, float lrY, Color lCol, float lrScale)
        {
            Vector2 FontOrigin, ScreenPos, ShiftPos;

            FontOrigin = new Vector2(0.0f, 0.0f); 
            ScreenPos = new Vector2(lrX, lrY);
            ShiftPos = new Vector2(2.0f, 2.0f);

                    mSpriteBatch.DrawString( mFont,
                             lString,
                             (ScreenPos + ShiftPos),
                             Color.Black, 
                             0.0f,
                             FontOrigin,
                             lrScale, 
                             SpriteEffects.None, 
                             0.5f);

                    mSpriteBatch.DrawString(mFont,
                             lString,
                             ScreenPos,
                             lCol,
                             0.0f,
                             FontOrigin,
                             lrScale,
                             SpriteEffects.None,
                             0.5f);
            }




        /// <summary>
        /// Work out: mrLerp - Depending on how long to wait until new node.
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(GameTime gameTime, Vector3 lCamPos, Vector3 lCamTarg )
        {
            // Re-derived every frame, so any change to mnCurrentNode by the editing below is
            // picked up here next frame.
            mnNextNode = mnCurrentNode + 1;

            if (mnCurrentNode == 0)
            {
                // Treats node 0 as time 0, so the fraction is simply the track time over node 1's
                // time; at 2.5 seconds with node 1 at 10 this gives 0.25.
                mrLerp = mrTrackTime / mTrackData.maNodes[mnNextNode].mTime;
            }
            else
            {
                float lrDiffNodes;
                float lrDiffOpToNext;
                // For nodes at 20 and 30 seconds and a track time of 27, this gives 7 / 10 = 0.7.
                lrDiffNodes = mTrackData.maNodes[mnNextNode].mTime - mTrackData.maNodes[mnCurrentNode].mTime;
                lrDiffOpToNext = mrTrackTime - mTrackData.maNodes[mnCurrentNode].mTime;
                if( lrDiffOpToNext == 0.0f )
                {
                    mrLerp = 0.0f;
                }
                else
                {
                    mrLerp = ( lrDiffOpToNext / lrDiffNodes);
                }

                if( mrLerp < -0.1f )
                {
                    int N = 0; 
                    int M = 1; 
                    M/=N;
                }

                if( mrLerp > 1.1f )
                {
                    int N = 0; 
                    int M = 1; 
                    M/=N;
                }
            }
            // Uses the track time as it stood before this frame's advance or edit step.
            UpdateCamera(mrLerp);

            if (mbInEditMode == false)
            {
                // Countdown and track time move by the same elapsed seconds, so both reach a
                // node's time together.
                mrTimeUntilNextNode -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (mrTimeUntilNextNode <= 0.0f)
                {
                    MoveToNextNode();
                }

                mrTrackTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            if (mbInEditMode)
            {
                if (mnShowSaved > 0)
                {
                    mnShowSaved--;
                }


                if (!mbMoveToNextNode)
                {
                    KeyboardState ksNode = Keyboard.GetState();
                    if (ksNode.IsKeyDown(Keys.NumPad7) == true)
                    {
                        mbMoveToPrevNode = true;
                    }
                }

                if (!mbMoveToPrevNode)
                {
                    KeyboardState ksNode = Keyboard.GetState();
                    if (ksNode.IsKeyDown(Keys.NumPad9) == true)
                    {
                        mbMoveToNextNode = true;
                    }
                }


                if (mbMoveToPrevNode)
                {
                    // Stepping back moves the track time toward the current node's time. The step
                    // is the distance to the next node over 200, with a minimum of 0.2 seconds;
                    // between nodes at 10 and 20 from 19 seconds it is 0.2 each frame, so 45
                    // frames.
                    if (mrTrackTime > mTrackData.maNodes[mnCurrentNode].mTime)
                    {
                        float lrDiff = (mTrackData.maNodes[mnNextNode].mTime - mrTrackTime) / 200.0f;

                        if (lrDiff < 0.2f)
                        {
                            lrDiff = 0.2f;
                        }

                        mrTrackTime -= lrDiff;
                    }
                    else
                    {
                        // Snaps onto the current node, then makes the previous node current,
                        // stopping at node 0, and clears the latch.
                        mrTrackTime = mTrackData.maNodes[mnCurrentNode].mTime;
                        if (mnCurrentNode > 0)
                        {
                            mnCurrentNode--;
                        }

                        mbMoveToPrevNode = false;
                    }
                }


                if (mbMoveToNextNode)
                {
                    // Forward step uses the same size rule; from 10 seconds with the next node at
                    // 20 the step is 0.05, raised to 0.2, so 50 frames to arrive.
                    if (mrTrackTime < mTrackData.maNodes[mnNextNode].mTime)
                    {
                        float lrDiff = (mTrackData.maNodes[mnNextNode].mTime - mrTrackTime) / 200.0f;

                        if (lrDiff < 0.2f)
                        {
                            lrDiff = 0.2f;
                        }

                        mrTrackTime += lrDiff;
                    }
                    else
                    {
                        // Snaps exactly onto the next node so the following lerp starts at 0.
                        mrTrackTime = mTrackData.maNodes[mnNextNode].mTime;
                        // The last node is reached as the end of the last segment, so the next
                        // node is never past the node array.
                        if (mnCurrentNode < mnNumNodes - 2)
                        {
                            mnCurrentNode++;
                        }

                        mbMoveToNextNode = false;
                    }
                }

                // Each held key moves the current node's position by one unit per frame; the arrow
                // keys and PageUp/PageDown below move its target the same way.
                KeyboardState ks = Keyboard.GetState();
                if (ks.IsKeyDown(Keys.W))
                {
                    mTrackData.maNodes[mnCurrentNode].mPos.Z += 1.0f;
                }

                ks = Keyboard.GetState();
                if (ks.IsKeyDown(Keys.S))
                {
                    mTrackData.maNodes[mnCurrentNode].mPos.Z -= 1.0f;
                }

                ks = Keyboard.GetState();
                if (ks.IsKeyDown(Keys.A))
                {
                    mTrackData.maNodes[mnCurrentNode].mPos.X += 1.0f;
                }

                ks = Keyboard.GetState();
                if (ks.IsKeyDown(Keys.D))
                {
                    mTrackData.maNodes[mnCurrentNode].mPos.X -= 1.0f;
                }

                ks = Keyboard.GetState();
                if (ks.IsKeyDown(Keys.Q))
                {
                    mTrackData.maNodes[mnCurrentNode].mPos.Y += 1.0f;
                }

                ks = Keyboard.GetState();
                if (ks.IsKeyDown(Keys.E))
                {
                    mTrackData.maNodes[mnCurrentNode].mPos.Y -= 1.0f;
                }


                ks = Keyboard.GetState();
                if (ks.IsKeyDown(Keys.Up))
                {
                    mTrackData.maNodes[mnCurrentNode].mTarget.Z += 1.0f;
                }

                ks = Keyboard.GetState();
                if (ks.IsKeyDown(Keys.Down))
                {
                    mTrackData.maNodes[mnCurrentNode].mTarget.Z -= 1.0f;
                }

                ks = Keyboard.GetState();
                if (ks.IsKeyDown(Keys.Left))
                {
                    mTrackData.maNodes[mnCurrentNode].mTarget.X += 1.0f;
                }

                ks = Keyboard.GetState();
                if (ks.IsKeyDown(Keys.Right))
                {
                    mTrackData.maNodes[mnCurrentNode].mTarget.X -= 1.0f;
                }

                ks = Keyboard.GetState();
                if (ks.IsKeyDown(Keys.PageDown))
                {
                    mTrackData.maNodes[mnCurrentNode].mTarget.Y -= 1.0f;
                }

                ks = Keyboard.GetState();
                if (ks.IsKeyDown(Keys.PageUp))
                {
                    mTrackData.maNodes[mnCurrentNode].mTarget.Y += 1.0f;
                }

                ks = Keyboard.GetState();
                if (ks.IsKeyDown(Keys.P))
                {
                    // Runs on every frame P is held, saving again each time and restarting the
                    // banner countdown.
                    mnShowSaved = 100;
                    SaveToDisk();
                }

                ks = Keyboard.GetState();
                if (ks.IsKeyDown(Keys.L))
                {
                    // Reloading discards unsaved edits, since the node set is replaced by the
                    // file's contents.
                    LoadFromDisk();
                }


                mnNextNode = mnCurrentNode + 1;
                // Stepping back can pass below zero, so the time is held at 0.
                if (mrTrackTime <= 0)
                {
                    mrTrackTime = 0;
                }
            }

            // Clamping to mrTotalTime stops play, and the editor's stepping, at the last node's
            // time.
            if (mrTrackTime >= mrTotalTime)
            {
                mrTrackTime = mrTotalTime;
            }
        }


        /// <summary>
        /// The last node is reached as the end of the last segment, so play stays on that segment
        /// once it has begun.
        /// </summary>
        public void MoveToNextNode()
        {
            // Stops when the next node is the last one, so the countdown is not refilled and the
            // camera stays on the final segment.
            if (mnNextNode == mnNumNodes - 1)
            {
                return;
            }

            mnNextNode++;
            mnCurrentNode++;

            // The length of the new segment is added to the countdown, so the time by which the
            // last frame overran the node is carried over. For the default nodes that is always
            // 10 seconds.
            mrTimeUntilNextNode += mTrackData.maNodes[mnNextNode].mTime - mTrackData.maNodes[mnCurrentNode].mTime;

            // Puts the camera on the start of the new segment at once; the next Update recomputes
            // the fraction from the track time.
            UpdateCamera(0.0f);
        }
    }
}
