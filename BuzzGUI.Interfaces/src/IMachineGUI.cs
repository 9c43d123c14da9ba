/*
 * Contract for a machine GUI exposing a machine it can get and set.
 */
namespace BuzzGUI.Interfaces
{
    public interface IMachineGUI
    {
        IMachine Machine { get; set; }
    }
}
