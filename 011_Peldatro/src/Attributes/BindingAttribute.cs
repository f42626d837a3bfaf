using System;

namespace Peldatro.Attributes
{
    /// <summary>
    /// Binds a property's allowed values to other properties of the same object, named in
    /// Names and separated by ';' (the bounds, lower first, or the property holding the collection).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class BindingAttribute : Attribute
    {
        public BindingAttribute(string names)
        {
            Names = names;
        }

        public string Names { get; private set; }
        public LimitValues LimitValues { get; set; }
    }

    /// <summary>
    /// Shows a property only while the property PropertyName has a value that ShowOn contains.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class DynamicPropertyFilterAttribute : Attribute
    {
        public DynamicPropertyFilterAttribute(string propertyName, string showOn)
        {
            PropertyName = propertyName;
            ShowOn = showOn;
        }

        public string PropertyName { get; private set; }
        public string ShowOn { get; private set; }
    }
}
