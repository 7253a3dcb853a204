/*
 * Code-behind for the alert window. The constructor builds the view and hands its text and button
 * action to an AlertManagerModel as the DataContext. The two handlers close the window and let the
 * user drag it by its title bar.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Updater.Helpers.Alert
{
    /// <summary>
    /// Логика взаимодействия для AlertManager.xaml
    /// </summary>
    public partial class AlertManager : Window
    {
        #region Constructor
        public AlertManager(string title, string message,string button, Action clickAction = null)
        {
           InitializeComponent();
           // A null clickAction still yields a bound command, but executing it does nothing,
           // because DelegateCommand skips a null action.
           DataContext = new AlertManagerModel(title,message,button,clickAction);
        }
        #endregion
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        
        private void PART_TITLEBAR_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is down, which holds inside this
            // MouseLeftButtonDown handler.
            DragMove();
        }
    }
}
