using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Mappy_Map2D;
using System.Threading;

namespace RaldeRex
{
    /// <summary>
    /// Holds every font, shader, texture, sound and track the game uses. LoadSequence fills them
    /// all on a background thread, so all fields are null or empty until LoadContentComplete is
    /// called.
    /// </summary>
    public class RenderObjects
    {
        #region fonts
        // Fonts
        public SpriteFont mFont;
        public SpriteFont mFixedWidthFont;
        #endregion

        #region effects
        // Shaders
        public Effect mEffectRipple;
        public Effect mBlurShader;
        public Effect mBloomShader;
        public Effect mTrippyShader;
        public Effect mGaussianBlurShader;

        // Flashy bar
        public Texture2D mSpeedBar;
        #endregion

        #region textures
        //Gradients
        public Texture2D mPixelTexture;
        public Texture2D mLeaderboardArrowTexture;

        // Texture - xbox button UI
        public Texture2D mXboxAButtonTexture;
        public Texture2D mXboxYButtonTexture;
        public Texture2D mXboxBButtonTexture;
        public Texture2D mXboxLeftBumperTexture;
        public Texture2D mXboxRightBumperTexture;

        public Texture2D mSmallGlow;
        public Texture2D mLogoTexture;
        public Texture2D mProgressBarMarker;

        public Texture2D mBackground1;
        public Texture2D mBackground2;
        public Texture2D mBackground3;
        public Texture2D mBackground4;
        public Texture2D mBackground5;
        public Texture2D mBackground6;
        public Texture2D mBackground7;
        public Texture2D mTileset;
        public Texture2D mThanksScreen;

        public Texture2D mHint1;
        public Texture2D mHint2;
        public Texture2D mHint3;
        public Texture2D mHint4;
        public Texture2D mHint5;
        public Texture2D mHint6;

        public Texture2D mCredits1;
        public Texture2D mCredits2;
        public Texture2D mCredits3;
        public Texture2D mCredits4;
        public Texture2D mCredits5;
        public Texture2D mCredits6;

        public Texture2D mLevelLocked;
        public Texture2D mLevelUnattempted;
        public Texture2D mLevelBronze;
        public Texture2D mLevelSilver;
        public Texture2D mLevelGold;
        #endregion

        #region music
        public Song mMusic;

        public Thread mLoadingThread;
        #endregion

        #region lists of levels
        public List<Map2D> mTournament1;
        public List<Map2D> mTournament2;
        public List<Map2D> mTournament3;
        public List<Map2D> mTournament4;
        public List<string> mTrackNames;
        public List<string> mTournamentNames;

        public Map2D mFormationModeMap; // used when in formation mode
        #endregion

        #region game sound effects

        Game1 mGame;

        #region actual sound effects
        public SFXInstance mSFXKick;
        public SFXInstance mSFXBass1;
        public SFXInstance mSFXBass2;

        public SFXInstance[] mBackingSynth;

        public SFXInstance[,] mSFXPlayerNote;
        public SFXInstance[,] mSFXPlayerCrashing;
        public SFXInstance[,] mSFXPlayerDown;
        public SFXInstance[,] mSFXPlayerUp;
        public SFXInstance[,] mSFXPlayerSpeeding;
        public SFXInstance mSelectPressed;
        public SFXInstance mBackPressed;

        public SFXInstance m150BPMLoop;
        public SFXInstance mPositionalDrums1st;
        public SFXInstance mPositionalDrums2nd;
        public SFXInstance mPositionalDrums3rd;

        public SFXInstance mWin1;
        public SFXInstance mWin2;
        public SFXInstance mWin3;
        public SFXInstance mWin4;

        public SFXInstance mFill2Good;
        public SFXInstance mFill2Med;
        public SFXInstance mFill2Bad;
        public SFXInstance mFill4Good;
        public SFXInstance mFill4Med;
        public SFXInstance mFill4Bad;
        public SFXInstance mFill8Good;
        public SFXInstance mFill8Med;
        public SFXInstance mFill8Bad;

        public SFXInstance[] mAmen;
        public SFXInstance mSnare;
        public SFXInstance mHiHatOpen;
        public SFXInstance mHiHatClosed;
        public SFXInstance mCrash;

        public SFXInstance mRetroKick;
        public SFXInstance mRetroSnare;

