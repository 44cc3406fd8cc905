/*
 * Checks the pure helpers on fixed inputs against values worked out by hand: the median, the three
 * height classes, the histogram cells and the last filled row of one column.
 */
using OfficeOpenXml;
using System.Collections.Generic;
using Xunit;

namespace TreeLoc.Tests {
    /// <summary>
    /// The rules that the statistics and the histogram rest on
    /// </summary>
    public class CalculationsTests {
        [Fact]
        public void MedianTakesTheMiddleOrTheMeanOfTheTwoMiddles() {
            // Sorted, 1 3 7 9 20 has 7 in the middle, while 1 3 7 9 has no single middle, so 3 and
            // 7 are averaged to 5.
            Assert.Equal(7, Calculations.Median(new List<double> { 9, 1, 7, 3, 20 }));
            Assert.Equal(5, Calculations.Median(new List<double> { 9, 1, 7, 3 }));
        }

        [Fact]
        public void HeightCountPutsTenAndTwentyInTheLowerClass() {
            // A height of exactly 10 or 20 falls in the lower class, so the classes hold 3 and 10,
            // then 10.5 and 20, then 20.5.
            Assert.Equal(new[] { 2, 2, 1 }, Calculations.HeightCount(new List<double> { 3, 10, 10.5, 20, 20.5 }));
        }

        [Fact]
        public void HistogramCoversWideSpansWithAnExtraLastCell() {
            int[,] distribution = Calculations.Histogram(new List<double> { 3.7, 3, 127.2, 128 });
            Assert.Equal(43, distribution.GetLength(0)); // Step 3 from 3: 42 edges up to 126, one more for 128
            // Each row pairs an upper edge with a count: 3 lands in the cell with edge 3 and 3.7
            // in the one with edge 6.
            Assert.Equal(new[] { 3, 1 }, new[] { distribution[0, 0], distribution[0, 1] });
            Assert.Equal(new[] { 6, 1 }, new[] { distribution[1, 0], distribution[1, 1] });
            Assert.Equal(new[] { 129, 2 }, new[] { distribution[42, 0], distribution[42, 1] });
        }

        [Fact]
        public void HistogramOfEqualWholeHeightsHasOneCell() {
            Assert.Equal(new[,] { { 7, 2 } }, Calculations.Histogram(new List<double> { 7, 7 }));
        }

        [Fact]
        public void GetLastRowReadsTheLastRowOfTheGivenColumn() {
            using (ExcelPackage xPackage = new ExcelPackage()) {
                ExcelWorksheet sheet = xPackage.Workbook.Worksheets.Add("Trees");
                sheet.Cells[1, 1, 12, 1].Value = 1;
                sheet.Cells[1, 2, 20, 2].Value = 1;
                // Column 2 reaches row 20, so the result of 12 shows that only the given column is
                // read.
                Assert.Equal(12, ExcelActions.GetLastRow(sheet, 1));
            }
        }
    }
}
