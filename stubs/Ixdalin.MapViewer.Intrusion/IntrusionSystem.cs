/*
 * Stand-in for the intrusion module, which talks to intrusion panels: the intrusion system itself,
 * one per process, loaded from intrusion.json. It keeps each area's arming state, readiness to arm
 * and bell in memory, lists the commands a panel or area offers in its current state and carries
 * them out. Every command reports its event to the DataService store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.MapView.Client.Models;
using Ixdalin.MapView.Core.Areas;
using Ixdalin.MapView.Core.Commands;
using Ixdalin.MapView.Core.Desktop.Constants;
using Ixdalin.MapViewer.Common;

namespace Ixdalin.MapViewer.Intrusion
{
    /// <summary>
    /// Keeps one intrusion system per process, created on first use from the embedded
    /// intrusion.json, whose areas change in memory under the shared Lock. GetCommands builds each
    /// area's commands from its current arming and bell state and gives a reason for any that
    /// cannot run. Execute finds and checks the command through that same list, then changes the
    /// area, stamps the time of each state it changes and returns what changed for the module to
    /// pass on. Event keys are collected inside the lock and reported after it is released.
    /// </summary>
    internal sealed class IntrusionSystem : ModuleSystem
    {
        public const string PanelState = "INTRUSION_PANEL";
        public const string AreaState = "INTRUSION_AREA";
        public const string ReadyState = "INTRUSION_AREA_READY_TO_ARM";
        public const string BellState = "INTRUSION_AREA_BELL";
        private const string Disarmed = "AREA_DISARMED";

        private static readonly Lazy<IntrusionSystem> _lazyInstance = new Lazy<IntrusionSystem>(() => new IntrusionSystem(ModuleData.Load<IntrusionData>("intrusion.json")));

        /// <summary>
        /// The arming commands, each with the INTRUSION_AREA value and the arming state it sets.
        /// </summary>
        private static readonly ArmingCommand[] _armingCommands =
        {
            new ArmingCommand(CommandTypeConstants.CommandTypeId_DisarmArea, "Disarm", "Disarms the area.", Disarmed, AreaArmingStates.AreaDisarmed),
            new ArmingCommand(CommandTypeConstants.CommandTypeId_AllOnInstant, "All on instant", "Arms the whole area at once.", "AREA_ALL_ON_INSTANT", AreaArmingStates.AllOnInstantArmed),
            new ArmingCommand(CommandTypeConstants.CommandTypeId_AllOnDelay, "All on delay", "Arms the whole area with entry and exit delay.", "AREA_ALL_ON_DELAY", AreaArmingStates.AreaOn),
            new ArmingCommand(CommandTypeConstants.CommandTypeId_PartOnInstant, "Part on instant", "Arms the perimeter of the area at once.", "AREA_PART_ON_INSTANT", AreaArmingStates.PartOnInstant),
            new ArmingCommand(CommandTypeConstants.CommandTypeId_PartOnDelay, "Part on delay", "Arms the perimeter of the area with delay.", "AREA_PART_ON_DELAY", AreaArmingStates.PartOnDelay),
        };

        private readonly IntrusionData _data;
        private readonly Dictionary<(string SourceId, string TypeId), DateTimeOffset> _changedAt = new Dictionary<(string, string), DateTimeOffset>();

        public static IntrusionSystem Instance => _lazyInstance.Value;

        private IntrusionSystem(IntrusionData data)
            : base(data, DomainTypeConstants.Intrusion)
        {
            _data = data;
        }

        public PanelData Panel => _data.Panel;

        public static AreaArmingStates ToArmingState(string areaStateValue)
        {
            return _armingCommands.FirstOrDefault(c => c.StateValue == areaStateValue)?.ArmingState ?? AreaArmingStates.Unknown;
        }

        /// <summary>
        /// Copies of the areas with their current states.
        /// </summary>
        public IReadOnlyList<AreaData> GetAreas()
        {
            lock (Lock)
            {
                return _data.Areas.Select(a => new AreaData
                {
                    Id = a.Id, Number = a.Number, Name = a.Name, ArmingState = a.ArmingState, IsReadyToArm = a.IsReadyToArm, IsBellOn = a.IsBellOn
                }).ToList();
            }
        }

        /// <summary>
        /// The states of the panel or of an area: for an area its arming state, readiness to arm and bell.
        /// </summary>
        public override IReadOnlyList<(State State, DateTimeOffset ChangedAt)> GetStates(string sourceId)
        {
            lock (Lock)
            {
                if (sourceId == _data.Panel.Id)
                {
                    return new[] { CreateState(sourceId, PanelState, "CONNECTED") };
                }

                AreaData area = _data.Areas.FirstOrDefault(a => a.Id == sourceId);
                if (area == null)
                {
                    return null;
                }

                return new[]
                {
                    CreateState(area.Id, AreaState, area.ArmingState),
                    CreateState(area.Id, ReadyState, area.IsReadyToArm ? "READY" : "NOT_READY"),
                    CreateState(area.Id, BellState, area.IsBellOn ? "ON" : "OFF"),
                };
            }
        }

        public override string GetTypeId(string sourceId)
        {
            return sourceId == _data.Panel.Id ? _data.Panel.TypeId : IntrusionModule.AreaTypeId;
        }

        public override IReadOnlyList<CommandDescriptor> GetCommands(string deviceId)
        {
            lock (Lock)
            {
                if (deviceId == _data.Panel.Id)
                {
                    return new[]
                    {
                        Describe(CommandTypeConstants.CommandTypeId_SyncTime, "Synchronize time", "Panel", "Sets the panel clock to the current time.", null),
                    };
                }

                AreaData area = _data.Areas.FirstOrDefault(a => a.Id == deviceId);
                if (area == null)
                {
                    return Array.Empty<CommandDescriptor>();
                }

                bool disarmed = area.ArmingState == Disarmed;
                var commands = _armingCommands
                    .Select(c => c.StateValue == Disarmed
                        ? Describe(c.Id, c.Name, "Arming", c.Description, disarmed ? "The area is already disarmed." : null)
                        : Describe(c.Id, c.Name, "Arming", c.Description, disarmed ? null : "The area is armed; disarm it first."))
                    .ToList();
                commands.Add(Describe(CommandTypeConstants.CommandTypeId_ActivateBell, "Activate bell", "Bell", "Sounds the bell of the area.",
                    area.IsBellOn ? "The bell is already active." : null));
                commands.Add(Describe(CommandTypeConstants.CommandTypeId_SilenceBell, "Silence bell", "Bell", "Silences the bell of the area.",
                    area.IsBellOn ? null : "The bell is not active."));
                commands.Add(Describe(CommandTypeConstants.CommandTypeId_ResetSensors, "Reset sensors", "Sensors", "Resets the sensors of the area, which makes it ready to arm.", null));
                return commands;
            }
        }

        /// <summary>
        /// Carries out a command on the panel or an area and returns what changed. Throws when the
        /// command is unknown there or cannot be carried out in the current state.
        /// </summary>
        public IntrusionChange Execute(string commandId, string deviceId)
        {
            var change = new IntrusionChange();
            var reports = new List<string>();
            string sourceName;

            lock (Lock)
            {
                CommandDescriptor descriptor = GetCommands(deviceId).FirstOrDefault(c => c.Id == commandId)
                    ?? throw new InvalidOperationException($"The intrusion system offers no command '{commandId}' on '{deviceId}'.");
                if (!descriptor.CanExecute)
                {
                    throw new InvalidOperationException(descriptor.ReasonText);
                }

                if (deviceId == _data.Panel.Id)
                {
                    sourceName = _data.Panel.Name;
                    reports.Add("TimeSynchronized");
                }
                else
                {
                    AreaData area = _data.Areas.First(a => a.Id == deviceId);
                    sourceName = area.Name;
                    ArmingCommand arming = _armingCommands.FirstOrDefault(c => c.Id == commandId);
                    if (arming != null)
                    {
                        area.ArmingState = arming.StateValue;
                        Touch(area.Id, AreaState);
                        change.ArmingStates.Add((area.Id, arming.ArmingState));
                        reports.Add(arming.StateValue == Disarmed ? "AreaDisarmed" : "AreaArmed");
                        if (arming.StateValue != Disarmed && !area.IsReadyToArm)
                            reports.Add("ArmedNotReady");
                    }
                    else if (commandId == CommandTypeConstants.CommandTypeId_ActivateBell || commandId == CommandTypeConstants.CommandTypeId_SilenceBell)
                    {
                        area.IsBellOn = commandId == CommandTypeConstants.CommandTypeId_ActivateBell;
                        Touch(area.Id, BellState);
                        reports.Add(area.IsBellOn ? "BellActivated" : "BellSilenced");
                    }
                    else
                    {
                        if (!area.IsReadyToArm)
                        {
                            area.IsReadyToArm = true;
                            Touch(area.Id, ReadyState);
                            change.ReadyToArm.Add((area.Id, true));
                        }
                        reports.Add("SensorsReset");
                    }
                    change.SourceIds.Add(area.Id);
                }
            }

            foreach (string eventKey in reports)
            {
                Report(eventKey, deviceId, sourceName);
            }

            return change;
        }

        private (State, DateTimeOffset) CreateState(string sourceId, string typeId, string value)
        {
            if (!_changedAt.TryGetValue((sourceId, typeId), out DateTimeOffset changedAt))
            {
                changedAt = DateTimeOffset.Now;
                _changedAt[(sourceId, typeId)] = changedAt;
            }
            return (new State { SourceId = sourceId, TypeId = typeId, Value = value }, changedAt);
        }

        private void Touch(string sourceId, string typeId)
        {
            _changedAt[(sourceId, typeId)] = DateTimeOffset.Now;
        }

        private sealed record ArmingCommand(string Id, string Name, string Description, string StateValue, AreaArmingStates ArmingState);
    }

    /// <summary>
    /// What a command changed: the sources whose states changed, and the new arming states and
    /// readiness of areas.
    /// </summary>
    internal sealed class IntrusionChange
    {
        public List<string> SourceIds { get; } = new List<string>();
        public List<(string AreaId, AreaArmingStates State)> ArmingStates { get; } = new List<(string, AreaArmingStates)>();
        public List<(string AreaId, bool IsReady)> ReadyToArm { get; } = new List<(string, bool)>();
    }
}
