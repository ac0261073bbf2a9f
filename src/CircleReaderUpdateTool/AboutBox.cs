using System.Drawing;
using System.Windows.Forms;
using Utilities;

namespace CircleReaderUpdateTool
{
    /// <summary>
    /// Shows the application title and version in the current language; its button closes it.
    /// </summary>
    public class AboutBox : Form
    {
        private Label labelTitle;
        private Button buttonClose;

        public AboutBox()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            labelTitle = new Label();
            buttonClose = new Button();
            SuspendLayout();

            // labelTitle
            labelTitle.Location = new Point(12, 20);
            labelTitle.Size = new Size(316, 40);
            labelTitle.Text = Helper.GetApplicationTitle();
            labelTitle.TextAlign = ContentAlignment.MiddleCenter;

            // buttonClose
            buttonClose.DialogResult = DialogResult.OK;
            buttonClose.Location = new Point(128, 72);
            buttonClose.Size = new Size(84, 26);
            buttonClose.Text = LanguageHelper.GetString("ButtonClose");

            // AboutBox
            AcceptButton = buttonClose;
            CancelButton = buttonClose;
            ClientSize = new Size(340, 110);
            Controls.Add(labelTitle);
            Controls.Add(buttonClose);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = LanguageHelper.GetString("AboutTitle");
            ResumeLayout(false);
        }
    }
}
