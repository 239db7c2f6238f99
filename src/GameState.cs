/*
 * Names the game's three screens: intro, gameplay and end.
 */
namespace LudumDare26
{
	public enum GameState
	{
		Intro,
		GamePlay,
		EndScreen
	}
}
