/*
 * Marks an enum member with a key that NamedEnumExtensions looks up in the b900Messages resources.
 */
namespace b900Cam
{
    using System;

    public class NameAttribute : Attribute
    {
        public string Name { get; private set; }

        public NameAttribute(string name)
        {
            this.Name = name;
        }
    }
}
