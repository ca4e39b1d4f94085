/*
 * This form lets the user pick one file from Project A and one from Project B and request a
 * comparison of the pair. Each side shows a sorted list of that side's files and a drop area.
 * Clicking a list item or dropping one on the matching area goes through SelectFile, which stores
 * the choice in _selectedA or _selectedB and calls UpdateSelectionState to refresh the captions,
 * tooltips and validation message. Compare is enabled only when both sides are chosen and their
 * non-empty extensions match, ignoring case; pressing it raises ComparisonRequested and then
 * closes the form. UpdateLanguage and GetText both pick their text from the same normalized
 * language code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SyviBex
{
    /// <summary>
    /// Form for manually selecting any pair of files from Project A and Project B.
    /// Supports clicking and drag-and-drop into the A/B selection areas.
    /// </summary>
    public sealed class ManualCompareForm : Form
    {
        private readonly Label _lblInstructions;
        private readonly GroupBox _grpA;
        private readonly GroupBox _grpB;
        private readonly ListBox _lstA;
        private readonly ListBox _lstB;
        private readonly Label _lblDropCaptionA;
        private readonly Label _lblDropCaptionB;
        /// <summary>
        /// The drop areas are labels that show the current selection's relative path and accept
        /// drops of a ProjectFileChoice from the matching side only.
        /// </summary>
        private readonly Label _dropA;
        private readonly Label _dropB;
        private readonly Label _lblPairCaption;
        private readonly Label _lblCurrentPair;
        private readonly Label _lblValidation;
        private readonly Button _btnCompare;
        private readonly Button _btnClose;
        private readonly ToolTip _toolTip;

        /// <summary>
        /// Null until a file is picked on that side, and only set through SelectFile, so the stored
        /// choice's Side always matches the field; nothing clears it once set, it can only be
        /// replaced.
        /// </summary>
        private ProjectFileChoice _selectedA;
        private ProjectFileChoice _selectedB;
        /// <summary>
        /// Always one of "EN", "ZH", "VI" or "KO" after UpdateLanguage runs, which is the set
        /// GetText switches on.
        /// </summary>
        private string _language = "KO";

        /// <summary>
        /// Mouse-down position that may start a drag from the list on that side; Point.Empty means
        /// no drag is pending.
        /// </summary>
        private Point _dragStartA = Point.Empty;
        private Point _dragStartB = Point.Empty;

        /// <summary>Raised when both selected files pass validation and Compare is pressed.</summary>
        public event EventHandler<ManualComparisonRequestedEventArgs> ComparisonRequested;

        /// <summary>
        /// Builds the whole layout first, then fills and wires the lists, and finally applies the
        /// language, which sets every caption, the drop-area text and the initially disabled
        /// Compare state.
        /// </summary>
        public ManualCompareForm(IEnumerable<ProjectFileChoice> filesA, IEnumerable<ProjectFileChoice> filesB, string language)
        {
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = Color.White;
            Font = new Font("Malgun Gothic", 9F);
            MinimumSize = new Size(760, 520);
            Size = new Size(960, 650);
            StartPosition = FormStartPosition.CenterParent;

            _toolTip = new ToolTip
            {
                AutoPopDelay = 12000,
                InitialDelay = 400,
                ReshowDelay = 100
            };

            _lblInstructions = new Label
            {
                AutoEllipsis = true,
                Dock = DockStyle.Top,
                Height = 50,
                Padding = new Padding(12, 10, 12, 4),
                ForeColor = Color.FromArgb(55, 55, 55)
            };

            _grpA = new GroupBox
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(10),
                TabStop = false
            };

            _grpB = new GroupBox
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(10),
                TabStop = false
            };

            _lstA = CreateFileListBox();
            _lstB = CreateFileListBox();
            _lblDropCaptionA = CreateDropCaption();
            _lblDropCaptionB = CreateDropCaption();
            _dropA = CreateDropArea(ProjectSide.A);
            _dropB = CreateDropArea(ProjectSide.B);

            BuildSidePanel(_grpA, _lstA, _lblDropCaptionA, _dropA);
            BuildSidePanel(_grpB, _lstB, _lblDropCaptionB, _dropB);

            var panels = new TableLayoutPanel
            {
                ColumnCount = 2,
                RowCount = 1,
                Dock = DockStyle.Fill,
                Padding = new Padding(10, 0, 10, 0)
            };
            // Two equal columns give the A and B group boxes half the width each.
            panels.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            panels.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            panels.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            panels.Controls.Add(_grpA, 0, 0);
            panels.Controls.Add(_grpB, 1, 0);

            _lblPairCaption = new Label
            {
                AutoSize = true,
                Font = new Font("Malgun Gothic", 9F, FontStyle.Bold),
                Margin = new Padding(0, 3, 8, 0)
            };

            _lblCurrentPair = new Label
            {
                AutoEllipsis = true,
                Dock = DockStyle.Fill,
                ForeColor = Color.FromArgb(35, 65, 105),
                TextAlign = ContentAlignment.TopLeft
            };

            // The caption column sizes to its text and the pair label takes the remaining width,
            // ellipsizing long paths; the full paths are in its tooltip.
            var pairRow = new TableLayoutPanel
            {
                AutoSize = false,
                ColumnCount = 2,
                Dock = DockStyle.Top,
                Height = 34,
                Padding = new Padding(12, 5, 12, 0)
            };
            pairRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            pairRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            pairRow.Controls.Add(_lblPairCaption, 0, 0);
            pairRow.Controls.Add(_lblCurrentPair, 1, 0);

            _lblValidation = new Label
            {
                AutoEllipsis = true,
                Dock = DockStyle.Fill,
                Padding = new Padding(12, 1, 12, 0),
                TextAlign = ContentAlignment.TopLeft
            };

            _btnCompare = new Button
            {
                AutoSize = false,
                BackColor = Color.LightSteelBlue,
                Enabled = false,
                Font = new Font("Malgun Gothic", 9F, FontStyle.Bold),
                Size = new Size(125, 32),
                UseVisualStyleBackColor = false
            };
            _btnCompare.Click += BtnCompare_Click;

            _btnClose = new Button
            {
                AutoSize = false,
                Size = new Size(100, 32)
            };
            // Closing here does not raise ComparisonRequested; only BtnCompare_Click does.
            _btnClose.Click += (_, _) => Close();

            var buttons = new FlowLayoutPanel
            {
                AutoSize = false,
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.RightToLeft,
                Padding = new Padding(8, 7, 8, 5),
                WrapContents = false
            };
            // With RightToLeft flow the first control added sits at the right edge, so Close ends
            // up rightmost and Compare to its left.
            buttons.Controls.Add(_btnClose);
            buttons.Controls.Add(_btnCompare);

            // Rows of 34 and 32 pixels hold the pair line and validation line; the percent row
            // gets the rest of the 118-pixel height, about 52 pixels, for the buttons.
            var bottomBar = new TableLayoutPanel
            {
                ColumnCount = 1,
                RowCount = 3,
                Dock = DockStyle.Bottom,
                Height = 118,
                BackColor = Color.FromArgb(247, 248, 250)
            };
            bottomBar.RowStyles.Add(new RowStyle(SizeType.Absolute, 34F));
            bottomBar.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
            bottomBar.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            bottomBar.Controls.Add(pairRow, 0, 0);
            bottomBar.Controls.Add(_lblValidation, 0, 1);
            bottomBar.Controls.Add(buttons, 0, 2);

            // WinForms docks controls from the end of the Controls collection backwards, so the
            // top label and the bottom bar are placed first and the Fill panel, added first here,
            // takes only the space left between them.
            Controls.Add(panels);
            Controls.Add(bottomBar);
            Controls.Add(_lblInstructions);

            PopulateList(_lstA, filesA, ProjectSide.A);
            PopulateList(_lstB, filesB, ProjectSide.B);
            WireListDrag(_lstA, ProjectSide.A);
            WireListDrag(_lstB, ProjectSide.B);

            UpdateLanguage(language);
            UpdateSelectionState();
        }

        /// <summary>Applies localized labels while preserving the user's current selections.</summary>
        public void UpdateLanguage(string language)
        {
            // Trimmed and upper-cased, so " en " becomes "EN"; null, empty or any other code such
            // as "fr" falls back to "KO".
            string normalized = (language ?? string.Empty).Trim().ToUpperInvariant();
            _language = normalized == "EN" || normalized == "ZH" || normalized == "VI" ? normalized : "KO";

            // Layout is suspended while many texts change and resumed in the finally block, so it
            // is restored even if a step throws.
            SuspendLayout();
            try
            {
                switch (_language)
                {
                    case "EN":
                        Text = "Manual File Comparison";
                        _lblInstructions.Text = "Click a file in each list or drag it to the matching selection area. You can also drag a list item directly to the corresponding A/B pane in the main window.";
                        _grpA.Text = "Project A files";
                        _grpB.Text = "Project B files";
                        _lblDropCaptionA.Text = "Project A selection (drop here)";
                        _lblDropCaptionB.Text = "Project B selection (drop here)";
                        _lblPairCaption.Text = "Current pair:";
                        _btnCompare.Text = "Compare";
                        _btnClose.Text = "Close";
                        break;

                    case "ZH":
                        Text = "手动文件比较";
                        _lblInstructions.Text = "请在两侧列表中各选择一个文件，或将文件拖到对应的选择区域。也可以将列表项直接拖到主窗口相应的 A/B 区域。";
                        _grpA.Text = "项目 A 文件";
                        _grpB.Text = "项目 B 文件";
                        _lblDropCaptionA.Text = "项目 A 选择（拖放到此处）";
                        _lblDropCaptionB.Text = "项目 B 选择（拖放到此处）";
                        _lblPairCaption.Text = "当前组合：";
                        _btnCompare.Text = "比较";
                        _btnClose.Text = "关闭";
                        break;

                    case "VI":
                        Text = "So sánh tệp thủ công";
                        _lblInstructions.Text = "Chọn một tệp trong mỗi danh sách hoặc kéo tệp vào vùng chọn tương ứng. Bạn cũng có thể kéo mục trong danh sách trực tiếp vào vùng A/B tương ứng của cửa sổ chính.";
                        _grpA.Text = "Tệp dự án A";
                        _grpB.Text = "Tệp dự án B";
                        _lblDropCaptionA.Text = "Lựa chọn dự án A (thả vào đây)";
                        _lblDropCaptionB.Text = "Lựa chọn dự án B (thả vào đây)";
                        _lblPairCaption.Text = "Cặp hiện tại:";
                        _btnCompare.Text = "So sánh";
                        _btnClose.Text = "Đóng";
                        break;

                    default:
                        Text = "이름이 다른 파일 직접 비교";
                        _lblInstructions.Text = "각 목록에서 파일을 클릭하거나 해당 선택 영역으로 끌어 놓으세요. 목록 항목을 메인 화면의 프로젝트 A/B 영역으로 직접 끌어 놓을 수도 있습니다.";
                        _grpA.Text = "프로젝트 A 파일";
                        _grpB.Text = "프로젝트 B 파일";
                        _lblDropCaptionA.Text = "프로젝트 A 선택 (여기에 놓기)";
                        _lblDropCaptionB.Text = "프로젝트 B 선택 (여기에 놓기)";
                        _lblPairCaption.Text = "현재 조합:";
                        _btnCompare.Text = "비교";
                        _btnClose.Text = "닫기";
                        break;
                }

                // Re-renders the selection-dependent texts in the new language; the selected files
                // themselves are left unchanged.
                UpdateSelectionState();
            }
            finally
            {
                ResumeLayout(true);
            }
        }

        /// <summary>
        /// IntegralHeight is off so the docked list fills its cell exactly instead of snapping to
        /// whole item rows.
        /// </summary>
        private static ListBox CreateFileListBox()
        {
            return new ListBox
            {
                Dock = DockStyle.Fill,
                Font = new Font("Malgun Gothic", 9F),
                HorizontalScrollbar = true,
                IntegralHeight = false,
                SelectionMode = SelectionMode.One
            };
        }

        private static Label CreateDropCaption()
        {
            return new Label
            {
                AutoEllipsis = true,
                Dock = DockStyle.Fill,
                Font = new Font("Malgun Gothic", 9F, FontStyle.Bold),
                Padding = new Padding(0, 6, 0, 2),
                TextAlign = ContentAlignment.BottomLeft
            };
        }

        /// <summary>
        /// Each drop area captures its side in the handlers; DragEnter and DragOver recompute the
        /// effect and highlight on every move, DragLeave clears the highlight and DragDrop selects
        /// the file.
        /// </summary>
        private Label CreateDropArea(ProjectSide side)
        {
            var dropArea = new Label
            {
                AllowDrop = true,
                AutoEllipsis = true,
                BackColor = Color.FromArgb(245, 248, 252),
                BorderStyle = BorderStyle.FixedSingle,
                Dock = DockStyle.Fill,
                Font = new Font("Malgun Gothic", 9F),
                Padding = new Padding(10),
                TextAlign = ContentAlignment.MiddleLeft
            };

            dropArea.DragEnter += (_, e) => SetDropEffect(e, side);
            dropArea.DragOver += (_, e) => SetDropEffect(e, side);
            dropArea.DragLeave += (_, _) => SetDropHighlight(dropArea, false);
            dropArea.DragDrop += (_, e) => HandleDrop(e, side, dropArea);

            return dropArea;
        }

        /// <summary>
        /// The list takes all remaining height, with fixed rows of 35 pixels for the caption and 72
        /// for the drop area below it.
        /// </summary>
        private static void BuildSidePanel(GroupBox group, ListBox list, Label dropCaption, Label dropArea)
        {
            var panel = new TableLayoutPanel
            {
                ColumnCount = 1,
                RowCount = 3,
                Dock = DockStyle.Fill
            };
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 72F));
            panel.Controls.Add(list, 0, 0);
            panel.Controls.Add(dropCaption, 0, 1);
            panel.Controls.Add(dropArea, 0, 2);
            group.Controls.Add(panel);
        }

        /// <summary>
        /// A null sequence yields an empty list, and null entries or entries from the other side
        /// are skipped. Items are sorted by relative path with current-culture, case-insensitive
        /// order. The added objects are the same instances later matched by reference in
        /// SelectMatchingListItem.
        /// </summary>
        private static void PopulateList(ListBox list, IEnumerable<ProjectFileChoice> files, ProjectSide expectedSide)
        {
            var source = files ?? Enumerable.Empty<ProjectFileChoice>();
            list.BeginUpdate();
            try
            {
                foreach (ProjectFileChoice file in source
                    .Where(file => file != null && file.Side == expectedSide)
                    .OrderBy(file => file.RelativePath, StringComparer.CurrentCultureIgnoreCase))
                {
                    list.Items.Add(file);
                }
            }
            finally
            {
                list.EndUpdate();
            }
        }

        private void WireListDrag(ListBox list, ProjectSide side)
        {
            // Selection change is the path by which a click, or a programmatic SelectedIndex set,
            // becomes the chosen file.
            list.SelectedIndexChanged += (_, _) =>
            {
                if (list.SelectedItem is ProjectFileChoice selected)
                {
                    SelectFile(selected, side);
                }
            };

            list.MouseDown += (_, e) =>
            {
                // IndexFromPoint returns NoMatches over empty space below the last item, which
                // cancels any pending drag.
                int index = list.IndexFromPoint(e.Location);
                if (e.Button != MouseButtons.Left || index == ListBox.NoMatches)
                {
                    SetDragStart(side, Point.Empty);
                    return;
                }

                // Selecting on press raises SelectedIndexChanged, so the file is chosen even if
                // the press turns into a drag.
                list.SelectedIndex = index;
                SetDragStart(side, e.Location);
            };

            // Releasing the button ends the pending drag so a later move without a fresh press
            // cannot start one.
            list.MouseUp += (_, _) => SetDragStart(side, Point.Empty);

            list.MouseMove += (_, e) =>
            {
                Point dragStart = GetDragStart(side);
                // A drag starts only while the left button is held, a press point is stored, and
                // the list has a selected ProjectFileChoice.
                if (e.Button != MouseButtons.Left || dragStart == Point.Empty || list.SelectedItem is not ProjectFileChoice choice)
                {
                    return;
                }

                // The system drag rectangle is centered on the press point; for a 4x4 drag size at
                // (50,20) it spans X 48 to 51 and Y 18 to 21, and moves inside it are treated as a
                // click, not a drag.
                Size dragSize = SystemInformation.DragSize;
                var dragBounds = new Rectangle(
                    dragStart.X - dragSize.Width / 2,
                    dragStart.Y - dragSize.Height / 2,
                    dragSize.Width,
                    dragSize.Height);

                if (dragBounds.Contains(e.Location))
                {
                    return;
                }

                // The stored start is cleared before DoDragDrop, which blocks until the drag ends,
                // so one press starts at most one drag.
                SetDragStart(side, Point.Empty);

                var data = new DataObject();
                // The typed format is what the drop areas read; the full path as plain text is
                // also offered for targets that read text.
                data.SetData(typeof(ProjectFileChoice), choice);
                data.SetData(DataFormats.Text, choice.FullPath);
                list.DoDragDrop(data, DragDropEffects.Copy);
            };
        }

        /// <summary>
        /// A drag is accepted only if it carries a ProjectFileChoice from the same side as the
        /// area; an A file over the B area gets no effect and no highlight. Copy is granted only if
        /// the source allowed Copy.
        /// </summary>
        private void SetDropEffect(DragEventArgs e, ProjectSide expectedSide)
        {
            ProjectFileChoice choice = GetDraggedChoice(e.Data);
            bool accepted = choice != null && choice.Side == expectedSide;
            e.Effect = accepted && (e.AllowedEffect & DragDropEffects.Copy) != 0
                ? DragDropEffects.Copy
                : DragDropEffects.None;

            SetDropHighlight(expectedSide == ProjectSide.A ? _dropA : _dropB, accepted);
        }

        /// <summary>
        /// The side is checked again on drop because the data may differ from what DragOver saw;
        /// the finally block clears the highlight whether the drop is accepted or not.
        /// </summary>
        private void HandleDrop(DragEventArgs e, ProjectSide expectedSide, Label area)
        {
            try
            {
                ProjectFileChoice choice = GetDraggedChoice(e.Data);
                if (choice == null || choice.Side != expectedSide)
                {
                    e.Effect = DragDropEffects.None;
                    return;
                }

                e.Effect = DragDropEffects.Copy;
                SelectFile(choice, expectedSide);
                // Syncing the list raises SelectedIndexChanged, which calls SelectFile again with
                // the same choice.
                SelectMatchingListItem(expectedSide == ProjectSide.A ? _lstA : _lstB, choice);
            }
            finally
            {
                SetDropHighlight(area, false);
            }
        }

        /// <summary>
        /// Returns null when there is no data, when the ProjectFileChoice format is absent, or when
        /// the stored object is not a ProjectFileChoice.
        /// </summary>
        private static ProjectFileChoice GetDraggedChoice(IDataObject data)
        {
            if (data == null || !data.GetDataPresent(typeof(ProjectFileChoice)))
            {
                return null;
            }

            return data.GetData(typeof(ProjectFileChoice)) as ProjectFileChoice;
        }

        private static void SetDropHighlight(Label area, bool highlighted)
        {
            area.BackColor = highlighted
                ? Color.FromArgb(218, 235, 252)
                : Color.FromArgb(245, 248, 252);
        }

        /// <summary>
        /// Matches by reference, so only the instance added by PopulateList is found; an equal but
        /// distinct object still becomes the selection, but the list highlight is left unchanged.
        /// </summary>
        private static void SelectMatchingListItem(ListBox list, ProjectFileChoice choice)
        {
            for (int i = 0; i < list.Items.Count; i++)
            {
                if (ReferenceEquals(list.Items[i], choice))
                {
                    list.SelectedIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Choices from the other side are ignored, which keeps each selection field tied to its
        /// side.
        /// </summary>
        private void SelectFile(ProjectFileChoice choice, ProjectSide expectedSide)
        {
            if (choice.Side != expectedSide)
            {
                return;
            }

            if (expectedSide == ProjectSide.A)
            {
                _selectedA = choice;
            }
            else
            {
                _selectedB = choice;
            }

            UpdateSelectionState();
        }

        /// <summary>
        /// There are three outcomes: a side is still missing, the extensions differ, or the pair is
        /// ready. Examples: "src/a.cs" with "lib/b.CS" gives ".cs" and ".CS", which match ignoring
        /// case, so Compare is enabled with "(.cs)". "Makefile" has an empty extension, so it never
        /// matches and shows "(- / -)" when the other file also has none.
        /// </summary>
        private void UpdateSelectionState()
        {
            string emptyText = GetText(
                "파일을 선택하거나 여기에 끌어 놓으세요.",
                "Select a file or drag it here.",
                "请选择文件或将文件拖放到此处。",
                "Chọn một tệp hoặc kéo tệp vào đây.");

            _dropA.Text = _selectedA?.RelativePath ?? emptyText;
            _dropB.Text = _selectedB?.RelativePath ?? emptyText;
            _toolTip.SetToolTip(_dropA, _selectedA?.FullPath ?? string.Empty);
            _toolTip.SetToolTip(_dropB, _selectedB?.FullPath ?? string.Empty);

            string pairA = _selectedA?.RelativePath ?? "-";
            string pairB = _selectedB?.RelativePath ?? "-";
            _lblCurrentPair.Text = "A: " + pairA + "  ↔  B: " + pairB;
            _toolTip.SetToolTip(_lblCurrentPair, "A: " + (_selectedA?.FullPath ?? "-") + "\r\nB: " + (_selectedB?.FullPath ?? "-"));

            if (_selectedA == null || _selectedB == null)
            {
                _btnCompare.Enabled = false;
                _lblValidation.ForeColor = Color.FromArgb(90, 90, 90);
                _lblValidation.Text = GetText(
                    "프로젝트 A와 B에서 비교할 파일을 하나씩 선택하세요.",
                    "Select one file to compare from both Project A and Project B.",
                    "请从项目 A 和项目 B 中各选择一个要比较的文件。",
                    "Chọn một tệp để so sánh từ cả dự án A và dự án B.");
                return;
            }

            // Path.GetExtension returns only the last extension, so "x.tar.gz" yields ".gz".
            string extensionA = Path.GetExtension(_selectedA.RelativePath);
            string extensionB = Path.GetExtension(_selectedB.RelativePath);
            bool matchingExtension = !string.IsNullOrEmpty(extensionA)
                && string.Equals(extensionA, extensionB, StringComparison.OrdinalIgnoreCase);

            _btnCompare.Enabled = matchingExtension;
            if (!matchingExtension)
            {
                _lblValidation.ForeColor = Color.Firebrick;
                _lblValidation.Text = GetText(
                    "확장자가 같은 파일만 비교할 수 있습니다. (" + DisplayExtension(extensionA) + " / " + DisplayExtension(extensionB) + ")",
                    "Only files with the same extension can be compared. (" + DisplayExtension(extensionA) + " / " + DisplayExtension(extensionB) + ")",
                    "只能比较扩展名相同的文件。（" + DisplayExtension(extensionA) + " / " + DisplayExtension(extensionB) + "）",
                    "Chỉ có thể so sánh các tệp có cùng phần mở rộng. (" + DisplayExtension(extensionA) + " / " + DisplayExtension(extensionB) + ")");
                return;
            }

            _lblValidation.ForeColor = Color.SeaGreen;
            _lblValidation.Text = GetText(
                "비교할 수 있습니다. (" + extensionA.ToLowerInvariant() + ")",
                "Ready to compare. (" + extensionA.ToLowerInvariant() + ")",
                "可以进行比较。（" + extensionA.ToLowerInvariant() + "）",
                "Sẵn sàng so sánh. (" + extensionA.ToLowerInvariant() + ")");
        }

        /// <summary>
        /// The guard repeats the enabled and null checks so the event is raised only for a
        /// validated pair.
        /// </summary>
        private void BtnCompare_Click(object sender, EventArgs e)
        {
            if (!_btnCompare.Enabled || _selectedA == null || _selectedB == null)
            {
                return;
            }

            try
            {
                // The finally block closes the form even if a ComparisonRequested handler throws;
                // the exception still propagates after Close.
                ComparisonRequested?.Invoke(this, new ManualComparisonRequestedEventArgs(_selectedA, _selectedB));
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Arguments are in Korean, English, Chinese, Vietnamese order; any code other than EN, ZH
        /// or VI selects the Korean text, matching UpdateLanguage's fallback.
        /// </summary>
        private string GetText(string ko, string en, string zh, string vi)
        {
            return _language switch
            {
                "EN" => en,
                "ZH" => zh,
                "VI" => vi,
                _ => ko
            };
        }

        /// <summary>
        /// A missing extension is shown as "-"; otherwise the extension is lower-cased, so ".CS"
        /// shows as ".cs".
        /// </summary>
        private static string DisplayExtension(string extension)
        {
            return string.IsNullOrEmpty(extension) ? "-" : extension.ToLowerInvariant();
        }

        /// <summary>
        /// Each list keeps its own pending drag start, so activity in one list never affects the
        /// other.
        /// </summary>
        private Point GetDragStart(ProjectSide side)
        {
            return side == ProjectSide.A ? _dragStartA : _dragStartB;
        }

        private void SetDragStart(ProjectSide side, Point location)
        {
            if (side == ProjectSide.A)
            {
                _dragStartA = location;
            }
            else
            {
                _dragStartB = location;
            }
        }
    }
}
