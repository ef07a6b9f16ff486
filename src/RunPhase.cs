/*
 * Names the phases of a run: battle, reward and the two endings.
 */
namespace WrongKey
{
    public enum RunPhase
    {
        Battle,
        Reward,
        Won,
        Lost
    }
}
