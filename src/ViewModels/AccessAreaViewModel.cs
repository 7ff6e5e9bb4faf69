namespace Ixdalin.MapView.Core.Desktop.ViewModels;

using System;
using System.Collections.Generic;

using Ixdalin.MapView.Core.Desktop.Properties;

/// <summary>
/// MVVM view model for access areas list
/// </summary>
public class AccessAreaViewModel : BindableBase
{
  /// <summary>
  /// Area Id
  /// </summary>
  public string Id { get; set; }

  /// <summary>
  /// Parent area Id
  /// </summary>
  public string? ParentId { get; set; }


  private string _name;
  /// <summary>
  /// Area name
  /// </summary>
  public string Name
  {
    get => IsTopLevel ? _name : "   " + _name;
    set => _name = value;
  }

  /// <summary>
  /// Area type name
  /// </summary>
  public string TypeName { get; }

  /// <summary>
  /// Localized area type name
  /// </summary>
  public string LocalizedTypeName { get; }

  /// <summary>
  /// Order number
  /// </summary>
  public int OrderNo
  {
    get
    {
      switch (TypeName)
      {
        case "Default":
          return 0;
        case "MusterPoint":
          return 1;
        case "Parking":
          return 2;
        case "Arming":
          return 3;
        default:
          return 4;
      }
    }
  }

  private int _count;
  /// <summary>
  /// Current count
  /// </summary>
  public int Count
  {
    get => _count;
    set
    {
      SetProperty(ref _count, value);
      UpdateStateText();
    }
  }

  /// <summary>
  /// Maximum count
  /// </summary>
  public int MaxCount { get; }


  /// <summary>
  /// Maximum count as text
  /// </summary>
  public string MaxCountText =>
    TypeName == "Parking" || MaxCount > 0
      ? MaxCount.ToString()
      : string.Empty;

  /// <summary>
  /// State
  /// </summary>
  public string StateText { get; private set; }

  /// <summary>
  /// Reader ids
  /// </summary>
  public IEnumerable<string> ReaderIds { get; }


  /// <summary>
  /// Indicates whether this is a top level
  /// </summary>
  public bool IsTopLevel { get; }


  private bool _isArmed;
  /// <summary>
  /// Indicates whether this area is armed, armed in case of Arming intrusion area, otherwise false
  /// </summary>
  public bool IsArmed
  {
    get => _isArmed;
    set
    {
      if (TypeName != "Arming")
        return;

      _isArmed = value;
      UpdateStateText();
    }
  }

  /// <summary>
  /// Constructor
  /// </summary>
  /// <param name="id">The area id</param>
  /// <param name="parentId">The area parent id</param>
  /// <param name="name">The area name</param>
  /// <param name="typeName">The area type name</param>
  /// <param name="readerIds">The reader ids</param>
  /// <param name="maxCount">The maximum count</param>
  /// <param name="count">The initial count</param>
  /// <param name="isArmed">Indicates whether this area is armed</param>
  public AccessAreaViewModel(string id, string? parentId, string name, string typeName,
     IEnumerable<string> readerIds, int maxCount, int count, bool isArmed, string state = "")
  {
    Id = id ?? throw new ArgumentNullException(nameof(id));
    ParentId = parentId;
    Name = name ?? throw new ArgumentNullException(nameof(name));
    TypeName = typeName ?? throw new ArgumentNullException(nameof(typeName));
    LocalizedTypeName = GetLocalizedTypeName(TypeName);
    ReaderIds = new List<string>(readerIds);
    MaxCount = maxCount;
    Count = count;
    StateText = state;
    IsArmed = isArmed;
    IsTopLevel = ParentId?.Substring(0, 2) == "FF";

    UpdateStateText();
  }

  /// <summary>
  /// Convenience method for debugging only
  /// </summary>
  public override string ToString()
  {
    return Name + " (" + TypeName + ", " + Id + ", "+ ParentId + ")";
  }

  public override int GetHashCode( )
  {
    return Id.GetHashCode();
  }

  private void UpdateStateText()
  {
    var newState = string.Empty;

    switch (TypeName)
    {
      case "Arming":
        if (IsArmed)
          newState = Resources.AreaViewModel_State_Armed;
        break;

      case "Parking":
        if (Count >= MaxCount)
          newState = Resources.AreaViewModel_UpdateState_Full;
        else if (Count == 0)
          newState = Resources.AreaViewModel_UpdateState_Empty;
        else
          newState =  "";
        break;
    }

    if (string.Compare(StateText, newState) != 0)
    {
      StateText = newState;
      OnPropertyChanged(nameof(StateText));
    }
  }

  /// <summary>
  /// Gets the localized area type name
  /// </summary>
  /// <param name="typeName">Area type name</param>
  /// <returns>The localized area type name</returns>
  private static string GetLocalizedTypeName(string? typeName)
  {
    switch (typeName)
    {
      case "Default":
        return Resources.AreaTypeName_Default;
      case "MusterPoint":
        return Resources.AreaTypeName_MusterPoint;
      case "Parking":
        return Resources.AreaTypeName_Parking;
      case "Arming":
        return Resources.AreaTypeName_Arming;
      default:
        return typeName!;
    }
  }
}
