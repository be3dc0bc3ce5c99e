using System;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace gamekz.UI
{
    /// <summary>
    /// The id above a ship and, for the own ship, its HP, MP and PP bars (100 is 50 px).
    /// </summary>
    public partial class person : UserControl
    {
        public person()
        {
            InitializeComponent();
        }

        internal void setBar(Rectangle bar, decimal value)
        {
            bar.Width = Math.Max(0, (double)value / 2);
        }
    }
}
