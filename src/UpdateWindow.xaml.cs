/*
 * Window that PrepareForUpdate shows during a forced update that is not quiet; it only loads its
 * layout.
 */
using System.Windows;

namespace Updater
{
    /// <summary>
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : Window
    {
        public UpdateWindow()
        {
            this.InitializeComponent();
        }
    }
}
