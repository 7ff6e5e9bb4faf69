/*
 * Refreshes a non-root scene node's overlays, background colour and tooltip from the state model
 * that the repository returns for the node. From the model's state visuals it keeps one per style
 * and anchor pair, choosing the lowest priority, and turns each into an icon overlay. An
 * intrusion-area entry or a ready-to-arm entry then selects which visual supplies the background
 * colour. The same selection decides whether a tooltip is built from the visuals' localized names.
 */
using System;
using System.Linq;
using Ixdalin.MapView.Core.Annotations;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Serilog;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core.Desktop.States
{
    /// <summary>
    /// A scene node visual processor that processes displaying of states in a visual.
    /// </summary>
    public class StateVisualProcessor : ISceneNodeVisualProcessor
    {
        private static readonly ILogger _logger = Log.ForContext<StateVisualProcessor>();
        private readonly IStatesRepository _statesRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="StateVisualProcessor"/> class.
        /// </summary>
        /// <param name="statesRepository">The repository to query states from.</param>
        public StateVisualProcessor([NotNull] IStatesRepository statesRepository)
        {
            _statesRepository = statesRepository ?? throw new ArgumentNullException(nameof(statesRepository));
        }

        /// <inheritdoc />
        public async Task ProcessAsync([NotNull] SceneNodeVisual sceneNodeVisual)
        {
            if (sceneNodeVisual == null)
            {
                throw new ArgumentNullException(nameof(sceneNodeVisual));
            }

            if (sceneNodeVisual.IsRootNode)
            {
                return;
            }

            // A null model means no state is known, so the tooltip is set to the unknown-state
            // text and the existing overlays and background are left untouched.
            var stateModel = await _statesRepository.GetAsync(sceneNodeVisual.SceneNodeId);
            if (stateModel == null)
            {
                _logger.Warning($"Failed to find states for {sceneNodeVisual.SceneNodeId}");
                //Update Tooltip
                sceneNodeVisual.Tooltip = Properties.Resources.ArmingState_Unknown;
                return;
            }

            _logger.Debug($"StateVisualProcessor: Found state model {stateModel.StateTypeId}={stateModel.State.Value} for {sceneNodeVisual.SceneNodeId}");
            // Aggregate keeps the visual with the smaller Priority, and on equal priorities it
            // keeps the later one. For example, priorities 3 and 1 sharing Style and Anchor leave
            // the priority 1 visual.
            var visuals = stateModel.StateVisuals
                .GroupBy(
                    e => new { e.Specification.Style, e.Specification.Anchor },
                    (key, group) => group.Aggregate((first, second) => first.Specification.Priority < second.Specification.Priority ? first : second));

            // clear previous state visuals
            sceneNodeVisual.Overlays.Clear();

            sceneNodeVisual.UpdateState(stateModel.State.TypeId, stateModel.State.Value);
            foreach (var visual in visuals)
            {
                // A per-type override, looked up by the node's type id, replaces the whole
                // specification, and the base one is used when no override exists.
                var specification = visual.Specification.GetOverride(sceneNodeVisual.SceneNodeTypeId) ?? visual.Specification;

                // Colour-only specifications are built with no IconSet, so they add no overlay but
                // can still set the background below.
                if (specification.IconSet != null)
                {
                    var overlay = new SceneNodeOverlay(specification.LocalizedName, visual.LastChanged, specification.IconSet, specification.Style, specification.Anchor);
                    _logger.Debug($"ProcessAsync: adding visual overlay for {specification.Descriptor}, Node Id={sceneNodeVisual.SceneNodeId}, " +
                        $"style={specification.Style}, anchor={specification.Anchor}");
                    sceneNodeVisual.Overlays.Add(overlay);
                }
            }

            if (stateModel.StateVisuals.Any())
            {
                // A null result here means no intrusion-area or ready-to-arm entry exists. In that
                // case both the background and the tooltip are left unchanged.
                StateVisual visual = GetVisualState(stateModel);
                if (visual != null)
                {
                    var color = visual.Specification.BackgroundColor;
                    // A null colour leaves the background as it is, and an equal colour is not
                    // reassigned.
                    if (color.HasValue && sceneNodeVisual.BackgroundColor != color.Value)
                    {
                        _logger.Debug($"Setting new visual background color {color}");
                        sceneNodeVisual.BackgroundColor = color.Value;
                    }

                    var states = stateModel.StateVisuals;
                    // Only when the list holds exactly these two entries is the ready-to-arm one
                    // dropped from the tooltip. The filter reassigns the local variable and leaves
                    // the model's list as it was.
                    if (states.Count == 2 &&
                        states.Exists(item => IsReadyToArmState(item)) &&
                        states.Exists(item => IsArmedState(item)))
                    {
                        states = states.Where(item => IsArmedState(item))
                            .ToList();
                    }

                    // Names are joined one per line and sorted by state key. LocalizedName falls
                    // back to the descriptor's StateValue, so a name is empty only if both are
                    // empty.
                    var toolTipText = string.Join(
                        "\n",
                        from state in states
                        where !string.IsNullOrEmpty(state.Specification.LocalizedName)
                        orderby state.Specification.Descriptor.StateKey
                        select state.Specification.LocalizedName);

                    // An empty result keeps whatever tooltip the node already had.
                    if (!string.IsNullOrEmpty(toolTipText))
                    {
                        _logger.Debug($"Setting tool-tip {toolTipText} for item {sceneNodeVisual.SceneNodeId}");
                        //Update Tooltip
                        sceneNodeVisual.Tooltip = toolTipText;
                    }
                    else
                    {
                        _logger.Debug($"No tool-tip for item {sceneNodeVisual.SceneNodeId}");
                    }
                }
            }
        }

        /// <summary>
        /// Determines wheter the visual state for intrusio ready to arm visual is needed or not which is used to avoid showing tooltip icon in the map view screen
        /// </summary>
        private bool IsReadyToArmState(StateVisual item)
        {
            return item.Specification.Descriptor.StateKey == "INTRUSION_AREA_READY_TO_ARM" && item.Specification.Descriptor.StateValue == "READY";
        }

        /// <summary>
        /// Determines whether the visual state represents an intrusion area that is not disarmed.
        /// </summary>
        private bool IsArmedState(StateVisual item)
        {
            // Any intrusion-area value other than the disarmed one counts as armed, including
            // values that are not known here.
            return item.Specification.Descriptor.StateKey == "INTRUSION_AREA" && item.Specification.Descriptor.StateValue != "AREA_DISARMED";
        }

        /// <summary>
        /// Determines the visual state to be used follwing the business rules.
        /// </summary>
        /// <param name="stateModel">stateModel used to determine the visual state</param>
        /// <returns>StateVisual to be used</returns>
        private static StateVisual GetVisualState(StateModel stateModel)
        {
            // Only the first entry for each key is considered if duplicates exist.
            StateVisual armingStateVisual = stateModel.StateVisuals.FirstOrDefault(x => x.Specification.Descriptor.StateKey == "INTRUSION_AREA");
            StateVisual readyToArmVisual = stateModel.StateVisuals.FirstOrDefault(x => x.Specification.Descriptor.StateKey == "INTRUSION_AREA_READY_TO_ARM");

            // When there is no arming entry, the ready-to-arm visual is returned, and this can be
            // null.
            if (armingStateVisual == null)
                return readyToArmVisual;

            // A disarmed area prefers the ready-to-arm visual and falls back to the disarmed one
            // when none exists.
            if (armingStateVisual.Specification.Descriptor.StateValue == "AREA_DISARMED")
                return readyToArmVisual ?? armingStateVisual;

            // Any other arming value makes the arming visual win over ready-to-arm.
            return armingStateVisual;
        }
    }
}
