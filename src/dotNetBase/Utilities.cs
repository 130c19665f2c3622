using System;
using System.Windows.Forms;

namespace dotNetBase
{
 	/// <summary>
	/// Helpers for building log file names.
	/// </summary>

  public class Utilities
  {
		/// <summary>
		/// Devuelve un nombre Log Nuevo
		/// </summary>
		/// <returns></returns>
		public static string GetNewTextLogfileName()
		{
            DateTime t = System.DateTime.Now;
			// Month and day are not zero-padded, so names look like 2024-3-7.log and do not sort
			// by date as text.
			return t.Year.ToString() + "-" + t.Month.ToString()  + "-"+ t.Day.ToString()+ ".log";
		}

        /// <summary>
        /// Devuelve un nombre Log Nuevo
        /// </summary>
        /// <returns></returns>
        public static string GetNewXmlLogfileName()
        {
            DateTime t = System.DateTime.Now;
            return t.Year.ToString() + "-" + t.Month.ToString() + "-" + t.Day.ToString() + ".xml";
        }
  }
}
