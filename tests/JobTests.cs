/*
 * Runs the program end to end on small surveys, then opens the workbooks it writes and checks
 * them. Run puts each survey into the program's folder and calls Main in-process with the input
 * and output names while the working directory points elsewhere. NewWorkbook deletes any earlier
 * workbook first, so each run creates a new one, and the caller opens the result. One test runs
 * the job twice on the same names to check that a second survey continues the workbook. The
 * missing-survey test starts TreeLoc.dll in a separate dotnet process so that its console output
 * can be read.
 */
using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TreeLoc.Tests {
    /// <summary>
    /// The program's jobs, run through its own Main with the survey beside TreeLoc.dll
    /// </summary>
    public class JobTests {
        /// <summary>
        /// Folder of the loaded TreeLoc assembly; every survey and workbook is written to and
        /// looked up here.
        /// </summary>
        static readonly string programDir = Path.GetDirectoryName(typeof(Calculations).Assembly.Location);

        /// <summary>
        /// Writes the survey beside the program and runs Main from another working directory
        /// </summary>
        static void Run(string input, string output, string survey) {
            File.WriteAllText(Path.Combine(programDir, input), survey);
            Directory.SetCurrentDirectory(Path.GetTempPath()); // Names must resolve against the program's folder
            // Main receives the input and output names as its two arguments and runs on the test's
            // own thread.
            typeof(Calculations).Assembly.EntryPoint.Invoke(null, new object[] { new[] { input, output } });
        }

        /// <summary>
        /// Runs a survey, by default of four trees with one negative height, into a new workbook
        /// </summary>
        static ExcelPackage NewWorkbook(string name, string survey = "100.5 200.25 50 12.5\n101 201 60 -1\n102 202 70 25\n103 203 40 8\n") {
            // Without this delete, a workbook left by an earlier run would be continued instead of
            // created.
            File.Delete(Path.Combine(programDir, name + ".xlsx"));
            Run(name + ".txt", name + ".xlsx", survey);
            // The caller owns the returned package and must dispose it.
            return new ExcelPackage(new FileInfo(Path.Combine(programDir, name + ".xlsx")));
        }

        [Fact]
        public void NewWorkbookHoldsHeaderAndTreesAndDeletesTheSurvey() {
            using (ExcelPackage xPackage = NewWorkbook("job1")) {
                ExcelWorksheet sheet = xPackage.Workbook.Worksheets["Trees"];
                Assert.Equal("Tree number", sheet.Cells[1, 1].Value);
                Assert.Equal("Tree height", sheet.Cells[1, 5].Value);
                Assert.True(sheet.Cells[1, 1, 1, 5].Style.Font.Bold);
                // The fourth column is the third survey value less the height: 50 - 12.5 = 37.5.
                Assert.Equal(new object[,] { { 1.0, 100.5, 200.25, 37.5, 12.5 } }, sheet.Cells[2, 1, 2, 5].Value);
                Assert.Equal(new object[,] { { 2.0, 102.0, 202.0, 45.0, 25.0 } }, sheet.Cells[3, 1, 3, 5].Value);
                // Tree numbers follow the written rows, so the skipped line uses no number and the
                // survey's fourth line becomes tree 3.
                Assert.Equal(3.0, sheet.Cells[4, 1].Value); // The negative height was skipped
                Assert.Null(sheet.Cells[5, 1].Value);
                Assert.Equal("#,##0.000", sheet.Cells[4, 5].Style.Numberformat.Format);
            }
            // The survey file is gone once the job has read it.
            Assert.False(File.Exists(Path.Combine(programDir, "job1.txt")));
        }

        [Fact]
        public void StatisticsDescribeTheTrees() {
            using (ExcelPackage xPackage = NewWorkbook("job2")) {
                ExcelWorksheet sheet = xPackage.Workbook.Worksheets["Trees"];
                Assert.Equal("Number of trees", sheet.Cells[2, 7].Value);
                Assert.Equal(3.0, sheet.Cells[2, 8].Value);
                // The heights 12.5, 25 and 8 sum to 45.5, and sorted as 8, 12.5, 25 they give the
                // median 12.5 in H4.
                Assert.Equal(45.5 / 3, sheet.Cells[3, 8].Value);
                Assert.Equal(12.5, sheet.Cells[4, 8].Value);
                // There is one height in each class: 8 up to 10, 12.5 up to 20, and 25 above.
                Assert.Equal(new object[,] { { 1.0 }, { 1.0 }, { 1.0 } }, sheet.Cells[5, 8, 7, 8].Value);
            }
            using (ExcelPackage xPackage = NewWorkbook("job2none", "101 201 60 -1\n")) { // No tree with a height
                Assert.Equal(0.0, xPackage.Workbook.Worksheets["Trees"].Cells[2, 8].Value);
                Assert.Equal(0.0, xPackage.Workbook.Worksheets["Trees"].Cells[4, 8].Value);
                // With no heights, the count and median are written as 0 and the histogram starts
                // with a zero row.
                Assert.Equal(new object[,] { { 0.0, 0.0 } }, xPackage.Workbook.Worksheets["Histogram"].Cells[1, 1, 1, 2].Value);
            }
        }

        [Fact]
        public void HistogramSheetAndChartAreWritten() {
            using (ExcelPackage xPackage = NewWorkbook("job3")) {
                ExcelWorksheet histogram = xPackage.Workbook.Worksheets["Histogram"];
                // Cells start at the lowest height, 8, and step by 1 up to 25, giving eighteen
                // rows; 12.5 is counted in row 6, whose edge is 13.
                Assert.Equal(new object[,] { { 8.0, 1.0 }, { 9.0, 0.0 } }, histogram.Cells[1, 1, 2, 2].Value);
                Assert.Equal(new object[,] { { 13.0, 1.0 } }, histogram.Cells[6, 1, 6, 2].Value);
                Assert.Equal(new object[,] { { 25.0, 1.0 } }, histogram.Cells[18, 1, 18, 2].Value);
                Assert.Null(histogram.Cells[19, 1].Value);
                AssertOneChart(xPackage);
            }
        }

        /// <summary>
        /// Asserts that "Trees" holds the one clustered column chart "heights"
        /// </summary>
        static void AssertOneChart(ExcelPackage xPackage) {
            ExcelWorksheet sheet = xPackage.Workbook.Worksheets["Trees"];
            Assert.Equal(1, sheet.Drawings.Count);
            Assert.Equal(eChartType.ColumnClustered, ((ExcelChart)sheet.Drawings["heights"]).ChartType);
        }

        [Fact]
        public void FurtherSurveyContinuesTheWorkbook() {
            // The first run creates job4.xlsx and deletes job4.txt, so the second Run writes a new
            // survey and meets the existing workbook.
            NewWorkbook("job4").Dispose();
            Run("job4.txt", "job4.xlsx", "104 204 80 30.5\n105 205 90 5\n");
            using (ExcelPackage xPackage = new ExcelPackage(new FileInfo(Path.Combine(programDir, "job4.xlsx")))) {
                ExcelWorksheet sheet = xPackage.Workbook.Worksheets["Trees"];
                // The new trees go below the three earlier rows and are numbered on from 4; 80 -
                // 30.5 = 49.5.
                Assert.Equal(new object[,] { { 4.0, 104.0, 204.0, 49.5, 30.5 } }, sheet.Cells[5, 1, 5, 5].Value);
                Assert.Equal(5.0, sheet.Cells[6, 1].Value);
                // The statistics cover all five heights: 81 / 5 = 16.2, the median of 5, 8, 12.5,
                // 25, 30.5 is 12.5, and the classes hold 5 and 8, then 12.5, then 25 and 30.5.
                Assert.Equal(new object[,] { { 5.0 }, { 16.2 }, { 12.5 }, { 2.0 }, { 1.0 }, { 2.0 } }, sheet.Cells[2, 8, 7, 8].Value);
                // The second run adds no sheet, and AssertOneChart below checks that it adds no
                // second chart.
                Assert.Equal(2, xPackage.Workbook.Worksheets.Count);
                // Counting from the new lowest height, 5, in steps of 1, row 27 has the edge 31,
                // which is the cell that takes 30.5.
                Assert.Equal(31.0, xPackage.Workbook.Worksheets["Histogram"].Cells[27, 1].Value);
                AssertOneChart(xPackage);
            }
        }

        [Fact]
        public void MissingSurveyIsReportedAndNoWorkbookIsMade() {
            File.Delete(Path.Combine(programDir, "out.xlsx"));
            // Runs the built program in its own dotnet process so its console text can be
            // captured, again from a working directory outside the program's folder.
            ProcessStartInfo start = new ProcessStartInfo("dotnet") {
                WorkingDirectory = Path.GetTempPath(),
                RedirectStandardInput = true, // No console: ReadKey throws after the message
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.ArgumentList.Add(Path.Combine(programDir, "TreeLoc.dll"));
            start.ArgumentList.Add("missing.txt");
            start.ArgumentList.Add("out.xlsx");
            using (Process process = Process.Start(start)) {
                // Reading all output before WaitForExit keeps a full output pipe from blocking the
                // child process.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // The message gives the full path in the program's folder, so the input name was
                // resolved there and not in the working directory.
                Assert.Contains("File " + Path.Combine(programDir, "missing.txt") + " doesn't exist", output);
                Assert.Contains("Press any key to exit", output);
            }
            Assert.False(File.Exists(Path.Combine(programDir, "out.xlsx")));
        }
    }
}
