/*
 * Shows a piano keyboard whose key events go to the keyboard's own handlers, and keeps the machine
 * the host assigns.
 */
using System.Windows.Controls;
using System.Windows.Media;
using BuzzGUI.Interfaces;

namespace Arpeggiator.GUI
{
	public partial class ArpeggiatorGUI : UserControl, IMachineGUI
	{
		IMachine machine;

		public ArpeggiatorGUI()
		{
			InitializeComponent();

			var keyboard = new PianoKeyboard(this, 8, Colors.Red);
			keyboard.KeyDown += keyboard.PianoKeyDown;
			keyboard.KeyUp += keyboard.PianoKeyUp;
			// Replaces whatever content InitializeComponent loaded with the keyboard.
			Content = keyboard;
		}

		public IMachine Machine
		{
			get { return machine; }
			set { machine = value; }
		}
	}
}
