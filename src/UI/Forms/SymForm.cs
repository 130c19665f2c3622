using System;
using System.Collections.Generic;
using System.Resources;
using System.Windows.Forms;

namespace UI.Forms
{
    /// <summary>
    /// Form base that translates its own text once, on the first Load at run time. Derived forms
    /// hook in through the protected virtual steps of LocalizeText.
    /// </summary>
    public class SymForm : Form, UI.Localization.ILocalizable
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SymForm()
        {
            InitializeComponent();
        }

        #region Events

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // base.OnLoad raises Load first, so Load handlers still see the untranslated text.
            if (DesignMode) return; // skip the rest of this method if in the designer
            LocalizeText();
        }

        /// <summary>
        /// Each listener is invoked on its own, so one that throws does not stop the rest.
        /// Exceptions are swallowed, including argument mismatches raised by DynamicInvoke, so the
        /// caller never learns of a failure. A null delegate does nothing.
        /// </summary>
        protected void FireEvent(Delegate del, params object[] args)
        {
            if (del == null) return;
            foreach (Delegate listener in del.GetInvocationList())
            {
                try
                {
                    listener.DynamicInvoke(args);
                }
                catch { } // a failing listener does not stop the others
            }
        }

        #endregion

        #region ILocalizable interface

        private bool mHasBeenLocalised = false;

        /// <summary>
        /// Initialize dynamic localized content.
        /// </summary>
        public virtual void LocalizeText()
        {
            // The flag makes later calls no-ops, so text set after the first pass is not
            // translated again. It is set only after every step returns, so if a step throws, the
            // next call starts over from PreLocalizeText.
            if (!mHasBeenLocalised)
            {
                PreLocalizeText();
                LocalizeStaticText();
                LocalizeToolTipText();
                // Children are translated after the form's own static and tooltip text and before
                // LocalizeDynamicText, so dynamic text can overwrite what a child received.
                UI.Localization.ControlLocalizer.LocalizeChildControls(this, null);
                LocalizeDynamicText();
                mHasBeenLocalised = true;
            }
        }

        /// <summary>
        /// Stays null until one of the Exclude methods is called, so GetExcludedControls may return
        /// null.
        /// </summary>
        private List<Control> mNonLocalizableControls = null;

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
            UI.Localization.ControlLocalizer.LocalizeStaticText(this);
        }

        protected virtual void LocalizeToolTipText()
        {
            UI.Localization.ControlLocalizer.LocalizeToolTipText(this);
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
            // Duplicates are not filtered. Exclusions added after LocalizeText has run have no
            // effect.
            mNonLocalizableControls.Add(controlToExclude);
        }

        protected void ExcludeControlsFromLocalization(IEnumerable<Control> controlsToExclude)
        {
            if (mNonLocalizableControls == null)
            {
                mNonLocalizableControls = new List<Control>();
            }

            // AddRange throws ArgumentNullException for a null sequence and leaves the list
            // created but empty.
            mNonLocalizableControls.AddRange(controlsToExclude);
        }
        #endregion

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Text = "SymForm";
        }
        #endregion
    }
}
