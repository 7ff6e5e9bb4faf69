/*
 * A map item that links to another scene. In view mode its command selects the referenced scene,
 * its tooltip names that scene, and its icon comes from a fixed set of eight named icon sets. The
 * scene id and icon name are offered in a property grid through two item sources and saved and
 * restored as string properties. The icon name can also be stored as the default for SymbolLink
 * items. ScenesItemsSource lists the root's descendants with backslash-joined paths, and
 * IconNamesItemsSource supplies the names that GetImagesBySymbolName recognises.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Ixdalin.MapView.Core.Desktop.Common;
using Ixdalin.MapView.Core.Desktop.Manager;
using Ixdalin.MapView.Core.Desktop.Properties;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.Policies;
using Serilog;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
  public class SymbolLinkMapItemViewModel : MapItemViewModel
  {
    /// <summary>
    /// The key under which defaults for this item type are stored and read.
    /// </summary>
    private const string ItemTypeId = "SymbolLink";

    private static readonly ILogger _logger = Log.ForContext<SymbolLinkMapItemViewModel>();

    private string _toolTipText;
    private string _referencedSceneId;
    private string _iconName;
    private IconSet _iconSet;

    static SymbolLinkMapItemViewModel()
    {
      // Runs once, before the first instance reads its default icon name.
      DefaultPropertiesManager.SetDefault(nameof(IconName), IconNamesItemsSource.ExternalLink);
    }

    [ItemsSource(typeof(ScenesItemsSource))]
    public string ReferencedSceneId
    {
      get => _referencedSceneId;
      set
      {
        SetProperty(ref _referencedSceneId, value);
        _toolTipText = null; // force recalculation of tooltip
      }
    }

    public string ToolTipText
    {
      get
      {
        // The tooltip is built on first read and again after the scene id changes. When no scene
        // name is found, the text stays empty, so every read repeats the lookup.
        if (string.IsNullOrEmpty(_toolTipText))
        {
          UpdateToolTipText();
        }

        return _toolTipText;
      }
      set
      {
        SetProperty(ref _toolTipText, value);
      }
    }

    public bool IsToolTipEnabled { get; set; }

    public RelayAsyncCommand SelectSceneCommand { get; }

    [ItemsSource(typeof(IconNamesItemsSource))]
    public string IconName
    {
      get => _iconName;
      set
      {
        SetProperty(ref _iconName, value);
        UpdateIcon(value);
      }
    }

    public override ImageSource ImageSource => _iconSet?.GetImageSource(IconWidth, false);

    /// <summary>
    /// Every icon name change replaces the icon set and tells bindings to re-read ImageSource,
    /// whose image size depends on IconWidth.
    /// </summary>
    private void UpdateIcon(string value)
    {
      _iconSet = GetImagesBySymbolName(value);
      OnPropertyChanged(nameof(ImageSource));
    }

    public SymbolLinkMapItemViewModel(
        ISceneNodeVisualRepository repository,
        IMapViewPolicy policy,
        MapRenderContext renderContext,
        MapElement mapElement)
        : base(repository, policy, renderContext, mapElement)
    {
      TitleEdge = Edge.None;
      // The command is enabled only in view mode; the EditModeChanged handler below re-queries it
      // whenever the mode changes.
      SelectSceneCommand = new RelayAsyncCommand(SelectSceneAsync, () => InViewMode);

      // Starts with the stored SymbolLink default; a name that is unknown or missing falls back to
      // the search-plus icons.
      UpdateIcon(DefaultPropertiesManager.GetProperty<string>(ItemTypeId, nameof(IconName)));

      EditModeChanged += (s, o) => SelectSceneCommand.RaiseCanExecuteChanged();
    }

    private async System.Threading.Tasks.Task SelectSceneAsync()
    {
      if (!string.IsNullOrEmpty(ReferencedSceneId))
      {
        // The id is kept as a string and parsed here, so a non-numeric id makes int.Parse throw a
        // FormatException.
        await SceneListViewModel.Instance.SelectSceneById(int.Parse(ReferencedSceneId), true, true).ConfigureAwait(true);
      }
    }

    public override void SavePropertiesAsDefault()
    {
      base.SavePropertiesAsDefault();
      DefaultPropertiesManager.SetDefault(ItemTypeId, nameof(IconName), IconName);
    }

    protected override PropertyDefinitionCollection CreatePropertyDefinitions()
    {
      PropertyDefinitionCollection propertyDefinitions = base.CreatePropertyDefinitions();
      // New rows follow the last base definition: if that has order 5, the scene row gets 6 and
      // the icon row gets 7. A null order stays null for both rows, and Last() needs at least one
      // base definition.
      int? order = propertyDefinitions.Last().DisplayOrder + 1;
      string category = Resources.PropertiesCategoryGeneral;

      propertyDefinitions.Add(new PropertyDefinition
      {
        TargetProperties = new List<string> { nameof(ReferencedSceneId) },
        Category = category,
        DisplayName = Resources.Property_ReferencedScene,
        DisplayOrder = order++
      });

      propertyDefinitions.Add(new PropertyDefinition
      {
        TargetProperties = new List<string> { nameof(IconName) },
        Category = category,
        DisplayName = Resources.Property_IconName,
        DisplayOrder = order
      });

      return propertyDefinitions;
    }

    public override System.Collections.Generic.IDictionary<string, string> GetProperties()
    {
      // The collection initializer calls Add, so a base property with either of these keys would
      // throw instead of being overwritten.
      return new Dictionary<string, string>(base.GetProperties())
      {
        { nameof(ReferencedSceneId), ReferencedSceneId },
        { nameof(IconName), IconName }
      };
    }

    public override void SetProperties(System.Collections.Generic.IDictionary<string, string> properties)
    {
      base.SetProperties(properties);
      ReferencedSceneId = PropertiesHelper.GetReferencedSceneId(properties);
      IconName = PropertiesHelper.GetIconName(properties, IconName);
    }

    /// <summary>
    /// Maps an icon name to its three sized images. Any unrecognised name, including null, logs a
    /// warning and gets the search-plus images.
    /// </summary>
    private static IconSet GetImagesBySymbolName(string symbolName)
    {
      switch (symbolName)
      {
        case IconNamesItemsSource.ChevronLeft:
          return new IconSet(Resources.Chevron_Left_24, Resources.Chevron_Left_32, Resources.Chevron_Left_48);
        case IconNamesItemsSource.ChevronUp:
          return new IconSet(Resources.Chevron_Up_24, Resources.Chevron_Up_32, Resources.Chevron_Up_48);
        case IconNamesItemsSource.ChevronRight:
          return new IconSet(Resources.Chevron_Right_24, Resources.Chevron_Right_32, Resources.Chevron_Right_48);
        case IconNamesItemsSource.ChevronDown:
          return new IconSet(Resources.Chevron_Down_24, Resources.Chevron_Down_32, Resources.Chevron_Down_48);
        case IconNamesItemsSource.Expand:
          return new IconSet(Resources.Expand_24, Resources.Expand_32, Resources.Expand_48);
        case IconNamesItemsSource.SearchPlus:
          return new IconSet(Resources.SearchPlus_24, Resources.SearchPlus_32, Resources.SearchPlus_48);
        case IconNamesItemsSource.SearchMinus:
          return new IconSet(Resources.SearchMinus_24, Resources.SearchMinus_32, Resources.SearchMinus_48);
        case IconNamesItemsSource.ExternalLink:
          return new IconSet(Resources.ExternalLink_24, Resources.ExternalLink_32, Resources.ExternalLink_48);
        default:
          _logger.Warning("No icons set for symbol " + symbolName);
          return new IconSet(Resources.SearchPlus_24, Resources.SearchPlus_32, Resources.SearchPlus_48);
      }
    }

    private void UpdateToolTipText()
    {
      if (!string.IsNullOrEmpty(ReferencedSceneId))
      {
        // Searches every descendant of the root for a matching id; the id is parsed again for each
        // candidate.
        SceneViewModel scene = SceneListViewModel.Instance.RootScene.Descendants()
            .FirstOrDefault(x => x.SceneId == int.Parse(ReferencedSceneId));
        string referencedSceneName = scene?.Name;
        // The tooltip is enabled only when the scene exists and has a name; otherwise the text is
        // left unset.
        IsToolTipEnabled = !string.IsNullOrEmpty(referencedSceneName);
        if (IsToolTipEnabled)
        {
          ToolTipText = string.Format(Resources.ToolTipFmtNavigateToScene, Environment.NewLine, referencedSceneName);
        }
      }
      else
      {
        IsToolTipEnabled = false;
      }
    }
  }

  /// <summary>
  /// Supplies the property grid's scene choices, keyed by scene id, with the scene's full path as
  /// the display text.
  /// </summary>
  public class ScenesItemsSource : IItemsSource
  {
    public ItemCollection GetValues()
    {
      // ToDictionary throws if two descendants share a scene id.
      var scenes = SceneListViewModel.Instance
          .RootScene.Descendants()
          .ToDictionary(x => x.SceneId, x => x);

      var items = new ItemCollection();

      foreach (int sceneId in scenes.Keys)
      {
        items.Add(sceneId, FullQualifiedSceneName(scenes[sceneId].SceneId, scenes));
      }

      return items;
    }

    /// <summary>
    /// Follows parent links until it reaches a scene whose ParentSceneId is 0, placing each
    /// parent's name before the current path with a backslash. For example, scene C whose parent B
    /// has ParentSceneId 0 gives B\C. A parent id that is not in the dictionary throws
    /// KeyNotFoundException.
    /// </summary>
    private static string FullQualifiedSceneName(int sceneId, Dictionary<int, SceneViewModel> scenes)
    {
      var name = string.Empty;
      var current = scenes[sceneId];

      while (true)
      {
        if (!string.IsNullOrEmpty(name))
        {
          name = @"\" + name;
        }

        name = current.Name + name;

        if (current.ParentSceneId == 0)
        {
          break;
        }

        current = scenes[current.ParentSceneId];
      }

      return name;
    }
  }

  /// <summary>
  /// Display labels for the icon names; the constant values are also the cases that
  /// GetImagesBySymbolName switches on.
  /// </summary>
  public class IconNamesItemsSource : IItemsSource
  {
    public const string ChevronLeft = "ChevronLeft";
    public const string ChevronUp = "ChevronUp";
    public const string ChevronRight = "ChevronRight";
    public const string ChevronDown = "ChevronDown";
    public const string Expand = "Expand";
    public const string SearchPlus = "SearchPlus";
    public const string SearchMinus = "SearchMinus";
    public const string ExternalLink = "ExternalLink";

    public ItemCollection GetValues()
    {
      var items = new ItemCollection();

      items.Add(ChevronLeft, Resources.PropertyListIcon_ArrowLeft);
      items.Add(ChevronUp, Resources.PropertyListIcon_ArrowUp);
      items.Add(ChevronRight, Resources.PropertyListIcon_ArrowRight);
      items.Add(ChevronDown, Resources.PropertyListIcon_ArrowDown);
      items.Add(Expand, Resources.PropertyListIcon_Expand);
      items.Add(SearchPlus, Resources.PropertyListIcon_ZoomIn);
      items.Add(SearchMinus, Resources.PropertyListIcon_ZoomOut);
      items.Add(ExternalLink, Resources.PropertyListIcon_Link);

      return items;
    }
  }
}
