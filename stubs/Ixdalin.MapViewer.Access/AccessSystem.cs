/*
 * Stand-in for the access-control module, which talks to access devices: the access system itself,
 * one per process, loaded from access.json. It keeps the device states and area counts in memory,
 * lists the commands a device offers in its current state and carries them out. A command that
 * changes a state reports an event to the DataService store; a card presented at a reader reports
 * an access event when access is granted and moves the area count on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.MapView.Client.Models;
using Ixdalin.MapView.Core.Commands;
using Ixdalin.MapView.Core.Desktop.Constants;
using Ixdalin.MapViewer.Common;

namespace Ixdalin.MapViewer.Access
{
    internal sealed class AccessSystem : ModuleSystem
    {
        private const string Door = "DeviceFamilies.Door";
        private const string Reader = "DeviceFamilies.Reader";
        private const string Output = "DeviceFamilies.Output";
        private const string PresentCardId = "ACE_Reader_PresentCard";

        private static readonly Lazy<AccessSystem> _lazyInstance = new Lazy<AccessSystem>(() => new AccessSystem(ModuleData.Load<AccessData>("access.json")));

        /// <summary>
        /// The commands by device family. A command with a state value sets the device's state to
        /// it and reports the event of its key.
        /// </summary>
        private static readonly AccessCommand[] _commands =
        {
            new AccessCommand("ACE_Door_Unlock", Door, "Unlock", "Door", "Unlocks the door permanently.", "UNLOCKED", "DoorModeSet"),
            new AccessCommand("ACE_Door_Lock", Door, "Lock", "Door", "Locks the door; no card opens it.", "LOCKED", "DoorModeSet"),
            new AccessCommand("ACE_Door_Normal", Door, "Set to normal", "Door", "Returns the door to normal mode: valid cards open it.", "NORMAL", "DoorModeSet"),
            new AccessCommand("ACE_Reader_Block", Reader, "Block", "Reader", "Blocks the reader; it accepts no card.", "BLOCKED", "ReaderBlocked"),
            new AccessCommand("ACE_Reader_Unblock", Reader, "Unblock", "Reader", "Makes the reader accept cards again.", "ENABLED", "ReaderUnblocked"),
            new AccessCommand(PresentCardId, Reader, "Present next card", "Card", "Presents the next card of the card list at this reader.", null, null),
            new AccessCommand("ACE_Output_On", Output, "Switch on", "Output", "Switches the output on.", "ON", "OutputSwitched"),
            new AccessCommand("ACE_Output_Off", Output, "Switch off", "Output", "Switches the output off.", "OFF", "OutputSwitched"),
        };

        private readonly AccessData _data;
        private readonly Dictionary<string, DeviceData> _devices;
        private readonly Dictionary<string, DateTimeOffset> _changedAt;
        private int _nextCredentialHolder;

        public static AccessSystem Instance => _lazyInstance.Value;

        private AccessSystem(AccessData data)
            : base(data, DomainTypeConstants.Access)
        {
            _data = data;
            _devices = data.Devices.ToDictionary(d => d.Id);
            var loadedAt = DateTimeOffset.Now;
            _changedAt = data.Devices.ToDictionary(d => d.Id, d => loadedAt);
        }

        public IReadOnlyList<DeviceData> Devices => _data.Devices;

        public DeviceData GetDevice(string id)
        {
            return id != null && _devices.TryGetValue(id, out DeviceData device) ? device : null;
        }

        /// <summary>
        /// The one state of a device.
        /// </summary>
        public override IReadOnlyList<(State State, DateTimeOffset ChangedAt)> GetStates(string deviceId)
        {
            lock (Lock)
            {
                DeviceData device = GetDevice(deviceId);
                if (device == null)
                {
                    return null;
                }

                return new[] { (new State { SourceId = device.Id, TypeId = device.StateTypeId, Value = device.StateValue }, _changedAt[device.Id]) };
            }
        }

        public override string GetTypeId(string deviceId)
        {
            return GetDevice(deviceId)?.TypeId;
        }

        /// <summary>
        /// Copies of the areas with their current counts.
        /// </summary>
        public IReadOnlyList<AreaData> GetAreas()
        {
            lock (Lock)
            {
                return _data.Areas.Select(a => new AreaData
                {
                    Id = a.Id, ParentId = a.ParentId, Name = a.Name, TypeName = a.TypeName,
                    MaxNo = a.MaxNo, Count = a.Count, IsArmed = a.IsArmed
                }).ToList();
            }
        }

        public IEnumerable<string> GetReaderIds(string areaId)
        {
            return _data.Devices.Where(d => d.AreaId == areaId).Select(d => d.Id);
        }

        public override IReadOnlyList<CommandDescriptor> GetCommands(string deviceId)
        {
            lock (Lock)
            {
                DeviceData device = GetDevice(deviceId);
                if (device == null)
                {
                    return Array.Empty<CommandDescriptor>();
                }

                return _commands
                    .Where(c => c.Family == device.DeviceFamily)
                    .Select(c => Describe(c.Id, c.Name, c.Group, c.Description, GetReasonNotExecutable(c, device)))
                    .ToList();
            }
        }

        /// <summary>
        /// Carries out a command on a device and returns what changed. Throws when the device does
        /// not offer the command or cannot carry it out in its current state.
        /// </summary>
        public AccessChange Execute(string commandId, string deviceId)
        {
            var change = new AccessChange();
            var reports = new List<(string EventKey, DeviceData Source, string CredentialHolderId)>();

            lock (Lock)
            {
                DeviceData device = GetDevice(deviceId)
                    ?? throw new InvalidOperationException($"The access system has no device '{deviceId}'.");
                AccessCommand command = _commands.FirstOrDefault(c => c.Id == commandId && c.Family == device.DeviceFamily)
                    ?? throw new InvalidOperationException($"The device '{device.Name}' offers no command '{commandId}'.");
                string reason = GetReasonNotExecutable(command, device);
                if (reason != null)
                {
                    throw new InvalidOperationException(reason);
                }

                if (command.Value != null)
                {
                    SetState(device, command.Value);
                    change.DeviceIds.Add(device.Id);
                    reports.Add((command.EventKey, device, null));
                }
                else
                {
                    PresentCard(device, change, reports);
                }
            }

            foreach (var report in reports)
            {
                Report(report.EventKey, report.Source.Id, report.Source.Name, report.CredentialHolderId);
            }

            return change;
        }

        private void PresentCard(DeviceData reader, AccessChange change, List<(string, DeviceData, string)> reports)
        {
            CredentialHolderData holder = _data.CredentialHolders[_nextCredentialHolder];
            _nextCredentialHolder = (_nextCredentialHolder + 1) % _data.CredentialHolders.Count;

            DeviceData door = GetDevice(reader.ParentId);
            if (holder.BlackListed)
            {
                reports.Add(("CardBlackListed", reader, null));
                return;
            }

            if (door?.StateValue == "LOCKED")
            {
                reports.Add(("AccessDenied", reader, null));
                return;
            }

            reports.Add(("AccessGranted", reader, holder.Id));

            AreaData area = _data.Areas.FirstOrDefault(a => a.Id == reader.AreaId);
            if (area != null)
            {
                area.Count = reader.Direction == "out" ? Math.Max(0, area.Count - 1) : area.Count + 1;
                change.AreaCounts.Add((area.Id, area.Count));
            }
        }

        private static string GetReasonNotExecutable(AccessCommand command, DeviceData device)
        {
            if (command.Id == PresentCardId)
            {
                return device.StateValue == "BLOCKED" ? "The reader is blocked." : null;
            }

            return device.StateValue == command.Value ? $"{device.Name} is already in this state." : null;
        }

        private void SetState(DeviceData device, string value)
        {
            device.StateValue = value;
            _changedAt[device.Id] = DateTimeOffset.Now;
        }

        private sealed record AccessCommand(string Id, string Family, string Name, string Group, string Description, string Value, string EventKey);
    }

    /// <summary>
    /// What a command changed: the devices whose state changed and the new area counts.
    /// </summary>
    internal sealed class AccessChange
    {
        public List<string> DeviceIds { get; } = new List<string>();
        public List<(string AreaId, int Count)> AreaCounts { get; } = new List<(string, int)>();
    }
}
