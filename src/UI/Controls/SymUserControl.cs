using System;
using System.Collections.Generic;
using System.Resources;
using System.Windows.Forms;

namespace UI.Controls
{
    /// <summary>
    /// User control base with the same once-only translation as the form base. It runs on the first
    /// Load outside the designer and can optionally skip child controls.
    /// </summary>
    public class SymUserControl : UserControl, UI.Localization.ILocalizable
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SymUserControl()
        {
            InitializeComponent();
        }

        private bool mIsLocalizeChildControlsEnabled = true;

        /// <summary>
        /// Set this in the constructor or before Load. Once the first pass has run, changing it has
        /// no effect.
        /// </summary>
        protected bool IsLocalizeChildControlsEnabled
        {
            get { return mIsLocalizeChildControlsEnabled; }
            set { mIsLocalizeChildControlsEnabled = value; }
        }

        #region Events

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Load handlers attached by the parent run inside base.OnLoad, before translation, so
            // they see untranslated text.
            if (DesignMode) return; // skip the rest of this method if in the designer
            LocalizeText();
        }

        #endregion

        #region ILocalizable interface

        private bool mHasBeenLocalised = false;

        /// <summary>
        /// Initialize dynamic localized content.
        /// </summary>
        public virtual void LocalizeText()
        {
            // Translation happens only once per instance. If a step throws, the flag stays false
            // and the next call repeats every step.
            if (!mHasBeenLocalised)
            {
                PreLocalizeText();
                LocalizeStaticText();
                LocalizeToolTipText();
                // When disabled, children keep their designer text unless they localize
                // themselves, for example as nested instances of these base classes.
                if (mIsLocalizeChildControlsEnabled)
                {
                    UI.Localization.ControlLocalizer.LocalizeChildControls(this, null);
                }
                LocalizeDynamicText();
                mHasBeenLocalised = true;
            }
        }

        /// <summary>
        /// Null until an Exclude method is called, so GetExcludedControls may return null.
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
            // Duplicates are kept. Controls excluded after the first pass are never consulted.
            mNonLocalizableControls.Add(controlToExclude);
        }

        protected void ExcludeControlsFromLocalization(IEnumerable<Control> controlsToExclude)
        {
            if (mNonLocalizableControls == null)
            {
                mNonLocalizableControls = new List<Control>();
            }
            // A null sequence throws ArgumentNullException after the list has been created.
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
        }
        #endregion
    }
}
