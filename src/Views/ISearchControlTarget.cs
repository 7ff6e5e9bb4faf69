namespace Ixdalin.MapView.Core.Desktop.Views
{
    /// <summary>
    /// Interface for a search control target.
    /// </summary>
    public interface ISearchControlTarget
    {
        /// <summary>
        /// Gets or sets the search filter.
        /// </summary>
        /// <value>The search filter.</value>
        string Filter { get; set; }
    }
}
