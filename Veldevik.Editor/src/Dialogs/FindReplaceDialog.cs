using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Veldevik.Editor.Dialogs
{
    /// <summary>
    /// The find and replace dialog of <see cref="SyntaxEdit"/>: it edits the editor's
    /// <see cref="SyntaxEdit.SearchText"/>, <see cref="SyntaxEdit.ReplaceText"/> and <see cref="SyntaxEdit.SearchOptions"/>
    /// and runs its find next, replace and replace all.
    /// </summary>
    [DesignerCategory("Code")]
    public class FindReplaceDialog : Form
    {
        private readonly SyntaxEdit edit;
        private readonly TextBox findBox = new TextBox { Location = new Point(100, 12), Width = 200 };
        private readonly TextBox replaceBox = new TextBox { Location = new Point(100, 40), Width = 200 };
        private readonly Label replaceLabel = new Label { Text = "Re&place with:", Location = new Point(8, 43), AutoSize = true };
        private readonly CheckBox matchCase = new CheckBox { Text = "Match &case", Location = new Point(8, 72), AutoSize = true };
        private readonly CheckBox wholeWord = new CheckBox { Text = "Match &whole word", Location = new Point(8, 94), AutoSize = true };
        private readonly CheckBox regularExpressions = new CheckBox { Text = "Use r&egular expressions", Location = new Point(8, 116), AutoSize = true };
        private readonly CheckBox searchUp = new CheckBox { Text = "Search &up", Location = new Point(8, 138), AutoSize = true };
        private readonly Button replaceButton = new Button { Text = "&Replace", Location = new Point(310, 40), Width = 90 };
        private readonly Button replaceAllButton = new Button { Text = "Replace &All", Location = new Point(310, 68), Width = 90 };
        private readonly Label status = new Label { Location = new Point(8, 164), AutoSize = true };

        /// <summary>
        /// Initializes a new instance of the <see cref="FindReplaceDialog"/> class for the editor.
        /// </summary>
        public FindReplaceDialog(SyntaxEdit edit)
        {
            this.edit = edit;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(410, 186);
            var findNext = new Button { Text = "&Find Next", Location = new Point(310, 12), Width = 90 };
            var close = new Button { Text = "Close", Location = new Point(310, 96), Width = 90 };
            findNext.Click += (s, e) => FindNext();
            replaceButton.Click += (s, e) => Replace();
            replaceAllButton.Click += (s, e) => ReplaceAll();
            close.Click += (s, e) => Hide();
            AcceptButton = findNext;
            CancelButton = close;
            Controls.AddRange(new Control[]
            {
                new Label { Text = "Fi&nd what:", Location = new Point(8, 15), AutoSize = true }, findBox, replaceLabel, replaceBox,
                matchCase, wholeWord, regularExpressions, searchUp, findNext, replaceButton, replaceAllButton, close, status,
            });
        }

        /// <summary>
        /// Gets or sets the text to find.
        /// </summary>
        public string FindWhat
        {
            get => findBox.Text;
            set => findBox.Text = value;
        }

        /// <summary>
        /// Gets or sets the text to replace matches with.
        /// </summary>
        public string ReplaceWith
        {
            get => replaceBox.Text;
            set => replaceBox.Text = value;
        }

        /// <summary>
        /// Shows the dialog with the editor's search text and options, with or without the replace part.
        /// </summary>
        public void ShowFor(bool replace)
        {
            Text = replace ? "Replace" : "Find";
            replaceLabel.Visible = replaceBox.Visible = replaceButton.Visible = replaceAllButton.Visible = replace;
            FindWhat = edit.SearchText;
            ReplaceWith = edit.ReplaceText;
            var options = edit.SearchOptions;
            matchCase.Checked = (options & SearchOptions.MatchCase) != 0;
            wholeWord.Checked = (options & SearchOptions.WholeWord) != 0;
            regularExpressions.Checked = (options & SearchOptions.RegularExpressions) != 0;
            searchUp.Checked = (options & SearchOptions.SearchUp) != 0;
            status.Text = string.Empty;
            if (!Visible)
                Show(edit.FindForm());
            Activate();
            findBox.Focus();
        }

        /// <summary>
        /// Selects the next match in the editor.
        /// </summary>
        public void FindNext() => Report(Apply().FindNext() ? string.Empty : "The text was not found.");

        /// <summary>
        /// Replaces the selected match in the editor and selects the next one.
        /// </summary>
        public void Replace() => Report(Apply().Replace() ? string.Empty : "The text was not found.");

        /// <summary>
        /// Replaces all matches in the editor.
        /// </summary>
        public void ReplaceAll() => Report(Apply().ReplaceAll() + " occurrence(s) replaced.");

        /// <inheritdoc/>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private SyntaxEdit Apply()
        {
            edit.SearchText = FindWhat;
            edit.ReplaceText = ReplaceWith;
            edit.SearchOptions = (matchCase.Checked ? SearchOptions.MatchCase : 0) | (wholeWord.Checked ? SearchOptions.WholeWord : 0)
                | (regularExpressions.Checked ? SearchOptions.RegularExpressions : 0) | (searchUp.Checked ? SearchOptions.SearchUp : 0);
            return edit;
        }

        private void Report(string text) => status.Text = text;
    }
}
