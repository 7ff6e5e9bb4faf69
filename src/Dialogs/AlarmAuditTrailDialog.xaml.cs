/*
 * Shows the alarm audit trail by creating its view model when the control loads, waiting for it to
 * initialize, and only then binding to it. A WMI query on Win32_ComputerSystem detects virtual
 * machines, and the dialog is widened to 960 on them. The view model is dropped on unload.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixdalin.MapView.Core.Desktop.Dialogs
{
    public partial class AlarmAuditTrailDialog : UserControl
    {
        /// <summary>
        /// Standard constructor 
        /// </summary>
        public AlarmAuditTrailDialog()
        {
            InitializeComponent();
            Loaded += AlarmAuditTrailDialog_Loaded;
            Unloaded += AlarmAuditTrailDialog_Unloaded;
        }

        private async void AlarmAuditTrailDialog_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The previous override cursor is kept so the finally block restores it even if Init
            // throws.
            System.Windows.Input.Cursor? oldCursor = Mouse.OverrideCursor;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                var vm = new AlarmAuditTrailViewModel();
                // Await first to avoid race conditions because of fire and forget pattern.
                await vm.Init();
                // Assigned only after Init completes, so bindings never see a half-loaded view
                // model.
                DataContext = vm;
                if (InVM())
                {
                    Width = 960;
                }
            }
            finally
            {
                Mouse.OverrideCursor = oldCursor;
            }
        }

        private void AlarmAuditTrailDialog_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clearing the context releases the view model; the next Loaded builds a fresh one.
            DataContext = null;
        }

        [SuppressMessage("ReSharper", "AccessToDisposedClosure")]
        private static bool InVM()
        {
            // Any WMI failure, including a missing Manufacturer or Model value whose ToString
            // throws, is swallowed and treated as not virtual.
            try
            {
                using (var searcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystem"))
                {
                    using (var hWmiObjects = searcher.Get())
                    {
                        foreach (var baseObject in hWmiObjects)
                        {
                            var manufacturer = baseObject["Manufacturer"].ToString().ToLower();

                            // Matches a Microsoft manufacturer whose model contains VIRTUAL in any
                            // case, any manufacturer containing "vmware", or a model exactly equal
                            // to "VirtualBox"; for example, manufacturer "VMware, Inc." returns
                            // true.
                            if ((manufacturer == "microsoft corporation" && baseObject["Model"].ToString().ToUpperInvariant().Contains("VIRTUAL")) || manufacturer.Contains("vmware") || baseObject["Model"].ToString() == "VirtualBox")
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
