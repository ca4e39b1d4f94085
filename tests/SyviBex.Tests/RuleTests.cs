/*
 * Checks the comparison and formatting rules directly on FilePair, SimpleDiff and MainForm's
 * static formatters, without showing a form. Status writes two temporary files, runs AnalyzeStatus
 * and deletes them; the relative name chooses the file kind, so the same texts can be equal as
 * .pts and different as .dat. Diff renders each SimpleDiff hunk as startA-deleted/startB+inserted.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace SyviBex.Tests
{
    /// <summary>The comparison and formatting rules the jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>Status of a pair as the compare scan builds it, or with blank side paths; the name gives the file kind.</summary>
        private static FileStatus Status(string name, string textA, string textB, bool sideNames = true)
        {
            // With sideNames false, the A and B paths are blank and only RelativePath is left to
            // give the file kind.
            var pair = new FilePair
            {
                RelativePath = name, RelativePathA = sideNames ? name : "", RelativePathB = sideNames ? name : "",
                FullPathA = Path.GetTempFileName(),
                FullPathB = Path.GetTempFileName()
            };
            File.WriteAllText(pair.FullPathA, textA);
            File.WriteAllText(pair.FullPathB, textB);
            pair.AnalyzeStatus();
            // The files are deleted before returning; the status was already stored on the pair.
            File.Delete(pair.FullPathA);
            File.Delete(pair.FullPathB);
            return pair.Status;
        }

        [Fact]
        public void AnalyzeStatus_SkipsHeaderAndTimeLines_IgnoresLineEndings_FormatsGridFiles()
        {
            Assert.Equal(FileStatus.Identical, Status("a.pro", "Name = a\nEndProgramInfo\nWait 1\n", "Name = b\nEndProgramInfo\nWait 1\n"));
            // Time lines are skipped whatever their case or spacing, and CRLF and LF compare
            // equal.
            Assert.Equal(FileStatus.Identical, Status("a.pro", "EndProgramInfo\nTime = 1\nWait 1\n", "EndProgramInfo\r\ntime=2\r\nWait 1\r\n"));
            Assert.Equal(FileStatus.Different, Status("a.pro", "EndProgramInfo\nWait 1\n", "EndProgramInfo\nWait 2\n"));

            string pointsA = "EndProgramInfo\nP[1]=1,2,3,4,5,6;0;L;Name=\"n\"\n";
            string pointsB = "EndProgramInfo\nP[1] = 1, 2, 3, 4, 5, 6;0;L; Name = \"n\"\n";
            // Point lines are compared after formatting, so spacing around "=" and "," does not
            // count.
            Assert.Equal(FileStatus.Identical, Status("a.pts", pointsA, pointsB));
            Assert.Equal(FileStatus.Identical, Status("a.pts", pointsA, pointsB, sideNames: false));
            // As .dat, the same texts are compared raw, and the spacing makes them Different.
            Assert.Equal(FileStatus.Different, Status("a.dat", pointsA, pointsB));

            string labelsA = "{\"InputBitLabels\":{\"LabelsArray\":[{\"sLabel\":\"a\",\"x\":1}]}}";
            string labelsB = "{\n  \"InputBitLabels\": { \"LabelsArray\": [ { \"sLabel\": \"a\" } ] }\n}";
            // For labels.jsn, layout does not count, and neither does the extra "x" property in A.
            Assert.Equal(FileStatus.Identical, Status("labels.jsn", labelsA, labelsB));
            // The same texts under another jsn name are not treated as labels, so they are
            // Different.
            Assert.Equal(FileStatus.Different, Status("other.jsn", labelsA, labelsB));
        }

        private static string Diff(string[] a, string[] b) =>
            string.Join(" ", SimpleDiff.Diff(a, b).Select(d => $"{d.StartA}-{d.DeletedA}/{d.StartB}+{d.InsertedB}"));

        [Fact]
        public void SimpleDiff_KeepsCommonHeadAndTail_IndexesInsertsAndDeletes()
        {
            // Inserting x after a gives one hunk: A at 1 deletes 0, and B at 1 inserts 1.
            Assert.Equal("1-0/1+1", Diff(new[] { "a", "b", "c" }, new[] { "a", "x", "b", "c" }));
            // b and c are removed: A at 1 deletes 2, and B inserts nothing.
            Assert.Equal("1-2/1+0", Diff(new[] { "a", "b", "c", "d" }, new[] { "a", "d" }));
            // Swapping b for x comes back as a deletion and a separate insertion, both at B 1; y
            // is inserted at A 3 and B 3, before z.
            Assert.Equal("1-1/1+0 2-0/1+1 3-0/3+1", Diff(new[] { "a", "b", "c", "z" }, new[] { "a", "x", "c", "y", "z" }));
            // Time lines always pair up, and surrounding blanks do not count.
            Assert.Equal("", Diff(new[] { "Time = 1", " a" }, new[] { "time=2", "a" }));
        }

        [Fact]
        public void FormatPtsPoints_ReadsBothPointForms_LeavesOtherText()
        {
            string table = MainForm.FormatPtsPoints("P[1] = [1, 2, 3, 4, 5, 6;0;L; Name = \"n\"; Notes = \"x\"]");
            string row = table.Split('\n')[3];
            // Row 3 of the table holds the point; after splitting on "│" and trimming, it gives
            // the number, six values, the name and the note.
            Assert.Equal("1 1 2 3 4 5 6 n x", string.Join(" ", row.Split('│').Select(c => c.Trim()).Where(c => c != "")));
            // The short form yields the same table as the long form.
            Assert.Equal(table, MainForm.FormatPtsPoints("P[1] = \"n\", 1, 2, 3, 4, 5, 6, x"));
            // Lines that are not points pass through unchanged.
            Assert.Equal("Call x\nWait 1", MainForm.FormatPtsPoints("Call x\nWait 1"));
        }

        [Fact]
        public void FormatLabelsJson_ReturnsInvalidJsonAsItWas()
        {
            Assert.Equal("{ not json", MainForm.FormatLabelsJson("{ not json"));
        }
    }
}
