using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Editor.Dialogs
{
    /// <summary>
    /// The go to line dialog of <see cref="SyntaxEdit"/>: OK moves the editor's caret to the line.
    /// </summary>
    [DesignerCategory("Code")]
    public class GotoLineDialog : Form
    {
        private readonly SyntaxEdit edit;
        private readonly Label label = new Label { Location = new Point(8, 10), AutoSize = true };
        private readonly NumericUpDown lineBox = new NumericUpDown { Location = new Point(8, 30), Width = 200, Minimum = 1 };

        /// <summary>
        /// Initializes a new instance of the <see cref="GotoLineDialog"/> class for the editor.
        /// </summary>
        public GotoLineDialog(SyntaxEdit edit)
        {
            this.edit = edit;
            Text = "Go To Line";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(216, 92);
            var ok = new Button { Text = "OK", Location = new Point(52, 60), Width = 75 };
            var cancel = new Button { Text = "Cancel", Location = new Point(133, 60), Width = 75 };
            ok.Click += (s, e) =>
            {
                this.edit.GotoLine((int)lineBox.Value - 1);
                Close();
            };
            cancel.Click += (s, e) => Close();
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { label, lineBox, ok, cancel });
        }

        /// <summary>
        /// Gets or sets the line number shown (1 is the first line).
        /// </summary>
        public int LineNumber
        {
            get => (int)lineBox.Value;
            set => lineBox.Value = Math.Max(lineBox.Minimum, Math.Min(lineBox.Maximum, value));
        }

        /// <summary>
        /// Shows the dialog with the caret line (0 is the first) out of the count of lines.
        /// </summary>
        public void ShowFor(int line, int count)
        {
            label.Text = $"&Line number (1 - {count}):";
            lineBox.Maximum = count;
            LineNumber = line + 1;
            if (!Visible)
                Show(edit.FindForm());
            Activate();
            lineBox.Select(0, lineBox.Text.Length);
            lineBox.Focus();
        }
    }
}
