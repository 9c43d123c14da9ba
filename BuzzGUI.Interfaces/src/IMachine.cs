namespace BuzzGUI.Interfaces
{
    public interface IMachine
    {
        /// <summary>
        /// Sends a GUI message to the machine and returns its answer.
        /// </summary>
        T GUIMessageExchange<T>(int message);
    }
}
