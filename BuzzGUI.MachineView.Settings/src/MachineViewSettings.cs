/*
 * A property attribute records a given default value, and the settings class marks its hover-popup
 * flag with a default of false.
 */
using System;

namespace BuzzGUI.MachineView.Settings
{
    [AttributeUsage(AttributeTargets.Property)]
    public class Default : Attribute
    {
        object value;
        public Default(object value) { this.value = value; }
    }

    public class MachineViewSettings
    {
        [Default(false)]
        public bool HoverPopupOpen { get; set; }
    }
}
