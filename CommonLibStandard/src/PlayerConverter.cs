using System;
using System.ComponentModel;
using System.Globalization;

namespace CommonLibStandard
{
    /// <summary>
    /// Only ConvertFrom is overridden; the Player is built from value.ToString(), and a null value
    /// throws.
    /// </summary>
    public class PlayerConverter : TypeConverter
    {
        // Overrides the ConvertFrom method of TypeConverter.
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Convert the string back to Player object
            return new Player(value.ToString());
        }
    }
}
