/*
 * Shows enum values as localized texts: the text of value V of enum type E is the resource
 * "E_V" of the given ResourceManager; a value without a resource is shown by its name. Texts are
 * converted back to the value whose text or name they equal.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Ixdalin.MapView.Core.Desktop.Converters
{
    internal class BaseResourceEnumConverter : EnumConverter
    {
        private readonly ResourceManager _resourceManager;

        public BaseResourceEnumConverter(Type type, ResourceManager resourceManager) : base(type)
        {
            _resourceManager = resourceManager;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && value.GetType() == EnumType)
            {
                return GetText(value, culture);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                foreach (var enumValue in Enum.GetValues(EnumType))
                {
                    if (text == GetText(enumValue, culture))
                    {
                        return enumValue;
                    }
                }
            }

            return base.ConvertFrom(context, culture, value);
        }

        private string GetText(object value, CultureInfo culture)
        {
            var name = Enum.GetName(EnumType, value);
            return _resourceManager.GetString($"{EnumType.Name}_{name}", culture) ?? name ?? value.ToString();
        }
    }
}
