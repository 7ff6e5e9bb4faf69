/*
 * The features guarded by authorization policies. Several features are asked for under a second
 * name; each such name is an alias with the same value as the policy whose claims grant it, so
 * the policy registered for that value answers both.
 */
namespace Ixdalin.MapView.Core.Policies
{
    /// <summary>
    /// Identifies the feature an <see cref="IAuthorizationPolicy"/> guards.
    /// </summary>
    public enum AuthorizationPolicyType
    {
        /// <summary>Any alarm claim: an alarm category, alarm configuration or the alarms change log.</summary>
        Alarms = 0,

        /// <summary>An alarm category claim: the user handles alarms.</summary>
        CanHandleAlarms = 1,

        /// <summary>The user may change maps.</summary>
        CanChangeMaps = 2,

        /// <summary>The user may view maps.</summary>
        CanViewMaps = 3,

        /// <summary>The user may configure alarms.</summary>
        ConfigAlarms = 4,

        /// <summary>The user is granted at least one division.</summary>
        Divisions = 5,

        /// <summary>The user may watch the online swipe (access events).</summary>
        OnlineSwipe = 6,

        /// <summary>The user may view the alarms change log.</summary>
        ViewAlarmsChangeLog = 7,

        /// <summary>The alarm list's menu: same as <see cref="Alarms"/>.</summary>
        ShowMainMenu = Alarms,

        /// <summary>The alarm list panel of the editor: same as <see cref="Alarms"/>.</summary>
        MapViewAlarmList = Alarms,

        /// <summary>Receiving alarms and the unhandled alarms list: same as <see cref="CanHandleAlarms"/>.</summary>
        ShowAlarmsHistory = CanHandleAlarms,

        /// <summary>The alarm configuration dialog: same as <see cref="ConfigAlarms"/>.</summary>
        ConfigureAlarms = ConfigAlarms,

        /// <summary>The online swipe panel of the editor: same as <see cref="OnlineSwipe"/>.</summary>
        MapViewOnlineSwipe = OnlineSwipe,

        /// <summary>The access events list: same as <see cref="OnlineSwipe"/>.</summary>
        ViewAccessEvent = OnlineSwipe,

        /// <summary>The alarms change log dialog: same as <see cref="ViewAlarmsChangeLog"/>.</summary>
        ShowAlarmsChangeLog = ViewAlarmsChangeLog
    }
}
