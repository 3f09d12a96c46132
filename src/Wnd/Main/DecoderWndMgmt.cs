/*
 * Locates decoder windows in the main window's AvalonDock layout and applies decoder and
 * run-history changes to them. FindAllDecoderDocks walks the docked panel tree recursively and
 * then the floating windows, collecting each LayoutAnchorable whose Title contains "Decoder". The
 * public methods filter that list by content type, I2CMainUC or SpiMainUC, and compare the decoder
 * or history name shown in the window's text box. They then mark the window out of date, rename
 * it, retarget its run folder or close it. Content of any other type is skipped.
 */
using AvalonDock;
using AvalonDock.Controls;
using AvalonDock.Layout;
using LogStormStudio.Uc.Runs;
using LogStormStudio.Wnd.I2C;
using LogStormStudio.Wnd.SPI;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LogStormStudio.Wnd.Main
{
    public class DecoderWndMgmt
    {
        MainWnd mw;
        List<int> decoders = new List<int>();

        public DecoderWndMgmt()
        {
            mw = (MainWnd)Application.Current.MainWindow;
        }

        /*
         * Find all the decoders in all the decoder windows
         */
        List<LayoutContent> FindAllDecoderDocks()
        {
            var lcList = new List<LayoutContent>();

            // Every public method rebuilds this list from the live layout, so no window list is
            // kept between calls.
            FindAllDecoderDocks(ref lcList, mw.dockManager);

            return lcList;
        }

        void FindAllDecoderDocks(ref List<LayoutContent> lcList, DockingManager manager)
        {
            // The manager argument is not read; both searches start from mw.dockManager.
            FindAllDecoderDocks(ref lcList, mw.dockManager.LayoutRootPanel);
            FindAllDecoderDocks(ref lcList, mw.dockManager.FloatingWindows);
        }

        /// <summary>
        /// Nested panels recurse; children that are neither panels nor anchorable or document panes
        /// are ignored.
        /// </summary>
        void FindAllDecoderDocks(ref List<LayoutContent> lcList, LayoutPanelControl panel)
        {
            var count = panel.Children.Count;

            for (int i = 0; i < count; ++i)
            {
                var panelControl = panel.Children[i] as LayoutPanelControl;
                var anchorablePaneControl = panel.Children[i] as LayoutAnchorablePaneControl;
                var documentPaneControl = panel.Children[i] as LayoutDocumentPaneControl;

                if (panelControl != null)
                {
                    FindAllDecoderDocks(ref lcList, panelControl);
                }
                else if (anchorablePaneControl != null)
                {
                    FindAllDecoderDocks(ref lcList, anchorablePaneControl);
                }
                else if (documentPaneControl != null)
                {
                    FindAllDecoderDocks(ref lcList, documentPaneControl);
                }
            }
        }

        void FindAllDecoderDocks(ref List<LayoutContent> lcList, LayoutAnchorablePaneControl pane)
        {
            var count = pane.Items.Count;

            for (int i = 0; i < count; ++i)
            {
                var content = pane.Items[i] as LayoutAnchorable;

                // The title test is a case-sensitive substring match, so any anchorable whose
                // title contains "Decoder" counts.
                if (content != null && content.Title.Contains("Decoder"))
                {
                    lcList.Add(content);
                }
            }
        }

        void FindAllDecoderDocks(ref List<LayoutContent> lcList, LayoutDocumentPaneControl pane)
        {
            var count = pane.Items.Count;

            for (int i = 0; i < count; ++i)
            {
                // Only anchorables sitting in a document pane are collected; LayoutDocument items
                // fail the cast and are skipped.
                var content = pane.Items[i] as LayoutAnchorable;

                if (content != null && content.Title.Contains("Decoder"))
                {
                    lcList.Add(content);
                }
            }
        }

        void FindAllDecoderDocks(ref List<LayoutContent> lcList, IEnumerable<LayoutFloatingWindowControl> anchors)
        {
            var count = anchors.Count();

            for (int i = 0; i < count; ++i)
            {
                // Only anchorable floating windows with a single content item are searched; other
                // floating windows are skipped.
                var w = anchors.ElementAt(i) as LayoutAnchorableFloatingWindowControl;

                if ((w != null) && (w.SingleContentLayoutItem != null))
                {
                    var content = w.SingleContentLayoutItem.LayoutElement as LayoutAnchorable;

                    if (content != null && content.Title.Contains("Decoder"))
                    {
                        lcList.Add(content);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the decoder windows whose selected decoder text equals decoderName.
        /// </summary>
        List<LayoutContent> FindDecoderDocks(string decoderName)
        {
            var lcList = new List<LayoutContent>();
            var lcListFound = new List<LayoutContent>();

            lcList = FindAllDecoderDocks();

            I2CMainUC i2cMainUC = null;
            SpiMainUC spiMainUC = null;

            for (int i = 0; i < lcList.Count; i++)
            {
                i2cMainUC = lcList[i].Content as I2CMainUC;
                spiMainUC = lcList[i].Content as SpiMainUC;

                // I2C is tested first; content that is neither decoder view is skipped.
                if (i2cMainUC != null)
                {
                    // Matching is exact and case-sensitive against the decoder name shown in the
                    // window.
                    if (i2cMainUC.selectedDecoderTextBox.Text == decoderName)
                    {
                        lcListFound.Add(lcList[i]);
                    }
                }
                else if (spiMainUC != null)
                {
                    if (spiMainUC.selectedDecoderTextBox.Text == decoderName)
                    {
                        lcListFound.Add(lcList[i]);
                    }
                }
            }

            return lcListFound;
        }

        /// <summary>
        /// Marks every window bound to the named decoder as out of date; windows for other decoders
        /// are left as they are.
        /// </summary>
        public void OutOfDateWndsUsing(string decoderName)
        {
            List<LayoutContent> lcList = FindDecoderDocks(decoderName);

            for (int i = 0; i < lcList.Count; i++)
            {
                I2CMainUC i2cMainUC = lcList[i].Content as I2CMainUC;
                SpiMainUC spiMainUC = lcList[i].Content as SpiMainUC;

                if (i2cMainUC != null)
                {
                    // Shows the overlay grid that marks the window as out of date for the changed
                    // decoder.
                    i2cMainUC.outOfDateGrid.Visibility = Visibility.Visible;
                }
                else if (spiMainUC != null)
                {
                    spiMainUC.outOfDateGrid.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Matching windows are found by the old name before their text box is changed to the new
        /// one.
        /// </summary>
        public void RenameWndDecoder(string oldName, string newName)
        {
            List<LayoutContent> lcList = FindDecoderDocks(oldName);

            for (int i = 0; i < lcList.Count; i++)
            {
                I2CMainUC i2cMainUC = lcList[i].Content as I2CMainUC;
                SpiMainUC spiMainUC = lcList[i].Content as SpiMainUC;

                if (i2cMainUC != null)
                {
                    i2cMainUC.selectedDecoderTextBox.Text = newName;
                    // Replace changes every occurrence of oldName in the tooltip; for example,
                    // renaming bus1 to bus2 turns "I2C Decoder: bus1" into "I2C Decoder: bus2".
                    lcList[i].ToolTip = lcList[i].ToolTip.ToString().Replace(oldName, newName);
                }
                else if (spiMainUC != null)
                {
                    spiMainUC.selectedDecoderTextBox.Text = newName;
                    lcList[i].ToolTip = lcList[i].ToolTip.ToString().Replace(oldName, newName);
                }
            }
        }

        public void DeleteAllDecoders()
        {
            // Closes every collected decoder window, whatever its content type.
            List<LayoutContent> lcList = FindAllDecoderDocks();

            for (int i = 0; i < lcList.Count; i++)
            {
                // The list is built before closing starts, so closing a window does not disturb
                // the loop.
                lcList[i].Close();
            }
        }

        /// <summary>
        /// Tells whether any decoder window still shows the given run, by comparing its history
        /// text box with the item name.
        /// </summary>
        public bool IsHistoryItemUsed(RunHistoryListItem item)
        {
            List<LayoutContent> lcList = FindAllDecoderDocks();

            I2CMainUC i2cMainUC = null;
            SpiMainUC spiMainUC = null;

            for (int i = 0; i < lcList.Count; i++)
            {
                i2cMainUC = lcList[i].Content as I2CMainUC;
                spiMainUC = lcList[i].Content as SpiMainUC;

                if (i2cMainUC != null)
                {
                    // Returns at the first window showing this run; false is returned when none
                    // does.
                    if (i2cMainUC.historyItemTextBox.Text == item.Name)
                    {
                        return true;
                    }
                }
                else if (spiMainUC != null)
                {
                    if (spiMainUC.historyItemTextBox.Text == item.Name)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public void RenameWndHistoryItem(string oldName, string newName)
        {
            List<LayoutContent> lcList = FindAllDecoderDocks();

            for (int i = 0; i < lcList.Count; i++)
            {
                I2CMainUC i2cMainUC = lcList[i].Content as I2CMainUC;
                SpiMainUC spiMainUC = lcList[i].Content as SpiMainUC;

                if (i2cMainUC != null)
                {
                    if (i2cMainUC.historyItemTextBox.Text == oldName)
                    {
                        // The run folder is rebuilt as the output folder plus the new name; for
                        // example, C:\p\demo and run2 give C:\p\demo\run2.
                        i2cMainUC.SetRunDirName(mw.configStore.logging.OutputDir + "\\" + newName);
                    }
                }
                else if (spiMainUC != null)
                {
                    if (spiMainUC.historyItemTextBox.Text == oldName)
                    {
                        spiMainUC.SetRunDirName(mw.configStore.logging.OutputDir + "\\" + newName);
                    }
                }
            }
        }

        public void DeletedHistoryItem(RunHistoryListItem item)
        {
            List<LayoutContent> lcList = FindAllDecoderDocks();

            for (int i = 0; i < lcList.Count; i++)
            {
                I2CMainUC i2cMainUC = lcList[i].Content as I2CMainUC;
                SpiMainUC spiMainUC = lcList[i].Content as SpiMainUC;
                // Reset on each pass, so only a window that matched in this pass is closed.
                LayoutAnchorable element = null;

                if (i2cMainUC != null)
                {
                    if (i2cMainUC.historyItemTextBox.Text == item.Name)
                    {
                        // Only windows showing the deleted run are closed.
                        element = lcList[i] as LayoutAnchorable;
                    }
                }
                else if (spiMainUC != null)
                {
                    if (spiMainUC.historyItemTextBox.Text == item.Name)
                    {
                        element = lcList[i] as LayoutAnchorable;
                    }
                }

                if (element != null)
                {
                    element.Close();
                }
            }
        }
    }
}
