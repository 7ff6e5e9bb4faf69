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
    public class Snackbar : Control
    {
        private static readonly TimeSpan DisplayDuration = TimeSpan.FromSeconds(3);

        private readonly DispatcherTimer _timer;

        public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(
            nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
            new PropertyMetadata(null, OnMessageQueueChanged));

        private static readonly DependencyPropertyKey MessagePropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(Message), typeof(object), typeof(Snackbar), new PropertyMetadata(null));

        public static readonly DependencyProperty MessageProperty = MessagePropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey IsActivePropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(IsActive), typeof(bool), typeof(Snackbar), new PropertyMetadata(false));

        public static readonly DependencyProperty IsActiveProperty = IsActivePropertyKey.DependencyProperty;

        static Snackbar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(typeof(Snackbar)));
        }

        public Snackbar()
        {
            _timer = new DispatcherTimer { Interval = DisplayDuration };
            _timer.Tick += (_, __) =>
            {
                _timer.Stop();
                SetValue(IsActivePropertyKey, false);
                SetValue(MessagePropertyKey, null);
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
                return;

            SetValue(MessagePropertyKey, message);
            SetValue(IsActivePropertyKey, true);
            _timer.Start();
        }
    }
}
