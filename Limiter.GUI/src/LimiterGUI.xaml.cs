/*
 * Shows a limiter's attenuation meter: while the control is visible, a 20 ms timer polls the
 * machine and resizes a mask over the meter, and hiding the control stops and discards the timer.
 */
namespace Limiter.GUI
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using BuzzGUI.Common;
    using BuzzGUI.Interfaces;

    public partial class LimiterGUI : UserControl, IMachineGUI
    {
        IMachine machine;
        DispatcherTimer timer;

        public LimiterGUI()
        {
            InitializeComponent();

            // The null checks keep at most one timer alive, so hidden controls stop polling.
            IsVisibleChanged += (sender, _) =>
            {
                if (IsVisible && timer == null)
                    SetTimer();

                else if (!IsVisible && timer != null)
                {
                    timer.Stop();
                    timer = null;
                }
            };

            SizeChanged += (sender, _) => UpdateMeter();
        }

        void SetTimer()
        {
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(20);
            timer.Tick += (sender, _) => UpdateMeter();
            timer.Start();
        }

        void UpdateMeter()
        {
            var min = -30.0;
            var max = 0.0;

            // Clamped to -30..0 dB; an attenuation of 0.1 gives -20 dB.
            var db = Math.Min(max, Math.Max(min, Decibel.FromAmplitude(Attenuation)));
            // For -20 dB: (-20 + 30) / 30 = 1/3 of the meter width.
            mask.Width = (db - min) / (max - min) * meter.ActualWidth;
        }

        double Attenuation
        {
            get
            {
                try
                {
                    // No machine, or a failed exchange, reads as 1 (0 dB), giving a full-width
                    // mask.
                    return machine == null ? 1 : machine.GUIMessageExchange<double>(0);
                }
                catch (Exception)
                {
                    return 1;
                }
            }
        }

        public IMachine Machine
        {
            get { return machine; }
            set { machine = value; }
        }
    }
}
