/*
 * Holds a single edit-mode flag whose inverse is exposed as view mode, raising property
 * notifications for both and the EditModeChanged event only when the flag actually changes.
 */
namespace Ixdalin.MapView.Core.Desktop.ViewModels;

using System.ComponentModel;

using Newtonsoft.Json;

/// <summary>
/// Basic editor view model base class
/// </summary>
public class BaseEditorViewModel : BindableBase, IEditModeAware
{
  /// <inheritdoc />
  [Browsable(false)]
  [JsonIgnore]
  public bool InEditMode
  {
    get { return _inEditMode; }
    set
    {
      // Returning early means setting the same value raises no notifications and no event.
      if (_inEditMode == value)
        return;

      SetProperty(ref _inEditMode, value);
      // InViewMode has no setter and reads the same field, so its change must be announced here.
      OnPropertyChanged(nameof(InViewMode));
      EditModeChanged?.Invoke(this, value);
    }
  }

  /// <inheritdoc />
  [Browsable(false)]
  [JsonIgnore]
  public bool InViewMode
  {
    get { return !_inEditMode; }
  }

  /// <inheritdoc />
  public event EditModeChangedEventHandler? EditModeChanged;

  #region FIELDS

  private bool _inEditMode;

  #endregion
}
