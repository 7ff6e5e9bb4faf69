/*
 * Stands in for the MaterialDesignThemes.Wpf library's Snackbar: it takes the messages of its
 * MessageQueue one at a time and shows each for a few seconds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Shows MessageQueue's messages one at a time: ShowNext dequeues one into Message, sets
    /// IsActive and starts the timer, whose tick clears both and shows the next.
    /// </summary>
    public class Snackbar : Control
    {
        /// <summary>
        /// Fixed here, while the library's queue takes the display duration in its constructor.
        /// </summary>
        private static readonly TimeSpan _displayDuration = TimeSpan.FromSeconds(3);

        private readonly DispatcherTimer _timer;

        public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(
            nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
            new PropertyMetadata(null, OnMessageQueueChanged));

        private static readonly DependencyPropertyKey _messagePropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(Message), typeof(object), typeof(Snackbar), new PropertyMetadata(null));

        public static readonly DependencyProperty MessageProperty = _messagePropertyKey.DependencyProperty;

        /// <summary>
        /// Read-only here, unlike the library, where IsActive can be set, also from XAML.
        /// </summary>
        private static readonly DependencyPropertyKey _isActivePropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(IsActive), typeof(bool), typeof(Snackbar), new PropertyMetadata(false));

        public static readonly DependencyProperty IsActiveProperty = _isActivePropertyKey.DependencyProperty;

        static Snackbar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(typeof(Snackbar)));
        }

        public Snackbar()
        {
            _timer = new DispatcherTimer { Interval = _displayDuration };
            _timer.Tick += (_, __) =>
            {
                _timer.Stop();
                SetValue(_isActivePropertyKey, false);
                SetValue(_messagePropertyKey, null);
                ShowNext();
            };
        }

        /// <summary>
        /// The queue whose messages are shown.
        /// </summary>
        public SnackbarMessageQueue MessageQueue
        {
            get => (SnackbarMessageQueue)GetValue(MessageQueueProperty);
            set => SetValue(MessageQueueProperty, value);
        }

        /// <summary>
        /// The message shown now.
        /// </summary>
        public object Message => GetValue(MessageProperty);

        /// <summary>
        /// True while a message is shown.
        /// </summary>
        public bool IsActive => (bool)GetValue(IsActiveProperty);

        private static void OnMessageQueueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var snackbar = (Snackbar)d;
            if (e.OldValue is SnackbarMessageQueue oldQueue)
                oldQueue.MessageEnqueued -= snackbar.OnMessageEnqueued;
            if (e.NewValue is SnackbarMessageQueue newQueue)
            {
                newQueue.MessageEnqueued += snackbar.OnMessageEnqueued;
                snackbar.ShowNext();
            }
        }

        private void OnMessageEnqueued(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(ShowNext));
        }

        /// <summary>
        /// Shows the next waiting message unless one is shown now.
        /// </summary>
        private void ShowNext()
        {
            if (IsActive || MessageQueue == null || !MessageQueue.TryDequeue(out var message))
            {
                return;
            }

            SetValue(_messagePropertyKey, message);
            SetValue(_isActivePropertyKey, true);
            _timer.Start();
        }
    }
}