        public SFXInstance mHouseLoop1a;
        public SFXInstance mHouseLoop1b;
        public SFXInstance mHouseLoop1c;
        public SFXInstance mHouseLoop2a;
        public SFXInstance mHouseLoop2b;
        public SFXInstance mHouseLoop2aString;
        public SFXInstance mHouseLoop2bString;
        public SFXInstance mHouseLoop3a;
        public SFXInstance mHouseLoop3b;
        public SFXInstance mHouseLoop3c;
        public SFXInstance mHouseLoop3aCrash;

        public SFXInstance mHouseClap;
        public SoundEffect mHouseBoost;

        public SFXInstance mSFXCountOne;
        public SFXInstance mSFXCountTwo;
        public SFXInstance mSFXCountThree;
        public SFXInstance mSFXCountGo;

        public SFXInstance mSFXBitStream;
        public SoundEffect mSFXMenuLoop;

        public SFXInstance mSFXAreYouStillThere;
        public SFXInstance mSFXBeginTourney;
        public SFXInstance mSFXBeginSingleRace;
        public SFXInstance mSFXCredits;
        public SFXInstance mSFXBeginFreeStyle;
        public SFXInstance mSFXBeginSwarm;
        public SFXInstance mSFXTutorial;
        public SFXInstance mSFXGoodbye;
        public SFXInstance mSFXPurchase;
        public SFXInstance mSFXThankYou;
        public SFXInstance mSFXLeaderBoards;
        #endregion

        ContentManager mContentManager;

        #region sfx groups
        public SFXVariety mMenuSelectVariety;
        #endregion

        public bool mbMusicLoaded;
        #endregion

        /// <summary>
        /// The lists are created here, empty, so LoadLevels can append to them. Until the loader
        /// finishes they stay empty and every asset field stays null.
        /// </summary>
        public RenderObjects(Game1 lGame)
        {
            mGame = lGame;

            mTournament1 = new List<Map2D>();
            mTournament2 = new List<Map2D>();
            mTournament3 = new List<Map2D>();
            mTournament4 = new List<Map2D>();

            mTrackNames = new List<string>();
            mTournamentNames = new List<string>();
        }

        public void Preload()
        {
            // Loaded on the calling thread ahead of StartLoad, so this texture can be drawn while
            // the rest is still loading.
            mSmallGlow = mGame.Content.Load<Texture2D>("Effects//SmallGlow");
        }

        public void StartLoad()
        {
            Console.Out.WriteLine("Starting load thread");
            // The field is set before Start because LoadSequence reads mLoadingThread as soon as
            // it runs.
            mLoadingThread = new Thread(LoadSequence);
            mLoadingThread.Priority = ThreadPriority.Normal;
            // exiting? a background thread ends with the program if it's still alive
            mLoadingThread.IsBackground = true;
            mLoadingThread.Start();
        }

        /// <summary>
        /// Carries the tick count and the timer between the timer callback calls of one loading
        /// run.
        /// </summary>
        class ThreadTimer
        {
            public int counter;
            public System.Threading.Timer tmr;
        }
        void LoadThreadTick(object state)
        {
            ThreadTimer tmr = (ThreadTimer)state;
            // Each tick adds one, so counter * 100 is the elapsed time in ms. For example, 37
            // ticks are logged as 3700ms.
            tmr.counter++;
            Console.Out.WriteLine("Loading thread has taken " + (tmr.counter * 100).ToString() + "ms");
        }

        /// <summary>
        /// perform all the loading in a continuous sequence to give
        /// the art director freedom recombine as he pleases! :D
        /// </summary>
        public void LoadSequence()
        {
            // Runs on the loader thread itself, so mLoadingThread must already be assigned before
            // Start in StartLoad. The affinity call is the Xbox 360 Compact Framework way of
            // pinning this thread to one hardware thread.
#if XBOX
            mLoadingThread.SetProcessorAffinity(5);
#endif

            ThreadTimer tmr1 = new ThreadTimer();
            System.Threading.TimerCallback callback1 = new System.Threading.TimerCallback(LoadThreadTick);
            // Fires every 100 ms on a thread-pool thread, starting 100 ms after creation, and
            // passes tmr1 as state. The log is therefore a rough elapsed time rounded to 100 ms
            // steps.
            System.Threading.Timer timer1 = new System.Threading.Timer(callback1, tmr1, 100, 100);
            tmr1.tmr = timer1;

            LoadTextures();
            LoadEffects();
            LoadFonts();
            LoadMusic();
            LoadLevels();

            // Called only after every group has loaded, so the game may read any field of this
            // class once it gets this call. Anything added to the loading must go above this line.
            // Note that this call runs on the loader thread, not the game thread.
            mGame.LoadContentComplete();

            // The tick timer runs until here, so the logged time also includes whatever
            // LoadContentComplete does.
            timer1.Dispose();
            tmr1.tmr.Dispose();
        }

