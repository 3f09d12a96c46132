/*
 * Provides in-place editing over an EditableTextBlock by placing a TextBox in an adorner above it.
 * The TextBox starts with the block's text and MaxLength. On Escape it reverts to the block's
 * text. On Return it strips line breaks and copies the text back into the block. ArrangeOverride
 * sizes the box from the measured text width, and the two public events forward subscriptions to
 * the TextBox so owners can react when the edit ends.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;


namespace LogStormStudio.Uc.Runs
{
	public class EditableTextBlockAdorner : Adorner
	{
		/// <summary>
		/// Holds the TextBox as the adorner's only visual child; GetVisualChild and
		/// VisualChildrenCount both read from it.
		/// </summary>
		private readonly VisualCollection _collection;
		private readonly TextBox _textBox;
		private readonly TextBlock _textBlock;

		public EditableTextBlockAdorner(EditableTextBlock adornedElement)
			: base(adornedElement)
		{
			_collection = new VisualCollection(this);

			_textBox = new TextBox();
			_textBlock = adornedElement;

			_textBox.Text = _textBlock.Text;
			// With AcceptsReturn set, pressing Return first inserts "\r\n" into the text, which
			// the KeyUp handler then removes.
			_textBox.AcceptsReturn = true;
			_textBox.MaxLength = adornedElement.MaxLength;

			// do ESC and Enter keys
			_textBox.KeyUp += new System.Windows.Input.KeyEventHandler(_textBox_KeyUp);

			// overwrite padding with a specific one that adapt to the textbox.
			_textBox.Padding = new Thickness(3, -2, 0, 0);

			// use the same margine than the textBlock
			_textBox.Margin = adornedElement.Margin;
			

			// Put the cursor at the end of the text.
			_textBox.CaretIndex = _textBox.Text.Length;

			// add the elements to the adorner
			_collection.Add(_textBox);
		}

		/// <summary>
		/// Escape only resets the box's text and leaves the block untouched. Return removes every
		/// "\r\n" pair, including pasted ones, before writing to the block.
		/// </summary>
		private void _textBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Escape)
			{
				// no changes apply
				this._textBox.Text = _textBlock.Text;
			}
			else if (e.Key == System.Windows.Input.Key.Return)
			{
				// remove carriage return
				_textBox.Text = _textBox.Text.Replace("\r\n", String.Empty);
				// put back label in label
				_textBlock.Text = _textBox.Text;
			}
		}

		protected override Visual GetVisualChild(int index)
		{
			return _collection[index];
		}

		protected override int VisualChildrenCount
		{
			get
			{
				return _collection.Count;
			}
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			// The box is slightly taller than the block and shifted up. For a desired height of
			// 20, the top is -1 and the height is 23. The width is the measured text width plus
			// 50, leaving room to type. Focus is requested on each arrange pass.
			_textBox.Arrange(new Rect(0, _textBlock.DesiredSize.Height * -0.05, GetTextWidth() + 50, _textBlock.DesiredSize.Height * 1.15));
			_textBox.Focus();
			return finalSize;
		}

		public double GetTextWidth()
		{
			// Measures with the box's font family and size only, not its style or weight. Empty
			// text measures 0, so the box is 50 wide.
			Typeface typeFace = new Typeface(_textBox.FontFamily.Source);
			FormattedText ft = new FormattedText(_textBox.Text,
				System.Globalization.CultureInfo.CurrentCulture,
				FlowDirection.LeftToRight,
				typeFace,
				_textBox.FontSize,
				Brushes.Transparent);
				return ft.Width;
		}

		/// <summary>
		/// Left empty: the adorner draws nothing itself, only its TextBox child.
		/// </summary>
		protected override void OnRender(DrawingContext drawingContext)
		{
		}

		#region Events
		/// <summary>
		/// Subscribing here attaches the handler directly to the TextBox.
		/// </summary>
		public event RoutedEventHandler TextBoxLostFocus
		{
			add { _textBox.LostFocus += value; }
			remove { _textBox.LostFocus -= value; }
		}

		public event System.Windows.Input.KeyEventHandler TextBoxKeyUp
		{
			add { _textBox.KeyUp += value; }
			remove { _textBox.KeyUp -= value; }
		}

		#endregion

	}
}
