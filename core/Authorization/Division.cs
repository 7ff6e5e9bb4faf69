/*
 * A division (a partition of the site's data) the user is granted.
 */
namespace Ixdalin.MapView.Core.Authorization
{
    /// <summary>
    /// A division with its id and display name.
    /// </summary>
    public class Division
    {
        public Division(string divisionId, string name)
        {
            DivisionId = divisionId;
            Name = name;
        }

        /// <summary>
        /// The division's id.
        /// </summary>
        public string DivisionId { get; }

        /// <summary>
        /// The division's display name.
        /// </summary>
        public string Name { get; }
    }
}
