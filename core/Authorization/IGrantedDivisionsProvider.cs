/*
 * The divisions the signed-in user has access to.
 */
using System.Collections.Generic;

namespace Ixdalin.MapView.Core.Authorization
{
    /// <summary>
    /// Answers which divisions the user is granted.
    /// </summary>
    public interface IGrantedDivisionsProvider
    {
        /// <summary>
        /// The granted divisions.
        /// </summary>
        IReadOnlyCollection<Division> GrantedDivisions { get; }

        /// <summary>
        /// Returns the granted division with the id, or null.
        /// </summary>
        Division GetGrantedDivisionById(string divisionId);

        /// <summary>
        /// True when the division with the id is granted.
        /// </summary>
        bool IsGrantedForDivision(string divisionId);
    }
}
