  /*
   * Attribute that holds string keys for a property's display name and optional description; it
   * stores the keys but does no lookup itself. It is allowed once per property and is inherited.
   */
  using System;

namespace Alvovio.UI.Localization
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class LocalizedPropertyAttribute : Attribute
    {
        private string mNameKey;
        /// <summary>
        /// Stays null when the one-argument constructor is used.
        /// </summary>
        private string mDescriptionKey;

        public LocalizedPropertyAttribute(string nameKey)
        {
            mNameKey = nameKey;
        }

        public LocalizedPropertyAttribute(string nameKey, string descriptionKey) : this(nameKey)
        {
            mDescriptionKey = descriptionKey;
        }

        public string Name { get { return mNameKey; } set { mNameKey = value; } }
        public string Description { get { return mDescriptionKey; } set { mDescriptionKey = value; } }
    }
}
