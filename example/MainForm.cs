using System;
using System.Drawing;
using System.Windows.Forms;
using UI.Controls;
using UI.Forms;
using UI.Localization;

namespace UI.Example
{
    /// <summary>
    /// Example window: every Text below is a string id that SymForm translates on Load from
    /// Shared/Example.properties (Shared/Example_fr.properties in French).
    /// </summary>
    public class MainForm : SymForm
    {
        public MainForm()
        {
            Text = "EXAMPLE_TITLE";
            ClientSize = new Size(440, 330);
            Label label = NewLabel("mLabel", "EXAMPLE_LABEL", 10, 10);
            Label version = NewLabel("mVersion", "_v1.0", 10, 35);
            Button button = new Button();
            button.Name = "mButton";
            button.Text = "EXAMPLE_BUTTON";
            button.SetBounds(10, 60, 120, 26);
            ExamplePanel panel = new ExamplePanel();
            panel.SetBounds(10, 95, 420, 60);
            PropertyGrid grid = new PropertyGrid();
            grid.Name = "mGrid";
            grid.SetBounds(10, 160, 420, 160);
            grid.SelectedObject = new ExampleSettings();
            Controls.AddRange(new Control[] { label, version, button, panel, grid });
            // Under Mono the grid's inner controls have other types than the ones ControlLocalizer
            // skips, so the grid is left out whole; its names come from ExampleSettings.
            ExcludeControlFromLocalization(grid);
        }

        internal static Label NewLabel(string name, string text, int left, int top)
        {
            Label label = new Label();
            label.Name = name;
            label.Text = text;
            label.SetBounds(left, top, 400, 20);
            return label;
        }

        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }

    /// <summary>
    /// A SymPanel of the example's own; the form's localization pass reaches it, and it leaves
    /// its excluded label as written.
    /// </summary>
    public class ExamplePanel : SymPanel
    {
        public ExamplePanel()
        {
            Name = "mPanel";
            BorderStyle = BorderStyle.FixedSingle;
            Label label = MainForm.NewLabel("mPanelLabel", "EXAMPLE_PANEL_LABEL", 5, 5);
            Label excluded = MainForm.NewLabel("mExcluded", "Excluded from localization", 5, 30);
            Controls.Add(label);
            Controls.Add(excluded);
            ExcludeControlFromLocalization(excluded);
        }
    }

    /// <summary>
    /// The object the PropertyGrid shows, with translated property names and descriptions.
    /// </summary>
    public class ExampleSettings : LocalizableObject
    {
        private string mUserName = "Ada";
        private string mColour = "Blue";

        [LocalizedProperty("EXAMPLE_SETTING_NAME", "EXAMPLE_SETTING_DESCRIPTION")]
        public string UserName
        {
            get { return mUserName; }
            set { mUserName = value; }
        }

        [LocalizedProperty("EXAMPLE_SETTING_COLOUR")]
        public string Colour
        {
            get { return mColour; }
            set { mColour = value; }
        }
    }
}
