/*
 * Describes one menu entry with text, command, optional tooltip and a child list that starts empty
 * and is filled by adding to it.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace Ixdalin.MapView.Core.Desktop.Models
{
    public class MenuItem
    {
        public string Text { get; set; }

        public List<MenuItem> Children { get; }

        public ICommand Command { get; set; }

        public bool IsEnabled { get; }

        public string ToolTip { get; set; }

        /// <summary>
        /// The default empty tooltip, or one of only whitespace, leaves tooltips off.
        /// </summary>
        public bool IsToolTipEnabled => !string.IsNullOrWhiteSpace(ToolTip);

        public MenuItem(string item, bool isEnabled = true, string toolTip = "")
        {
            Text = item;
            Children = new List<MenuItem>();
            IsEnabled = isEnabled;
            ToolTip = toolTip;
        }
    }
}
