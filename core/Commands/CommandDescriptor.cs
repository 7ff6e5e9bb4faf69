/*
 * A command a device or area offers, as shown in its menu. Two descriptors are equal when they
 * name the same command (Id, Name, Group) in the same executable state, so the command lists of
 * several devices can be intersected for a menu that acts on all of them; the explanatory texts
 * (Description, ReasonText) may differ per device and do not count.
 */
using System;

namespace Ixdalin.MapView.Core.Commands
{
    /// <summary>
    /// Describes an executable command.
    /// </summary>
    public class CommandDescriptor : IEquatable<CommandDescriptor>
    {
        public CommandDescriptor(string id, string name, string group, string description, bool canExecute, string reasonText)
        {
            Id = string.IsNullOrEmpty(id) ? throw new ArgumentNullException(nameof(id)) : id;
            Name = name;
            Group = group;
            Description = description;
            CanExecute = canExecute;
            ReasonText = reasonText;
        }

        /// <summary>
        /// The command type id.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// The menu text.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The group the command belongs to; menus separate consecutive groups.
        /// </summary>
        public string Group { get; }

        /// <summary>
        /// What the command does.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// True when the command can be executed now.
        /// </summary>
        public bool CanExecute { get; }

        /// <summary>
        /// Why the command can or cannot be executed now; may be empty.
        /// </summary>
        public string ReasonText { get; }

        public bool Equals(CommandDescriptor other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Id == other.Id && Name == other.Name && Group == other.Group && CanExecute == other.CanExecute;
        }

        public override bool Equals(object obj) => Equals(obj as CommandDescriptor);

        public override int GetHashCode() => HashCode.Combine(Id, Name, Group, CanExecute);
    }
}
