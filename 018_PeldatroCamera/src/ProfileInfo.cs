/*
 * Holds a camera stream profile (key, display name, URI, stream format, view area index and an
 * enabled flag) and controls how it shows in a property grid. The key gives the profile its
 * identity: "0" is the default key and an empty string the empty key. Clone goes through the
 * protected copy constructor, so editing code can work on a copy. As its own
 * ICustomTypeDescriptor, the class filters its properties through DynamicPropertyFilterAttribute,
 * hiding a property unless another property's current value matches what the attribute lists;
 * every other descriptor request is passed on to TypeDescriptor.
 */
using System;
using System.ComponentModel;
using VideoSource;
using Peldatro.Attributes;

namespace Peldatro.Camera
{
    [Serializable]
    public class ProfileInfo : ICloneable, ICustomTypeDescriptor
    {
        #region Public fields

        public const string DataRowKey = "Profile";
        public static readonly string EmptyParameter = string.Empty;
        /// <summary>
        /// IsDefaultProfileKey compares ProfileKey to this text by value, so any profile built with
        /// the key "0" counts as default.
        /// </summary>
        public static readonly string DefaultProfileKey = "0";

        #endregion

        #region Protected fields
                
        #endregion

        #region Public properties

        [Browsable(false)]
        public virtual string ProfileKey {get; protected set;}

        [Browsable(false)]
        public bool IsDefaultProfileKey
        {
            get { return ProfileKey == DefaultProfileKey; }
        }

        [Browsable(false)]
        public bool IsEmptyProfileKey
        {
            get { return ProfileKey == EmptyParameter; }
        }

        [Browsable(false)]
        public virtual string Name { get; set; }

        /// <summary>Fills the profile from the device's key/value parameters; each family reads its own keys.</summary>
        public virtual void CreateProfile(System.Collections.IDictionary values) { }

        [Browsable(false)]
        public virtual string Uri { get; set; }

        public virtual StreamFormat VideoFormat { get; set; }

        [Browsable(false)]
        public virtual int ViewAreaIndex { get; set; }

        /// <summary>
        /// A public field rather than a property, so it is absent from the property descriptors the
        /// grid shows; the copy constructor still carries it over to clones.
        /// </summary>
        [Browsable(false)]
        public bool IsEnable = true;

        #endregion

        #region ~ctors

        /// <summary>
        /// A new profile starts with empty Name and Uri, view area 0, MJPEG format and enabled.
        /// </summary>
        public ProfileInfo(string profileKey)
        {
            ProfileKey = profileKey;
            Name = EmptyParameter;
            Uri = EmptyParameter;
            ViewAreaIndex = 0;
            VideoFormat = StreamFormat.MJPEG;
        }

        protected ProfileInfo(ProfileInfo profile)
        {
            ProfileKey = profile.ProfileKey;
            Name = profile.Name;
            Uri = profile.Uri;
            VideoFormat = profile.VideoFormat;
            ViewAreaIndex = profile.ViewAreaIndex;
            IsEnable = profile.IsEnable;
        }
        #endregion

        #region Public methods

        public override string ToString()
        {
            return Name;
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Builds a base ProfileInfo, so a derived class must override this to keep its own type
        /// and extra state in the copy.
        /// </summary>
        public virtual object Clone()
        {
            return new ProfileInfo(this);
        }
        #endregion

        #region ICustomTypeDescriptor methods

        protected PropertyDescriptorCollection GetFilteredProperties(Attribute[] attributes)
        {
            // Passing true bypasses this class's own descriptor methods, which keeps the call from
            // recursing back into GetProperties.
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(this, attributes, true);
            PropertyDescriptorCollection filteredCollection = new PropertyDescriptorCollection(new PropertyDescriptor[0]);

            foreach (PropertyDescriptor info in pdc)
            {
                bool visible = false;
                bool hasAttribute = false;
                foreach (Attribute attribute in info.Attributes)
                {
                    if (attribute is DynamicPropertyFilterAttribute)
                    {
                        hasAttribute = true;
                        DynamicPropertyFilterAttribute attr = (DynamicPropertyFilterAttribute)attribute;
                        PropertyDescriptor dpInfo = pdc[attr.PropertyName];
                        // The property is kept when the named controlling property's value, as
                        // text, is found in ShowOn; for example, with default settings VideoFormat
                        // reads as MJPEG, so an attribute naming VideoFormat shows its property
                        // only if ShowOn finds that text.
                        if (attr.ShowOn.IndexOf(dpInfo.GetValue(this).ToString()) > -1)
                            visible = true;
                    }
                }
                // Properties without the attribute always pass; with several such attributes, one
                // match is enough.
                if (!hasAttribute || visible)
                    filteredCollection.Add(info);
            }

            return filteredCollection;
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        /// <summary>
        /// Every descriptor belongs to this instance itself, so the grid edits this object
        /// directly.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetFilteredProperties(attributes);
        }


        /// <summary>
        /// Both GetProperties forms go through the same filter, the parameterless one with no
        /// attribute restriction.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return GetFilteredProperties(new Attribute[0]);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        #endregion
    }
}
