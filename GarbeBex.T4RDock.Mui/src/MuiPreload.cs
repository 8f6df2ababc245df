/*
 * Declares a class whose only member is an empty public constructor.
 */
namespace GarbeBex.T4RDock.Mui
{
    public class MuiPreload
    {
        public MuiPreload()
        {
        }
    }
}
