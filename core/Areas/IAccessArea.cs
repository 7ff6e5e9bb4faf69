/*
 * An access area: a zone entered through readers, with a count of the people inside, an
 * optional maximum and an armed state.
 */
using System.Collections.Generic;

namespace Ixdalin.MapView.Core.Areas
{
    /// <summary>
    /// An access area of the access module.
    /// </summary>
    public interface IAccessArea
    {
        string Id { get; }
        string ParentId { get; }
        string Name { get; }
        string TypeName { get; }

        /// <summary>
        /// Ids of the readers leading into the area.
        /// </summary>
        IEnumerable<string> ReaderIds { get; }

        /// <summary>
        /// The maximum number of people (or vehicles) allowed inside.
        /// </summary>
        int MaxNo { get; }

        /// <summary>
        /// The number of people (or vehicles) inside.
        /// </summary>
        int Count { get; }

        bool IsArmed { get; }
    }
}
