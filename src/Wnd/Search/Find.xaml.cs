/*
 * Implements a find dialog for the main window's list views that hides instead of closing. The
 * caller first passes the current ListView and a search target through SetCurrentView, which fills
 * the "look in" combo box from the GridView column headers. Search moves the pattern to the top of
 * a history list bound to the find combo box and hides the window unless it should stay open. It
 * then passes the target, column, pattern and FindCfgStruct options to mw.mainCtrl.Find. Because
 * closing only hides the window unless ForceClose was called, the instance keeps its history and
 * options between uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using LogStormStudio.Ctrl;

namespace LogStormStudio.Wnd.Search
{
    /// <summary>
    /// Interaction logic for Find.xaml
    /// </summary>
    public partial class Find : Window
    {
        private MainWnd mw;
        private SearchList searchList;
        /// <summary>
        /// Set only by ForceClose; it lets Window_Closing really close the window instead of hiding
        /// it.
        /// </summary>
        private bool forceClose;
        /// <summary>
        /// Options passed by value to mainCtrl.Find. The check box Click handlers keep them in step
        /// with the UI.
        /// </summary>
        public struct FindCfgStruct
        {
            public bool SearchUp;
            public bool MatchWholeWord;
            public bool WrapAround;
            public bool KeepWindowOpen;
        }
        private FindCfgStruct findCfg = new FindCfgStruct();
        /// <summary>
        /// Guards findComboBox_SelectionChanged against re-entry while it rewrites the combo box
        /// text and history.
        /// </summary>
        private bool UpdatingList;
        /// <summary>
        /// Search target handed to mainCtrl.Find; Search records the pattern but skips the lookup
        /// while this is null.
        /// </summary>
        private object obj;
        /// <summary>
        /// Lets only picks made from the open history drop-down start a search.
        /// </summary>
        private bool dropDownOpen;

        public Find()
        {
            InitializeComponent();
            mw = (MainWnd)Application.Current.MainWindow;
            findCfg.SearchUp = false;
            findCfg.MatchWholeWord = false;
            findCfg.WrapAround = true;
            findCfg.KeepWindowOpen = false;
            searchUpCheckBox.IsChecked = findCfg.SearchUp;
            matchWholeWordCheckBox.IsChecked = findCfg.MatchWholeWord;
            wrapAroundCheckBox.IsChecked = findCfg.WrapAround;
            // The history belongs to this window and is bound as the find combo box's data
            // context.
            searchList = new SearchList();
            findComboBox.DataContext = searchList;
        }

        public void MakeVisible()
        {
            SetPosition();
            Visibility = Visibility.Visible;
            // The editable combo box's text box exists only inside its template, so it is fetched
            // from the visual tree to select and focus the text.
            TextBox findTextBox = (TextBox) GetDescendantByType(findComboBox, typeof(TextBox));
            findTextBox.SelectAll();
            findTextBox.Focus();
        }

        public void FindNext()
        {
            // Forces a downward search and mirrors that in the check box before searching.
            findCfg.SearchUp = false;
            searchUpCheckBox.IsChecked = findCfg.SearchUp;
            Search();
        }

        public void FindPrevious()
        {
            findCfg.SearchUp = true;
            searchUpCheckBox.IsChecked = findCfg.SearchUp;
            Search();
        }

        public void ForceClose()
        {
            // Must be set before CloseWindow, otherwise Window_Closing cancels the close and only
            // hides the window.
            forceClose = true;
            CloseWindow();
        }

        private void SetPosition()
        {
            // Center to specific main window instance
            if ( mw.WindowState == WindowState.Maximized )
            {
                Left = (mw.ActualWidth - ActualWidth)/2;
                Top = (mw.ActualHeight - ActualHeight)/2;
            } else
            {
                Left = mw.Left + (mw.ActualWidth - ActualWidth)/2;
                Top = mw.Top + (mw.ActualHeight - ActualHeight)/2;
            }
        }

        public void SetCurrentView( ListView listView, object obj )
        {
            this.obj = obj;
            if ( mw.registry.currentListView != listView )
                lookInComboBox.SelectedIndex = -1;
            mw.registry.currentListView = listView;
            List<string> list = new List<string>();
            if ( mw.registry.currentListView != null )
            {
                // Expects a GridView; each column header's text becomes a look-in entry, in column
                // order.
                GridView gV = mw.registry.currentListView.View as GridView;
                for ( int i = 0; i < gV.Columns.Count; i++ )
                {
                    list.Add( gV.Columns[i].Header.ToString() );
                }
                // Called on the instance held by mw.mainCtrl.findWnd, not necessarily on this
                // object.
                mw.mainCtrl.findWnd.SetLookInList( list );
            }
        }

        private void SetLookInList( List<string> list )
        {
            // Read before Clear resets the selection, so the earlier column can be restored. For
            // example, index 2 is kept with 5 columns but becomes 0 with 2 columns.
            int index = lookInComboBox.SelectedIndex;
            lookInComboBox.Items.Clear();
            foreach ( string s in list )
            {
                lookInComboBox.Items.Add( s );
            }
            if ( lookInComboBox.Items.Count > 0 )
            {
                if ( index < lookInComboBox.Items.Count && index >= 0 )
                {
                    lookInComboBox.SelectedIndex = index;
                }
                else
                {
                    lookInComboBox.SelectedIndex = 0;
                }
            }
            else
            {
                lookInComboBox.SelectedIndex = -1;
            }
        }

        private void Window_KeyDown( object sender, KeyEventArgs e )
        {
            if ( e.Key == Key.Escape )
                CloseWindow();
        }

        private void CloseWindow()
        {
            // Invoke is synchronous, so the window is hidden or closed before CloseWindow returns.
            this.Dispatcher.Invoke( System.Windows.Threading.DispatcherPriority.Normal, new Action( delegate
                                                                                                    {
                                                                                                        Close();
                                                                                                    } ));
        }

        private void Window_Closing( object sender, System.ComponentModel.CancelEventArgs e )
        {
            // Hide Find window instead of closing.
            if ( !forceClose )
            {
                Visibility = Visibility.Hidden;
                // Cancelling keeps this instance alive with its history, options and column list.
                e.Cancel = true;
            }
        }

        private void findComboBox_KeyDown( object sender, KeyEventArgs e )
        {
            if ( e.Key == Key.Return )
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                                                                                        {
                                                                                            // Return with an empty pattern does nothing;
                                                                                            // otherwise it searches as the Find button does.
                                                                                            if (findComboBox.Text == string.Empty)
                                                                                                return;
                                                                                            Search();
                                                                                        }));
            }
        }

        private void findComboBox_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            if ( !dropDownOpen ) return;
            if ( UpdatingList ) return;
            if ( findComboBox.SelectedIndex < 0 ) return;
            UpdatingList = true; // Prevent recursive call
            int index = findComboBox.SelectedIndex;
            // Reads the chosen pattern before Search moves it to the top of the history.
            findComboBox.Text = searchList[index];
            Search();
            UpdatingList = false;
        }

        private void FindButton_Click( object sender, RoutedEventArgs e )
        {
            Search();
        }

        private void CancelButton_Click( object sender, RoutedEventArgs e )
        {
            CloseWindow();
        }

        private void Search()
        {
            string searchPattern = findComboBox.Text;
            // Remove from list (if it's already there)
            int index = searchList.IndexOf( searchPattern );
            if ( index >= 0 )
                searchList.RemoveAt( index );
            // Add to search list
            searchList.Insert(0, searchPattern);
            // Puts the typed pattern back after the bound history list has been rewritten.
            findComboBox.Text = searchPattern;

            // The window is hidden before the lookup runs unless "keep window open" is checked.
            if ( !findCfg.KeepWindowOpen )
                CloseWindow();

            // Empty patterns still go into the history but are never searched.
            if ( obj == null || lookInComboBox.SelectedItem == null || searchPattern == "" ) return;
            string colName = lookInComboBox.SelectedItem.ToString();
            int idx = mw.mainCtrl.Find( obj, colName, searchPattern, findCfg );
            // A negative result from mainCtrl.Find means no match and is reported in the output
            // pane.
            if ( idx < 0 )
            {
                Uc.Output.OutputUC output = MainWnd.Output;
                output.Write( "Pattern \"" + searchPattern + "\" not found in column \"" + colName + "\".\n" );
            }
        }

        private void findComboBox_DropDownOpened( object sender, EventArgs e )
        {
            dropDownOpen = true;
        }

        private void findComboBox_DropDownClosed( object sender, EventArgs e )
        {
            dropDownOpen = false;
        }

        /// <summary>
        /// Depth-first search that matches the exact runtime type, not subclasses, and returns null
        /// when nothing matches. ApplyTemplate builds template parts first, so the child count
        /// includes them.
        /// </summary>
        static public Visual GetDescendantByType( Visual element, Type type )
        {
            if ( element == null )
                return null;
            if ( element.GetType() == type )
                return element;
            Visual foundElement = null;
            if ( element is FrameworkElement )
                (element as FrameworkElement).ApplyTemplate();
            for ( int i = 0; i < VisualTreeHelper.GetChildrenCount( element ); i++ )
            {
                Visual visual = VisualTreeHelper.GetChild( element, i ) as Visual;
                foundElement = GetDescendantByType( visual, type );
                if ( foundElement != null )
                    break;
            }
            return foundElement;
        }

        private void searchUpCheckBox_Click( object sender, RoutedEventArgs e )
        {
            // IsChecked is a nullable bool; comparing it with true maps the indeterminate state to
            // false.
            findCfg.SearchUp = ( searchUpCheckBox.IsChecked == true );
        }

        private void matchWholeWordCheckBox_Click( object sender, RoutedEventArgs e )
        {
            findCfg.MatchWholeWord = (matchWholeWordCheckBox.IsChecked == true);
        }

        private void wrapAroundCheckBox_Click( object sender, RoutedEventArgs e )
        {
            findCfg.WrapAround = ( wrapAroundCheckBox.IsChecked == true );
        }

        private void keepOpenCheckBox_Click( object sender, RoutedEventArgs e )
        {
            findCfg.KeepWindowOpen = ( keepOpen.IsChecked == true );
        }

        private void Window_ContentRendered( object sender, EventArgs e )
        {
            // Runs again after rendering, when ActualWidth and ActualHeight hold the laid-out size
            // used for centering.
            SetPosition();
        }


    }
}
