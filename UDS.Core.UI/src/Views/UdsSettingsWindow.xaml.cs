using System.Windows;
using UDS.Core.Interfaces;

namespace UDS.Core.UI.Views
{
    /// <summary>
    /// Edits the settings it is given; IsApplied tells whether they were applied.
    /// </summary>
    public partial class UdsSettingsWindow : Window
    {
        public bool IsApplied { get; private set; }

        public UdsSettingsWindow(IUdsAppSettings settings)
        {
            DataContext = settings;
            InitializeComponent();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            IsApplied = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
