/*
 * Backs the dialog that adds a scene: name, description, division out of the granted ones and the
 * floor-plan image file, picked with the file dialog. CanSave holds while a name, an image and a
 * division are given; a blank name also shows the required-field message at the name box.
 * ValidateImageFileSizeAsync refuses image files larger than the limit and files whose size cannot
 * be read, and tells the user why.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.MapView.Core.Authorization;
using Ixdalin.MapView.Core.Desktop.Common;
using Ixdalin.MapView.Core.Desktop.Properties;
using Microsoft.Win32;

namespace Ixdalin.MapView.Core.Desktop.ViewModels.MatrixViewModels
{
    public class CreateSceneViewModel : BindableBase, IDataErrorInfo
    {
        /// <summary>
        /// Largest accepted image file, in bytes (20 MB).
        /// </summary>
        public const long MaxImageFileSize = 20L * 1024 * 1024;

        private string _name;
        private string _description;
        private string _imagePath;
        private Division _selectedDivision;

        public CreateSceneViewModel(IReadOnlyCollection<Division> grantedDivisions)
        {
            Divisions = grantedDivisions ?? throw new ArgumentNullException(nameof(grantedDivisions));
            _selectedDivision = Divisions.FirstOrDefault();
            SelectImageCommand = new RelayCommand(SelectImage);
        }

        public IReadOnlyCollection<Division> Divisions { get; }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public string ImagePath
        {
            get => _imagePath;
            set => SetProperty(ref _imagePath, value);
        }

        public Division SelectedDivision
        {
            get => _selectedDivision;
            set => SetProperty(ref _selectedDivision, value);
        }

        /// <summary>
        /// Enables the dialog's OK button.
        /// </summary>
        public virtual bool CanSave => !string.IsNullOrWhiteSpace(Name)
                                       && !string.IsNullOrWhiteSpace(ImagePath)
                                       && SelectedDivision is not null;

        public RelayCommand SelectImageCommand { get; }

        public string Error => null;

        /// <summary>
        /// The required-field message for a blank name, otherwise null.
        /// </summary>
        public string this[string columnName] =>
            columnName == nameof(Name) && string.IsNullOrWhiteSpace(Name)
                ? string.Format(Resources.MsgFieldIsRequired, Resources.CreateSceneDialog_Name)
                : null;

        /// <summary>
        /// False, after telling the user, when the file exceeds <see cref="MaxImageFileSize"/> or
        /// its size cannot be read.
        /// </summary>
        public static async Task<bool> ValidateImageFileSizeAsync(string imagePath)
        {
            long length;
            try
            {
                length = new FileInfo(imagePath).Length;
            }
            catch (Exception ex)
            {
                await MessageBoxes.DoErrorAsync(string.Format(Resources.MsgErrorValidatingImageFile, ex.Message), ex);
                return false;
            }

            if (length > MaxImageFileSize)
            {
                await MessageBoxes.DoInfoAsync(string.Format(Resources.MsgFmtMaxImageSizeExceeded, $"{MaxImageFileSize / (1024 * 1024)} MB"));
                return false;
            }

            return true;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName != nameof(CanSave))
            {
                base.OnPropertyChanged(nameof(CanSave));
            }
        }

        private void SelectImage()
        {
            var dialog = new OpenFileDialog { Filter = Resources.FilterMapImageFiles };
            if (dialog.ShowDialog() == true)
            {
                ImagePath = dialog.FileName;
            }
        }
    }
}
