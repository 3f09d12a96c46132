using System.Linq;
using System.Text;

using System.Windows.Controls;

namespace LogStormStudio.Wnd.I2C
{
    /// <summary>
    /// Interaction logic for I2CDataView.xaml
    /// </summary>
    public partial class I2CDataView : UserControl
    {
        public I2CDataView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps the column header row and the address column aligned with the scrolled data.
        /// </summary>
        private void dataScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            bytesScrollViewer.ScrollToHorizontalOffset(dataScrollViewer.HorizontalOffset);
            addressScrollViewer.ScrollToVerticalOffset(dataScrollViewer.VerticalOffset);
        }

        /// <summary>
        /// Text is cleared first so a null DataContext leaves an empty view. Any non-null
        /// DataContext must be an I2CTransfer, or the cast throws.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            addressTextBlock.Text = "";
            dataTextBlock.Text = "";
            I2CTransfer i2cTransfer = (I2CTransfer)DataContext; 

            if(i2cTransfer == null)
            {
                return;
            }
            uint dataLength = i2cTransfer.DataLength;

            // Initial capacity only. For 32 bytes: 32*6 + 2*4 = 200 chars.
            int stringLength = (int)dataLength*6 + (int)(dataLength/16)*4;

            StringBuilder combinedHex        = new StringBuilder(stringLength);
            StringBuilder combinedInteger    = new StringBuilder(stringLength);

            if (i2cTransfer != null)
            {
                // With a 10-bit address, slot 0 is skipped and one fewer byte is shown. Offsets
                // count from the first shown byte.
                int tmpOffset = i2cTransfer.AddrLength == 10 ? 1:0;
                for (int i = 0; (i < (int)(dataLength-tmpOffset)); i++)
                {
                    // Each 16 bytes start a new address line. The data line break goes before
                    // every row but the first, so there is no trailing newline.
                    if (i%16 == 0)
                    {
                        combinedHex.AppendFormat("{0:X8}\n", i);
                        if (i != 0)
                        combinedInteger.Append("\n");

                    }
                    combinedInteger.AppendFormat("{0:X2} ", GetData(ref i2cTransfer, tmpOffset+i));
                }
                // An empty transfer still shows one 00000000 address row.
                if(i2cTransfer.DataLength == 0)
                {
                    combinedHex.AppendFormat("{0:X8}\n", 0);
                }
            }

            addressTextBlock.Text = combinedHex.ToString();
            dataTextBlock.Text    = combinedInteger.ToString();
        }

        /// <summary>
        /// Bytes are stored as 9-bit slots with no padding, and slot n starts at bit 9n. For index
        /// 3: bit 27, so firstByte 3 and shift 3. Bytes 3 and 4 are joined, byte 4 high, then
        /// shifted right and cut to 8 bits, which drops the ninth bit. DataValue must hold
        /// firstByte+1 when the shift is not zero.
        /// </summary>
        private byte GetData(ref I2CTransfer i2cTransfer, int index) 
        {
            ulong index9bit = ((ulong)index *9);           // every byte takes 9 bits of memory
            uint  firstByte = (uint)(index9bit / 8);       // where are the first 8 bits of the byte located (what is the beginning address of the first byte in 8 bit framework?
            uint  bitLeft   = (uint)(index9bit % 8);       // what is the offset of the beginning of the fitst byte?


            if(bitLeft == 0)                               // the simplest situation, all 8 bits are in the same cell
            {
                return i2cTransfer.DataValue[firstByte];
            }
            else                                           // two cells are required to get the proper valye
            {
                return ((byte)( (  (i2cTransfer.DataValue[firstByte+1]<<8) + i2cTransfer.DataValue[firstByte]) >> (int)bitLeft)); 
            }

        }
    }
}
