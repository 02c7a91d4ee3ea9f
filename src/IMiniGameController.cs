/*
 * Any mini-game controller must be able to report an integer score.
 */
namespace Assets.Scripts
{
    public interface IMiniGameController
    {
        int GetScore();
    }
}
