/*
 * Immutable description of one access-control area, with its parent, reader ids and counts,
 * checked once in the constructor.
 */
using System;
using System.Collections.Generic;
using Ixdalin.MapView.Core.Annotations;
using Ixdalin.MapView.Core.Areas;

namespace Ixdalin.MapView.Core.Desktop.Areas
{
    public class AccessArea : IAccessArea
    {
        public AccessArea(string id, string parentId, string moduleId, string name, string typeName, string description, IEnumerable<string> readerIds, int maxNo, int count, bool isArmed)
        {
            // id, name and typeName must be non-empty, and an empty string throws
            // ArgumentNullException just as null does. parentId and description may be null or
            // empty.
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentNullException(nameof(typeName));
            }

            Id = id;
            ParentId = parentId;
            ModuleId = moduleId;
            Name = name;
            TypeName = typeName;
            Description = description;
            // The reader ids are copied into a new list, so later changes to the passed sequence
            // do not show here. A null sequence makes the List constructor throw
            // ArgumentNullException.
            ReaderIds = new List<string>(readerIds);
            // maxNo, count and isArmed are stored as given, with no check that count stays within
            // maxNo.
            MaxNo = maxNo;
            Count = count;
            IsArmed = isArmed;
        }


        /// <inheritdoc />
        [NotNull]
        public string Id { get; }

        /// <inheritdoc />
        [CanBeNull]
        public string ParentId { get; }

        /// <inheritdoc />
        [NotNull]
        public string ModuleId { get; }

        /// <inheritdoc />
        [NotNull]
        public virtual string Name { get; }

        /// <inheritdoc />
        [CanBeNull]
        public string TypeName { get; }

        /// <inheritdoc />
        [CanBeNull]
        public string Description { get; }

        /// <inheritdoc />
        public IEnumerable<string> ReaderIds { get; }


        /// <inheritdoc />
        public int MaxNo { get; }


        /// <inheritdoc />
        public int Count { get; }

        /// <inheritdoc />
        public bool IsArmed { get; }

        /// <inheritdoc />
        public override string ToString()
        {
            // Uses the virtual Name, so a derived class that overrides it changes this text; for
            // example, Name "Main Hall" and Id "A1" give "Main Hall (A1)".
            return Name + " (" + Id + ")";
        }
    }
}
