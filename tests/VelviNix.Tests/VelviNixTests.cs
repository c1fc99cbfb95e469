/*
 * UI tests open the main form and the script editor, press their buttons with PerformClick, and
 * then check control state, the files in commands and the caption of any modal box. Each test
 * starts with an empty commands folder and the main form shown, and Dispose closes every open
 * form. Modal answers a message box or file dialog from a timer while the click that opened it is
 * still blocked. This lets a single call return the box's caption and leave the result of the
 * user's choice in place.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace VelviNix.Tests
{
    // Drives the real windows as a user does; run under xvfb-run. Paths are relative to the program's folder, where `commands` is.
    public class VelviNixTests : IDisposable
    {
        /// <summary>
        /// The word beta occurs four times, at offsets 6, 17, 28 and 37, with each newline counting
        /// as one character.
        /// </summary>
        private const string Log = "alpha beta gamma\nbeta delta beta\nend beta";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh main form.
        /// </summary>
        private readonly MainForm main = new MainForm();

        public VelviNixTests()
        {
            // This is set before the cleanup, so the delete and the create touch the program's own
            // commands folder and not the runner's folder.
            Directory.SetCurrentDirectory(Application.StartupPath);
            // The recursive delete removes files left by earlier tests, so checks such as
            // Assert.Empty on the folder hold.
            if (Directory.Exists("commands")) Directory.Delete("commands", true);
            Directory.CreateDirectory("commands");
            main.Show();
        }

        public void Dispose()
        {
            // ToList copies the collection first, because closing a form removes it from OpenForms
            // while the loop runs.
            foreach (var form in Application.OpenForms.Cast<Form>().ToList()) form.Close();
        }

        private static T Get<T>(Form form, string name) where T : Control
        {
            // Find searches nested controls too, and Single throws if the name is missing or
            // appears twice.
            return (T)form.Controls.Find(name, true).Single();
        }

        // Runs the action; the modal window it opens gets the reply (by default OK). Returns its caption, null if none opened.
        private static string Modal(Action action, Action<Form> reply = null)
        {
            string caption = null;
            // A Windows Forms timer ticks on the UI thread, and a modal window's message loop
            // keeps delivering those ticks while action() is blocked.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // A modal window is taken to be any open form not defined in the program's
                // assembly; message boxes and file dialogs show up here as forms, while the main
                // and editor forms are skipped.
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Assembly != typeof(MainForm).Assembly);
                if (box == null) return;
                // The timer stops before replying, so one action answers at most one modal window.
                timer.Stop();
                caption = box.Text;
                (reply ?? (f => f.DialogResult = DialogResult.OK))(box);
            };
            timer.Start();
            // This blocks until any modal window it opened has been closed by the reply.
            action();
            // The timer also stops when no modal window opened, so it cannot catch a later one.
            timer.Stop();
            return caption;
        }

        private string Click(Form form, string button, Action<Form> reply = null)
        {
            return Modal(() => Get<Button>(form, button).PerformClick(), reply);
        }

        private ScriptEditorForm OpenEditor()
        {
            Click(main, "btnEditor");
            // Last picks the editor just opened, because editors opened earlier in the same test
            // may still be open.
            return Application.OpenForms.OfType<ScriptEditorForm>().Last();
        }

        private static string Drop(Form editor, string path)
        {
            var data = new DataObject(DataFormats.FileDrop, new[] { path });
            // OnDragDrop is protected, so it is called through reflection to simulate a file drop
            // without a real drag.
            var drop = typeof(Control).GetMethod("OnDragDrop", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            return Modal(() => drop.Invoke(editor, new object[] { new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) }));
        }

        private string Save(ScriptEditorForm editor, string name, string type, string text, Action<Form> reply = null)
        {
            // All three fields are filled before the click, so the save reads the name, the
            // extension from the type list and the text.
            Get<TextBox>(editor, "BatName").Text = name;
            Get<ComboBox>(editor, "cmbFileType").SelectedItem = type;
            Get<TextBox>(editor, "txtEditor").Text = text;
            return Click(editor, "btnSave", reply);
        }

        private RichTextBox SearchLog(string keyword)
        {
            var log = Get<RichTextBox>(main, "txtLog");
            log.Text = Log;
            Get<TextBox>(main, "txtKeyword").Text = keyword;
            return log;
        }

        [Fact]
        public void Start_ShowsLogSearchAndOpensScriptEditor()
        {
            foreach (var name in new[] { "txtLog", "txtKeyword", "btnFindNext", "btnFindPrev", "btnHighlight", "btnClear" })
                Assert.True(Get<Control>(main, name).Visible);
            Assert.True(OpenEditor().Visible);
        }

        [Fact]
        public void Find_SelectsNextThenPrevious()
        {
            var log = SearchLog("beta");
            // Four forward finds visit every beta in order, and Null shows that no box appears
            // while matches remain.
            foreach (var expected in new[] { 6, 17, 28, 37 })
            {
                Assert.Null(Click(main, "btnFindNext"));
                Assert.Equal(expected, log.SelectionStart);
                Assert.Equal(4, log.SelectionLength);
            }
            // From the last match, find previous goes back one match at a time.
            Click(main, "btnFindPrev");
            Assert.Equal(28, log.SelectionStart);
            Click(main, "btnFindPrev");
            Assert.Equal(17, log.SelectionStart);
        }

        [Fact]
        public void Find_EmptyKeywordDoesNothing_PastTheLastStartsOver()
        {
            // A keyword of a single space counts as empty, so no box appears and nothing is
            // selected.
            var log = SearchLog(" ");
            Assert.Null(Click(main, "btnFindNext"));
            Assert.Equal(0, log.SelectionLength);

            Get<TextBox>(main, "txtKeyword").Text = "beta";
            // Four finds reach the last match at 37.
            for (int i = 0; i < 4; i++) Click(main, "btnFindNext");
            // The fifth find has no further match and shows a box captioned Поиск.
            Assert.Equal("Поиск", Click(main, "btnFindNext"));
            // After that box the search wraps around, so the next find selects the first match at
            // 6 again.
            Click(main, "btnFindNext");
            Assert.Equal(6, log.SelectionStart);
        }

        [Fact]
        public void HighlightAll_RestoresSelection_ClearRemovesAndRestarts()
        {
            var log = SearchLog("beta");
            // The user's selection of the first five characters must survive highlighting.
            log.Select(0, 5);
            Click(main, "btnHighlight");
            Assert.Equal(0, log.SelectionStart);
            Assert.Equal(5, log.SelectionLength);
            // Mono keeps only the last background set and draws none: that much can be seen here.
            Assert.Equal(Color.DarkGoldenrod, log.SelectionBackColor);

            // Two finds move the position to 17, so a later find that lands at 6 shows that Clear
            // reset it.
            Click(main, "btnFindNext");
            Click(main, "btnFindNext");
            Click(main, "btnClear");
            // A selection background equal to the box's back colour means the highlight is gone.
            Assert.Equal(log.BackColor, log.SelectionBackColor);
            Assert.Equal(0, log.SelectionLength);
            Click(main, "btnFindNext");
            Assert.Equal(6, log.SelectionStart);
        }

        [Fact]
        public void Browse_OpensScriptFromCommands()
        {
            File.WriteAllText("commands/hello.ps1", "Write-Host hi");
            var editor = OpenEditor();
            string[] filters = null;
            // The reply drives the open dialog: it records the filter list, types the full path
            // into the file-name combo and presses Open.
            Click(editor, "btnBrowse", dialog =>
            {
                var boxes = dialog.Controls.OfType<ComboBox>().ToList();
                filters = boxes[0].Items.Cast<object>().Select(i => i.ToString()).ToArray();
                boxes[1].Text = Path.GetFullPath("commands/hello.ps1");
                dialog.Controls.OfType<Button>().Single(b => b.Text == "Open").PerformClick();
            });
            Assert.Equal(new[] { "Scripts (*.bat;*.ps1;*.vbs;*.cmd)", "All files (*.*)" }, filters);
            // Opening splits hello.ps1 into the name hello and the type .ps1, and puts both in the
            // window title.
            Assert.Equal("hello", Get<TextBox>(editor, "BatName").Text);
            Assert.Equal(".ps1", Get<ComboBox>(editor, "cmbFileType").SelectedItem);
            Assert.Equal("Write-Host hi", Get<TextBox>(editor, "txtEditor").Text);
            Assert.Equal("Editor - hello.ps1", editor.Text);
            // The opened script saves straight back, and the save shows a box captioned success.
            Assert.Equal("success", Click(editor, "btnSave"));
        }

        [Fact]
        public void Drop_OpensScript()
        {
            File.WriteAllText("commands/run.cmd", "echo run");
            var editor = OpenEditor();
            // A valid drop raises no box.
            Assert.Null(Drop(editor, Path.GetFullPath("commands/run.cmd")));
            Assert.Equal("run", Get<TextBox>(editor, "BatName").Text);
            Assert.Equal(".cmd", Get<ComboBox>(editor, "cmbFileType").SelectedItem);
            Assert.Equal("echo run", Get<TextBox>(editor, "txtEditor").Text);
        }

        [Fact]
        public void Open_RefusesOtherExtensions()
        {
            File.WriteAllText("commands/notes.txt", "text");
            var editor = OpenEditor();
            // A .txt file is refused with an Error box, and the name and text stay empty.
            Assert.Equal("Error", Drop(editor, Path.GetFullPath("commands/notes.txt")));
            Assert.Equal("", Get<TextBox>(editor, "BatName").Text);
            Assert.Equal("", Get<TextBox>(editor, "txtEditor").Text);
        }

        [Fact]
        public void TypeList_ColoursText()
        {
            var editor = OpenEditor();
            var type = Get<ComboBox>(editor, "cmbFileType");
            var text = Get<TextBox>(editor, "txtEditor");
            // Each script type sets its own text colour.
            type.SelectedItem = ".ps1";
            Assert.Equal(Color.DarkBlue, text.ForeColor);
            type.SelectedItem = ".vbs";
            Assert.Equal(Color.DarkGreen, text.ForeColor);
            type.SelectedItem = ".cmd";
            Assert.Equal(Color.Black, text.ForeColor);
        }

        [Fact]
        public void Save_WritesScriptIntoCommands()
        {
            var editor = OpenEditor();
            // Changing the current folder shows that saving targets StartupPath/commands and not a
            // path relative to the current folder.
            Directory.SetCurrentDirectory(Path.GetTempPath()); // started from another folder
            Assert.Equal("success", Save(editor, "hello", ".ps1", "Write-Host hi"));
            Assert.Equal("Write-Host hi", File.ReadAllText(Path.Combine(Application.StartupPath, "commands/hello.ps1")));
            Assert.Equal("Editor - hello.ps1", editor.Text);
        }

        [Fact]
        public void Save_RefusesEmptyNameKeepsFileOnNoReportsFailure_AddsNoSecondExtension()
        {
            var editor = OpenEditor();
            // A name of only spaces is refused, and no file is written.
            Assert.Equal("Error", Save(editor, "  ", ".bat", "echo"));
            Assert.Empty(Directory.GetFiles("commands"));

            File.WriteAllText("commands/old.bat", "echo old");
            // An existing file asks for confirmation, and answering No keeps its old content.
            Assert.Equal("Confirmation", Save(editor, "old", ".bat", "echo new", box => box.DialogResult = DialogResult.No));
            Assert.Equal("echo old", File.ReadAllText("commands/old.bat"));

            // A subfolder that doesn't exist makes the write fail with an Error box, and the title
            // keeps its default.
            Assert.Equal("Error", Save(editor, "missing/new", ".bat", "echo"));
            Assert.Equal("Script editor", editor.Text);

            // A name that already ends in the chosen extension, in any letter case, is saved as
            // run.BAT and not run.BAT.bat.
            Save(editor, "run.BAT", ".bat", "echo run");
            Assert.Equal(new[] { "old.bat", "run.BAT" }, Directory.GetFiles("commands").Select(Path.GetFileName).OrderBy(n => n).ToArray());
        }

        [Fact]
        public void Vbs_IsWrittenAndReadAsWindows1251()
        {
            // 1251 is the Windows Cyrillic code page.
            var cyrillic = Encoding.GetEncoding(1251);
            Save(OpenEditor(), "greet", ".vbs", "MsgBox \"Привет\"");
            // Raw bytes are compared, so writing in any other encoding would fail this check.
            Assert.Equal(cyrillic.GetBytes("MsgBox \"Привет\""), File.ReadAllBytes("commands/greet.vbs"));

            var editor = OpenEditor();
            // Reading the file back through a drop must decode those bytes into the original text.
            Drop(editor, Path.GetFullPath("commands/greet.vbs"));
            Assert.Equal("MsgBox \"Привет\"", Get<TextBox>(editor, "txtEditor").Text);
        }
    }
}
