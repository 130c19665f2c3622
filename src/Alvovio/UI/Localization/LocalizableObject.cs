/*
 * Supplies localized property descriptors for forms and controls through ICustomTypeDescriptor:
 * the default descriptors from TypeDescriptor are each wrapped in a LocalizedPropertyDescriptor,
 * so property grids and designers see the wrapped versions. The instance GetProperties overloads
 * route to static overloads, which other types can also call with any object. Unfiltered requests
 * are answered from a shared list that holds the 20 most recently requested objects, reordered on
 * every hit so the oldest entry is evicted first. The remaining ICustomTypeDescriptor members pass
 * through to TypeDescriptor with noCustomTypeDesc set to true, which keeps TypeDescriptor from
 * calling back into this class.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Forms;
using System.ComponentModel.Design.Serialization;

namespace Alvovio.UI.Localization
{
    public interface ILocalizable
    {
        void LocalizeText();
        List<Control> GetExcludedControls();
    }

    /// <summary>
    /// Base class for localizable forms and controls
    /// </summary>
    public  class LocalizableObject : ICustomTypeDescriptor
    {                      
         /// <summary>
         /// Shared by every instance and keyed by object reference, with list position as recency:
         /// index 0 is the least recently used entry and the end is the most recent. GetProperties
         /// caps it at 20 entries, and each entry keeps its key object reachable while it stays
         /// listed.
         /// </summary>
         private static List<KeyValuePair<object, PropertyDescriptorCollection>> msRecentPropDescriptorCollections = 
            new List<KeyValuePair<object, PropertyDescriptorCollection>>();

        #region ICustomTypeDescriptor Members

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // Passing this lets the static overload cache the result under this instance.
            return GetProperties(this, attributes);
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(this);
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            // Every descriptor is invoked against this object itself, since it owns all of its
            // properties.
            return this;
        }

        #endregion
        
        /// <summary>
        /// Returns property descriptors, internally caches a few recent collections
        /// </summary>
        /// <param name="localizableObject">The localizable object whose properties are requested</param>
        /// <param name="attributes">Attribute filters</param>
        /// <returns></returns>
        public static PropertyDescriptorCollection GetProperties(Object localizableObject, Attribute[] attributes)
        {
            // Only unfiltered requests use the cache, because the cache key ignores attributes and
            // a filtered collection would hold different descriptors.
            if (attributes == null)
            {
                // Try to find locally cached descriptors for recent requests
                foreach (KeyValuePair<object, PropertyDescriptorCollection> objAndPropDesc in msRecentPropDescriptorCollections)
                {
                    // The == on object is an identity comparison, so two distinct but equal
                    // objects get separate cache entries.
                    if (localizableObject == objAndPropDesc.Key)
                    {
                        // Move this recently accessed one to the back
                        msRecentPropDescriptorCollections.Remove(objAndPropDesc);
                        msRecentPropDescriptorCollections.Add(objAndPropDesc);
                        return objAndPropDesc.Value;
                    }
                }
            }

            // Get the default collection of properties
            PropertyDescriptorCollection propDescriptorCollection = (attributes == null) ?
                TypeDescriptor.GetProperties(localizableObject, true) :
                TypeDescriptor.GetProperties(localizableObject, attributes, true);

            // Replace the default ones with our localized property descriptors.
            PropertyDescriptorCollection newPropDescriptorCollection = new PropertyDescriptorCollection(null);
            
            // Wraps each default descriptor in order; an object with no properties yields an empty
            // collection, which is still cached.
            foreach (PropertyDescriptor descriptor in propDescriptorCollection)
            {
                newPropDescriptorCollection.Add(new LocalizedPropertyDescriptor(descriptor));
            }

            // Only cache property descriptors for non-filtered requests
            if (attributes == null)
            {
                // With 20 entries, adding a 21st first removes index 0, the least recently hit
                // object, so the count stays at 20.
                if (msRecentPropDescriptorCollections.Count >= 20)
                {
                    msRecentPropDescriptorCollections.RemoveAt(0);
                }
                msRecentPropDescriptorCollections.Add(
                    new KeyValuePair<object, PropertyDescriptorCollection>(localizableObject, newPropDescriptorCollection));
            }

            return newPropDescriptorCollection;
        }

        /// <summary>
        /// Returns the default property descriptors 
        /// </summary>
        /// <param name="localizableObject"></param>
        /// <returns></returns>
        public static PropertyDescriptorCollection GetProperties(Object localizableObject)
        {
            // A null attribute array selects the cached, unfiltered path.
            return GetProperties(localizableObject, null);
        }
    }
}
