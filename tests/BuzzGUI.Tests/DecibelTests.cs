/*
 * Checks decibel conversion: amplitude 1 gives 0 dB to six places, and 0.5 gives -6.0206 dB to
 * four.
 */
using BuzzGUI.Common;
using Xunit;

namespace BuzzGUI.Tests
{
    public class DecibelTests
    {
        [Fact]
        public void FullGainIsZeroAndHalfGainAboutMinusSix()
        {
            Assert.Equal(0.0, Decibel.FromAmplitude(1), 6);
            Assert.Equal(-6.0206, Decibel.FromAmplitude(0.5), 4);
        }
    }
}