        public void LoadEffects()
        {
            Console.Out.WriteLine("Loading effects");
            mEffectRipple = mGame.Content.Load<Effect>("Effects//RippleShader");
            mBlurShader = mGame.Content.Load<Effect>("Effects//BlurShader");
            mBloomShader = mGame.Content.Load<Effect>("Effects//BloomShader");
            mTrippyShader = mGame.Content.Load<Effect>("Effects//TrippyShader");
            mGaussianBlurShader = mGame.Content.Load<Effect>("Effects//GaussianBlur");
        }

        public void LoadTextures()
        {
            // Textures load first. Fonts come later in LoadSequence, so nothing may draw text from
            // the loaded fonts until loading is complete.
            Console.Out.WriteLine("Loading textures");

            mXboxYButtonTexture = mGame.Content.Load<Texture2D>("Icons//xboxControllerButtonY");
            mXboxAButtonTexture = mGame.Content.Load<Texture2D>("Icons//xboxControllerButtonA");
            mXboxBButtonTexture = mGame.Content.Load<Texture2D>("Icons//xboxControllerButtonB");
            mXboxLeftBumperTexture = mGame.Content.Load<Texture2D>("Icons//xboxControllerLeftShoulder");
            mXboxRightBumperTexture = mGame.Content.Load<Texture2D>("Icons//xboxControllerRightShoulder");
            mThanksScreen = mGame.Content.Load<Texture2D>("Effects/thanksscreen");

            mPixelTexture = mGame.Content.Load<Texture2D>("Effects//PixelTexture");
            mSpeedBar = mGame.Content.Load<Texture2D>("Effects//speedbar");

            mLeaderboardArrowTexture = mGame.Content.Load<Texture2D>("Effects/LeaderboardArrow");

            mLogoTexture = mGame.Content.Load<Texture2D>("Effects//Logo");
            mProgressBarMarker = mGame.Content.Load<Texture2D>("Icons//ProgressBarMarker");

            mBackground1 = mGame.Content.Load<Texture2D>("Effects//Background");
            mBackground2 = mGame.Content.Load<Texture2D>("Effects//Background2");
            mBackground3 = mGame.Content.Load<Texture2D>("Effects//Background3");
            mBackground4 = mGame.Content.Load<Texture2D>("Effects//Background4");
            mBackground5 = mGame.Content.Load<Texture2D>("Effects//Background5");
            mBackground6 = mGame.Content.Load<Texture2D>("Effects//Background6");
            mBackground7 = mGame.Content.Load<Texture2D>("Effects//Background7");
            mTileset = mGame.Content.Load<Texture2D>("Levels//Tileset2");

            mLevelUnattempted = mGame.Content.Load<Texture2D>("Icons//Level_0");
            mLevelBronze = mGame.Content.Load<Texture2D>("Icons//Level_1");
            mLevelSilver = mGame.Content.Load<Texture2D>("Icons//Level_2");
            mLevelGold = mGame.Content.Load<Texture2D>("Icons//Level_3");
            mLevelLocked = mGame.Content.Load<Texture2D>("Icons//Level_Locked");

            mHint1 = mGame.Content.Load<Texture2D>("Hints//Hint1");
            mHint2 = mGame.Content.Load<Texture2D>("Hints//Hint2");
            mHint3 = mGame.Content.Load<Texture2D>("Hints//Hint3");
            mHint4 = mGame.Content.Load<Texture2D>("Hints//Hint4");
            mHint5 = mGame.Content.Load<Texture2D>("Hints//Hint5");
            mHint6 = mGame.Content.Load<Texture2D>("Hints//Hint6");

            mCredits1 = mGame.Content.Load<Texture2D>("Credits//Credits1");
            mCredits2 = mGame.Content.Load<Texture2D>("Credits//Credits2");
            mCredits3 = mGame.Content.Load<Texture2D>("Credits//Credits3");
            mCredits4 = mGame.Content.Load<Texture2D>("Credits//Credits4");
            mCredits5 = mGame.Content.Load<Texture2D>("Credits//Credits5");
            mCredits6 = mGame.Content.Load<Texture2D>("Credits//Credits6");

        }

