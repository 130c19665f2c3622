using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace UI.Localization
{
	public class LocalizableObject : ICustomTypeDescriptor
	{
		private static List<KeyValuePair<object, PropertyDescriptorCollection>> msRecentPropDescriptorCollections = new List<KeyValuePair<object, PropertyDescriptorCollection>>();

		public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			PropertyDescriptorCollection result = GetProperties(this, attributes);
			return result;
		}

		public PropertyDescriptorCollection GetProperties()
		{
			PropertyDescriptorCollection result = GetProperties(this);
			return result;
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
				foreach (KeyValuePair<object, PropertyDescriptorCollection> msRecentPropDescriptorCollection in msRecentPropDescriptorCollections)
				{
					if (localizableObject == msRecentPropDescriptorCollection.Key)
					{
						msRecentPropDescriptorCollections.Remove(msRecentPropDescriptorCollection);
						msRecentPropDescriptorCollections.Add(msRecentPropDescriptorCollection);
						return msRecentPropDescriptorCollection.Value;
					}
				}
			}
			PropertyDescriptorCollection properties = ((attributes == null) ? TypeDescriptor.GetProperties(localizableObject, true) : TypeDescriptor.GetProperties(localizableObject, attributes, true));
			propertyDescriptorCollection = new PropertyDescriptorCollection((PropertyDescriptor[])null);
			foreach (PropertyDescriptor item in properties)
			{
				propertyDescriptorCollection.Add(new LocalizedPropertyDescriptor(item));
			}
			if (attributes == null)
			{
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
			PropertyDescriptorCollection result = GetProperties(localizableObject, (Attribute[])null);
			return result;
		}
	}
}
