using System.Windows;

namespace Jalvivex.UI.Material
{
    /// <summary>
    /// Shows a ProgressViewModel's title and message.
    /// </summary>
    public partial class ProgressWindow : Window
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }
    }
}
