using System;
using System.ComponentModel;
using System.Globalization;

namespace IXVEVO.SSF.Common
{
    /// <summary>
    /// Converts comma separated text, such as the values of a query key given more than once, to
    /// string[].
    /// </summary>
    public class StringToArrayConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            return text != null ? text.Split(',') : base.ConvertFrom(context, culture, value);
        }
    }
}
