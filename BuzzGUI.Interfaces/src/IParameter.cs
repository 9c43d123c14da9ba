/*
 * Declares a parameter interface that defines no members.
 */
namespace BuzzGUI.Interfaces
{
    public interface IParameter
    {
    }
}
