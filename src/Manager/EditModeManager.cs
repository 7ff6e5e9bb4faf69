/*
 * Holds the process-wide current edit mode and raises EditModeChanged on every assignment, even
 * when the new value equals the old.
 */
namespace Ixdalin.MapView.Core.Desktop.Manager
{
    public static class EditModeManager
    {
        public static event EditModeChangedDel EditModeChanged;

        private static EditMode _editMode;

        public static EditMode EditMode
        {
            get => _editMode;
            set
            {
                _editMode = value;
                EditModeChanged?.Invoke(_editMode);
            }
        }
    }
}
