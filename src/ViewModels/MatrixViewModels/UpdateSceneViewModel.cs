/*
 * Backs the dialog that edits a scene. It adds the home flag to the create dialog's fields and
 * tracks whether the user changed anything: every field change sets AnyPropertyChanged, which the
 * caller clears after filling in the scene's current values, and OK needs a change. ImagePath
 * starts as the "unchanged" text, which the caller takes as "keep the current image".
 */
using System.Collections.Generic;
using Ixdalin.MapView.Core.Authorization;
using Ixdalin.MapView.Core.Desktop.Properties;

namespace Ixdalin.MapView.Core.Desktop.ViewModels.MatrixViewModels
{
    public class UpdateSceneViewModel : CreateSceneViewModel
    {
        private bool _isHome;
        private bool _anyPropertyChanged;

        public UpdateSceneViewModel(IReadOnlyCollection<Division> grantedDivisions)
            : base(grantedDivisions)
        {
            ImagePath = Resources.UpdateSceneDialog_FilenameUnchanged;
        }

        public bool IsHome
        {
            get => _isHome;
            set => SetProperty(ref _isHome, value);
        }

        public bool AnyPropertyChanged
        {
            get => _anyPropertyChanged;
            set => SetProperty(ref _anyPropertyChanged, value);
        }

        public override bool CanSave => base.CanSave && AnyPropertyChanged;

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName is nameof(Name) or nameof(Description) or nameof(ImagePath)
                or nameof(SelectedDivision) or nameof(IsHome))
            {
                AnyPropertyChanged = true;
            }
        }
    }
}
