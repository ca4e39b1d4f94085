/*
 * Builds the data behind a two-sided file comparison and decides whether each pair matches.
 * FilePair.AnalyzeStatus reads both files and normalises them through PreprocessForCompare: it
 * drops the header up to a marker line, drops Time= lines and trims each line. When
 * IsFormattedComparison allows it, the text then goes through MainForm.GetFormattedBody, and
 * Status is set from string equality. SimpleDiff normalises lines, strips the common top and
 * bottom, and runs an LCS table on the rest, giving one-line insert/delete Items in file order.
 * ProjectFileChoice and ManualComparisonRequestedEventArgs carry two picked files for a manual
 * comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;



namespace SyviBex
{
    public class FilePair
    {
        /// <summary>
        /// Shared path used whenever the side-specific path below is blank.
        /// </summary>
        public string RelativePath { get; set; } = "";
        public string RelativePathA { get; set; } = "";
        public string RelativePathB { get; set; } = "";
        public string FullPathA { get; set; }
        public string FullPathB { get; set; }
        public bool IsManualComparison { get; set; } = false;
        public FileStatus Status { get; set; }

        /// <summary>
        /// Falls back to RelativePath when the chosen side's path is null, empty or whitespace;
        /// e.g. RelativePathA "" and RelativePath "x.pro" gives "x.pro".
        /// </summary>
        public string GetRelativePath(bool isA)
        {
            var specificPath = isA ? RelativePathA : RelativePathB;
            return string.IsNullOrWhiteSpace(specificPath) ? RelativePath : specificPath;
        }

        public string GetDisplayName()
        {
            if (!IsManualComparison) return RelativePath;
            return $"A: {GetRelativePath(true)} ↔ B: {GetRelativePath(false)}";
        }

        /// <summary>
        /// True when A exists and is formatted and B is missing or also formatted, or when B is
        /// formatted and A is missing. A formatted and B existing but unformatted gives false, so
        /// mixed pairs are compared as plain text. Both missing gives false.
        /// </summary>
        public bool IsFormattedComparison()
        {
            bool existA = System.IO.File.Exists(FullPathA);
            bool existB = System.IO.File.Exists(FullPathB);

            bool a_is_fmt = existA && MainForm.IsFormattedFile(GetRelativePath(true));
            bool b_is_fmt = existB && MainForm.IsFormattedFile(GetRelativePath(false));

            return (a_is_fmt && (!existB || b_is_fmt)) || (b_is_fmt && !existA);
        }

        /// <summary>
        /// When neither file exists, Status is left with whatever value it already had.
        /// </summary>
        public void AnalyzeStatus()
        {
            bool existA = System.IO.File.Exists(FullPathA);
            bool existB = System.IO.File.Exists(FullPathB);

            if (existA && existB)
            {
                var textA = System.IO.File.ReadAllText(FullPathA, System.Text.Encoding.Default);
                var textB = System.IO.File.ReadAllText(FullPathB, System.Text.Encoding.Default);

                // 포맷(Looks) 파일 연동 비교 지원 시 로직 분리
                bool useFormattedComparison = IsFormattedComparison();

                var cleanA = PreprocessForCompare(textA, GetRelativePath(true), useFormattedComparison);
                var cleanB = PreprocessForCompare(textB, GetRelativePath(false), useFormattedComparison);
                // Equality is checked on the normalised text, so files that differ only in Time
                // lines, indentation or line endings count as Identical.
                Status = (cleanA == cleanB) ? FileStatus.Identical : FileStatus.Different;
            }
            else if (existA)
            {
                Status = FileStatus.OnlyInA;
            }
            else if (existB)
            {
                Status = FileStatus.OnlyInB;
            }
        }

        private string PreprocessForCompare(string input, string relPath, bool useFormattedComparison)
        {
            if (string.IsNullOrEmpty(input)) return "";

            string ext = System.IO.Path.GetExtension(relPath).ToLower();
            // ToLower makes the extension match case-insensitive, so ".PRO" also selects
            // "EndProgramInfo". Any other extension gets no header marker and keeps the whole
            // text.
            string headerMarker = (ext == ".pro" || ext == ".pts") ? "EndProgramInfo" :
                                (ext == ".dat") ? "EndFileInfo" : "";

            string bodyOnly = input;
            if (!string.IsNullOrEmpty(headerMarker))
            {
                int markerIdx = input.IndexOf(headerMarker);
                if (markerIdx != -1)
                {
                    // Cuts off everything through the newline after the first occurrence of the
                    // marker. If the marker is absent, or nothing follows it on a later line, the
                    // full input is kept.
                    int nlIdx = input.IndexOf('\n', markerIdx);
                    if (nlIdx != -1)
                    {
                        bodyOnly = input.Substring(nlIdx + 1);
                    }
                }
            }

            // Splits on CRLF, CR or LF and removes lines that start with optional whitespace,
            // "Time", optional whitespace and "=", ignoring case. Blank lines stay as empty
            // entries.
            var lines = bodyOnly.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)
                    .Where(line => !System.Text.RegularExpressions.Regex.IsMatch(line, @"^\s*Time\s*=", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    .Select(line => line.Trim());

            // Rejoining with "\n" makes line-ending style irrelevant to the comparison.
            string basicComparisonString = string.Join("\n", lines);

            if (useFormattedComparison)
            {
                // 쌍을 이루는(매칭되는) 형식일 때만 파일 영역을 MainForm에 정의된 기본 표준 템플릿 포맷으로 만든다
                return MainForm.GetFormattedBody(basicComparisonString, relPath);
            }
            else
            {
                // 매칭 안 되는 형식이거나 일반 텍스트일 때는 불필요한 Body 파싱 없이 일반 텍스트 비교 수행
                return basicComparisonString;
            }
        }

        public override string ToString()
        {
            return GetDisplayName();
        }
    }

    public class SimpleDiff
    {
        /// <summary>
        /// Indices are zero-based positions in the arrays passed to Diff. DeletedA and InsertedB
        /// are line counts starting at StartA and StartB.
        /// </summary>
        public struct Item
        {
            public int StartA;     // File A의 시작 줄 인덱스
            public int StartB;     // File B의 시작 줄 인덱스
            public int DeletedA;   // A에서 삭제된 줄 수
            public int InsertedB;  // B에서 추가된 줄 수
        }

        /// <summary>
        /// 약식 LCS 공통 인터페이스 함수
        /// </summary>
        public static Item[] Diff(string[] DataA, string[] DataB)
        {
            // Unlike PreprocessForCompare, Time lines are replaced with one token rather than
            // removed. They still match each other, and the item indices stay aligned with the
            // caller's arrays.
            string[] a = DataA.Select(CleanLine).ToArray();
            string[] b = DataB.Select(CleanLine).ToArray();

            return DiffInt(a, b);
        }

        private static string CleanLine(string line)
        {
            if (System.Text.RegularExpressions.Regex.IsMatch(line, @"^\s*Time\s*=", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                return "IGNORE_TIME";
            }
            return line.Trim();
        }

        /// <summary>
        /// Example: A = [x,y,z] and B = [x,q,z]. The prefix scan stops at 1 and the suffix scan
        /// shrinks both lengths to 2. That leaves one line per side, which goes to CreateDiffs.
        /// </summary>
        private static Item[] DiffInt(string[] DataA, string[] DataB)
        {
            int StartA = 0, StartB = 0;
            int A, B;

            int i = 0, j = 0;
            int Lena = DataA.Length;
            int Lenb = DataB.Length;

            // 1. 상단 공통 부분 스캔
            while (i < Lena && j < Lenb && DataA[i] == DataB[j])
            {
                i++; j++;
            }
            StartA = i;
            StartB = j;

            // 2. 하단 공통 부분 스캔
            while (Lena > StartA && Lenb > StartB && DataA[Lena - 1] == DataB[Lenb - 1])
            {
                Lena--; Lenb--;
            }

            A = Lena - StartA;
            B = Lenb - StartB;

            // 3. 중간 달라진 부분만 정밀 분석(CreateDiffs)
            if (A > 0 && B > 0)
            {
                return CreateDiffs(DataA, DataB, StartA, Lena, StartB, Lenb);
            }
            else if (A > 0)
            {
                // Only A has leftover lines, so they become one block deletion rather than
                // per-line items.
                return new Item[] {
                    new Item { StartA = StartA, StartB = StartB, DeletedA = A, InsertedB = 0 }
                };
            }
            else if (B > 0)
            {
                return new Item[] {
                    new Item { StartA = StartA, StartB = StartB, DeletedA = 0, InsertedB = B }
                };
            }
            else
            {
                // Empty result means the normalised arrays are equal.
                return new Item[] { };
            }
        }

        /// <summary>
        /// 변경된 영역에 대해서만 LCS 최적 병합 알고리즘 수행
        /// </summary>
        private static Item[] CreateDiffs(string[] A, string[] B, int startA, int endA, int startB, int endB)
        {
            int n = endA - startA;
            int m = endB - startB;

            // LCS 길이를 저장할 2D 배열
            int[,] c = new int[n + 1, m + 1];

            // 1. LCS 길이 계산
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < m; j++)
                {
                    if (A[startA + i] == B[startB + j])
                    {
                        c[i + 1, j + 1] = c[i, j] + 1;
                    }
                    else
                    {
                        c[i + 1, j + 1] = Math.Max(c[i + 1, j], c[i, j + 1]);
                    }
                }
            }

            // 2. 최적의 Diff 단위 역추적 및 조각(Item) 생성
            var diffs = new List<Item>();
            int x = n;
            int y = m;

            // Walks back from the end of the region. Every branch decrements x or y, so the loop
            // ends. Each emitted Item covers exactly one line, and adjacent changes are not
            // merged.
            while (x > 0 || y > 0)
            {
                if (x > 0 && y > 0 && A[startA + x - 1] == B[startB + y - 1])
                {
                    // 공통 줄
                    x--;
                    y--;
                }
                else if (y > 0 && (x == 0 || c[x, y - 1] >= c[x - 1, y]))
                {
                    // B(y축)에서 가져옴 -> 추가(Insert)된 항목
                    diffs.Add(new Item
                    {
                        StartA = startA + x,
                        StartB = startB + y - 1,
                        DeletedA = 0,
                        InsertedB = 1
                    });
                    y--;
                }
                else if (x > 0 && (y == 0 || c[x, y - 1] < c[x - 1, y]))
                {
                    // A(x축)에서 가져옴 -> 삭제(Delete)된 항목
                    diffs.Add(new Item
                    {
                        StartA = startA + x - 1,
                        StartB = startB + y,
                        DeletedA = 1,
                        InsertedB = 0
                    });
                    x--;
                }
            }

            // 리스트를 파일 순서대로 정렬하여 반환
            diffs.Reverse();
            return diffs.ToArray();
        }
    }

    /// <summary>
    /// One selectable file, with Side recording which project it came from. ToString returns the
    /// relative path so list controls display it directly.
    /// </summary>
    public sealed class ProjectFileChoice
    {
        public string RelativePath { get; set; } = string.Empty;
        public string FullPath { get; set; } = string.Empty;
        public ProjectSide Side { get; set; }

        public override string ToString() => RelativePath;
    }

    /// <summary>
    /// Carries the two files picked for a manual comparison; both are set once in the constructor.
    /// </summary>
    public sealed class ManualComparisonRequestedEventArgs : EventArgs
    {
        public ManualComparisonRequestedEventArgs(ProjectFileChoice fileA, ProjectFileChoice fileB)
        {
            FileA = fileA;
            FileB = fileB;
        }

        public ProjectFileChoice FileA { get; }
        public ProjectFileChoice FileB { get; }
    }
}
