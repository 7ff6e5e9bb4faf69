/*
 * Three ordered icon sizes numbered from 1, converted through a converter type that is named by
 * string.
 */
using System.ComponentModel;

namespace Ixdalin.MapView.Core.Desktop.SceneNodes;

[TypeConverter("Ixdalin.MapView.Core.Desktop.Converters.SharedResourceEnumConverter")]
public enum IconSize
{
    Small = 1,

    Medium = 2,

    Large = 3
}
