/*
 * Checks that removing a subject header, with or without a description, puts the row counter back
 * and lets the next line take the freed row.
 */
using Xunit;

namespace Voicehandler.Tests
{
    public class ExportStateTests
    {
        [Fact]
        public void RemoveSubjectHeaderDeletesTheHeaderRowsSoTheNextLineTakesTheirPlace()
        {
            ExportState state = new ExportState();
            state.filter = new ExportFilter();
            state.currentSheet = state.excel.Workbook.Worksheets.Add("Sheet");
            state.AddHeader();

            state.AddSubjectHeader("WithDesc", "A description", "");
            state.RemoveSubjectHeader("WithDesc", "A description", "");
            // The counter is back at 2 and the cell the header wrote is empty again.
            Assert.Equal(2, state.row);
            Assert.Null(state.currentSheet.Cells[2, 1].Value);

            state.AddSubjectHeader("NoDesc", "", "");
            state.RemoveSubjectHeader("NoDesc", "", "");
            Assert.Equal(2, state.row);
            Assert.Null(state.currentSheet.Cells[2, 1].Value);

            state.AddLine(0, "Kevin", "", "Hello", "", "", "", "id", true, "Temp", "Written");
            Assert.Equal("Kevin", state.currentSheet.Cells[2, 1].Value);
            // The line written into the reused row must not carry a size 14 font.
            Assert.NotEqual(14, state.currentSheet.Cells[2, 1].Style.Font.Size);
        }
    }
}
