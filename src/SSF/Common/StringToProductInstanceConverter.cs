using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace IXVEVO.SSF.Common
{
    /// <summary>
    /// Converts a JSON array of strings to ProductInstance[]. JSON is used because one product
    /// instance may itself hold commas. Text that is not such an array throws.
    /// </summary>
    public class StringToProductInstanceConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }
            return JsonHelper.JsonDeserialize<string[]>(text).Select(s => new ProductInstance(s)).ToArray();
        }
    }
}
