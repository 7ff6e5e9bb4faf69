/*
 * Asks the operator what to do with a positive count of unhandled alarms. Choosing to show them
 * clears and hides the delete option and may reveal a hint about the 100-entry threshold. Every
 * displayed value is computed from the count and the selection, so the view relies on explicit
 * change notifications.
 */
using Ixdalin.MapView.Core.Desktop.Properties;
using Ixdalin.MapView.Core.Desktop.ViewModels;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.ComponentModel;

namespace Ixdalin.MapView.Core.Desktop.Dialogs
{
    public partial class UnhandledAlarmsDialog : UserControl, INotifyPropertyChanged
    {
        private int _numUnhandled;
        private bool _isShowUnhandledSelected;

        public string Message => string.Format(Properties.Resources.MsgFmtUnhandledAlarms, _numUnhandled);

        public bool IsShowUnhandledSelected
        {
            get => _isShowUnhandledSelected;
            set
            {
                // Showing unhandled alarms and deleting entries are exclusive, so selecting the
                // former unchecks the latter.
                _isShowUnhandledSelected = value;
                if (value)
                {
                    IsDeleteEntriesChecked = false;
                }

                OnPropertyChanged(nameof(IsDeleteVisible));
                // IsDeleteEntriesChecked is an auto-property without notification, so its new
                // value reaches the binding only through this call.
                OnPropertyChanged(nameof(IsDeleteEntriesChecked));
                OnPropertyChanged(nameof(IsHintVisible));
            }
        }

        public bool IsDeleteEntriesChecked { get; set; }

        public bool IsDeleteVisible => !IsShowUnhandledSelected;

        /// <summary>
        /// Example: 150 unhandled alarms with show selected displays the hint, while 100 does not.
        /// </summary>
        public bool IsHintVisible => IsShowUnhandledSelected && _numUnhandled > AlarmListViewModel.MaxNumberOfAlarms;

        public string NoteUnhandledAlarms => string.Format(Properties.Resources.UnhandledAlarmsDialog_FmtNoteUnhandledAlarms, _numUnhandled, AlarmListViewModel.MaxNumberOfAlarms);

        public event PropertyChangedEventHandler? PropertyChanged;

        public UnhandledAlarmsDialog(int numUnhandled)
        {
            // Zero or negative counts are rejected before any UI is built.
            if (numUnhandled <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(numUnhandled));
            }
            InitializeComponent();
            // Runs before DataContext is set, so the notifications it raises reach no binding yet;
            // the count and values are read once DataContext is assigned.
            IsShowUnhandledSelected = true;
            _numUnhandled = numUnhandled;
            IsDeleteEntriesChecked = false;
            DataContext = this;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
