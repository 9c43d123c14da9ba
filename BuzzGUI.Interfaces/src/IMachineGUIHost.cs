/*
 * Declares the machine GUI host interface, which defines no members.
 */
namespace BuzzGUI.Interfaces
{
    public interface IMachineGUIHost
    {
    }
}
