/*
 * Tests the XNACommon helpers: camera track playback and editing, XNAIni parsing and writing,
 * Particle motion, XNAHighScores ranking and storage, and InputController edge detection. Most
 * tests call the classes directly with hand-made time steps. Edit mode and input run inside a
 * PlainGame, because their keys and pads come from VirtualGamePads, whose state the game only
 * takes up as frames run. File storage goes through the stub StorageDevice rooted in a fresh
 * folder from NewSaveFolder or NewGameSession.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Stubs;
using XNACommon;
using XNACommon.XNAInputController;
using Xunit;
using static RaldeRex.Tests.TestGame;

namespace RaldeRex.Tests
{
    public class CameraTrackTests
    {
        /// <summary>
        /// Key codes held through VirtualGamePads.SetKey to step the track while in edit mode.
        /// </summary>
        const int SDLK_KP_7 = 0x4000005F;
        const int SDLK_KP_9 = 0x40000061;

        /// <summary>64 nodes lrSpacing seconds apart, node i at X = 100 i.</summary>
        static void WriteTrack(string lFileName, float lrSpacing)
        {
            CameraTrackData lData = new CameraTrackData();
            for (int i = 0; i < 64; i++)
            {
                lData.AddNode(new Vector3(i * 100, 0, 0), Vector3.Zero, i * lrSpacing);
            }
            // The XML is written straight into the "X-Fighter" container, which LoadTrack's
            // CameraTrack opens through a new StorageDevice under the same root.
            using (StorageContainer lContainer = new StorageDevice().OpenContainer("X-Fighter"))
            using (FileStream lFile = File.Create(Path.Combine(lContainer.Path, lFileName)))
            {
                new XmlSerializer(typeof(CameraTrackData)).Serialize(lFile, lData);
            }
        }

        static CameraTrack LoadTrack(string lFileName)
        {
            CameraTrack lTrack = new CameraTrack();
            lTrack.mCameraTrackFileName = lFileName;
            // The aspect ratio is 16:9, with no other collaborators. LoadFromDisk must follow
            // Init, since Init supplies the storage device.
            lTrack.Init(16.0f / 9.0f, null, null, new StorageDevice());
            lTrack.LoadFromDisk();
            return lTrack;
        }

        static float Play(CameraTrack lTrack, int lnSteps)
        {
            for (int i = 0; i < lnSteps; i++)
            {
                // Each update advances 4 s, with fixed camera inputs.
                lTrack.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(4)), Vector3.Zero, Vector3.Zero);
            }
            return lTrack.GetPos().X;
        }

        [Fact]
        public void PlaybackLerpsAlongASegmentThenMovesToTheNextNodeAndStopsOnTheLast()
        {
            NewSaveFolder();
            WriteTrack("track.xml", 10);
            CameraTrack lTrack = LoadTrack("track.xml");

            // Two 4 s updates reach X = 40, which is 4 s into the first 10 s segment (4/10 of
            // 100), so one update's time is not counted. Four updates give 12 s, which is 120, 20%
            // into the second segment. 200 more end on node 63 at X = 6300.
            Assert.Equal(40, Play(lTrack, 2), 3);
            Assert.Equal(120, Play(lTrack, 2), 3);
            Assert.Equal(6300, Play(lTrack, 200), 3);
        }

        [Fact]
        public void RewindPlaysTheTrackAgainFromTheStart()
        {
            NewSaveFolder();
            WriteTrack("track.xml", 10);
            CameraTrack lTrack = LoadTrack("track.xml");
            Play(lTrack, 4);

            // Rewind restarts playback, with the same first uncounted update, so the same 40 and
            // 120 follow.
            lTrack.Rewind();

            Assert.Equal(40, Play(lTrack, 2), 3);
            Assert.Equal(120, Play(lTrack, 2), 3);
        }

        [Fact]
        public void SavedTrackLoadsBackIntoAnotherTrack()
        {
            NewSaveFolder();
            WriteTrack("first.xml", 10);
            CameraTrack lTrack = LoadTrack("first.xml");
            lTrack.mCameraTrackFileName = "second.xml";
            // Changing the file name before SaveToDisk writes a second file, which plays back
            // exactly like the first.
            lTrack.SaveToDisk();

            Assert.Equal(40, Play(LoadTrack("second.xml"), 2), 3);
            // A track whose file was never written loads with Z = -200.
            Assert.Equal(-200, LoadTrack("unsaved.xml").GetPos().Z);
        }

        /// <summary>
        /// Playback brings the track near its end, then NumPad9 steps past the last node and
        /// stays on it; after a rewind NumPad7 steps back to the first node and stays there.
        /// Play after editing goes on from the node that editing left.
        /// </summary>
        [Fact]
        public void EditModeStepsToTheLastNodeAndBackToTheFirst()
        {
            NewGameSession();
            // With 2.5 s nodes, 61 updates of 2.5 s cover 152.5 s of the 157.5 s track before edit
            // mode starts.
            WriteTrack("track.xml", 2.5f);
            CameraTrack lTrack = LoadTrack("track.xml");
            lTrack.Rewind();
            for (int i = 0; i < 61; i++)
            {
                lTrack.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(2.5)), Vector3.Zero, Vector3.Zero);
            }
            lTrack.SetEditMode(true);

            using (PlainGame lGame = new PlainGame())
            {
                Run(lGame, Script());

                IEnumerable<object> Script()
                {
                    VirtualGamePads.SetKey(SDLK_KP_9, true);
                    // Holding keypad 9 for a second of 1/60 s frames reaches the last node and
                    // stays there (X = 6300).
                    yield return Step(lTrack, 60);
                    Assert.Equal(6300, lTrack.GetPos().X, 3);

                    lTrack.Rewind();
                    yield return Step(lTrack, 15);
                    VirtualGamePads.SetKey(SDLK_KP_9, false);
                    yield return Step(lTrack, 15);
                    // After a rewind, 15 held frames and 15 released frames leave it at node 1 or
                    // beyond, then holding keypad 7 returns it to node 0, where it stays.
                    Assert.True(lTrack.GetPos().X >= 100);
                    VirtualGamePads.SetKey(SDLK_KP_7, true);
                    yield return Step(lTrack, 40);
                    Assert.Equal(0, lTrack.GetPos().X, 3);
                    VirtualGamePads.SetKey(SDLK_KP_7, false);

                    // A second of play, a step on to node 1 in edit mode, then play on from there.
                    lTrack.SetEditMode(false);
                    yield return Step(lTrack, 60);
                    lTrack.SetEditMode(true);
                    VirtualGamePads.SetKey(SDLK_KP_9, true);
                    yield return Step(lTrack, 3);
                    VirtualGamePads.SetKey(SDLK_KP_9, false);
                    yield return Step(lTrack, 20);
                    Assert.Equal(100, lTrack.GetPos().X, 3);
                    lTrack.SetEditMode(false);
                    yield return Step(lTrack, 120);
                    // From node 1, 2 s of play at 2.5 s a segment gives at most 100 + 80 = 180.
                    // The lower bound of 175 allows for about a frame less.
                    Assert.InRange(lTrack.GetPos().X, 175, 180);
                }
            }
        }

        /// <summary>
        /// The track gets one 1/60 s update per drawn frame, so it reads the key state the game
        /// took up for that frame.
        /// </summary>
        static IEnumerable<object> Step(CameraTrack lTrack, int lnFrames)
        {
            for (int i = 0; i < lnFrames; i++)
            {
                lTrack.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 60)), Vector3.Zero, Vector3.Zero);
                yield return null;
            }
        }
    }

    public class XNAIniTests
    {
        /// <summary>
        /// XNAIni opens files by name from StorageContainer.TitleLocation, so the test file is
        /// written there under a unique name.
        /// </summary>
        static string WriteIni(string lText)
        {
            string lName = "test-" + Guid.NewGuid() + ".ini";
            File.WriteAllText(Path.Combine(StorageContainer.TitleLocation, lName), lText);
            return lName;
        }

        [Fact]
        public void ReadsEachValueTypeOfTheCurrentSection()
        {
            // The text covers a ";" comment line, a leading space before a quoted value, and "#"
            // and ";" inside quotes kept as text. The same key in [other] must not leak into
            // [game].
            XNAIni lIni = new XNAIni(WriteIni("; settings\n[game]\nlives=3\nspeed=1.5\nprecise=2.25\nname=Ralde Rex\nfast=true\nslow=True\nmotto= 'beat # one'\nsaid=\"go; go\"\n[other]\nlives=9\n"));
            lIni.SetSection("game");

            Assert.Equal(3, lIni.GetInteger("lives", 0));
            Assert.Equal(1.5f, lIni.GetFloat("speed", 0));
            Assert.Equal(2.25, lIni.GetDouble("precise", 0));
            Assert.Equal("Ralde Rex", lIni.GetString("name", null));
            Assert.Equal("beat # one", lIni.GetString("motto", null));
            Assert.Equal("go; go", lIni.GetString("said", null));
            Assert.True(lIni.GetBoolean("fast", false));
            // Only lower-case "true" reads as true. "True" gives false, not the default.
            Assert.False(lIni.GetBoolean("slow", true));
            Assert.Equal(7, lIni.GetInteger("missing", 7));
            Assert.True(lIni.ContainsSection("other"));
        }

        [Fact]
        public void FailuresAreReportedAsXNAIniExceptions()
        {
            Assert.Throws<XNAIniException>(() => new XNAIni("no-such-file.ini"));
            // Constructing from a missing file, an empty file, a key before any section, or a
            // duplicate section all throw.
            Assert.Throws<XNAIniException>(() => new XNAIni(WriteIni("")));
            Assert.Throws<XNAIniException>(() => new XNAIni(WriteIni("lives=3\n")));
            Assert.Throws<XNAIniException>(() => new XNAIni(WriteIni("[a]\n[a]\n")));

            XNAIni lIni = new XNAIni(WriteIni("[game]\nlives=three\n"));
            // A value that is not a number throws instead of returning the default. An unknown
            // section also throws.
            Assert.Throws<XNAIniException>(() => lIni.GetInteger("lives", 0));
            Assert.Throws<XNAIniException>(() => lIni.SetSection("none"));
            // With false as the second argument no file is read, so construction works, but a
            // lookup with no current section throws.
            Assert.Throws<XNAIniException>(() => new XNAIni("unsaved.ini", false).GetInteger("lives", 0));
        }

        [Fact]
        public void WrittenFileReadsBackSectionBySection()
        {
            string lName = "test-" + Guid.NewGuid() + ".ini";
            XNAIni lIni = new XNAIni(lName, false);
            // Written where a comma is the decimal separator, read back the same.
            CultureInfo lCulture = CultureInfo.CurrentCulture;
            // German formatting uses a decimal comma. Reading 2.25 back under the original culture
            // shows values are written in a culture-independent form.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            lIni.AddSection("a");
            lIni.SetInteger("lives", 3);
            lIni.SetBoolean("fast", true);
            // "ab" shares a prefix with "a", and each section must keep only its own keys (checked
            // at 745 and 749).
            lIni.AddSection("ab");
            lIni.SetString("name", "Rex");
            lIni.SetDouble("precise", 2.25);
            lIni.WriteToDisk();
            CultureInfo.CurrentCulture = lCulture;

            XNAIni lRead = new XNAIni(lName);
            lRead.SetSection("a");
            Assert.Equal(3, lRead.GetInteger("lives", 0));
            Assert.True(lRead.GetBoolean("fast", false));
            Assert.False(lRead.ContainsKey("name"));
            lRead.SetSection("ab");
            Assert.Equal("Rex", lRead.GetString("name", null));
            Assert.Equal(2.25, lRead.GetDouble("precise", 0));
            Assert.False(lRead.ContainsKey("lives"));
        }
    }

    public class ParticleTests
    {
        static Particle Launch(Vector3 lPos, Vector3 lMomentum, bool lbGravity, bool lbFriction, float lrLife)
        {
            Particle lParticle = new Particle();
            lParticle.Init(null, 1.0f);
            lParticle.Activate(lPos, lMomentum, lbGravity, lbFriction, lrLife, (Model)null);
            return lParticle;
        }

        [Fact]
        public void MovesByItsMomentumAndGravityPullsAfterTheMove()
        {
            // The first update moves by the momentum alone. The second moves Y by -5, so gravity
            // changed the momentum only after the first move.
            Particle lParticle = Launch(Vector3.Zero, new Vector3(10, 0, 0), true, false, 10);
            lParticle.Update(1);
            Assert.Equal(new Vector3(10, 0, 0), lParticle.mPos);
            lParticle.Update(1);
            Assert.Equal(new Vector3(20, -5, 0), lParticle.mPos);
        }

        [Fact]
        public void FrictionSlowsEveryUpdateAndLifeRunsOut()
        {
            Particle lParticle = Launch(Vector3.Zero, new Vector3(100, 0, 0), false, true, 1);
            // 0.6 s of friction brings momentum X from 100 to 99. A life of 1 outlasts 0.6 s but
            // not 1.2 s, and an inactive particle no longer moves.
            lParticle.Update(0.6f);
            Assert.Equal(99, lParticle.mMomentum.X, 3);
            Assert.True(lParticle.mbActive);
            lParticle.Update(0.6f);
            Assert.False(lParticle.mbActive);
            Vector3 lStopped = lParticle.mPos;
            lParticle.Update(1);
            Assert.Equal(lStopped, lParticle.mPos);
        }

        [Fact]
        public void BouncesOffZeroYOnlyWhenFalling()
        {
            Particle lFalling = Launch(new Vector3(0, 1, 0), new Vector3(0, -20, 0), false, false, 10);
            lFalling.mbBounceOffZeroY = true;
            // Y 1 with momentum -20 over 0.1 s crosses zero, so the momentum flips to +20.
            lFalling.Update(0.1f);
            Assert.Equal(20, lFalling.mMomentum.Y);

            Particle lRising = Launch(new Vector3(0, -5, 0), new Vector3(0, 10, 0), false, false, 10);
            lRising.mbBounceOffZeroY = true;
            // Rising from -5 by +1 stays below zero, so the momentum is unchanged.
            lRising.Update(0.1f);
            Assert.Equal(10, lRising.mMomentum.Y);
        }
    }

    public class HighScoreTests
    {
        [Fact]
        public void TablesRankBestFirstAndKeepEachNamesBestScore()
        {
            XNAHighScores lScores = new XNAHighScores("Title", 20);
            // Table 19 ranks higher scores first. The others rank lower first, as table 0 shows by
            // putting 100 ahead of 200.
            lScores.mbHigherScoreIsBetter[19] = true;

            // Each name keeps only its best: a keeps 100 over 300, b keeps 200 over 250. That
            // leaves two entries, index 2 is null, and an unknown name ranks -1.
            lScores.AddHighScore("a", 300, 0);
            lScores.AddHighScore("b", 200, 0);
            lScores.AddHighScore("a", 100, 0);
            lScores.AddHighScore("b", 250, 0);
            Assert.Equal(2, lScores.getNumHighScores(0));
            Assert.Equal("a", lScores.getHighScore(0, 0).Name);
            Assert.Equal(100, lScores.getHighScore(0, 0).Score);
            Assert.Equal(200, lScores.getHighScore(1, 0).Score);
            Assert.Null(lScores.getHighScore(2, 0));
            Assert.Equal(-1, lScores.GetGlobalPosition("c", 0));

            lScores.AddHighScore("a", 5, 19);
            lScores.AddHighScore("b", 7, 19);
            // In table 19, a's 9 ranks ahead of b's 7.
            lScores.AddHighScore("a", 9, 19);
            Assert.Equal(0, lScores.GetGlobalPosition("a", 19));
            Assert.Equal(7, lScores.getHighScore(1, 19).Score);
        }

        [Fact]
        public void SavedTablesLoadBackThroughTheStorageContainer()
        {
            NewSaveFolder();
            XNAHighScores lScores = new XNAHighScores("Title", 20);
            lScores.AddHighScore("a", 300, 3);
            // Without a device and mbSafeToAccessDisk, save and load requests do nothing, so the
            // first load finds no entries. Both must be set before the request.
            lScores.requestSave();
            lScores.mDevice = new StorageDevice();
            lScores.mbSafeToAccessDisk = true;
            lScores.requestSave();

            XNAHighScores lLoaded = new XNAHighScores("Title", 20);
            lLoaded.requestLoad();
            Assert.Equal(0, lLoaded.getNumHighScores(3));
            lLoaded.mDevice = new StorageDevice();
            lLoaded.mbSafeToAccessDisk = true;
            lLoaded.requestLoad();
            Assert.Equal(300, lLoaded.getHighScore(0, 3).Score);
        }
    }

    public class InputControllerTests
    {
        [Fact]
        public void PressesAreEdgesHoldsAreTimedAndSticksCrossThresholds()
        {
            // The controller is not part of the game: Update is called by hand with 0.25 s each
            // time. The yields give the virtual pads a frame to reach the state that Update reads,
            // and the first two frames let the game start up.
            NewGameSession();
            InputController lInput = new InputController();
            using (PlainGame lGame = new PlainGame())
            {
                Run(lGame, Script());

                IEnumerable<object> Script()
                {
                    yield return Frames(2);
                    VirtualGamePads.SetButton(1, Buttons.A, true);
                    yield return null;
                    lInput.Update(0.25f);
                    // Pressing A on pad 1 registers on pad 1 only. After 0.25 s it is held past a
                    // 0 s threshold but not past 0.5 s.
                    Assert.True(lInput.wasButtonPressed(XNAInputData.InputDataButtons.A, 1));
                    Assert.False(lInput.wasButtonPressed(XNAInputData.InputDataButtons.A, 0));
                    Assert.True(lInput.wasButtonHeld(XNAInputData.InputDataButtons.A, 1, 0));
                    Assert.False(lInput.wasButtonHeld(XNAInputData.InputDataButtons.A, 1, 0.5f));
                    yield return null;
                    lInput.Update(0.25f);
                    // On the next update it is no longer a new press, and it has now been held 0.5
                    // s. Releasing it clears the hold.
                    Assert.False(lInput.wasButtonPressed(XNAInputData.InputDataButtons.A, 1));
                    Assert.True(lInput.wasButtonHeld(XNAInputData.InputDataButtons.A, 1, 0.5f));
                    VirtualGamePads.SetButton(1, Buttons.A, false);
                    yield return null;
                    lInput.Update(0.25f);
                    Assert.False(lInput.wasButtonHeld(XNAInputData.InputDataButtons.A, 1, 0));

                    VirtualGamePads.SetButton(1, Buttons.B, true);
                    yield return null;
                    lInput.Update(0.25f);
                    // The pad's B button reads as Back and not as SELECT, while the pad's Back
                    // button reads as SELECT.
                    Assert.True(lInput.wasButtonPressed(XNAInputData.InputDataButtons.Back, 1));
                    Assert.False(lInput.wasButtonPressed(XNAInputData.InputDataButtons.SELECT, 1));
                    VirtualGamePads.SetButton(1, Buttons.B, false);
                    VirtualGamePads.SetButton(1, Buttons.Back, true);
                    yield return null;
                    lInput.Update(0.25f);
                    Assert.True(lInput.wasButtonPressed(XNAInputData.InputDataButtons.SELECT, 1));
                    VirtualGamePads.SetButton(1, Buttons.Back, false);

                    VirtualGamePads.SetStick(1, true, new Vector2(0, -0.8f));
                    yield return null;
                    lInput.Update(0.25f);
                    // A stick Y of -0.8 crosses the -0.2 threshold, but not the +0.2 one. On the
                    // next update the same position is not a new press.
                    Assert.True(lInput.wasAnalogInputPressed(XNAInputData.InputDataAnalogInputs.LeftThumbstickY, 1, -0.2f));
                    Assert.False(lInput.wasAnalogInputPressed(XNAInputData.InputDataAnalogInputs.LeftThumbstickY, 1, 0.2f));
                    Assert.True(lInput.getAnalogValue(XNAInputData.InputDataAnalogInputs.LeftThumbstickY, 1) < -0.2f);
                    yield return null;
                    lInput.Update(0.25f);
                    Assert.False(lInput.wasAnalogInputPressed(XNAInputData.InputDataAnalogInputs.LeftThumbstickY, 1, -0.2f));
                    VirtualGamePads.SetStick(1, true, Vector2.Zero);
                }
            }
        }
    }
}
