/*
 * Code-behind for a WPF user control whose layout is defined in its XAML. The constructor only
 * calls InitializeComponent, which builds the elements declared there.
 */
using System.Windows;
using System.Windows.Controls;
using LogStormStudio;
using LogStormStudio.Decoders.SPI;



namespace LogStormStudio.Wnd.SPI
{
    /// <summary>
    /// Interaction logic for SpiTransfersListView.xaml
    /// </summary>
    public partial class SpiTransfersListView : System.Windows.Controls.UserControl
    {
        public SpiTransfersListView()
        {
            InitializeComponent();
        }
    }
}
