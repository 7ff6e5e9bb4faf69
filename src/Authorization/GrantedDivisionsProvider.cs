/*
 * Answers lookups over the divisions the user may access, using a list copied once at
 * construction, so later changes to the source sequence are not seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.MapView.Client.Models;
using Ixdalin.MapView.Core.Authorization;

namespace Ixdalin.MapView.Core.Desktop.Authorization
{
    internal sealed class GrantedDivisionsProvider : IGrantedDivisionsProvider
    {
        private readonly List<Division> _divisions;

        public GrantedDivisionsProvider(IEnumerable<Division> divisions)
        {
            if (divisions == null)
            {
                throw new ArgumentNullException(nameof(divisions));
            }

            _divisions = divisions.ToList();
        }

        public Division GetGrantedDivisionById(string divisionId)
        {
            if (divisionId == null)
            {
                throw new ArgumentNullException(nameof(divisionId));
            }

            // Returns null when no division matches; matching ignores case using invariant-culture
            // rules, as IsGrantedForDivision does.
            return _divisions.FirstOrDefault(x => string.Equals(x.DivisionId, divisionId, StringComparison.InvariantCultureIgnoreCase));
        }

        public bool IsGrantedForDivision(string divisionId)
        {
            if (divisionId == null)
            {
                throw new ArgumentNullException(nameof(divisionId));
            }

            // Case is ignored here as well, but with invariant-culture rules.
            return _divisions.Select(x => x.DivisionId).Contains(divisionId, StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// This is a read-only wrapper over the stored list, not a copy.
        /// </summary>
        public IReadOnlyCollection<Division> GrantedDivisions => _divisions.AsReadOnly();
    }
}
