using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SyviBex.Tests
{
    public class JobTests
    {
        private const string Head = "Name = x\r\nTime = 1\r\nEndProgramInfo\r\n";

        /// <summary>Two projects: Same, Different, only-A and only-B pairs over root and Data files.</summary>
        private static Harness TwoProjects()
        {
            var h = new Harness();
            h.Write("A/same.pro", Head + "Wait 1\r\n");
            h.Write("B/same.pro", "Name = x\nTime = 2\nEndProgramInfo\nWait 1\n");
            h.Write("A/main.pro", Head + "Movj P[1]\r\nWait 1\r\n");
            h.Write("B/main.pro", Head + "Movj P[1]\r\nWait 2\r\n");
            h.Write("A/onlya.pro", Head);
            h.Write("B/onlyb.pro", Head);
            h.Write("A/Data/p.pts", Head + "P[1] = 1.0, 2, 3, 4, 5, 6;0;L; Name = \"n\"; Notes = \"\"\r\n");
            h.Write("B/Data/p.pts", Head + "P[1] = 1.0000001, 2, 3, 4, 5, 7;0;L; Name = \"n\"; Notes = \"\"\r\n");
            h.Write("A/Data/c.dat", "h\nEndFileInfo\nv=1\n");
            h.Write("B/Data/c.dat", "h\nEndFileInfo\nv=1\n");
            h.SetPaths("A", "B");
            h.Get<Button>("btnCompare").PerformClick();
            return h;
        }

        private static string Statuses(Harness h, string list) =>
            string.Join(" ", h.Get<ListBox>(list).Items.Cast<FilePair>().Select(p => p.RelativePath + ":" + p.Status));

        [Fact]
        public void Compare_ListsPairsWithStatusesInTheirTabs()
        {
            using var h = TwoProjects();
            Assert.Equal("main.pro:Different onlya.pro:OnlyInA onlyb.pro:OnlyInB same.pro:Identical", Statuses(h, "lstPro"));
            Assert.Equal("Data\\p.pts:Different", Statuses(h, "lstPts"));
            Assert.Equal("Data\\c.dat:Identical", Statuses(h, "lstEtc"));
            // The tab strip sits under the Direct compare button, not beneath it.
            Assert.True(h.Get<TabControl>("tabFiles").Top >= h.Get<Button>("btnManualCompare").Bottom);

            h.SetPaths(null, null);
            Assert.Equal("두 프로젝트를 모두 선택하세요.", Harness.Modal(() => h.Get<Button>("btnCompare").PerformClick()));
        }

        [Fact]
        public void TypingInATextPane_MarksAgainAndKeepsTheCaret()
        {
            using var h = TwoProjects();
            h.Open("lstPro", "main.pro");
            var rtbB = h.Get<RichTextBox>("rtbB");
            rtbB.Select(rtbB.TextLength, 0);
            rtbB.SelectedText = "\nWait 2";

            int caret = rtbB.TextLength;
            Assert.Equal(caret, rtbB.SelectionStart);
            rtbB.Select(caret - 6, 4);
            Assert.Equal(Color.FromArgb(30, 100, 200).ToArgb(), rtbB.SelectionColor.ToArgb());
        }
    }
}
