/*
 * Named states for a client icon; nothing in it assigns meaning.
 */
namespace Assets.Scripts
{
    public enum ClientIconState
    {
        Normal,
        InProgress,
        Complete
    }
}
