  /*
   * Panel that localizes itself once, in a fixed order of overridable steps. The order is a
   * pre-step hook, the panel's own static text, its direct children's tooltips, the child controls
   * via ControlLocalizer (unless disabled), and finally a dynamic-text hook. Derived panels can
   * register child controls to skip; ControlLocalizer reads them through GetExcludedControls and
   * skips each one together with its subtree.
   */
  using System.Windows.Forms;
using System.Collections.Generic;
using Alvovio.UI.Localization;

namespace Alvovio.UI.Controls
{
    public class SymPanel : System.Windows.Forms.Panel, ILocalizable
    {
        /// <summary>
        /// Set only after every step finishes, so later calls return at once, but an exception
        /// part-way leaves it false and a later call restarts from the beginning.
        /// </summary>
        private bool mHasBeenLocalised = false; //for control localization
        /// <summary>
        /// Stays null until something is excluded; a null result from GetExcludedControls means
        /// nothing is excluded.
        /// </summary>
        private List<Control> mNonLocalizableControls;

        protected bool IsLocalizeChildControlsEnabled
        {
            get { return mIsLocalizeChildControlsEnabled; }
            set { mIsLocalizeChildControlsEnabled = value; }
        }
        private bool mIsLocalizeChildControlsEnabled = true;

        public SymPanel() : base()
        {
        }

        public virtual void LocalizeText()
        {
            if (mHasBeenLocalised)
            {
                return;
            }

            PreLocalizeText();
            LocalizeStaticText();
            LocalizeToolTipText();

            if (IsLocalizeChildControlsEnabled)
            {
                // Passing null means the exclusions come only from this panel's own
                // GetExcludedControls list.
                ControlLocalizer.LocalizeChildControls(this, null);
            }

            // Runs last, so text set here is not sent through the string table again by the
            // earlier steps.
            LocalizeDynamicText();

            mHasBeenLocalised = true;
        }

        public virtual List<Control> GetExcludedControls()
        {
            return mNonLocalizableControls;
        }

        protected virtual void PreLocalizeText()
        {
        }

        protected virtual void LocalizeStaticText()
        {
            ControlLocalizer.LocalizeStaticText(this);
        }

        protected virtual void LocalizeToolTipText()
        {
            ControlLocalizer.LocalizeToolTipText(this);
        }

        protected virtual void LocalizeDynamicText()
        {
        }

        protected void ExcludeControlFromLocalization(Control controlToExclude)
        {
            if (mNonLocalizableControls == null)
            {
                mNonLocalizableControls = new List<Control>();
            }

            // No duplicate check; the same control may appear twice, which only matters to callers
            // reading the list.
            mNonLocalizableControls.Add(controlToExclude);
        }

        protected void ExcludeControlsFromLocalization(IEnumerable<Control> controlsToExclude)
        {
            if (mNonLocalizableControls == null)
            {
                mNonLocalizableControls = new List<Control>();
            }

            mNonLocalizableControls.AddRange(controlsToExclude);
        }
    }
}
