/*
 * Dialog for entering a new decoder's name and type. The caller may preset fields with SetName and
 * SetType, shows the dialog, and once it closes reads IsAdded, GetName and GetType. Add closes it
 * only when a name is present.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LogStormStudio.Ctrl;

namespace LogStormStudio.Decoders.Wnd
{
    public partial class NewDecoderWnd : Window
    {

        private Window parentWnd;
        private Boolean add;

        public NewDecoderWnd(Window parentWnd)
        {
            InitializeComponent();
            this.parentWnd = parentWnd;
        }

        /// <summary>
        /// ActualWidth and ActualHeight are known only after rendering, so the window is centred
        /// here rather than in the constructor.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            SetPosition();
            nameTextBox.Focus();
        }

        /// <summary>
        /// For example, a parent at Left 100 and width 800 with a 400-wide dialog gives Left 300.
        /// With no parent, the position is left as it is.
        /// </summary>
        private void SetPosition()
        {
            if (parentWnd != null)
            {
                this.Left = parentWnd.Left + ((parentWnd.ActualWidth - this.ActualWidth) / 2);
                this.Top = parentWnd.Top + ((parentWnd.ActualHeight - this.ActualHeight) / 2);
            }
        }

        public void SetName(String name)
        {
            nameTextBox.Text = name;
        }

        public String GetName()
        {
            return nameTextBox.Text;
        }

        public void SetType(uint type)
        {
            typeComobBox.SelectedIndex = (int)type;
        }

        /// <summary>
        /// Returns -1 when no type is selected.
        /// </summary>
        public int GetType()
        {
            return typeComobBox.SelectedIndex;
        }

        public Boolean IsAdded()
        {
            return add;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// An empty name keeps the dialog open; a whitespace-only name is accepted.
        /// </summary>
        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            if (nameTextBox.Text == "")
            {
                System.Windows.MessageBox.Show("Please enter a valid name", "", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            add = true;
            this.Close();
        }

        private void AddI2CDecoder()
        {
        }
    }
}
