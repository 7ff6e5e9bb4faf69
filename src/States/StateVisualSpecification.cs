using System;
using System.Collections.Generic;
using System.Windows.Media;
using Ixdalin.MapView.Core.Annotations;
using Ixdalin.MapView.Core.Desktop.SceneNodes;

namespace Ixdalin.MapView.Core.Desktop.States
{
    /// <summary>
    /// Provides additional description for visual representation of states.
    /// </summary>
    public class StateVisualSpecification
    {
        private string _localizedName;
        private readonly Dictionary<string, StateVisualSpecification> _overrideSpecifications;

        /// <summary>
        /// Initializes a new instance of the <see cref="StateVisualSpecification"/> class.
        /// </summary>
        /// <param name="descriptor">The descriptor to associate with specification.</param>
        /// <param name="iconSet">The icons to display for the state.</param>
        /// <param name="style">The type of display style.</param>
        /// <param name="anchor">The anchor to region of scene node.</param>
        /// <param name="overrideSpecs">The type dependent overrides of specifications.</param>
        /// <param name="priority">Order in which styles are applied. Should be unique within one SceneNode.</param>
        /// <param name="backgroundColor">The background color to use when displaying the scene node in the given state</param>
        public StateVisualSpecification(
            [NotNull] StateDescriptor descriptor,
            [NotNull] IconSet iconSet,
            OverlayStyle style,
            OverlayAnchorStyle anchor = OverlayAnchorStyle.None,
            ICollection<Tuple<string, StateVisualSpecification>> overrideSpecs = null,
            int priority = 0,
            Color? backgroundColor = null)
        {
            Descriptor = descriptor ?? throw new ArgumentNullException(nameof(descriptor));
            Style = style;
            Anchor = anchor;
            IconSet = iconSet ?? throw new ArgumentNullException(nameof(iconSet));
            BackgroundColor = backgroundColor;
            if (overrideSpecs != null)
            {
                _overrideSpecifications = new Dictionary<string, StateVisualSpecification>(StringComparer.OrdinalIgnoreCase);
                foreach (var overrideSpecification in overrideSpecs)
                {
                    _overrideSpecifications[overrideSpecification.Item1] = overrideSpecification.Item2;
                }
            }

            Priority = priority;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StateVisualSpecification"/> class.
        /// </summary>
        /// <param name="descriptor">The descriptor to associate with specification.</param>
        /// <param name="backgroundColor">The background color to use when displaying the scene node in the given state</param>
        /// <param name="priority">Order in which styles are applied. Should be unique within one SceneNode.</param>
        public StateVisualSpecification(
            [NotNull] StateDescriptor descriptor,
            Color backgroundColor,
            int priority = 0)
        {
            Descriptor = descriptor ?? throw new ArgumentNullException(nameof(descriptor));
            BackgroundColor = backgroundColor;
            IconSet = null;
            Priority = priority;
        }

        /// <summary>
        /// Gets the state descriptor.
        /// </summary>
        [NotNull]
        public StateDescriptor Descriptor { get; }

        /// <summary>
        /// Gets the type of display.
        /// </summary>
        public OverlayStyle Style { get; }


        /// <summary>
        /// Gets the anchor to region of scene node.
        /// </summary>
        public OverlayAnchorStyle Anchor { get; }


        /// <summary>
        /// Gets the icons.
        /// </summary>
        [NotNull]
        public IconSet IconSet { get; }

        /// <summary>
        /// Order in which styles are applied. Should be unique within one SceneNode
        /// </summary>
        public int Priority { get; }

        /// <summary>
        /// Gets or sets the localized name.
        /// </summary>
        [NotNull]
        public string LocalizedName
        {
            get => _localizedName ?? Descriptor.StateValue;
            set => _localizedName = value;
        }

        /// <summary>
        /// Gets the background color that should be used when the scene node is in the stat this visual state is connected to.
        /// If null then the background color should not be changed by this viasual state.
        /// </summary>
        public Color? BackgroundColor { get; }

        /// <summary>
        /// Gets specification override for given type.
        /// </summary>
        /// <param name="type">The type scene node, i.e. Alarms, IntrusionRoot, Camera, etc.</param>
        /// <returns>Returns instance of <see cref="StateVisualSpecification"/> or null.</returns>
        public StateVisualSpecification GetOverride(string type)
        {
            if (type != null && _overrideSpecifications != null)
            {
                if (_overrideSpecifications.TryGetValue(type, out var specification))
                {
                    return specification;
                }
            }

            return null;
        }
    }
}