        public void LoadFonts()
        {
            Console.Out.WriteLine("Loading fonts");
            mFont = mGame.Content.Load<SpriteFont>("Fonts//gameFont");
            mFixedWidthFont = mGame.Content.Load<SpriteFont>("Fonts//fixedWidthFont");
        }

        public void LoadMusic()
        {
            // mSFXKick is the first sound assigned below, so a non-null value means a load has
            // already started or finished. In that case a second call does nothing and keeps the
            // existing instances.
            if (mSFXKick != null)
            {
                return;
            }

            Console.Out.WriteLine("Loading Audio...");

            mSFXKick = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//Kick Low Heavy"), 15);
            mSFXBass1 = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//Baseline_A3"), 15);
            mSFXBass2 = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//Baseline_G3"), 15);

            // The first index is the player (0..7). The second index is the variant: six notes, or
            // two for each movement sound.
            mSFXPlayerNote = new SFXInstance[8, 6];
            mSFXPlayerCrashing = new SFXInstance[8, 2];
            mSFXPlayerDown = new SFXInstance[8, 2];
            mSFXPlayerUp = new SFXInstance[8, 2];
            mSFXPlayerSpeeding = new SFXInstance[8, 2];

            mMenuSelectVariety = new SFXVariety();

            // Players are numbered 1 to 8 in the asset folders ("SFX//Player1" .. "SFX//Player8")
            // but stored at row i - 1. For example, player 3's second crash sound is
            // mSFXPlayerCrashing[2, 1].
            for (int i = 1; i <= 8; i++)
            {
                Console.Out.WriteLine("Player " + i.ToString());
                mSFXPlayerCrashing[i - 1, 0] = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//Player" + i.ToString() + "//Crashing1"), 4);
                mSFXPlayerCrashing[i - 1, 1] = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//Player" + i.ToString() + "//Crashing2"), 4);

                mSFXPlayerDown[i - 1, 0] = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//Player" + i.ToString() + "//movedown1"), 4);
                mSFXPlayerDown[i - 1, 1] = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//Player" + i.ToString() + "//movedown2"), 4);

                mSFXPlayerUp[i - 1, 0] = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//Player" + i.ToString() + "//Moveup1"), 4);
                mSFXPlayerUp[i - 1, 1] = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//Player" + i.ToString() + "//moveup2"), 4);

                mSFXPlayerSpeeding[i - 1, 0] = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//Player" + i.ToString() + "//speeding1"), 4);
                mSFXPlayerSpeeding[i - 1, 1] = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//Player" + i.ToString() + "//speeding2"), 4);

                // Six note sounds per player, files "1" to "6", stored at column j - 1.
                for (int j = 1; j <= 6; j++)
                {
                    mSFXPlayerNote[i - 1, j - 1] = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//Player" + i.ToString() + "//" + j.ToString()), 15);
                    // Every player note goes into the menu variety, so it ends up holding 8 * 6 =
                    // 48 sounds in player-then-note order.
                    mMenuSelectVariety.addSFX(mSFXPlayerNote[i - 1, j - 1]);
                }
            }

            m150BPMLoop = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//150 bpm loop"), 15);

            mSnare = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//Snare"), 15);
            mHiHatOpen = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//HiHatOpen"), 15);
            mHiHatClosed = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//HiHatClosed"), 15);
            mCrash = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//Crash"), 15);

            mRetroKick = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//c64_kick2"), 15);
            mRetroSnare = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//c64_snare"), 15);

            // Four amen pieces, amen1..amen4 at indices 0..3.
            mAmen = new SFXInstance[4];
            mAmen[0] = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//amen1"), 1);
            mAmen[1] = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//amen2"), 1);
            mAmen[2] = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//amen3"), 1);
            mAmen[3] = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//amen4"), 1);

            mHouseLoop1a = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//house//loop1a"), 4);
            mHouseLoop1b = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//house//loop1b"), 4);
            mHouseLoop1c = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//house//loop1c"), 4);

            mHouseLoop2a = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//house//loop2a"), 4);
            mHouseLoop2b = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//house//loop2b"), 4);
            mHouseLoop2aString = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//house//loop2astring"), 4);
            mHouseLoop2bString = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//house//loop2bstring"), 4);

            mHouseLoop3a = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//house//loop3a"), 4);
            mHouseLoop3b = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//house//loop3b"), 4);
            mHouseLoop3c = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//house//loop3c"), 4);
            mHouseLoop3aCrash = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//house//loop3acrash"), 4);

            mBackingSynth = new SFXInstance[32];
            // Loads 32 backing synth parts into indices 0..31.
            for (int i = 1; i < 33; i++)
            {
                string file;

                // File names are zero-padded to two digits. For example, i = 7 loads
                // "backgroundsynth-07" and i = 12 loads "backgroundsynth-12".
                if (i < 10)
                {
                    file = "Music//backing//backgroundsynth-0" + i.ToString();
                }
                else
                {
                    file = "Music//backing//backgroundsynth-" + i.ToString();
                }

                // Each backing part is created with 2 as its second argument. The player sounds
                // above use 4 and the notes use 15.
                mBackingSynth[i - 1] = new SFXInstance(mGame.Content.Load<SoundEffect>(file), 2);
            }

            mHouseClap = new SFXInstance(mGame.Content.Load<SoundEffect>("Music//house//clap"), 4);
            // Kept as a plain SoundEffect rather than wrapped in an SFXInstance, unlike the sounds
            // around it.
            mHouseBoost = mGame.Content.Load<SoundEffect>("Music//house//boost");

            mSFXCountOne = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//One"), 1);
            mSFXCountTwo = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//Two"), 1);
            mSFXCountThree = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//Three"), 1);
            mSFXCountGo = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//Go"), 1);
            mSFXBitStream = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//BitStream"), 1);
            mSelectPressed = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//enterselection"), 1);
            mBackPressed = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//browseselection"), 1);
            // Also a plain SoundEffect, like mHouseBoost.
            mSFXMenuLoop = mGame.Content.Load<SoundEffect>("SFX//introsound");

            mSFXAreYouStillThere = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//VFX//areyoustillthere"), 1);
            mSFXBeginTourney = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//VFX//tournament"), 1);
            mSFXBeginSingleRace = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//VFX//singlerace"), 1);
            mSFXCredits = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//VFX//credits"), 1);
            mSFXBeginFreeStyle = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//VFX//FreeStyle"), 1);
            mSFXBeginSwarm = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//VFX//swarmmode"), 1);
            mSFXTutorial = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//VFX//tutorial"), 1);
            mSFXGoodbye = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//VFX//goodbye"), 1);
            mSFXPurchase = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//VFX//purchasegame"), 1);
            mSFXThankYou = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//VFX//thankyou"), 1);
            mSFXLeaderBoards = new SFXInstance(mGame.Content.Load<SoundEffect>("SFX//VFX//leaderboards"), 1);

            mWin1 = new SFXInstance(mGame.Content.Load<SoundEffect>("music//endings//endverygood"), 1);
            mWin2 = new SFXInstance(mGame.Content.Load<SoundEffect>("music//endings//endgood"), 1);
            mWin3 = new SFXInstance(mGame.Content.Load<SoundEffect>("music//endings//endbad"), 1);
            mWin4 = new SFXInstance(mGame.Content.Load<SoundEffect>("music//endings//endverybad"), 1);

            mFill2Good = new SFXInstance(mGame.Content.Load<SoundEffect>("music//fills//fill_2_3"), 1);
            mFill2Med = new SFXInstance(mGame.Content.Load<SoundEffect>("music//fills//fill_2_2"), 1);
            mFill2Bad = new SFXInstance(mGame.Content.Load<SoundEffect>("music//fills//fill_2_1"), 1);
            mFill4Good = new SFXInstance(mGame.Content.Load<SoundEffect>("music//fills//fill_4_3"), 1);
            mFill4Med = new SFXInstance(mGame.Content.Load<SoundEffect>("music//fills//fill_4_2"), 1);
            mFill4Bad = new SFXInstance(mGame.Content.Load<SoundEffect>("music//fills//fill_4_1"), 1);
            mFill8Good = new SFXInstance(mGame.Content.Load<SoundEffect>("music//fills//fill_8_3"), 1);
            mFill8Med = new SFXInstance(mGame.Content.Load<SoundEffect>("music//fills//fill_8_2"), 1);
            mFill8Bad = new SFXInstance(mGame.Content.Load<SoundEffect>("music//fills//fill_8_1"), 1);

            mPositionalDrums1st = new SFXInstance(mGame.Content.Load<SoundEffect>("music//posdrums//extradrums_1stplace"), 4);
            mPositionalDrums2nd = new SFXInstance(mGame.Content.Load<SoundEffect>("music//posdrums//extradrums_2ndplace"), 4);
            mPositionalDrums3rd = new SFXInstance(mGame.Content.Load<SoundEffect>("music//posdrums//extradrums_3rdplace"), 4);

            // Set last, so true means every sound field above has been assigned. Code that checks
            // this flag can rely on all the audio being ready.
            mbMusicLoaded = true;
        }

