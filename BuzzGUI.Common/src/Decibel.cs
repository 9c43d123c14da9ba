/*
 * Converts linear amplitude to decibels as 20·log10(a), so 0.5 gives about -6.02.
 */
namespace BuzzGUI.Common
{
    using System;

    public static class Decibel
    {
        public static double FromAmplitude(double a)
        {
            return 20 * Math.Log10(a);
        }
    }
}
