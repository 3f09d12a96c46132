/*
 * A TextBlock whose text names a directory that can be renamed in place. A middle click, a double
 * click or OnF2Click saves the current text and sets IsInEditMode, whose change callback lays an
 * adorner holding a text box over the block. Losing focus copies the box text back, and leaving
 * edit mode by focus loss, Enter or Escape compares the text with the saved name. If the two
 * differ, the directory under the configured output folder is renamed, and the run history, result
 * directory and decoder window history are updated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace LogStormStudio.Uc.Runs
{
    public class EditableTextBlock : TextBlock
    {   
        /// <summary>
        /// Every change of this property adds or removes the edit adorner through
        /// IsInEditModeUpdate.
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register(
                "IsInEditMode",
                typeof(bool),
                typeof(EditableTextBlock),
                new UIPropertyMetadata(false, IsInEditModeUpdate));

        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register(
                "MaxLength",
                typeof(Int32),
                typeof(EditableTextBlock),
                new UIPropertyMetadata(0));

        private MainWnd mw;
        EditableTextBlockAdorner _adorner;

        /// <summary>
        /// Text at the moment editing began; after a successful rename it holds the new name.
        /// </summary>
        private string curDirName = "";

        public EditableTextBlock()
        {
            mw = (MainWnd)System.Windows.Application.Current.MainWindow;
        }

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        static void IsInEditModeUpdate(
            DependencyObject obj,
            DependencyPropertyChangedEventArgs e)
        {
            EditableTextBlock tb = obj as EditableTextBlock;
            if (tb != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(tb);

                if (tb.IsInEditMode)
                {
                    // The adorner and its handlers are created once per block and reused on later
                    // edits, so the handlers are not attached twice.
                    if (tb._adorner == null)
                    {
                        tb._adorner = new EditableTextBlockAdorner(tb);
                        tb._adorner.TextBoxKeyUp += tb.TextBoxKeyUp;
                        tb._adorner.TextBoxLostFocus += tb.TextBoxLostFocus;
                    }

                    layer.Add(tb._adorner);
                }
                else
                {
                    if (layer != null)
                    {
                        // Leaving edit mode removes every EditableTextBlockAdorner on this block
                        // from the layer, while the instance stays cached in _adorner.
                        Adorner[] adorners = layer.GetAdorners(tb);
                        if (adorners != null)
                        {
                            foreach (Adorner adorner in adorners)
                            {
                                if (adorner is EditableTextBlockAdorner)
                                {
                                    layer.Remove(adorner);
                                }
                            }
                        }
                    }
                }
            }
        }

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        private void TextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            Text = ((TextBox)sender).Text;
            DisableEditMode();
        }

        /// <summary>
        /// Every key release in the text box is marked handled; only Enter and Escape end editing,
        /// and neither of them copies the box text here.
        /// </summary>
        private void TextBoxKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Escape)
            {
                DisableEditMode();
            }
            e.Handled = true;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                EnableEditMode();
            }
            else
            {
                // Left or right clicks start editing only on a double click.
                if (e.ClickCount == 2) //we get a double click
                {
                    EnableEditMode();
                }
            }
        }

        public void OnF2Click()
        {
            EnableEditMode();
        }

        private void EnableEditMode()
        {
            curDirName = Text;
            IsInEditMode = true;
        }

        private void DisableEditMode()
        {
            IsInEditMode = false;

            if (curDirName != Text)
            {
                // curDirName is passed by reference so that a successful rename updates it to the
                // new name.
                RenameDirectory(ref curDirName, Text);
            }
        }

        private void RenameDirectory(ref string curName, string newName)
        {
            if (curName == newName)
                return;

            string curDir = "";
            string newDir = "";

            try
            {
                MainWnd mw = (MainWnd)System.Windows.Application.Current.MainWindow;

                // Both names are joined to the output directory with a backslash separator.
                curDir = mw.configStore.logging.OutputDir+"\\"+curName;
                newDir = mw.configStore.logging.OutputDir+"\\"+newName;

                // If the move throws, none of the updates below run and the old name is shown
                // again. An exception from those updates also shows the same message.
                System.IO.Directory.Move(curDir, newDir);

                mw.RunHistory.FindEditableTextBlock();//fills EditableText in history item
                // Widens the first column of the run history to the measured width of the edited
                // text.
                double holdWidth = _adorner.GetTextWidth();
                GridView gv = mw.RunHistory.runsListView.View as GridView;
                gv.Columns[0].Width = holdWidth + 50; //add some space for edit

                mw.mainCtrl.RenameResultDir();

                mw.decoderWndMgmt.RenameWndHistoryItem(curName, newName);

                curName = newName;
              }
            catch (Exception)
            {
                // The old text is shown again only when the original directory still exists, which
                // is not the case if the move succeeded and a later update threw.
                if (System.IO.Directory.Exists(curDir))
                    Text = curName;
                string msg = "";
                msg += "Failed to rename directory " + curDir;
                MessageBox.Show(msg, "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
        }
    }
}
