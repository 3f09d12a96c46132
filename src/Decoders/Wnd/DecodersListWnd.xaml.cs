/*
 * Dialog for listing, adding, editing, deleting and applying the decoders kept in the main
 * window's configStore.definedDecodersList. That list is the list view's data context, so the view
 * shows the list directly. Adding and editing run a type-specific I2C or SPI configuration dialog,
 * and edits are copied into the existing decoder only when they differ. Changes also tell the main
 * window the project was modified. Apply opens a view of the selected decoder for the run chosen
 * in run history as a new docked tab, then closes the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LogStormStudio.Uc.Runs;
using LogStormStudio.Decoders.Wnd.I2C;
using LogStormStudio.Decoders.Wnd.SPI;
using AvalonDock.Layout;

namespace LogStormStudio.Decoders.Wnd
{
   /// <summary>
   /// Interaction logic for DecodersListWnd.xaml
   /// </summary>
   public partial class DecodersListWnd : System.Windows.Window
   {
      MainWnd mw;
      /// <summary>
      /// Static, so tab numbers keep rising across every opening of this dialog and are shared by
      /// I2C and SPI tabs.
      /// </summary>
      static uint tabNr = 1;

      public DecodersListWnd()
      {
         this.InitializeComponent();

         // The application's main window must be a MainWnd, otherwise this cast throws.
         mw = (MainWnd)System.Windows.Application.Current.MainWindow;

         decodersListView.DataContext = mw.configStore.definedDecodersList;
      }

      private void Window_ContentRendered(object sender, EventArgs e)
      {
         // Done once content is rendered because ActualWidth and ActualHeight are only known after
         // layout.
         SetPosition();

         if( mw.configStore.definedDecodersList.Count != 0 )
         {
            decodersListView.SelectedIndex = 0;

            editButton.IsEnabled   = true;
            deleteButton.IsEnabled = true;
            applyButton.IsEnabled  = true;         
         }
      }

      private void SetPosition()
      {
         if (mw.WindowState != WindowState.Maximized)
         {
            // Centres over the main window, e.g. main Left 100 and width 1000 with a dialog 400
            // wide gives Left = 100 + 300 = 400.
            Left = mw.Left + (mw.ActualWidth-this.ActualWidth)/2;
            Top  = mw.Top + (mw.ActualHeight - this.ActualHeight) / 2;
         }
         else
         {
            // When maximized the main window's Left and Top are not used, and the dialog is
            // centred from the screen origin.
            Left = (mw.ActualWidth - this.ActualWidth) / 2;
            Top = (mw.ActualHeight - this.ActualHeight) / 2;
         }
      }

      private void closeButton_Click(object sender, RoutedEventArgs e)
      {
         Close();
      }

      private void decodersListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         DisplayDecodersListItem(decodersListView.SelectedIndex);
      }

      private void decodersListView_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
      {
         DisplayDecodersListItem(decodersListView.SelectedIndex);
      }

      private void DisplayDecodersListItem(int index)
      {
      }

      private void addButton_Click(object sender, RoutedEventArgs e)
      {
         bool added = false;

         NewDecoderWnd newDecoderWnd = new NewDecoderWnd(this);
         newDecoderWnd.ShowDialog();
         if (newDecoderWnd.IsAdded())
         {
            // This is NewDecoderWnd's own GetType returning the DefinedDecoderTypes index, not object.GetType.
            DefinedDecoderTypes decoderType = (DefinedDecoderTypes)newDecoderWnd.GetType();
            // Any type other than I2C is handled as SPI.
            switch( decoderType )
            {
            case DefinedDecoderTypes.I2C:
               AddI2CDecoder(newDecoderWnd.GetName(), ref added );
               break;

            default:
               AddSpiDecoder(newDecoderWnd.GetName(), ref added);
               break;
            }

            // New decoders are appended, so the last item is the one just added.
            decodersListView.SelectedIndex = decodersListView.Items.Count - 1;

            editButton.IsEnabled = true;
            deleteButton.IsEnabled = true;
            applyButton.IsEnabled = true;

            // The project is flagged as modified only when the configuration dialog was confirmed.
            if (added)
            {
               mw.ProjectModified(true);
            }
         }
      }

      private void AddI2CDecoder(string decoderName, ref bool done)
      {
         DefinedDecoderI2C decoder = new DefinedDecoderI2C();
         decoder.Name = decoderName;
         // The decoder joins the list only if the dialog was confirmed, so cancelling leaves the
         // list unchanged.
         CfgI2CDecoder(ref decoder, ref done);
         if ( done )
         {
            mw.configStore.definedDecodersList.Add(decoder);

            decodersListView.SelectedIndex = decodersListView.Items.Count - 1;
         }
      }

      private void AddSpiDecoder(string decoderName, ref bool done)
      {
         DefinedDecoderSPI decoder = new DefinedDecoderSPI();
         decoder.Name = decoderName;
         CfgSpiDecoder(ref decoder, ref done );
         if (done)
         {
            mw.configStore.definedDecodersList.Add(decoder);
            decodersListView.SelectedIndex = decodersListView.Items.Count - 1;
         }
      }

      private void editButton_Click(object sender, RoutedEventArgs e)
      {
         if (decodersListView.SelectedIndex < 0)
         {
            return;
         }

         // The old name is captured before editing so open decoder windows can be renamed from it
         // afterwards.
         string oldName = (decodersListView.Items[decodersListView.SelectedIndex] as DefinedDecoder).Name;

         if (decodersListView.Items[decodersListView.SelectedIndex] is DefinedDecoderI2C)
         {
            DefinedDecoderI2C i2cDecoder = decodersListView.Items[decodersListView.SelectedIndex] as DefinedDecoderI2C;

            bool done = false;
            CfgI2CDecoder(ref i2cDecoder, ref done);
            if (done)
            {
               // Called on every confirmed edit, even when the name did not change.
               mw.decoderWndMgmt.RenameWndDecoder(oldName, i2cDecoder.Name);

               if (i2cDecoder.Modified)
               {
                  mw.decoderWndMgmt.OutOfDateWndsUsing(i2cDecoder.Name);
               }

               mw.ProjectModified(true);
            }
         }

         if (decodersListView.Items[decodersListView.SelectedIndex] is DefinedDecoderSPI)
         {
            DefinedDecoderSPI spiDecoder = decodersListView.Items[decodersListView.SelectedIndex] as DefinedDecoderSPI;

            bool done = false;
            CfgSpiDecoder(ref spiDecoder, ref done);
            if (done)
            {
               mw.decoderWndMgmt.RenameWndDecoder(oldName, spiDecoder.Name);

               if (spiDecoder.Modified)
               {
                  mw.decoderWndMgmt.OutOfDateWndsUsing(spiDecoder.Name);
               }

               mw.ProjectModified(true);
            }
         }
      }

      private void CfgI2CDecoder(ref DefinedDecoderI2C decoder, ref bool done )
      {
         // Reset first so that a cancelled dialog reports false.
         done = false;
         
         DecoderI2CCfgWnd wnd = new DecoderI2CCfgWnd(this);

         wnd.SetNrOfProbes(mw.configStore.nrOfProbes);
         // The dialog starts from the given decoder: a fresh one when adding, the selected one
         // when editing.
         wnd.SetDecoder(decoder);

         wnd.ShowDialog();
         if (wnd.Done())
         {
            // Read into a separate object so the original changes only through Copy, and only when
            // IsSame reports a difference. If GetDecoder returns non-zero the original stays as it
            // was.
            DefinedDecoderI2C newDecoder = new DefinedDecoderI2C();
            if( wnd.GetDecoder(ref newDecoder) == 0 )
            {
               if (!decoder.IsSame(newDecoder))
               {
                  decoder.Copy(newDecoder);
               }
            }

            // Set whenever the dialog finished with Done, even if GetDecoder failed or nothing
            // changed.
            done = true;
         }
      }

      private void CfgSpiDecoder(ref DefinedDecoderSPI decoder, ref bool done)
      {
         // Same steps as CfgI2CDecoder, using the SPI dialog and decoder type.
         done = false;
         
         DecoderSpiCfgWnd wnd = new DecoderSpiCfgWnd(this);
         
         wnd.SetNrOfProbes(mw.configStore.nrOfProbes);
         wnd.SetDecoder(decoder);
         wnd.ShowDialog();
         
         if (wnd.Done())
         {
            DefinedDecoderSPI newDecoder = new DefinedDecoderSPI();
            if( wnd.GetDecoder(ref newDecoder) == 0 )
            {
               if (!decoder.IsSame(newDecoder))
               {
                  decoder.Copy(newDecoder);
               }
            }

            done = true;
         }
      }

      private void deleteButton_Click(object sender, RoutedEventArgs e)
      {
         if(decodersListView.SelectedIndex < 0)
         {
            return;
         }

         // Used to keep the selection at the same position: deleting index 2 of 5 selects the item
         // that moves into slot 2, and deleting index 4 of 5 selects the new last index 3.
         int originalIndex = decodersListView.SelectedIndex;

         string msg = "Are you sure you want to delete the selected decoder?";
         MessageBoxResult result = MessageBox.Show(msg, "", MessageBoxButton.YesNo, MessageBoxImage.Question);
         if (result == MessageBoxResult.No)
         {
            return;
         }
         // Items.Count below is read after this removal to pick the new selection.
         mw.configStore.definedDecodersList.RemoveAt(decodersListView.SelectedIndex);

         if (originalIndex < decodersListView.Items.Count)
         {
            decodersListView.SelectedIndex = originalIndex;
         }
         else if (decodersListView.Items.Count != 0)
         {
            decodersListView.SelectedIndex = decodersListView.Items.Count - 1;
         }
         else
         {
            editButton.IsEnabled = false;
            deleteButton.IsEnabled = false;
            applyButton.IsEnabled = false;
         }

         mw.ProjectModified(true);
      }

      private void applyButton_Click(object sender, RoutedEventArgs e)
      {
         ApplyDecoder();
      }

      private void decodersListView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
      {
         ApplyDecoder();
      }

      private void ApplyDecoder()
      {
         // The status bar's sample count label is the check; "-" or "0" means there is nothing to
         // decode.
         if ((mw.StatusUC.numberOfSamplesLabel.Content.ToString() == "-") || (mw.StatusUC.numberOfSamplesLabel.Content.ToString() == "0"))
         {
            MessageBox.Show("No samples to decode.", "", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
         }

         if (decodersListView.SelectedIndex < 0)
         {
            return;
         }

         // The as-cast gives null for an SPI decoder, which then falls to the SPI branch.
         DefinedDecoderI2C i2cDecoder = (mw.configStore.definedDecodersList[decodersListView.SelectedIndex]) as DefinedDecoderI2C;

         if (i2cDecoder != null)
         {
            LogStormStudio.Wnd.I2C.I2CMainUC decoderWnd = new LogStormStudio.Wnd.I2C.I2CMainUC( ref i2cDecoder );
            // Assumes a run is selected in run history; its directory is the logging OutputDir
            // joined with the run name.
            RunHistoryListItem selectedItem = (RunHistoryListItem)mw.RunHistory.runsListView.SelectedItem;
            decoderWnd.SetRunDirName( mw.configStore.logging.OutputDir + "\\" + selectedItem.Name);
            decoderWnd.SetProjectName(mw.registry.ProjectName);

            decoderWnd.Invalidate();

            // A new AvalonDock anchorable in outputPane1, selected so it comes to the front.
            LayoutAnchorable newTab = new LayoutAnchorable();
            newTab.Title = "I2C Decoder " + tabNr;
            newTab.ToolTip = "I2C Decoder " + tabNr + " - " + i2cDecoder.Name + " - " + selectedItem.Name;
            newTab.Content = decoderWnd;
            newTab.IsSelected = true;

            mw.outputPane1.Children.Add( newTab );

            tabNr++;
         }

         else
         {
            DefinedDecoderSPI spiDecoder = (mw.configStore.definedDecodersList[decodersListView.SelectedIndex]) as DefinedDecoderSPI;
            if (spiDecoder != null)
            {
               LogStormStudio.Wnd.SPI.SpiMainUC decoderWnd = new LogStormStudio.Wnd.SPI.SpiMainUC(ref spiDecoder);
               RunHistoryListItem selectedItem = (RunHistoryListItem)mw.RunHistory.runsListView.SelectedItem;
               decoderWnd.SetRunDirName(mw.configStore.logging.OutputDir + "\\" + selectedItem.Name);
               decoderWnd.SetProjectName(mw.registry.ProjectName);

               decoderWnd.Invalidate();

               LayoutAnchorable newTab = new LayoutAnchorable();
               newTab.Title = "SPI Decoder " + tabNr;
               newTab.ToolTip = "SPI Decoder " + tabNr + " - " + spiDecoder.Name + " - " + selectedItem.Name;
               newTab.Content = decoderWnd;
               newTab.IsSelected = true;

               mw.outputPane1.Children.Add(newTab);

               tabNr++;
            }
         }

         // The dialog closes after Apply whether or not a tab was opened.
         Close();
      }
   }
}
