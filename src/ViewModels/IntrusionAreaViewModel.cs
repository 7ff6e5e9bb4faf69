/*
 * Holds the display state of one intrusion area of a panel and raises property change
 * notifications, including for values derived from other properties. Setting ArmingState or
 * IsReadyToArm recomputes StateText from the arming state, and setting DefaultCommand or
 * IsSelected re-announces the command and menu button visibility. Selecting the area asks the
 * scene list mediator to highlight the scene node with this area's Id on the current map. The
 * constructor rejects null or empty ids and names and routes initial values through the setters so
 * the same side effects run.
 */
using System;
using Ixdalin.MapView.Core.Areas;
using Ixdalin.MapView.Core.Commands;
using Ixdalin.MapView.Core.Desktop.Areas;
using Ixdalin.MapView.Core.Desktop.Mediator;
using Ixdalin.MapView.Core.Desktop.Manager;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    public class IntrusionAreaViewModel : BindableBase
    {
        #region backing fields

        private AreaArmingStates _armingState;
        private bool _isReadyToArm;
        private string _stateText;
        private CommandDescriptor _defaultCommand;
        private AlarmProcessingState _alarmProcessingState;
        private string _alarmProcessingStateToolTip;
        private bool _isFocused;
        private bool _isSelected;
        private bool _isBusy;
        #endregion

        #region public properties

        public string Id { get; set; }

        public string PanelId { get; set; }

        public string PanelName { get; set; }

        /// <summary>
        /// Only read by ToString.
        /// </summary>
        private int AreaNumber { get; }

        public string AreaName { get; }

        public AreaArmingStates ArmingState
        {
            get => _armingState;
            set
            {
                SetProperty(ref _armingState, value);

                // Runs on every set, even when the value is unchanged; UpdateStateText only
                // assigns when the text differs.
                UpdateStateText();
            }
        }

        public bool IsReadyToArm
        {
            get => _isReadyToArm;
            set
            {
                SetProperty(ref _isReadyToArm, value);

                UpdateStateText();
            }
        }

        /// <summary>
        /// Panel name over area name, e.g. "Panel 1" and "Hall" give two lines: "Panel 1" then
        /// "Hall".
        /// </summary>
        public string PanelAreaName => PanelName + Environment.NewLine + AreaName;

        public string StateText
        {
            get => _stateText;
            private set { SetProperty(ref _stateText, value); }
        }

        public CommandDescriptor DefaultCommand
        {
            get => _defaultCommand;
            set
            {
                SetProperty(ref _defaultCommand, value);
                // The derived properties have no backing field, so bindings only refresh when told
                // here.
                OnPropertyChanged(nameof(DefaultCommandName));
                OnPropertyChanged(nameof(IsCommandButtonVisible));
            }
        }

        /// <summary>
        /// Gets the name of the defined <see cref="DefaultCommand"/> or an empty string if the command is undefined.
        /// </summary>
        public string DefaultCommandName => DefaultCommand != null ? DefaultCommand.Name : string.Empty;

        /// <summary>
        /// Shown only when the area is selected and a command with a non-empty name exists; a null
        /// DefaultCommand yields an empty name and hides it.
        /// </summary>
        public bool IsCommandButtonVisible => !string.IsNullOrEmpty(DefaultCommandName) && IsSelected;
        public bool IsMenuButtonVisible => IsSelected;

        public AlarmProcessingState AlarmProcessingState
        {
            get => _alarmProcessingState;
            set
            {
                SetProperty(ref _alarmProcessingState, value);
                // InAlarmProcessing is derived and is true for every state except None.
                OnPropertyChanged(nameof(InAlarmProcessing));
            }
        }

        public bool InAlarmProcessing => _alarmProcessingState != AlarmProcessingState.None;

        public string AlarmProcessingStateToolTip
        {
            get => _alarmProcessingStateToolTip;
            set => SetProperty(ref _alarmProcessingStateToolTip, value);
        }

        public bool IsFocused
        {
            get => _isFocused;
            set => SetProperty(ref _isFocused, value);
        }

        /// <summary>
        /// Determines whether the area alarm view is in "View" mode.
        /// </summary>
        public bool InViewMode => EditModeManager.EditMode == EditMode.NoEdit;

        /// <summary>
        /// Indicates whether the panel is selected.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                SetProperty(ref _isSelected, value);

                if (value)
                {
                    // Only selecting triggers highlighting, not deselecting; nothing happens if
                    // the list view model or its mediator is absent.
                    SceneListViewModel.Instance?.Mediator?.HighlightSceneNodeOnCurrentMap(Id);
                }

                OnPropertyChanged(nameof(IsCommandButtonVisible));
                OnPropertyChanged(nameof(IsMenuButtonVisible));
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }
        #endregion

        #region constructor

        public IntrusionAreaViewModel(string id, string panelId, string panelName, int areaNumber, string areaName, AreaArmingStates armingState, bool isReadyToArm,
                                      CommandDescriptor defaultCommand, AlarmProcessingState alarmProcessingState, string alarmToolTip)
        {
            // Empty strings throw ArgumentNullException too; areaNumber, defaultCommand and
            // alarmToolTip are not checked.
            if (string.IsNullOrEmpty(id))
                throw new ArgumentNullException(nameof(id));

            if (string.IsNullOrEmpty(panelId))
                throw new ArgumentNullException(nameof(panelId));

            if (string.IsNullOrEmpty(panelName))
                throw new ArgumentNullException(nameof(panelName));

            if (string.IsNullOrEmpty(areaName))
                throw new ArgumentNullException(nameof(areaName));

            Id = id;

            PanelId = panelId;
            PanelName = panelName;

            AreaNumber = areaNumber;
            AreaName = areaName;

            // Assigned through the setters so UpdateStateText and the derived-property
            // notifications run during construction.
            ArmingState = armingState;
            IsReadyToArm = isReadyToArm;

            DefaultCommand = defaultCommand;

            AlarmProcessingState = alarmProcessingState;
            AlarmProcessingStateToolTip = alarmToolTip;

            UpdateStateText();
        }
        #endregion

        #region public methods

        public override string ToString()
        {
            return $"{AreaName} (#={AreaNumber}, Panel: {PanelId}, {PanelName})";
        }
        #endregion

        #region private methods

        public override int GetHashCode()
        {
            // Uses only PanelId, so all areas of one panel share a hash code.
            return PanelId.GetHashCode();
        }

        private void UpdateStateText()
        {
            string newStateText = ArmingStatesHelper.ToString(ArmingState, true);
            // Case-insensitive: "Armed" replacing "ARMED" counts as equal, so the old casing
            // stays. While StateText is still null, any non-null text compares unequal and is
            // assigned.
            if (string.Compare(StateText, newStateText, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                StateText = newStateText;
                OnPropertyChanged(nameof(StateText));
            }
        }
        #endregion
    }
}
