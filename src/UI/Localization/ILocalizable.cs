using System.Windows.Forms;
using System.Collections.Generic;

namespace UI.Localization
{
	/// <summary>
	/// Implemented by screens that set their own translated texts and list the controls to leave
	/// untranslated.
	/// </summary>
	public interface ILocalizable
	{
		/// <summary>
		/// Assigns the localized string values to the text properties of the controls 
		/// </summary>
		void LocalizeText();

		/// <summary>
		/// Returns a list of controls which are not to be localized by the U.I. Localization framework
		/// </summary>
		List<Control> GetExcludedControls();
	}
}
