/*
 * Contract for creating a machine GUI, given the host that asks for it.
 */
namespace BuzzGUI.Interfaces
{
    public interface IMachineGUIFactory
    {
        IMachineGUI CreateGUI(IMachineGUIHost host);
    }
}
