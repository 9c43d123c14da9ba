/*
 * Checks that a newly constructed MachineViewSettings starts with HoverPopupOpen false.
 */
using BuzzGUI.MachineView.Settings;
using Xunit;

namespace BuzzGUI.Tests
{
    public class MachineViewSettingsTests
    {
        [Fact]
        public void NewSettingsHaveHoverPopupOff()
        {
            Assert.False(new MachineViewSettings().HoverPopupOpen);
        }
    }
}
