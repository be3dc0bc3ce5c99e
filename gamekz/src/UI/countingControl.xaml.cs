/*
 * Code-behind of a XAML user control that only loads its markup.
 */
using System.Windows.Controls;

namespace gamekz.UI
{
    public partial class countingControl : UserControl
    {
        public countingControl()
        {
            InitializeComponent();
        }
    }
}
