/*
 * Stands in for the MaterialDesignThemes.Wpf library's dialog closing event: the handler a
 * DialogHost.Show caller passes is called when the dialog closes.
 */
using System;

namespace MaterialDesignThemes.Wpf
{
    public delegate void DialogClosingEventHandler(object sender, DialogClosingEventArgs eventArgs);

    public class DialogClosingEventArgs : EventArgs
    {
    }
}
