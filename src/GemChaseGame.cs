using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GemChase
{
    /// <summary>
    /// The game: owns the screens, the level and its objects, and drives Update and Draw by state.
    /// </summary>
    public class GemChaseGame : Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        GameState gameState;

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

        public int COLLISIONSOUND = 30;
        public int BONUSSPEECH = 2;

        public int ActLevel = 1;
        public HighscoreEntry ActScore;
        public List<HighscoreEntry> Highscores = new List<HighscoreEntry>();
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
        }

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
        public void LoadGame() { }
        public void GoToAlleLixLogo() { }
        public void GoToIntro() { }
        public void GoToPressStart() { }
        public void BackToMenu(bool enterName) { }
        public bool CheckCode(string code) { return false; }
        public bool CheckHighScore() { return false; }
        public void LoadHighscoresFromDisc() { }
        public void SaveHighscoresToDisc() { }
    }
}
