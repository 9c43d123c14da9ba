/*
 * A WPF piano keyboard control that draws keys for a run of notes and turns mouse presses and
 * drags into key-down and key-up events offset by FirstMidiNote. It also shows round markers over
 * notes the host reports as held. The control owns one Dimensions object and shares it by
 * reference with KeyboardVisual and ActiveNotePanel, so both read the same note count and width.
 * The panel is stacked over the visual and holds one hidden ellipse per note, in note order, which
 * PianoKeyDown and PianoKeyUp show and hide.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using BuzzGUI.Common;
using BuzzGUI.Interfaces;
using System.Windows.Markup;

namespace Arpeggiator.GUI
{
	public partial class PianoKeyboard : UserControl
	{
		#region variables

		KeyboardVisual kbv;
		public ActiveNotePanel activeNotes;
		ArpeggiatorGUI editor;
		/// <summary>
		/// Both child elements read this same object on every measure, arrange and render, so
		/// changes to its fields reach them after UpdatePatternDimensions.
		/// </summary>
		public Dimensions dim = new Dimensions();

		#endregion

		#region constructors
		public PianoKeyboard(ArpeggiatorGUI editor, int nw, System.Windows.Media.Color color)
		{
			this.editor = editor;
			// NoteWidth is set before the children are built, because it also picks the marker
			// size in the loop below.
			dim.NoteWidth = nw;

			this.InitializeComponent();

			grid.Background = Brushes.DarkGray;

			kbv = new KeyboardVisual(editor, dim);
			// The visual reports column indices starting at 0, and the handlers below turn them
			// into note numbers.
			kbv.OnKeyDown += new PianoKeyDelegate(kbv_OnKeyDown);
			kbv.OnKeyUp += new PianoKeyDelegate(kbv_OnKeyUp);

			grid.Children.Add(kbv);

			// It is added after the visual, so its markers are drawn on top of the keys.
			activeNotes = new ActiveNotePanel(dim);

			grid.Children.Add(activeNotes);

			RadialGradientBrush keyb = new RadialGradientBrush(System.Windows.Media.Colors.White, color );
			keyb.GradientOrigin = new Point(0.33, 0.33);
			// The brush is frozen so that one instance can be shared by every ellipse.
			keyb.Freeze();

			// Child i gets Note i. The index methods read Children[key] directly, so the order of
			// this list must match note order.
			for (int i = 0; i < dim.NoteCount; i++)
			{
				Ellipse ellipse = new Ellipse();
				ellipse.Fill = keyb;
				ellipse.Stroke = Brushes.Black;
				ellipse.StrokeThickness = dim.NoteWidth > 4 ? 0.75 : 0.5;
				// Markers are 13 px when NoteWidth is above 4, and 9 px otherwise.
				ellipse.Width = dim.NoteWidth > 4 ? 13 : 9;
				ellipse.Height = dim.NoteWidth > 4 ? 13 : 9;
				ellipse.Visibility = Visibility.Hidden;
				// Markers ignore hit testing, so clicks on them pass through to the keyboard
				// underneath.
				ellipse.IsHitTestVisible = false;
				ellipse.SetValue(ActiveNotePanel.NoteProperty, i);
				activeNotes.Children.Add(ellipse);
			}
		}
		#endregion
		
		#region delegates
		public delegate void PianoKeyDelegate(int key);
		/// <summary>
		/// These hide the inherited keyboard-input events and carry note numbers instead.
		/// </summary>
		public new event PianoKeyDelegate KeyDown;
		public new event PianoKeyDelegate KeyUp;
		#endregion

		#region events
		void kbv_OnKeyDown(int key)
		{
			// For example, with FirstMidiNote 24, column 5 is raised as note 29.
			if (KeyDown != null) KeyDown(key + dim.FirstMidiNote);
		}

		void kbv_OnKeyUp(int key)
		{
			if (KeyUp != null) KeyUp(key + dim.FirstMidiNote);
		}
		#endregion

		#region new public methods
		public void PianoKeyDown(int key)
		{
			// Converts the note number to a child index. Notes outside the shown range are
			// ignored, for example note 120 when NoteCount is 120 and FirstMidiNote is 0.
			key -= dim.FirstMidiNote;
			if (key < 0 || key >= dim.NoteCount) return;
			Ellipse ellipse = (Ellipse)activeNotes.Children[key];
			ellipse.Visibility = Visibility.Visible;
		}
		
		public void PianoKeyUp(int key)
		{
			key -= dim.FirstMidiNote;
			if (key < 0 || key >= dim.NoteCount) return;
			Ellipse ellipse = (Ellipse)activeNotes.Children[key];
			ellipse.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Call this after changing fields in dim, since the children do not watch it for changes.
		/// </summary>
		public void UpdatePatternDimensions()
		{
			kbv.InvalidateMeasure();
			kbv.InvalidateVisual();
			activeNotes.InvalidateMeasure();
		}

		public bool IsKeyDown(int key)
		{
			key -= dim.FirstMidiNote;
			// A note outside the shown range always counts as not held.
			if (key < 0 || key >= dim.NoteCount) return false;
			Ellipse ellipse = (Ellipse)activeNotes.Children[key];
			return ellipse.Visibility == Visibility.Visible;
		}
		#endregion
		
		#region new public properties
		
		int baseOctave;
		/// <summary>
		/// The value is forwarded to the visual, which repaints only when it changes.
		/// </summary>
		public int BaseOctave
		{
			set
			{
				baseOctave = value;
				kbv.SetBaseOctave(value);
			}
			get
			{
				return baseOctave;
			}
		}

		int rootNote;
		public int RootNote
		{
			set
			{
				rootNote = value;
				kbv.RootNote = value;
			}
			get
			{
				return rootNote;
			}
		}

		#endregion

		#region classes
		
		#region Dimensions
		public class Dimensions
		{
			/// <summary>
			/// With the defaults, the width is 120 × 8 = 960.
			/// </summary>
			public double Width { get { return NoteCount * NoteWidth; } }
			public int NoteCount = 120;
			public int NoteWidth = 8;
			public int FirstMidiNote = 0;
		}
		#endregion

		#region KeyboardVisual
		public class KeyboardVisual : FrameworkElement
		{
			#region variables
			double height;
			Dimensions dim;
			ArpeggiatorGUI editor;
			int baseOctave;
			int rootNote;
			#endregion

			#region constructors
			public KeyboardVisual(ArpeggiatorGUI editor, Dimensions dim)
			{
				this.editor = editor;
				this.dim = dim;
			}
			#endregion

			#region overridden methods
			protected override Size MeasureOverride(Size availableSize)
			{
				// The width follows the note count. An unbounded height gives 0.
				return new Size(dim.Width, availableSize.Height == double.PositiveInfinity ? 0 : availableSize.Height);
			}

			protected override Size ArrangeOverride(Size finalSize)
			{
				// OnRender and GetKeyAtPoint both read this and take two-thirds of it as the
				// black-key length.
				height = finalSize.Height;
				return finalSize;
			}

			protected override void OnRender(DrawingContext dc)
			{
				//draw bg
				double yb = height * 2.0 / 3.0;
				// Both brushes are looked up on the editor at every render. FindResource throws if
				// either key is missing.
				Brush white = (Brush)editor.FindResource("WhiteKeyBrush");
				Brush black = (Brush)editor.FindResource("BlackKeyBrush");
				dc.DrawRectangle(white, null, new Rect(0, 0, dim.Width, height));

				for (int i = 0; i < dim.NoteCount; i++)
					switch (i % 12)
					{
						// Pitch classes 1, 3, 6, 8 and 10 are the black keys. Each one fills its
						// full column in the top two-thirds.
						case 1: case 3: case 6: case 8: case 10: dc.DrawRectangle(black, null, new Rect(i * dim.NoteWidth, 0, dim.NoteWidth, yb)); break;
						default: break;
					}

				// draw lines
				for (int i = 1; i <= dim.NoteCount; i++)
					switch (i % 12)
					{
						// For a black key at column i, this outlines its two sides and its bottom
						// edge.
						case 1: case 3: case 6: case 8: case 10:
							double w = 1;
							dc.DrawRectangle(Brushes.Black, null, new Rect(i * dim.NoteWidth - w / 2, 0, w, yb));
							dc.DrawRectangle(Brushes.Black, null, new Rect((i + 1) * dim.NoteWidth - w / 2, 0, w, yb));
							dc.DrawRectangle(Brushes.Black, null, new Rect(i * dim.NoteWidth - w / 2, yb - w / 2, dim.NoteWidth + 1, w));
							break;
						default:
							// n is the white key's position, from 0 to 6, within its octave.
							int n = 0;
							switch (i % 12)
							{
								case 0: n = 0; break;
								case 2: n = 1; break;
								case 4: n = 2; break;
								case 5: n = 3; break;
								case 7: n = 4; break;
								case 9: n = 5; break;
								case 11: n = 6; break;
							}
							// Places white-key borders on the seven-way split of the octave, not
							// on the chromatic columns. With NoteWidth 8 and i 14, x is
							// floor(109.71) = 109.
							double x = Math.Floor((i / 12 + n / 7.0) * dim.NoteWidth * 12);

							double w2 = 1;

							// The borders at pitch classes 0 and 5 (B–C and E–F) run the full
							// height because no black key sits between those pairs. The others
							// cover only the lower third.
							if (i % 12 == 5 || i % 12 == 0) dc.DrawRectangle(Brushes.Black, null, new Rect(x - w2 / 2, 0, w2, height));
							else dc.DrawRectangle(Brushes.Black, null, new Rect(x - w2 / 2, yb, w2, height - yb));
							break;					
					}

				// draw octave numbers
				int c = 0;
				// Octave labels and the root marker are drawn only when the keys are wider than 4
				// px.
				if (dim.NoteWidth > 4)
				{
					for (int i = 0; i < dim.NoteCount; i += 12, c++)
					{
						FormattedText text = new FormattedText(c.ToString(), System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Verdana"), 10, Brushes.Black);
						text.TextAlignment = TextAlignment.Center;
						text.MaxTextWidth = dim.NoteWidth;
						// c counts octaves from 0 at column 0, whatever FirstMidiNote is.
						dc.DrawText(text, new Point(i * dim.NoteWidth, 0));
					}

					FormattedText text2 = new FormattedText("R", System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface("Tahoma"), 10, Brushes.Black);
					text2.TextAlignment = TextAlignment.Center;
					text2.MaxTextWidth = dim.NoteWidth;
					// rootNote is used as a column index, and "R" is drawn in that column at y 10.
					dc.DrawText(text2, new Point(rootNote * dim.NoteWidth, 10));
				}
			}
			#endregion

			#region delegates
			public event PianoKeyDelegate OnKeyDown;
			public event PianoKeyDelegate OnKeyUp;
			#endregion

			#region event handlers
			bool dragging = false;
			int lastKey = -1;

			/// <summary>
			/// In the top two-thirds, a point maps to a chromatic column. Below that, it maps by
			/// white-key width (12/7 columns). For example, with NoteWidth 8 and x 30 in the lower
			/// part, n is (int)(30 / 13.71) = 2, so m is 4 and the key is 0·12 + 4 = 4.
			/// Out-of-range results return -1.
			/// </summary>
			int GetKeyAtPoint(Point p)
			{
				int key = (int)(p.X / dim.NoteWidth);
				double yb = height * 2.0 / 3.0;
				if (p.Y >= yb)
				{

					int n = (int)(p.X / (dim.NoteWidth * 12 / 7.0)) % 7;
					int m = 0;

					switch (n)
					{
						case 0: m = 0; break;
						case 1: m = 2; break;
						case 2: m = 4; break;
						case 3: m = 5; break;
						case 4: m = 7; break;
						case 5: m = 9; break;
						case 6: m = 11; break;
					}

					key = (key / 12) * 12 + m;					
				}

				if (key < 0 || key >= dim.NoteCount) return -1;

				return key;
			}
		
			protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
			{
				// A press outside the range is ignored and does not capture the mouse.
				lastKey = GetKeyAtPoint(e.GetPosition(this));

				if (lastKey == -1) return;

				OnKeyDown(lastKey);

				// Capture keeps move and release events coming when the pointer leaves the
				// control, so each press gets a matching release.
				this.CaptureMouse();
				dragging = true;

				e.Handled = true;
			}

			protected override void OnMouseMove(MouseEventArgs e)
			{
				if (dragging)
				{
					int key = GetKeyAtPoint(e.GetPosition(this));

					// Sliding onto a new key releases the old one and presses the new one. Sliding
					// off the range only releases, leaving lastKey at -1.
					if (key != lastKey)
					{
						if (lastKey != -1)	OnKeyUp(lastKey);
						lastKey = key;
						if(key != -1) OnKeyDown(key);
					}

					e.Handled = true;
				}
			}

			protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
			{
				if (dragging)
				{
					// This sends the release for the key still held when the button goes up.
					if (lastKey != -1) OnKeyUp(lastKey);
					dragging = false;
					this.ReleaseMouseCapture();
				}
			}
			#endregion

			#region new public properties
			public int RootNote
			{
				set
				{
					// The visual repaints only when the value actually changes.
					if (value != rootNote)
					{
						rootNote = value;
						InvalidateVisual();
					}
				}
			}
			#endregion

			#region new public methods
			public void SetBaseOctave(int bo)
			{
				if (bo != baseOctave)
				{
					baseOctave = bo;
					InvalidateVisual();
				}
			}
			#endregion
		}
		#endregion

		#region ActiveNotePanel
		public class ActiveNotePanel : Panel
		{
			#region dependency properties
			/// <summary>
			/// An attached int holding each marker's column index. Its default is 0.
			/// </summary>
			public static DependencyProperty NoteProperty = DependencyProperty.RegisterAttached("Note", typeof(int), typeof(ActiveNotePanel));
			#endregion

			#region variables
			Dimensions dim;
			#endregion

			#region constructors
			public ActiveNotePanel(Dimensions dim)
			{
				this.dim = dim;
			}
			#endregion

			#region overridden methods
			protected override Size MeasureOverride(Size availableSize)
			{
				foreach (UIElement el in InternalChildren)
					el.Measure(availableSize);

				// The panel claims all the space it is offered, and an infinite dimension becomes
				// 0.
				return new Size(availableSize.Width == double.PositiveInfinity ? 0 : availableSize.Width, availableSize.Height == double.PositiveInfinity ? 0 : availableSize.Height);
			}

			protected override Size ArrangeOverride(Size finalSize)
			{
				foreach (UIElement el in InternalChildren)
				{
					// The NoteProperty index picks the position, not the child's place in the
					// list.
					int note = (int)el.GetValue(NoteProperty);
					int onote = note % 12;

					double yb = finalSize.Height * 2.0 / 3.0;
					double ynb = finalSize.Height - yb;
					double y = 0;
					double xo = dim.NoteWidth;
					// xo shifts markers on C and F right, and on E and B left, toward the middle
					// of the wider white-key area. NoteWidth / 2 uses integer division, so
					// NoteWidth 5 gives 2. For example, with NoteWidth 8 and note 0, xo is 12, and
					// a 13 px marker gets x = 0 + 6 − 6.5 = −0.5.
					if (onote == 0 || onote == 5) xo += dim.NoteWidth / 2;
					if (onote == 4 || onote == 11) xo -= dim.NoteWidth / 2;

					switch(onote)
					{
						case 0: case 2: case 4: case 5: case 7: case 9: case 11:
							// White-key markers are centred in the bottom third. Black-key markers
							// are centred half a third above the black-key bottom.
							y = finalSize.Height - ynb / 2.0 - el.DesiredSize.Height / 2.0;
							break;
						default:
							y = yb - ynb / 2.0 - el.DesiredSize.Height / 2.0;
							break;
					}

					double x = note * dim.NoteWidth + xo / 2.0 - el.DesiredSize.Width / 2.0;

					el.Arrange(new Rect(new Point(x, y), el.DesiredSize));
				}

				return finalSize;
			}
			#endregion



		}
		#endregion

		#endregion
	}
}
