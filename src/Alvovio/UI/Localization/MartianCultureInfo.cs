using System.Globalization;

namespace Alvovio.UI.Localization
{
    /// <summary>
    /// MartianCultureInfo inherits from generic library class; used as representation of
    /// localized culture.
    /// </summary>
    public class MartianCultureInfo: CultureInfo
    {
        /// <summary>
        /// Built on "af-ZA", so formatting comes from that culture. Only the naming members below
        /// are replaced.
        /// </summary>
        public MartianCultureInfo()
            : base("af-ZA")
        {
        }

	/// <summary>
	/// Overriden DisplayName property that returns the EnglishName.
	/// </summary>
        public override string DisplayName {
            // Shows the fixed English name instead of anything derived from af-ZA.
            get { return EnglishName; }
        }

	/// <summary>
	/// Overriden EnglishName property that returns the fixed culture description.
	/// </summary>
        public override string EnglishName {
            get { return "Martian"; }
        }

	/// <summary>
	/// Overriden NativeName property that returns the value based off of calling
	/// the Martian.Generate method.
	/// </summary>
        public override string NativeName
        {
            // Computed from EnglishName on every read.
            get { return Martian.Generate(EnglishName); }
        }

	/// <summary>
	/// Overriden Name property that returns the fixed culture name.
	/// </summary>
        public override string Name
        {
            // Matches the "ma" that ApplicationSupportedLocales.GetCultureInfo tests for, so the
            // locale can be looked up again by Name.
            get { return "ma"; }
        }

	/// <summary>
	/// Overriden TwoLetterISO language representation.
	/// </summary>
        public override string TwoLetterISOLanguageName
        {
            get { return Name; }
        }

	/// <summary>
	/// Overriden string representation of the class's property.
	/// </summary>
        public override string ThreeLetterISOLanguageName
        {
            get { return "mat"; }
        }

	/// <summary>
	/// Overriden string representation of the class's Windows language name.
	/// </summary>
        public override string ThreeLetterWindowsLanguageName
        {
            // Does not start with "en" once lower-cased, so the supported-locales scan never
            // counts this culture as English.
            get { return "MAT"; }
        }

	/// <summary>
	/// Overriden ToString method.
	/// </summary>
        public override string ToString() { return Name; }
    }
}
