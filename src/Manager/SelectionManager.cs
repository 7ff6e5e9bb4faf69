/*
 * Holds the single process-wide selected object and raises SelectedObjectChanged with the new
 * value on every assignment, including null or an unchanged value.
 */
namespace Ixdalin.MapView.Core.Desktop.Manager
{
    public static class SelectionManager
    {
        public static event SelectedObjectChangedDel SelectedObjectChanged;

        private static object _selectedObject;

        public static object SelectedObject
        {
            get => _selectedObject;
            set
            {
                _selectedObject = value;
                SelectedObjectChanged?.Invoke(_selectedObject);
            }
        }
    }
}
