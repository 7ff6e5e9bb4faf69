/*
 * Lets any WPF element open a compiled help file through the standard Help command. Elements carry
 * a Filename and a Keyword as attached properties. The static constructor binds
 * ApplicationCommands.Help for every FrameworkElement. CanExecute and Executed walk up the visual
 * tree to the nearest Filename and ask HelpFilePathProvider to resolve it to a localized path.
 * ShowHelp opens that file in the Windows Forms help viewer, optionally at a keyword, or shows a
 * message box when no file exists.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Ixdalin.MapView.Core.Desktop.Constants;
using Ixdalin.MapView.Core.Desktop.Properties;
using MWF = System.Windows.Forms;

namespace Ixdalin.MapView.Core.Desktop.Common
{
    public static class HelpAssist
    {
        public static readonly DependencyProperty FilenameProperty;
        
        public static readonly DependencyProperty KeywordProperty;

        /// <summary>
        /// This runs on the first use of any HelpAssist member, such as XAML setting one of the
        /// attached properties, so the class-wide Help binding exists only from that point on.
        /// </summary>
        static HelpAssist()
        {
            FilenameProperty = DependencyProperty.RegisterAttached(
                "Filename",
                typeof(string),
                typeof(HelpAssist));

            KeywordProperty = DependencyProperty.RegisterAttached(
                "Keyword",
                typeof(string),
                typeof(HelpAssist));

            CommandManager.RegisterClassCommandBinding(
                typeof(FrameworkElement),
                new CommandBinding(
                    ApplicationCommands.Help,
                    Executed,
                    CanExecute));
        }

        public static string GetFilename(DependencyObject d)
        {
            return (string)d.GetValue(FilenameProperty);
        }

        public static void SetFilename(DependencyObject d, string value)
        {
            d.SetValue(FilenameProperty, value);
        }

        public static string GetKeyword(DependencyObject d)
        {
            return (string)d.GetValue(KeywordProperty);
        }

        public static void SetKeyword(DependencyObject d, string value)
        {
            d.SetValue(KeywordProperty, value);
        }

        /// <summary>
        /// This can be called directly as well as from the command; a null or empty keyword opens
        /// the file at its default page.
        /// </summary>
        public static void ShowHelp(string helpFilename = HelpConstants.HelpFilename, string keyword = null)
        {
            var helpFilePath = HelpFilePathProvider.Instance.GetHelpPath(helpFilename);
            if (helpFilePath == null)
            {
                MessageBox.Show(Resources.MsgHelpFileWasNotFound);
                return;
            }

            if (!string.IsNullOrEmpty(keyword))
            {
                MWF.Help.ShowHelp(null, helpFilePath, keyword);
            }
            else
            {
                MWF.Help.ShowHelp(null, helpFilePath);
            }
        }

        /// <summary>
        /// CanExecute stays at its default of false unless a Filename is found on the sender or an
        /// ancestor and that name resolves to an existing file, so Help is disabled wherever no
        /// help exists.
        /// </summary>
        private static void CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            if (!(sender is FrameworkElement element))
            {
                return;
            }

            var helpFilename = FindFilename(element);
            var helpFilePath = HelpFilePathProvider.Instance.GetHelpPath(helpFilename);
            if (helpFilePath != null)
            {
                args.CanExecute = true;
            }
        }

        private static void Executed(object sender, ExecutedRoutedEventArgs args)
        {
            var element = args.OriginalSource as DependencyObject;

            var helpFilename = FindFilename(element);
            // Unlike the filename, the keyword is read only from the original source itself and is
            // never looked up on ancestors.
            var helpKeyword = GetKeyword(element);
            ShowHelp(helpFilename, helpKeyword);
        }

        /// <summary>
        /// Returns the first non-empty Filename found on the element or its visual ancestors, or
        /// null once the search has gone past the root.
        /// </summary>
        private static string FindFilename(DependencyObject sender)
        {
            while (true)
            {
                if (sender == null)
                {
                    return null;
                }

                var filename = GetFilename(sender);
                if (!string.IsNullOrEmpty(filename))
                {
                    return filename;
                }

                sender = VisualTreeHelper.GetParent(sender);
            }
        }
    }
}
