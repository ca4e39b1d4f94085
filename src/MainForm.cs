/*
 * Lets a user pick two project folders and lists their program, point and data files side by side
 * with a match status. A chosen pair is shown as two line-numbered text panes with diff shading
 * and keyword colouring, or as two editable grids for point files and label JSON.
 * RefreshComparison scans both roots through GetRelevantFiles into FilePair entries. A
 * double-click, a drop onto a pane or the direct-compare window then routes through
 * LoadFileContent, which cuts each file into a header kept aside and a body that is shown and
 * later saved back behind that header. When only one folder exists, the form enters single-project
 * view, where files open read-only. Scroll and selection moves in one pane are mirrored into the
 * other through stored offsets, with guard flags keeping the mirrored move from echoing back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SyviBex
{
    public class MainForm : Form
    {
        private TextBox txtPathA, txtPathB;
        private GroupBox grpA, grpB;
        private Label lblA, lblB, lblLanguageTitle;
        private Button btnBrowseA, btnBrowseB, btnSaveAsA, btnSaveAsB, btnCompare, btnManualCompare;
        private SplitContainer mainSplit, textSplit;
        private TabControl tabFiles;
        private ListBox lstPro, lstPts, lstEtc;
        private RichTextBox rtbLineA, rtbA, rtbLineB, rtbB;
        private DataGridView dgvA, dgvB;
        private TableLayoutPanel editorLayoutA, editorLayoutB;

        private Label lblFileStatus;
        private Button btnCopyAtoB, btnCopyBtoA, btnSave, btnMatchScroll;
        private ComboBox cbLanguage;
        private Button btnSyncScroll;
        private ToolTip uiToolTip;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Extensions accepted for direct comparison and for drops onto a pane; matching ignores
        /// case, so ".PTS" counts. CreateProjectFileChoices drops any scanned name whose extension
        /// is not exactly one of these.
        /// </summary>
        private static readonly HashSet<string> DirectCompareExtensions = new(StringComparer.OrdinalIgnoreCase)
        {
            ".pro", ".pts", ".jsn", ".dat"
        };
        // Grid header and section titles are drawn with one shared font, not a new one per paint.
        private static readonly Font GridTitleFont = new Font("Malgun Gothic", 9f, FontStyle.Bold);

        /// <summary>
        /// Words coloured as keywords in .pro text, each matched as a whole word and ignoring case.
        /// ApplySyntaxHighlighting also checks this list so that a keyword followed by '(' does not
        /// get the function colour. Each word is matched on its own, so the order of the list does
        /// not change the result.
        /// </summary>
        private static readonly string[] ProKeywords = new[]
        {
            "Include", "ElseIf", "Else", "EndIf", "If", "EndFor", "For", "Next", "To", "Step",
            "While", "EndWhile", "Func", "EndFunc", "Print", "Return", "Call", "Wait", "Set",
            "True", "False", "And", "Or", "Not", "PR", "LPR", "Int", "Double", "Float", "Bool",
            "ON", "OFF", "Switch", "Case", "Break", "GetCurPos"
        };
        
        /// <summary>
        /// Every pair from the last folder scan, in sorted relative-path order. The three list
        /// boxes hold these same objects, split by extension. The list is cleared on each scan and
        /// on each folder pick.
        /// </summary>
        private List<FilePair> fileList = new List<FilePair>();
        /// <summary>
        /// Pair shown in the panes, or null when nothing is loaded. Manual and single-project
        /// comparisons put a newly built FilePair here that is not part of fileList.
        /// </summary>
        private FilePair currentFile;
        /// <summary>
        /// Text up to and including the line that holds the header end marker, cut off by
        /// SplitHeaderAndBody. Saving puts it back in front of the body. It stays empty for a file
        /// with no marker.
        /// </summary>
        private string _headerA = "", _headerB = "";
        /// <summary>
        /// Set while code moves a pane's scroll position, so that the scroll event raised by that
        /// move is ignored instead of being mirrored back to the first pane.
        /// </summary>
        private bool _isScrollSyncing = false;
        /// <summary>
        /// Same guard for grid selection: set while the other grid's selected row is being changed,
        /// so its SelectionChanged does not bounce back.
        /// </summary>
        private bool _isSelectionSyncing = false;
        /// <summary>
        /// When false, only each code box's own line-number box follows it; the A and B panes
        /// scroll independently.
        /// </summary>
        private bool _syncScrollEnabled = true;
        /// <summary>
        /// True after a scan where only one folder exists. Panes become read-only, and drops and
        /// double-clicks fill a pane directly instead of building a manual pair.
        /// </summary>
        private bool _singleProjectViewMode = false;
        /// <summary>
        /// In single-project view, the file shown in each pane; either may be null while only one
        /// pane has been filled.
        /// </summary>
        private ProjectFileChoice _singleProjectChoiceA;
        private ProjectFileChoice _singleProjectChoiceB;
        /// <summary>
        /// Pane that the next double-click fills in single-project view; it flips between A and B
        /// after each use.
        /// </summary>
        private ProjectSide _singleProjectNextSide = ProjectSide.A;
        /// <summary>
        /// B's first shown grid row minus A's, captured when syncing starts; it is added when
        /// mirroring from A to B and subtracted when mirroring from B to A.
        /// </summary>
        private int _gridRowOffset = 0;
        /// <summary>
        /// Same as the row offset, but for the grids' horizontal pixel offsets.
        /// </summary>
        private int _gridHorizontalOffset = 0;
        /// <summary>
        /// Open direct-compare window, or null; cleared in its FormClosed handler so the next click
        /// builds a new one.
        /// </summary>
        private ManualCompareForm _manualCompareForm;
        /// <summary>
        /// File dropped on one pane while the other pane is still waiting for its file. Once both
        /// are set with the same extension, StartManualComparison runs.
        /// </summary>
        private ProjectFileChoice _pendingManualFileA;
        private ProjectFileChoice _pendingManualFileB;

        // 💡 다국어 상태 변수
        private string _currentLang = "KO";

        // 💡 원본 텍스트 본문 보존 변수
        private string _rawBodyA = "";
        /// <summary>
        /// For grid views these bodies, not the grids, are what Save writes. Each cell edit
        /// rebuilds the edited side's body through DataGridViewToPtsBody or
        /// DataGridViewToLabelsJson.
        /// </summary>
        private string _rawBodyB = "";

        // 💡 프로그램이 텍스트 창을 채우거나 칠하는 동안의 실시간 비교 억제 (HighlightDifferences 끝에서 해제)
        private bool _isTextUpdating = false;

        // 💡 A/B 텍스트 창 사이의 스크롤 위치 보정치
        private System.Drawing.Point _richTextScrollOffset = System.Drawing.Point.Empty;

        public MainForm()
        {
            // InitializeComponent must run first: it creates the components container that the
            // tooltip built in InitializeCustomUI is attached to.
            InitializeComponent();
            InitializeCustomUI();

            // Splitter distances are set on Load, because the form's final client width is not
            // known while the controls are being built.
            this.Load += (s, e) => AdjustLayout();
        }

        private void InitializeCustomUI()
        {
            this.Size = new Size(1250, 700);
            this.MinimumSize = new Size(1000, 600);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.BackColor = Color.White;

            // The icon resource can arrive as raw bytes or as an Icon object, and both forms are
            // accepted. Any exception while loading falls back to the stock application icon.
            try
            {
                object iconData = SyviBex.Properties.Resources.AppIcon;
                if (iconData is byte[] bytes)
                {
                    using (var ms = new System.IO.MemoryStream(bytes))
                    {
                        this.Icon = new Icon(ms);
                    }
                }
                else if (iconData is Icon icon)
                {
                    this.Icon = icon;
                }
            }
            catch
            {
                this.Icon = SystemIcons.Application;
            }

            // Holds the two path rows, the browse and save-as buttons, Compare, the language
            // picker and the logo, all at fixed pixel positions.
            Panel topPanel = new Panel { Dock = DockStyle.Top, Height = 100, Padding = new Padding(10), BackColor = Color.White };
            // Tying the tooltip to the components container lets Dispose release it together with
            // the form.
            uiToolTip = new ToolTip(components)
            {
                AutoPopDelay = 12000,
                InitialDelay = 350,
                ReshowDelay = 100
            };

            lblA = new Label { Location = new Point(10, 15), AutoSize = true, Font = new Font("Malgun Gothic", 9F, FontStyle.Bold) };
            txtPathA = new TextBox { Location = new Point(100, 12), Width = 350, ReadOnly = true, BackColor = Color.WhiteSmoke };
            
            btnBrowseA = new Button { Location = new Point(460, 10), Width = 80 };
            // Browsing only records a folder and clears the old list; the file list is built again
            // when Compare is pressed.
            btnBrowseA.Click += (s, e) => LoadProject(true);
            
            btnSaveAsA = new Button { Location = new Point(550, 10), Width = 130 };
            btnSaveAsA.Click += (s, e) => SaveProjectAs(true);

            lblB = new Label { Location = new Point(10, 50), AutoSize = true, Font = new Font("Malgun Gothic", 9F, FontStyle.Bold) };
            txtPathB = new TextBox { Location = new Point(100, 47), Width = 350, ReadOnly = true, BackColor = Color.WhiteSmoke };
            
            btnBrowseB = new Button { Location = new Point(460, 45), Width = 80 };
            btnBrowseB.Click += (s, e) => LoadProject(false);
            
            btnSaveAsB = new Button { Location = new Point(550, 45), Width = 130 };
            btnSaveAsB.Click += (s, e) => SaveProjectAs(false);

            btnCompare = new Button { Location = new Point(700, 10), Size = new Size(100, 58), BackColor = Color.LightSteelBlue, Font = new Font("Malgun Gothic", 10F, FontStyle.Bold) };
            btnCompare.Click += (s, e) => RefreshComparison();

            cbLanguage = new ComboBox { Location = new Point(900, 27), Width = 120, DropDownStyle = ComboBoxStyle.DropDownList };
            // The item order is the index mapping used just below: 0 Korean, 1 English, 2 Chinese,
            // 3 Vietnamese.
            cbLanguage.Items.AddRange(new object[] { "🇰🇷 한국어", "🇺🇸 English", "🇨🇳 中文", "🇻🇳 Tiếng Việt" });
            
            lblLanguageTitle = new Label { Location = new Point(815, 30), AutoSize = true, Font = new Font("Malgun Gothic", 9F, FontStyle.Bold) };

            cbLanguage.SelectedIndexChanged += (s, e) =>
            {
                // Any index other than 1, 2 or 3, including 0, gives Korean.
                string lang = "KO";
                if (cbLanguage.SelectedIndex == 1) lang = "EN";
                else if (cbLanguage.SelectedIndex == 2) lang = "ZH";
                else if (cbLanguage.SelectedIndex == 3) lang = "VI";
                ChangeLanguage(lang);
            };

            Panel logoPanel = CreateLogoPanel();
            topPanel.Controls.AddRange(new Control[] { lblA, txtPathA, btnBrowseA, btnSaveAsA, lblB, txtPathB, btnBrowseB, btnSaveAsB, btnCompare, lblLanguageTitle, cbLanguage, logoPanel });
            this.Controls.Add(topPanel);
            logoPanel.BringToFront();

            // FixedPanel keeps the file-list width while the window resizes, so only the compare
            // area grows.
            mainSplit = new SplitContainer
            {
                Dock = DockStyle.Fill,
                SplitterWidth = 5,
                FixedPanel = FixedPanel.Panel1,
                BackColor = Color.WhiteSmoke
            };
            this.Controls.Add(mainSplit);
            // The Fill-docked split must sit in front of the Top-docked panel, because docking
            // lays out controls from the back of the z-order first and Fill takes whatever space
            // is left.
            mainSplit.BringToFront();

            Panel leftPanel = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
            btnManualCompare = new Button { Dock = DockStyle.Top, Height = 30, BackColor = Color.FromArgb(230, 240, 250), Font = new Font("Malgun Gothic", 8.5F, FontStyle.Bold) };
            btnManualCompare.Click += (s, e) => OpenManualCompareForm();
            tabFiles = new TabControl { Dock = DockStyle.Fill, Font = new Font("Malgun Gothic", 9F) };
            // Three tabs split the files by extension: .pro, .pts, and everything else. Their
            // titles are set in ChangeLanguage.
            lstPro = CreateStyledListBox();
            tabFiles.TabPages.Add(new TabPage { Controls = { lstPro } });
            lstPts = CreateStyledListBox();
            tabFiles.TabPages.Add(new TabPage { Controls = { lstPts } });
            lstEtc = CreateStyledListBox();
            tabFiles.TabPages.Add(new TabPage { Controls = { lstEtc } });
            leftPanel.Controls.Add(tabFiles);
            leftPanel.Controls.Add(btnManualCompare);
            // Brought in front of the Top-docked button so that, as a Fill control, it takes only
            // the space left below that button.
            tabFiles.BringToFront();
            mainSplit.Panel1.Controls.Add(leftPanel);

            Panel rightPanel = new Panel { Dock = DockStyle.Fill };
            Panel menuRightPanel = new Panel { Dock = DockStyle.Top, Height = 42, BackColor = Color.WhiteSmoke };
            
            lblFileStatus = new Label { Dock = DockStyle.Fill, AutoSize = false, AutoEllipsis = true, TextAlign = ContentAlignment.MiddleLeft, Font = new Font("Malgun Gothic", 8.5F, FontStyle.Bold), Margin = new Padding(4, 2, 4, 2) };

            btnSave = new Button { Dock = DockStyle.Fill, BackColor = Color.LightGreen, Enabled = false, Margin = new Padding(2, 3, 2, 3) };
            btnSave.Click += BtnSave_Click;

            btnCopyBtoA = new Button { Dock = DockStyle.Fill, Enabled = false, Margin = new Padding(2, 3, 2, 3), Font = new Font("Malgun Gothic", 9F, FontStyle.Bold) };
            // When A had no header of its own, it takes B's, so a save writes B's header in front
            // of the copied body. Manual comparisons keep each side's own header.
            btnCopyBtoA.Click += (s, e) =>
            {
                CopyContent(rtbB, rtbA);
                if (currentFile?.IsManualComparison != true && string.IsNullOrEmpty(_headerA)) _headerA = _headerB;
            };

            btnCopyAtoB = new Button { Dock = DockStyle.Fill, Enabled = false, Margin = new Padding(2, 3, 2, 3), Font = new Font("Malgun Gothic", 9F, FontStyle.Bold) };
            btnCopyAtoB.Click += (s, e) =>
            {
                CopyContent(rtbA, rtbB);
                if (currentFile?.IsManualComparison != true && string.IsNullOrEmpty(_headerB)) _headerB = _headerA;
            };

            btnSyncScroll = new Button { Dock = DockStyle.Fill, BackColor = Color.LightSteelBlue, Font = new Font("Malgun Gothic", 8.5F, FontStyle.Bold), Margin = new Padding(2, 3, 2, 3), UseVisualStyleBackColor = false };
            btnSyncScroll.Click += (s, e) => SetScrollSyncEnabled(!_syncScrollEnabled);

            btnMatchScroll = new Button { Dock = DockStyle.Fill, Margin = new Padding(3), BackColor = Color.White };
            // When syncing is already on, the current pane positions become the new alignment.
            // When it is off, SetScrollSyncEnabled turns it on and makes the same capture.
            btnMatchScroll.Click += (s, e) =>
            {
                if (IsScrollSyncEnabled)
                    CaptureCurrentScrollAlignment();
                else
                    SetScrollSyncEnabled(true);
            };

            // Column 0 takes all the width left over. The sync button spans the next two fixed
            // columns, 82 + 54 = 136 px wide.
            var statusLayout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 7, RowCount = 1, Padding = new Padding(4, 2, 4, 2), BackColor = Color.WhiteSmoke };
            statusLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            statusLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 82));
            statusLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 54));
            statusLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100));
            statusLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 116));
            statusLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 116));
            statusLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 62));
            statusLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            statusLayout.Controls.Add(lblFileStatus, 0, 0);
            statusLayout.Controls.Add(btnSyncScroll, 1, 0);
            statusLayout.SetColumnSpan(btnSyncScroll, 2);
            statusLayout.Controls.Add(btnMatchScroll, 3, 0);
            statusLayout.Controls.Add(btnCopyAtoB, 4, 0);
            statusLayout.Controls.Add(btnCopyBtoA, 5, 0);
            statusLayout.Controls.Add(btnSave, 6, 0);
            menuRightPanel.Controls.Add(statusLayout);
            rightPanel.Controls.Add(menuRightPanel);

            textSplit = new SplitContainer { Dock = DockStyle.Fill, SplitterWidth = 5, BackColor = Color.WhiteSmoke };
            
            grpA = new GroupBox { Dock = DockStyle.Fill, Font = new Font("Malgun Gothic", 9F) };
            // Each side stacks a text editor and a grid in the same group box; LoadFileContent
            // makes only one of them visible at a time.
            editorLayoutA = CreateEditorLayout(out rtbLineA, out rtbA);
            dgvA = CreateStyledDataGridView();
            grpA.Controls.Add(editorLayoutA);
            grpA.Controls.Add(dgvA);

            grpB = new GroupBox { Dock = DockStyle.Fill, Font = new Font("Malgun Gothic", 9F) };
            editorLayoutB = CreateEditorLayout(out rtbLineB, out rtbB);
            dgvB = CreateStyledDataGridView();
            grpB.Controls.Add(editorLayoutB);
            grpB.Controls.Add(dgvB);

            // Vertical and horizontal moves take the same mirror path, since OnRichTextScroll
            // copies both X and Y.
            rtbA.VScroll += (s, e) => OnRichTextScroll(true);
            rtbB.VScroll += (s, e) => OnRichTextScroll(false);
            rtbA.HScroll += (s, e) => OnRichTextScroll(true);
            rtbB.HScroll += (s, e) => OnRichTextScroll(false);

            dgvA.Scroll += (s, e) => OnGridScroll(true);
            dgvB.Scroll += (s, e) => OnGridScroll(false);
            dgvA.CellEndEdit += (s, e) => OnDgvCellEndEdit(true);
            dgvB.CellEndEdit += (s, e) => OnDgvCellEndEdit(false);

            dgvA.SelectionChanged += (s, e) => OnGridSelectionChanged(true);
            dgvB.SelectionChanged += (s, e) => OnGridSelectionChanged(false);

            // Every visible part of a side accepts drops, so a drop works whichever control is
            // under the cursor.
            ConfigureMainFileDropTarget(grpA, ProjectSide.A);
            ConfigureMainFileDropTarget(editorLayoutA, ProjectSide.A);
            ConfigureMainFileDropTarget(rtbLineA, ProjectSide.A);
            ConfigureMainFileDropTarget(rtbA, ProjectSide.A);
            ConfigureMainFileDropTarget(dgvA, ProjectSide.A);

            ConfigureMainFileDropTarget(grpB, ProjectSide.B);
            ConfigureMainFileDropTarget(editorLayoutB, ProjectSide.B);
            ConfigureMainFileDropTarget(rtbLineB, ProjectSide.B);
            ConfigureMainFileDropTarget(rtbB, ProjectSide.B);
            ConfigureMainFileDropTarget(dgvB, ProjectSide.B);

            // TextChanged fires on user typing and also on program fills. CheckDiffLive skips the
            // program fills through _isTextUpdating.
            rtbA.TextChanged += (s, e) => CheckDiffLive();
            rtbB.TextChanged += (s, e) => CheckDiffLive();

            textSplit.Panel1.Controls.Add(grpA);
            textSplit.Panel2.Controls.Add(grpB);
            rightPanel.Controls.Add(textSplit);
            textSplit.BringToFront();
            mainSplit.Panel2.Controls.Add(rightPanel);

            // Setting the index raises SelectedIndexChanged, which applies the Korean texts to
            // every label and button built above. This must stay last, so that all those controls
            // exist.
            cbLanguage.SelectedIndex = 0;
        }

        private void LoadProject(bool isA)
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                TextBox target = isA ? txtPathA : txtPathB;

                // The dialog opens at the current folder when that folder still exists; trailing
                // separators are trimmed first.
                if (!string.IsNullOrEmpty(target.Text) && Directory.Exists(target.Text))
                {
                    try
                    {
                        string cleanPath = target.Text.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                        fbd.SelectedPath = cleanPath;
                    }
                    catch { }
                }

                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    // A new folder discards the loaded comparison and the old file list, since
                    // those paths belong to the previous folder. The list is filled again only
                    // when Compare is pressed.
                    ResetCurrentComparison();

                    fileList.Clear();
                    lstPro.Items.Clear(); lstPts.Items.Clear(); lstEtc.Items.Clear();

                    target.Text = fbd.SelectedPath;
                    // The caret goes to the end so that a long path shows its last folder in the
                    // narrow box.
                    target.SelectionStart = target.Text.Length;
                    target.ScrollToCaret();

                    UpdateGroupTitles();
                    btnManualCompare.Enabled = HasAtLeastOneProjectLoaded();
                }
            }
        }

        // ==============================================================
        // 🌍 다국어 전환 로직
        // ==============================================================
        private void ChangeLanguage(string lang)
        {
            _currentLang = lang;
            this.Text = "DralaRa Project Compare V2.2";
            
            if (lang == "KO")
            {
                lblLanguageTitle.Text = "언어:";
                lblA.Text = "프로젝트 A:";
                lblB.Text = "프로젝트 B:";
                btnBrowseA.Text = "폴더 찾기";
                btnBrowseB.Text = "폴더 찾기";
                btnSaveAsA.Text = "다른 이름으로 저장";
                btnSaveAsB.Text = "다른 이름으로 저장";
                btnCompare.Text = "비교 시작";
                btnManualCompare.Text = "직접 비교...";
                btnMatchScroll.Text = "위치 맞춤";
                tabFiles.TabPages[0].Text = "프로그램 파일";
                tabFiles.TabPages[1].Text = "포인트 파일";
                tabFiles.TabPages[2].Text = "기타 설정";
                btnSave.Text = "저장"; btnCopyAtoB.Text = "A → B 덮어쓰기"; btnCopyBtoA.Text = "B → A 덮어쓰기";
                uiToolTip.SetToolTip(btnManualCompare, "이름이 다른 프로젝트 A/B 파일을 직접 선택하거나 끌어 놓아 비교합니다.");
                uiToolTip.SetToolTip(btnCopyAtoB, "프로젝트 A의 현재 내용을 프로젝트 B 파일에 덮어씁니다.");
                uiToolTip.SetToolTip(btnCopyBtoA, "프로젝트 B의 현재 내용을 프로젝트 A 파일에 덮어씁니다.");
                uiToolTip.SetToolTip(btnMatchScroll, "현재 A/B 스크롤 위치를 기준으로 동시 스크롤을 시작합니다.");
                uiToolTip.SetToolTip(btnSaveAsA, "프로젝트 A를 다른 이름으로 복사하여 저장합니다.");
                uiToolTip.SetToolTip(btnSaveAsB, "프로젝트 B를 다른 이름으로 복사하여 저장합니다.");
            }
            else if (lang == "EN")
            {
                lblLanguageTitle.Text = "Lang.:";
                lblA.Text = "Project A:";
                lblB.Text = "Project B:";
                btnBrowseA.Text = "Browse";
                btnBrowseB.Text = "Browse";
                btnSaveAsA.Text = "Save As...";
                btnSaveAsB.Text = "Save As...";
                btnCompare.Text = "Compare";
                btnManualCompare.Text = "Direct compare...";
                btnMatchScroll.Text = "Match positions";
                tabFiles.TabPages[0].Text = "Program Files";
                tabFiles.TabPages[1].Text = "Point Files";
                tabFiles.TabPages[2].Text = "Others";
                btnSave.Text = "Save"; btnCopyAtoB.Text = "A → B Overwrite"; btnCopyBtoA.Text = "B → A Overwrite";
                uiToolTip.SetToolTip(btnManualCompare, "Select or drag differently named Project A/B files for direct comparison.");
                uiToolTip.SetToolTip(btnCopyAtoB, "Overwrite the Project B file with the current Project A content.");
                uiToolTip.SetToolTip(btnCopyBtoA, "Overwrite the Project A file with the current Project B content.");
                uiToolTip.SetToolTip(btnMatchScroll, "Start synchronized scrolling from the current A/B positions.");
                uiToolTip.SetToolTip(btnSaveAsA, "Save a copy of Project A under a different name.");
                uiToolTip.SetToolTip(btnSaveAsB, "Save a copy of Project B under a different name.");
            }
            else if (lang == "ZH")
            {
                lblLanguageTitle.Text = "语言：";
                lblA.Text = "项目 A:";
                lblB.Text = "项目 B:";
                btnBrowseA.Text = "浏览";
                btnBrowseB.Text = "浏览";
                btnSaveAsA.Text = "另存为...";
                btnSaveAsB.Text = "另存为...";
                btnCompare.Text = "开始比较";
                btnManualCompare.Text = "直接比较...";
                btnMatchScroll.Text = "位置对齐";
                tabFiles.TabPages[0].Text = "程序文件";
                tabFiles.TabPages[1].Text = "点位文件";
                tabFiles.TabPages[2].Text = "其他配置";
                btnSave.Text = "保存"; btnCopyAtoB.Text = "A → B 覆盖"; btnCopyBtoA.Text = "B → A 覆盖";
                uiToolTip.SetToolTip(btnManualCompare, "直接选择或拖放项目 A/B 中名称不同的文件进行比较。");
                uiToolTip.SetToolTip(btnCopyAtoB, "使用项目 A 的当前内容覆盖项目 B 文件。");
                uiToolTip.SetToolTip(btnCopyBtoA, "使用项目 B 的当前内容覆盖项目 A 文件。");
                uiToolTip.SetToolTip(btnMatchScroll, "以当前 A/B 滚动位置为基准开始同步滚动。");
                uiToolTip.SetToolTip(btnSaveAsA, "使用其他名称保存项目 A 的副本。");
                uiToolTip.SetToolTip(btnSaveAsB, "使用其他名称保存项目 B 的副本。");
            }
            else if (lang == "VI")
            {
                lblLanguageTitle.Text = "Ngôn ngữ:";
                lblA.Text = "Dự án A:";
                lblB.Text = "Dự án B:";
                btnBrowseA.Text = "Tìm thư mục";
                btnBrowseB.Text = "Tìm thư mục";
                btnSaveAsA.Text = "Lưu tên khác";
                btnSaveAsB.Text = "Lưu tên khác";
                btnCompare.Text = "Bắt đầu so sánh";
                btnManualCompare.Text = "So sánh trực tiếp...";
                btnMatchScroll.Text = "Khớp vị trí";
                tabFiles.TabPages[0].Text = "Tệp chương trình";
                tabFiles.TabPages[1].Text = "Tệp điểm";
                tabFiles.TabPages[2].Text = "Cấu hình khác";
                btnSave.Text = "Lưu"; btnCopyAtoB.Text = "A → B Ghi đè"; btnCopyBtoA.Text = "B → A Ghi đè";
                uiToolTip.SetToolTip(btnManualCompare, "Chọn hoặc kéo thả các tệp khác tên của dự án A/B để so sánh trực tiếp.");
                uiToolTip.SetToolTip(btnCopyAtoB, "Ghi đè tệp dự án B bằng nội dung hiện tại của dự án A.");
                uiToolTip.SetToolTip(btnCopyBtoA, "Ghi đè tệp dự án A bằng nội dung hiện tại của dự án B.");
                uiToolTip.SetToolTip(btnMatchScroll, "Bắt đầu cuộn đồng bộ từ vị trí hiện tại của A/B.");
                uiToolTip.SetToolTip(btnSaveAsA, "Lưu bản sao của dự án A bằng tên khác.");
                uiToolTip.SetToolTip(btnSaveAsB, "Lưu bản sao của dự án B bằng tên khác.");
            }

            // The copy buttons' accessible names reuse the full tooltip sentence rather than the
            // short arrow caption.
            btnCopyAtoB.AccessibleName = uiToolTip.GetToolTip(btnCopyAtoB);
            btnCopyBtoA.AccessibleName = uiToolTip.GetToolTip(btnCopyBtoA);
            // The language label is right-aligned to the combo box after its text, and so its
            // auto-sized width, has changed. For example, a 40 px label ends 5 px left of the
            // combo at x = 900, so it starts at x = 855.
            lblLanguageTitle.Location = new Point(cbLanguage.Left - lblLanguageTitle.Width - 5, 30);
            UpdateScrollToggleHint();
            lblFileStatus.Text = GetLocalizedStatusMsg();
            UpdateGroupTitles();
            // The list boxes are owner-drawn with localized status tags, so they need a repaint to
            // show the new language.
            lstPro.Invalidate();
            lstPts.Invalidate();
            lstEtc.Invalidate();
            btnManualCompare.Enabled = HasAtLeastOneProjectLoaded();
            // An open direct-compare window is switched to the same language.
            _manualCompareForm?.UpdateLanguage(_currentLang);
        }

        /// <summary>
        /// Builds a prefix, the file name and a status tag. The tag appears only for Identical or
        /// Different, so a one-sided file shows no tag. For example, an English manual pair marked
        /// Different gives "Direct comparison: &lt;name&gt; [Diff]".
        /// </summary>
        private string GetLocalizedStatusMsg()
        {
            if (currentFile == null)
                return _currentLang == "KO" ? "파일을 선택해주세요." : _currentLang == "ZH" ? "请选择文件。" : _currentLang == "VI" ? "Vui lòng chọn tệp." : "Please select a file.";

            string fileName = currentFile.GetDisplayName();
            if (_singleProjectViewMode)
                fileName += _currentLang == "KO" ? " (단일 프로젝트 보기)" : _currentLang == "ZH" ? "（单项目查看）" : _currentLang == "VI" ? " (xem một dự án)" : " (single-project view)";
            string status = currentFile.Status == FileStatus.Identical ? (_currentLang == "KO" ? " [일치]" : _currentLang == "ZH" ? " [一致]" : _currentLang == "VI" ? " [Giống nhau]" : " [Same]") :
                            currentFile.Status == FileStatus.Different ? (_currentLang == "KO" ? " [불일치]" : _currentLang == "ZH" ? " [不一致]" : _currentLang == "VI" ? " [Khác biệt]" : " [Diff]") : "";
            if (_currentLang == "KO") return (currentFile.IsManualComparison ? "직접 비교: " : "현재 파일: ") + fileName + status;
            if (_currentLang == "ZH") return (currentFile.IsManualComparison ? "直接比较: " : "当前文件: ") + fileName + status;
            if (_currentLang == "VI") return (currentFile.IsManualComparison ? "So sánh trực tiếp: " : "Tệp hiện tại: ") + fileName + status;
            return (currentFile.IsManualComparison ? "Direct comparison: " : "Current File: ") + fileName + status;
        }

        /// <summary>
        /// The group title is "Project A" or "Project B" plus the folder's last name in
        /// parentheses, then " - " and a relative file path when a manual pair, a pending drop or a
        /// single-view choice names one.
        /// </summary>
        private void UpdateGroupTitles()
        {
            string nameA = string.IsNullOrEmpty(txtPathA.Text) ? "" : " (" + new DirectoryInfo(txtPathA.Text).Name + ")";
            string nameB = string.IsNullOrEmpty(txtPathB.Text) ? "" : " (" + new DirectoryInfo(txtPathB.Text).Name + ")";

            // A manual pair shows each side's own path, since its two file names can differ.
            if (currentFile?.IsManualComparison == true)
            {
                nameA += " - " + currentFile.RelativePathA;
                nameB += " - " + currentFile.RelativePathB;
            }
            else
            {
                if (_pendingManualFileA != null) nameA += " - " + _pendingManualFileA.RelativePath;
                if (_pendingManualFileB != null) nameB += " - " + _pendingManualFileB.RelativePath;

                if (_singleProjectViewMode)
                {
                    if (_singleProjectChoiceA != null)
                        nameA += " - " + _singleProjectChoiceA.RelativePath;
                    if (_singleProjectChoiceB != null)
                        nameB += " - " + _singleProjectChoiceB.RelativePath;
                }
            }

            if (_currentLang == "KO")
            {
                grpA.Text = "프로젝트 A" + nameA;
                grpB.Text = "프로젝트 B" + nameB;
            }
            else if (_currentLang == "ZH")
            {
                grpA.Text = "项目 A" + nameA;
                grpB.Text = "项目 B" + nameB;
            }
            else if (_currentLang == "VI")
            {
                grpA.Text = "Dự án A" + nameA;
                grpB.Text = "Dự án B" + nameB;
            }
            else
            {
                grpA.Text = "Project A" + nameA;
                grpB.Text = "Project B" + nameB;
            }
        }

        /// <summary>
        /// Turning syncing on takes the current positions as the alignment, so panes that were
        /// scrolled apart while it was off stay that far apart.
        /// </summary>
        private void SetScrollSyncEnabled(bool enabled)
        {
            _syncScrollEnabled = enabled;
            if (enabled)
                CaptureCurrentScrollAlignment();
            UpdateScrollToggleHint();
        }

        private void UpdateScrollToggleHint()
        {
            // This can run before the button or the tooltip exists; in that case nothing is done.
            if (btnSyncScroll == null || uiToolTip == null) return;

            string stateText;
            if (_currentLang == "KO") stateText = _syncScrollEnabled ? "켜짐" : "꺼짐";
            else if (_currentLang == "ZH") stateText = _syncScrollEnabled ? "开启" : "关闭";
            else if (_currentLang == "VI") stateText = _syncScrollEnabled ? "Bật" : "Tắt";
            else stateText = _syncScrollEnabled ? "On" : "Off";

            string label = (_currentLang == "KO" ? "동시 스크롤" :
                            _currentLang == "ZH" ? "同步滚动" :
                            _currentLang == "VI" ? "Cuộn chung" : "Sync scroll") + ": " + stateText;
            btnSyncScroll.Text = label;
            // The colour shows the state without reading the text: steel blue when on, grey when
            // off.
            btnSyncScroll.BackColor = _syncScrollEnabled ? Color.LightSteelBlue : Color.Gainsboro;
            btnSyncScroll.AccessibleName = label;
            uiToolTip.SetToolTip(btnSyncScroll, label);
        }

        /// <summary>
        /// Builds a right-docked panel holding an image from the resources, or a text label when
        /// loading throws, plus a caption below it.
        /// </summary>
        private Panel CreateLogoPanel()
        {
            Panel panel = new Panel { Dock = DockStyle.Right, Width = 200, BackColor = Color.Transparent };
            var picBraneza = new PictureBox
            {
                Size = new Size(180, 40),
                Location = new Point(10, 5),
                SizeMode = PictureBoxSizeMode.Zoom,
                BackColor = Color.Transparent
            };
            try
            {
                object imgData = SyviBex.Properties.Resources.BranezaLogo;
                if (imgData is byte[] imgBytes)
                {
                    // The stream stays open, because an image read from a stream draws from it for
                    // as long as the image lives.
                    picBraneza.Image = Image.FromStream(new System.IO.MemoryStream(imgBytes));
                }
                else if (imgData is Image img)
                {
                    picBraneza.Image = img;
                }
            }
            catch
            {
                panel.Controls.Add(new Label
                {
                    Text = "BRANEZA",
                    Font = new Font("Arial", 16, FontStyle.Bold),
                    ForeColor = Color.DarkBlue,
                    AutoSize = true,
                    Location = new Point(30, 10)
                });
            }
            // The picture box is added only when an image was set. If the resource is neither
            // bytes nor an image, only the caption remains.
            if (picBraneza.Image != null) panel.Controls.Add(picBraneza);
            panel.Controls.Add(new Label
            {
                Text = "Minsu KANG",
                Font = new Font("Arial", 9, FontStyle.Regular),
                ForeColor = Color.Gray,
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleRight,
                Size = new Size(180, 20),
                Location = new Point(10, 45),
                BackColor = Color.Transparent
            });
            return panel;
        }

        private void AdjustLayout()
        {
            if (this.WindowState == FormWindowState.Minimized || mainSplit == null || textSplit == null) return;
            // SplitterDistance throws when the value is outside the range allowed for the current
            // size, which can happen in a small window; the layout is then left as it is.
            try
            {
                int totalW = this.ClientSize.Width;
                // The file list gets 17% of the width, clamped to 180–240 px. For example, 1250 px
                // gives 212, while 1000 px gives 170, which is raised to 180.
                mainSplit.SplitterDistance = Math.Min(Math.Max((int)(totalW * 0.17), 180), 240);
                textSplit.SplitterDistance = textSplit.Width / 2;
            }
            catch { }
        }

        /// <summary>
        /// The left column is a fixed 45 px line-number box and the right column is the code box.
        /// Both use the same fixed-pitch font and size, so that each code line sits level with its
        /// number.
        /// </summary>
        private TableLayoutPanel CreateEditorLayout(out RichTextBox rtbLine, out RichTextBox rtbCode)
        {
            TableLayoutPanel layout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1
            };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 45F));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));

            // RightToLeft right-aligns the numbers, so that 9 and 10 end at the same column next
            // to the code.
            rtbLine = new RichTextBox
            {
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(240, 240, 240),
                ForeColor = Color.Gray,
                Font = new Font("Consolas", 10F),
                ReadOnly = true,
                BorderStyle = BorderStyle.None,
                RightToLeft = RightToLeft.Yes,
                WordWrap = false,
                ScrollBars = RichTextBoxScrollBars.None // 💡 줄번호 창은 자체 스크롤바 없이 코드창의 스크롤 위치만 따라감
            };

            // With word wrap off, each text line stays one visual line, which the line numbers and
            // the diff's line indices depend on.
            rtbCode = new RichTextBox
            {
                Dock = DockStyle.Fill,
                Font = new Font("Consolas", 10F),
                WordWrap = false,
                ScrollBars = RichTextBoxScrollBars.Both,
                BorderStyle = BorderStyle.None
            };

            layout.Controls.Add(rtbLine, 0, 0);
            layout.Controls.Add(rtbCode, 1, 0);
            return layout;
        }

        /// <summary>
        /// Builds a grid that stays hidden until LoadFileContent shows grids for a formatted pair.
        /// Header visual styles are off, so the custom header colours and the painting in
        /// DgvCellPainting take effect.
        /// </summary>
        private DataGridView CreateStyledDataGridView()
        {
            DataGridView dgv = new DataGridView
            {
                Dock = DockStyle.Fill,
                Visible = false,
                ReadOnly = false,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                Font = new Font("Malgun Gothic", 9f),
                BackgroundColor = Color.White,
                BorderStyle = BorderStyle.None,
                GridColor = Color.LightGray,
                EnableHeadersVisualStyles = false,
                ColumnHeadersHeight = 30,
                ScrollBars = ScrollBars.Both,
                DefaultCellStyle =
                {
                    BackColor = Color.White,
                    ForeColor = Color.Black,
                    SelectionBackColor = Color.LightSteelBlue,
                    SelectionForeColor = Color.Black
                },
                ColumnHeadersDefaultCellStyle =
                {
                    BackColor = Color.FromArgb(70, 130, 180),
                    ForeColor = Color.White,
                    Font = new Font("Malgun Gothic", 9f, FontStyle.Bold),
                    Alignment = DataGridViewContentAlignment.MiddleCenter,
                    SelectionBackColor = Color.FromArgb(70, 130, 180),
                    SelectionForeColor = Color.White
                }
            };
            dgv.CellPainting += DgvCellPainting;
            dgv.RowPostPaint += DgvRowPostPaint;
            return dgv;
        }

        /// <summary>
        /// Paints the header cells blue and the section separator rows pale blue. Setting Handled
        /// stops the grid's own drawing for those cells.
        /// </summary>
        private static void DgvCellPainting(object? sender, DataGridViewCellPaintingEventArgs e)
        {
            var dgv = (DataGridView)sender!;

            // 💡 컬럼 헤더 행(RowIndex == -1) 배경 페인팅
            if (e.RowIndex == -1)
            {
                // The base background is painted first, and the blue fill covers the cell. A
                // darker line on the right edge separates the columns.
                e.PaintBackground(e.ClipBounds, false);
                using (var b = new SolidBrush(Color.FromArgb(70, 130, 180)))
                {
                    e.Graphics!.FillRectangle(b, e.CellBounds);
                }
                // 헤더 구분선을 파란 톤으로 우아하게 조화시킴
                using (var p = new Pen(Color.FromArgb(50, 110, 160)))
                {
                    e.Graphics!.DrawLine(p, e.CellBounds.Right - 1, e.CellBounds.Y, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
                }
                if (e.FormattedValue != null)
                {
                    TextRenderer.DrawText(
                        e.Graphics, 
                        e.FormattedValue.ToString(), 
                        GridTitleFont, 
                        e.CellBounds, 
                        Color.White, 
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                }
                e.Handled = true;
                return;
            }

            // Separator rows are filled with no cell text. The title across the whole row is drawn
            // later, in DgvRowPostPaint, so it is not clipped to one cell.
            if (e.RowIndex >= 0 && dgv.Rows[e.RowIndex].Tag is string tag && tag.StartsWith("sep:"))
            {
                using (var b = new SolidBrush(Color.FromArgb(220, 235, 250)))
                {
                    e.Graphics!.FillRectangle(b, e.CellBounds);
                }
                e.Handled = true; // 기본 페인팅을 대체하여 섹션 배경 무결점 표시
            }
        }

        /// <summary>
        /// Draws a section title across the full width of each separator row, with a thin line
        /// under it.
        /// </summary>
        private static void DgvRowPostPaint(object? sender, DataGridViewRowPostPaintEventArgs e)
        {
            var dgv = (DataGridView)sender!;
            var row = dgv.Rows[e.RowIndex];

            if (row.Tag is string tag && tag.StartsWith("sep:"))
            {
                // The tag has the form "sep:<key>:<title>". The search for ':' starts at index 4,
                // past the prefix, so the title is everything after the second colon. For example,
                // "sep:InputBitLabels:■ Input Bit" gives "■ Input Bit".
                int colon = tag.IndexOf(':', 4);
                string title = colon >= 0 ? tag.Substring(colon + 1) : "";

                // The text box spans the whole row, starting 6 px in from the left edge.
                var textBounds = new Rectangle(e.RowBounds.X + 6, e.RowBounds.Y, e.RowBounds.Width - 6, e.RowBounds.Height);
                TextRenderer.DrawText(
                    e.Graphics,
                    title,
                    GridTitleFont,
                    textBounds,
                    Color.FromArgb(40, 80, 130),
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter);

                using (var p = new Pen(Color.LightSteelBlue))
                {
                    e.Graphics!.DrawLine(p, e.RowBounds.Left, e.RowBounds.Bottom - 1, e.RowBounds.Right, e.RowBounds.Bottom - 1);
                }
            }
        }

        /// <summary>
        /// Builds an owner-drawn file list that opens a pair on double-click, offers a pair for
        /// dragging onto a pane, and shows each item's full name as a tooltip.
        /// </summary>
        private ListBox CreateStyledListBox()
        {
            var lb = new ListBox
            {
                Dock = DockStyle.Fill,
                IntegralHeight = false,
                ItemHeight = 22,
                DrawMode = DrawMode.OwnerDrawFixed,
                Font = new Font("Malgun Gothic", 9f)
            };

            lb.DrawItem += LstFiles_DrawItem;
            lb.DoubleClick += LstFiles_DoubleClick;

            // Press point shared by the mouse handlers below. Point.Empty means no drag can start.
            Point dragStart = Point.Empty;
            lb.MouseDown += (s, e) =>
            {
                if (e.Button == MouseButtons.Left && lb.IndexFromPoint(e.Location) != ListBox.NoMatches)
                {
                    // Selecting on press makes the pressed item the selected one, because
                    // MouseMove reads SelectedItem to know what to drag.
                    lb.SelectedIndex = lb.IndexFromPoint(e.Location);
                    dragStart = e.Location;
                }
                else
                {
                    dragStart = Point.Empty;
                }
            };

            lb.MouseUp += (s, e) => dragStart = Point.Empty;
            lb.MouseMove += (s, e) =>
            {
                if (e.Button != MouseButtons.Left || dragStart == Point.Empty || lb.SelectedItem is not FilePair selected)
                    return;

                // A drag starts only after the pointer leaves a box of the system drag size
                // centred on the press point. For example, with a 4×4 drag size, moving 1 px stays
                // inside the box.
                Size dragSize = SystemInformation.DragSize;
                var dragRect = new Rectangle(
                    dragStart.X - dragSize.Width / 2,
                    dragStart.Y - dragSize.Height / 2,
                    dragSize.Width,
                    dragSize.Height);
                if (dragRect.Contains(e.Location))
                    return;

                // Cleared before DoDragDrop, which does not return until the drop ends, so the
                // next move does not start a second drag.
                dragStart = Point.Empty;
                var data = new DataObject();
                // The pair is offered under its own type for the panes' drop handlers, and as
                // plain text for other targets.
                data.SetData(typeof(FilePair), selected);
                data.SetData(DataFormats.Text, selected.GetDisplayName());
                lb.DoDragDrop(data, DragDropEffects.Copy);
            };

            // The second MouseMove handler only updates the tooltip, and only when the hovered
            // index changes, so the tooltip is not reset on every pixel of movement.
            int hoveredIndex = -1;
            lb.MouseMove += (s, e) =>
            {
                int index = lb.IndexFromPoint(e.Location);
                if (index == hoveredIndex) return;

                hoveredIndex = index;
                string tooltipText = index >= 0 && lb.Items[index] is FilePair pair
                    ? pair.GetDisplayName()
                    : string.Empty;
                uiToolTip.SetToolTip(lb, tooltipText);
            };
            lb.MouseLeave += (s, e) =>
            {
                hoveredIndex = -1;
                uiToolTip.SetToolTip(lb, string.Empty);
            };
            return lb;
        }

        // ==============================================================
        // 🚀 다중 프로젝트 계층 스캔 및 파일 목록 동기화 맵핑 로직
        // ==============================================================
        private void RefreshComparison()
        {
            string pathA = txtPathA.Text.Trim();
            string pathB = txtPathB.Text.Trim();

            bool hasA = Directory.Exists(pathA);
            bool hasB = Directory.Exists(pathB);

            if (!hasA && !hasB)
            {
                string msg = _currentLang == "KO" ? "두 프로젝트를 모두 선택하세요." : _currentLang == "ZH" ? "请选择两个项目文件夹。" : _currentLang == "VI" ? "Vui lòng chọn cả hai thư mục dự án." : "Please select both project folders.";
                MessageBox.Show(msg);
                return;
            }

            // Exactly one folder exists: that folder is scanned as both A and B, and the form
            // enters single-project view.
            if (hasA != hasB)
            {
                string singlePath = hasA ? pathA : pathB;
                LoadAndCompareStructure(singlePath, singlePath, singleProjectView: true);
                return;
            }

            LoadAndCompareStructure(pathA, pathB);
        }

        /// <summary>
        /// Rebuilds the file list from two roots. Every relative path found in either root becomes
        /// one pair, with a null full path on the side that lacks it.
        /// </summary>
        private void LoadAndCompareStructure(string pathA, string pathB, bool singleProjectView = false)
        {
            ResetCurrentComparison();
            _singleProjectViewMode = singleProjectView;
            fileList.Clear();
            lstPro.Items.Clear(); lstPts.Items.Clear(); lstEtc.Items.Clear();

            var dictA = GetRelevantFiles(pathA);
            var dictB = GetRelevantFiles(pathB);

            // The keys of both sides are united and sorted with the default string order. In
            // single-project view both dictionaries are the same, so every pair has two equal
            // paths.
            var allFiles = dictA.Keys.Union(dictB.Keys).OrderBy(k => k).ToList();

            foreach (var relPath in allFiles)
            {
                var pair = new FilePair
                {
                    RelativePath = relPath,
                    RelativePathA = relPath,
                    RelativePathB = relPath,
                    FullPathA = dictA.ContainsKey(relPath) ? dictA[relPath] : null,
                    FullPathB = dictB.ContainsKey(relPath) ? dictB[relPath] : null
                };
                // The pair's status is worked out before it is listed, because the list boxes draw
                // it.
                pair.AnalyzeStatus();
                fileList.Add(pair);

                // 확장자에 따른 자동 필터링 및 보기 모드별 리스트 분리 배치 수행
                string ext = Path.GetExtension(relPath).ToLower();
                // The tab is chosen by extension; .jsn and .dat files land in the third tab.
                if (ext == ".pro") lstPro.Items.Add(pair);
                else if (ext == ".pts") lstPts.Items.Add(pair);
                else lstEtc.Items.Add(pair);
            }
        }

        /// <summary>
        /// Keys are paths relative to the root: root-level .pro files by their name, and .pts, .jsn
        /// and .dat files from the Data folder as "Data\name". Deeper folders are not searched. A
        /// missing root gives an empty dictionary.
        /// </summary>
        private Dictionary<string, string> GetRelevantFiles(string rootPath)
        {
            var dict = new Dictionary<string, string>();
            if (!Directory.Exists(rootPath)) return dict;
            
            // 1. 루트 폴더 바로 아래의 .pro 파일 탐색
            foreach (var f in Directory.GetFiles(rootPath, "*.pro"))
            {
                // A later file with the same key overwrites an earlier one.
                dict[Path.GetFileName(f)] = f;
            }

            // 2. Data 폴더 하위 즉시 탐색
            string dataDir = Path.Combine(rootPath, "Data");
            if (Directory.Exists(dataDir))
            {
                var patterns = new[] { "*.pts", "*.jsn", "*.dat" };
                foreach (var pattern in patterns)
                {
                    foreach (var f in Directory.GetFiles(dataDir, pattern))
                    {
                        dict["Data\\" + Path.GetFileName(f)] = f;
                    }
                }
            }
            return dict;
        }

        private bool HasBothProjectsLoaded()
        {
            return Directory.Exists(txtPathA.Text.Trim()) && Directory.Exists(txtPathB.Text.Trim());
        }

        private bool HasAtLeastOneProjectLoaded()
        {
            return Directory.Exists(txtPathA.Text.Trim()) || Directory.Exists(txtPathB.Text.Trim());
        }

        /// <summary>
        /// Succeeds only when exactly one of the two folders exists, and returns that folder. With
        /// both or neither, it returns false and an empty path.
        /// </summary>
        private bool TryGetSingleProjectRoot(out string rootPath)
        {
            string pathA = txtPathA.Text.Trim();
            string pathB = txtPathB.Text.Trim();
            bool hasA = Directory.Exists(pathA);
            bool hasB = Directory.Exists(pathB);
            if (hasA == hasB)
            {
                rootPath = string.Empty;
                return false;
            }

            rootPath = hasA ? pathA : pathB;
            return true;
        }

        /// <summary>
        /// Clears everything tied to the shown file: pending and single-view choices, headers,
        /// bodies, scroll offsets, pane contents and the enabled buttons.
        /// </summary>
        private void ResetCurrentComparison(bool closeManualForm = true)
        {
            // The direct-compare window is closed unless the caller keeps it open. The field is
            // cleared before Close, so the FormClosed handler and later calls find no form.
            if (closeManualForm && _manualCompareForm is { IsDisposed: false })
            {
                var form = _manualCompareForm;
                _manualCompareForm = null;
                form.Close();
            }

            currentFile = null;
            _pendingManualFileA = null;
            _pendingManualFileB = null;
            _singleProjectChoiceA = null;
            _singleProjectChoiceB = null;
            _singleProjectNextSide = ProjectSide.A;
            _headerA = ""; _headerB = "";
            _rawBodyA = ""; _rawBodyB = "";
            _richTextScrollOffset = Point.Empty;
            _gridRowOffset = 0;
            _gridHorizontalOffset = 0;

            // Clearing the boxes and grids can raise scroll events, and the flag keeps them from
            // being mirrored.
            _isScrollSyncing = true;
            try
            {
                rtbA.Clear();
                rtbB.Clear();
                rtbLineA.Clear();
                rtbLineB.Clear();
                dgvA.Columns.Clear();
                dgvB.Columns.Clear();
                dgvA.Rows.Clear();
                dgvB.Rows.Clear();
            }
            finally
            {
                _isScrollSyncing = false;
            }

            // Returns to text mode with the grids hidden. Copy and save stay off until a file
            // loads, and the panes become editable again.
            editorLayoutA.Visible = true;
            editorLayoutB.Visible = true;
            dgvA.Visible = false;
            dgvB.Visible = false;

            btnCopyAtoB.Enabled = false;
            btnCopyBtoA.Enabled = false;
            btnSave.Enabled = false;
            // Single-project view ends here, so a scan that wants it sets it again after this
            // call.
            _singleProjectViewMode = false;
            rtbA.ReadOnly = false;
            rtbB.ReadOnly = false;
            dgvA.ReadOnly = false;
            dgvB.ReadOnly = false;
            lblFileStatus.Text = GetLocalizedStatusMsg();
            UpdateGroupTitles();
        }

        /// <summary>
        /// Opens, or brings forward, the window that lists each side's files for picking a pair
        /// with different names. At least one folder must exist.
        /// </summary>
        private void OpenManualCompareForm()
        {
            bool hasA = Directory.Exists(txtPathA.Text.Trim());
            bool hasB = Directory.Exists(txtPathB.Text.Trim());
            if (!hasA && !hasB)
            {
                ShowDirectCompareMessage(
                    "직접 비교를 사용하려면 프로젝트를 하나 이상 선택하세요.",
                    "Select at least one project before using direct comparison.",
                    "使用直接比较前，请至少选择一个项目。",
                    "Hãy chọn ít nhất một dự án trước khi sử dụng so sánh trực tiếp.");
                return;
            }

            // An open window is reused: its language is updated, it is centred again and brought
            // to the front.
            if (_manualCompareForm is { IsDisposed: false })
            {
                _manualCompareForm.UpdateLanguage(_currentLang);
                PositionManualCompareForm();
                _manualCompareForm.BringToFront();
                _manualCompareForm.Activate();
                return;
            }

            // When only one folder exists, both lists come from that folder, each tagged with its
            // side.
            _manualCompareForm = new ManualCompareForm(
                CreateProjectFileChoices(hasA ? txtPathA.Text.Trim() : txtPathB.Text.Trim(), ProjectSide.A),
                CreateProjectFileChoices(hasB ? txtPathB.Text.Trim() : txtPathA.Text.Trim(), ProjectSide.B),
                _currentLang);
            _manualCompareForm.ComparisonRequested += ManualCompareForm_ComparisonRequested;
            // Clearing the field on close lets the next click build a fresh window.
            _manualCompareForm.FormClosed += (s, e) => _manualCompareForm = null;
            _manualCompareForm.StartPosition = FormStartPosition.Manual;
            PositionManualCompareForm();
            _manualCompareForm.Show(this);
        }

        /// <summary>
        /// Centres the window in the working area of the screen that holds the main form. For
        /// example, a 1920×1040 area and an 800×600 window give left 560 and top 220. A window
        /// larger than the area is placed at its top-left corner.
        /// </summary>
        private void PositionManualCompareForm()
        {
            if (_manualCompareForm == null || _manualCompareForm.IsDisposed) return;

            Rectangle workingArea = Screen.FromControl(this).WorkingArea;
            int left = workingArea.Left + Math.Max(0, (workingArea.Width - _manualCompareForm.Width) / 2);
            int top = workingArea.Top + Math.Max(0, (workingArea.Height - _manualCompareForm.Height) / 2);
            _manualCompareForm.Location = new Point(left, top);
        }

        /// <summary>
        /// Lists one root's scanned files as choices for one side, keeps only the direct-compare
        /// extensions, and sorts by relative path ignoring case.
        /// </summary>
        private List<ProjectFileChoice> CreateProjectFileChoices(string rootPath, ProjectSide side)
        {
            return GetRelevantFiles(rootPath)
                .Where(item => DirectCompareExtensions.Contains(Path.GetExtension(item.Key)))
                .Select(item => new ProjectFileChoice
                {
                    RelativePath = item.Key,
                    FullPath = item.Value,
                    Side = side
                })
                .OrderBy(item => item.RelativePath, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Both files are resolved again against the current folders. A file that is gone, or not
        /// one this project scan lists, is refused with the drop message.
        /// </summary>
        private void ManualCompareForm_ComparisonRequested(object sender, ManualComparisonRequestedEventArgs e)
        {
            var choiceA = ResolveCurrentProjectChoice(ProjectSide.A, e.FileA.FullPath);
            var choiceB = ResolveCurrentProjectChoice(ProjectSide.B, e.FileB.FullPath);
            if (choiceA == null || choiceB == null)
            {
                ShowInvalidDropMessage();
                return;
            }

            StartManualComparison(choiceA, choiceB);
        }

        private void StartManualComparison(ProjectFileChoice fileA, ProjectFileChoice fileB)
        {
            string extA = Path.GetExtension(fileA.RelativePath);
            string extB = Path.GetExtension(fileB.RelativePath);
            // Both files must share one of the four extensions, with case ignored. For example,
            // A.pts with B.PTS passes, and A.pts with B.dat is refused.
            if (!DirectCompareExtensions.Contains(extA) ||
                !string.Equals(extA, extB, StringComparison.OrdinalIgnoreCase))
            {
                ShowDirectCompareMessage(
                    "확장자가 같은 파일만 직접 비교할 수 있습니다.",
                    "Only files with the same extension can be compared directly.",
                    "只能直接比较扩展名相同的文件。",
                    "Chỉ có thể so sánh trực tiếp các tệp có cùng phần mở rộng.");
                return;
            }

            // The choices are kept as pending so that the group titles show each side's path.
            _pendingManualFileA = fileA;
            _pendingManualFileB = fileB;

            // This new pair is not in fileList. Its relative path shows both names joined by an
            // arrow, which the status line displays.
            currentFile = new FilePair
            {
                RelativePath = fileA.RelativePath + " ↔ " + fileB.RelativePath,
                RelativePathA = fileA.RelativePath,
                RelativePathB = fileB.RelativePath,
                FullPathA = fileA.FullPath,
                FullPathB = fileB.FullPath,
                IsManualComparison = true
            };

            currentFile.AnalyzeStatus();
            LoadFileContent(currentFile);
        }

        /// <summary>
        /// Turns a file path into a choice only when the side's project scan would list that file.
        /// The root falls back to the single existing folder when the side's own folder is missing.
        /// Paths are compared after GetFullPath and ignoring case. Empty, missing or unresolvable
        /// paths give null.
        /// </summary>
        private ProjectFileChoice ResolveCurrentProjectChoice(ProjectSide side, string fullPath)
        {
            if (string.IsNullOrWhiteSpace(fullPath) || !File.Exists(fullPath)) return null;

            string rootPath = side == ProjectSide.A ? txtPathA.Text.Trim() : txtPathB.Text.Trim();
            if (!Directory.Exists(rootPath) && TryGetSingleProjectRoot(out string singleRootPath))
                rootPath = singleRootPath;
            if (!Directory.Exists(rootPath)) return null;

            string targetPath;
            try { targetPath = Path.GetFullPath(fullPath); }
            catch { return null; }

            foreach (var item in GetRelevantFiles(rootPath))
            {
                string candidatePath;
                try { candidatePath = Path.GetFullPath(item.Value); }
                catch { continue; }

                // The key of the matching entry becomes the relative path, so the choice names the
                // file the same way the file lists do.
                if (string.Equals(candidatePath, targetPath, StringComparison.OrdinalIgnoreCase))
                {
                    return new ProjectFileChoice
                    {
                        RelativePath = item.Key,
                        FullPath = candidatePath,
                        Side = side
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// DragEnter shows the copy cursor only when the data resolves to a file of this side's
        /// project; the drop resolves the data again in HandleMainFileDrop.
        /// </summary>
        private void ConfigureMainFileDropTarget(Control control, ProjectSide side)
        {
            control.AllowDrop = true;
            control.DragEnter += (s, e) =>
            {
                var choice = GetChoiceFromDropData(e.Data, side);
                e.Effect = choice != null && e.AllowedEffect.HasFlag(DragDropEffects.Copy)
                    ? DragDropEffects.Copy
                    : DragDropEffects.None;
            };
            control.DragDrop += (s, e) => HandleMainFileDrop(e, side);
        }

        /// <summary>
        /// Accepts three kinds of data, tried in this order: a ProjectFileChoice, a FilePair
        /// dragged from the file lists, or one file path from the shell. Nothing is accepted while
        /// neither folder exists.
        /// </summary>
        private ProjectFileChoice GetChoiceFromDropData(System.Windows.Forms.IDataObject data, ProjectSide destinationSide)
        {
            if (data == null || (!HasBothProjectsLoaded() && !TryGetSingleProjectRoot(out _)))
                return null;

            if (data.GetDataPresent(typeof(ProjectFileChoice)))
            {
                if (data.GetData(typeof(ProjectFileChoice)) is ProjectFileChoice directChoice)
                {
                    // With two projects in normal view, a choice can go only to its own side. With
                    // one folder, or in single-project view, either side is allowed.
                    if (!TryGetSingleProjectRoot(out _) &&
                        !_singleProjectViewMode &&
                        directChoice.Side != destinationSide)
                        return null;
                    return ResolveCurrentProjectChoice(destinationSide, directChoice.FullPath);
                }
            }

            if (data.GetDataPresent(typeof(FilePair)))
            {
                if (data.GetData(typeof(FilePair)) is FilePair pair)
                {
                    // A list pair supplies the destination side's path. In single view, or when
                    // that side has no file, the first non-null path is tried, so a one-sided pair
                    // can still resolve when it belongs to the destination root.
                    string sourcePath = destinationSide == ProjectSide.A ? pair.FullPathA : pair.FullPathB;
                    if (_singleProjectViewMode || string.IsNullOrWhiteSpace(sourcePath))
                        sourcePath = pair.FullPathA ?? pair.FullPathB;
                    return ResolveCurrentProjectChoice(destinationSide, sourcePath ?? string.Empty);
                }
            }

            if (data.GetDataPresent(DataFormats.FileDrop))
            {
                // More than one shell file is refused.
                if (data.GetData(DataFormats.FileDrop) is string[] paths && paths.Length == 1)
                    return ResolveCurrentProjectChoice(destinationSide, paths[0]);
            }

            return null;
        }

        /// <summary>
        /// Applies a drop: in single view it fills that pane; otherwise it records the file as
        /// pending and starts a manual comparison once both sides hold files with the same
        /// extension.
        /// </summary>
        private void HandleMainFileDrop(System.Windows.Forms.DragEventArgs e, ProjectSide destinationSide)
        {
            var droppedChoice = GetChoiceFromDropData(e.Data, destinationSide);
            if (droppedChoice == null)
            {
                e.Effect = DragDropEffects.None;
                ShowInvalidDropMessage();
                return;
            }

            e.Effect = DragDropEffects.Copy;

            if (_singleProjectViewMode)
            {
                ShowSingleProjectFileInPane(droppedChoice, destinationSide);
                return;
            }

            // The first drop of a new pair clears the shown comparison but keeps the
            // direct-compare window open.
            if (_pendingManualFileA == null && _pendingManualFileB == null)
                ResetCurrentComparison(closeManualForm: false);

            if (destinationSide == ProjectSide.A)
                _pendingManualFileA = droppedChoice;
            else
                _pendingManualFileB = droppedChoice;

            if (_pendingManualFileA != null && _pendingManualFileB != null)
            {
                string extA = Path.GetExtension(_pendingManualFileA.RelativePath);
                string extB = Path.GetExtension(_pendingManualFileB.RelativePath);
                // On an extension clash, the earlier file on the other side is discarded and only
                // the new file stays pending.
                if (!string.Equals(extA, extB, StringComparison.OrdinalIgnoreCase))
                {
                    ResetCurrentComparison(closeManualForm: false);
                    if (destinationSide == ProjectSide.A)
                        _pendingManualFileA = droppedChoice;
                    else
                        _pendingManualFileB = droppedChoice;

                    ShowDirectCompareMessage(
                        "확장자가 달라 기존 반대쪽 선택을 해제했습니다. 같은 확장자의 파일을 놓으세요.",
                        "The extensions differ, so the previous opposite-side selection was cleared. Drop a file with the same extension.",
                        "扩展名不同，已清除另一侧的原有选择。请拖放扩展名相同的文件。",
                        "Phần mở rộng khác nhau nên lựa chọn phía đối diện trước đó đã bị xóa. Hãy thả tệp có cùng phần mở rộng.");
                    UpdatePendingDropDisplay();
                    return;
                }
                StartManualComparison(_pendingManualFileA, _pendingManualFileB);
                return;
            }

            UpdatePendingDropDisplay();
        }

        private void UpdatePendingDropDisplay()
        {
            // Names the one pending file; the missing side is A when A is empty, otherwise B.
            string selectedPath = _pendingManualFileA?.RelativePath
                ?? _pendingManualFileB?.RelativePath
                ?? "";
            string missingSide = _pendingManualFileA == null ? "A" : "B";

            if (_currentLang == "KO")
                lblFileStatus.Text = $"{selectedPath} 선택됨 - 프로젝트 {missingSide} 영역에 같은 확장자 파일을 놓으세요.";
            else if (_currentLang == "ZH")
                lblFileStatus.Text = $"已选择 {selectedPath} - 请将相同扩展名的文件拖到项目 {missingSide} 区域。";
            else if (_currentLang == "VI")
                lblFileStatus.Text = $"Đã chọn {selectedPath} - thả tệp có cùng phần mở rộng vào vùng dự án {missingSide}.";
            else
                lblFileStatus.Text = $"Selected {selectedPath} - drop a file with the same extension on the Project {missingSide} pane.";

            UpdateGroupTitles();
        }

        private void ShowInvalidDropMessage()
        {
            ShowDirectCompareMessage(
                "해당 영역에는 선택한 프로젝트에 포함된 .pro, .pts, .jsn, .dat 파일 하나만 놓을 수 있습니다.",
                "Drop one .pro, .pts, .jsn, or .dat file that belongs to the selected project on this pane.",
                "此区域只能拖放一个属于所选项目的 .pro、.pts、.jsn 或 .dat 文件。",
                "Chỉ thả một tệp .pro, .pts, .jsn hoặc .dat thuộc dự án đã chọn vào vùng này.");
        }

        /// <summary>
        /// Picks the text for the current language; any code other than EN, ZH or VI gets the
        /// Korean text.
        /// </summary>
        private void ShowDirectCompareMessage(string ko, string en, string zh, string vi)
        {
            string message = _currentLang switch
            {
                "EN" => en,
                "ZH" => zh,
                "VI" => vi,
                _ => ko
            };
            MessageBox.Show(message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Draws each file with its name on the left and a coloured status tag on the right: red
        /// for different, green for same, blue for one side only.
        /// </summary>
        private void LstFiles_DrawItem(object? sender, DrawItemEventArgs e)
        {
            // Index -1 arrives when the list has no items, and nothing is drawn.
            if (e.Index < 0) return;
            var lb = (ListBox)sender!;
            FilePair pair = (FilePair)lb.Items[e.Index];

            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                e.Graphics.FillRectangle(Brushes.LightBlue, e.Bounds);
            else e.DrawBackground();

            // A status not handled below keeps black and an empty tag.
            Brush statusBrush = Brushes.Black;
            string statusTxt = "";
            switch (pair.Status)
            {
                case FileStatus.Different:
                    statusBrush = Brushes.Red;
                    if (_currentLang == "KO") statusTxt = "[불일치]";
                    else if (_currentLang == "ZH") statusTxt = "[不一致]";
                    else if (_currentLang == "VI") statusTxt = "[Khác biệt]";
                    else statusTxt = "[Diff]";
                    break;
                case FileStatus.Identical:
                    statusBrush = Brushes.Green;
                    if (_currentLang == "KO") statusTxt = "[일치]";
                    else if (_currentLang == "ZH") statusTxt = "[一致]";
                    else if (_currentLang == "VI") statusTxt = "[Giống nhau]";
                    else statusTxt = "[Same]";
                    break;
                case FileStatus.OnlyInA:
                    statusBrush = Brushes.Blue;
                    if (_currentLang == "KO") statusTxt = "[A만 있음]";
                    else if (_currentLang == "ZH") statusTxt = "[仅A]";
                    else if (_currentLang == "VI") statusTxt = "[Chỉ có ở A]";
                    else statusTxt = "[Only A]";
                    break;
                case FileStatus.OnlyInB:
                    statusBrush = Brushes.Blue;
                    if (_currentLang == "KO") statusTxt = "[B만 있음]";
                    else if (_currentLang == "ZH") statusTxt = "[仅B]";
                    else if (_currentLang == "VI") statusTxt = "[Chỉ có ở B]";
                    else statusTxt = "[Only B]";
                    break;
            }

            var statusSize = e.Graphics.MeasureString(statusTxt, e.Font);
            // The tag is right-aligned with 5 px to spare but never starts left of the item. The
            // name gets the width before the tag minus 8 px, trimmed with an ellipsis. For
            // example, bounds 0–200 and a 50 px tag put the tag at 145 and give the name 137 px.
            float statusX = Math.Max(e.Bounds.X, e.Bounds.Right - statusSize.Width - 5);
            var fileNameBounds = new RectangleF(
                e.Bounds.X + 2,
                e.Bounds.Y,
                Math.Max(0, statusX - e.Bounds.X - 8),
                e.Bounds.Height);
            using (var sf = new StringFormat
                   {
                       Trimming = StringTrimming.EllipsisCharacter,
                       FormatFlags = StringFormatFlags.NoWrap,
                       LineAlignment = StringAlignment.Center
                   })
            {
                e.Graphics.DrawString(
                    pair.GetDisplayName(),
                    e.Font,
                    Brushes.Black,
                    fileNameBounds,
                    sf);
            }
            e.Graphics.DrawString(statusTxt, e.Font, statusBrush, statusX, e.Bounds.Y + 2);
            e.DrawFocusRectangle();
        }

        /// <summary>
        /// In single view a double-click fills the next pane in turn; otherwise it loads the listed
        /// pair and discards any half-made manual pair.
        /// </summary>
        private void LstFiles_DoubleClick(object? sender, EventArgs e)
        {
            var lb = (ListBox)sender!;
            if (lb.SelectedItem == null) return;

            if (_singleProjectViewMode && lb.SelectedItem is FilePair singlePair)
            {
                var choice = CreateChoiceFromSingleProjectPair(singlePair);
                if (choice == null) return;

                // Each double-click takes the current side and flips the stored one, so panes fill
                // A, B, A and so on.
                ProjectSide side = _singleProjectNextSide;
                _singleProjectNextSide = _singleProjectNextSide == ProjectSide.A
                    ? ProjectSide.B
                    : ProjectSide.A;

                ShowSingleProjectFileInPane(choice, side);
                return;
            }

            _pendingManualFileA = null;
            _pendingManualFileB = null;
            currentFile = (FilePair)lb.SelectedItem!;
            LoadFileContent(currentFile);
        }

        private static ProjectFileChoice CreateChoiceFromSingleProjectPair(FilePair pair)
        {
            // Both paths of a single-view pair point into the same folder, so the first non-null
            // one is used. Side is always A here, because the caller decides the pane.
            string fullPath = pair.FullPathA ?? pair.FullPathB ?? string.Empty;
            if (string.IsNullOrWhiteSpace(fullPath) || !File.Exists(fullPath))
                return null;

            string relativePath = !string.IsNullOrWhiteSpace(pair.RelativePathA)
                ? pair.RelativePathA
                : pair.RelativePathB;
            return new ProjectFileChoice
            {
                RelativePath = relativePath,
                FullPath = fullPath,
                Side = ProjectSide.A
            };
        }

        /// <summary>
        /// Sets one pane's choice and builds a pair from both panes' choices, so the other pane
        /// keeps its file. An empty pane gives a null path and an empty relative path. Nothing
        /// happens outside single-project view.
        /// </summary>
        private void ShowSingleProjectFileInPane(ProjectFileChoice choice, ProjectSide side)
        {
            if (!_singleProjectViewMode) return;

            _pendingManualFileA = null;
            _pendingManualFileB = null;
            if (side == ProjectSide.A)
                _singleProjectChoiceA = choice;
            else
                _singleProjectChoiceB = choice;

            var choiceA = _singleProjectChoiceA;
            var choiceB = _singleProjectChoiceB;
            currentFile = new FilePair
            {
                RelativePath = choiceA?.RelativePath ?? choiceB?.RelativePath ?? string.Empty,
                RelativePathA = choiceA?.RelativePath ?? string.Empty,
                RelativePathB = choiceB?.RelativePath ?? string.Empty,
                FullPathA = choiceA?.FullPath,
                FullPathB = choiceB?.FullPath,
                IsManualComparison = false
            };
            currentFile.AnalyzeStatus();
            LoadFileContent(currentFile);
        }

        /// <summary>
        /// Loads both files of a pair into the panes, chooses text or grid view from the pair,
        /// marks the differences and resets scrolling. Whether panes are editable follows
        /// single-project view.
        /// </summary>
        private void LoadFileContent(FilePair pair)
        {
            _headerA = ""; _headerB = "";
            _rawBodyA = ""; _rawBodyB = "";
            lblFileStatus.Text = GetLocalizedStatusMsg();

            // A null or missing path reads as empty text, so a one-sided pair shows one empty
            // pane.
            string textA = pair.FullPathA != null && File.Exists(pair.FullPathA) ? File.ReadAllText(pair.FullPathA, Encoding.Default) : "";
            string textB = pair.FullPathB != null && File.Exists(pair.FullPathB) ? File.ReadAllText(pair.FullPathB, Encoding.Default) : "";

            // Headers are cut off and kept apart; only the bodies are shown, compared and edited.
            _rawBodyA = SplitHeaderAndBody(textA, pair.RelativePathA, out _headerA);
            _rawBodyB = SplitHeaderAndBody(textB, pair.RelativePathB, out _headerB);

            // Formatted pairs show grids and all others show text; the editor and the grid of each
            // side are toggled together.
            bool isFormatted = pair.IsFormattedComparison();
            editorLayoutA.Visible = !isFormatted;
            editorLayoutB.Visible = !isFormatted;
            dgvA.Visible = isFormatted;
            dgvB.Visible = isFormatted;

            if (isFormatted)
            {
                PopulateDataGridView(dgvA, _rawBodyA, pair.RelativePathA);
                PopulateDataGridView(dgvB, _rawBodyB, pair.RelativePathB);
                HighlightGridDifferences(dgvA, dgvB);
            }
            else
            {
                // Redraw is off on all four boxes while they are refilled, then turned back on
                // with a repaint.
                BeginUpdate(rtbA);
                BeginUpdate(rtbLineA);
                BeginUpdate(rtbB);
                BeginUpdate(rtbLineB);

                // Keeps the TextChanged events from the fills below from running the live diff;
                // HighlightDifferences clears the flag at its end.
                _isTextUpdating = true;
                rtbA.Clear();
                rtbLineA.Clear();
                rtbB.Clear();
                rtbLineB.Clear();

                rtbA.Text = _rawBodyA;
                rtbB.Text = _rawBodyB;
                GenerateLineNumbers(rtbA, rtbLineA);
                GenerateLineNumbers(rtbB, rtbLineB);

                EndUpdate(rtbA);
                EndUpdate(rtbLineA);
                EndUpdate(rtbB);
                EndUpdate(rtbLineB);

                HighlightDifferences();
            }
            // Every newly loaded file starts at the top with zero scroll offsets.
            ResetScrollAlignmentForLoadedFile(isFormatted);
            UpdateGroupTitles();

            // Single-project view is read-only: editing, copying and saving are all off.
            bool editable = !_singleProjectViewMode;
            rtbA.ReadOnly = !editable;
            rtbB.ReadOnly = !editable;
            dgvA.ReadOnly = !editable;
            dgvB.ReadOnly = !editable;
            btnCopyAtoB.Enabled = editable;
            btnCopyBtoA.Enabled = editable;
            btnSave.Enabled = editable;
        }

        /// <summary>
        /// After a cell edit, the edited side's body is rebuilt from its grid, so Save writes the
        /// edit. The side's path picks the .pts writer or the labels writer, and any other path
        /// leaves the body as it was. The rows are then marked again.
        /// </summary>
        private void OnDgvCellEndEdit(bool isA)
        {
            if (currentFile == null) return;
            string rel = currentFile.GetRelativePath(isA);
            DataGridView dgv = isA ? dgvA : dgvB;

            if (rel.EndsWith(".pts", StringComparison.OrdinalIgnoreCase))
            {
                string body = DataGridViewToPtsBody(dgv);
                if (isA) _rawBodyA = body;
                else _rawBodyB = body;
            }
            else if (rel.EndsWith("labels.jsn", StringComparison.OrdinalIgnoreCase))
            {
                string body = DataGridViewToLabelsJson(dgv);
                if (isA) _rawBodyA = body;
                else _rawBodyB = body;
            }

            HighlightGridDifferences(dgvA, dgvB);
        }

        /// <summary>
        /// Columns are rebuilt for each file because label and point files use different columns. A
        /// path ending in labels.jsn gets the label grid; every other path gets the point grid.
        /// </summary>
        private static void PopulateDataGridView(DataGridView dgv, string body, string relPath)
        {
            dgv.Columns.Clear();
            dgv.Rows.Clear();
            if (relPath.EndsWith("labels.jsn", StringComparison.OrdinalIgnoreCase))
                PopulateLabelsGrid(dgv, body);
            else
                PopulatePtsGrid(dgv, body);
        }

        /// <summary>
        /// Fills the grid with the four label sections of a JSON file, each under a separator row.
        /// A parse error shows a message and keeps the rows added so far.
        /// </summary>
        private static void PopulateLabelsGrid(DataGridView dgv, string jsonText)
        {
            dgv.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "No", SortMode = DataGridViewColumnSortMode.NotSortable, MinimumWidth = 40 });
            foreach (var h in new[] { "Addr", "Label", "Description" })
                dgv.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = h, SortMode = DataGridViewColumnSortMode.NotSortable, MinimumWidth = 60 });

            if (string.IsNullOrWhiteSpace(jsonText)) return;
            try
            {
                var root = JsonNode.Parse(jsonText);
                if (root == null) return;
                // The four sections are read in this fixed order. A missing section, or one
                // without LabelsArray, is skipped. Other keys in the file do not appear in the
                // grid.
                var sections = new[] { "InputBitLabels", "InputWordLabels", "OutputBitLabels", "OutputWordLabels" };
                var titles = new[] { "■ Input Bit", "■ Input Word", "■ Output Bit", "■ Output Word" };

                for (int i = 0; i < sections.Length; i++)
                {
                    var list = root[sections[i]]?["LabelsArray"]?.AsArray();
                    if (list != null)
                    {
                        // Each section that is present starts with a read-only separator row
                        // tagged "sep:<key>:<title>". DataGridViewToLabelsJson reads the key back
                        // from it, and the paint handlers draw the title.
                        int sepIdx = dgv.Rows.Add("", "", "", "");
                        dgv.Rows[sepIdx].Tag = "sep:" + sections[i] + ":" + titles[i];
                        dgv.Rows[sepIdx].ReadOnly = true; // 헤더 영역은 읽기 전용 잠금
                        
                        // Numbering restarts at 1 in each section; null entries are skipped
                        // without using up a number.
                        int displayIdx = 1;
                        foreach (var item in list)
                        {
                            if (item != null)
                            {
                                dgv.Rows.Add(
                                    displayIdx++.ToString(),
                                    item["sOriginalName"]?.ToString() ?? "",
                                    item["sLabel"]?.ToString() ?? "",
                                    item["sDescription"]?.ToString() ?? ""
                                );
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show("Error: " + ex.Message); }
            // Columns are sized to their content even after a parse error; blank text returns
            // earlier and skips this.
            dgv.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
        }

        /// <summary>
        /// Turns each point line into a row of number, six coordinates, name and note, and stores
        /// in the row tag what is needed to write the line back.
        /// </summary>
        private static void PopulatePtsGrid(DataGridView dgv, string ptsText)
        {
            dgv.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "No", SortMode = DataGridViewColumnSortMode.NotSortable, MinimumWidth = 40 });
            foreach (var h in new[] { "X", "Y", "Z", "A", "B", "C" })
                dgv.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = h, SortMode = DataGridViewColumnSortMode.NotSortable, MinimumWidth = 55 });
            dgv.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Name", SortMode = DataGridViewColumnSortMode.NotSortable, MinimumWidth = 70 });
            dgv.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Notes", SortMode = DataGridViewColumnSortMode.NotSortable, MinimumWidth = 70 });

            if (string.IsNullOrWhiteSpace(ptsText)) return;
            // Empty lines are dropped. Only lines of the form P[n] = ... make rows, so a body
            // rebuilt from the grid holds only point lines.
            var lines = ptsText.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                // Matching ignores case, so "p[3]=" counts as well. Group 1 is the point number,
                // group 2 the rest of the line.
                var match = Regex.Match(line, @"^P\[(\d+)\]\s*=\s*(.*)", RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    string pNo = match.Groups[1].Value;
                    string contents = match.Groups[2].Value.Trim();
                    // Outer brackets are removed only when the contents both start with '[' and
                    // end with ']'. The row tag then carries a '[' after its prefix, so that
                    // DataGridViewToPtsBody writes the brackets back.
                    string bracket = contents.StartsWith("[") && contents.EndsWith("]") ? "[" : "";
                    if (bracket != "")
                        contents = contents.Substring(1, contents.Length - 2);

                    string x = "", y = "", z = "", a = "", b = "", c = "", pName = "", pNote = "";
                    string dataType = "";

                    // 상세 제어점 양식: [1.000, 1.000, 1.000, 1.000, 1.000, 0.000;0;L;0; Name = "Base"; Notes = ""]
                    if (contents.Contains(';'))
                    {
                        // The first ';' field holds the comma-separated coordinates; the remaining
                        // fields carry the other values, Name and Notes.
                        var parts = contents.Split(';');
                        string coords = parts[0];
                        var coordVals = coords.Split(',').Select(v => v.Trim()).ToArray();
                        // Fewer than six comma values leave all six coordinates blank.
                        if (coordVals.Length >= 6)
                        {
                            x = coordVals[0]; y = coordVals[1]; z = coordVals[2];
                            a = coordVals[3]; b = coordVals[4]; c = coordVals[5];
                        }

                        // The ';' fields between the coordinates and Name, for example 0;L;0, are
                        // not shown as columns. They are kept in the row tag, the first before '|'
                        // and the rest joined by ';' after it, so that DataGridViewToPtsBody can
                        // write them back unchanged.
                        var others = parts.Skip(1).TakeWhile(field => !Regex.IsMatch(field, @"^\s*(Name|Notes)\s*=", RegexOptions.IgnoreCase)).ToArray();
                        string otherVal1 = others.Length > 0 ? others[0] : "";
                        string otherVal2 = string.Join(";", others.Skip(1));
                        dataType = "data:new:" + bracket + otherVal1 + "|" + otherVal2;

                        // Name and Notes can be in any field, and a later match overwrites an
                        // earlier one. Quotes are optional, and a value stops at the next quote.
                        foreach (string part in parts)
                        {
                            string p = part.Trim();
                            var nameMatch = Regex.Match(p, @"Name\s*=\s*""?([^""]*)""?", RegexOptions.IgnoreCase);
                            if (nameMatch.Success) pName = nameMatch.Groups[1].Value.Trim();
                            var noteMatch = Regex.Match(p, @"Notes\s*=\s*""?([^""]*)""?", RegexOptions.IgnoreCase);
                            if (noteMatch.Success) pNote = noteMatch.Groups[1].Value.Trim();
                        }
                    }
                    else
                    {
                        // 구버전 단축 양식: ["Name", x, y, z, a, b, c]
                        var values = contents.Split(',').Select(v => v.Trim().Trim('"')).ToArray();
                        // The short-form tag holds only the bracket mark, for example "data:old:["
                        // for a bracketed line.
                        dataType = "data:old:" + bracket;
                        // Seven or more values mean name first, then six coordinates, and an
                        // eighth value becomes the note. For example, "Home", 1, 2, 3, 4, 5, 6
                        // gives name Home and X..C = 1..6. Exactly six values are read as
                        // coordinates with no name.
                        if (values.Length >= 7)
                        {
                            pName = values[0];
                            x = values[1]; y = values[2]; z = values[3];
                            a = values[4]; b = values[5]; c = values[6];
                            if (values.Length > 7) pNote = values[7];
                        }
                        else if (values.Length >= 6)
                        {
                            x = values[0]; y = values[1]; z = values[2];
                            a = values[3]; b = values[4]; c = values[5];
                        }
                    }

                    // The nine values fill the nine columns added above, in the same order.
                    int rowIdx = dgv.Rows.Add(pNo, x, y, z, a, b, c, pName, pNote);
                    dgv.Rows[rowIdx].Tag = dataType;
                }
            }
            dgv.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
        }

        /// <summary>
        /// Writes one point line per grid row, in grid order, in the form that the row's tag
        /// records.
        /// </summary>
        private static string DataGridViewToPtsBody(DataGridView dgv)
        {
            var sb = new StringBuilder();
            foreach (DataGridViewRow row in dgv.Rows)
            {
                // Separator rows have no point line.
                if (row.Tag is string tag && tag.StartsWith("sep:")) continue;
                string pNo = row.Cells[0].Value?.ToString() ?? "";
                // A blank coordinate cell is written as 0.
                string Coord(int i) => string.IsNullOrEmpty(row.Cells[i].Value?.ToString()) ? "0" : row.Cells[i].Value.ToString();
                string x = Coord(1);
                string y = Coord(2);
                string z = Coord(3);
                string a = Coord(4);
                string b = Coord(5);
                string c = Coord(6);
                string pName = row.Cells[7].Value?.ToString() ?? "";
                string pNote = row.Cells[8].Value?.ToString() ?? "";

                string dataType = row.Tag?.ToString() ?? "";
                // A '[' after the 9-character "data:new:" or "data:old:" prefix puts the line back
                // inside outer brackets.
                bool bracketed = dataType.Length > 9 && dataType[9] == '[';
                string open = bracketed ? "[" : "", close = bracketed ? "]" : "";
                // The row tag decides the output form. "data:new:a|b" brings back the fields
                // after the coordinates, which the grid does not show. Any other tag writes the
                // short quoted-name form, with the note last when there is one. Example: tag
                // "data:new:0|L;0" with X..C 1..6 gives P[3] = 1, 2, 3, 4, 5, 6;0;L;0; Name = "n";
                // Notes = "".
                if (dataType.StartsWith("data:new:"))
                {
                    // 9 is the length of "data:new:", and 10 skips the '[' as well. Only the first
                    // '|' splits, so a '|' inside the later fields stays in other2.
                    string rest = dataType.Substring(bracketed ? 10 : 9);
                    int pipeIdx = rest.IndexOf('|');
                    string other1 = pipeIdx >= 0 ? rest.Substring(0, pipeIdx) : rest;
                    string other2 = pipeIdx >= 0 ? rest.Substring(pipeIdx + 1) : "";

                    sb.AppendLine($"P[{pNo}] = {open}{x}, {y}, {z}, {a}, {b}, {c};{other1};{other2}; Name = \"{pName}\"; Notes = \"{pNote}\"{close}");
                }
                else
                {
                    // The short form adds the note only when it has text. For example, tag
                    // "data:old:" with name Home and X..C = 1..6 gives P[2] = "Home", 1, 2, 3, 4,
                    // 5, 6.
                    string note = pNote != "" ? $", \"{pNote}\"" : "";
                    sb.AppendLine($"P[{pNo}] = {open}\"{pName}\", {x}, {y}, {z}, {a}, {b}, {c}{note}{close}");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds label JSON from the grid: each separator row opens a section object holding a
        /// LabelsArray, and the rows after it are added to that array.
        /// </summary>
        private static string DataGridViewToLabelsJson(DataGridView dgv)
        {
            var root = new JsonObject();
            // Rows before the first separator have no array to join and are dropped.
            string currentKey = null;
            JsonArray currentArray = null;

            foreach (DataGridViewRow row in dgv.Rows)
            {
                if (row.Tag is string tag && tag.StartsWith("sep:"))
                {
                    int colon = tag.IndexOf(':', 4);
                    // The key is the text between "sep:" and the next colon. For example,
                    // "sep:OutputWordLabels:■ Output Word" gives OutputWordLabels.
                    currentKey = colon >= 0 ? tag.Substring(4, colon - 4) : tag.Substring(4);
                    currentArray = new JsonArray();
                    root[currentKey] = new JsonObject { ["LabelsArray"] = currentArray };
                }
                else if (currentArray != null)
                {
                    string origName = row.Cells[1].Value?.ToString() ?? "";
                    string label = row.Cells[2].Value?.ToString() ?? "";
                    string desc = row.Cells[3].Value?.ToString() ?? "";
                    
                    // nIndex is the shown number minus one, so row 1 gives 0. A non-numeric number
                    // cell counts as 1 and also gives 0.
                    int displayIdx = int.TryParse(row.Cells[0].Value?.ToString(), out var n) ? n : 1;
                    currentArray.Add(new JsonObject
                    {
                        ["nIndex"] = displayIdx - 1,
                        ["sOriginalName"] = origName,
                        ["sLabel"] = label,
                        ["sDescription"] = desc
                    });
                }
            }

            // Only the section objects built here are written, indented.
            return root.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
        }

        /// <summary>
        /// Compares the two grids row by row by position, not by point number, and shades a
        /// differing row on both sides. A row that exists on one side only is marked too.
        /// </summary>
        private static void HighlightGridDifferences(DataGridView dgvLeft, DataGridView dgvRight)
        {
            int maxRows = Math.Max(dgvLeft.Rows.Count, dgvRight.Rows.Count);

            for (int r = 0; r < maxRows; r++)
            {
                // A separator on either side skips that row and leaves its colour unchanged.
                bool isSepLeft = (r < dgvLeft.Rows.Count && dgvLeft.Rows[r].Tag is string t && t.StartsWith("sep:"));
                bool isSepRight = (r < dgvRight.Rows.Count && dgvRight.Rows[r].Tag is string t2 && t2.StartsWith("sep:"));

                if (isSepLeft || isSepRight) continue; // 섹션 분리선 헤더 셀은 차이점을 칠하지 않고 보존함

                bool isDiff = false;
                if (r >= dgvLeft.Rows.Count || r >= dgvRight.Rows.Count)
                {
                    isDiff = true;
                }
                else
                {
                    // A column that one grid lacks compares as empty text.
                    int maxCols = Math.Max(dgvLeft.Columns.Count, dgvRight.Columns.Count);
                    for (int c = 0; c < maxCols; c++)
                    {
                        string valL = c < dgvLeft.Columns.Count ? dgvLeft.Rows[r].Cells[c].Value?.ToString() ?? "" : "";
                        string valR = c < dgvRight.Columns.Count ? dgvRight.Rows[r].Cells[c].Value?.ToString() ?? "" : "";

                        if (!GridValuesEqual(valL, valR))
                        {
                            isDiff = true;
                            break;
                        }
                    }
                }

                // Both rows get the same colour, so a difference shows on each side, and a row
                // that matches again goes back to white.
                Color rowColor = isDiff ? Color.MistyRose : Color.White;
                if (r < dgvLeft.Rows.Count) dgvLeft.Rows[r].DefaultCellStyle.BackColor = rowColor;
                if (r < dgvRight.Rows.Count) dgvRight.Rows[r].DefaultCellStyle.BackColor = rowColor;
            }
        }

        /// <summary>
        /// Equal text matches. Otherwise both values must parse as invariant-culture numbers within
        /// 1e-6. For example, "1.000" and "1" match, while "1,0" does not parse and so differs from
        /// "1.0".
        /// </summary>
        private static bool GridValuesEqual(string va, string vb)
        {
            if (va == vb) return true;
            if (double.TryParse(va, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double da) &&
                double.TryParse(vb, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double db))
            {
                return Math.Abs(da - db) < 0.000001;
            }
            return false;
        }

        /// <summary>
        /// The header ends after the line holding the first marker: EndProgramInfo for .pro and
        /// .pts, EndFileInfo for .dat. Other extensions, or no marker, keep the whole text as the
        /// body. For example, "A\nEndProgramInfo\nB" gives header "A\nEndProgramInfo\n" and body
        /// "B".
        /// </summary>
        private string SplitHeaderAndBody(string fullText, string relPath, out string header)
        {
            header = "";
            if (string.IsNullOrEmpty(fullText)) return "";
            string ext = Path.GetExtension(relPath).ToLower();
            string marker = (ext == ".pro" || ext == ".pts") ? "EndProgramInfo" : ext == ".dat" ? "EndFileInfo" : "";

            if (string.IsNullOrEmpty(marker)) return fullText;
            int found = fullText.IndexOf(marker);
            if (found != -1)
            {
                int nextLine = fullText.IndexOf('\n', found);
                // A marker on the last line with no newline makes the whole text the header and
                // leaves the body empty.
                if (nextLine == -1) nextLine = fullText.Length;
                else nextLine += 1;

                header = fullText.Substring(0, nextLine);
                return fullText.Substring(nextLine);
            }
            return fullText;
        }

        /// <summary>
        /// Recolours the syntax and shades the lines that differ between the two text panes. It
        /// leaves a selection in each box, which CheckDiffLive puts back to the user's.
        /// </summary>
        private void HighlightDifferences()
        {
            _isTextUpdating = true;
            // Redraw stays off during the many selections below, so the boxes do not flicker.
            SendMessage(this.rtbA.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
            SendMessage(this.rtbB.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);

            ApplySyntaxHighlighting(rtbA);
            ApplySyntaxHighlighting(rtbB);
            
            // All shading is first cleared to white, so only the current differences stay marked.
            rtbA.SelectAll(); rtbA.SelectionBackColor = Color.White;
            rtbB.SelectAll(); rtbB.SelectionBackColor = Color.White;

            string[] linesA = rtbA.Lines;
            string[] linesB = rtbB.Lines;
            // For each diff block, its DeletedA lines from StartA are shaded in A and its
            // InsertedB lines from StartB are shaded in B.
            var diffs = SimpleDiff.Diff(linesA, linesB);

            foreach (var d in diffs)
            {
                if (d.DeletedA > 0)
                    for (int i = 0; i < d.DeletedA; i++) ColorLine(rtbA, d.StartA + i, Color.MistyRose);
                if (d.InsertedB > 0)
                    for (int i = 0; i < d.InsertedB; i++) ColorLine(rtbB, d.StartB + i, Color.MistyRose);
            }

            SendMessage(this.rtbA.Handle, WM_SETREDRAW, (IntPtr)1, IntPtr.Zero);
            SendMessage(this.rtbB.Handle, WM_SETREDRAW, (IntPtr)1, IntPtr.Zero);

            rtbA.Invalidate(); rtbB.Invalidate();
            // Clearing the flag here also ends the suppression set by LoadFileContent and
            // CopyContent.
            _isTextUpdating = false;
        }

        /// <summary>
        /// Colours .pro text in passes: keywords, point brackets, type suffixes, motion lines,
        /// function names, strings and then comments.
        /// </summary>
        private void ApplySyntaxHighlighting(RichTextBox rtb)
        {
            if (currentFile == null) return;
            bool isA = (rtb == rtbA);
            string relPath = currentFile.GetRelativePath(isA);

            // The side's own relative path decides, so each side of a pair is checked separately.
            if (!relPath.EndsWith(".pro", StringComparison.OrdinalIgnoreCase)) return;
            if (string.IsNullOrEmpty(rtb.Text)) return;

            string text = rtb.Text;
            Color colorKeyword = Color.FromArgb(30, 100, 200);
            Color colorString = Color.FromArgb(214, 157, 133);
            Color colorComment = Color.FromArgb(106, 153, 85);
            Color colorRobot = Color.FromArgb(0, 128, 128);
            Color colorFunc = Color.FromArgb(215, 186, 80);

            // Everything starts black. A later pass overwrites an earlier colour, so strings win
            // over keywords and comments win over everything else.
            rtb.SelectAll(); rtb.SelectionColor = Color.Black;

            foreach (var kw in ProKeywords)
            {
                var mc = Regex.Matches(text, @"\b" + Regex.Escape(kw) + @"\b", RegexOptions.IgnoreCase);
                foreach (Match m in mc)
                {
                    rtb.Select(m.Index, m.Length);
                    rtb.SelectionColor = colorKeyword;
                }
            }

            // Colours the opening "P[" or "LP[" of a point reference; this match is
            // case-sensitive.
            var positionMatches = Regex.Matches(text, @"\bLP?\[");
            foreach (Match m in positionMatches)
            {
                rtb.Select(m.Index, m.Length);
                rtb.SelectionColor = colorKeyword;
            }

            var typeMatches = Regex.Matches(text, @"\.(Int|Double|Float|Bool)\b", RegexOptions.IgnoreCase);
            foreach (Match m in typeMatches)
            {
                rtb.Select(m.Index, m.Length);
                rtb.SelectionColor = colorKeyword;
            }

            // A motion command colours the rest of its line, including any keywords after it;
            // strings and comments on that line are recoloured by later passes.
            var robotMatches = Regex.Matches(text, @"\b(Movj|Movl|Movc|Jumpl?)\b[^\r\n]*", RegexOptions.IgnoreCase);
            foreach (Match m in robotMatches)
            {
                rtb.Select(m.Index, m.Length);
                rtb.SelectionColor = colorRobot;
            }

            var funcMatches = Regex.Matches(text, @"\b([A-Za-z_]\w*)\s*\(");
            foreach (Match m in funcMatches)
            {
                string fname = m.Groups[1].Value;
                // A name followed by '(' gets the function colour unless it is a keyword or a
                // motion name. For example, "Calc(" is coloured, while "If(" and "Movj(" are not.
                if (!(ProKeywords.Any(kw => string.Equals(kw, fname, StringComparison.OrdinalIgnoreCase)) ||
                    Regex.IsMatch(fname, @"^(Movj|Movl|Movc|Jumpl?|GetCurPos)$", RegexOptions.IgnoreCase)))
                {
                    rtb.Select(m.Groups[1].Index, m.Groups[1].Length);
                    rtb.SelectionColor = colorFunc;
                }
            }

            var strMatches = Regex.Matches(text, @"""[^""\r\n]*""");
            foreach (Match m in strMatches)
            {
                rtb.Select(m.Index, m.Length);
                rtb.SelectionColor = colorString;
            }

            var lines = rtb.Lines;
            // Running character offset of each line start; it advances by the line length plus one
            // for the line break.
            int currentIdx = 0;
            foreach (string line in lines)
            {
                int hashIdx = FindCommentHashIndex(line);
                if (hashIdx >= 0)
                {
                    rtb.Select(currentIdx + hashIdx, line.Length - hashIdx);
                    rtb.SelectionColor = colorComment;
                }
                currentIdx += line.Length + 1;
            }
        }

        /// <summary>
        /// Returns the first '#' outside double quotes, or -1. Each quote toggles the string state.
        /// For example, in: Print "a#b" # c, it returns the index of the second '#'.
        /// </summary>
        private static int FindCommentHashIndex(string line)
        {
            bool inString = false;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '"') inString = !inString;
                else if (line[i] == '#' && !inString) return i;
            }
            return -1;
        }

        /// <summary>
        /// Lines out of range are ignored, which covers diff blocks that reach past the last line.
        /// The line break itself is not shaded.
        /// </summary>
        private void ColorLine(RichTextBox rtb, int lineIndex, Color color)
        {
            if (lineIndex < 0 || lineIndex >= rtb.Lines.Length) return;
            int start = rtb.GetFirstCharIndexFromLine(lineIndex);
            int length = rtb.Lines[lineIndex].Length;
            rtb.Select(start, length);
            rtb.SelectionBackColor = color;
        }

        /// <summary>
        /// Writes one number per code line, each followed by a newline. Empty text still shows the
        /// number 1.
        /// </summary>
        private void GenerateLineNumbers(RichTextBox codeBox, RichTextBox lineBox)
        {
            int numLines = codeBox.Lines.Length;
            if (numLines == 0) numLines = 1;
            StringBuilder sb = new StringBuilder();
            for (int i = 1; i <= numLines; i++) sb.Append(i).Append(Environment.NewLine);
            lineBox.Text = sb.ToString();
        }

        // 💡 정밀 스크롤 동기화 제어를 위한 스크롤 포지션 조회 및 강제 설정 헬퍼 함수
        private NativePoint GetRichTextScrollPosition(RichTextBox box)
        {
            // EM_GETSCROLLPOS fills the point with the content's scroll position in pixels.
            NativePoint pt = new NativePoint();
            SendMessage(box.Handle, EM_GETSCROLLPOS, IntPtr.Zero, ref pt);
            return pt;
        }

        private void SetRichTextScrollPosition(RichTextBox box, int x, int y)
        {
            // Negative positions are clamped to 0.
            NativePoint pt = new NativePoint { X = Math.Max(0, x), Y = Math.Max(0, y) };
            SendMessage(box.Handle, EM_SETSCROLLPOS, IntPtr.Zero, ref pt);
        }

        private bool IsScrollSyncEnabled => _syncScrollEnabled;

        private void SyncLineNumberScroll(RichTextBox codeBox, RichTextBox lineBox)
        {
            NativePoint pt = GetRichTextScrollPosition(codeBox);
            SetRichTextScrollPosition(lineBox, 0, pt.Y);
        }

        private void OnRichTextScroll(bool sourceIsA)
        {
            // Skipped while code is moving panes, which includes the target move made further
            // down.
            if (_isScrollSyncing) return;
            
            var source = sourceIsA ? rtbA : rtbB;
            var sourceLine = sourceIsA ? rtbLineA : rtbLineB;
            // The line-number box has no scrollbars, so it only moves when this call copies the
            // code box's vertical position into it, whether or not the panes are synced. Only Y
            // is copied, because the line numbers never scroll sideways.
            SyncLineNumberScroll(source, sourceLine);
            if (!IsScrollSyncEnabled) return;
            var target = sourceIsA ? rtbB : rtbA;
            var targetLine = sourceIsA ? rtbLineB : rtbLineA;

            _isScrollSyncing = true;
            try
            {
                var sourcePt = GetRichTextScrollPosition(source);
                // B equals A plus the offset. For example, an offset Y of 300 with A at 1200 puts
                // B at 1500, and a scroll of B to 1500 puts A back at 1200. Negative results are
                // clamped to 0.
                int targetX = sourceIsA ? sourcePt.X + _richTextScrollOffset.X : sourcePt.X - _richTextScrollOffset.X;
                int targetY = sourceIsA ? sourcePt.Y + _richTextScrollOffset.Y : sourcePt.Y - _richTextScrollOffset.Y;
                SetRichTextScrollPosition(target, targetX, targetY);
                SyncLineNumberScroll(target, targetLine);
            }
            finally
            {
                _isScrollSyncing = false;
            }
        }

        /// <summary>
        /// Mirrors a grid scroll to the other grid using the row and horizontal offsets.
        /// </summary>
        private void OnGridScroll(bool sourceIsA)
        {
            if (_isScrollSyncing || !IsScrollSyncEnabled) return;
            var dgvSource = sourceIsA ? dgvA : dgvB;
            var dgvTarget = sourceIsA ? dgvB : dgvA;

            if (dgvSource.RowCount == 0 || dgvTarget.RowCount == 0) return;
            int firstDisplayed = dgvSource.FirstDisplayedScrollingRowIndex;
            if (firstDisplayed < 0) return;
            // The same offset rule, counted in rows: A at row 10 with an offset of 3 puts B at row
            // 13. The target is clamped to its row range, so a shorter grid stops at its last row.
            int targetRow = sourceIsA ? firstDisplayed + _gridRowOffset : firstDisplayed - _gridRowOffset;
            int targetHorizontal = sourceIsA
                ? dgvSource.HorizontalScrollingOffset + _gridHorizontalOffset
                : dgvSource.HorizontalScrollingOffset - _gridHorizontalOffset;

            _isScrollSyncing = true;
            // Setting the first shown row can throw, for example for a grid that cannot show that
            // row; such errors leave the target where it was.
            try
            {
                targetRow = Math.Min(Math.Max(targetRow, 0), dgvTarget.RowCount - 1);
                dgvTarget.FirstDisplayedScrollingRowIndex = targetRow;
                dgvTarget.HorizontalScrollingOffset = Math.Max(0, targetHorizontal);
            }
            catch { }
            finally
            {
                _isScrollSyncing = false;
            }
        }

        /// <summary>
        /// Mirrors the first selected row using the row offset. An out-of-range target is ignored,
        /// not clamped. Follows the same sync switch as scrolling.
        /// </summary>
        private void OnGridSelectionChanged(bool sourceIsA)
        {
            if (_isSelectionSyncing || !IsScrollSyncEnabled) return;
            var dgvSource = sourceIsA ? dgvA : dgvB;
            var dgvTarget = sourceIsA ? dgvB : dgvA;

            if (dgvSource.SelectedRows.Count == 0 || dgvTarget.RowCount == 0) return;
            int sourceIdx = dgvSource.SelectedRows[0].Index;
            int targetIdx = sourceIsA ? sourceIdx + _gridRowOffset : sourceIdx - _gridRowOffset;
            if (targetIdx < 0 || targetIdx >= dgvTarget.RowCount) return;

            _isSelectionSyncing = true;
            try
            {
                dgvTarget.ClearSelection();
                dgvTarget.Rows[targetIdx].Selected = true;
            }
            catch { }
            finally
            {
                _isSelectionSyncing = false;
            }
        }

        /// <summary>
        /// Records B minus A for the text scroll position, the first shown grid row and the grid's
        /// horizontal offset.
        /// </summary>
        private void CaptureCurrentScrollAlignment()
        {
            NativePoint ptA = GetRichTextScrollPosition(rtbA);
            NativePoint ptB = GetRichTextScrollPosition(rtbB);
            _richTextScrollOffset = new Point(ptB.X - ptA.X, ptB.Y - ptA.Y);

            // A grid with no rows, or with no row shown (-1), counts as row 0.
            int rowA = dgvA.RowCount > 0 ? Math.Max(0, dgvA.FirstDisplayedScrollingRowIndex) : 0;
            int rowB = dgvB.RowCount > 0 ? Math.Max(0, dgvB.FirstDisplayedScrollingRowIndex) : 0;
            _gridRowOffset = rowB - rowA;
            _gridHorizontalOffset = dgvB.HorizontalScrollingOffset - dgvA.HorizontalScrollingOffset;
        }

        /// <summary>
        /// Zeroes every offset and scrolls both text panes, both line-number boxes or both grids
        /// back to the top-left.
        /// </summary>
        private void ResetScrollAlignmentForLoadedFile(bool isFormatted)
        {
            _richTextScrollOffset = Point.Empty;
            _gridRowOffset = 0;
            _gridHorizontalOffset = 0;

            _isScrollSyncing = true;
            try
            {
                if (isFormatted)
                {
                    if (dgvA.RowCount > 0) dgvA.FirstDisplayedScrollingRowIndex = 0;
                    if (dgvB.RowCount > 0) dgvB.FirstDisplayedScrollingRowIndex = 0;
                    dgvA.HorizontalScrollingOffset = 0;
                    dgvB.HorizontalScrollingOffset = 0;
                }
                else
                {
                    SetRichTextScrollPosition(rtbA, 0, 0);
                    SetRichTextScrollPosition(rtbB, 0, 0);
                    SetRichTextScrollPosition(rtbLineA, 0, 0);
                    SetRichTextScrollPosition(rtbLineB, 0, 0);
                }
            }
            catch { }
            finally
            {
                _isScrollSyncing = false;
            }
        }

        /// <summary>
        /// WM_SETREDRAW with 0 stops painting. EndUpdate turns it back on and invalidates, since
        /// the painting skipped while it was off is not redone otherwise.
        /// </summary>
        private void BeginUpdate(Control control) => SendMessage(control.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
        private void EndUpdate(Control control)
        {
            SendMessage(control.Handle, WM_SETREDRAW, (IntPtr)1, IntPtr.Zero);
            control.Invalidate();
        }

        private void CheckDiffLive()
        {
            // Only the user's own edits in a loaded text pair are re-marked; grid pairs re-mark
            // after each cell edit, and the program's own fills and colouring are skipped.
            if (_isTextUpdating || currentFile == null || currentFile.IsFormattedComparison()) return;

            // The marking pass selects text in both boxes, so the user's caret and selection are
            // put back afterwards and typing goes on where it was.
            int startA = rtbA.SelectionStart, lengthA = rtbA.SelectionLength;
            int startB = rtbB.SelectionStart, lengthB = rtbB.SelectionLength;
            // Every keystroke reruns the full colouring and diff over both boxes.
            HighlightDifferences();
            rtbA.Select(startA, lengthA);
            rtbB.Select(startB, lengthB);
        }

        private void CopyContent(RichTextBox source, RichTextBox target)
        {
            // For grids, the raw body is copied and the other grid is rebuilt from it. The copied
            // side's cell edits, already folded into its body, come along.
            if (currentFile != null && currentFile.IsFormattedComparison())
            {
                if (source == rtbA)
                {
                    _rawBodyB = _rawBodyA;
                    PopulateDataGridView(dgvB, _rawBodyB, currentFile.RelativePathB);
                }
                else
                {
                    _rawBodyA = _rawBodyB;
                    PopulateDataGridView(dgvA, _rawBodyA, currentFile.RelativePathA);
                }
                HighlightGridDifferences(dgvA, dgvB);
            }
            else
            {
                // The flag stops the TextChanged from the assignment from running the live diff;
                // HighlightDifferences runs once and clears the flag.
                _isTextUpdating = true;
                target.Text = source.Text;
                GenerateLineNumbers(target, target == rtbA ? rtbLineA : rtbLineB);
                HighlightDifferences();
            }
        }

        /// <summary>
        /// Turns every break into '\n', then into '\r\n' only when the original header used CRLF.
        /// For example, body "a\nb" with a header ending in "\r\n" is saved as "a\r\nb". A file
        /// with no header keeps '\n' breaks.
        /// </summary>
        private string RestoreOriginalEOL(string text, string originalHeader)
        {
            if (string.IsNullOrEmpty(text)) return text;
            text = text.Replace("\r\n", "\n");
            if (!string.IsNullOrEmpty(originalHeader) && originalHeader.Contains("\r\n"))
            {
                return text.Replace("\n", "\r\n");
            }
            return text;
        }

        /// <summary>
        /// Writes both sides as header plus body, creating a missing side's file when it has
        /// content. It then recomputes the status and marks the differences again.
        /// </summary>
        private void BtnSave_Click(object? sender, EventArgs e)
        {
            if (currentFile == null) return;
            try
            {
                string saveBodyA, saveBodyB;
                // Grid views save the raw bodies, which cell edits keep up to date; text views
                // save the box text.
                if (currentFile.IsFormattedComparison())
                {
                    saveBodyA = RestoreOriginalEOL(_rawBodyA, _headerA);
                    saveBodyB = RestoreOriginalEOL(_rawBodyB, _headerB);
                }
                else
                {
                    saveBodyA = RestoreOriginalEOL(rtbA.Text, _headerA);
                    saveBodyB = RestoreOriginalEOL(rtbB.Text, _headerB);
                }

                string saveContentA = _headerA + saveBodyA;
                string saveContentB = _headerB + saveBodyB;

                // Both sides are written as UTF-8 without a byte order mark.
                var utf8 = new UTF8Encoding(false);
                // A side that has a file is overwritten even when unchanged. A side without one is
                // created only when it has content, at its relative path under that side's folder.
                if (currentFile.FullPathA != null)
                {
                    File.WriteAllText(currentFile.FullPathA, saveContentA, utf8);
                }
                else if (currentFile.IsFormattedComparison() ? !string.IsNullOrEmpty(_rawBodyA) : !string.IsNullOrEmpty(rtbA.Text))
                {
                    currentFile.FullPathA = CreateAndSave(txtPathA.Text, currentFile.RelativePathA, saveContentA);
                }

                if (currentFile.FullPathB != null)
                {
                    File.WriteAllText(currentFile.FullPathB, saveContentB, utf8);
                }
                else if (currentFile.IsFormattedComparison() ? !string.IsNullOrEmpty(_rawBodyB) : !string.IsNullOrEmpty(rtbB.Text))
                {
                    currentFile.FullPathB = CreateAndSave(txtPathB.Text, currentFile.RelativePathB, saveContentB);
                }

                string msg = _currentLang == "KO" ? "저장되었습니다." : _currentLang == "ZH" ? "已保存。" : _currentLang == "VI" ? "Đã lưu." : "File Saved.";
                MessageBox.Show(msg);

                // The status is worked out again from the written files, and the tab is repainted
                // so its tag updates.
                currentFile.AnalyzeStatus();
                tabFiles.SelectedTab.Refresh();
                lblFileStatus.Text = GetLocalizedStatusMsg();

                if (currentFile.IsFormattedComparison())
                    HighlightGridDifferences(dgvA, dgvB);
                else
                    HighlightDifferences();
            }
            catch (Exception ex) { MessageBox.Show("Error: " + ex.Message); }
        }

        /// <summary>
        /// Creates any missing folders, such as Data, before writing. It returns the new full path,
        /// which the caller stores so that later saves overwrite the same file.
        /// </summary>
        private string CreateAndSave(string root, string relPath, string content)
        {
            string full = Path.Combine(root, relPath);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(full, content, new UTF8Encoding(false));
            return full;
        }

        /// <summary>
        /// Copies a whole project folder next to itself under a new name and can switch that side
        /// to the copy.
        /// </summary>
        private void SaveProjectAs(bool isA)
        {
            string srcPath = isA ? txtPathA.Text : txtPathB.Text;
            if (string.IsNullOrEmpty(srcPath) || !Directory.Exists(srcPath))
            {
                string msg = _currentLang == "KO" ? "원본 폴더를 선택하세요." : _currentLang == "ZH" ? "请选择源文件夹。" : _currentLang == "VI" ? "Vui lòng chọn thư mục gốc." : "Please select the source folder.";
                MessageBox.Show(msg);
                return;
            }

            string prompt = _currentLang == "KO" ? "새 프로젝트 이름 입력" : _currentLang == "ZH" ? "输入新项目名称" : _currentLang == "VI" ? "Nhập tên dự án mới" : "Enter new project name";
            string textTitle = _currentLang == "KO" ? "새 프로젝트 이름 입력" : _currentLang == "ZH" ? "输入新项目名称" : _currentLang == "VI" ? "Nhập tên dự án mới" : "Enter new project name";

            string input = ShowInputDialog(textTitle, prompt);
            if (string.IsNullOrEmpty(input)) return;

            // Name rule: 1–16 ASCII letters, digits or '_', not starting with a digit. For
            // example, "Line_2" passes, while "2Line" and "Line-2" fail.
            if (input.Length > 16 || char.IsDigit(input[0]) || !Regex.IsMatch(input, @"^[a-zA-Z0-9_]+$"))
            {
                string msg = _currentLang == "KO" ? "이름 규칙 위반: 영문/숫자/_ 만 허용, 첫글자 숫자 금지, 16자 이내" :
                             _currentLang == "ZH" ? "无效名称：仅允许字母/数字/_，首字符不能为数字，最多16个字符。" :
                             _currentLang == "VI" ? "Tên không hợp lệ: Chỉ cho phép chữ cái/số/_, ký tự đầu không được là số, tối đa 16 ký tự." :
                             "Invalid name: Alphanumeric/_ only, No starting digit, max 16 chars.";
                MessageBox.Show(msg);
                return;
            }

            // The copy is made beside the source, under the same parent folder; an existing folder
            // of that name is refused.
            string newPath = Path.Combine(Directory.GetParent(srcPath).FullName, input);
            if (Directory.Exists(newPath))
            {
                string msg = _currentLang == "KO" ? "이미 존재하는 이름입니다." : _currentLang == "ZH" ? "文件夹已存在。" : _currentLang == "VI" ? "Thư mục đã tồn tại." : "Folder already exists.";
                MessageBox.Show(msg);
                return;
            }

            try
            {
                CopyDirectory(srcPath, newPath);
                // A .prj file in the copy's root is renamed to the new project name with .prj.
                foreach (var f in Directory.GetFiles(newPath, "*.prj"))
                {
                    File.Move(f, Path.Combine(newPath, input + ".prj"));
                }

                string question = _currentLang == "KO" ? $"'{input}' 프로젝트가 생성되었습니다.\n이 프로젝트로 변경하시겠습니까?" :
                                  _currentLang == "ZH" ? $"项目 '{input}' 已创建。\n是否切换到该项目？" :
                                  _currentLang == "VI" ? $"Dự án '{input}' đã được tạo.\nChuyển sang dự án này không?" :
                                  $"Project '{input}' created.\nSwitch to this project?";

                if (MessageBox.Show(question, "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    if (isA) txtPathA.Text = newPath;
                    else txtPathB.Text = newPath;

                    UpdateGroupTitles();

                    // The comparison reruns only when both path boxes hold text.
                    if (!string.IsNullOrEmpty(txtPathA.Text) && !string.IsNullOrEmpty(txtPathB.Text))
                    {
                        LoadAndCompareStructure(txtPathA.Text, txtPathB.Text);
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show("Error: " + ex.Message); }
        }

        /// <summary>
        /// Copies files and then subfolders depth-first into a newly created folder.
        /// </summary>
        private void CopyDirectory(string sourceDir, string destDir)
        {
            Directory.CreateDirectory(destDir);
            foreach (var file in Directory.GetFiles(sourceDir)) File.Copy(file, Path.Combine(destDir, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(sourceDir)) CopyDirectory(dir, Path.Combine(destDir, new DirectoryInfo(dir).Name));
        }

        /// <summary>
        /// Shows a small modal prompt. It returns the typed text on OK, or null on cancel or close;
        /// Enter and Esc act as the two buttons.
        /// </summary>
        private string ShowInputDialog(string title, string prompt)
        {
            string okText = "OK";
            string cancelText = "Cancel";
            if (_currentLang == "KO") { okText = "확인"; cancelText = "취소"; }
            else if (_currentLang == "ZH") { okText = "确定"; cancelText = "取消"; }
            else if (_currentLang == "VI") { okText = "OK"; cancelText = "Hủy"; }

            using Form promptForm = new Form()
            {
                Width = 350,
                Height = 180,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                Text = title,
                StartPosition = FormStartPosition.CenterParent,
                MinimizeBox = false,
                MaximizeBox = false,
                AutoScaleMode = AutoScaleMode.None
            };
            Label textLabel = new Label() { Left = 20, Top = 20, Text = prompt, AutoSize = true };
            TextBox textBox = new TextBox() { Left = 20, Top = 50, Width = 280 };
            Button confirmation = new Button() { Text = okText, Left = 120, Top = 90, Width = 80, DialogResult = DialogResult.OK };
            Button cancel = new Button() { Text = cancelText, Left = 210, Top = 90, Width = 80, DialogResult = DialogResult.Cancel };

            promptForm.Controls.Add(textLabel);
            promptForm.Controls.Add(textBox);
            promptForm.Controls.Add(confirmation);
            promptForm.Controls.Add(cancel);
            promptForm.AcceptButton = confirmation;
            promptForm.CancelButton = cancel;

            return promptForm.ShowDialog() == DialogResult.OK ? textBox.Text : null;
        }

        // ==============================================================
        // 🚀 보기 가공 전담 : PTS & JSON 정렬 & 공통 텍스트 박스 렌더러 헬퍼 메서드
        // ==============================================================

        public static bool IsFormattedFile(string relPath)
        {
            // A path counts as formatted when it ends in labels.jsn or .pts, ignoring case. For
            // example, "Data\IO_Labels.jsn" is formatted and "Data\Config.jsn" is not.
            if (string.IsNullOrEmpty(relPath)) return false;
            return relPath.EndsWith("labels.jsn", StringComparison.OrdinalIgnoreCase) ||
                   relPath.EndsWith(".pts", StringComparison.OrdinalIgnoreCase);
        }

        public static string GetFormattedBody(string body, string relPath)
        {
            // Labels JSON and .pts bodies are turned into text tables; every other body is
            // returned as it is.
            if (relPath.EndsWith("labels.jsn", StringComparison.OrdinalIgnoreCase)) return FormatLabelsJson(body);
            if (relPath.EndsWith(".pts", StringComparison.OrdinalIgnoreCase)) return FormatPtsPoints(body);
            return body;
        }

        public static string FormatLabelsJson(string jsonText)
        {
            // Renders the same four sections as text tables. A section without LabelsArray still
            // gets its title and a blank line, and unparsable JSON comes back unchanged.
            if (string.IsNullOrWhiteSpace(jsonText)) return "";
            try
            {
                var root = JsonNode.Parse(jsonText);
                if (root == null) return jsonText;

                var sb = new StringBuilder();
                var sections = new[] { "InputBitLabels", "InputWordLabels", "OutputBitLabels", "OutputWordLabels" };
                var titles = new[] { "Input bit", "Input Word", "Output bit", "Output Word" };

                for (int i = 0; i < sections.Length; i++)
                {
                    var section = root[sections[i]];
                    if (section != null)
                    {
                        sb.AppendLine($"■ {titles[i]}");
                        var list = section["LabelsArray"]?.AsArray();
                        if (list != null)
                        {
                            var rows = new List<string[]>();
                            int displayIdx = 1;
                            foreach (var item in list)
                            {
                                if (item != null)
                                {
                                    string origName = item["sOriginalName"]?.ToString() ?? "";
                                    string label = item["sLabel"]?.ToString() ?? "";
                                    string desc = item["sDescription"]?.ToString() ?? "";
                                    rows.Add(new[] { (displayIdx++).ToString(), origName, label, desc });
                                }
                            }
                            sb.Append(BuildTable(new[] { "No", "Addr", "Label", "Description" }, rows));
                        }
                        sb.AppendLine();
                    }
                }
                return sb.ToString();
            }
            catch
            {
                return jsonText;
            }
        }

        public static string FormatPtsPoints(string ptsText)
        {
            // Parses points the same way as PopulatePtsGrid, without row tags, into a text table.
            // When no line matches, the text comes back unchanged.
            if (string.IsNullOrWhiteSpace(ptsText)) return "";
            var rows = new List<string[]>();
            var lines = ptsText.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                var match = Regex.Match(line, @"^P\[(\d+)\]\s*=\s*(.*)", RegexOptions.IgnoreCase);
                if (!match.Success) continue;

                string pNo = match.Groups[1].Value;
                string contents = match.Groups[2].Value.Trim();
                if (contents.StartsWith("[") && contents.EndsWith("]"))
                    contents = contents.Substring(1, contents.Length - 2);

                string x = "", y = "", z = "", a = "", b = "", c = "", pName = "", pNote = "";

                if (contents.Contains(';'))
                {
                    var parts = contents.Split(';');
                    string coords = parts[0];
                    var coordVals = coords.Split(',').Select(v => v.Trim()).ToArray();
                    if (coordVals.Length >= 6)
                    {
                        x = coordVals[0]; y = coordVals[1]; z = coordVals[2];
                        a = coordVals[3]; b = coordVals[4]; c = coordVals[5];
                    }

                    foreach (string part in parts)
                    {
                        string p = part.Trim();
                        var nameMatch = Regex.Match(p, @"Name\s*=\s*""?([^""]*)""?", RegexOptions.IgnoreCase);
                        if (nameMatch.Success) pName = nameMatch.Groups[1].Value.Trim();
                        var noteMatch = Regex.Match(p, @"Notes\s*=\s*""?([^""]*)""?", RegexOptions.IgnoreCase);
                        if (noteMatch.Success) pNote = noteMatch.Groups[1].Value.Trim();
                    }
                }
                else
                {
                    var values = contents.Split(',').Select(v => v.Trim().Trim('"')).ToArray();
                    if (values.Length >= 7)
                    {
                        pName = values[0];
                        x = values[1]; y = values[2]; z = values[3];
                        a = values[4]; b = values[5]; c = values[6];
                        if (values.Length > 7) pNote = values[7];
                    }
                    else if (values.Length >= 6)
                    {
                        x = values[0]; y = values[1]; z = values[2];
                        a = values[3]; b = values[4]; c = values[5];
                    }
                }
                rows.Add(new[] { pNo, x, y, z, a, b, c, pName, pNote });
            }

            if (rows.Count <= 0) return ptsText;
            return BuildTable(new[] { "No", "X", "Y", "Z", "A", "B", "C", "Name", "Notes" }, rows);
        }

        /// <summary>
        /// Each column's width is the widest display width among its header and cells. Every cell
        /// is padded, given one space on each side and framed with box-drawing lines. For example,
        /// header "No" with cells "1" and "12" gives width 2 and a border segment of 4 dashes.
        /// </summary>
        private static string BuildTable(string[] headers, List<string[]> rows)
        {
            if (headers == null || rows == null || headers.Length == 0) return "";

            int colCount = headers.Length;
            int[] widths = new int[colCount];

            for (int i = 0; i < colCount; i++) widths[i] = GetDisplayWidth(headers[i]);
            foreach (var row in rows)
            {
                // A row shorter than the header leaves the missing cells blank, and extra cells
                // are ignored.
                for (int i = 0; i < colCount && i < row.Length; i++)
                {
                    if (row[i] != null) widths[i] = Math.Max(widths[i], GetDisplayWidth(row[i]));
                }
            }

            var sb = new StringBuilder();
            sb.AppendLine("┌" + string.Join("┬", widths.Select(w => new string('─', w + 2))) + "┐");
            sb.AppendLine("│" + string.Join("│", headers.Select((h, i) => " " + PadDisplay(h, widths[i]) + " ")) + "│");
            sb.AppendLine("├" + string.Join("┼", widths.Select(w => new string('─', w + 2))) + "┤");

            foreach (var row in rows)
            {
                sb.AppendLine("│" + string.Join("│", Enumerable.Range(0, colCount).Select(i =>
                    " " + PadDisplay(row.Length > i ? row[i] : "", widths[i]) + " ")) + "│");
            }
            sb.AppendLine("└" + string.Join("┴", widths.Select(w => new string('─', w + 2))) + "┘");

            return sb.ToString();
        }

        /// <summary>
        /// Counts any char above 127 as two columns and others as one. For example, "ab" is 2 wide,
        /// and a name of two CJK characters is 4.
        /// </summary>
        private static int GetDisplayWidth(string text)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            int width = 0;
            foreach (char ch in text) width += ch > 127 ? 2 : 1;
            return width;
        }

        private static string PadDisplay(string text, int width)
        {
            // Pads on the right to the width; text that is already wider is left unpadded.
            int current = GetDisplayWidth(text);
            return text + new string(' ', Math.Max(0, width - current));
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing the container also releases the tooltip attached to it.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the container that the tooltip is attached to, and turns off automatic scaling,
        /// so the fixed pixel positions used for the controls stay as given.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.None;
        }

        /// <summary>
        /// Sequential layout of two ints, matching the point that EM_GETSCROLLPOS and
        /// EM_SETSCROLLPOS read and write.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NativePoint
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// Two overloads of the same Win32 call: one passes plain values, the other passes a point
        /// by reference so the control can fill it or read it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, ref NativePoint lParam);

        [DllImport("user32.dll")]
        private static extern int GetScrollPos(IntPtr hWnd, int nBar);


        private const int WM_VSCROLL = 0x0115;
        /// <summary>
        /// Redraw switch used by BeginUpdate, EndUpdate and HighlightDifferences: 0 stops painting
        /// and 1 turns it back on.
        /// </summary>
        private const int WM_SETREDRAW = 0x000B;
        private const int WM_USER = 0x0400;
        /// <summary>
        /// Rich edit messages for reading and setting the scroll position, used by the scroll sync
        /// helpers.
        /// </summary>
        private const int EM_GETSCROLLPOS = WM_USER + 221;
        private const int EM_SETSCROLLPOS = WM_USER + 222;
    }
}
