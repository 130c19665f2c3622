using System; 
using System.Text;
using System.ComponentModel;

namespace Alvovio.UI.Localization
{
    public class LocalizedPropertyDescriptor : PropertyDescriptor
    {
	/// <summary>
	/// LocalizedPropertyDescriptor Constructor.
	/// </summary>
	/// <param name="basePropertyDescriptor">Used to create a PropertyDescriptor wrapper.</param>
        public LocalizedPropertyDescriptor(PropertyDescriptor basePropertyDescriptor)
            : base(basePropertyDescriptor)
        {
            // Kept because the base copy constructor carries only the name and attributes. Value
            // operations must reach the wrapped descriptor itself.
            mBasePropertyDescriptor = basePropertyDescriptor;
        }

	/// <summary>
	/// Overriden DisplayName property and handles translating.
	/// </summary>
        public override string DisplayName
        {
            get
            {
                foreach (Attribute attrib in mBasePropertyDescriptor.Attributes)
                {
                    // The type must match exactly, so a subclass of LocalizedPropertyAttribute is
                    // not recognised. Only the first matching attribute is used.
                    if (attrib.GetType().Equals(typeof(LocalizedPropertyAttribute)))
                    {
                        string nameToken = (attrib as LocalizedPropertyAttribute).Name;
                        // A key missing from the table shows as "Missing String ID: <key>" rather
                        // than the base display name.
                        string translatedValue = Alvovio.Resources.StringTable.GetString(nameToken);
                        return translatedValue;
                    }
                }
                // Reached only when the property has no LocalizedPropertyAttribute.
                return mBasePropertyDescriptor.DisplayName; // Fail safe
            }
        }

	/// <summary>
	/// Overriden Description property and handles translating.
	/// </summary>
        public override string Description
        {
            get
            {
                foreach (Attribute attrib in mBasePropertyDescriptor.Attributes)
                {
                    if (attrib.GetType().Equals(typeof(LocalizedPropertyAttribute)))
                    {
                        // The description key may be null even when a name key is present.
                        string nameToken = (attrib as LocalizedPropertyAttribute).Description;
                        if (nameToken == null) break; // no description key: the base description
                        string translatedValue = Alvovio.Resources.StringTable.GetString(nameToken);
                        return translatedValue;
                    }
                }
                // Also reached when the attribute carries no description key.
                return mBasePropertyDescriptor.Description; // Fail safe
            }
        }

	/// <summary>
	/// Overriden CanResetValue property and does not handle translating.
	/// </summary>
        public override bool CanResetValue(object component)
        {
            return mBasePropertyDescriptor.CanResetValue(component);
        }

	/// <summary>
	/// Overriden ComponentType property where the wrapper gets the component type
	/// and does not handle translating.
	/// </summary>
        public override Type ComponentType
        {
            get
            {
                return mBasePropertyDescriptor.ComponentType;
            }
        }

	/// <summary>
	/// Overriden GetValue property where the wrapper gets the value
	/// and does not handle translating.
	/// </summary>
        public override object GetValue(object component)
        {
            // Get, set, reset and serialization all pass straight to the wrapped descriptor. Only
            // the name and description are localized.
            return mBasePropertyDescriptor.GetValue(component);
        }

	/// <summary>
	/// Overriden IsReadOnly property where the wrapper checks readOnly state
	/// and does not handle translating.
	/// </summary>
        public override bool IsReadOnly
        {
            get
            {
                return mBasePropertyDescriptor.IsReadOnly;
            }
        }

	/// <summary>
	/// Overriden PropertyType property where the wrapper gets the PropertyType
	/// and does not handle translating.
	/// </summary>
        public override Type PropertyType
        {
            get
            {
                return mBasePropertyDescriptor.PropertyType;
            }
        }

	/// <summary>
	/// Overriden ResetValue property where the wrapper resets the value.
	/// and does not handle translating.
	/// </summary>
        public override void ResetValue(object component)
        {
            mBasePropertyDescriptor.ResetValue(component);
        }

	/// <summary>
	/// Overriden SetValue property sets the active value.
	/// </summary>
        public override void SetValue(object component, object value)
        {
            mBasePropertyDescriptor.SetValue(component, value);
        }

	/// <summary>
	/// Overriden ShouldSerializeValue property.
	/// </summary>
        public override bool ShouldSerializeValue(object component)
        {
            return mBasePropertyDescriptor.ShouldSerializeValue(component);
        }

        private PropertyDescriptor mBasePropertyDescriptor = null;
    }
}
