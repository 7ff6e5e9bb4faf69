/*
 * Base map node that stores identity, type, module and category data, checks them on construction
 * and holds the commands that can be run on the node. The name has a virtual getter so a subclass
 * can show another name, while OriginalName always returns the stored value. UpdateCommands looks
 * up the owning module through the shared ExtensionManager instance and asks its command provider
 * for the commands of this node's Id.
 */
#nullable enable annotations

using System;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.MapView.Core.Annotations;
using Ixdalin.MapView.Core.Commands;
using Ixdalin.MapView.Core.Desktop.Extensions;
using Ixdalin.MapView.Core.SceneNodes;

namespace Ixdalin.MapView.Core.Desktop.SceneNodes
{
    public class SceneNode : BindableBase, ISceneNode
    {
        private CommandDescriptor[] _commands;
        private string _name;

        public SceneNode([NotNull] string id,
                         [CanBeNull] string? parentId,
                         [NotNull] string moduleId,
                         [NotNull] string name,
                         [NotNull] string typeId,
                         [NotNull] string typeName,
                         [CanBeNull] string? deviceFamily,
                         [CanBeNull] string description,
                         [NotNull] SceneNodeCategory category,
                         [NotNull] CommandDescriptor[] commands)
        {
            // Id, name and module id must be non-empty, while typeId and typeName only have to be
            // non-null, so an empty type id is accepted.
            if (string.IsNullOrEmpty(id))
                throw new ArgumentNullException(nameof(id));

            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));

            if (string.IsNullOrEmpty(moduleId))
                throw new ArgumentNullException(nameof(moduleId));

            Id = id;
            ParentId = parentId;
            ModuleId = moduleId;
            Name = name;
            TypeId = typeId ?? throw new ArgumentNullException(nameof(typeId));
            TypeName = typeName ?? throw new ArgumentNullException(nameof(typeName));
            DeviceFamily = deviceFamily;
            Description = description;
            Category = category;
            // A null commands array becomes an empty one, so Commands is never null after
            // construction.
            _commands = commands ?? Array.Empty<CommandDescriptor>();
        }

        [NotNull]
        public string Id { get; }

        [CanBeNull]
        public string? ParentId { get; }

        [NotNull]
        public string ModuleId { get; }

        [NotNull]
        public virtual string Name
        {
            get => _name;
            // Setting the name raises no change notification.
            set => _name = value;
        }


        /// <summary>
        /// Reads the backing field directly and so skips any override of Name.
        /// </summary>
        public string? OriginalName => _name;

        [NotNull]
        public string TypeId { get; }

        [NotNull]
        public string TypeName { get; }

        [CanBeNull]
        public string? DeviceFamily { get; }

        [NotNull]
        public SceneNodeCategory Category { get; }

        [CanBeNull] public string? Description { get; }

        [NotNull]
        public CommandDescriptor[] Commands
        {
            get => _commands;
            set => SetProperty(ref _commands, value);
        }

        public virtual async Task UpdateCommands()
        {
            // ModuleId must be a GUID string, or the Guid constructor throws FormatException while
            // the modules are searched.
            var module = ExtensionManager.Instance.Modules.FirstOrDefault(x => x.ModuleId == new Guid(ModuleId));

            if (module?.CommandProvider is not null)
            {
                // Assigned through the property, so bindings see the new commands; with no
                // matching module or no command provider the old commands stay.
                Commands = (await module.CommandProvider.GetCommandsByDeviceId(Id!)).ToArray();
            }
        }

        public override string ToString()
        {
            return $"{Name} ({Id})";
        }
    }
}
