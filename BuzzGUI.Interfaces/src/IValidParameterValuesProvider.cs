/*
 * Declares a contract that yields the allowed integer values for a parameter on a given track.
 */
using System.Collections.Generic;
using System.Windows;

namespace BuzzGUI.Interfaces
{
    public interface IValidParameterValuesProvider
    {
        IEnumerable<int> GetValidParameterValues(IParameter p, int track);
    }
}
