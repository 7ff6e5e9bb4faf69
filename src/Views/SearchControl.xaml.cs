/*
 * Delays pushing typed search text to the data context, which must implement ISearchControlTarget.
 * Each change to Filter from the bound text box restarts a 700 ms timer. The local text reaches
 * the target's Filter only when that timer fires, when Return is pressed or when the clear button
 * is clicked. While neither the grid nor the text box has focus and the target's filter is blank,
 * Filter returns a localized placeholder instead. Focus changes flip IsInputEnabled, which
 * re-raises Filter and the background brush.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ixdalin.MapView.Core.Annotations;
using Ixdalin.MapView.Core.Desktop.Properties;

namespace Ixdalin.MapView.Core.Desktop.Views
{
    /// <summary>
    /// Interaction logic for SearchControl.xaml.
    /// </summary>
    public partial class SearchControl : INotifyPropertyChanged
    {
        #region Private fields

        /// <summary>
        /// Set only in DataContextChanged, and null until a non-null context arrives.
        /// </summary>
        private ISearchControlTarget _searchControlTarget;
        
        /// <summary>
        /// A Windows Forms timer raises Tick through the message loop of the thread that created
        /// it, here the UI thread.
        /// </summary>
        private readonly System.Windows.Forms.Timer _timerUpdateResults;
        private bool _isInputEnabled;
        private string _filter;

        #endregion

        #region Public properties

        public string Filter
        {
            get
            {
                if (_searchControlTarget == null)
                {
                    return string.Empty;
                }
                // The placeholder is shown only when the target's filter is blank and focus is
                // elsewhere. Once either element has focus, the real text is returned.
                if (string.IsNullOrWhiteSpace(_searchControlTarget.Filter) && !_grid.IsFocused && !_textBox.IsFocused)
                {
                    return Properties.Resources.SearchControl_FilterSearch;
                }
                return _filter;
            }
            set
            {
                _filter = value;
                OnPropertyChanged();

                if (_searchControlTarget == null)
                {
                    return;
                }

                // Restarting the timer on each change debounces typing. For example, typing "a" at
                // 0 ms and "ab" at 400 ms pushes only "ab", at about 1100 ms.
                _timerUpdateResults.Stop();
                _timerUpdateResults.Start();
            }
        }

        public Brush GridBackgroundColorBrush
        {
            get
            { 
                if (_grid.IsFocused || _textBox.IsFocused)
                {
                    var brush = FindResource("IxdalinSelectionBackgroundBrush") as Brush;
                    // FindResource throws when the key is missing, so the dark gray fallback
                    // applies only when the resource found is not a Brush.
                    return brush ?? new SolidColorBrush(Colors.DarkGray);
                }
                return Brushes.Transparent; 
            }
        }

        public bool IsInputEnabled
        {
            get { return _isInputEnabled; }
            set
            {
                _isInputEnabled = value;
                _btnClear.Visibility = _isInputEnabled ? Visibility.Visible : Visibility.Hidden;
                // While input is enabled, _lblDummy is hidden but keeps its space. Otherwise it is
                // collapsed.
                _lblDummy.Visibility = _isInputEnabled ? Visibility.Hidden : Visibility.Collapsed;
                // Re-raising these lets the getters swap between placeholder and real text and
                // between the focus background and transparent.
                OnPropertyChanged("Filter");
                OnPropertyChanged("GridBackgroundColorBrush");
                OnPropertyChanged();
            }
        }
        #endregion

        #region ctor
        public SearchControl()
        {
            InitializeComponent();
            DataContextChanged += _searchControl_DataContextChanged;

            _timerUpdateResults = new System.Windows.Forms.Timer
            {
                Interval = 700
            };
            _timerUpdateResults.Tick += _updateResults;

            // The grid stays disabled until 200 ms after the first Loaded. The handler removes
            // itself, so a later reload does not repeat the delay.
            _grid.IsEnabled = false;
            Loaded += _searchControl_Loaded;
        }
        #endregion

        #region Event handlers

        private void _searchControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A throwaway DependencyObject is enough to ask whether the designer is running, and
            // in the designer any context is accepted.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                return;
            }
            // A null context leaves the previous target in place.
            if (e.NewValue != null)
            {
                _searchControlTarget = e.NewValue as ISearchControlTarget;
                if (_searchControlTarget == null)
                {
                    throw new InvalidOperationException("Data context must implement ISearchControlTarget");
                }
                // Every new target starts in the unfocused, placeholder state.
                IsInputEnabled = false;
            }
        }

        private void _btnClear_Click(object sender, RoutedEventArgs e)
        {
            if (_searchControlTarget == null)
            {
                return;
            }

            Filter = string.Empty;
            // Clearing pushes the empty filter at once instead of waiting for the timer.
            _updateResults(this, null);
            _textBox.Focus();
        }

        private void _grid_LostFocus(object sender, RoutedEventArgs e)
        {
            IsInputEnabled = false;
        }

        private void _grid_GotFocus(object sender, RoutedEventArgs e)
        {
            IsInputEnabled = true;
        }

        private async void _searchControl_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -=_searchControl_Loaded;
            
            //There is an opening animation pending, and since this is a small animation duration, a delay is added here.
            await Task.Delay(200);
            _grid.IsEnabled = true;

        }
        
        private void _updateResults(object sender, EventArgs e)
        {
            StopTimerAndUpdateFilter();
        }

        private void _textBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Return commits the current text without waiting for the delay.
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                StopTimerAndUpdateFilter();
            }
        }
        #endregion

        #region Private methods   

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void StopTimerAndUpdateFilter()
        {
            // Stopping first keeps a pending tick from pushing the same text a second time.
            _timerUpdateResults.Stop();
            _searchControlTarget.Filter = _filter;
        }

        #endregion

    }
}
