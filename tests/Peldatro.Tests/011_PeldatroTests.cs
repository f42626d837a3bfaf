/*
 * Covers two helpers: Tools.GetEnumValues, which yields an enum's members lazily, and
 * AvailableInt32Converter, which keeps an int property between the values of the properties named
 * in its Binding attribute. The converter reads the bound limits and the current value from the
 * context's instance, so the test passes a small hand-made ITypeDescriptorContext.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Peldatro;
using Peldatro.Attributes;
using Peldatro.TypeConverters;
using Xunit;

namespace Peldatro.Tests
{
    public class PeldatroTests
    {
        private enum Colour { Red, Green }

        [Fact]
        public void GetEnumValuesListsMembersAndRefusesNonEnumsOnEnumeration()
        {
            Assert.Equal(new[] { Colour.Red, Colour.Green }, Tools.GetEnumValues<Colour>().ToArray());
            var lazy = Tools.GetEnumValues<int>();
            // The check for a non-enum type runs only when the sequence is enumerated, not at the
            // call.
            Assert.Throws<ArgumentException>(() => lazy.ToArray());
        }

        private class Profile
        {
            public int MinBitrate { get; set; } = 100;
            public int MaxBitrate { get; set; } = 2000;

            /// <summary>
            /// The limits are MinBitrate and MaxBitrate of the same object, 100 and 2000.
            /// </summary>
            [TypeConverter(typeof(AvailableInt32Converter)), Binding("MinBitrate;MaxBitrate", LimitValues = LimitValues.GreaterAndLess)]
            public int Bitrate { get; set; } = 700;
        }

        [Fact]
        public void Int32ConverterClampsToTheBoundPropertiesAndReadsTheValueBackForText()
        {
            var profile = new Profile();
            var property = TypeDescriptor.GetProperties(profile)["Bitrate"];
            var context = new Context(profile, property);
            var converter = (AvailableInt32Converter)property.Converter;
            // 5 is below 100 and comes out as "100"; 9000 is above 2000 and comes out as "2000".
            Assert.Equal("100", converter.ConvertTo(context, null, 5, typeof(string)));
            Assert.Equal("2000", converter.ConvertTo(context, null, 9000, typeof(string)));
            // "fast" is not a number, so the converter returns the property's current value, 700.
            Assert.Equal(700, converter.ConvertFrom(context, null, "fast"));
        }

        /// <summary>
        /// Supplies only the instance and the property descriptor; no container or services are
        /// offered.
        /// </summary>
        private class Context : ITypeDescriptorContext
        {
            public Context(object instance, PropertyDescriptor property) { Instance = instance; PropertyDescriptor = property; }
            public IContainer Container => null;
            public object Instance { get; }
            public PropertyDescriptor PropertyDescriptor { get; }
            public object GetService(Type serviceType) => null;
            public void OnComponentChanged() { }
            public bool OnComponentChanging() => true;
        }
    }
}
