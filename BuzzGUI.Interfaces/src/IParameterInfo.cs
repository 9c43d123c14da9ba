/*
 * Declares an interface for asking which values a parameter accepts on a track, and whether it is
 * visible.
 */
namespace BuzzGUI.Interfaces
{
    using System.Collections.Generic;

    public interface IParameterInfo
    {
        IEnumerable<int> GetValidParameterValues(IParameter p, int track);
        bool IsParameterVisible(IParameter p);
    }
}
