/*
 * Code-behind for a modal child dialog whose OK and Cancel buttons close it, reporting true or
 * false through DialogResult to the code that opened it.
 */
using System.Windows;
using System.Windows.Controls;

namespace gamekz
{
    public partial class ChildWindow1 : ChildWindow
    {
        public ChildWindow1()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
