/*
 * Enumerates the game's screens and phases, from logos and menus through play, review and game
 * over.
 */
namespace GemChase
{
    enum GameState
    {
        gsMenuWaitForStartButton,
        gsMenu,
        gsOptions,
        gsGame,
        gsGameOver,
        gsExitScreen,
        gsLoading,
        gsLevelReview,
        gsFenvilinLogo,
        gsAlleLixLogo,
        gsIntro,
        gsOutro,
    }
}
