/*
 * Builds a new LimiterGUI for each request and does not use the host.
 */
namespace Limiter.GUI
{
    using BuzzGUI.Interfaces;

    public class MachineGUIFactory : IMachineGUIFactory
    {
        public IMachineGUI CreateGUI(IMachineGUIHost host)
        {
            return new LimiterGUI();
        }
    }
}
