/*
 * Code-behind for a sample list that registers itself with the main window's find and go-to
 * dialogs when clicked, and passes go-to requests to a GoToLine helper bound to the list. It
 * forwards Ctrl+F, Ctrl+G, F3 and Shift+F3 to the main window's commands. When sync with samples
 * is checked, a click scrolls the group view's filtered sample list to follow the clicked sample.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LogStormStudio.Uc.Result
{
   /// <summary>
   /// Interaction logic for SampleUC.xaml
   /// </summary>
   public partial class SampleUC : System.Windows.Controls.UserControl
   {
      private GoToLine goToLine;

      public SampleUC()
      {
         this.InitializeComponent();

         goToLine = new GoToLine(ref sampleListView);
      }

      private void sampleListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
      {
         MainWnd mw = (MainWnd)System.Windows.Application.Current.MainWindow;
         // Done on PreviewMouseDown so the find and go-to dialogs target this list before the
         // click is handled further.
         mw.mainCtrl.findWnd.SetCurrentView(sampleListView, this);

         mw.mainCtrl.goToWnd.SetCurrentView(this, "Go To Sample", "Sample number:");
      }

      /// <summary>
      /// Depth-first search: each child is tested, and its subtree is searched before the next
      /// sibling. Returns the first match, or null if there is none.
      /// </summary>
      private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
      {
         // Search immediate children
         for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
         {
            DependencyObject child = VisualTreeHelper.GetChild(obj, i);

            if (child != null && child is childItem)
               return (childItem)child;

            else
            {
               // Recursively drill down the tree
               childItem childOfChild = this.FindVisualChild<childItem>(child);

               if (childOfChild != null)
                  return childOfChild;
            }
         }

         return null;
      }

      private void sampleListView_PreviewMouseUp(object sender, MouseButtonEventArgs e)
      {
         MainWnd mw = (MainWnd)System.Windows.Application.Current.MainWindow;
         // IsChecked is a bool?, so unchecked gives !false = true, and null gives !null = null,
         // then ?? true; the method continues only when the box is checked.
         if (!mw.mainCtrl.groupUC.syncWithSamplesCheckBox.IsChecked ?? true)
         {
            return;
         }

         LogStormStudio.Ctrl.OutputFiles.Sample selectedSample = (Ctrl.OutputFiles.Sample)sampleListView.SelectedItem;
         if (selectedSample != null)
         {
            // Offset of the clicked sample from the first listed one, e.g. Nr 105 with a first Nr
            // of 100 gives 5, and then 3 after the step below. That scrolls the list so the sample
            // sits two rows below the top. An offset of 1 becomes 0 and 0 stays 0.
            UInt64 index = selectedSample.Nr - ((Ctrl.OutputFiles.Sample)sampleListView.Items[0]).Nr;

            if (index >= 2)
            {
               index -= 2;
            }
            else if (index >= 1)
            {
               index -= 1;
            }

            ListView filteredSamplesListView = mw.mainCtrl.groupUC.filteredSamplesListView;
            ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(filteredSamplesListView);
            scrollViewer.ScrollToVerticalOffset(index);
         }
      }

      public int GoTo(UInt32 lineNr)
      {
         return goToLine.GoTo(lineNr);
      }

      private void sampleListView_KeyDown(object sender, KeyEventArgs e)
      {
         MainWnd mw = (MainWnd)System.Windows.Application.Current.MainWindow;

         // Either Ctrl key counts; the keyboard state is read directly.
         if ((Keyboard.IsKeyDown(Key.LeftCtrl)) ||
             (Keyboard.IsKeyDown(Key.RightCtrl)))
         {
            if (e.Key == Key.F)
            {
               mw.commands.Find();
            }
            else if (e.Key == Key.G)
            {
               mw.commands.GoTo();
            }
         }
         else if (e.Key == Key.F3)
         {
            // Shift+F3 searches backwards and plain F3 forwards.
            if ((Keyboard.IsKeyDown(Key.LeftShift)) ||
                (Keyboard.IsKeyDown(Key.RightShift)))
            {
               mw.commands.FindPrevious();
            }
            else
            {
               mw.commands.FindNext();
            }
         }
      }
   }
}
