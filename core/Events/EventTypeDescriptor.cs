/*
 * An event type: its id, the domain (e.g. access or intrusion) it belongs to, and its name.
 */
namespace Ixdalin.MapView.Core.Events
{
    /// <summary>
    /// Describes an event type.
    /// </summary>
    public class EventTypeDescriptor
    {
        public EventTypeDescriptor(string id, string domainId, string name)
        {
            Id = id;
            DomainId = domainId;
            Name = name;
        }

        /// <summary>
        /// The event type id.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// The id of the event domain.
        /// </summary>
        public string DomainId { get; }

        /// <summary>
        /// The display name.
        /// </summary>
        public string Name { get; }
    }
}
