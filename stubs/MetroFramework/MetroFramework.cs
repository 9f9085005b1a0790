// Stand-in for MetroFramework (the Metro-style WinForms library of 004_dalbeLix and 011_DSigner, not served):
// plain WinForms subclasses with the members their designers set.
using System.Drawing;
using System.Windows.Forms;

namespace MetroFramework
{
    public enum MetroColorStyle { Blue }
    public enum MetroThemeStyle { Light }
    public enum MetroTextBoxSize { Tall }
    public enum MetroLabelSize { Tall }
    public enum MetroCheckBoxSize { Tall }
    public enum MetroTileTextSize { Tall }
    public enum MetroTileTextWeight { Regular }
}

namespace MetroFramework.Forms
{
    public class MetroForm : Form
    {
        public bool Resizable
        {
            get { return FormBorderStyle == FormBorderStyle.Sizable; }
            set { FormBorderStyle = value ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle; }
        }
    }
}

namespace MetroFramework.Controls
{
    public class MetroTextBox : TextBox
    {
        public MetroTextButton CustomButton { get; } = new MetroTextButton();
        public MetroTextBoxSize FontSize { get; set; }
        public bool UseSelectable { get; set; }
        public Color WaterMarkColor { get; set; }
        public Font WaterMarkFont { get; set; }

        public class MetroTextButton : Button
        {
            public MetroColorStyle Style { get; set; }
            public MetroThemeStyle Theme { get; set; }
            public bool UseSelectable { get; set; }
        }
    }

    public class MetroLabel : Label
    {
        /// <summary>
        /// FontSize is only stored here and the font never changes, unlike MetroFramework, where it
        /// picks the label's font size.
        /// </summary>
        public MetroLabelSize FontSize { get; set; }
    }

    public class MetroCheckBox : CheckBox
    {
        public MetroCheckBoxSize FontSize { get; set; }
        public bool UseSelectable { get; set; }
    }

    public class MetroTile : Button
    {
        public Control ActiveControl { get; set; }
        public MetroTileTextSize TileTextFontSize { get; set; }
        public MetroTileTextWeight TileTextFontWeight { get; set; }
        public bool UseSelectable { get; set; }
    }

    public class MetroProgressSpinner : ProgressBar
    {
        public MetroProgressSpinner()
        {
            Style = ProgressBarStyle.Marquee;
        }

        /// <summary>
        /// Speed is only stored here and the marquee bar ignores it, unlike MetroFramework, where
        /// it sets how fast the spinner turns.
        /// </summary>
        public float Speed { get; set; }
        public bool UseSelectable { get; set; }
    }
}
