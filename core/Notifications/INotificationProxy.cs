/*
 * The host's connection to the server's notification hubs, handed to the modules.
 */
namespace Ixdalin.MapView.Core.Notifications
{
    /// <summary>
    /// Connection to the notification hubs.
    /// </summary>
    public interface INotificationProxy
    {
    }
}
