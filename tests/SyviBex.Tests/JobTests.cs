/*
 * Drives each user job through MainForm with the Harness: TwoProjects writes an A and a B project
 * under a temporary root, fills the path boxes and clicks Compare, so the file lists, the open
 * pair and the panes are shared state inside one test. Opening a list item loads a pair into the
 * text panes or the grids. The tests then edit, copy, save, scroll, drop, rename and switch
 * languages, and check both the controls and the files on disk. Message boxes and the name dialog
 * are answered through Harness.Modal, so no test blocks on a modal window.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SyviBex.Tests
{
    /// <summary>One test for each job, driven through MainForm as the program joins it.</summary>
    public class JobTests
    {
        /// <summary>
        /// Header block that ends in EndProgramInfo. Its Name and Time lines do not count in
        /// comparison, so same.pro, which differs only here and in line endings, comes out
        /// Identical. Saves write this block back as it was.
        /// </summary>
        private const string Head = "Name = x\r\nTime = 1\r\nEndProgramInfo\r\n";
        /// <summary>
        /// Back color the tests expect on a grid row that differs between A and B; rows that match
        /// stay White.
        /// </summary>
        private static readonly Color Marked = Color.MistyRose;

        /// <summary>Two compared projects with Same, Different, only-A and only-B pairs.</summary>
        private static Harness TwoProjects()
        {
            var h = new Harness();
            // Only A has a .prj file; the save-as test expects the copy to hold a single .prj
            // named after the new project.
            h.Write("A/A.prj", "prj");
            h.Write("A/same.pro", Head + "Wait 1\r\n");
            h.Write("B/same.pro", "Name = y\nTime = 2\nEndProgramInfo\nWait 1\n");
            h.Write("A/main.pro", Head + "Movj P[1]\r\nWait 1\r\n");
            h.Write("B/main.pro", Head + "Movj P[1]\r\nWait 2\r\n");
            h.Write("B/onlyb.pro", Head);
            h.Write("A/Data/onlya.dat", "h\nEndFileInfo\nv=2\n");
            // Point 1's x differs only by 1e-7, which is within tolerance. Point 2's sixth value
            // is 6 in A and 7 in B, so p.pts is Different and only grid row 1 is marked.
            h.Write("A/Data/p.pts", Head + Point(1, "1.0", "6") + Point(2, "1", "6"));
            h.Write("B/Data/p.pts", Head + Point(1, "1.0000001", "6") + Point(2, "1", "7"));
            h.Write("A/Data/c.dat", "h\nEndFileInfo\nv=1\n");
            h.Write("B/Data/c.dat", "h\nEndFileInfo\nv=1\n");
            h.Write("A/Data/labels.jsn", Labels("start"));
            h.Write("B/Data/labels.jsn", Labels("stop"));
            // Folder names are relative to Root; SetPaths also enables the direct-compare button
            // as loading a folder does.
            h.SetPaths("A", "B");
            h.Get<Button>("btnCompare").PerformClick();
            return h;
        }

        /// <summary>
        /// Long point form. x is the first coordinate and c the sixth, which is grid column 6. For
        /// example, Point(2, "1", "7") gives P[2] = [1, 1, 1, 1, 1, 7;0;L;0; Name = "n2"; Notes =
        /// ""].
        /// </summary>
        private static string Point(int n, string x, string c) =>
            $"P[{n}] = [{x}, 1, 1, 1, 1, {c};0;L;0; Name = \"n{n}\"; Notes = \"\"]\r\n";

        /// <summary>
        /// One-entry InputBitLabels array where only sLabel varies; in the grid, row 0 is the
        /// section separator and row 1 shows sLabel in column 2.
        /// </summary>
        private static string Labels(string label) =>
            "{\"InputBitLabels\":{\"LabelsArray\":[{\"nIndex\":0,\"sOriginalName\":\"X0\",\"sLabel\":\"" + label + "\",\"sDescription\":\"d\"}]}}";

        /// <summary>
        /// Each item reads as "path:status" in list order; the asserts show that order is
        /// alphabetical by relative path.
        /// </summary>
        private static string Statuses(Harness h, string list) =>
            string.Join(" ", h.Get<ListBox>(list).Items.Cast<FilePair>().Select(p => p.RelativePath + ":" + p.Status));

        /// <summary>
        /// The click runs inside Modal so the message box after saving is closed, and its text is
        /// returned.
        /// </summary>
        private static string Save(Harness h) => Harness.Modal(() => h.Get<Button>("btnSave").PerformClick());

        /// <summary>
        /// Rich text boxes hold "\n" line breaks; normalizing lets expected bodies be written with
        /// LF whatever the file used.
        /// </summary>
        private static string Lf(string text) => text.Replace("\r\n", "\n");

        /// <summary>Edits a cell as the user does, so the grid raises CellEndEdit.</summary>
        private static void EditCell(DataGridView dgv, int row, int col, string value)
        {
            // Setting the cell's Value directly would skip the editing control, and CellEndEdit,
            // which rebuilds the markings, would not fire; going through BeginEdit and EndEdit
            // commits as typing does.
            dgv.CurrentCell = dgv.Rows[row].Cells[col];
            dgv.BeginEdit(true);
            dgv.EditingControl.Text = value;
            dgv.EndEdit();
        }

        /// <summary>Scrolls a grid to a first row and raises its Scroll event, as a user's scroll does.</summary>
        private static void Scroll(DataGridView dgv, int row)
        {
            dgv.FirstDisplayedScrollingRowIndex = row;
            // Setting the first displayed row alone does not run the form's Scroll handler, so the
            // protected OnScroll is invoked by reflection to trigger the sync logic.
            Harness.Call(dgv, "OnScroll", new ScrollEventArgs(ScrollEventType.ThumbPosition, row, ScrollOrientation.VerticalScroll));
        }

        private static void Drop(Harness h, ProjectSide side, Action<DataObject> fill)
        {
            var data = new DataObject();
            fill(data);
            // Calls the drop handler directly with the target side instead of a real drag; the
            // DataObject decides whether it is read as a list item, a dialog choice or a file
            // path.
            h.Call("HandleMainFileDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None), side);
        }

        [Fact]
        public void Compare_ListsPairsWithStatusesInTheirTabs()
        {
            using var h = TwoProjects();
            // Pairs are split by kind: .pro files, .pts files, and all others. Paths under Data
            // keep the backslash separator.
            Assert.Equal("main.pro:Different onlyb.pro:OnlyInB same.pro:Identical", Statuses(h, "lstPro"));
            Assert.Equal("Data\\p.pts:Different", Statuses(h, "lstPts"));
            Assert.Equal("Data\\c.dat:Identical Data\\labels.jsn:Different Data\\onlya.dat:OnlyInA", Statuses(h, "lstEtc"));
            // The tab strip sits under the Direct compare button, not beneath it.
            Assert.True(h.Get<TabControl>("tabFiles").Top >= h.Get<Button>("btnManualCompare").Bottom);

            // With both path boxes empty, Compare shows a message box instead of scanning, and
            // Modal returns its text.
            h.SetPaths(null, null);
            Assert.Equal("두 프로젝트를 모두 선택하세요.", Harness.Modal(() => h.Get<Button>("btnCompare").PerformClick()));
        }

        [Fact]
        public void SingleProject_FillsAThenBReadOnly()
        {
            using var h = TwoProjects();
            // Only A is set, so the scan pairs A's files with themselves: every pair is Identical
            // and B's onlyb.pro does not appear.
            h.SetPaths("A", null);
            h.Get<Button>("btnCompare").PerformClick();
            Assert.Equal("main.pro:Identical same.pro:Identical", Statuses(h, "lstPro"));

            // In single-project mode, the first opened file fills pane A and the next one fills
            // pane B; the header block is not shown in either pane.
            h.Open("lstPro", "main.pro");
            h.Open("lstPro", "same.pro");
            Assert.Equal("Movj P[1]\nWait 1\n", Lf(h.Get<RichTextBox>("rtbA").Text));
            Assert.Equal("Wait 1\n", Lf(h.Get<RichTextBox>("rtbB").Text));
            // Both panes are view-only here, so saving and copying stay disabled.
            Assert.True(h.Get<RichTextBox>("rtbA").ReadOnly && h.Get<RichTextBox>("rtbB").ReadOnly);
            Assert.False(h.Get<Button>("btnSave").Enabled || h.Get<Button>("btnCopyAtoB").Enabled || h.Get<Button>("btnCopyBtoA").Enabled);
        }

        [Fact]
        public void OpenPair_ShowsBodiesInTextPanesOrGridsWithDifferencesMarked()
        {
            using var h = TwoProjects();
            h.Open("lstPro", "main.pro");
            var rtbA = h.Get<RichTextBox>("rtbA");
            Assert.Equal("Movj P[1]\nWait 1\n", Lf(rtbA.Text));
            // The line-number box shows 3 for the empty line after the trailing newline.
            Assert.Equal("1 2 3", string.Join(" ", h.Get<RichTextBox>("rtbLineA").Lines.Where(l => l != "")));
            rtbA.Select(0, 4);
            // The first four characters, the Movj command word, are expected in this teal.
            Assert.Equal(Color.FromArgb(0, 128, 128).ToArgb(), rtbA.SelectionColor.ToArgb());

            h.Open("lstPts", "Data\\p.pts");
            var dgvA = h.Get<DataGridView>("dgvA");
            // .pts files open in the grids, and the text editor layout is hidden.
            Assert.True(dgvA.Visible && !h.Get<TableLayoutPanel>("editorLayoutA").Visible);
            // 1.0 and 1.0000001 are equal within 1e-6; 6 and 7 are not.
            Assert.Equal(Color.White, dgvA.Rows[0].DefaultCellStyle.BackColor);
            Assert.Equal(Marked, dgvA.Rows[1].DefaultCellStyle.BackColor);

            h.Open("lstEtc", "Data\\labels.jsn");
            // A jsn file shows in the same grid, with a separator row tagged by section name
            // before its label rows.
            Assert.StartsWith("sep:InputBitLabels", (string)dgvA.Rows[0].Tag);
            Assert.Equal("start", dgvA.Rows[1].Cells[2].Value);
            // Row 1 is marked because A's label is start and B's is stop.
            Assert.Equal(Marked, dgvA.Rows[1].DefaultCellStyle.BackColor);
        }

        [Fact]
        public void EditAndSave_PutsHeaderBackAndCreatesMissingFiles()
        {
            using var h = TwoProjects();
            h.Open("lstPro", "main.pro");
            h.Get<RichTextBox>("rtbB").Text = "Wait 9\n";
            Assert.Equal("저장되었습니다.", Save(h));
            // The saved body is written with CRLF, and the file's own header is put back in front
            // of it.
            Assert.Equal(Head + "Wait 9\r\n", h.Read("B/main.pro"));

            h.Open("lstPts", "Data\\p.pts");
            EditCell(h.Get<DataGridView>("dgvB"), 1, 6, "6");
            Save(h);
            // Saving rewrites the grid in the long form, keeping B's other values such as
            // 1.0000001 as they were.
            Assert.Equal(Head + Point(1, "1.0000001", "6") + Point(2, "1", "6"), h.Read("B/Data/p.pts"));
            // The short form keeps its note.
            h.Write("B/Data/p.pts", Head + "P[1] = [\"n1\", 1, 1, 1, 1, 1, 6, \"note\"]\r\n");
            h.Open("lstPts", "Data\\p.pts");
            EditCell(h.Get<DataGridView>("dgvB"), 0, 6, "7");
            Save(h);
            Assert.Equal(Head + "P[1] = [\"n1\", 1, 1, 1, 1, 1, 7, \"note\"]\r\n", h.Read("B/Data/p.pts"));

            h.Open("lstEtc", "Data\\labels.jsn");
            EditCell(h.Get<DataGridView>("dgvB"), 1, 2, "start");
            Save(h);
            // The labels file is saved as indented JSON, hence the space after the colon.
            Assert.Contains("\"sLabel\": \"start\"", h.Read("B/Data/labels.jsn"));
            // After saving, the status label ends with the match marker, since both labels now
            // read start.
            Assert.EndsWith("[일치]", h.Get<Label>("lblFileStatus").Text);

            h.Open("lstEtc", "Data\\onlya.dat");
            h.Get<Button>("btnCopyAtoB").PerformClick();
            Save(h);
            // A file only in A is created in B by copying and saving, with A's LF line endings
            // unchanged.
            Assert.Equal("h\nEndFileInfo\nv=2\n", h.Read("B/Data/onlya.dat"));
        }

        [Fact]
        public void Copy_AToBText_BToAGrid()
        {
            using var h = TwoProjects();
            h.Open("lstPro", "main.pro");
            h.Get<Button>("btnCopyAtoB").PerformClick();
            Assert.Equal("Movj P[1]\nWait 1\n", Lf(h.Get<RichTextBox>("rtbB").Text));

            h.Open("lstPts", "Data\\p.pts");
            h.Get<Button>("btnCopyBtoA").PerformClick();
            var dgvA = h.Get<DataGridView>("dgvA");
            // Copying B to A fills row 1 column 6 with 7, and the row is unmarked because both
            // sides now agree.
            Assert.Equal("7", dgvA.Rows[1].Cells[6].Value);
            Assert.Equal(Color.White, dgvA.Rows[1].DefaultCellStyle.BackColor);
        }

        [Fact]
        public void SyncScroll_GridsFollowWithCapturedOffset()
        {
            using var h = TwoProjects();
            // Eighty identical points give the grids room to scroll; Compare is clicked again so
            // the new file is listed.
            string points = Head + string.Concat(Enumerable.Range(1, 80).Select(n => Point(n, "1", "1")));
            h.Write("A/Data/big.pts", points);
            h.Write("B/Data/big.pts", points);
            h.Get<Button>("btnCompare").PerformClick();
            h.Open("lstPts", "Data\\big.pts");
            var dgvA = h.Get<DataGridView>("dgvA");
            var dgvB = h.Get<DataGridView>("dgvB");

            // Sync is on by default: scrolling A moves B to the same first row, and a row selected
            // in A is selected in B too.
            Scroll(dgvA, 10);
            Assert.Equal(10, dgvB.FirstDisplayedScrollingRowIndex);
            dgvA.Rows[12].Selected = true;
            Assert.True(dgvB.Rows[12].Selected);

            // With sync off B moves alone; Match positions turns it on with the new gap.
            h.Get<Button>("btnSyncScroll").PerformClick();
            // With sync off, B moves to row 15 while A stays at 10.
            Scroll(dgvB, 15);
            Assert.Equal(10, dgvA.FirstDisplayedScrollingRowIndex);
            // Match positions records the current gap of 5 and turns sync back on, so when A moves
            // to 20, B moves to 25.
            h.Get<Button>("btnMatchScroll").PerformClick();
            Scroll(dgvA, 20);
            Assert.Equal(25, dgvB.FirstDisplayedScrollingRowIndex);
        }

        [Fact]
        public void DirectCompareDialog_ChecksExtensionsAndOpensThePair()
        {
            using var h = TwoProjects();
            h.Get<Button>("btnManualCompare").PerformClick();
            var dialog = h.Get<ManualCompareForm>("_manualCompareForm");
            var lstA = (ListBox)Harness.Get(dialog, "_lstA");
            var lstB = (ListBox)Harness.Get(dialog, "_lstB");
            var compare = (Button)Harness.Get(dialog, "_btnCompare");
            // The dialog lists every A file sorted by relative path, including files that exist on
            // only one side.
            Assert.Equal("Data\\c.dat Data\\labels.jsn Data\\onlya.dat Data\\p.pts main.pro same.pro", string.Join(" ", lstA.Items.Cast<object>()));
            Assert.Equal(ProjectSide.B, lstB.Items.Cast<ProjectFileChoice>().Single(c => c.RelativePath == "onlyb.pro").Side);

            lstA.SelectedIndex = lstA.FindStringExact("main.pro");
            lstB.SelectedIndex = lstB.FindStringExact("Data\\p.pts");
            // A .pro file and a .pts file have different extensions, so Compare stays disabled and
            // the validation label explains why.
            Assert.False(compare.Enabled);
            Assert.Equal("확장자가 같은 파일만 비교할 수 있습니다. (.pro / .pts)", ((Label)Harness.Get(dialog, "_lblValidation")).Text);

            lstB.SelectedIndex = lstB.FindStringExact("onlyb.pro");
            // With both .pro files selected, Compare opens them as a manual pair and disposes of
            // the dialog.
            compare.PerformClick();
            var pair = h.Get<FilePair>("currentFile");
            Assert.True(pair.IsManualComparison);
            Assert.Equal("main.pro onlyb.pro", pair.RelativePathA + " " + pair.RelativePathB);
            Assert.StartsWith("직접 비교: ", h.Get<Label>("lblFileStatus").Text);
            Assert.True(dialog.IsDisposed);
        }

        [Fact]
        public void DropOnPanes_StartsDirectComparisonOrRefuses()
        {
            using var h = TwoProjects();
            var pairs = h.Get<ListBox>("lstPro").Items.Cast<FilePair>();
            // Two drops build one manual pair: a list item dropped on A and a B project file path
            // dropped on B.
            Drop(h, ProjectSide.A, d => d.SetData(typeof(FilePair), pairs.First(p => p.RelativePath == "main.pro")));
            Drop(h, ProjectSide.B, d => d.SetData(DataFormats.FileDrop, new[] { Path.Combine(h.Root, "B", "onlyb.pro") }));
            var pair = h.Get<FilePair>("currentFile");
            Assert.Equal("main.pro onlyb.pro", pair.RelativePathA + " " + pair.RelativePathB);
            Assert.True(pair.IsManualComparison);

            var choice = new ProjectFileChoice { RelativePath = "Data\\p.pts", FullPath = Path.Combine(h.Root, "A", "Data", "p.pts"), Side = ProjectSide.A };
            // B still holds onlyb.pro from the earlier pair; a .pts file dropped on A clears B
            // because the extensions differ, and A keeps the .pts file.
            string message = Harness.Modal(() => Drop(h, ProjectSide.A, d => d.SetData(typeof(ProjectFileChoice), choice)));
            Assert.StartsWith("확장자가 달라 기존 반대쪽 선택을 해제했습니다.", message);
            Assert.Null(h.Get<ProjectFileChoice>("_pendingManualFileB"));
            Assert.Equal("Data\\p.pts", h.Get<ProjectFileChoice>("_pendingManualFileA").RelativePath);

            string outside = h.Write("elsewhere.pro", Head);
            // A file outside project B is refused with a message, and B's pending choice stays
            // empty.
            message = Harness.Modal(() => Drop(h, ProjectSide.B, d => d.SetData(DataFormats.FileDrop, new[] { outside })));
            Assert.StartsWith("해당 영역에는 선택한 프로젝트에 포함된", message);
            Assert.Null(h.Get<ProjectFileChoice>("_pendingManualFileB"));
        }

        [Fact]
        public void SaveAs_RefusesInvalidNamesAndCopiesTheProject()
        {
            using var h = TwoProjects();
            var saveAs = h.Get<Button>("btnSaveAsA");
            foreach (var name in new[] { "1abc", "abcdefghijklmnopq", "ab-c" })
                Assert.StartsWith("이름 규칙 위반", Harness.Modal(() => saveAs.PerformClick(), name));
            // No folder was created for a refused name; Root still holds only A and B.
            Assert.Equal(2, Directory.GetDirectories(h.Root).Length);

            // Copy_1 is typed into the name dialog, and Yes answers the message box that follows.
            // The copy is then created and path box A points to it.
            Assert.StartsWith("'Copy_1' 프로젝트가 생성되었습니다.", Harness.Modal(() => saveAs.PerformClick(), "Copy_1", DialogResult.Yes));
            Assert.Equal(new[] { "Copy_1.prj" }, Directory.GetFiles(Path.Combine(h.Root, "Copy_1"), "*.prj").Select(Path.GetFileName));
            Assert.Equal(h.Read("A/Data/p.pts"), h.Read("Copy_1/Data/p.pts"));
            Assert.Equal(Path.Combine(h.Root, "Copy_1"), h.Get<TextBox>("txtPathA").Text);
        }

        [Fact]
        public void Language_SetsCaptionsOfMainWindowAndOpenDialog()
        {
            using var h = TwoProjects();
            h.Get<Button>("btnManualCompare").PerformClick();
            var dialog = h.Get<ManualCompareForm>("_manualCompareForm");
            // Captions by combo index: 0 Korean, 1 English, 2 Chinese, 3 Vietnamese.
            var expected = new[]
            {
                ("비교 시작", "이름이 다른 파일 직접 비교"), ("Compare", "Manual File Comparison"),
                ("开始比较", "手动文件比较"), ("Bắt đầu so sánh", "So sánh tệp thủ công")
            };
            // The loop ends at index 0 so the default language is restored; the already open
            // dialog changes its caption too.
            foreach (int i in new[] { 1, 2, 3, 0 })
            {
                h.Get<ComboBox>("cbLanguage").SelectedIndex = i;
                Assert.Equal(expected[i], (h.Get<Button>("btnCompare").Text, dialog.Text));
            }
        }

        [Fact]
        public void ToggleSwitch_ClickTogglesAndDisablingDropsTheHandCursor()
        {
            using var toggle = new ToggleSwitch();
            int raised = 0;
            toggle.CheckedChanged += (s, e) => raised++;
            // A click flips Checked and raises CheckedChanged exactly once.
            Harness.Call(toggle, "OnClick", EventArgs.Empty);
            Assert.True(toggle.Checked);
            Assert.Equal(1, raised);

            Assert.Equal(Cursors.Hand, toggle.Cursor);
            toggle.Enabled = false;
            // The hand cursor is shown only while the switch is enabled.
            Assert.Equal(Cursors.Default, toggle.Cursor);
        }

        [Fact]
        public void TypingInATextPane_MarksAgainAndKeepsTheCaret()
        {
            using var h = TwoProjects();
            h.Open("lstPro", "main.pro");
            var rtbB = h.Get<RichTextBox>("rtbB");
            rtbB.Select(rtbB.TextLength, 0);
            // Typing at the end re-runs the marking, which must leave the caret at the end of the
            // text.
            rtbB.SelectedText = "\nWait 2";

            int caret = rtbB.TextLength;
            Assert.Equal(caret, rtbB.SelectionStart);
            // caret minus 6 is where the typed "Wait 2" begins, so these four characters are its
            // Wait, expected in this blue.
            rtbB.Select(caret - 6, 4);
            Assert.Equal(Color.FromArgb(30, 100, 200).ToArgb(), rtbB.SelectionColor.ToArgb());
        }
    }
}
