using System.Windows.Controls;

namespace LogStormStudio.Wnd.I2C
{
    /// <summary>
    /// Shows the fields of the I2CTransfer in DataContext; a null DataContext leaves the values
    /// empty.
    /// </summary>
    public partial class I2CDetailsUC : UserControl
    {
        public I2CDetailsUC()
        {
            InitializeComponent();
        }
    }
}