        /// <summary>
        /// Each call appends to the lists, so the lists are filled exactly once only when this runs
        /// once.
        /// </summary>
        public void LoadLevels()
        {
            // The index here matches the list number: 0 for mTournament1 through 3 for
            // mTournament4.
            mTournamentNames.Add("Cyber Thrash");
            mTournamentNames.Add("Techno War");
            mTournamentNames.Add("Gothic Closure");
            mTournamentNames.Add("J-Flow");

            #region Load Tournament 1 - Only Speed
            // Only Speed
            mTournament1.Add(mGame.Content.Load<Map2D>("Levels/Track1_1/Basic Flow"));
            mTournament1.Add(mGame.Content.Load<Map2D>("Levels/Track2_4/Another Brick"));
            mTournament1.Add(mGame.Content.Load<Map2D>("Levels/Track1_3/Up The Tempo"));
            mTournament1.Add(mGame.Content.Load<Map2D>("Levels/Track1_4/Split Dilemna"));

            // mTrackNames is one flat list filled in tournament order, four names per tournament,
            // in the same order as the maps are added. Track k of tournament t is therefore at
            // index (t - 1) * 4 + (k - 1). For example, tournament 3, track 2 is index 9, "Over
            // and Over". Keep the Add calls for maps and names in step.
            mTrackNames.Add("Basic Flow");
            mTrackNames.Add("Another Brick");
            mTrackNames.Add("Up the Tempo");
            mTrackNames.Add("Split Dilemma");
            #endregion

            #region Load Tournament 2 - Only Rise/Fall
            // Only Rise/Fall
            mTournament2.Add(mGame.Content.Load<Map2D>("Levels/Track2_1/Together At Last"));
            mTournament2.Add(mGame.Content.Load<Map2D>("Levels/Track2_2/Lucy In The Sky"));
            mTournament2.Add(mGame.Content.Load<Map2D>("Levels/Track2_3/Well Rounded"));
            mTournament2.Add(mGame.Content.Load<Map2D>("Levels/Track1_2/North And Sound"));

            mTrackNames.Add("Together at Last");
            mTrackNames.Add("Lucy in the Sky");
            mTrackNames.Add("Well Rounded");
            mTrackNames.Add("North and Sound");
            #endregion

            #region Load Tournament 3 - Speed + Rise/Fall
            // Speed + Rise/Fall
            mTournament3.Add(mGame.Content.Load<Map2D>("Levels/Track3_1/Purple Pixel Eater"));
            mTournament3.Add(mGame.Content.Load<Map2D>("Levels/Track3_2/Over and Over"));
            mTournament3.Add(mGame.Content.Load<Map2D>("Levels/Track3_3/Higher States"));
            mTournament3.Add(mGame.Content.Load<Map2D>("Levels/Track3_4/Vector To Heaven"));

            mTrackNames.Add("Purple Pixel Eater");
            mTrackNames.Add("Over and Over");
            mTrackNames.Add("Higher States");
            mTrackNames.Add("Vector to Heaven");
            #endregion

            #region Load Tournament 4 - Speed / Rise / Fall / Switch + Randomise
            mTournament4.Add(mGame.Content.Load<Map2D>("Levels/Track4_1/Chevron Alert"));
            mTournament4.Add(mGame.Content.Load<Map2D>("Levels/Track4_2/Lady In Neon"));
            mTournament4.Add(mGame.Content.Load<Map2D>("Levels/Track4_3/Smoke In The Pixels"));
            mTournament4.Add(mGame.Content.Load<Map2D>("Levels/Track4_4/Gaussian Rhapsody"));

            mTrackNames.Add("Chevron Alert");
            mTrackNames.Add("Lady in Neon");
            mTrackNames.Add("Smoke in the Pixels");
            mTrackNames.Add("Guassian Rhapsody");
            #endregion

            // Loaded after the tournaments and kept apart from them, so it is not part of any
            // tournament list or of mTrackNames.
            mFormationModeMap = mGame.Content.Load<Map2D>("Levels/Formation_Mode/Blank_Level");
        }
    }
}
