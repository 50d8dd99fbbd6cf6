/*
 * Builds and runs the racing game's subsystems. LoadContent creates the players, screens and
 * particle systems and starts the asset load through RenderObjects. Update waits until
 * LoadContentComplete raises mbContentLoaded, then runs SetUpAfterLoad once and from then on
 * advances the beat clock, the play timer, any pages, every screen and the race. StartGame resets
 * the racers and sets mRaceStartRequired. From then on, each beat of OnSixteenth runs CountDown
 * until mRaceStarted takes over, and UpdatePositionsAndLaps ranks the racers until EndRace passes
 * the results on. The screens call back into the public methods, which move the game between
 * menus, selection, races and results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Mappy_Map2D;
using XNACommon;
using XNACommon.XNAInputController;
using Goals;

namespace RaldeRex
{
    /// <summary>
    /// The hub: creates every part of the game, hands them to each other, and updates and draws
    /// them each frame. Races, the beat clock and the flow between screens live here.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        public delegate void VoidCallback();
        public delegate void SetIntegerValue(int value);

        /// <summary>
        /// SingleRace also covers swarm and formation play, as StartSwarmMode and
        /// StartFormationMode set it. ViewingLeaderboards makes LevelSelectComplete open the high
        /// score table instead of player select.
        /// </summary>
        public enum GameMode
        {
            SingleRace,
            Tournament,
            ViewingLeaderboards
        }

        /// <summary>
        /// PvE serves both single races and tournaments. Attract is the race behind the title that
        /// no human steers. Formation uses its own map with no waypoints. Swarm lets only
        /// human-flagged players race.
        /// </summary>
        public enum RaceType
        {
            PvE,
            Swarm,
            Formation,
            Attract
        }

        /// <summary>
        /// The eight racers are created once and reused for every race, and formation mode gives
        /// each of them its own line.
        /// </summary>
        const int V_NUM_PLAYERS = 8;
        const int V_NUM_LAPS = 3;
        const int V_NUM_HIGH_SCORE_TABLES = 20;
        /// <summary>
        /// The last of the twenty tables, which LoadContent sets so that a higher score ranks
        /// better. It holds minutes played.
        /// </summary>
        public const int V_PLAY_TIME_TABLE = 19;
        /// <summary>
        /// Counted in UpdateFormation calls, not seconds. At 60 updates a second that is 8 seconds,
        /// or 20 beats at 150 bpm.
        /// </summary>
        const int V_FORMATION_LOOP_FRAMES = 480;
        const int V_TILE_BARRIER = 1;
        const int V_TILE_SPEED_UP = 2;
        public const float V_TOP_WALL_Y = 128.0f;
        public const float V_BOTTOM_WALL_Y = 640.0f;
        /// <summary>
        /// 60 / 150 / 4 = 0.1 s. A beat is then 0.4 s and a 16-sixteenth measure is 1.6 s.
        /// </summary>
        const float V_SIXTEENTH_SECONDS = 60.0f / 150.0f / 4.0f;
        /// <summary>
        /// Seconds between the last tracked racer finishing and EndRace.
        /// </summary>
        const float V_RACE_END_DELAY = 2.0f;

        public GraphicsDeviceManager mGraphics;
        public Xna3SpriteBatch mSpriteBatch;
        /// <summary>
        /// Picks the attract race's track.
        /// </summary>
        public Random mRand = new Random();
        /// <summary>
        /// Used as the back buffer size and for all screen layout, such as the camera offset and
        /// HUD positions.
        /// </summary>
        public int mWindowWidth = 1280;
        public int mWindowHeight = 720;
        public string mGameTitle = "RaldeRex";

        public RenderObjects mRenderObjects;
        public InputController mInputController;
        public ParticleSystem mParticleSystem;
        public ParticleSystem mOSDParticleSystem;
        public XNAHighScores mHighScores;
        public GoalComponent mAchievements;
        public AIController mAIController;

        public PressStart mPressStart;
        public Menu mMenu;
        public Menu mPauseMenu;
        public Menu mFadeToBlackMenu;
        public LevelSelect mLevelSelect;
        public PlayerSelect mPlayerSelect;
        public SwarmSelect mSwarmSelect;
        public HighscoreTable mHighscoreTable;
        public TournamentPositions mTournamentPositions;

        public List<Player> mPlayers;
        public List<Vector3> mValidLogoParticlePositions = new List<Vector3>();
        public List<Vector3> mValidLogoParticleColors = new List<Vector3>();

        /// <summary>
        /// Pad index of the lead gamer. It reads page input, opens the marketplace, goes first in
        /// player select and steers every formation line.
        /// </summary>
        public int mActivePlayerIndex;
        public string mActiveGamerName;
        /// <summary>
        /// Recounted in StartGame. More than one human sends EndRace to the multiplayer results.
        /// </summary>
        public int mNumHumanPlayersThisRace = 1;
        public GameMode mCurrentGameMode;
        public RaceType mCurrentRaceType;
        public int mTournamentIndex;
        /// <summary>
        /// Index into the current tournament's track list. In a single race it is the chosen
        /// column.
        /// </summary>
        public int mTournamentRaceNumber;
        /// <summary>
        /// Races per tournament, which is also the number of tracks attract and swarm modes cycle
        /// through.
        /// </summary>
        public int mNumTournamentRaces = 4;
        public bool[] mTournamentsUnlocked = new bool[] { true, false, false, false };
        /// <summary>
        /// Sixteen slots start at int.MaxValue, so any real finishing position compares lower.
        /// </summary>
        public int[] mBestPositionInRace = Enumerable.Repeat(int.MaxValue, 16).ToArray();
        /// <summary>
        /// True during the countdown. CountDown clears it and sets mRaceStarted on go. While either
        /// flag is set, a race is updated and drawn.
        /// </summary>
        public bool mRaceStartRequired;
        public bool mRaceStarted;
        public float mGameTimer;
        /// <summary>
        /// Only X moves, following the lead followed racer. StartGame resets the whole vector to
        /// zero.
        /// </summary>
        public Vector2 mCameraPosition;
        /// <summary>
        /// Also the index of the racer whose HUD DrawRace shows. StartGame resets it to 0, so
        /// outside formation mode it is player 0.
        /// </summary>
        public int mActiveFormationModeLine;
        public bool mWaypointSortingInvalid;
        /// <summary>
        /// These three flags are read by OnSixteenth on each beat and then cleared, so they must be
        /// set again before every beat to keep their sounds going.
        /// </summary>
        public bool mbHumanInFirstPlace;
        public bool mbHumanCrashing;
        public bool mbHumanBoosting;
        public int mThisPlayTimeMinutes;
        public int mSavedPlayTimeMinutes;
        /// <summary>
        /// Sixteenth within the current measure, 0 to 15. A value of 0 is the downbeat.
        /// </summary>
        public int mnBeats;
        /// <summary>
        /// 1 at the start of each beat, falling linearly to 0 just before the next.
        /// </summary>
        public float mrNormalisedKick;

        /// <summary>
        /// Set on the loader thread by LoadContentComplete; the game thread finishes setting up on
        /// its next update.
        /// </summary>
        volatile bool mbContentLoaded;
        /// <summary>
        /// Also keeps Draw on the loading spinner until set-up has run.
        /// </summary>
        bool mbSetUpAfterLoad;

        /// <summary>
        /// Time left over after the last whole sixteenth, always below V_SIXTEENTH_SECONDS.
        /// </summary>
        float mrBeatTimer;
        /// <summary>
        /// Counts downbeats during races and picks the backing synth in turn.
        /// </summary>
        int mnMeasures;
        /// <summary>
        /// Each entry holds volume in the vector's X and pan in its Y until the next sixteenth
        /// plays it.
        /// </summary>
        List<KeyValuePair<SFXInstance, Vector2>> maQuantisedSounds = new List<KeyValuePair<SFXInstance, Vector2>>();

        /// <summary>
        /// Runs 4 down to 0, one step per beat. 4 - mnCountdown picks the sound: 4 gives "three", 1
        /// gives "go".
        /// </summary>
        int mnCountdown;
        float mrRaceEndTimer;
        /// <summary>
        /// Update count for formation mode, tested against V_FORMATION_LOOP_FRAMES.
        /// </summary>
        int mnFormationFrames;

        float mrPlayTimeSeconds;
        /// <summary>
        /// Gamer whose saved play time has been loaded. A different active name triggers a reload
        /// in UpdatePlayTime.
        /// </summary>
        string mPlayTimeGamerName;

        /// <summary>
        /// Non-null while a tutorial or credits sequence is showing. mnPage is the page on screen.
        /// </summary>
        List<Texture2D> maPages;
        int mnPage;

        public Game1()
        {
            // The preferred size must be set here, before the graphics device is created.
            mGraphics = new GraphicsDeviceManager(this);
            mGraphics.PreferredBackBufferWidth = mWindowWidth;
            mGraphics.PreferredBackBufferHeight = mWindowHeight;
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            // Added to Components before base.Initialize, so the base call initializes it and it
            // then updates and draws along with the game. Its Initialize reads the viewport, which
            // needs the device that exists by now.
            mAchievements = new GoalComponent(this);
            Components.Add(mAchievements);

            base.Initialize();
        }

        protected override void LoadContent()
        {
            mSpriteBatch = new Xna3SpriteBatch(GraphicsDevice);

            mInputController = new InputController();
            mParticleSystem = new ParticleSystem();
            // The aspect ratio is 1280 / 720, about 1.78. The race and screen-space systems share
            // the sprite batch.
            mParticleSystem.Init((float)mWindowWidth / mWindowHeight, Content, mSpriteBatch, 8192);
            mOSDParticleSystem = new ParticleSystem();
            mOSDParticleSystem.Init((float)mWindowWidth / mWindowHeight, Content, mSpriteBatch, 8192);

            mHighScores = new XNAHighScores(mGameTitle, V_NUM_HIGH_SCORE_TABLES);
            // Without this the play-time table would rank like the others.
            mHighScores.mbHigherScoreIsBetter[V_PLAY_TIME_TABLE] = true;

            mAIController = new AIController(this);

            mPlayers = new List<Player>();
            for (int i = 0; i < V_NUM_PLAYERS; i++)
            {
                mPlayers.Add(new Player(this, Color.White, i, i == 0));
            }

            mPressStart = new PressStart(this);
            mLevelSelect = new LevelSelect(this);
            mPlayerSelect = new PlayerSelect(this);
            mSwarmSelect = new SwarmSelect(this);
            mHighscoreTable = new HighscoreTable(this);
            mTournamentPositions = new TournamentPositions(this);

            // Draw shows mSmallGlow while loading, before SetUpAfterLoad has run, so the asset
            // must be ready after Preload. StartLoad begins the rest.
            mRenderObjects = new RenderObjects(this);
            mRenderObjects.Preload();
            mRenderObjects.StartLoad();
        }

        /// <summary>
        /// Called on the loader thread once every asset is in.
        /// </summary>
        public void LoadContentComplete()
        {
            // The write is volatile so the game thread's next Update sees it.
            mbContentLoaded = true;
        }

        /// <summary>
        /// Runs on the game thread after loading: builds what needs the loaded assets and opens
        /// the title screen.
        /// </summary>
        private void SetUpAfterLoad()
        {
            // The main menu is built only after loading because it needs loaded assets. mBackValid
            // is off, so only the callback below handles Back.
            mMenu = new Menu(this, "", false);
            mMenu.mItemSpacing = 50;
            mMenu.mMenuYOffset = 40;
            mMenu.mPlaySFX = true;
            mMenu.mBackValid = false;
            // Back leads to the title, except in the first update after enabling, as Menu does for
            // Start, so the press that closed a screen does not also leave the menu.
            mMenu.mBackPressedCallback = delegate
            {
                if (mMenu.mTimeActive > 0)
                {
                    mMenu.enable(false);
                    mFadeToBlackMenu.FadeToBlack(0.5f, SignedOut);
                }
            };
            mMenu.addSingleRaceCallbackButton("Single Race");
            mMenu.addTournamentCallbackButton("Tournament");
            mMenu.addSwarmModeCallbackButton("Swarm Mode");
            mMenu.addFormationModeCallbackButton("Formation Mode");
            mMenu.addTutorial("Tutorial");
            mMenu.addCredits("Credits");
            mMenu.addViewHighscoresCallbackButton("Leaderboards");
            mMenu.addPurchaseGameCallbackButton("Purchase Game");
            mMenu.addQuitGameCallbackButton("Quit");
            mMenu.LoadContent();

            // Back on the pause menu resumes the race, the same as the Resume button.
            mPauseMenu = new Menu(this, "Paused", false);
            mPauseMenu.mfadeScreenWhenActive = true;
            mPauseMenu.mGameTipActive = false;
            mPauseMenu.mBackPressedCallback = UnpauseGame;
            mPauseMenu.addUnpauseGameCallbackButton("Resume");
            mPauseMenu.addRestartRaceCallbackButton("Restart Race");
            mPauseMenu.addQuitRaceCallbackButton("Quit Race");
            mPauseMenu.LoadContent();

            // Has no items. It only fades the screen to or from black and calls back when done.
            mFadeToBlackMenu = new Menu(this, "", false);
            mFadeToBlackMenu.LoadContent();

            // Every opaque pixel of the logo seeds a menu logo particle in its own colour.
            Color[] laLogo = new Color[mRenderObjects.mLogoTexture.Width * mRenderObjects.mLogoTexture.Height];
            mRenderObjects.mLogoTexture.GetData(laLogo);
            for (int i = 0; i < laLogo.Length; i++)
            {
                // Only fully opaque pixels become positions, so edges with partial alpha are left
                // out.
                if (laLogo[i].A == 255)
                {
                    mValidLogoParticlePositions.Add(new Vector3(i % mRenderObjects.mLogoTexture.Width, i / mRenderObjects.mLogoTexture.Width, 0));
                    mValidLogoParticleColors.Add(laLogo[i].ToVector3());
                }
            }

            // The screen fades in over one second while the title and its attract race start
            // underneath.
            mFadeToBlackMenu.FadeFromBlack(1.0f);
            ShowTitle();
        }

        #region Drawing helpers
        public void DrawStringWithShadow(SpriteFont font, Vector2 pos, string text, Color colour)
        {
            DrawStringWithShadow(font, pos, text, colour, 1.0f, true);
        }

        public void DrawStringWithShadow(SpriteFont font, Vector2 pos, string text, Color colour, float scale, bool centre)
        {
            Vector2 lOrigin = Vector2.Zero;
            if (centre)
            {
                // Half the measured size as origin puts the text's centre at pos.
                lOrigin = font.MeasureString(text) / 2.0f;
            }
            DrawShadowedString(font, pos, text, colour, scale, lOrigin);
        }

        public void DrawStringWithShadowJustifyRight(SpriteFont font, Vector2 pos, string text, Color colour, float scale)
        {
            // The full width as origin puts the text's right end at pos.
            DrawShadowedString(font, pos, text, colour, scale, new Vector2(font.MeasureString(text).X, 0));
        }

        /// <summary>
        /// A black copy 2 pixels down and to the right first, so the text gets a drop shadow.
        /// </summary>
        private void DrawShadowedString(SpriteFont font, Vector2 pos, string text, Color colour, float scale, Vector2 origin)
        {
            // The shadow keeps the text's alpha, so fading text fades its shadow too. Both use
            // layer depth 0.5.
            mSpriteBatch.DrawString(font, text, pos + new Vector2(2.0f, 2.0f), new Color(0, 0, 0, (int)colour.A), 0.0f, origin, scale, SpriteEffects.None, 0.5f);
            mSpriteBatch.DrawString(font, text, pos, colour, 0.0f, origin, scale, SpriteEffects.None, 0.5f);
        }
        #endregion

        #region Level and players
        public Map2D getCurrentLevel()
        {
            // Formation mode ignores the tournament indices and always uses its own map.
            if (mCurrentRaceType == RaceType.Formation)
            {
                return mRenderObjects.mFormationModeMap;
            }
            // mTournamentIndex picks one of four tournaments, and mTournamentRaceNumber picks the
            // track within it.
            List<Map2D>[] laTournaments = { mRenderObjects.mTournament1, mRenderObjects.mTournament2, mRenderObjects.mTournament3, mRenderObjects.mTournament4 };
            return laTournaments[mTournamentIndex][mTournamentRaceNumber];
        }

        private float getLevelWidth()
        {
            // Width in pixels: MapWidth tiles times TileWidth.
            return getCurrentLevel().MapWidth * getCurrentLevel().TileWidth;
        }

        /// <summary>
        /// Laps repeat the level, so lap n starts n level widths along.
        /// </summary>
        public int getTileIDAtPosition(Vector2 lPosition, int lnLap)
        {
            Map2D lLevel = getCurrentLevel();
            // With 100 tiles of 32 px (width 3200), lap 1 and X = 3300 give floor(100 / 32) =
            // column 3. Floor makes positions left of the lap start negative, not 0.
            int lnX = (int)Math.Floor((lPosition.X - lnLap * getLevelWidth()) / lLevel.TileWidth);
            int lnY = (int)Math.Floor(lPosition.Y / lLevel.TileHeight);
            return lLevel.GetTile(lnX, lnY);
        }

        /// <summary>
        /// Barriers and the walls above and below the track slow a racer.
        /// </summary>
        public bool doesTileSlowPlayer(int lnTileID, Vector2 lPosition)
        {
            // A position on a wall line counts: Y = 128 or Y = 640 slows too.
            return isTrackBarrier(lnTileID) || lPosition.Y <= V_TOP_WALL_Y || lPosition.Y >= V_BOTTOM_WALL_Y;
        }

        public bool doesTileSpeedUpPlayer(int lnTileID)
        {
            return lnTileID == V_TILE_SPEED_UP;
        }

        public bool isTrackBarrier(int lnTileID)
        {
            return lnTileID == V_TILE_BARRIER;
        }

        /// <summary>
        /// Index of another racer whose trail holds the point, or -1.
        /// </summary>
        public int getPlayerOccupyingPosition(Player lPlayer, Vector2 lPosition)
        {
            for (int i = 0; i < mPlayers.Count; i++)
            {
                // Skips the asking racer and anyone not taking part, so swarm AI trails never
                // block.
                if (mPlayers[i] != lPlayer && isRacing(mPlayers[i]) && mPlayers[i].IsOccupyingPosition(lPosition))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Ranked by tournament points, then by finishing place.
        /// </summary>
        public Player getPlayerInTournamentPosition(int lnPosition)
        {
            // Position 0 is the leader. Ties on points go to the better final place. ElementAt
            // throws past the eight racers.
            return mPlayers.OrderByDescending(lPlayer => lPlayer.mTournamentPoints).ThenBy(lPlayer => lPlayer.mFinalRacePosition).ElementAt(lnPosition);
        }

        /// <summary>
        /// In swarm mode only the streams that pads steer take part.
        /// </summary>
        private bool isRacing(Player lPlayer)
        {
            return mCurrentRaceType != RaceType.Swarm || lPlayer.mHuman;
        }

        private Player getCameraPlayer()
        {
            // Attract races have no humans, so the camera then follows the furthest racer of all.
            List<Player> laFollowed = mPlayers.Where(lPlayer => lPlayer.mHuman && isRacing(lPlayer)).ToList();
            if (laFollowed.Count == 0)
            {
                laFollowed = mPlayers;
            }
            return laFollowed.OrderByDescending(lPlayer => lPlayer.mPosition.X).First();
        }
        #endregion

        #region Beat clock
        /// <summary>
        /// The sound plays on the beat clock's next sixteenth.
        /// </summary>
        public void RequestQuantisedSound(SFXInstance lSound, float lrVolume, float lrPan)
        {
            maQuantisedSounds.Add(new KeyValuePair<SFXInstance, Vector2>(lSound, new Vector2(lrVolume, lrPan)));
        }

        /// <summary>
        /// 150 beats a minute: mnBeats counts the sixteenths of a measure, and the kick pulse falls
        /// from 1 to 0 over each beat.
        /// </summary>
        private void UpdateBeatClock(float lrTimeStep)
        {
            // The loop fires one OnSixteenth per whole sixteenth, so a long frame of 0.25 s fires
            // two and keeps 0.05 s.
            mrBeatTimer += lrTimeStep;
            while (mrBeatTimer >= V_SIXTEENTH_SECONDS)
            {
                mrBeatTimer -= V_SIXTEENTH_SECONDS;
                mnBeats = (mnBeats + 1) % 16;
                OnSixteenth();
            }
            // With mnBeats = 6 and 0.05 s left over: (2 * 0.1 + 0.05) / 0.4 = 0.625, giving a kick
            // of 0.375.
            mrNormalisedKick = 1.0f - ((mnBeats % 4) * V_SIXTEENTH_SECONDS + mrBeatTimer) / (4 * V_SIXTEENTH_SECONDS);
        }

        private void OnSixteenth()
        {
            // Queued sounds play on every sixteenth, even outside races and while paused, and the
            // queue empties each time.
            foreach (KeyValuePair<SFXInstance, Vector2> lSound in maQuantisedSounds)
            {
                lSound.Key.Play(lSound.Value.X, lSound.Value.Y);
            }
            maQuantisedSounds.Clear();

            bool lbRacing = mRaceStarted || mRaceStartRequired;
            // Everything after this runs only on the beat, every fourth sixteenth, and only while
            // a race is counting down or running.
            if (!lbRacing || mnBeats % 4 != 0)
            {
                return;
            }

            if (mRaceStartRequired)
            {
                // During the countdown no kick plays and the human flags are not cleared.
                CountDown();
                return;
            }

            // A paused race keeps the beat clock moving but plays no race sounds.
            if (mPauseMenu.mEnabled)
            {
                return;
            }

            // The human's race joins the music: hi-hats while boosting, a crash while hitting a wall,
            // extra drums in first place.
            mRenderObjects.mSFXKick.Play(1.0f);
            if (mbHumanBoosting)
            {
                mRenderObjects.mHiHatOpen.Play(0.8f);
            }
            if (mbHumanCrashing)
            {
                mRenderObjects.mCrash.Play(0.8f);
            }
            if (mnBeats == 0)
            {
                // One synth phrase per measure, taken in turn and wrapping with the modulo.
                mRenderObjects.mBackingSynth[mnMeasures % mRenderObjects.mBackingSynth.Length].Play(0.8f);
                if (mbHumanInFirstPlace)
                {
                    mRenderObjects.mPositionalDrums1st.Play(1.0f);
                }
                mnMeasures++;
            }
            // Cleared so a flag only sounds if set again before the next beat.
            mbHumanInFirstPlace = false;
            mbHumanCrashing = false;
            mbHumanBoosting = false;
        }

        /// <summary>
        /// Three, two, one, go on the beat; the race starts on go.
        /// </summary>
        private void CountDown()
        {
            SFXInstance[] laCount = { mRenderObjects.mSFXCountThree, mRenderObjects.mSFXCountTwo, mRenderObjects.mSFXCountOne, mRenderObjects.mSFXCountGo };
            // Playing before the decrement means n = 4, 3, 2, 1 gives three, two, one, go. The
            // race starts on go, four beats (1.6 s) after the first count.
            laCount[4 - mnCountdown].Play(1.0f);
            mnCountdown--;
            if (mnCountdown == 0)
            {
                mRaceStartRequired = false;
                mRaceStarted = true;
            }
        }
        #endregion

        #region Races
        /// <summary>
        /// Puts every racer on the grid of the current level and starts the countdown.
        /// </summary>
        public void StartGame()
        {
            // Closes every screen that can lead here, so a race starts from any of them.
            mLevelSelect.Disable();
            mPlayerSelect.Disable();
            mSwarmSelect.Disable();
            mTournamentPositions.Disable();
            mMenu.enable(false);
            mPauseMenu.enable(false);

            // Formation starts with the pad on the first line, every line in its own place.
            if (mCurrentRaceType == RaceType.Formation)
            {
                for (int i = 0; i < mPlayers.Count; i++)
                {
                    mPlayers[i].mHuman = i == 0;
                    mPlayers[i].mnLineIndex = i;
                    mPlayers[i].mPlayerIndex = i;
                    mPlayers[i].mPadIndex = mActivePlayerIndex;
                }
            }
            foreach (Player lPlayer in mPlayers)
            {
                lPlayer.Reset();
            }
            // Formation gives 1 here and attract 0.
            mNumHumanPlayersThisRace = mPlayers.Count(lPlayer => lPlayer.mHuman);

            // The blank formation map has no waypoints: its lines steer only as the pad did.
            if (mCurrentRaceType == RaceType.Formation)
            {
                mAIController.ClearWayPoints();
            }
            else
            {
                // Waypoints are laid for all three laps.
                mAIController.LoadWaypoints(V_NUM_LAPS);
            }
            mParticleSystem.reset();

            mGameTimer = 0;
            mCameraPosition = Vector2.Zero;
            // Set to 4 so the next beat plays "three". mRaceStartRequired then routes the beats to
            // CountDown.
            mnCountdown = 4;
            mrRaceEndTimer = 0;
            mnFormationFrames = 0;
            mActiveFormationModeLine = 0;
            mRaceStarted = false;
            mRaceStartRequired = true;
        }

        private void StopRace()
        {
            // With both flags false, Update and Draw stop handling the race.
            mRaceStartRequired = false;
            mRaceStarted = false;
            mPauseMenu.enable(false);
        }

        private void UpdateRace(float lrTimeStep)
        {
            // The race clock does not run during the countdown.
            if (!mRaceStartRequired)
            {
                mGameTimer += lrTimeStep;
            }

            // Racers update every frame, even during the countdown, but only move after go.
            foreach (Player lPlayer in mPlayers.Where(isRacing))
            {
                lPlayer.Update(lrTimeStep);
                if (!mRaceStartRequired)
                {
                    lPlayer.UpdatePosition(lrTimeStep);
                }
            }
            mAIController.Update(lrTimeStep);

            // Formation skips ranking and laps, so a formation race is not ended from here.
            if (!mRaceStartRequired && mCurrentRaceType == RaceType.Formation)
            {
                UpdateFormation();
            }
            else if (!mRaceStartRequired)
            {
                UpdatePositionsAndLaps(lrTimeStep);
            }

            // Keeps the followed racer a third of the way across: 1280 / 3 = 426 px with integer
            // division.
            mCameraPosition.X = getCameraPlayer().mPosition.X - mWindowWidth / 3;
        }

        /// <summary>
        /// Finished racers keep their places; the rest are ranked by how far along they are. A
        /// racer finishes after the last lap, and the race ends a little after the last human
        /// (in attract mode, every racer) is home.
        /// </summary>
        private void UpdatePositionsAndLaps(float lrTimeStep)
        {
            float lrLevelWidth = getLevelWidth();
            List<Player> laRacers = mPlayers.Where(isRacing).ToList();
            // Finished racers stay in finishing order ahead of everyone still racing, who are
            // ranked by distance.
            List<Player> laOrder = laRacers.Where(lPlayer => lPlayer.mFinishedRace).OrderBy(lPlayer => lPlayer.mFinalRacePosition)
                .Concat(laRacers.Where(lPlayer => !lPlayer.mFinishedRace).OrderByDescending(lPlayer => lPlayer.mPosition.X)).ToList();

            for (int i = 0; i < laOrder.Count; i++)
            {
                Player lPlayer = laOrder[i];
                lPlayer.mRacePosition = i;
                // Whole level widths travelled, capped at 3. With a width of 3200, X = 7000 gives
                // lap 2, and X = 9600 or more gives lap 3 and finishes the racer.
                lPlayer.mCurrentLap = Math.Min((int)(lPlayer.mPosition.X / lrLevelWidth), V_NUM_LAPS);
                if (!lPlayer.mFinishedRace && lPlayer.mCurrentLap >= V_NUM_LAPS)
                {
                    lPlayer.RaceComplete();
                    if (lPlayer.mHuman && mCurrentRaceType != RaceType.Attract)
                    {
                        // By place: 1st gets Win1, 2nd and 3rd get Win2, 4th and 5th get Win3, and
                        // any later place gets Win4.
                        SFXInstance[] laEndings = { mRenderObjects.mWin1, mRenderObjects.mWin2, mRenderObjects.mWin2, mRenderObjects.mWin3, mRenderObjects.mWin3 };
                        (i < laEndings.Length ? laEndings[i] : mRenderObjects.mWin4).Play(1.0f);
                    }
                }
            }

            // Attract waits for every racer, other modes only for humans. All on an empty set is
            // true, so a race with no tracked racers ends after the delay.
            bool lbAllHome = laRacers.Where(lPlayer => lPlayer.mHuman || mCurrentRaceType == RaceType.Attract).All(lPlayer => lPlayer.mFinishedRace);
            // The timer stops growing once it reaches the delay, so EndRace runs once per race.
            if (lbAllHome && mrRaceEndTimer < V_RACE_END_DELAY)
            {
                mrRaceEndTimer += lrTimeStep;
                if (mrRaceEndTimer >= V_RACE_END_DELAY)
                {
                    EndRace(laOrder);
                }
            }
        }

        /// <summary>
        /// Racers still out are placed where they are, then the results follow; an attract race
        /// just starts another.
        /// </summary>
        private void EndRace(List<Player> laOrder)
        {
            foreach (Player lPlayer in laOrder)
            {
                // Runs for every racer, including those already home.
                lPlayer.RaceComplete();
            }

            if (mCurrentRaceType == RaceType.Attract)
            {
                StartAttract();
                return;
            }

            // Swarm races always use the multiplayer results screen.
            if (mNumHumanPlayersThisRace > 1 || mCurrentRaceType == RaceType.Swarm)
            {
                mHighscoreTable.Activate(HighscoreTable.ScreenMode.Multiplayer);
            }
            else
            {
                mHighscoreTable.Activate(HighscoreTable.ScreenMode.PostRace);
            }
        }

        /// <summary>
        /// The pad steers one line at a time; every loop of the recording the next line takes
        /// over and the line before replays what it was given.
        /// </summary>
        private void UpdateFormation()
        {
            mnFormationFrames++;
            if (mnFormationFrames % V_FORMATION_LOOP_FRAMES == 0)
            {
                mActiveFormationModeLine = (mActiveFormationModeLine + 1) % V_NUM_PLAYERS;
                foreach (Player lPlayer in mPlayers)
                {
                    // Exactly one line, the active one, is human at a time.
                    lPlayer.mHuman = lPlayer.mnLineIndex == mActiveFormationModeLine;
                }
            }
        }

        /// <summary>
        /// A race behind the title screen that no human steers.
        /// </summary>
        private void StartAttract()
        {
            mCurrentRaceType = RaceType.Attract;
            mTournamentIndex = 0;
            // Next(4) gives 0 to 3, so attract races use a random track of the first tournament.
            mTournamentRaceNumber = mRand.Next(mNumTournamentRaces);
            for (int i = 0; i < mPlayers.Count; i++)
            {
                mPlayers[i].mHuman = false;
                mPlayers[i].mPlayerIndex = i;
            }
            StartGame();
        }
        #endregion

        #region Screen flow callbacks
        private void ShowTitle()
        {
            mPressStart.Disable();
            mPressStart.mCurrentScreenType = PressStart.ScreenType.TypeNormal;
            mPressStart.Activate();
            // Sets the race type to Attract before StartGame, so the title always has a race
            // behind it.
            StartAttract();
        }

        public void SignedOut()
        {
            StopRace();
            mMenu.enable(false);
            ShowTitle();
        }

        public void StartSingleRace()
        {
            mCurrentGameMode = GameMode.SingleRace;
            // Single race and tournament both race PvE. Only the GameMode differs, and
            // LevelSelectComplete and TournamentComplete read it.
            mCurrentRaceType = RaceType.PvE;
            mLevelSelect.Activate();
        }

        public void StartTournament()
        {
            mCurrentGameMode = GameMode.Tournament;
            mCurrentRaceType = RaceType.PvE;
            mLevelSelect.Activate();
        }

        public void StartSwarmMode()
        {
            mCurrentGameMode = GameMode.SingleRace;
            mCurrentRaceType = RaceType.Swarm;
            // Swarm always starts on the first track of tournament 0. MoveToNextSwarmRace steps
            // through the others.
            mTournamentIndex = 0;
            mTournamentRaceNumber = 0;
            mSwarmSelect.Activate();
        }

        public void StartFormationMode()
        {
            mCurrentGameMode = GameMode.SingleRace;
            mCurrentRaceType = RaceType.Formation;
            // Formation skips the selection screens, and StartGame assigns the pads itself.
            StartGame();
        }

        public void StartTutorial()
        {
            ShowPages(new List<Texture2D> { mRenderObjects.mHint1, mRenderObjects.mHint2, mRenderObjects.mHint3, mRenderObjects.mHint4, mRenderObjects.mHint5, mRenderObjects.mHint6 });
        }

        public void StartCredits()
        {
            ShowPages(new List<Texture2D> { mRenderObjects.mCredits1, mRenderObjects.mCredits2, mRenderObjects.mCredits3, mRenderObjects.mCredits4, mRenderObjects.mCredits5, mRenderObjects.mCredits6 });
        }

        private void ShowPages(List<Texture2D> laPages)
        {
            maPages = laPages;
            // While maPages is set, Update runs UpdatePages and Draw shows the current page
            // whenever no race is running.
            mnPage = 0;
        }

        /// <summary>
        /// A or Start turns the page, B leaves; after the last page the menu comes back.
        /// </summary>
        private void UpdatePages()
        {
            if (mInputController.wasButtonPressed(XNAInputData.InputDataButtons.A, mActivePlayerIndex) ||
                mInputController.wasButtonPressed(XNAInputData.InputDataButtons.Start, mActivePlayerIndex))
            {
                mRenderObjects.mSelectPressed.Play(1.0f);
                mnPage++;
            }
            else if (mInputController.wasButtonPressed(XNAInputData.InputDataButtons.B, mActivePlayerIndex))
            {
                mRenderObjects.mBackPressed.Play(1.0f);
                // Jumping past the last page makes the check below close the pages.
                mnPage = maPages.Count;
            }

            if (mnPage >= maPages.Count)
            {
                // Cleared before Draw runs, so Draw never indexes beyond the list.
                maPages = null;
                mMenu.enable(true);
            }
        }

        public void ViewHighscores()
        {
            mCurrentGameMode = GameMode.ViewingLeaderboards;
            // Leaderboards use the level select to choose which track's table to show.
            mLevelSelect.Activate();
        }

        /// <summary>
        /// The marketplace opens for the active pad's gamer when they are signed in to Live.
        /// </summary>
        public void PurchaseGame()
        {
            foreach (SignedInGamer lGamer in Gamer.SignedInGamers)
            {
                // PlayerIndex is cast to int so it compares with the stored pad index.
                if ((int)lGamer.PlayerIndex == mActivePlayerIndex && lGamer.IsSignedInToLive)
                {
                    Guide.ShowMarketplace(lGamer.PlayerIndex);
                }
            }
        }

        /// <summary>
        /// A trial shows the purchase screen first; quitting from there, or from the full game,
        /// ends the program.
        /// </summary>
        public void QuitGame()
        {
            // Quitting from the purchase screen, or any quit in the full game, reaches Exit.
            if (Guide.IsTrialMode && mPressStart.mCurrentScreenType != PressStart.ScreenType.TypePurchase)
            {
                mMenu.enable(false);
                StopRace();
                mPressStart.Disable();
                mPressStart.mCurrentScreenType = PressStart.ScreenType.TypePurchase;
                mPressStart.Activate();
            }
            else
            {
                Exit();
            }
        }

        public void LevelSelectComplete()
        {
            mLevelSelect.Disable();
            mTournamentIndex = mLevelSelect.mCurrentlySelectedRow;
            // A tournament always starts at race 0, whatever column was selected.
            mTournamentRaceNumber = mCurrentGameMode == GameMode.Tournament ? 0 : mLevelSelect.mCurrentlySelectedColumn;

            if (mCurrentGameMode == GameMode.ViewingLeaderboards)
            {
                mHighscoreTable.Activate(HighscoreTable.ScreenMode.MainMenu);
            }
            else
            {
                mPlayerSelect.Activate();
            }
        }

        public void QuitLevelSelect()
        {
            mLevelSelect.Disable();
            mMenu.enable(true);
        }

        /// <summary>
        /// The lead pad's racer becomes player 0, the other pads' racers follow, and the lines
        /// nobody chose race as AI; each racer keeps the colour and sounds of its line.
        /// </summary>
        public void PlayerSelectComplete()
        {
            mPlayerSelect.Disable();

            // Colours are copied before the loop reassigns them, so every racer reads its line's
            // original colour.
            Color[] laLineColours = mPlayers.Select(lPlayer => lPlayer.mColor).ToArray();
            // Sorting on a bool puts false first, so the lead pad leads and the rest keep pad
            // order. Pads 0, 2 and 3 with lead pad 2 give [2, 0, 3].
            List<int> laPads = Enumerable.Range(0, 4).Where(lnPad => mPlayerSelect.mPadIsActive[lnPad])
                .OrderBy(lnPad => lnPad != mActivePlayerIndex).ToList();
            List<int> laLines = laPads.Select(lnPad => mPlayerSelect.mCurrentlySelectedLine[lnPad]).ToList();
            // Unchosen lines follow in ascending order. Picks of 5, 1 and 3 give [5, 1, 3, 0, 2,
            // 4, 6, 7].
            laLines.AddRange(Enumerable.Range(0, V_NUM_PLAYERS).Where(lnLine => !laLines.Contains(lnLine)));

            for (int i = 0; i < mPlayers.Count; i++)
            {
                mPlayers[i].mPlayerIndex = i;
                mPlayers[i].mnLineIndex = laLines[i];
                mPlayers[i].mColor = laLineColours[laLines[i]];
                mPlayers[i].mHuman = i < laPads.Count;
                // AI racers take the lead pad's index.
                mPlayers[i].mPadIndex = i < laPads.Count ? laPads[i] : mActivePlayerIndex;
                mPlayers[i].ResetTournament();
            }

            StartGame();
        }

        public void QuitPlayerSelect()
        {
            mPlayerSelect.Disable();
            mLevelSelect.Activate();
        }

        public void QuitSwarmSelect()
        {
            mSwarmSelect.Disable();
            mMenu.enable(true);
        }

        public void UnpauseGame()
        {
            mPauseMenu.enable(false);
        }

        /// <summary>
        /// In a tournament a restart costs each human a point.
        /// </summary>
        public void RestartRaceAndDeductPoints()
        {
            if (mCurrentGameMode == GameMode.Tournament)
            {
                foreach (Player lPlayer in mPlayers.Where(lPlayer => lPlayer.mHuman))
                {
                    lPlayer.mTournamentPoints -= 1;
                }
            }
            StartGame();
        }

        public void QuitRace()
        {
            StopRace();
            mMenu.enable(true);
        }

        public void MoveToNextTournamentRace()
        {
            mTournamentPositions.Disable();
            // TournamentComplete only calls this while a further race exists.
            mTournamentRaceNumber++;
            StartGame();
        }

        public void MoveToNextSwarmRace()
        {
            mTournamentPositions.Disable();
            // Wraps over the four tracks: after race 3 comes race 0.
            mTournamentRaceNumber = (mTournamentRaceNumber + 1) % mNumTournamentRaces;
            StartGame();
        }

        /// <summary>
        /// Standings shown after a tournament race lead here: the next race, or after the last
        /// one the menu.
        /// </summary>
        public void TournamentComplete()
        {
            // With four races, race numbers 0 to 2 move on and race 3 returns to the menu.
            if (mCurrentGameMode == GameMode.Tournament && mTournamentRaceNumber < mNumTournamentRaces - 1)
            {
                MoveToNextTournamentRace();
                return;
            }
            mTournamentPositions.Disable();
            mMenu.enable(true);
        }
        #endregion

        protected override void Update(GameTime gameTime)
        {
            float lrTimeStep = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Input updates even while loading so its state stays current.
            mInputController.Update(lrTimeStep);

            if (!mbContentLoaded)
            {
                // base.Update still runs, so components such as the goal notifications update
                // during loading.
                base.Update(gameTime);
                return;
            }
            if (!mbSetUpAfterLoad)
            {
                // The flag is set before the call so set-up runs exactly once.
                mbSetUpAfterLoad = true;
                SetUpAfterLoad();
            }

            // The beat clock and play timer run on every screen, not only in races.
            UpdateBeatClock(lrTimeStep);
            UpdatePlayTime(lrTimeStep);

            // Pages go first, so the A press that opened them does not also turn one.
            if (maPages != null)
            {
                UpdatePages();
            }
            mPressStart.Update(lrTimeStep);
            mFadeToBlackMenu.Update(lrTimeStep);
            mMenu.Update(lrTimeStep);
            mPauseMenu.Update(lrTimeStep);
            mLevelSelect.Update(lrTimeStep);
            mPlayerSelect.Update(lrTimeStep);
            mSwarmSelect.Update(lrTimeStep);
            mHighscoreTable.Update(lrTimeStep);
            mTournamentPositions.Update(lrTimeStep);

            bool lbRacing = mRaceStarted || mRaceStartRequired;
            // The attract race stops once the title screen is no longer active, for example after
            // Start.
            if (mCurrentRaceType == RaceType.Attract && lbRacing && !mPressStart.mActive)
            {
                StopRace();
                lbRacing = false;
            }
            // The pause menu freezes the race, but the beat clock still runs.
            if (lbRacing && !mPauseMenu.mEnabled)
            {
                UpdateRace(lrTimeStep);
            }

            // Race particles scroll with the camera, and on other screens they use no offset.
            mParticleSystem.Update(lrTimeStep, lbRacing ? mCameraPosition : Vector2.Zero);
            mOSDParticleSystem.Update(lrTimeStep, Vector2.Zero);

            base.Update(gameTime);
        }

        /// <summary>
        /// Minutes played this session, and the gamer's saved total once their scores are in.
        /// </summary>
        private void UpdatePlayTime(float lrTimeStep)
        {
            mrPlayTimeSeconds += lrTimeStep;
            mThisPlayTimeMinutes = (int)(mrPlayTimeSeconds / 60.0f);

            // Loads only while the menu is showing. A null lookup gives a saved total of 0, and
            // the session count restarts for the new gamer.
            if (mActiveGamerName != null && mActiveGamerName != mPlayTimeGamerName && mMenu.mEnabled)
            {
                mPlayTimeGamerName = mActiveGamerName;
                HighScore lSaved = mHighScores.getHighScore(mHighScores.GetGlobalPosition(mActiveGamerName, V_PLAY_TIME_TABLE), V_PLAY_TIME_TABLE);
                mSavedPlayTimeMinutes = lSaved == null ? 0 : lSaved.Score;
                mrPlayTimeSeconds = 0;
                mThisPlayTimeMinutes = 0;
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            float lrTimeStep = (float)gameTime.ElapsedGameTime.TotalSeconds;
            GraphicsDevice.Clear(Color.Black);

            if (!mbSetUpAfterLoad)
            {
                // Only the preloaded glow exists until loading is done.
                mSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                // The loading spinner turns at 4 radians a second at four times size in the screen
                // centre.
                mSpriteBatch.Draw(mRenderObjects.mSmallGlow, new Vector2(mWindowWidth / 2, mWindowHeight / 2), null, Color.White,
                                  (float)gameTime.TotalGameTime.TotalSeconds * 4.0f, new Vector2(8, 8), 4.0f, SpriteEffects.None, 0);
                mSpriteBatch.End();
                base.Draw(gameTime);
                return;
            }

            // A race takes priority over pages. Pages only show when no race is on.
            if (mRaceStarted || mRaceStartRequired)
            {
                DrawRace(lrTimeStep);
            }
            else if (maPages != null)
            {
                mSpriteBatch.Begin();
                mSpriteBatch.Draw(maPages[mnPage], new Rectangle(0, 0, mWindowWidth, mWindowHeight), Color.White);
                mSpriteBatch.End();
            }

            // Each later draw covers the earlier ones. The pause menu goes over the race and
            // screens, and the fade covers everything.
            mParticleSystem.Draw();
            mOSDParticleSystem.Draw();

            mPressStart.Draw(lrTimeStep);
            mLevelSelect.Draw(lrTimeStep);
            mPlayerSelect.Draw(lrTimeStep);
            mSwarmSelect.Draw(lrTimeStep);
            mHighscoreTable.Draw(lrTimeStep);
            mTournamentPositions.Draw(lrTimeStep);

            mMenu.Draw();
            if (mMenu.mEnabled)
            {
                mSpriteBatch.Begin();
                // The logo is drawn at double size only while the main menu is enabled.
                mSpriteBatch.Draw(mRenderObjects.mLogoTexture, new Vector2(130, 120), null, Color.White, 0, Vector2.Zero, 2.0f, SpriteEffects.None, 0);
                mSpriteBatch.End();
            }
            mPauseMenu.Draw();
            mFadeToBlackMenu.Draw();

            base.Draw(gameTime);
        }

        /// <summary>
        /// The level's background, walls and tiles, the racers' trails, and for a human the lap,
        /// place, time, speed and progress.
        /// </summary>
        private void DrawRace(float lrTimeStep)
        {
            Map2D lLevel = getCurrentLevel();
            Texture2D[] laBackgrounds = { mRenderObjects.mBackground1, mRenderObjects.mBackground2, mRenderObjects.mBackground3, mRenderObjects.mBackground4 };

            mSpriteBatch.Begin();
            // The background follows the tournament index, so attract and swarm races always use
            // the first one.
            mSpriteBatch.Draw(laBackgrounds[mTournamentIndex], new Rectangle(0, 0, mWindowWidth, mWindowHeight), Color.White);
            // The top wall line sits just above Y 128, and the bottom one starts at Y 640.
            mSpriteBatch.Draw(mRenderObjects.mPixelTexture, new Rectangle(0, (int)V_TOP_WALL_Y - 3, mWindowWidth, 3), Color.Gray);
            mSpriteBatch.Draw(mRenderObjects.mPixelTexture, new Rectangle(0, (int)V_BOTTOM_WALL_Y, mWindowWidth, 3), Color.Gray);

            int lnTilesPerRow = mRenderObjects.mTileset.Width / lLevel.TileWidth;
            int lnFirstColumn = (int)Math.Floor(mCameraPosition.X / lLevel.TileWidth);
            // Covers the columns across the screen plus one extra, so a partly scrolled column at
            // the right edge is still drawn.
            for (int lnColumn = lnFirstColumn; lnColumn <= lnFirstColumn + mWindowWidth / lLevel.TileWidth + 1; lnColumn++)
            {
                for (int lnRow = 0; lnRow < lLevel.MapHeight; lnRow++)
                {
                    // The double modulo wraps columns onto the map: column -1 with MapWidth 100
                    // gives ((-1 % 100) + 100) % 100 = 99.
                    int lnTile = lLevel.GetTile(((lnColumn % lLevel.MapWidth) + lLevel.MapWidth) % lLevel.MapWidth, lnRow);
                    if (lnTile != 0)
                    {
                        // With 4 tiles per tileset row, tile 5 is read from column 1, row 1 of the
                        // tileset. Tile 0 is empty and skipped.
                        mSpriteBatch.Draw(mRenderObjects.mTileset,
                            new Vector2(lnColumn * lLevel.TileWidth - mCameraPosition.X, lnRow * lLevel.TileHeight - mCameraPosition.Y),
                            new Rectangle((lnTile % lnTilesPerRow) * lLevel.TileWidth, (lnTile / lnTilesPerRow) * lLevel.TileHeight, lLevel.TileWidth, lLevel.TileHeight),
                            Color.White);
                    }
                }
            }

            if (mCurrentRaceType != RaceType.Formation)
            {
                for (int lnLap = 1; lnLap <= V_NUM_LAPS; lnLap++)
                {
                    float lrX = lnLap * getLevelWidth() - mCameraPosition.X;
                    // A line at each lap boundary. The last one, the finish, is white.
                    mSpriteBatch.Draw(mRenderObjects.mPixelTexture, new Rectangle((int)lrX, (int)V_TOP_WALL_Y, 2, (int)(V_BOTTOM_WALL_Y - V_TOP_WALL_Y)), lnLap == V_NUM_LAPS ? Color.White : Color.DimGray);
                }
            }
            mSpriteBatch.End();

            mSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            foreach (Player lPlayer in mPlayers)
            {
                // Trails are drawn additively, so overlapping colours brighten.
                lPlayer.DrawAdditive(lrTimeStep, mCameraPosition, mCurrentRaceType != RaceType.Attract);
            }
            mSpriteBatch.End();

            mSpriteBatch.Begin();
            // Hidden until "three" has played. mnCountdown 3, 2 and 1 then show as digits until
            // go.
            if (mRaceStartRequired && mnCountdown < 4)
            {
                DrawStringWithShadow(mRenderObjects.mFont, new Vector2(mWindowWidth / 2, mWindowHeight / 2), mnCountdown.ToString(), Color.White, 3.0f, true);
            }

            // The pad's racer: player 0, or in formation mode the line it steers now.
            Player lHuman = mPlayers[mActiveFormationModeLine];
            if (mCurrentRaceType != RaceType.Attract && lHuman.mHuman)
            {
                // Places from 8th on all show "8th".
                string[] laPlaces = { "1st", "2nd", "3rd", "4th", "5th", "6th", "7th", "8th" };
                if (mCurrentRaceType != RaceType.Formation)
                {
                    // Lap 0 shows "Lap 1/3", and a finished racer on lap 3 stays at "Lap 3/3".
                    DrawStringWithShadow(mRenderObjects.mFont, new Vector2(40, 40), "Lap " + Math.Min(lHuman.mCurrentLap + 1, V_NUM_LAPS) + "/" + V_NUM_LAPS, Color.White, 0.8f, false);
                    DrawStringWithShadow(mRenderObjects.mFont, new Vector2(mWindowWidth / 2, 60), laPlaces[Math.Min(lHuman.mRacePosition, laPlaces.Length - 1)], lHuman.mColor, 1.2f, true);

                    float lrProgressWidth = mWindowWidth - 80;
                    mSpriteBatch.Draw(mRenderObjects.mPixelTexture, new Rectangle(40, 100, (int)lrProgressWidth, 2), Color.Gray);
                    foreach (Player lPlayer in mPlayers.Where(isRacing))
                    {
                        // Progress is measured over all three laps and clamped, so markers stop at
                        // the bar's ends.
                        float lrProgress = MathHelper.Clamp(lPlayer.mPosition.X / (V_NUM_LAPS * getLevelWidth()), 0, 1);
                        mSpriteBatch.Draw(mRenderObjects.mProgressBarMarker, new Vector2(40 + lrProgress * lrProgressWidth, 101), null, lPlayer.mColor, 0,
                                          new Vector2(mRenderObjects.mProgressBarMarker.Width / 2, mRenderObjects.mProgressBarMarker.Height / 2), 0.75f, SpriteEffects.None, 0);
                    }
                }
                // mGameTimer is in seconds, and the format call takes milliseconds.
                DrawStringWithShadowJustifyRight(mRenderObjects.mFont, new Vector2(mWindowWidth - 40, 40), mHighscoreTable.getOSDTimeString(mGameTimer * 1000), Color.White, 0.8f);
                // The bar grows up to 300 px at full speed.
                mSpriteBatch.Draw(mRenderObjects.mSpeedBar, new Rectangle(40, mWindowHeight - 50, (int)(300 * lHuman.getMaxSpeedFraction()), 12), lHuman.mColor);
            }
            mSpriteBatch.End();
        }
    }
}
