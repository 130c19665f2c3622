/*
 * A culture that reports itself as Martian, with name ma and three-letter names mat and MAT, while
 * all other culture data come from af-ZA. Its native name is Martian run through Martian.Generate,
 * so it may differ between reads.
 */
using System.Globalization;

namespace UI.Localization
{
	public class MartianCultureInfo : CultureInfo
	{
		public MartianCultureInfo()
			: base("af-ZA")
		{
		}

		public override string DisplayName
		{
			get
			{
				return EnglishName;
			}
		}

		public override string EnglishName
		{
			get
			{
				return "Martian";
			}
		}

		public override string NativeName
		{
			get
			{
				return Martian.Generate(EnglishName);
			}
		}

		public override string Name
		{
			get
			{
				return "ma";
			}
		}

		public override string TwoLetterISOLanguageName
		{
			get
			{
				return Name;
			}
		}

		public override string ThreeLetterISOLanguageName
		{
			get
			{
				return "mat";
			}
		}

		public override string ThreeLetterWindowsLanguageName
		{
			get
			{
				return "MAT";
			}
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
