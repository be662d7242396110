/*
 * Lets an implementer receive an untyped state object through UtilizeState.
 */
namespace ZenlaLix.ConnectWin.GUI.Interfaces
{
    public interface ISwitchable
    {
        void UtilizeState(object state);
    }
}
