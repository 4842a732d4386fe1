/*
 * A state machine on gameState runs the whole game. Each frame, Update first turns new key and
 * button presses into menu inputs for the screen that takes them, then updates only the screen or
 * level the state selects, and Draw renders in the same way. The public flow methods (GoToIntro,
 * BackToMenu, LoadGame, StartGame, NextLevel, GameOver, StopGame) move between states. A level is
 * read from a text file by ReadLevelFile, built by BuildLevel, run through UpdateLevel and
 * UpdateTimers, and torn down by EndLevelObjects. Level assets come from Content, while fonts and
 * button textures come from persistentContent. High scores are kept as XML at HighscoreFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GemChase
{
    /// <summary>
    /// The game: owns the screens, the level and its objects, polls the input, and drives Update
    /// and Draw by the current GameState.
    /// </summary>
    public class GemChaseGame : Game
    {
        /// <summary>
        /// Keyboard keys of the menu inputs, in MenuInput order: arrows, Space (A), Y, Backspace
        /// (B), Escape (Back) and Enter (Start).
        /// </summary>
        static readonly Keys[] MenuKeys = { Keys.Up, Keys.Down, Keys.Left, Keys.Right, Keys.Space, Keys.Y, Keys.Back, Keys.Escape, Keys.Enter };
        /// <summary>
        /// Pad buttons in the same MenuInput order as MenuKeys, so index i means the same input for
        /// both.
        /// </summary>
        static readonly Buttons[] MenuButtons = { Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight, Buttons.A, Buttons.Y, Buttons.B, Buttons.Back, Buttons.Start };
        /// <summary>
        /// Only the first four inputs have a stick direction, which lets the left stick work like
        /// the d-pad in menus.
        /// </summary>
        static readonly Buttons[] StickButtons = { Buttons.LeftThumbstickUp, Buttons.LeftThumbstickDown, Buttons.LeftThumbstickLeft, Buttons.LeftThumbstickRight };
        /// <summary>
        /// The high score table keeps this many rows.
        /// </summary>
        const int HIGHSCORE_ENTRIES = 10;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Selects which screen Update, HandleMenuInput and Draw serve.
        /// </summary>
        internal GameState gameState;
        /// <summary>
        /// Never unloaded: the fonts and textures the screens keep after they unload Content.
        /// </summary>
        ContentManager persistentContent;
        SpriteFont menuFont, smallFont, instructionsFont, largeFont;
        /// <summary>
        /// The input states saved at the end of the input pass. Update compares against them to
        /// detect presses, and HandleGameInput reads them later in the same frame as the current
        /// input.
        /// </summary>
        KeyboardState lastKeys;
        GamePadState[] lastPads = new GamePadState[4];

        FenvilinLogoScreen logoScreen;
        IntroScreen introScreen;
        internal LoadingScreen loadingScreen;
        internal PauseScreen pauseScreen;
        internal LevelReviewScreen levelReviewScreen;
        internal InstructionsScreen instructionsScreen;
        internal OutroScreen outroScreen;
        internal ScoreParticleManager scoreParticles;
        /// <summary>
        /// Active shock waves. UpdateLevel removes them once inactive, and DrawLevel applies them
        /// in list order.
        /// </summary>
        internal List<ShockEffekt> shocks = new List<ShockEffekt>();
        /// <summary>
        /// Digits are appended as the countdown runs and are cleared only by StartGame and
        /// EndLevelObjects.
        /// </summary>
        List<CountdownDigit> countdown = new List<CountdownDigit>();
        /// <summary>
        /// Set by LoadGame and consumed in Update, so BuildLevel runs exactly once for each load.
        /// </summary>
        bool levelPending;
        int instructionsPage;
        /// <summary>
        /// stationTotal is the StationStatus value that counts as 100%. The two spawn timers count
        /// down in milliseconds.
        /// </summary>
        float stationTotal, asteroidTimer, meteorSpawnTimer;
        Dictionary<string, Texture2D> guiTextures;
        List<SoundEffect> speech;
        Effect simpleEffect, normalMapEffect, planetEffect, shockEffect;
        /// <summary>
        /// Two targets so each shock pass can read one while writing the other.
        /// </summary>
        RenderTarget2D sceneTarget, shockTarget;

        /// <summary>
        /// Distance of the camera from the ship along +Z.
        /// </summary>
        const float CAMERA_DISTANCE = 25;
        /// <summary>
        /// How far behind the station's plane a mothership is placed.
        /// </summary>
        const float MOTHERSHIP_DEPTH = 200;
        /// <summary>
        /// Milliseconds between the last needed gem and the level review.
        /// </summary>
        const float LEVEL_COMPLETE_DELAY = 3000;
        /// <summary>
        /// A meteor shower starts on average once in this many ms of play.
        /// </summary>
        const int METEOR_CHANCE = 90000;
        /// <summary>
        /// The map codes of the station pieces, in StationTileType order.
        /// </summary>
        static readonly MapTiles[] StationPieces = { MapTiles.Simple, MapTiles.Cylinder, MapTiles.LandingZone, MapTiles.SolarWings, MapTiles.Platform7Width,
            MapTiles.Tower2, MapTiles.BigRing, MapTiles.CylinderWithObjectInMiddle, MapTiles.RotatingObject, MapTiles.Capsule5Long, MapTiles.Rotor3Long,
            MapTiles.Capsule7, MapTiles.GateWithBolt, MapTiles.GateBolt, MapTiles.Lift };
        /// <summary>
        /// The turret rotations StationTurret accepts, for quarter turns -1 to 2.
        /// </summary>
        static readonly float[] TurretRotations = { -MathHelper.PiOver2, 0, MathHelper.PiOver2, MathHelper.Pi };
        /// <summary>
        /// Each key loads "Models/" plus the key into m_Models.
        /// </summary>
        static readonly string[] ModelKeys = { "debris1", "debris2", "debris3", "fighterwing", "fightercorpse", "fighterwings", "meteor", "asteroid1", "asteroid2", "asteroid3",
            "gem1", "gem2", "gem3", "gem4", "gem5", "gem6", "bomb", "tube", "50", "100", "ufo" };
        /// <summary>
        /// Each key loads a colour map and a normal map named with the key plus "nm"; both must
        /// exist.
        /// </summary>
        static readonly string[] MapKeys = { "stationtile", "fightertex", "meteor", "asteroidtex", "bomb", "firstaid", "tube", "ship", "gem", "mine", "mothership", "universe" };

        public Random random = new Random();
        public float SoundVolume = 1.0f;
        public float MusicVolume = 0.8f;
        /// <summary>
        /// The pad that pressed Start on the title page. HandleGameInput steers with this pad.
        /// </summary>
        public PlayerIndex playerindex = PlayerIndex.One;
        public bool StartPressed;

        public Texture2D blankTexture, m_PressStart, m_PressA;
        public Texture2D LaserTex, EnemyLaserTex, ZapTex, m_Alien;
        public SpriteFont scoreFont;
        /// <summary>
        /// These three dictionaries are cleared and refilled for every level by LoadLevelAssets.
        /// </summary>
        public Dictionary<string, Model> m_Models = new Dictionary<string, Model>();
        public Dictionary<string, Texture2D> m_ColorMaps = new Dictionary<string, Texture2D>();
        public Dictionary<string, Texture2D> m_NormalMaps = new Dictionary<string, Texture2D>();
        public List<SoundEffect> SoundEffects = new List<SoundEffect>();

        public Player player;
        public GameObjectManager ObjectManager;
        public Camera cam;
        public ParticleSystem Particles;
        public GUI GameGUI;
        internal Titlescreen titlescreen;

        /// <summary>
        /// First of the player's four collision lines and of its six bonus lines in the speech list.
        /// </summary>
        public int COLLISIONSOUND = 30;
        public int BONUSSPEECH = 2;

        /// <summary>
        /// A 1-based index into LevelCodes.
        /// </summary>
        public int ActLevel = 1;
        /// <summary>
        /// Carries the score between levels: NextLevel stores the player's score here and
        /// BuildLevel gives it to the new player; a game started from the menu zeroes it.
        /// </summary>
        public HighscoreEntry ActScore;
        public List<HighscoreEntry> Highscores = new List<HighscoreEntry>();
        /// <summary>
        /// Where the high score table is kept; a test may point it elsewhere. The user's data
        /// folder is taken even while it doesn't exist yet (saving creates it); otherwise the path
        /// would be empty and the table would land in the working folder.
        /// </summary>
        public string HighscoreFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "GemChase", "highscores.xml");
        public string[] LevelCodes = new string[0];
        /// <summary>
        /// Both arrays are indexed by gem type minus one.
        /// </summary>
        public int[] CollectedGems = new int[6];
        public int[] NeededGems = new int[6];
        public int GemsSpawned;
        public bool MasterGemSpawned { get; set; }
        public float StationStatus;
        public int StationPercentStatus = 100;
        /// <summary>
        /// Indexed [row, column], the same 60×60 limit that BuildLevel reads from the map.
        /// </summary>
        public byte[,] Magnets = new byte[60, 60];
        /// <summary>
        /// Seconds left, taken from the level's time setting.
        /// </summary>
        public float TimeCountdown;
        /// <summary>
        /// All four timers are in milliseconds, and 0 means not running.
        /// </summary>
        public float GoTimer, LevelCompleteTimer, MeteorTimer, SelfDestructionTimer;
        public bool bBonusLevel, GameIsActive, GameIsGameOver, GameIsLevelComplete, FuelDestructionSet;
        public bool GameIsPaused { get; set; }

        public GemChaseGame()
        {
            // The device manager is created before the content managers because their Device
            // property looks it up in Services.
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content = new GameContentManager(Services, "Content");
            // A second manager on the same root, so unloading Content leaves these assets alive.
            // An asset loaded through both managers exists twice.
            persistentContent = new GameContentManager(Services, "Content");
            ActScore.Name = "";
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            blankTexture = new Texture2D(GraphicsDevice, 1, 1);
            blankTexture.SetData(new[] { Color.White });
            m_PressStart = persistentContent.Load<Texture2D>("Textures/Buttons/start");
            m_PressA = persistentContent.Load<Texture2D>("Textures/Buttons/a");
            menuFont = persistentContent.Load<SpriteFont>("Fonts/Menu");
            smallFont = persistentContent.Load<SpriteFont>("Fonts/Small");
            instructionsFont = persistentContent.Load<SpriteFont>("Fonts/Instructions");
            largeFont = persistentContent.Load<SpriteFont>("Fonts/Large");
            scoreFont = smallFont;
            // The scene target has a depth buffer because the 3D scene draws into it. The shock
            // target only receives sprite passes and needs none.
            sceneTarget = new RenderTarget2D(GraphicsDevice, 1280, 720, false, SurfaceFormat.Color, DepthFormat.Depth24);
            shockTarget = new RenderTarget2D(GraphicsDevice, 1280, 720, false, SurfaceFormat.Color, DepthFormat.None);

            // Level i's code is LevelCodes[i]; entry 0 stands for no level.
            List<string> codes = new List<string> { "" };
            // Counts level files from level1.txt upward and stops at the first one missing: with
            // files 1 to 5 LevelCodes has 6 entries. Each file needs a code line.
            while (File.Exists(Path.Combine(AppContext.BaseDirectory, Content.RootDirectory, "Levels", "level" + codes.Count + ".txt")))
            {
                Dictionary<string, string[]> settings = new Dictionary<string, string[]>();
                // Only the settings are kept. A map line still reads the file it names.
                ReadLevelFile("level" + codes.Count, settings, new Dictionary<Point, int[]>(), new List<string>());
                codes.Add(settings["code"][0]);
            }
            LevelCodes = codes.ToArray();

            // The first logo screen; GoToAlleLixLogo creates the second with 2.
            logoScreen = new FenvilinLogoScreen(Content, this, 1);
            gameState = GameState.gsFenvilinLogo;
        }

        /// <summary>
        /// The keyboard as the game reads it each frame.
        /// </summary>
        protected virtual KeyboardState ReadKeyboard()
        {
            return Keyboard.GetState();
        }

        /// <summary>
        /// Overridable like ReadKeyboard.
        /// </summary>
        protected virtual GamePadState ReadGamePad(PlayerIndex index)
        {
            return GamePad.GetState(index);
        }

        /// <summary>
        /// Input 1 (Down) counts the d-pad or the left stick pushed down. Inputs 4 to 8 have no
        /// stick direction, so only the button counts for them.
        /// </summary>
        static bool IsPadDown(GamePadState pad, int input)
        {
            return pad.IsButtonDown(MenuButtons[input]) || (input < StickButtons.Length && pad.IsButtonDown(StickButtons[input]));
        }

        protected override void Update(GameTime gameTime)
        {
            KeyboardState keys = ReadKeyboard();
            // All four pads are read every frame, so any pad can press Start.
            GamePadState[] pads = new GamePadState[4];
            for (int p = 0; p < 4; p++)
                pads[p] = ReadGamePad((PlayerIndex)p);
            // Menu inputs go out on the press, not while held, since the menus have no repeat limit.
            for (int i = 0; i < MenuKeys.Length; i++)
            {
                // Keyboard presses are always reported as player one.
                if (keys.IsKeyDown(MenuKeys[i]) && !lastKeys.IsKeyDown(MenuKeys[i]))
                    HandleMenuInput((MenuInput)i, PlayerIndex.One);
                for (int p = 0; p < 4; p++)
                    if (IsPadDown(pads[p], i) && !IsPadDown(lastPads[p], i))
                        HandleMenuInput((MenuInput)i, (PlayerIndex)p);
            }
            // Saved only after all the presses have been sent out, so each press is seen once.
            lastKeys = keys;
            lastPads = pads;

            switch (gameState)
            {
                case GameState.gsFenvilinLogo:
                case GameState.gsAlleLixLogo:
                    logoScreen.Update(gameTime);
                    break;
                case GameState.gsIntro:
                    introScreen.Update(gameTime);
                    break;
                case GameState.gsMenuWaitForStartButton:
                case GameState.gsMenu:
                    titlescreen.Update(gameTime);
                    break;
                case GameState.gsLoading:
                    loadingScreen.Update(gameTime);
                    // The level is built only once the loading screen's fade has stopped, so the
                    // screen is fully shown during the build.
                    if (levelPending && loadingScreen.FadeDir == 0)
                    {
                        levelPending = false;
                        BuildLevel();
                        loadingScreen.ShowPressA = true;
                    }
                    break;
                case GameState.gsGame:
                case GameState.gsLevelReview:
                case GameState.gsGameOver:
                    UpdateLevel(gameTime);
                    break;
                case GameState.gsOutro:
                    outroScreen.Update(gameTime);
                    break;
            }
            // Lets the base Game update its registered components.
            base.Update(gameTime);
        }

        /// <summary>
        /// Hands one menu input to the screen that takes it in the current state.
        /// </summary>
        internal void HandleMenuInput(MenuInput input, PlayerIndex index)
        {
            switch (gameState)
            {
                case GameState.gsIntro:
                    introScreen.HandleInput(input);
                    break;
                case GameState.gsMenuWaitForStartButton:
                    // Only Start leaves the press-start page; the hidden menu would take the rest.
                    if (input == MenuInput.miStart)
                    {
                        titlescreen.HandleInput(input);
                        StartPressed = true;
                        // The pad that pressed Start becomes the one that steers in game.
                        playerindex = index;
                        Gamer.SignedInGamers.SignIn(index);
                        gameState = GameState.gsMenu;
                    }
                    break;
                case GameState.gsMenu:
                    titlescreen.HandleInput(input);
                    break;
                case GameState.gsLoading:
                    loadingScreen.HandleInput(input);
                    break;
                case GameState.gsOutro:
                    outroScreen.HandleInput(input);
                    break;
                // In gsGameOver no menu input is handled.
                case GameState.gsGame:
                case GameState.gsLevelReview:
                    // The overlays take the input while they are up; otherwise Start or Back pauses.
                    if (levelReviewScreen.IsActive)
                        levelReviewScreen.HandleInput(input);
                    else if (pauseScreen.IsActive)
                        pauseScreen.HandleInput(input);
                    else if (instructionsScreen != null && instructionsScreen.IsActive)
                        instructionsScreen.HandleInput(input);
                    else if ((input == MenuInput.miStart || input == MenuInput.miBack) && !GameIsLevelComplete)
                    {
                        // Sounds are stopped before the pause menu opens, so nothing keeps playing
                        // behind it.
                        player.StopAllSounds();
                        pauseScreen.FadeIn();
                    }
                    break;
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            switch (gameState)
            {
                case GameState.gsFenvilinLogo:
                case GameState.gsAlleLixLogo:
                    logoScreen.Draw(spriteBatch);
                    break;
                case GameState.gsIntro:
                    // The intro and the outro are drawn on a black screen.
                    GraphicsDevice.Clear(Color.Black);
                    introScreen.Draw(spriteBatch);
                    break;
                case GameState.gsMenuWaitForStartButton:
                case GameState.gsMenu:
                    titlescreen.Draw(spriteBatch);
                    break;
                case GameState.gsLoading:
                    loadingScreen.Draw(gameTime, spriteBatch);
                    break;
                case GameState.gsGame:
                case GameState.gsLevelReview:
                case GameState.gsGameOver:
                    DrawLevel(gameTime);
                    break;
                case GameState.gsOutro:
                    GraphicsDevice.Clear(Color.Black);
                    outroScreen.Draw(spriteBatch);
                    break;
            }
            base.Draw(gameTime);
        }

        #region Screen flow
        public void GoToAlleLixLogo()
        {
            // The same screen class shows the second logo when given 2.
            logoScreen = new FenvilinLogoScreen(Content, this, 2);
            gameState = GameState.gsAlleLixLogo;
        }

        public void GoToIntro()
        {
            // Each visit creates its screen anew, so it starts from its initial state.
            introScreen = new IntroScreen(Content, this, menuFont);
            introScreen.FadeIn();
            gameState = GameState.gsIntro;
        }

        public void GoToPressStart()
        {
            titlescreen = new Titlescreen(Content, this, menuFont, smallFont);
            titlescreen.StartMusic();
            // Stays false until Start is pressed in HandleMenuInput.
            StartPressed = false;
            gameState = GameState.gsMenuWaitForStartButton;
        }

        /// <summary>
        /// Back to the title menu; with enterName the name entry for the new high score opens.
        /// </summary>
        public void BackToMenu(bool enterName)
        {
            titlescreen = new Titlescreen(Content, this, menuFont, smallFont);
            titlescreen.StartMusic();
            // Skips the press-start page: the pad is already known, so the state goes straight to
            // gsMenu.
            StartPressed = true;
            gameState = GameState.gsMenu;
            // The next Start Game begins at the first level, unless a code picks another.
            ActLevel = 1;
            // The name entry opens only when CheckHighScore accepted the score.
            if (enterName)
                titlescreen.enternamescreen.FadeIn();
        }
        #endregion

        #region High scores
        /// <summary>
        /// Fills ActScore from the player and says whether it enters the table.
        /// </summary>
        public bool CheckHighScore()
        {
            // The table is read again from disk, so the score is compared with what is saved. With
            // a full table whose lowest score is 1200, a score of 1200 stays out and 1201 enters;
            // with fewer than 10 rows any score enters, 0 included.
            ActScore.Score = player.Score;
            ActScore.Level = ActLevel;
            LoadHighscoresFromDisc();
            return Highscores.Count < HIGHSCORE_ENTRIES || ActScore.Score > Highscores[Highscores.Count - 1].Score;
        }

        /// <summary>
        /// Reads the table; a missing file is an empty table.
        /// </summary>
        public void LoadHighscoresFromDisc()
        {
            Highscores = new List<HighscoreEntry>();
            // The file's contents are sorted and trimmed to the table size as they are read.
            if (File.Exists(HighscoreFile))
                using (FileStream stream = File.OpenRead(HighscoreFile))
                    Highscores = (List<HighscoreEntry>)new XmlSerializer(typeof(List<HighscoreEntry>)).Deserialize(stream);
            SortHighscores();
        }

        public void SaveHighscoresToDisc()
        {
            SortHighscores();
            // GetFullPath turns a bare file name into a path in the working folder, because the
            // folder part of a bare name would be empty, which CreateDirectory rejects. An
            // existing folder is left as it is.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(HighscoreFile)));
            // File.Create overwrites the previous table.
            using (FileStream stream = File.Create(HighscoreFile))
                new XmlSerializer(typeof(List<HighscoreEntry>)).Serialize(stream, Highscores);
        }

        /// <summary>
        /// Best first, and no more rows than the table shows.
        /// </summary>
        void SortHighscores()
        {
            // Highest first. List.Sort is not stable, so rows with equal scores may change places.
            Highscores.Sort((x, y) => y.Score.CompareTo(x.Score));
            if (Highscores.Count > HIGHSCORE_ENTRIES)
                Highscores.RemoveRange(HIGHSCORE_ENTRIES, Highscores.Count - HIGHSCORE_ENTRIES);
        }
        #endregion

        #region Level
        /// <summary>
        /// Starts the loading screen; the level itself is built in Update once the screen has
        /// faded in, so the screen shows while the level loads.
        /// </summary>
        public void LoadGame()
        {
            // A game started from the title menu starts without the last game's score.
            if (gameState == GameState.gsMenu)
                ActScore.Score = 0;
            // A new loading screen is created for every load.
            loadingScreen = new LoadingScreen(Content, this);
            levelPending = true;
            gameState = GameState.gsLoading;
        }

        /// <summary>
        /// Reads a level file: "key values" settings lines, "at x y values" lines giving the map
        /// object at a cell its values, "map name" to take the grid and objects of another level
        /// file, and "grid" followed by the map rows of MapTiles characters.
        /// </summary>
        void ReadLevelFile(string name, Dictionary<string, string[]> settings, Dictionary<Point, int[]> values, List<string> rows)
        {
            // Once "grid" has been read, every following line is a map row, blank lines and "//"
            // lines included.
            bool grid = false;
            foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, Content.RootDirectory, "Levels", name + ".txt")))
            {
                if (grid)
                {
                    rows.Add(line);
                    continue;
                }
                // "at 12 5 1 3000 2" gives the cell at column 12, row 5 the values [1, 3000, 2]. A
                // "map" line reads the other file into the same values and rows, with that file's
                // settings thrown away, so "at" lines after it override its values. A repeated
                // setting keeps its last value.
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("//"))
                    continue;
                if (words[0] == "grid")
                    grid = true;
                else if (words[0] == "map")
                    ReadLevelFile(words[1], new Dictionary<string, string[]>(), values, rows);
                else if (words[0] == "at")
                    values[new Point(int.Parse(words[1]), int.Parse(words[2]))] = Array.ConvertAll(words[3..], int.Parse);
                else
                    settings[words[0]] = words[1..];
            }
        }

        /// <summary>
        /// Builds the level ActLevel from its file: settings, assets, the objects its map places,
        /// the player, and the level's particles, HUD and screens.
        /// </summary>
        internal void BuildLevel()
        {
            Dictionary<string, string[]> settings = new Dictionary<string, string[]>();
            Dictionary<Point, int[]> values = new Dictionary<Point, int[]>();
            List<string> rows = new List<string>();
            // Requires the gems, spawned, time, bonus and code settings. The page setting is
            // optional, and 0 means no tutorial page.
            ReadLevelFile("level" + ActLevel, settings, values, rows);

            StationStatus = 0;
            MasterGemSpawned = false;
            CollectedGems = new int[6];
            // GemTypesShort reads six entries, so the gems setting needs six counts.
            NeededGems = Array.ConvertAll(settings["gems"], int.Parse);
            GemsSpawned = int.Parse(settings["spawned"][0]);
            TimeCountdown = float.Parse(settings["time"][0]);
            bBonusLevel = settings["bonus"][0] == "1";
            instructionsPage = settings.ContainsKey("page") ? int.Parse(settings["page"][0]) : 0;
            Magnets = new byte[60, 60];
            // Every level timer is reset so nothing from the last level carries over.
            GoTimer = LevelCompleteTimer = MeteorTimer = SelfDestructionTimer = 0;
            GameIsGameOver = GameIsLevelComplete = FuelDestructionSet = false;
            shocks.Clear();

            // Assets are loaded before any object is built, because AddMapObject reads m_ColorMaps
            // and m_NormalMaps.
            LoadLevelAssets();
            cam = new Camera();
            ObjectManager = new GameObjectManager(this, GraphicsDevice, spriteBatch, simpleEffect, normalMapEffect, planetEffect);
            ObjectManager.AddObject(new Universe(ObjectManager, Content.Load<Model>("Models/Environment/Universe"), m_ColorMaps["universe"], new Vector3(30, -30, 0)));
            ObjectManager.AddObject(new Planet(ObjectManager, Content.Load<Model>("Models/Environment/Planet"), new Vector3(-150, 60, -400),
                Content.Load<Texture2D>("Textures/Planet/color"), Content.Load<Texture2D>("Textures/Planet/bump"),
                Content.Load<Texture2D>("Textures/Planet/clouds"), Content.Load<Texture2D>("Textures/Planet/atmosphere")));

            // Used when the map has no PlayerStart. When it has several, the last one in reading
            // order wins.
            Vector3 start = new Vector3(30, -30, 0);
            // Only the first 60 rows and columns are read, matching Magnets. Column x becomes x
            // and row y becomes -y, so row 0 is at the top.
            for (int y = 0; y < rows.Count && y < 60; y++)
                for (int x = 0; x < rows[y].Length && x < 60; x++)
                {
                    int[] v;
                    if (!values.TryGetValue(new Point(x, y), out v))
                        v = new int[0];
                    // The map character's code is cast straight to MapTiles. A character that
                    // matches no piece and no case in AddMapObject, such as a space, places
                    // nothing.
                    if ((MapTiles)rows[y][x] == MapTiles.PlayerStart)
                        start = new Vector3(x, -y, 0);
                    else
                        AddMapObject((MapTiles)rows[y][x], new Vector3(x, -y, 0), v, x, y);
                }

            player = new Player(ObjectManager, speech, Content.Load<Model>("Models/Ship"), Content.Load<Model>("Models/ShipTop"),
                m_ColorMaps["ship"], m_NormalMaps["shipnm"], start);
            player.StartPos = start;
            player.Score = ActScore.Score;
            // Whatever StationStatus holds once the map objects exist becomes the 100% mark for
            // StationPercentStatus.
            stationTotal = StationStatus;
            StationPercentStatus = 100;

            Particles = new ParticleSystem(this, 400, 100, 0);
            Particles.LoadContent(Content);
            GameGUI = new GUI(this, guiTextures, smallFont, menuFont);
            scoreParticles = new ScoreParticleManager(this);
            scoreParticles.LoadContent(Content);
            GameGUI.UpdateGemPos();
            pauseScreen = new PauseScreen(Content, this, menuFont);
            levelReviewScreen = new LevelReviewScreen(Content, this, menuFont);
            // Stays null until StartGame opens the level's page.
            instructionsScreen = null;
            // The camera is placed on the ship before the zero-time update below, which needs the
            // camera's view.
            FollowShip();
            // A frame of no time picks what is in view, so the scene shows behind a tutorial page
            // that pauses the level before it has run.
            ObjectManager.Update(new GameTime());
        }

        /// <summary>
        /// The camera looks at the ship from in front of the station.
        /// </summary>
        void FollowShip()
        {
            // Vector3.Backward is +Z, so a ship at (10, -5, 0) puts the camera at (10, -5, 25).
            cam.Position = player.Position + Vector3.Backward * CAMERA_DISTANCE;
            cam.Target = player.Position;
            cam.Refresh();
        }

        /// <summary>
        /// The value of a map object at index i, or the default where the level gives none.
        /// </summary>
        static int Value(int[] values, int i, int defaultValue)
        {
            // Value(new[] { 3 }, 1, 10) returns 10.
            return i < values.Length ? values[i] : defaultValue;
        }

        void AddMapObject(MapTiles tile, Vector3 position, int[] v, int x, int y)
        {
            Texture2D color = m_ColorMaps["stationtile"], normal = m_NormalMaps["stationtilenm"];
            // Quarter turns from the first value, so 2 gives π. Station pieces use this angle; the
            // other objects read their own values.
            float rotation = Value(v, 0, 0) * MathHelper.PiOver2;
            // The piece's index in StationPieces is its StationTileType value.
            int piece = Array.IndexOf(StationPieces, tile);
            if (piece >= 0)
            {
                StationTileType type = (StationTileType)piece;
                // The model name is the enum name without its first three characters.
                ObjectManager.AddObject(new SimpleStationTile(ObjectManager, type, Content.Load<Model>("Models/Station/" + type.ToString().Substring(3)), color, normal, position, rotation));
                return;
            }
            switch (tile)
            {
                case MapTiles.Portal1:
                case MapTiles.Portal2:
                    // The portal receives the tile's own code and the cell's first two values.
                    ObjectManager.AddObject(new StationPortal(ObjectManager, (byte)tile, Content.Load<Model>("Models/Station/Portal"), color, normal,
                        Content.Load<Texture2D>("Textures/Effects/portal"), Content.Load<Texture2D>("Textures/Effects/portalflash"), position, Value(v, 0, 0), Value(v, 1, 0)));
                    break;
                case MapTiles.FuelPlatform:
                    ObjectManager.AddObject(new StationFuelPlatform(ObjectManager, Content.Load<Model>("Models/Station/FuelPlatform"), color, normal, position));
                    break;
                // The third value picks from TurretRotations at value + 1, so -1 gives -π/2 and
                // the default 0 gives 0. It must be between -1 and 2.
                case MapTiles.Turret:
                    // Values: trigger id, active time, quarter turns (0, 1, 2 or -1).
                    ObjectManager.AddObject(new StationTurret(ObjectManager, Content.Load<Model>("Models/Station/TurretCannon"), Content.Load<Model>("Models/Station/TurretJoint"),
                        color, normal, position, Value(v, 0, 0), Value(v, 1, 10), TurretRotations[Value(v, 2, 0) + 1]));
                    break;
                case MapTiles.Trigger:
                    // The rotation comes from the second value and the id from the first, the
                    // other way round from the turret.
                    ObjectManager.AddObject(new Trigger(ObjectManager, Content.Load<Model>("Models/Station/Trigger"), color, normal, position, Value(v, 1, 0) * MathHelper.PiOver2, Value(v, 0, 0)));
                    break;
                case MapTiles.Gate:
                    // Values are id, time (default 10) and quarter turns.
                    ObjectManager.AddObject(new Gate(ObjectManager, Content.Load<Model>("Models/Station/Gate"), Content.Load<Model>("Models/Station/GateRotor"), color, normal,
                        Content.Load<Texture2D>("Textures/Effects/gatefield"), position, Value(v, 0, 0), Value(v, 1, 10), Value(v, 2, 0) * MathHelper.PiOver2));
                    break;
                case MapTiles.GemPortal:
                case MapTiles.ExtraPortal:
                    // Spawn portals go into their own list in the object manager.
                    ObjectManager.AddSpawnPortal(new SpawnPortal(ObjectManager, tile == MapTiles.GemPortal ? PortalType.GemPortal : PortalType.ExtraPortal,
                        Content.Load<Texture2D>("Textures/Effects/spawnportal"), Content.Load<Texture2D>("Textures/Effects/portalflash"), position));
                    break;
                // Values 5 and -2 give a velocity of (0.005, 0.002, 0) units per millisecond; y is
                // negated because rows run downward.
                case MapTiles.Mine:
                    // Values: velocity in thousandths of a unit per ms along x and y.
                    ObjectManager.AddObject(new Mine(ObjectManager, Content.Load<Model>("Models/Enemys/Mine"), m_ColorMaps["mine"], m_NormalMaps["minenm"], position,
                        new Vector3(Value(v, 0, 0), -Value(v, 1, 0), 0) / 1000f));
                    break;
                // Without values, a ship at cell (10, 3) starts at (10, -3, -200) with that same
                // point as its destination and has 5 fighters.
                case MapTiles.Mothership:
                    // Values: destination cell x and y, fighter count. The ship hangs far behind the
                    // station's plane, out of the way of what flies there; its fighters come forward.
                    ObjectManager.AddObject(new Mothership(ObjectManager, Content.Load<Model>("Models/Enemys/Mothership"), m_ColorMaps["mothership"], m_NormalMaps["mothershipnm"],
                        position + Vector3.Forward * MOTHERSHIP_DEPTH, new Vector3(Value(v, 0, x), -Value(v, 1, y), -MOTHERSHIP_DEPTH), Value(v, 2, 5)));
                    break;
                case MapTiles.Magnet:
                    // Marks the cell [row, column] in Magnets; no object is created.
                    Magnets[y, x] = 1;
                    break;
            }
        }

        /// <summary>
        /// Loads what the level objects need through Content, which the loading screen has just
        /// emptied.
        /// </summary>
        void LoadLevelAssets()
        {
            // The dictionaries are emptied so that no entry from the last level outlives the
            // unload of Content.
            m_Models.Clear();
            m_ColorMaps.Clear();
            m_NormalMaps.Clear();
            foreach (string key in ModelKeys)
                m_Models[key] = Content.Load<Model>("Models/" + key);
            foreach (string key in MapKeys)
            {
                m_ColorMaps[key] = Content.Load<Texture2D>("Textures/Maps/" + key);
                m_NormalMaps[key + "nm"] = Content.Load<Texture2D>("Textures/Maps/" + key + "nm");
            }
            guiTextures = new Dictionary<string, Texture2D>();
            foreach (string key in GUIKeys())
                guiTextures[key] = Content.Load<Texture2D>("Textures/GUI/" + key);
            LaserTex = Content.Load<Texture2D>("Textures/Effects/laser");
            EnemyLaserTex = Content.Load<Texture2D>("Textures/Effects/enemylaser");
            ZapTex = Content.Load<Texture2D>("Textures/Effects/zap");
            m_Alien = Content.Load<Texture2D>("Textures/alien");
            simpleEffect = Content.Load<Effect>("Effects/Simple");
            normalMapEffect = Content.Load<Effect>("Effects/NormalMap");
            planetEffect = Content.Load<Effect>("Effects/Planet");
            shockEffect = Content.Load<Effect>("Effects/Shock");
            SoundEffects = new List<SoundEffect>();
            // 24 effects and 56 speech lines. PlaySound indexes the effects, and COLLISIONSOUND
            // and BONUSSPEECH index the speech list.
            for (int i = 0; i < 24; i++)
                SoundEffects.Add(Content.Load<SoundEffect>("Sound/Effects/effect" + i));
            speech = new List<SoundEffect>();
            for (int i = 0; i < 56; i++)
                speech.Add(Content.Load<SoundEffect>("Sound/Speech/speech" + i));
        }

        static IEnumerable<string> GUIKeys()
        {
            // 13 fixed names, then five head animations of 16 frames each, from "HeadTalk_1" to
            // "HeadIdle2_16": 93 names in all.
            foreach (string key in new[] { "GUIOverlay", "GUIFuel", "GUILife", "GUILives", "GUICircle", "GUIGemBoard", "GUIScoreboard", "GUIMonitor", "GUIGemOverlay", "GUIAlertLamp", "HeadStandard", "GUIArrow", "HeadEye" })
                yield return key;
            foreach (string head in new[] { "HeadTalk_", "HeadTalk2_", "HeadTalk3_", "HeadIdle_", "HeadIdle2_" })
                for (int i = 1; i <= 16; i++)
                    yield return head + i;
        }

        /// <summary>
        /// After the loading screen's "Press A": the countdown, the level music and the level's
        /// tutorial page.
        /// </summary>
        public void StartGame()
        {
            gameState = GameState.gsGame;
            GameIsActive = true;
            GameIsPaused = false;
            // Three seconds of countdown; UpdateTimers adds the following digits as each second
            // boundary passes.
            GoTimer = 3000;
            countdown.Clear();
            countdown.Add(new CountdownDigit(largeFont, "3"));
            // The title music is stopped, and the level song then loops at the music volume.
            MediaPlayer.Stop();
            MediaPlayer.IsRepeating = true;
            MediaPlayer.Volume = MusicVolume;
            MediaPlayer.Play(Content.Load<Song>("Sound/Ingame"));
            if (instructionsPage > 0)
            {
                instructionsScreen = new InstructionsScreen(Content, this, instructionsFont, instructionsPage);
                instructionsScreen.FadeIn();
            }
        }

        /// <summary>
        /// One frame of a running level: the overlays always, the world only while it runs.
        /// </summary>
        void UpdateLevel(GameTime gameTime)
        {
            // The Milliseconds component of the frame time, which covers frames of under one
            // second.
            int ms = gameTime.ElapsedGameTime.Milliseconds;
            GameGUI.Update(gameTime);
            if (levelReviewScreen.IsActive)
                levelReviewScreen.Update(gameTime);
            if (pauseScreen.IsActive)
                pauseScreen.Update(gameTime);
            if (instructionsScreen != null && instructionsScreen.IsActive)
                instructionsScreen.Update(gameTime);
            // Overlays keep updating while paused, but the world moves only in gsGame, when it is
            // neither paused, lost nor complete.
            if (GameIsPaused || GameIsGameOver || GameIsLevelComplete || gameState != GameState.gsGame)
                return;
            // The digits keep pace with GoTimer, so a page or the pause menu holds them too.
            for (int i = countdown.Count - 1; i >= 0; i--)
                countdown[i].Update(gameTime);

            UpdateTimers(ms);
            player.Update(gameTime);
            HandleGameInput(gameTime);
            FollowShip();
            ObjectManager.Update(gameTime);
            Particles.Update(gameTime);
            scoreParticles.Update(ms);
            for (int i = shocks.Count - 1; i >= 0; i--)
            {
                shocks[i].Update(ms);
                if (!shocks[i].IsActive)
                    shocks.RemoveAt(i);
            }
            // stationTotal 40 and StationStatus 30 give 75. The value is floored at 0, and it is
            // 100 when there was nothing to count.
            StationPercentStatus = stationTotal > 0 ? (int)Math.Max(0, StationStatus * 100 / stationTotal) : 100;
        }


        /// <summary>
        /// Steering, shooting and the beam, from the keyboard (WASD, arrows, Space) or the first
        /// pad (left stick, right stick, right shoulder).
        /// </summary>
        void HandleGameInput(GameTime gameTime)
        {
            // The states saved by Update this frame, from the pad that pressed Start.
            KeyboardState keys = lastKeys;
            GamePadState pad = lastPads[(int)playerindex];
            Vector2 steer = pad.ThumbSticks.Left, aim = pad.ThumbSticks.Right;
            // A held key sets its axis fully and overrides the stick; with W and S both held, S
            // wins because it is applied last.
            if (keys.IsKeyDown(Keys.W)) steer.Y = 1;
            if (keys.IsKeyDown(Keys.S)) steer.Y = -1;
            if (keys.IsKeyDown(Keys.A)) steer.X = -1;
            if (keys.IsKeyDown(Keys.D)) steer.X = 1;
            if (keys.IsKeyDown(Keys.Up)) aim.Y = 1;
            if (keys.IsKeyDown(Keys.Down)) aim.Y = -1;
            if (keys.IsKeyDown(Keys.Left)) aim.X = -1;
            if (keys.IsKeyDown(Keys.Right)) aim.X = 1;

            // Movement on an axis counts only beyond 0.3. A stick at (0.25, 0.25) sends no
            // direction and, with a length of about 0.35, no None either, while both rotations are
            // reset.
            if (steer.Y > 0.3f) player.HandleInput(UserInput.Up, gameTime);
            if (steer.Y < -0.3f) player.HandleInput(UserInput.Down, gameTime);
            if (steer.X < -0.3f) player.HandleInput(UserInput.Left, gameTime);
            if (steer.X > 0.3f) player.HandleInput(UserInput.Right, gameTime);
            if (Math.Abs(steer.Y) <= 0.3f)
                player.ResetDestRotationX();
            if (Math.Abs(steer.X) <= 0.3f)
            {
                player.ResetDestRotationY();
                player.ResetDestRotationZ();
            }
            if (steer.Length() <= 0.3f)
                player.HandleInput(UserInput.None, gameTime);
            // No shooting until the countdown has reached zero.
            if (aim.Length() > 0.3f && player.IsAlive && GoTimer == 0)
                player.Shoot(aim);
            // The beam is sent on every frame it is held, not only on the press.
            if (keys.IsKeyDown(Keys.Space) || pad.IsButtonDown(Buttons.RightShoulder))
                player.HandleInput(UserInput.Beam, gameTime);
        }

        /// <summary>
        /// The countdown, the clock, the level end, meteor showers, asteroids and the
        /// self-destruct.
        /// </summary>
        void UpdateTimers(int ms)
        {
            // During the countdown nothing else ticks: not the clock, the meteors or the
            // self-destruct.
            if (GoTimer > 0)
            {
                float before = GoTimer;
                GoTimer = Math.Max(0, GoTimer - ms);
                // A digit is added whenever the whole second changes or the timer reaches zero.
                // From 2010 ms a 16 ms frame leaves 1994, and "2" is added; at zero "GO" is added.
                if ((int)(before / 1000) != (int)(GoTimer / 1000) || GoTimer == 0)
                    countdown.Add(new CountdownDigit(largeFont, GoTimer == 0 ? "GO" : ((int)GoTimer / 1000 + 1).ToString()));
                return;
            }
            // The level-complete delay also freezes the rest, and when it runs out the review
            // starts.
            if (LevelCompleteTimer > 0)
            {
                LevelCompleteTimer = Math.Max(0, LevelCompleteTimer - ms);
                if (LevelCompleteTimer == 0)
                    EndLevel();
                return;
            }
            // Counts down in seconds and stops at 0.
            if (GameIsActive)
                TimeCountdown = Math.Max(0, TimeCountdown - ms / 1000f);

            if (bBonusLevel)
            {
                asteroidTimer -= ms;
                if (asteroidTimer <= 0)
                {
                    // A new asteroid every 400 to 1199 ms, entering at x = -45 on a random row and
                    // drifting right at 0.004 to 0.01 units per millisecond.
                    asteroidTimer = 400 + random.Next(800);
                    ObjectManager.CreateAsteroid(new Vector3(-45, -random.Next(60), 0), new Vector3(0.004f + (float)random.NextDouble() * 0.006f, ((float)random.NextDouble() - 0.5f) * 0.004f, 0));
                }
            }
            else
            {
                // Outside a shower, a shower starts in a frame with probability ms /
                // METEOR_CHANCE: a 16 ms frame has a 16 in 90000 chance. A shower lasts 10
                // seconds.
                if (MeteorTimer > 0)
                {
                    MeteorTimer = Math.Max(0, MeteorTimer - ms);
                    meteorSpawnTimer -= ms;
                    if (meteorSpawnTimer <= 0)
                    {
                        // A meteor every 300 to 699 ms, within 20 units of the ship's x and at
                        // height 20, falling at 0.008 units per millisecond.
                        meteorSpawnTimer = 300 + random.Next(400);
                        ObjectManager.CreateMeteor(new Vector3(player.Position.X + random.Next(-20, 21), 20, 0), new Vector3(((float)random.NextDouble() - 0.5f) * 0.004f, -0.008f, 0));
                    }
                }
                else if (random.Next(METEOR_CHANCE) < ms)
                    MeteorTimer = 10000;

                // With no fuel left, a 10-second self-destruct starts once; the flag keeps it from
                // restarting on every frame.
                if (player.IsAlive && player.Fuel <= 0 && !FuelDestructionSet)
                {
                    FuelDestructionSet = true;
                    SelfDestructionTimer = 10000;
                }
                // Refuelling stops the countdown, and so does a new ship (Respawn clears the flag).
                if (SelfDestructionTimer > 0 && (player.Fuel > 0 || !FuelDestructionSet))
                {
                    FuelDestructionSet = false;
                    SelfDestructionTimer = 0;
                }
                if (SelfDestructionTimer > 0)
                {
                    // When the timer runs out, the player loses 200 life.
                    SelfDestructionTimer = Math.Max(0, SelfDestructionTimer - ms);
                    if (SelfDestructionTimer == 0)
                        player.DrainLife(200);
                }
            }
        }

        /// <summary>
        /// Draws a running level: the scoreboard target first, the scene into its own target,
        /// the shock waves over it, then the HUD and the overlays.
        /// </summary>
        void DrawLevel(GameTime gameTime)
        {
            GameGUI.DrawScoreBoard(spriteBatch);
            GraphicsDevice.SetRenderTarget(sceneTarget);
            GraphicsDevice.Clear(Color.Black);
            // The states are reset before the scene is drawn, because sprite batches and particles
            // change them. CullCounterClockwise keeps clockwise faces, the winding the model
            // loader produces.
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            ObjectManager.Draw(simpleEffect.Techniques["Simple"]);
            player.Draw(normalMapEffect);
            ObjectManager.DrawEffects();
            player.DrawShots();
            Particles.Draw();

            // Each shock wave distorts what the one before left, between the two targets.
            RenderTarget2D scene = sceneTarget;
            // Maps pixel coordinates with the origin at the top left onto the 1280×720 targets.
            shockEffect.Parameters["MatrixTransform"].SetValue(Matrix.CreateOrthographicOffCenter(0, 1280, 720, 0, 0, 1));
            foreach (ShockEffekt shock in shocks)
            {
                // Targets alternate: with three shocks the passes go scene → shock → scene →
                // shock, and the last target written is the one shown.
                RenderTarget2D target = scene == sceneTarget ? shockTarget : sceneTarget;
                GraphicsDevice.SetRenderTarget(target);
                shockEffect.Parameters["Center"].SetValue(new Vector2(shock.Center.X, shock.Center.Y));
                shockEffect.Parameters["AlphaFrame"].SetValue(shock.AlphaFrame);
                shockEffect.Parameters["Size"].SetValue(shock.Size);
                // Immediate mode applies the effect with the parameters set just above for this
                // one pass.
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, shockEffect);
                spriteBatch.Draw(scene, Vector2.Zero, Color.White);
                spriteBatch.End();
                scene = target;
            }
            // The finished scene is copied opaquely to the back buffer.
            GraphicsDevice.SetRenderTarget(null);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
            spriteBatch.Draw(scene, Vector2.Zero, Color.White);
            spriteBatch.End();

            // The HUD and the overlays are drawn over the scene, and the level review last, on
            // top.
            GameGUI.Draw(spriteBatch);
            scoreParticles.Draw(spriteBatch);
            foreach (CountdownDigit digit in countdown)
                digit.Draw(spriteBatch);
            if (instructionsScreen != null)
                instructionsScreen.Draw(spriteBatch);
            pauseScreen.Draw(spriteBatch);
            levelReviewScreen.Draw(spriteBatch);
        }

        public void PlaySound(int index, float volume)
        {
            // The volume given is scaled by the global SoundVolume.
            SoundEffects[index].Play(volume * SoundVolume, 0, 0);
        }

        public void StartShockEffect(Vector3 position, float size, float speed)
        {
            shocks.Add(new ShockEffekt(this, position, size, speed));
        }

        public void AddScoreParticleEmitter(Vector3 position, int value)
        {
            scoreParticles.AddScoreParticleEmitter(position, value);
        }

        public void AddScore(int value)
        {
            player.Score += value;
            GameGUI.ScoreSize = 1.5f;
        }

        public void StartGUIHeadTalk(byte animType, int startDelay, int duration)
        {
            GameGUI.StartHeadTalkAnimation(animType, startDelay, duration);
        }

        public void TakeGem(int gemType)
        {
            // Gem types run from 1 to 6.
            CollectedGems[gemType - 1]++;
            GameGUI.UpdateGemPos();
        }

        /// <summary>
        /// The gem types (1 to 6) still short of their quota.
        /// </summary>
        List<int> GemTypesShort()
        {
            List<int> needed = new List<int>();
            for (int i = 0; i < 6; i++)
                if (CollectedGems[i] < NeededGems[i])
                    needed.Add(i + 1);
            return needed;
        }

        /// <summary>
        /// A gem type still short of its quota, or any type when none is.
        /// </summary>
        public int GetNextGemType()
        {
            List<int> needed = GemTypesShort();
            // With collected {2, 0, 3, ...} and needed {2, 1, 3, ...}, only type 2 is short, so
            // type 2 is returned.
            return needed.Count > 0 ? needed[random.Next(needed.Count)] : random.Next(6) + 1;
        }

        public GameObject CreateGem(SpawnPortal owner, int gemType, Model model, Vector3 position)
        {
            return new Gem(ObjectManager, owner, gemType, model, m_ColorMaps["gem"], m_NormalMaps["gemnm"], position);
        }

        /// <summary>
        /// The portal counts pickup types from 1; PickupType counts from 0.
        /// </summary>
        public GameObject CreatePickup(SpawnPortal owner, int type, Vector3 position)
        {
            // Every pickup type gets the first colour map and the first normal map.
            return new Pickup(ObjectManager, owner, (PickupType)(type - 1), owner.PickupModels[type - 1], owner.PickupColormaps[0], owner.PickupNormalmaps[0], position);
        }

        /// <summary>
        /// Starts the level-complete delay once every quota is met, or at once for a master gem.
        /// </summary>
        public void CheckLevelComplete(bool isMasterGem)
        {
            // Started only when not already running, so later gems do not restart the delay.
            if ((GemTypesShort().Count == 0 || isMasterGem) && LevelCompleteTimer == 0)
                LevelCompleteTimer = LEVEL_COMPLETE_DELAY;
        }

        public void BonusLevelComplete()
        {
            // A bonus level ends at once, without the delay.
            EndLevel();
        }

        /// <summary>
        /// The level is over: the world stops and the review counts the score.
        /// </summary>
        void EndLevel()
        {
            // This flag stops the world in UpdateLevel while the review runs.
            GameIsLevelComplete = true;
            player.StopAllSounds();
            gameState = GameState.gsLevelReview;
            levelReviewScreen.Activate();
        }

        public void NextLevel()
        {
            ActScore.Score = player.Score;
            EndLevelObjects();
            // The last level is LevelCodes.Length - 1. With five levels the array has 6 entries,
            // so leaving level 5 shows the outro.
            if (ActLevel + 1 < LevelCodes.Length)
            {
                ActLevel++;
                LoadGame();
            }
            else
            {
                outroScreen = new OutroScreen(Content, this, menuFont);
                outroScreen.FadeIn();
                gameState = GameState.gsOutro;
            }
        }

        public void GameOver()
        {
            GameIsGameOver = true;
            GameIsActive = false;
            gameState = GameState.gsGameOver;
            // Checked before the teardown, while the player and its score still exist.
            bool enterName = CheckHighScore();
            EndLevelObjects();
            BackToMenu(enterName);
        }

        /// <summary>
        /// Exit Game from the pause menu: back to the title menu.
        /// </summary>
        public void StopGame()
        {
            EndLevelObjects();
            GameIsPaused = false;
            BackToMenu(false);
        }

        /// <summary>
        /// Drops the level's objects and sounds.
        /// </summary>
        void EndLevelObjects()
        {
            // Leaving a level this way stops the clock, the music and every level sound, then
            // frees the objects, the HUD and the particles.
            GameIsActive = false;
            MediaPlayer.Stop();
            player.StopAllSounds();
            ObjectManager.UnloadContent();
            GameGUI.UnloadContent();
            Particles.UnLoadContent();
            shocks.Clear();
            countdown.Clear();
        }

        /// <summary>
        /// A listed code selects its level, which Start Game then starts.
        /// </summary>
        public bool CheckCode(string code)
        {
            // Entry 0 is "" and is rejected by the check below, and an unknown code gives -1. When
            // two levels share a code, the first one wins.
            int level = Array.IndexOf(LevelCodes, code);
            if (level < 1)
                return false;
            ActLevel = level;
            return true;
        }
        #endregion
    }
}
