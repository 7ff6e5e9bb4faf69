/*
 * Wraps a MaterialDesign snackbar queue and drops repeated messages. Each forwarded message is
 * stored with its UTC time, and on every call entries older than three seconds are removed. A
 * message is forwarded only when no stored entry has the same text.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.MapView.Core.Desktop.Common
{
    /// <summary>
    /// Provides move comfortable way of <see cref="SnackbarMessageQueue.Enqueue(object)"/>.
    /// <br/>
    /// The SnackbarClient prevents that the <see cref="_snackbarMessageQueue"/> is flooded
    /// with the same message, if for example the same alarm notification is received twice times.
    /// </summary>
    public class SnackbarClient
    {
        private readonly ISnackbarMessageQueue _snackbarMessageQueue;
        /// <summary>
        /// Pairs of message text and the UTC time at which it was last forwarded.
        /// </summary>
        private readonly List<Tuple<string, DateTime>> _listAlarmsWithoutMap;

        public SnackbarClient(ISnackbarMessageQueue snackbarMessageQueue)
        {
            _listAlarmsWithoutMap = new List<Tuple<string, DateTime>>();
            _snackbarMessageQueue = snackbarMessageQueue ?? throw new ArgumentNullException(nameof(snackbarMessageQueue));
        }

        public void Enqueue(string msg)
        {
            // Example: "X" sent at 0 s is shown, a repeat at 2 s is dropped, and a repeat at 4 s
            // is shown again. Dropped repeats do not refresh the stored time.
            var expiredEntries = _listAlarmsWithoutMap.Where(x => x.Item2 < DateTime.UtcNow - TimeSpan.FromSeconds(3)).ToArray();
            foreach (var tupel in expiredEntries) _listAlarmsWithoutMap.Remove(tupel);

            // Text is compared exactly, so messages differing only in case are both shown.
            if (!_listAlarmsWithoutMap.Exists(x => x.Item1 == msg))
            {
                _snackbarMessageQueue.Enqueue(msg);
                _listAlarmsWithoutMap.Add(new Tuple<string, DateTime>(msg, DateTime.UtcNow));
            }
        }
    }
}
