/*
 * Supplies the value lists that the property grid offers for the polyline item's editable
 * properties, as value and label pairs built fresh on every call.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Ixdalin.MapView.Core.Desktop.Properties;

namespace Ixdalin.MapView.Core.Desktop.ViewModels;

public class OpacityItemsSource : IItemsSource
{
    public ItemCollection GetValues()
    {
        ItemCollection retVal = new ItemCollection();

        // Adding 0.1 ten times ends just below 1, so ten entries from 0.1 to 1.0 result. Rounding
        // the key turns sums like 0.30000000000000004 into 0.3, while the label is formatted from
        // the unrounded value as a whole percent.
        for (double idx = 0.1; idx <= 1; idx += 0.1)
        {
            retVal.Add(Math.Round(idx, 1), idx.ToString("P0"));
        }

        return retVal;
    }
}

public class StrokeThicknessItemsSource : IItemsSource
{
    public ItemCollection GetValues()
    {
        ItemCollection retVal = new ItemCollection();

        string templ = Resources.FmtStrokeThickness;
        // Offers 0 through 10 inclusive, matching the clamp in the StrokeThickness setter.
        for (int idx = 0; idx <= 10; idx++)
        {
            retVal.Add(idx, string.Format(templ, idx));
        }

        return retVal;
    }
}

public class IntrusionAreasItemsSource : IItemsSource
{
    public ItemCollection GetValues()
    {
        var retVal = new ItemCollection();
        // Returns an empty list when the area list singleton is missing or its source is not a
        // sequence of area view models; labels read Panel\Area.
        var areas = IntrusionAreaListViewModel.Instance?.AreasViewSource.Source as IEnumerable<IntrusionAreaViewModel>;
        
        if (areas != null)
        {
            foreach (var area in areas)
            {
                retVal.Add(area.Id, $"{area.PanelName}\\{area.AreaName}");
            }
        }

        return retVal;
    }
}

public class HorizontalAlignmentItemsSource : IItemsSource
{
    public ItemCollection GetValues()
    {
        ItemCollection retVal = new ItemCollection();
        var values = Enum.GetValues(typeof(HorizontalAlignment));
        foreach (var value in values)
        {
            var hAlignValue = (HorizontalAlignment)value;
            // Stretch is left out, so only the remaining alignments are offered.
            if (hAlignValue != HorizontalAlignment.Stretch)
            {
                retVal.Add(value, value.ToString());
            }
        }

        return retVal;
    }
}
