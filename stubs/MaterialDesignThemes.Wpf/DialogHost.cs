/*
 * Stands in for the MaterialDesignThemes.Wpf library's DialogHost. A loaded host is found by its
 * Identifier; Show puts the dialog content over the host's own content and returns a task that
 * completes with the parameter of CloseDialogCommand when the dialog is closed. A host shows one
 * dialog at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    public class DialogHost : ContentControl
    {
        /// <summary>
        /// The hosts that are loaded now, searched by <see cref="Show(object, object)"/>.
        /// </summary>
        private static readonly List<DialogHost> _loadedHosts = new List<DialogHost>();

        private TaskCompletionSource<object> _dialogTask;
        private DialogClosingEventHandler _closingHandler;

        /// <summary>
        /// Closes the open dialog of the host it is routed to; the command parameter becomes the
        /// result of <see cref="Show(object, object)"/>.
        /// </summary>
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand(nameof(CloseDialogCommand), typeof(DialogHost));

        public static readonly DependencyProperty IdentifierProperty = DependencyProperty.Register(
            nameof(Identifier), typeof(object), typeof(DialogHost));

        private static readonly DependencyPropertyKey _isOpenPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(IsOpen), typeof(bool), typeof(DialogHost), new PropertyMetadata(false));

        public static readonly DependencyProperty IsOpenProperty = _isOpenPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey _dialogContentPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(DialogContent), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        public static readonly DependencyProperty DialogContentProperty = _dialogContentPropertyKey.DependencyProperty;

        static DialogHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
            CommandManager.RegisterClassCommandBinding(typeof(DialogHost),
                new CommandBinding(CloseDialogCommand, OnCloseDialogExecuted, OnCloseDialogCanExecute));
        }

        public DialogHost()
        {
            Loaded += (_, __) =>
            {
                if (!_loadedHosts.Contains(this))
                    _loadedHosts.Add(this);
            };
            Unloaded += (_, __) => _loadedHosts.Remove(this);
        }

        /// <summary>
        /// The name callers pass to <see cref="Show(object, object)"/> to reach this host.
        /// </summary>
        public object Identifier
        {
            get => GetValue(IdentifierProperty);
            set => SetValue(IdentifierProperty, value);
        }

        /// <summary>
        /// True while a dialog is shown.
        /// </summary>
        public bool IsOpen => (bool)GetValue(IsOpenProperty);

        /// <summary>
        /// The content of the open dialog.
        /// </summary>
        public object DialogContent => GetValue(DialogContentProperty);

        /// <summary>
        /// Shows <paramref name="content"/> in the loaded host named <paramref name="dialogIdentifier"/>.
        /// </summary>
        public static Task<object> Show(object content, object dialogIdentifier)
        {
            return Show(content, dialogIdentifier, null);
        }

        /// <summary>
        /// Shows <paramref name="content"/> in the loaded host named <paramref name="dialogIdentifier"/>;
        /// <paramref name="closingEventHandler"/> is called when the dialog closes.
        /// </summary>
        public static Task<object> Show(object content, object dialogIdentifier, DialogClosingEventHandler closingEventHandler)
        {
            var host = _loadedHosts.FirstOrDefault(h => Equals(h.Identifier, dialogIdentifier))
                ?? throw new InvalidOperationException($"No loaded DialogHost has the Identifier '{dialogIdentifier}'.");
            if (host.IsOpen)
            {
                throw new InvalidOperationException($"The DialogHost '{dialogIdentifier}' is already open.");
            }

            host._dialogTask = new TaskCompletionSource<object>();
            host._closingHandler = closingEventHandler;
            host.SetValue(_dialogContentPropertyKey, content);
            host.SetValue(_isOpenPropertyKey, true);
            // The dialog's buttons asked CloseDialogCommand before they were inside the host;
            // ask again once the content is in place, as the library does when it opens a dialog.
            CommandManager.InvalidateRequerySuggested();
            return host._dialogTask.Task;
        }

        private void Close(object parameter)
        {
            var task = _dialogTask;
            var handler = _closingHandler;
            _dialogTask = null;
            _closingHandler = null;
            SetValue(_isOpenPropertyKey, false);
            SetValue(_dialogContentPropertyKey, null);

            handler?.Invoke(this, new DialogClosingEventArgs());
            task?.TrySetResult(parameter);
        }

        private static void OnCloseDialogCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // A closed host lets the command go on to an outer host.
            if (((DialogHost)sender).IsOpen)
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        private static void OnCloseDialogExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var host = (DialogHost)sender;
            if (!host.IsOpen)
            {
                return;
            }

            host.Close(e.Parameter);
            e.Handled = true;
        }
    }
}
