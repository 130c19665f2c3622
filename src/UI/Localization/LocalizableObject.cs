/*
 * Makes an object's properties appear under translated names and descriptions. Its
 * ICustomTypeDescriptor.GetProperties returns the object's ordinary descriptors, each wrapped in a
 * LocalizedPropertyDescriptor. All other descriptor queries go to TypeDescriptor with the flag
 * that ignores custom type descriptors, which keeps them from calling back into this object. The
 * static GetProperties overloads do the wrapping for any object, so types that do not derive from
 * this class can still call them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace UI.Localization
{
	public class LocalizableObject : ICustomTypeDescriptor
	{
		/// <summary>
		/// Most-recently-used cache of wrapped collections for calls without an attribute filter.
		/// It is keyed by object reference, holds at most 20 entries and keeps the least recently
		/// used first.
		/// </summary>
		private static List<KeyValuePair<object, PropertyDescriptorCollection>> msRecentPropDescriptorCollections = new List<KeyValuePair<object, PropertyDescriptorCollection>>();

		public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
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
			return this;
		}

		public static PropertyDescriptorCollection GetProperties(object localizableObject, Attribute[] attributes)
		{
			PropertyDescriptorCollection propertyDescriptorCollection;
			if (attributes == null)
			{
				foreach (KeyValuePair<object, PropertyDescriptorCollection> objAndPropDesc in msRecentPropDescriptorCollections)
				{
					if (localizableObject == objAndPropDesc.Key)
					{
						// Moving the hit to the end keeps the list ordered by last use. The loop
						// ends by returning, so changing the list inside it does not disturb the
						// enumeration.
						msRecentPropDescriptorCollections.Remove(objAndPropDesc);
						msRecentPropDescriptorCollections.Add(objAndPropDesc);
						return objAndPropDesc.Value;
					}
				}
			}
			PropertyDescriptorCollection properties = ((attributes == null) ? TypeDescriptor.GetProperties(localizableObject, true) : TypeDescriptor.GetProperties(localizableObject, attributes, true));
			propertyDescriptorCollection = new PropertyDescriptorCollection(null);
			foreach (PropertyDescriptor descriptor in properties)
			{
				propertyDescriptorCollection.Add(new LocalizedPropertyDescriptor(descriptor));
			}
			if (attributes == null)
			{
				// Once 20 entries are held, the least recently used one, at index 0, is evicted
				// before adding. Filtered calls are never cached.
				if (msRecentPropDescriptorCollections.Count >= 20)
				{
					msRecentPropDescriptorCollections.RemoveAt(0);
				}
				msRecentPropDescriptorCollections.Add(new KeyValuePair<object, PropertyDescriptorCollection>(localizableObject, propertyDescriptorCollection));
			}
			return propertyDescriptorCollection;
		}

		public static PropertyDescriptorCollection GetProperties(object localizableObject)
		{
			return GetProperties(localizableObject, null);
		}
	}
}
