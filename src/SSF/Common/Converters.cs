/*
 * Attaches a TypeConverter to a type through TypeDescriptor, unless that type's current converter
 * is already of that kind.
 */
using System.ComponentModel;

namespace IXVEVO.SSF.Common
{
    public class Converters
    {
        public static void Register<T, TC>() where TC : TypeConverter
        {
            if (TypeDescriptor.GetConverter(typeof(T)) is TC)
            {
                return;
            }
            TypeDescriptor.AddAttributes(typeof(T), new TypeConverterAttribute(typeof(TC)));
        }
    }
}
