// Stand-in for Tekla Structures: the dialog data types (Tekla.Structures.Datatype) that NortaRel's view model uses.
using System;
using System.ComponentModel;
using System.Globalization;

namespace Tekla.Structures.Datatype
{
    /// <summary>A length in millimetres; shown and edited as text in the dialog's text boxes.</summary>
    [TypeConverter(typeof(DistanceConverter))]
    public partial struct Distance
    {
        public double Millimeters { get; set; }
        public Distance(double millimeters) { Millimeters = millimeters; }
        public override string ToString() => Millimeters.ToString(CultureInfo.CurrentCulture);
    }

    public class DistanceConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
            value is string s ? new Distance(double.Parse(s, culture ?? CultureInfo.CurrentCulture)) : base.ConvertFrom(context, culture, value);
    }

    /// <summary>Names the integer kind of a dialog attribute.</summary>
    public partial struct Integer { }

    /// <summary>Names the string kind of a dialog attribute.</summary>
    public partial struct String { }
}
