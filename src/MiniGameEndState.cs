/*
 * Mini-game outcome tiers, each with an explicit integer value.
 */
namespace Assets.Scripts
{
    public enum MiniGameEndState
    {
        Fail = 0,
        Low = 20,
        Medium = 40,
        High = 60
    }
}
