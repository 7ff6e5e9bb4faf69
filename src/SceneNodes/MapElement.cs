/*
 * Scene node placed on a map, which adds an optional visual, optional module info, a property
 * dictionary derived from that info, and a free Tag object. The name shown comes from the info
 * unless the info asks for the default, and changes inside the visual are raised again as a change
 * of Visual so bindings refresh. The From methods build a new MapElement from an existing node,
 * sharing its visual, info, commands and tag instances.
 */
#nullable enable annotations

using System;
using System.Collections.Generic;
using Ixdalin.MapView.Client.Models;
using Ixdalin.MapView.Core.Annotations;
using Ixdalin.MapView.Core.Commands;
using Ixdalin.MapView.Core.Desktop.ViewModels;
using Ixdalin.MapView.Core.SceneNodes;

namespace Ixdalin.MapView.Core.Desktop.SceneNodes
{
    public class MapElement : SceneNode
    {
        /// <summary>
        /// An Info whose Name equals this value makes Name fall back to the name given at
        /// construction.
        /// </summary>
        public const string UseDefaultKey = "@useDefault";

        private SceneNodeVisual? _visual;

        private SceneNodeInfo? _info;
        private IDictionary<string, string>? _properties;

        public MapElement([NotNull] string id,
                          [CanBeNull] string? parentId,
                          [NotNull] string moduleId,
                          [NotNull] string name,
                          [NotNull] string typeId,
                          [NotNull] string typeName,
                          [CanBeNull] string? deviceFamily,
                          [CanBeNull] string description,
                          [NotNull] CommandDescriptor[] commands,
                          [NotNull] SceneNodeCategory category,
                          [CanBeNull] SceneNodeVisual? visual = null,
                          [CanBeNull] SceneNodeInfo? sceneNodeInfo = null)
            : base(id, parentId, moduleId, name, typeId, typeName, deviceFamily, description, category, commands)
        {
            Visual = visual;
            Info = sceneNodeInfo;
            // Properties is filled here so it already holds a dictionary, empty when there is no
            // Info, before any caller reads it.
            UpdateProperties();
        }

        public SceneNodeVisual? Visual
        {
            get => _visual;
            set
            {
                // The listener moves to the new visual only when the value actually changes;
                // removing it before adding keeps one subscription if the same visual is attached
                // again.
                var oldVisual = _visual;
                if (SetProperty(ref _visual, value))
                {
                    if (oldVisual is not null)
                        oldVisual.PropertyChanged -= VisualOnPropertyChanged;

                    RegisterChangeListener(_visual);
                }
            }
        }

        public override string Name
        {
            get
            {
                // Show the name from the "Info" to have the chance to update the name by the module.
                return Info is not null && Info.Name != UseDefaultKey ? Info.Name : OriginalName;
            }
        }

        [CanBeNull]
        public SceneNodeInfo? Info
        {
            get => _info;
            set
            {
                // Compared by reference, so assigning the same info object again neither rebuilds
                // Properties nor raises events.
                if (_info == value)
                    return;

                _info = value;
                UpdateProperties();

                OnPropertyChanged(nameof(Info));
                // Name is derived from Info, so its change is announced along with Info.
                OnPropertyChanged(nameof(Name));
            }
        }

        public IDictionary<string, string>? Properties
        {
            get => _properties;
            private set => SetProperty(ref _properties, value);
        }

        [CanBeNull]
        public object? Tag { get; set; }

        /// <summary>
        /// The copy receives other.Name, which may be the Info name, as its own name, and it is
        /// always a plain MapElement, so a RemovedMapElement passed here loses that type.
        /// </summary>
        public static MapElement? From(MapElement? other)
        {
            return other is not null
                ? new MapElement(other.Id, other.ParentId, other.ModuleId, other.Name, other.TypeId, other.TypeName, other.DeviceFamily, other.Description, other.Commands, other.Category, other.Visual, other.Info)
                {
                    Tag = other.Tag,
                }
                : null;
        }

        public static MapElement From(ISceneNode other)
        {
            if (other is null)
                throw new ArgumentNullException(nameof(other));

            // A node that is not a MapElement is copied without visual or info, so its Properties
            // end up empty.
            return other is MapElement mapElement
                ? From(mapElement)
                : new MapElement(other.Id, other.ParentId, other.ModuleId, other.Name, other.TypeId, other.TypeName, other.DeviceFamily, other.Description, other.Commands, other.Category);
        }

        public void UpdateProperties()
        {
            Properties = Info is not null
                ? PropertiesHelper.GetProperties(Info)
                : new Dictionary<string, string>();
        }

        public override string ToString()
        {
            return $"{Name} ({Id})";
        }

        private void RegisterChangeListener(System.ComponentModel.INotifyPropertyChanged? visual)
        {
            if (visual is null)
                return;

            visual.PropertyChanged -= VisualOnPropertyChanged;
            visual.PropertyChanged += VisualOnPropertyChanged;
        }

        private void VisualOnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(Visual));
        }
    }
}
