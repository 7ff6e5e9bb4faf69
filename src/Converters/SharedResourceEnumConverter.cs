/*
 * Passes this assembly's shared Resources.ResourceManager, together with the enum type given to
 * the constructor, to BaseResourceEnumConverter.
 */
using Ixdalin.MapView.Core.Desktop.Properties;
using System;

namespace Ixdalin.MapView.Core.Desktop.Converters
{
    internal class SharedResourceEnumConverter : BaseResourceEnumConverter
    {
        #region Ctor

        public SharedResourceEnumConverter(Type type) : base(type, Resources.ResourceManager) { }

        #endregion
    }
}
