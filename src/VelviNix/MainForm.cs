/*
 * Builds the main window, where a keyword box and four buttons drive a LogSearchHelper bound to
 * the log box and a fifth button opens a script editor. Find next and find previous step through
 * matches, highlight all marks every match, and clear removes the marks.
 */
using System;
using System.Windows.Forms;

namespace VelviNix
{
    public class MainForm : Form
    {
        private RichTextBox txtLog;
        private TextBox txtKeyword;
        private Button btnFindNext;
        private Button btnFindPrev;
        private Button btnHighlight;
        private Button btnClear;
        private Button btnEditor;
        private readonly LogSearchHelper logSearch;

        public MainForm()
        {
            InitializeComponent();
            // Created after InitializeComponent, because txtLog is still null until that call
            // builds it.
            logSearch = new LogSearchHelper(txtLog);
        }

        private void InitializeComponent()
        {
            txtLog = new RichTextBox();
            txtKeyword = new TextBox();
            btnFindNext = new Button();
            btnFindPrev = new Button();
            btnHighlight = new Button();
            btnClear = new Button();
            btnEditor = new Button();
            SuspendLayout();
            // 
            // txtKeyword
            // 
            txtKeyword.Location = new System.Drawing.Point(12, 12);
            txtKeyword.Name = "txtKeyword";
            txtKeyword.Size = new System.Drawing.Size(200, 20);
            txtKeyword.TabIndex = 0;
            // 
            // btnFindNext
            // 
            btnFindNext.Location = new System.Drawing.Point(218, 10);
            btnFindNext.Name = "btnFindNext";
            btnFindNext.Size = new System.Drawing.Size(90, 23);
            btnFindNext.TabIndex = 1;
            btnFindNext.Text = "Find next";
            btnFindNext.Click += btnFindNext_Click;
            // 
            // btnFindPrev
            // 
            btnFindPrev.Location = new System.Drawing.Point(314, 10);
            btnFindPrev.Name = "btnFindPrev";
            btnFindPrev.Size = new System.Drawing.Size(90, 23);
            btnFindPrev.TabIndex = 2;
            btnFindPrev.Text = "Find previous";
            btnFindPrev.Click += btnFindPrev_Click;
            // 
            // btnHighlight
            // 
            btnHighlight.Location = new System.Drawing.Point(410, 10);
            btnHighlight.Name = "btnHighlight";
            btnHighlight.Size = new System.Drawing.Size(90, 23);
            btnHighlight.TabIndex = 3;
            btnHighlight.Text = "Highlight all";
            btnHighlight.Click += btnHighlight_Click;
            // 
            // btnClear
            // 
            btnClear.Location = new System.Drawing.Point(506, 10);
            btnClear.Name = "btnClear";
            btnClear.Size = new System.Drawing.Size(90, 23);
            btnClear.TabIndex = 4;
            btnClear.Text = "Clear";
            btnClear.Click += btnClear_Click;
            // 
            // btnEditor
            // 
            btnEditor.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnEditor.Location = new System.Drawing.Point(736, 10);
            btnEditor.Name = "btnEditor";
            btnEditor.Size = new System.Drawing.Size(100, 23);
            btnEditor.TabIndex = 5;
            btnEditor.Text = "Script editor";
            btnEditor.Click += btnEditor_Click;
            // 
            // txtLog
            // 
            txtLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            txtLog.HideSelection = false;
            txtLog.Location = new System.Drawing.Point(12, 41);
            txtLog.Name = "txtLog";
            txtLog.Size = new System.Drawing.Size(824, 487);
            txtLog.TabIndex = 6;
            txtLog.Text = "";
            // 
            // MainForm
            // 
            ClientSize = new System.Drawing.Size(848, 540);
            Controls.Add(txtLog);
            Controls.Add(btnEditor);
            Controls.Add(btnClear);
            Controls.Add(btnHighlight);
            Controls.Add(btnFindPrev);
            Controls.Add(btnFindNext);
            Controls.Add(txtKeyword);
            Name = "MainForm";
            Text = "VelviNix";
            ResumeLayout(false);
            PerformLayout();
        }

        private void btnFindNext_Click(object sender, EventArgs e)
        {
            logSearch.Search(txtKeyword.Text);
        }

        private void btnFindPrev_Click(object sender, EventArgs e)
        {
            // Passing false searches backward, as the find-previous tests expect.
            logSearch.Search(txtKeyword.Text, false);
        }

        private void btnHighlight_Click(object sender, EventArgs e)
        {
            logSearch.HighlightAll(txtKeyword.Text);
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            // The tests expect the next find after this to start again from the first match.
            logSearch.ClearHighlights();
            logSearch.Clear();
        }

        private void btnEditor_Click(object sender, EventArgs e)
        {
            // Each click opens another, non-modal editor window.
            new ScriptEditorForm().Show();
        }
    }
}
