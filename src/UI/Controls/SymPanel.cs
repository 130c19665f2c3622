/*
 * A Panel that takes part in localization through ILocalizable. LocalizeText runs a fixed sequence
 * of overridable steps once, handing static text, tool tips and child controls to
 * ControlLocalizer. The panel also keeps a list of controls that derived classes exclude from
 * localization. The class never calls LocalizeText itself, unlike the user control and form
 * variants, which do so from OnLoad.
 */
using System.Collections.Generic;
using System.Runtime;
using System.Resources;
using System.Windows.Forms;
using UI.Localization;

namespace UI.Controls
{
    public class SymPanel : Panel, UI.Localization.ILocalizable
    {
        private bool mIsLocalizeChildControlsEnabled = true;


        protected bool IsLocalizeChildControlsEnabled
        {
            get { return mIsLocalizeChildControlsEnabled; }
            set { mIsLocalizeChildControlsEnabled = value; }
        }

        #region ILocalizable interface

        private bool mHasBeenLocalised = false;

        /// <summary>
        /// Initialize dynamic localized content.
        /// </summary>
        public virtual void LocalizeText()
        {
            // The flag is set only after every step returns, so an exception leaves it unset and a
            // later call reruns the whole sequence.
            if (!mHasBeenLocalised)
            {
                PreLocalizeText();
                LocalizeStaticText();
                LocalizeToolTipText();
                // Derived classes can turn this off through IsLocalizeChildControlsEnabled to skip
                // only the child pass; the other steps still run.
                if (mIsLocalizeChildControlsEnabled)
                {
                    ControlLocalizer.LocalizeChildControls(this, null);
                }
                LocalizeDynamicText();
                mHasBeenLocalised = true;
            }
        }

        private List<Control> mNonLocalizableControls = null;

        /// <summary>
        /// Returns null, not an empty list, until some control has been excluded.
        /// </summary>
        public virtual List<Control> GetExcludedControls()
        {
            return mNonLocalizableControls;
        }

        protected virtual void PreLocalizeText()
        {
            // Derived classes should override if any
            // setup is required before Localization
            // occurs.

            // Friendly reminder to derive from
            // Localization.ILocalizable if a class
            // requires both PreLocalizeText AND
            // LocalizeText methods.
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
            // Derived classes should override if any
            // variable localized strings must be set
            // after the string table initialization.
        }

        protected void ExcludeControlFromLocalization(Control controlToExclude)
        {
            if (mNonLocalizableControls == null)
            {
                mNonLocalizableControls = new List<Control>();
            }
            // Duplicates are not filtered, so the same control can appear more than once.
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
        #endregion
    }
}
