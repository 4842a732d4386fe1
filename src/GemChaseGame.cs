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
        static readonly Buttons[] MenuButtons = { Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight, Buttons.A, Buttons.Y, Buttons.B, Buttons.Back, Buttons.Start };
        static readonly Buttons[] StickButtons = { Buttons.LeftThumbstickUp, Buttons.LeftThumbstickDown, Buttons.LeftThumbstickLeft, Buttons.LeftThumbstickRight };
        const int HIGHSCORE_ENTRIES = 10;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        internal GameState gameState;
        /// <summary>
        /// Never unloaded: the fonts and textures the screens keep after they unload Content.
        /// </summary>
        ContentManager persistentContent;
        SpriteFont menuFont, smallFont, instructionsFont, largeFont;
        KeyboardState lastKeys;
        GamePadState[] lastPads = new GamePadState[4];

        FenvilinLogoScreen logoScreen;
        IntroScreen introScreen;
        internal LoadingScreen loadingScreen;

        public Random random = new Random();
        public float SoundVolume = 1.0f;
        public float MusicVolume = 0.8f;
        public PlayerIndex playerindex = PlayerIndex.One;
        public bool StartPressed;

        public Texture2D blankTexture, m_PressStart, m_PressA;
        public Texture2D LaserTex, EnemyLaserTex, ZapTex, m_Alien;
        public SpriteFont scoreFont;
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

        public int ActLevel = 1;
        public HighscoreEntry ActScore;
        public List<HighscoreEntry> Highscores = new List<HighscoreEntry>();
        /// <summary>
        /// Where the high score table is kept; a test may point it elsewhere.
        /// </summary>
        public string HighscoreFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GemChase", "highscores.xml");
        public string[] LevelCodes = new string[0];
        public int[] CollectedGems = new int[6];
        public int[] NeededGems = new int[6];
        public int GemsSpawned;
        public bool MasterGemSpawned { get; set; }
        public float StationStatus;
        public int StationPercentStatus = 100;
        public byte[,] Magnets = new byte[60, 60];
        public float TimeCountdown;
        public float GoTimer, LevelCompleteTimer, MeteorTimer, SelfDestructionTimer;
        public bool bBonusLevel, GameIsActive, GameIsGameOver, GameIsLevelComplete, FuelDestructionSet;
        public bool GameIsPaused { get; set; }

        public GemChaseGame()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content = new GameContentManager(Services, "Content");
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

        protected virtual GamePadState ReadGamePad(PlayerIndex index)
        {
            return GamePad.GetState(index);
        }

        static bool IsPadDown(GamePadState pad, int input)
        {
            return pad.IsButtonDown(MenuButtons[input]) || (input < StickButtons.Length && pad.IsButtonDown(StickButtons[input]));
        }

        protected override void Update(GameTime gameTime)
        {
            KeyboardState keys = ReadKeyboard();
            GamePadState[] pads = new GamePadState[4];
            for (int p = 0; p < 4; p++)
                pads[p] = ReadGamePad((PlayerIndex)p);
            // Menu inputs go out on the press, not while held, since the menus have no repeat limit.
            for (int i = 0; i < MenuKeys.Length; i++)
            {
                if (keys.IsKeyDown(MenuKeys[i]) && !lastKeys.IsKeyDown(MenuKeys[i]))
                    HandleMenuInput((MenuInput)i, PlayerIndex.One);
                for (int p = 0; p < 4; p++)
                    if (IsPadDown(pads[p], i) && !IsPadDown(lastPads[p], i))
                        HandleMenuInput((MenuInput)i, (PlayerIndex)p);
            }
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
                    break;
            }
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
            }
            base.Draw(gameTime);
        }

        #region Screen flow
        public void GoToAlleLixLogo()
        {
            logoScreen = new FenvilinLogoScreen(Content, this, 2);
            gameState = GameState.gsAlleLixLogo;
        }

        public void GoToIntro()
        {
            introScreen = new IntroScreen(Content, this, menuFont);
            introScreen.FadeIn();
            gameState = GameState.gsIntro;
        }

        public void GoToPressStart()
        {
            titlescreen = new Titlescreen(Content, this, menuFont, smallFont);
            titlescreen.StartMusic();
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
            StartPressed = true;
            gameState = GameState.gsMenu;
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
            if (File.Exists(HighscoreFile))
                using (FileStream stream = File.OpenRead(HighscoreFile))
                    Highscores = (List<HighscoreEntry>)new XmlSerializer(typeof(List<HighscoreEntry>)).Deserialize(stream);
            SortHighscores();
        }

        public void SaveHighscoresToDisc()
        {
            SortHighscores();
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(HighscoreFile)));
            using (FileStream stream = File.Create(HighscoreFile))
                new XmlSerializer(typeof(List<HighscoreEntry>)).Serialize(stream, Highscores);
        }

        /// <summary>
        /// Best first, and no more rows than the table shows.
        /// </summary>
        void SortHighscores()
        {
            Highscores.Sort((x, y) => y.Score.CompareTo(x.Score));
            if (Highscores.Count > HIGHSCORE_ENTRIES)
                Highscores.RemoveRange(HIGHSCORE_ENTRIES, Highscores.Count - HIGHSCORE_ENTRIES);
        }
        #endregion

        #region Level
        public void LoadGame()
        {
            loadingScreen = new LoadingScreen(Content, this);
            gameState = GameState.gsLoading;
        }

        public bool CheckCode(string code) { return false; }
        public void PlaySound(int index, float volume) { }
        public void StartShockEffect(Vector3 position, float size, float speed) { }
        public void AddScoreParticleEmitter(Vector3 position, int value) { }
        public void AddScore(int value) { }
        public void TakeGem(int gemType) { }
        public void CheckLevelComplete(bool isMasterGem) { }
        public int GetNextGemType() { return 1; }
        public GameObject CreateGem(SpawnPortal owner, int gemType, Model model, Vector3 position) { return null; }
        public GameObject CreatePickup(SpawnPortal owner, int type, Vector3 position) { return null; }
        public void StartGUIHeadTalk(byte animType, int startDelay, int duration) { }
        public void GameOver() { }
        public void BonusLevelComplete() { }
        public void NextLevel() { }
        public void StartGame() { }
        public void StopGame() { }
        #endregion
    }
}
