using System.Windows.Controls;

namespace gamekz.UI
{
    /// <summary>
    /// The boss's bar: rt_hp's full width of 100 stands for maxhp.
    /// </summary>
    public partial class emIcon : UserControl
    {
        internal int maxhp;

        public emIcon()
        {
            InitializeComponent();
        }

        internal void setHp(int hp)
        {
            rt_hp.Width = 100.0 * hp / maxhp;
        }
    }
}
