using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Ixdalin.MapView.Core.Annotations;
using Ixdalin.MapView.Core.Desktop.States;

namespace Ixdalin.MapView.Core.Desktop.SceneNodes
{
    public class SceneNodeVisual : BindableBase
    {
        #region private members

        private IconSet _iconSet;
        private ObservableCollection<SceneNodeOverlay> _overlays;
        private Color _backgroundColor;
        private string _tooltip;
        private readonly Dictionary<string, string> _dictStates;
        #endregion

        #region constructor

        public SceneNodeVisual(string sceneNodeId, string sceneNodeTypeId, string moduleId, IconSet iconSet, SceneNodeOverlay[] overlays = null, StateModel state = null)
        {
            if (string.IsNullOrEmpty(sceneNodeId))
            {
                throw new ArgumentNullException(nameof(sceneNodeId));
            }

            if (string.IsNullOrEmpty(moduleId))
            {
                throw new ArgumentNullException(nameof(moduleId));
            }

            SceneNodeId = sceneNodeId;
            SceneNodeTypeId = sceneNodeTypeId ?? throw new ArgumentNullException(nameof(sceneNodeTypeId));
            ModuleId = moduleId;
            IconSet = iconSet ?? throw new ArgumentNullException(nameof(iconSet));
            Overlays = overlays != null ? new ObservableCollection<SceneNodeOverlay>(overlays) : new ObservableCollection<SceneNodeOverlay>();
            BackgroundColor = Colors.SlateGray;
            Tooltip = string.Empty;
            _dictStates = new Dictionary<string, string>();

            // Initialize state
            if (state != null)
            {
                foreach (var stateVisual in state.StateVisuals)
                {
                    string stateKey = stateVisual.Specification.Descriptor.StateKey;
                    string stateValue = stateVisual.Specification.Descriptor.StateValue;

                    UpdateState(stateKey, stateValue);
                }
            }
        }
        #endregion

        #region internal methods

        /// <summary>
        /// Method for updating the state of a <see cref="SceneNodeVisual"/>. This method is supposed to be used internally by the <see cref="SceneNodeVisualRepository"/> only.
        /// </summary>
        /// <param name="typeId">State type identifier.</param>
        /// <param name="value">A new value of the target SceneNode.</param>
        internal void UpdateState(string typeId, string value)
        {
            _dictStates[typeId] = value;
        }
        #endregion

        #region public methods

        /// <summary>
        /// Method for determining whether the <see cref="SceneNodeVisual"/> supplied with specific value of the given type.
        /// </summary>
        /// <param name="typeId">State type identifier.</param>
        /// <param name="value">Expected value of the target SceneNode.</param>
        public bool HasStateValue(string typeId, string value)
        {
            return _dictStates.TryGetValue(typeId, out string val) && val == value;
        }
        #endregion

        #region public properties

        /// <summary>
        /// List of states of current <see cref="SceneNodeVisual">SceneNode</see>.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> States => _dictStates.ToList();

        /// <summary>
        /// Gets Id of the corresponding scene node
        /// </summary>
        [NotNull]
        public string SceneNodeId { get; }

        /// <summary>
        /// Gets SceneNode type ID
        /// </summary>
        [NotNull]
        public string SceneNodeTypeId { get; }

        /// <summary>
        /// Gets Module ID
        /// </summary>
        [NotNull]
        public string ModuleId { get; }

        /// <summary>
        /// Gets or sets the icon set. Also, see <see cref="IconSetOverride"/>
        /// </summary>
        [NotNull]
        public IconSet IconSet
        {
            get => IconSetOverride ?? _iconSet;
            set => SetProperty(ref _iconSet, value);
        }

        /// <summary>
        /// Gets the IconSet overriding the scene node's primary IconSet.
        /// </summary>
        [CanBeNull]
        public IconSet IconSetOverride
        {
            get
            {
                var iconSetOverride = Overlays.FirstOrDefault(e => e.Style == OverlayStyle.MainIconOverride);
                return iconSetOverride?.IconSet;
            }
        }

        /// <summary>
        /// Gets or sets SceneNode overlays
        /// </summary>
        [NotNull]
        public ObservableCollection<SceneNodeOverlay> Overlays
        {
            get => _overlays;
            set
            {
                if (SetProperty(ref _overlays, value))
                {
                    OnPropertyChanged(nameof(IconSet));
                    OnPropertyChanged(nameof(IconSetOverride));
                }
            }
        }

        /// <summary>
        /// Gets or sets the background color of the related <see cref="SceneNode"/> element.
        /// </summary>
        public Color BackgroundColor
        {
            get => _backgroundColor;
            set => SetProperty(ref _backgroundColor, value);
        }

        /// <summary>
        /// Gets or sets custom tooltip of the related <see cref="SceneNode"/> element.
        /// </summary>
        public string Tooltip
        {
            get => _tooltip;
            set => SetProperty(ref _tooltip, value);
        }

        public bool IsRootNode => SceneNodeId.StartsWith("ROOT-")
                                        && SceneNodeId.EndsWith("-ID");
        #endregion

        public override string ToString()
        {
            var sOverlays = Overlays.Any() ? string.Join(",", Overlays.Select(e => e.ToString())) : "<empty>";
            return $"[{SceneNodeId}: {SceneNodeTypeId}] {sOverlays}";
        }
    }

}
