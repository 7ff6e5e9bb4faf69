using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using Ixdalin.Alarms.Client.Models;
using Ixdalin.MapView.Core.Desktop.Common;
using Serilog;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    /// <summary>Manages WAV file for different alarm categories.</summary>
    public class AlarmSoundPlayer : BindableBase
    {
        private static readonly ILogger _logger = Log.ForContext<AlarmSoundPlayer>();
        private readonly Dictionary<AlarmCategory, SoundPlayer> _dictPlayers;
        private DateTime _timeLastSound = DateTime.Now;

        /// <summary>Returns true if at least 1 WAV file was loaded.</summary>
        public bool IsConfigured => _dictPlayers != null && _dictPlayers.Any();

        private bool _isEnabled;

        /// <summary>Returns true if sound is ON and 1 WAV was loaded.</summary>
        public bool IsEnabled
        {
            get => IsConfigured && _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }
        public AlarmSoundPlayer()
        {
            _dictPlayers = new Dictionary<AlarmCategory, SoundPlayer>();
        }

        /// <summary>Loads WAV file for each AlarmCategory.</summary>
        public Task InitAsync()
        {
            try
            {
                // get all WAV-files in current dir, incl. case insensitive
                var dictFiles = Directory.EnumerateFiles(@Environment.CurrentDirectory, "*.WAV")
                    .ToDictionary(n => n.Substring(n.LastIndexOf('\\') + 1).ToLower(), n => n, StringComparer.OrdinalIgnoreCase);

                foreach (var enumValue in Enum.GetValues(typeof(AlarmCategory)))
                {
                    var fileName = $"{enumValue}.wav";
                    if (dictFiles.TryGetValue(fileName, out string fileWithPath))
                    {
                        _logger.Debug($"Found sound file '{fileWithPath}'");
                        _dictPlayers[(AlarmCategory)enumValue] = new SoundPlayer(fileWithPath);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Loading WAV files failed");
            }

            // set once at startup!
            IsEnabled = _dictPlayers.Any();
            OnPropertyChanged(nameof(IsConfigured));
            OnPropertyChanged(nameof(IsEnabled));
            return Task.CompletedTask;
        }
        public void OnNewAlarm(AlarmCategory alarmCategory)
        {
            if (!IsConfigured || !IsEnabled)
            {
                return;
            }

            if ((DateTime.Now - _timeLastSound).TotalSeconds <= 2)
            {
                // limit sound playbacks: 1 sound per 2sec at max.
                return;
            }

            // stop all sounds, especially "alarm sound" is then overwritten by "fault sound" !
            foreach (var player in _dictPlayers.Values)
            {
                player.Stop();
            }

            if (_dictPlayers.TryGetValue(alarmCategory, out SoundPlayer categoryPlayer))
            {
                _timeLastSound = DateTime.Now;
                // note: SoundPlayer in .NET Framework can never play 2 sounds at the same time!
                categoryPlayer.Play();
            }
            else
            {
                _logger.Debug($"No WAV file for alarmCategory '{alarmCategory}'");
            }
        }
        public void OnAlarmAccepted(AlarmCategory alarmCategory)
        {
            if (!IsConfigured || !IsEnabled)
            {
                return;
            }

            if (_dictPlayers.TryGetValue(alarmCategory, out SoundPlayer player))
            {
                // stop current sound if Alarm is now green
                player.Stop();
            }
        }
    }
}
