/*
 * Tracks which named goals each gamer has won, shows an animated on-screen notice for each new
 * win, and saves or loads ownership in binary files. Games register goals in order with
 * AddGoalType. WinGoal then marks a goal owned in the gamer's table and queues an event. Update
 * runs the head of that queue through its time span, and Draw renders it as a flash followed by a
 * framed notice that fades in and out. Files store each goal by a hash of its name, so loading
 * only matches goals that are already registered. Initialize must run before any other call, since
 * it creates every collection and the sprite batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#region Using statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;
#endregion

namespace Goals {
    public class GoalComponent : DrawableGameComponent {
        /// <summary>
        /// Goal is a struct used as a dictionary key, so two keys match by comparing field values
        /// (name, description, icon and score), not by reference or by UniqueIdentifier. The keys
        /// in the per-gamer tables are copies taken from goals.
        /// </summary>
        private struct Goal {
            public string Name;
            public string Description;
            public Texture2D Icon;
            /// <summary>
            /// A hash of Name alone. It starts at 5381, and each character multiplies the running
            /// value by 33 (a shift by 5 plus itself) and adds the char code, wrapping on overflow
            /// in the default unchecked context. For the name "A" (65) it gives 5381 * 33 + 65 =
            /// 177638. Goals with equal names share an identifier, and renaming a goal stops it
            /// matching entries in saved files.
            /// </summary>
            public uint UniqueIdentifier {
                get {
                    uint hash = 5381;
                    foreach (char c in Name) {
                        hash = ((hash << 5) + hash) + (uint)c;
                    }
                    return hash;
                }
            }
            /// <summary>
            /// Points counted by GetGamerGoalScore. The scored AddGoalType overload limits it to
            /// multiples of 5 up to 250, and 0 leaves the points text out of the notice.
            /// </summary>
            public uint GoalScore;
            public Goal(string name, string desc, Texture2D icon) {
                Name = name;
                Description = desc;
                Icon = icon;
                GoalScore = 0;
            }
            public Goal(string name, string desc, Texture2D icon, uint goalScore) {
                Name = name;
                Description = desc;
                Icon = icon;
                GoalScore = goalScore;
            }
        }
        /// <summary>
        /// A class rather than a struct, so owned can be set in place through a dictionary lookup,
        /// as WinGoal and both loaders do. A new entry starts unowned.
        /// </summary>
        private class GamerGoal {
            public bool owned;
            public GamerGoal() {
                owned = false;
            }
        }
        /// <summary>
        /// A queued notice. Update adds elapsed seconds to timeElapsed of the queue head only, and
        /// removes the head once timeElapsed passes maxTime.
        /// </summary>
        abstract class GoalEvent {
            public float timeElapsed;
            public float maxTime;
            public Gamer gamer;
        }
        class WinGoalEvent : GoalEvent {
            public Goal goal;
            public WinGoalEvent(Gamer g, Goal a) {
                gamer = g;
                goal = a;
                timeElapsed = 0;
                // Five seconds in total. Draw spends the first second on the flash and the
                // fade-in, and the last half second on the fade-out.
                maxTime = 5f;
            }
        }

        /// <summary>
        /// Registered goals in order of AddGoalType; every index-based method uses positions in
        /// this list.
        /// </summary>
        List<Goal> goals;
        /// <summary>
        /// Each gamer's ownership table. A goal missing from a table counts as not owned.
        /// </summary>
        Dictionary<Gamer, Dictionary<Goal, GamerGoal>> gamerGoals;
        /// <summary>
        /// Records loaded by LoadGoals(path) are keyed by gamertag string and kept here until the
        /// gamer's own table is first made from them.
        /// </summary>
        Dictionary<string, Dictionary<Goal, GamerGoal>> tempGamerGoals;
        /// <summary>
        /// Pending notices, shown one at a time in the order the goals were won.
        /// </summary>
        Queue<GoalEvent> goalEvents;

        Texture2D texIconFrameLeft;
        Texture2D texIconFrameRight;
        Texture2D texIconFrameMiddle;
        Texture2D texFlash;

        SpriteFont fnt;

        int texSize = 128;

        /// <summary>
        /// Seconds left in the pause after a notice ends. It starts at 0, so the first queued
        /// notice begins at once.
        /// </summary>
        float timeBetweenEvents;

        ContentManager content;

        SpriteFont spriteFont;

        SpriteBatch sb;

        Vector2 notPos;
        /// <summary>
        /// The setter drops values outside the band from 9.9% to 90.1% of the viewport width and
        /// height without error and keeps the old position. On a 1280 by 720 viewport, X must lie
        /// between 126.72 and 1153.28 and Y between 71.28 and 648.72. The point marks the middle of
        /// the notice: the frame is centred on X and opens up and down from Y.
        /// </summary>
        public Vector2 NotificationPosition {
            get { return notPos; }
            set {
                if (value.X < Game.GraphicsDevice.Viewport.Width * 0.099f)
                    return;
                if (value.X > Game.GraphicsDevice.Viewport.Width * 0.901f)
                    return;
                if (value.Y < Game.GraphicsDevice.Viewport.Height * 0.099f)
                    return;
                if (value.Y > Game.GraphicsDevice.Viewport.Height * 0.901f)
                    return;
                notPos = value;
            }
        }

        public bool DrawNotifications = true;

        public GoalComponent(Game game)
            : base(game) {
        }

        public override void Initialize() {
            goals = new List<Goal>();
            gamerGoals = new Dictionary<Gamer, Dictionary<Goal, GamerGoal>>();
            tempGamerGoals = new Dictionary<string, Dictionary<Goal, GamerGoal>>();
            goalEvents = new Queue<GoalEvent>();

            sb = new SpriteBatch(Game.GraphicsDevice);

            // Horizontally centred at 80% of the viewport height, for example (640, 576) on 1280
            // by 720, which passes the setter's range check.
            NotificationPosition = new Vector2(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height * 0.8f);

            base.Initialize();
        }

        protected override void LoadContent() {
            // This content manager loads only the notice font, which UnloadContent releases
            // through it.
            content = new ContentManager(Game.Services);
            spriteFont = content.Load<SpriteFont>("Content\\GoalFont");

            texIconFrameLeft = new Texture2D(Game.GraphicsDevice, texSize, texSize);
            // Each frame texture is built from a palette-indexed table. Every entry of the table
            // is an index into its palette, and the looked-up colours are uploaded in table order
            // as the texture's pixels.
            Color[] colors = new Color[Textures3.texleft.Length];
            for (int i = 0; i < colors.Length; i++)
                colors[i] = Textures3.texleftPallette[Textures3.texleft[i]];
            texIconFrameLeft.SetData<Color>(colors);

            texIconFrameMiddle = new Texture2D(Game.GraphicsDevice, texSize, texSize);
            colors = new Color[Textures3.texmiddle.Length];
            for (int i = 0; i < colors.Length; i++)
                colors[i] = Textures3.texmiddlePallette[Textures3.texmiddle[i]];
            texIconFrameMiddle.SetData<Color>(colors);

            texIconFrameRight = new Texture2D(Game.GraphicsDevice, texSize, texSize);
            colors = new Color[Textures3.texright.Length];
            for (int i = 0; i < colors.Length; i++)
                colors[i] = Textures3.texrightPallette[Textures3.texright[i]];
            texIconFrameRight.SetData<Color>(colors);

            // Draw stretches the 256 by 32 flash strip to the size of the notice.
            texFlash = new Texture2D(Game.GraphicsDevice, 256, 32);
            colors = new Color[Textures3.texflash.Length];
            for (int i = 0; i < colors.Length; i++)
                colors[i] = Textures3.texflashPallette[Textures3.texflash[i]];
            texFlash.SetData<Color>(colors);
        }

        protected override void UnloadContent() {
            content.Unload();
            base.UnloadContent();
        }

        /// <summary>
        /// Either counts down the pause between notices or, once the pause is over, advances the
        /// queue head; the two never happen in the same frame.
        /// </summary>
        public override void Update(GameTime gameTime) {
            if (timeBetweenEvents > 0)
                timeBetweenEvents -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            else if (goalEvents.Count > 0) {
                goalEvents.Peek().timeElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
                // When the head exceeds its maxTime, it is removed and a one-second pause starts
                // before the next notice is timed. With 5-second events, each notice begins
                // roughly 6 seconds after the one before it.
                if (goalEvents.Peek().timeElapsed > goalEvents.Peek().maxTime) {
                    timeBetweenEvents = 1f;
                    goalEvents.Dequeue();
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime) {
            if (goalEvents.Count > 0) {
                // Only the queue head is drawn. Immediate sort mode draws sprites in call order,
                // so later draws below lie on top of earlier ones. SaveState restores the device
                // state on End.
                sb.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);

                if (goalEvents.Peek() is WinGoalEvent) {
                    WinGoalEvent evnt = (WinGoalEvent)goalEvents.Peek();
                    // Scale relative to a 1024-pixel-high screen. At 720 pixels it is 0.703125, so
                    // a 128-pixel frame tile is drawn 90 pixels wide.
                    float iconScale = Game.GraphicsDevice.Viewport.Height / 1024f;

                    // flashFac rises from 0 to 1 over the first half second, falls back to 0 by
                    // one second, then stays 0. At timeElapsed 0.25 it is 0.5.
                    float flashFac = evnt.timeElapsed < 0.5f ? evnt.timeElapsed * 2 : (evnt.timeElapsed < 1f) ? (1f - (evnt.timeElapsed - 0.5f) * 2) : 0;
                    // notFac is 0 for the first half second and rises to 1 by one second. It holds
                    // at 1 until half a second before maxTime, then falls to 0. With maxTime 5 it
                    // is 0.5 both at 0.75 and at 4.75 seconds.
                    float notFac = evnt.timeElapsed < 0.5f ? 0 : ((evnt.timeElapsed < 1f) ? (evnt.timeElapsed - 0.5f) * 2 : (evnt.timeElapsed > evnt.maxTime - 0.5f) ? (1f - (evnt.timeElapsed - (evnt.maxTime - 0.5f)) * 2) : 1f);

                    // Number of middle tiles needed to fit the wider of the two text lines.
                    // iconScale cancels out, so this is the text width / 128 rounded up. For 300
                    // px of text, that is Math.Ceiling(2.34) = 3 tiles.
                    int middleTiles = (int)Math.Ceiling(Math.Max(spriteFont.MeasureString(evnt.goal.Name).X, spriteFont.MeasureString("Goal Won" + (evnt.goal.GoalScore > 0 ? " - " + evnt.goal.GoalScore + "pts" : "")).X) * iconScale / (texIconFrameMiddle.Width * iconScale));
                    float middleWidth = middleTiles * (texIconFrameMiddle.Width * iconScale);

                    // Left to right the frame runs: left cap (frameXMin to frameXMax), middle
                    // tiles (frameXMax to frameXMax2), right cap (frameXMax2 to frameXMin2). The
                    // middle is centred on notPos.X.
                    int frameXMin = (int)(notPos.X - middleWidth / 2 - texIconFrameLeft.Width * iconScale);
                    int frameXMax = (int)((notPos.X - middleWidth / 2));
                    int frameXMax2 = (int)((notPos.X + middleWidth / 2));
                    int frameXMin2 = (int)((notPos.X + middleWidth / 2 + texIconFrameRight.Width * iconScale));

                    // The frame height is scaled by notFac and centred on notPos.Y, so the notice
                    // opens and closes vertically about that line instead of sliding.
                    int frameYMin = (int)(notPos.Y - texIconFrameLeft.Height / 2 * iconScale * notFac);
                    int frameYMax = (int)(frameYMin + texIconFrameLeft.Height * iconScale * notFac);

                    if (notFac > 0) {
                        // The middle is first covered by one stretched tile, then overdrawn with
                        // whole tiles at their scaled width. Each tile's left edge is truncated to
                        // a whole pixel.
                        sb.Draw(texIconFrameMiddle, new Rectangle(frameXMax, frameYMin, frameXMax2 - frameXMax, frameYMax - frameYMin), new Color(1f, 1f, 1f, notFac));
                        for (int x = 0; x < middleTiles; x++)
                            sb.Draw(texIconFrameMiddle, new Rectangle((int)(frameXMax + x * texIconFrameMiddle.Width * iconScale), frameYMin, (int)(texIconFrameMiddle.Width * iconScale), frameYMax - frameYMin), new Color(1f, 1f, 1f, notFac));
                        sb.Draw(texIconFrameLeft, new Rectangle(frameXMin, frameYMin, frameXMax - frameXMin, frameYMax - frameYMin), new Color(1f, 1f, 1f, notFac));
                        sb.Draw(texIconFrameRight, new Rectangle(frameXMax2, frameYMin, frameXMin2 - frameXMax2, frameYMax - frameYMin), new Color(1f, 1f, 1f, notFac));
                        // The goal icon sits inside the left cap, inset by an eighth of the cap's
                        // size and drawn at three quarters of it. With a 128-pixel cap, that is a
                        // 16-pixel inset and a 96-pixel icon before scaling.
                        sb.Draw(evnt.goal.Icon, new Rectangle((int)(frameXMin + texIconFrameLeft.Width / 8 * iconScale), (int)(frameYMin + texIconFrameLeft.Height / 8 * iconScale * notFac), (int)(texIconFrameLeft.Width * 3 / 4 * iconScale), (int)(texIconFrameLeft.Height * 3 / 4 * iconScale * notFac)), new Color(1f, 1f, 1f, notFac));

                        // The score line is left-aligned at the middle's left edge. Its origin is
                        // the name's line height, so it ends 4 scaled pixels above notPos.Y. The
                        // vertical text scale includes notFac, so the text flattens along with the
                        // frame.
                        sb.DrawString(spriteFont, "Goal Won" + (evnt.goal.GoalScore > 0 ? " - " + evnt.goal.GoalScore + "pts" : ""), new Vector2(frameXMax, NotificationPosition.Y - 4 * iconScale * notFac), new Color(1f, 1f, 1f, notFac), 0, new Vector2(0, spriteFont.MeasureString(evnt.goal.Name).Y), new Vector2(iconScale, iconScale * notFac), SpriteEffects.None, 0f);
                        // The name is centred on notPos.X by an origin of half its width and
                        // starts 4 scaled pixels below notPos.Y.
                        sb.DrawString(spriteFont, evnt.goal.Name, new Vector2(NotificationPosition.X, NotificationPosition.Y + 4 * iconScale * notFac), new Color(1f, 1f, 1f, notFac), 0, new Vector2(spriteFont.MeasureString(evnt.goal.Name).X * 0.5f, 0), new Vector2(iconScale, iconScale * notFac), SpriteEffects.None, 0f);
                    }

                    if (flashFac > 0) {
                        // The flash is centred on the whole frame and grows with flashFac in both
                        // width and height. For a frame from x 100 to 700 and a flashFac of 0.5,
                        // flW is 300 and flX is 300 + 100 - 150 = 250.
                        int flX = (int)((frameXMin2 - frameXMin) / 2 + frameXMin - (frameXMin2 - frameXMin) * flashFac * 0.5f);
                        int flW = (int)((frameXMin2 - frameXMin) * flashFac);
                        int flY = (int)(notPos.Y - texIconFrameLeft.Height / 2 * iconScale * flashFac);
                        int flH = (int)(texIconFrameLeft.Height * iconScale * flashFac);

                        sb.Draw(texFlash, new Rectangle(flX, flY, flW, flH), new Color(1f, 1f, 1f, flashFac));
                    }
                }
                sb.End();
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Registers a goal worth 0 points; its index is its position in registration order.
        /// Duplicate names are not rejected.
        /// </summary>
        public void AddGoalType(string Name, string Description, Texture2D texIcon) {
            goals.Add(new Goal(Name, Description, texIcon));
        }

        /// <summary>
        /// goalScore must be a multiple of 5 from 0 to 250: 0, 5 and 250 pass, while 7 and 255
        /// throw.
        /// </summary>
        public void AddGoalType(string Name, string Description, Texture2D texIcon, byte goalScore) {
            if (goalScore > 250) {
                throw new Exception("Invalid value for goalScore (goalScore>250)");
            }
            if (goalScore % 5 != 0) {
                throw new Exception("Invalid value for goalScore (must be multiple of 5)");
            }
            goals.Add(new Goal(Name, Description, texIcon, goalScore));
        }

        /// <summary>
        /// Names match case-sensitively, and the first goal with that name is won. An unknown name
        /// throws IndexOutOfRangeException.
        /// </summary>
        public void WinGoal(Gamer gamer, string name) {
            for (int i = 0; i < goals.Count; i++)
                if (goals[i].Name.Equals(name)) {
                    WinGoal(gamer, i);
                    return;
                }
            throw new IndexOutOfRangeException("Goal \"" + name + "\" not found.  \nCheck that the name is correct (case-sensitive)");
        }

        public void WinGoal(Gamer gamer, int index) {
            if (index < 0 || index >= goals.Count) {
                throw new IndexOutOfRangeException("No such goal at position " + index);
            }
            // HasGamerGoals first adopts any table loaded for this gamertag, so an empty table is
            // made only when none exists.
            if (!HasGamerGoals(gamer)) {
                gamerGoals.Add(gamer, new Dictionary<Goal, GamerGoal>());
            }
            // An already owned goal returns here, so winning it again queues no second notice.
            if (gamerGoals[gamer].ContainsKey(goals[index])) {
                if (gamerGoals[gamer][goals[index]].owned)
                    return;
            }
            if (!gamerGoals[gamer].ContainsKey(goals[index])) {
                gamerGoals[gamer][goals[index]] = new GamerGoal();
            }

            gamerGoals[gamer][goals[index]].owned = true;

            // Only a new win gets this far, so each goal gives one notice per gamer.
            goalEvents.Enqueue(new WinGoalEvent(gamer, goals[index]));
        }

        /// <summary>
        /// Sums GoalScore over the registered goals that the gamer owns. Owning goals worth 10 and
        /// 25 gives 35, and a gamer without a table gets 0.
        /// </summary>
        public uint GetGamerGoalScore(Gamer gamer) {
            uint score = 0;
            if (!HasGamerGoals(gamer)) {
                return 0;
            }
            foreach (Goal g in goals) {
                if (gamerGoals[gamer].ContainsKey(g))
                    if (gamerGoals[gamer][g].owned) {
                        score += g.GoalScore;
                    }
            }
            return score;
        }

        /// <summary>
        /// Whether the gamer has a table; the first time, one loaded for their gamertag by
        /// LoadGoals(path) becomes it.
        /// </summary>
        private bool HasGamerGoals(Gamer gamer) {
            // A loaded table is adopted under the Gamer key only while the gamer has no table yet.
            // It is then removed from the temporary store, so it is adopted just once.
            if (!gamerGoals.ContainsKey(gamer) && tempGamerGoals.ContainsKey(gamer.Gamertag)) {
                gamerGoals.Add(gamer, tempGamerGoals[gamer.Gamertag]);
                tempGamerGoals.Remove(gamer.Gamertag);
            }
            return gamerGoals.ContainsKey(gamer);
        }

        /// <summary>
        /// Name lookups follow WinGoal's rule: the first case-sensitive match is used, and
        /// IndexOutOfRangeException is thrown when there is none.
        /// </summary>
        public string GetGoalDescription(string name) {
            for (int i = 0; i < goals.Count; i++)
                if (goals[i].Name.Equals(name))
                    return GetGoalDescription(i);
            throw new IndexOutOfRangeException("Goal \"" + name + "\" not found.  \nCheck that the name is correct (case-sensitive)");
        }
        public Texture2D GetGoalIcon(string name) {
            for (int i = 0; i < goals.Count; i++)
                if (goals[i].Name.Equals(name))
                    return GetGoalIcon(i);
            throw new IndexOutOfRangeException("Goal \"" + name + "\" not found.  \nCheck that the name is correct (case-sensitive)");
        }

        /// <summary>
        /// Index lookups throw IndexOutOfRangeException for any index outside 0 to goals.Count - 1.
        /// </summary>
        public string GetGoalDescription(int index) {
            if (index < 0 || index >= goals.Count) {
                throw new IndexOutOfRangeException("No such goal at position " + index);
            }
            return goals[index].Description;
        }
        public Texture2D GetGoalIcon(int index) {
            if (index < 0 || index >= goals.Count) {
                throw new IndexOutOfRangeException("No such goal at position " + index);
            }
            return goals[index].Icon;
        }
        public string GetGoalName(int index) {
            if (index < 0 || index >= goals.Count) {
                throw new IndexOutOfRangeException("No such goal at position " + index);
            }
            return goals[index].Name;
        }

        public void SaveGoals(string path, Gamer gamer) {
            // The file is the gamertag plus goals.bdg inside path. A backslash is added when path
            // does not already end in a separator.
            string fullPath = path;
            if (fullPath.EndsWith("\\") || fullPath.EndsWith("/"))
                fullPath += gamer.Gamertag + "goals.bdg";
            else
                fullPath += "\\" + gamer.Gamertag + "goals.bdg";

            // Layout: the char 'i', an Int32 count, then for each registered goal its UInt32
            // identifier and an owned Boolean. A gamer with no table gets a count of 0 and no
            // entries.
            BinaryWriter bWrite = new BinaryWriter(File.OpenWrite(fullPath));
            bWrite.Write('i'); // Individual achievements
            if (HasGamerGoals(gamer)) {
                Dictionary<Goal, GamerGoal> gamerGoals = this.gamerGoals[gamer];
                bWrite.Write(goals.Count);
                for (int i = 0; i < goals.Count; i++) {
                    bWrite.Write(goals[i].UniqueIdentifier);
                    if (gamerGoals.ContainsKey(goals[i])) {
                        bWrite.Write(gamerGoals[goals[i]].owned);
                    }
                    else {
                        bWrite.Write(false);
                    }
                }
            }
            else {
                bWrite.Write(0);
            }
            bWrite.Close();
        }
        public void SaveGoals(string path) {
            string fullPath = path;
            if (fullPath.EndsWith("\\") || fullPath.EndsWith("/"))
                fullPath += "allgoals.bdg";
            else
                fullPath += "\\allgoals.bdg";

            // Writes every gamer with a live table: the char 'g', the gamer count, then for each
            // gamer a length-prefixed gamertag followed by the same count-and-entries block as the
            // single-gamer file. Tables still waiting in tempGamerGoals are not written.
            BinaryWriter bWrite = new BinaryWriter(File.OpenWrite(fullPath));
            bWrite.Write('g'); // Global achievements
            bWrite.Write(gamerGoals.Keys.Count);
            foreach (Gamer g in gamerGoals.Keys) {
                bWrite.Write(g.Gamertag);
                Dictionary<Goal, GamerGoal> gamerGoals = this.gamerGoals[g];
                bWrite.Write(goals.Count);
                for (int i = 0; i < goals.Count; i++) {
                    bWrite.Write(goals[i].UniqueIdentifier);
                    if (gamerGoals.ContainsKey(goals[i])) {
                        bWrite.Write(gamerGoals[goals[i]].owned);
                    }
                    else {
                        bWrite.Write(false);
                    }
                }
            }
            bWrite.Close();
        }
        public void LoadGoals(string path) {
            string fullPath = path;
            if (fullPath.EndsWith("\\") || fullPath.EndsWith("/"))
                fullPath += "allgoals.bdg";
            else
                fullPath += "\\allgoals.bdg";

            // Reads into tempGamerGoals by gamertag, merging with entries already there.
            // Identifiers are matched against goals as they are registered now, so AddGoalType
            // calls must come first, and unknown identifiers are skipped.
            BinaryReader bRead = new BinaryReader(File.OpenRead(fullPath));
            // A leading 'g' marks the all-gamers file; any other first char closes the reader and
            // throws.
            if (bRead.ReadChar() != 'g') {
                bRead.Close();
                throw new Exception("Wrong type of file! Load a file in the global area");
            }
            int gamerWithGoalsCount = bRead.ReadInt32();
            for (int j = 0; j < gamerWithGoalsCount; j++) {
                string gt = bRead.ReadString();
                if (!tempGamerGoals.ContainsKey(gt))
                    tempGamerGoals.Add(gt, new Dictionary<Goal, GamerGoal>());
                int gamerGoalCount = bRead.ReadInt32();
                for (int i = 0; i < gamerGoalCount; i++) {
                    uint identifier = bRead.ReadUInt32();
                    bool owned = bRead.ReadBoolean();
                    // Every goal whose name hashes to this identifier receives the state, because
                    // this loop does not stop at the first match.
                    for (int k = 0; k < goals.Count; k++) {
                        if (goals[k].UniqueIdentifier == identifier) {
                            if (!tempGamerGoals[gt].ContainsKey(goals[k]))
                                tempGamerGoals[gt].Add(goals[k], new GamerGoal());
                            tempGamerGoals[gt][goals[k]].owned = owned;
                        }
                    }
                }
            }
            bRead.Close();
        }
        public void LoadGoals(string path, Gamer gamer) {
            string fullPath = path;
            if (fullPath.EndsWith("\\") || fullPath.EndsWith("/"))
                fullPath += gamer.Gamertag + "goals.bdg";
            else
                fullPath += "\\" + gamer.Gamertag + "goals.bdg";

            // Reads straight into the gamer's live table, adopting a loaded table or creating an
            // empty one first. Goals absent from the file keep their current state.
            BinaryReader bRead = new BinaryReader(File.OpenRead(fullPath));
            if (bRead.ReadChar() != 'i') {
                bRead.Close();
                throw new Exception("Wrong type of file! Load a file in the gamer's area");
            }

            if (!HasGamerGoals(gamer)) {
                this.gamerGoals.Add(gamer, new Dictionary<Goal, GamerGoal>());
            }
            Dictionary<Goal, GamerGoal> gamerGoals = this.gamerGoals[gamer];
            int gamerGoalCount = bRead.ReadInt32();
            for (int i = 0; i < gamerGoalCount; i++) {
                uint identifier = bRead.ReadUInt32();
                bool owned = bRead.ReadBoolean();
                // Matching stops at the first goal with this identifier; identifiers that match no
                // registered goal are skipped.
                foreach (Goal g in goals) {
                    if (identifier == g.UniqueIdentifier) {
                        if (!gamerGoals.ContainsKey(g)) {
                            gamerGoals.Add(g, new GamerGoal());
                        }
                        gamerGoals[g].owned = owned;
                        break;
                    }
                }
            }
            bRead.Close();
        }
    }
}
