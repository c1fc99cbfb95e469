/*
 * A small window for editing .bat, .ps1, .vbs and .cmd scripts. A file comes in by drag-and-drop
 * or the Browse dialog, and both go through LoadFile. LoadFile checks the extension, then fills in
 * the name box, the type combo and the editor. Save builds a path in the "commands" folder under
 * the application's startup directory. It asks before overwriting any file other than the one
 * currently open. Reading and writing both use GetEncoding, which gives code page 1251 for .vbs
 * and UTF-8 for everything else. Changing the type in the combo only changes the editor's text
 * colour.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace VelviNix
{
    internal class ScriptEditorForm : Form
    {
        private Label label1;
        private TextBox BatName;
        private BindingSource bindingSource1;
        private Panel panel1;
        private TextBox txtEditor;
        private Button btnBrowse;
        private Button btnSave;
        private System.ComponentModel.IContainer components;
        private ComboBox cmbFileType;
        private System.Drawing.Color originalBackColor;
        /// <summary>
        /// Full path of the file that was loaded or last saved. It stays empty until one of those
        /// happens. Save compares against it to decide whether to ask about overwriting.
        /// </summary>
        private string currentFilePath = "";
        public ScriptEditorForm()
        {
            InitializeComponent();
            // The colour handler is attached before SelectedIndex is set below, so setting index 0
            // already fires it and colours the text for ".bat". The items must be added before the
            // index is set.
            SetupSyntaxHighlighting();
            EnableDragDrop();
            txtEditor.AcceptsTab = true;
            txtEditor.Font = new System.Drawing.Font("Consolas", 9.75f);
            txtEditor.WordWrap = false;
            cmbFileType.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbFileType.Items.AddRange(new string[] { ".bat", ".ps1", ".vbs", ".cmd" });
            cmbFileType.SelectedIndex = 0;
        }
        private void EnableDragDrop()
        {
            AllowDrop = true;

            DragEnter += (s, e) =>
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                    e.Effect = DragDropEffects.Copy;
                else
                    e.Effect = DragDropEffects.None;
            };

            DragDrop += (s, e) =>
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                // Only the first dropped file is opened, and any others are ignored.
                if (files.Length > 0)
                {
                    LoadFile(files[0]);
                }
            };
        }
        private void LoadFile(string filePath)
        {
            // The extension is lowercased so that "RUN.BAT" passes the check. The lowercase value
            // also matches a combo item and the comparison in GetEncoding.
            string extension = Path.GetExtension(filePath).ToLower();
            string[] allowed = { ".bat", ".ps1", ".vbs", ".cmd" };

            if (!allowed.Contains(extension))
            {
                MessageBox.Show("You can open only: .bat/.ps1/.vbs/.cmd", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            currentFilePath = filePath;
            BatName.Text = Path.GetFileNameWithoutExtension(filePath);
            // Setting the combo item fires the colour handler for the loaded file's type.
            cmbFileType.SelectedItem = extension;
            txtEditor.Text = File.ReadAllText(filePath, GetEncoding(extension));
            this.Text = "Editor - " + Path.GetFileName(filePath);
        }
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            label1 = new Label();
            BatName = new TextBox();
            bindingSource1 = new BindingSource(components);
            panel1 = new Panel();
            btnBrowse = new Button();
            btnSave = new Button();
            txtEditor = new TextBox();
            cmbFileType = new ComboBox();
            ((System.ComponentModel.ISupportInitialize)bindingSource1).BeginInit();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(254, 15);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(0, 13);
            label1.TabIndex = 0;
            // 
            // BatName
            // 
            BatName.Location = new System.Drawing.Point(12, 12);
            BatName.Name = "BatName";
            BatName.Size = new System.Drawing.Size(236, 20);
            BatName.TabIndex = 1;
            // 
            // panel1
            // 
            panel1.Controls.Add(btnBrowse);
            panel1.Controls.Add(btnSave);
            panel1.Location = new System.Drawing.Point(0, 1);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(848, 69);
            panel1.TabIndex = 2;
            // 
            // btnBrowse
            // 
            btnBrowse.Location = new System.Drawing.Point(12, 37);
            btnBrowse.Name = "btnBrowse";
            btnBrowse.Size = new System.Drawing.Size(75, 23);
            btnBrowse.TabIndex = 1;
            btnBrowse.Text = "Browse...";
            btnBrowse.Click += btnBrowse_Click;
            // 
            // btnSave
            // 
            btnSave.BackColor = System.Drawing.SystemColors.Control;
            btnSave.Location = new System.Drawing.Point(761, 11);
            btnSave.Name = "btnSave";
            btnSave.Size = new System.Drawing.Size(75, 23);
            btnSave.TabIndex = 0;
            btnSave.Text = "Save";
            btnSave.UseVisualStyleBackColor = false;
            btnSave.Click += btnSave_Click;
            // 
            // txtEditor
            // 
            txtEditor.AcceptsTab = true;
            txtEditor.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            txtEditor.Font = new System.Drawing.Font("Consolas", 9.75f);
            txtEditor.Location = new System.Drawing.Point(12, 76);
            txtEditor.Multiline = true;
            txtEditor.Name = "txtEditor";
            txtEditor.ScrollBars = ScrollBars.Both;
            txtEditor.Size = new System.Drawing.Size(824, 452);
            txtEditor.TabIndex = 3;
            txtEditor.WordWrap = false;
            //
            //cmbFileType
            //
            cmbFileType.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbFileType.Location = new System.Drawing.Point(254, 11);
            cmbFileType.Name = "cmbFileType";
            cmbFileType.Size = new System.Drawing.Size(60, 21);
            cmbFileType.TabIndex = 4;
            // 
            // ScriptEditorForm
            // 
            ClientSize = new System.Drawing.Size(848, 540);
            Controls.Add(txtEditor);
            Controls.Add(cmbFileType);
            Controls.Add(BatName);
            Controls.Add(panel1);
            Controls.Add(label1);
            Name = "ScriptEditorForm";
            Text = "Script editor";
            ((System.ComponentModel.ISupportInitialize)bindingSource1).EndInit();
            panel1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
        private void SetupSyntaxHighlighting()
        {
            txtEditor.ForeColor = System.Drawing.Color.Black;
            txtEditor.BackColor = System.Drawing.Color.WhiteSmoke;

            // При изменении типа - подстраиваем под BAT/PS1/VBS
            cmbFileType.SelectedIndexChanged += (s, e) =>
            {
                switch (cmbFileType.SelectedItem.ToString())
                {
                    case ".ps1":
                        txtEditor.ForeColor = System.Drawing.Color.DarkBlue;
                        break;
                    case ".vbs":
                        txtEditor.ForeColor = System.Drawing.Color.DarkGreen;
                        break;
                    default:
                        txtEditor.ForeColor = System.Drawing.Color.Black;
                        break;
                }
            };
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            this.BackColor = System.Drawing.Color.FromArgb(200, 200, 200);
            // The continuation may run off the UI thread, so Invoke moves the colour change back
            // onto it. The window shows grey for about 100 ms and then turns white.
            System.Threading.Tasks.Task.Delay(100).ContinueWith(_ =>
            {
                this.Invoke((System.Windows.Forms.MethodInvoker)(() => this.BackColor = System.Drawing.Color.White));
            });
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = "Scripts (*.bat;*.ps1;*.vbs;*.cmd)|*.bat;*.ps1;*.vbs;*.cmd|All files (*.*)|*.*",
                InitialDirectory = System.IO.Path.Combine(Application.StartupPath, "commands")
            };

            if (dialog.ShowDialog() == DialogResult.OK)
            {
				LoadFile(dialog.FileName);
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            string fileName = BatName.Text.Trim();
            string extension = cmbFileType.SelectedItem.ToString();

            if (string.IsNullOrWhiteSpace(fileName))
            {
                MessageBox.Show("Enter file name", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The extension is added only when it is missing, ignoring case. For example, "backup"
            // with ".ps1" becomes "backup.ps1", while "Run.BAT" with ".bat" stays as it is.
            if (!fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                fileName += extension;

            // GetFullPath makes the path absolute so it can be compared with currentFilePath,
            // which holds the path that was loaded.
            string path = Path.GetFullPath(Path.Combine(Application.StartupPath, "commands", fileName));

            // Спросим перезапись, если файл уже есть
            if (File.Exists(path) && path != currentFilePath)
            {
                var result = MessageBox.Show($"File {fileName} already there, should I overwrite it?", "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result != DialogResult.Yes) return;
            }

            try
            {
                File.WriteAllText(path, txtEditor.Text, GetEncoding(extension));
                MessageBox.Show("Script saved as " + fileName, "success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The path and the window title are updated only after a successful write. If the
                // write fails, the earlier file stays as the current one.
                currentFilePath = path;
                this.Text = "Editor - " + fileName;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Save error:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // Кодировка по расширению
        private System.Text.Encoding GetEncoding(string extension)
        {
            // The comparison is exact. Every caller passes a lowercase extension, either from
            // LoadFile or from the combo items.
            return extension == ".vbs" ? System.Text.Encoding.GetEncoding(1251) : System.Text.Encoding.UTF8;
        }
    }
}
