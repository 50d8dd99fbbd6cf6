/*
 * Keeps the list of AI waypoints for a track that scrolls left to right. It loads a base lap from
 * the title's XML content and appends copies shifted right by the level width, one copy per extra
 * lap. It draws debug markers for each waypoint and picks the nearest usable waypoint for an AI,
 * counting down each waypoint's uses. Saving takes two steps: SaveWaypoints opens the asynchronous
 * storage device selector, and a later Update call finishes the save once the selector completes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Xml;

namespace RaldeRex
{
    public class AIController
    {
        /// <summary>
        /// Supplies the game title, the tournament and race indices, the level size and the sprite
        /// batch that the other methods use.
        /// </summary>
        Game1 mGame;

        /// <summary>
        /// Instances are written and read as a List by XmlSerializer, so each public field becomes
        /// an XML element.
        /// </summary>
        [Serializable]
        public class AIWaypoint
        {
            public Vector2 mPosition;
            public float mRadius;
            public float mHeight;

            /// <summary>
            /// XmlSerializer builds each waypoint with this constructor and then sets only the
            /// elements found in the file, so a missing element keeps its default here (radius 20,
            /// 8 uses, lap 0, Omni).
            /// </summary>
            public AIWaypoint()
            {
                mRadius = 20;
                mMaxUses = 8;
                mLapNo = 0;
                mFacing = Facing.Omni;
            }

            /// <summary>
            /// getNextWaypoint treats Up as valid only when the current Y is not greater than the
            /// waypoint's Y, and Down only when it is not less; Omni accepts either.
            /// </summary>
            public enum Facing
            {
                Up = 0,
                Down = 1,
                Omni = 2
            }
            public Facing mFacing;
            public int mMaxUses;
            /// <summary>
            /// Set to mMaxUses by ResetWaypoints and decremented each time getNextWaypoint picks
            /// this waypoint with markAsUsed.
            /// </summary>
            public int mRemainingUses;
            /// <summary>
            /// Zero for base-lap waypoints and from 1 upward for the shifted copies that
            /// LoadWaypoints makes.
            /// </summary>
            public int mLapNo;
        }

        /// <summary>
        /// Orders waypoints by ascending X only; waypoints with equal X compare equal, and
        /// List.Sort does not keep their order.
        /// </summary>
        public class AIWaypointComparer : IComparer<AIController.AIWaypoint>
        {
            public int Compare(AIController.AIWaypoint one, AIController.AIWaypoint two)
            {
                return one.mPosition.X.CompareTo(two.mPosition.X);
            }
        }

        /// <summary>
        /// Holds the base lap first and the lap copies after it; getNextWaypoint returns indices
        /// into this list.
        /// </summary>
        List<AIWaypoint> mTrackWaypoints;
        /// <summary>
        /// Non-null while a device selector is pending, which makes SaveWaypoints ignore further
        /// requests.
        /// </summary>
        private IAsyncResult mSaveDataResult;

        public AIController(Game1 game)
        {
            mGame = game;
            mTrackWaypoints = new List<AIWaypoint>();
        }

        /// <summary>
        /// Appends an unsorted lap-0 waypoint; sorting happens only when saving.
        /// </summary>
        public void AddWaypoint(Vector2 position, float height)
        {
            AIWaypoint newWaypoint = new AIWaypoint();
            newWaypoint.mPosition = position;
            newWaypoint.mHeight = height;
            mTrackWaypoints.Add(newWaypoint);
        }

        public int getNumWaypoints()
        {
            return mTrackWaypoints.Count();
        }

        public void Update(float timeStep)
        {

            // Polled every frame, so the save finishes on the first Update after the selector
            // completes.
            if (mSaveDataResult != null && mSaveDataResult.IsCompleted)
            {
                // Resets uses first so that the saved mRemainingUses equals mMaxUses for every
                // waypoint.
                ResetWaypoints();

                AIWaypointComparer sorter = new AIWaypointComparer();
                mTrackWaypoints.Sort(sorter);

                // Save the AI waypoints
                System.Console.Out.WriteLine("Saving track AI waypoints...");

                // A cancelled selector gives no device: nothing is saved, and a later save may ask
                // again.
                StorageDevice device = Guide.EndShowStorageDeviceSelector(mSaveDataResult);
                if (device == null)
                {
                    mSaveDataResult = null;
                    return;
                }
                StorageContainer container = device.OpenContainer(mGame.mGameTitle);

                string filename = System.IO.Path.Combine(container.Path, "AIWaypoints.xml");

                // FileMode.Create replaces any earlier AIWaypoints.xml in the container.
                FileStream file = File.Open(filename, FileMode.Create);

                XmlSerializer serializer = new XmlSerializer(typeof(List<AIWaypoint>));
                serializer.Serialize(file, mTrackWaypoints);
                file.Close();

                container.Dispose();

                // Clearing the result allows the next SaveWaypoints call to start a new save.
                mSaveDataResult = null;
            }
        }

        public void ClearWayPoints()
        {
            mTrackWaypoints.Clear();
        }

        /// <summary>
        /// Removes lap copies in place; the index advances only when a waypoint is kept, because
        /// RemoveAt shifts the later items down.
        /// </summary>
        public void ClearTrackDuplicateWayPoints()
        {
            int index = 0;
            while (index < mTrackWaypoints.Count())
            {
                if (mTrackWaypoints[index].mLapNo > 0)
                {
                    mTrackWaypoints.RemoveAt(index);
                }
                else
                {
                    index++;
                }
            }
        }

        /// <summary>
        /// The path uses 1-based numbers, so tournament index 0 and race number 2 read
        /// Content/Levels/Track1_3/AIWaypoints.xml.
        /// </summary>
        public void LoadWaypoints(int numLaps)
        {
            mTrackWaypoints.Clear();
            // Open the waypoints file

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.IgnoreWhitespace = true;
            settings.IgnoreProcessingInstructions = true;
            settings.IgnoreComments = true;
            settings.CloseInput = true;
            try
            {
                using XmlReader textReader = XmlReader.Create(TitleContainer.OpenStream("Content/Levels/Track" + (mGame.mTournamentIndex + 1).ToString() + "_" + (mGame.mTournamentRaceNumber + 1).ToString() + "/AIWaypoints.xml"), settings);

                XmlSerializer serializer = new XmlSerializer(typeof(List<AIWaypoint>));
                // Replaces the list with a new instance; if reading fails before this point, the
                // list stays empty from the Clear above.
                mTrackWaypoints = (List<AIWaypoint>)serializer.Deserialize(textReader);

                mGame.mWaypointSortingInvalid = false;

                // Counted before the loop so that the appended copies are never copied again.
                int numWaypoints = mTrackWaypoints.Count;

                // Level width in pixels, the tile count times the tile width.
                int levelMaxWidth = mGame.getCurrentLevel().MapWidth * mGame.getCurrentLevel().TileWidth;

                // Makes numLaps+1 copies: with numLaps 3, 10 base waypoints and width 2000, laps 1
                // to 4 add 40 copies at X+2000 up to X+8000, giving 50 waypoints.
                for (int laps = 1; laps < numLaps + 2; laps++)
                {
                    for (int wayPoint = 0; wayPoint < numWaypoints; wayPoint++)
                    {
                        AIWaypoint newWayPoint = new AIWaypoint();
                        newWayPoint.mFacing = mTrackWaypoints[wayPoint].mFacing;
                        newWayPoint.mHeight = mTrackWaypoints[wayPoint].mHeight;
                        newWayPoint.mMaxUses = mTrackWaypoints[wayPoint].mMaxUses;
                        newWayPoint.mRadius = mTrackWaypoints[wayPoint].mRadius;
                        newWayPoint.mRemainingUses = mTrackWaypoints[wayPoint].mRemainingUses;
                        newWayPoint.mPosition = mTrackWaypoints[wayPoint].mPosition;
                        newWayPoint.mPosition.X += levelMaxWidth * laps;
                        newWayPoint.mLapNo = laps;
                        mTrackWaypoints.Add(newWayPoint);
                    }
                }
            }
            catch (Exception e)
            {
                System.Console.Out.WriteLine("AI waypoint file not found!");
            }
            // Runs whether or not loading succeeded, so every waypoint starts with its full number
            // of uses.
            ResetWaypoints();

        }

        public void Draw(float timeStep, Vector2 cameraPos)
        {
            foreach (AIWaypoint waypoint in mTrackWaypoints)
            {
                Vector2 hitBarDisplayPos = waypoint.mPosition - cameraPos;

                // Skips waypoints whose radius span lies wholly left or right of the window.
                if (hitBarDisplayPos.X - waypoint.mRadius > mGame.mWindowWidth || hitBarDisplayPos.X + waypoint.mRadius < 0)
                    continue;

                // A bar 2 pixels wide and mHeight tall, rotated by Pi so it extends up and to the
                // left from the waypoint position.
                mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mPixelTexture,
                new Rectangle((int)(waypoint.mPosition.X - cameraPos.X),
                    (int)(waypoint.mPosition.Y - cameraPos.Y),
                    2, (int)(waypoint.mHeight)),
                    new Rectangle(0, 0, 1, 1), Color.Orange,
                MathHelper.Pi, new Vector2(0f, 0f), SpriteEffects.None, 0);

                mGame.DrawStringWithShadow(mGame.mRenderObjects.mFont, waypoint.mPosition - cameraPos, waypoint.mRemainingUses.ToString() + "/" + waypoint.mMaxUses.ToString(), Color.White, 1, true);

                // Draws a fan of 32 lines, each mRadius long; Omni spans Pi/2 to Pi/2+31Pi/32,
                // while Down starts at Pi/2 and Up starts at Pi, each spanning 31Pi/64.
                for (int radius = 0; radius < 32; radius++)
                {

                    float distance = waypoint.mRadius;
                    float facing = 0;

                    if (waypoint.mFacing == AIWaypoint.Facing.Omni)
                    {
                        facing = MathHelper.PiOver2 + (MathHelper.Pi / 32) * radius;
                    }
                    else if (waypoint.mFacing == AIWaypoint.Facing.Down)
                    {
                        facing = MathHelper.PiOver2 + (MathHelper.Pi / 64) * radius;
                    }
                    else if (waypoint.mFacing == AIWaypoint.Facing.Up)
                    {
                        facing = MathHelper.Pi + (MathHelper.Pi / 64) * radius;
                    }

                    mGame.mSpriteBatch.Draw(mGame.mRenderObjects.mPixelTexture,
                        new Rectangle((int)(waypoint.mPosition.X - cameraPos.X),
                            (int)(waypoint.mPosition.Y - cameraPos.Y),
                            (int)(distance), 1),
                            new Rectangle(0, 0, 1, 1), Color.Orange,
                        facing, new Vector2(0f, 0f), SpriteEffects.None, 0);
                }
            }
        }

        public void DeleteWaypoint(AIWaypoint waypoint)
        {
            mTrackWaypoints.Remove(waypoint);
        }

        /// <summary>
        /// Strips the lap copies from the list in memory so only the base lap is saved; it does
        /// nothing while the Guide is showing or a save is already pending.
        /// </summary>
        public void SaveWaypoints()
        {
            if (!Guide.IsVisible && mSaveDataResult == null)
            {
                ClearTrackDuplicateWayPoints();

                mSaveDataResult = Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null);
            }
        }

        public void ResetWaypoints()
        {
            foreach (AIWaypoint waypoint in mTrackWaypoints)
            {
                waypoint.mRemainingUses = waypoint.mMaxUses;
            }
        }

        /// <summary>
        /// Returns null for an index outside the list.
        /// </summary>
        public AIWaypoint getWaypoint(int index)
        {
            if (index >= 0 && index < mTrackWaypoints.Count())
            {
                return mTrackWaypoints[index];
            }
            return null;
        }

        /// <summary>
        /// Scans at most maxToSearch waypoints from startIndex and returns the index of the nearest
        /// one that passes the checks, or -1 if none does.
        /// </summary>
        public int getNextWaypoint(Vector2 currentPos, int startIndex, int maxToSearch,
            bool ignoreRadius, bool searchForwardsOnly, bool markAsUsed)
        {
            float bestDist = -1;
            int bestIndex = -1;

            int searched = 0;

            // A negative start is clamped to 0, which also shortens the search window by the same
            // amount.
            if (startIndex < 0)
                startIndex = 0;

            for (int i = startIndex; i < mTrackWaypoints.Count() && i < startIndex + maxToSearch; i++)
            {
                AIWaypoint waypoint = mTrackWaypoints[i];

                // With searchForwardsOnly set, a waypoint must lie strictly ahead in X; equal X is
                // rejected.
                if (waypoint.mPosition.X > currentPos.X || !searchForwardsOnly)
                {
                    float dist = Vector2.Distance(waypoint.mPosition, currentPos);

                    // ignoreRadius skips both the radius test and the facing tests, but not the
                    // check for used-up waypoints.
                    if (dist < waypoint.mRadius || ignoreRadius)
                    {
                        bool isValid = true;

                        if (waypoint.mFacing == AIWaypoint.Facing.Up)
                        {
                            if (currentPos.Y > waypoint.mPosition.Y && !ignoreRadius)
                            {
                                isValid = false;
                            }
                        }
                        if (waypoint.mFacing == AIWaypoint.Facing.Down)
                        {
                            if (currentPos.Y < waypoint.mPosition.Y && !ignoreRadius)
                            {
                                isValid = false;
                            }
                        }

                        // A waypoint with no uses left is rejected only when the caller is going
                        // to consume a use.
                        if (markAsUsed && waypoint.mRemainingUses <= 0)
                            isValid = false;

                        if (isValid)
                        {
                            // bestDist starts at -1 as a marker for no candidate yet; on equal
                            // distances the earlier index wins.
                            if (dist < bestDist || bestDist == -1)
                            {
                                bestIndex = i;
                                bestDist = dist;
                            }
                        }
                    }
                }

                searched++;
            }

            if (bestIndex >= 0 && bestIndex < mTrackWaypoints.Count())
            {
                // Only the chosen waypoint loses a use, and only once per call.
                if (markAsUsed)
                    mTrackWaypoints[bestIndex].mRemainingUses--;

                return bestIndex;
            }
            else
            {
                return -1;
            }
        }
    }
}
