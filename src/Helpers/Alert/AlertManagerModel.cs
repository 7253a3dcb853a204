/*
 * View model behind the alert window. It holds the title, message and button text, and raises its
 * PropertyChanged event with the property name whenever one is set. The caller's action is exposed
 * as an ICommand through the nested DelegateCommand, so a XAML button can run it without
 * code-behind.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Updater.Helpers.Alert
{
    class AlertManagerModel
    {
        #region Property Changed
        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
        #endregion

        #region Properties and Constructor

        private string _title;
        private string _message;
        private string _button;

        private readonly Action _buttonAction;

        public AlertManagerModel(string title, string message, string button, Action clickAction)
        {
            Title = title;
            Message = message;
            // A null or empty button label falls back to "OK".
            ButtonText = string.IsNullOrEmpty(button) ? "OK" : button;
            _buttonAction = clickAction;
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public string ButtonText
        {
            get => _button;
            set
            {
                _button = value;
                OnPropertyChanged(nameof(ButtonText));
            }
        }

        /// <summary>
        /// Each read builds a new DelegateCommand around the same stored action. Only CommandAction
        /// is set, so CanExecute always returns true.
        /// </summary>
        public ICommand ButtonAction => new DelegateCommand { CommandAction = _buttonAction };
        #endregion

        #region Delegate Command
        /// <summary>
        /// Minimal ICommand. Execute runs the parameterless action first and then the parameterized
        /// one; each runs only if it is set.
        /// </summary>
        public class DelegateCommand : ICommand
        {
            public Action CommandAction { get; set; }
            public Action<object> CommandActionWithParameter { get; set; }
            public Func<bool> CanExecuteFunc { get; set; }

            public void Execute(object parameter)
            {
                CommandAction?.Invoke();
                CommandActionWithParameter?.Invoke(parameter);
            }

            public bool CanExecute(object parameter)
            {
                // With no CanExecuteFunc the invoke yields null, and null != false is true, so the
                // command is enabled unless the function returns false.
                return CanExecuteFunc?.Invoke() != false;
            }

            public event EventHandler CanExecuteChanged
            {
                // Subscribers are forwarded to CommandManager.RequerySuggested, so WPF re-queries
                // CanExecute on its own triggers and this class never raises the event itself.
                add => CommandManager.RequerySuggested += value;
                remove => CommandManager.RequerySuggested -= value;
            }
        }
        #endregion
    }
}
