using System;
using System.ComponentModel;
using Peldatro.Attributes;

namespace Peldatro.TypeConverters
{
    public static class AvailableValuesExtensions
    {
        /// <summary>The value of the named property of the object being edited.</summary>
        public static object GetValueByInfo(this ITypeDescriptorContext context, string name)
        {
            return TypeDescriptor.GetProperties(context.Instance)[name].GetValue(context.Instance);
        }

        /// <summary>
        /// Takes the bounds named by the edited property's BindingAttribute from the object being
        /// edited; false when there is no context or no binding.
        /// </summary>
        public static bool FillAvailableValues(this IRangeAvailableConverter<int> converter, ITypeDescriptorContext context)
        {
            BindingAttribute binding = BindingOf(context);
            if (binding == null || binding.LimitValues == LimitValues.Collection)
                return false;
            string[] names = binding.Names.Split(';');
            converter.MinValue = Convert.ToInt32(context.GetValueByInfo(names[0]));
            converter.MaxValue = Convert.ToInt32(context.GetValueByInfo(names[names.Length - 1]));
            return true;
        }

        private static BindingAttribute BindingOf(ITypeDescriptorContext context)
        {
            if (context == null || context.Instance == null || context.PropertyDescriptor == null)
                return null;
            return context.PropertyDescriptor.Attributes[typeof(BindingAttribute)] as BindingAttribute;
        }
    }
}
