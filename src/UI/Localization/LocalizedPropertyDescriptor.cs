/*
 * Wraps an existing property descriptor so that its display name and description come from
 * Resources.StringTable when the property carries a LocalizedPropertyAttribute, and from the
 * wrapped descriptor otherwise. Every value and type member passes straight through to the wrapped
 * descriptor. Reading, writing, resetting and serializing therefore behave as they do on the
 * wrapped descriptor.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using Resources;

namespace UI.Localization
{
	public class LocalizedPropertyDescriptor : PropertyDescriptor
	{
		private PropertyDescriptor mBasePropertyDescriptor;

		/// <summary>
		/// The base copy constructor takes over the name and attributes; the reference is kept for
		/// delegation.
		/// </summary>
		public LocalizedPropertyDescriptor(PropertyDescriptor basePropertyDescriptor)
			: base(basePropertyDescriptor)
		{
			mBasePropertyDescriptor = basePropertyDescriptor;
		}

		public override string DisplayName
		{
			get
			{
				AttributeCollection attributes = mBasePropertyDescriptor.Attributes;
				foreach (System.Attribute attrib in attributes)
				{
					// Matches the attribute's exact type, so an attribute derived from
					// LocalizedPropertyAttribute is not used; the first match wins.
					if (attrib.GetType().Equals(typeof(LocalizedPropertyAttribute)))
					{
						LocalizedPropertyAttribute localizedPropertyAttribute = (LocalizedPropertyAttribute)attrib;
						return StringTable.GetString(localizedPropertyAttribute.Name);
					}
				}
				return mBasePropertyDescriptor.DisplayName;
			}
		}

		public override string Description
		{
			get
			{
				AttributeCollection attributes = mBasePropertyDescriptor.Attributes;
				foreach (System.Attribute attrib in attributes)
				{
					if (attrib.GetType().Equals(typeof(LocalizedPropertyAttribute)))
					{
						LocalizedPropertyAttribute localizedPropertyAttribute = (LocalizedPropertyAttribute)attrib;
						// An attribute without a description key is passed over; the search
						// continues and then falls back to the wrapped description.
						if (localizedPropertyAttribute.Description != null)
							return StringTable.GetString(localizedPropertyAttribute.Description);
					}
				}
				return mBasePropertyDescriptor.Description;
			}
		}

		public override bool CanResetValue(object component)
		{
			return mBasePropertyDescriptor.CanResetValue(component);
		}

		public override Type ComponentType
		{
			get
			{
				return mBasePropertyDescriptor.ComponentType;
			}
		}

		public override object GetValue(object component)
		{
			return mBasePropertyDescriptor.GetValue(component);
		}

		public override bool IsReadOnly
		{
			get
			{
				return mBasePropertyDescriptor.IsReadOnly;
			}
		}

		public override Type PropertyType
		{
			get
			{
				return mBasePropertyDescriptor.PropertyType;
			}
		}

		public override void ResetValue(object component)
		{
			mBasePropertyDescriptor.ResetValue(component);
		}

		public override void SetValue(object component, object value)
		{
			mBasePropertyDescriptor.SetValue(component, value);
		}

		public override bool ShouldSerializeValue(object component)
		{
			return mBasePropertyDescriptor.ShouldSerializeValue(component);
		}
	}
}
