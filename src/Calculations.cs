using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;
using OfficeOpenXml.Style;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;


namespace TreeLoc {
    /// <summary>
    /// Class that makes all the calculations
    /// </summary>
    public class Calculations {

        /// <summary>
        /// Method that calculates the average height
        /// </summary>
        /// <param name="heights">Tree heights list</param>
        /// <returns>Average</returns>
        public static double Average(List<double> heights) {
            double average = 0;

            for (int i = 0; i < heights.Count; i++) {
                average += heights[i];
            }

            // An empty list gives 0 / 0, which is NaN for doubles rather than an exception.
            average = average / heights.Count;

            return average;
        }

        /// <summary>
        /// Method that calculates the median
        /// </summary>
        /// <param name="heights">Tree heights list</param>
        /// <returns>Median</returns>
        public static double Median(List<double> heights) {
            double median = 0;
            heights.Sort();

            // Heights are sorted in place, so the caller's list order changes. An empty list takes
            // neither branch and gives 0.
            if (heights.Count % 2 != 0) { // Odd amount of values             
                // Zero-based middle index; for 5 values (5 + 1) / 2 - 1 = 2.
                median = heights[(heights.Count + 1) / 2 - 1];
            }
            else if (heights.Count > 0) { // Even amount of values
                // Lower of the two middle values; for 4 values i = 1 and the median is the mean of
                // elements 1 and 2.
                int i = (heights.Count / 2) - 1;
                median = (heights[i] + heights[i + 1]) / 2;
            }

            return median;
        }

        /// <summary>
        /// Method that calculates the number of trees 
        /// with height under, between or over the given
        /// height ranges
        /// </summary>
        /// <param name="heights">Tree heights list</param>
        /// <returns>Array with three numbers</returns>
        public static int[] HeightCount(List<double> heights) {
            int[] count = new int[3];

            for (int i = 0; i < heights.Count; i++) {
                // Exactly 10 counts in the first class and exactly 20 in the second, since the
                // boundaries are inclusive on the upper side.
                if (heights[i] <= 10) {
                    count[0]++;
                }

                if (heights[i] > 10 && heights[i] <= 20) {
                    count[1]++;
                }

                if (heights[i] > 20) {
                    count[2]++;
                }
            }

            return count;
        }

        /// <summary>
        /// Method that calculates the distribution by height ranges
        /// </summary>
        /// <param name="heights">Tree heights list</param>
        /// <returns>Distribution</returns>
        public static int[,] Histogram(List<double> heights) {
            // Bins have integer edges: min is truncated down and max rounded up so every height
            // falls inside. An empty list counts as a single 0, giving one empty cell at edge 0.
            int min = (int)Math.Truncate(heights.DefaultIfEmpty().Min()); // Truncates the min height
            int max = (int)Math.Ceiling(heights.DefaultIfEmpty().Max()); // Ceiling applied to the max height
            // Width is chosen so there are at most about 50 bins. Example: min 3, max 128 gives
            // 125 / 50 = 2.5, ceiling 3.
            int step = (int)Math.Ceiling((max - min) / 50.0); // Range width
            // When every height truncates and ceils to the same integer the span is 0, and a zero
            // step would divide by zero below.
            if (step == 0) {
                step = 1;
            }
            // One cell per step plus one for the min edge itself. Example: span 125 and step 3
            // give 41 + 1 = 42.
            int cells = ((max - min) / step) + 1; // Number of cells
            // A span that is not a multiple of step leaves heights above the last edge, so one
            // more cell is added. With span 125 and step 3 this makes 43 cells, the last edge 129
            // >= 128.
            if ((max - min) % step != 0) {
                cells++;
            }

            int[,] distribution = new int[cells, 2];

            // Setting the first column in the range table
            for (int i = 0; i < cells; i++) {
                // Column 0 holds each bin's upper edge, so a bin counts heights in (previous edge,
                // this edge]; the first bin holds only heights equal to min.
                distribution[i, 0] = min + (step * i);
            }

            // Calculating the distribution
            for (int i = 0; i < heights.Count; i++) {
                for (int j = 0; j < cells; j++) {
                    // The first edge not below the height wins, and break keeps each height in
                    // exactly one bin. The ceiling on max ensures some edge always matches.
                    if (heights[i] <= distribution[j, 0]) {
                        distribution[j, 1]++;
                        break;
                    }
                }
            }

            return distribution;
        }
    }

    /// <summary>
    /// Class that makes all the operations in the Excel file
    /// </summary>
    public class ExcelActions {

        /// <summary>
        /// Method that creates the sheet with the file structure
        /// </summary>
        /// <param name="xlsxFile">Excel file</param>
        /// <param name="sheetName">Sheet name</param>
        public static void CreateSheet(FileInfo xlsxFile, string sheetName) {
            using (ExcelPackage xPackage = new ExcelPackage(xlsxFile)) {
                ExcelWorksheet xSheet = xPackage.Workbook.Worksheets.Add(sheetName);

                // Setting value to the Table's headers
                xSheet.Cells[1, 1].Value = "Tree number";
                xSheet.Cells[1, 2].Value = "Easting";
                xSheet.Cells[1, 3].Value = "Northing";
                xSheet.Cells[1, 4].Value = "Elevation";
                xSheet.Cells[1, 5].Value = "Tree height";

                // Changing format of the Table's header
                xSheet.Cells[1, 1, 1, 5].Style.Font.Bold = true;
                xSheet.Cells[1, 1, 1, 5].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                xSheet.Cells[1, 1, 1, 5].Style.VerticalAlignment = ExcelVerticalAlignment.Center;

                // Setting the width
                xSheet.Column(1).Width = 15;
                xSheet.Column(2).Width = 15;
                xSheet.Column(3).Width = 15;
                xSheet.Column(4).Width = 15;
                xSheet.Column(5).Width = 15;

                xPackage.Save();
            }
        }

        /// <summary>
        /// Method that creates a new row in the Excel file
        /// </summary>
        /// <param name="sheet">Excel file's sheet</param>
        /// <param name="x">Easting</param>
        /// <param name="y">Northing</param>
        /// <param name="z">Elevation</param>
        /// <param name="h">Tree height</param>
        /// <param name="currentRow">Row of insertion</param>
        public static void CreateRecord(ExcelWorksheet sheet, double x, double y, double z, double h, int currentRow) {

            // Setting the Table's values
            sheet.Cells[currentRow, 1].Value = currentRow - 1;
            sheet.Cells[currentRow, 2].Value = x;
            sheet.Cells[currentRow, 3].Value = y;
            // Column 4 stores the input elevation minus the tree height, not the raw elevation
            // value.
            sheet.Cells[currentRow, 4].Value = z - h;
            sheet.Cells[currentRow, 5].Value = h;

            // Changing the Table's values' format
            sheet.Cells[currentRow, 2, currentRow, 5].Style.Numberformat.Format = "#,##0.000";
        }

        /// <summary>
        /// Method that calculates tree heights statistics:
        /// - Number of trees
        /// - Average 
        /// - Median
        /// - Number of trees under 10 meters
        /// - Number of trees between 10 and 20 meters
        /// - Number of trees over 20 meters
        /// </summary>
        /// <param name="sheet">Excel file's sheet</param>
        public static void CalculateStatistics(ExcelWorksheet sheet) {
            // Data rows run from 2 to lastRow with no gaps, so the tree count is lastRow - 1.
            int lastRow = GetLastRow(sheet, 1); // Gets the last row with values in the Excel file

            // Setting the statistical cells' values
            sheet.Cells[2, 7].Value = "Number of trees";
            sheet.Cells[3, 7].Value = "Average height";
            sheet.Cells[4, 7].Value = "Median height";
            sheet.Cells[5, 7].Value = "H < 10";
            sheet.Cells[6, 7].Value = "10 < H < 20";
            sheet.Cells[7, 7].Value = "20 < H";

            // Setting the width
            sheet.Column(7).Width = 15;
            sheet.Column(8).Width = 15;

            // Changing the statistical cells' format
            sheet.Cells[2, 7, 7, 7].Style.Font.Bold = true;
            sheet.Cells[2, 7, 7, 7].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            sheet.Cells[2, 7, 7, 7].Style.VerticalAlignment = ExcelVerticalAlignment.Center;

            // Calculating the number of trees
            sheet.Cells[2, 8].Value = lastRow - 1;

            // Creates a list with the heights being received
            // from the sheet to make the calculations
            List<double> heights = new List<double>();

            for (int i = 2; i <= lastRow; i++) {
                // The cast requires every column 5 value to be a boxed double, as CreateRecord
                // writes it; a header-only sheet leaves the list empty.
                heights.Add((double)sheet.Cells[i, 5].Value);
            }

            // Calculating and setting the average
            sheet.Cells[3, 8].Value = Calculations.Average(heights);

            // Calculating and setting the median
            sheet.Cells[4, 8].Value = Calculations.Median(heights);

            int[] hCount = Calculations.HeightCount(heights); // Calculates the number of trees under, between and over the established height range

            // Setting hCount's values
            sheet.Cells[5, 8].Value = hCount[0];
            sheet.Cells[6, 8].Value = hCount[1];
            sheet.Cells[7, 8].Value = hCount[2];

            // Changing the average and median cells' format
            sheet.Cells[3, 8, 4, 8].Style.Numberformat.Format = "#,##0.000";
        }

        /// <summary>
        /// Method that gets the last row with values in a given column
        /// </summary>
        /// <param name="sheet">Excel file's sheet</param>
        /// <param name="column">Column</param>
        /// <returns>Row number</returns>
        public static int GetLastRow(ExcelWorksheet sheet, int column) {
            /* 
             Gets the last row with values in a given column given a column number
            (1 = A, 2 = B, 3 = C, ...). This method takes the last used cell in the
             given column and converts the characters after the column letter of its
             reference to an integer so the number of the row is returned. 
             */
            return Convert.ToInt32(sheet.Cells.Last(c => c.Start.Column == column).ToString().Substring(1));
        }

        /// <summary>
        /// Method that creates a histogram using tree heights data
        /// </summary>
        /// <param name="xPackage">Excel file</param>
        public static void CreateHistogram(ExcelPackage xPackage) {
            // Create heights list with first worksheet data (data imported from the txt file)
            ExcelWorksheet preSheet = xPackage.Workbook.Worksheets[1];

            int lastRow = GetLastRow(preSheet, 1);
            List<double> heights = new List<double>();

            // Creating the heights list
            for (int j = 2; j <= lastRow; j++) {
                heights.Add((double)preSheet.Cells[j, 5].Value);
            }

            // Getting the distribution
            int[,] distribution = Calculations.Histogram(heights);
            // Length counts every element of the two-column array, so the loop below iterates rows
            // / 2 times.
            int rows = distribution.Length;

            // If there is already a worksheet, delete it
            if (xPackage.Workbook.Worksheets.Count > 1) {
                // Worksheet indexes are 1-based in this EPPlus usage; the data sheet stays at 1
                // and only the previous Histogram sheet is replaced.
                xPackage.Workbook.Worksheets.Delete(2);
            }

            // Writing the distribution table in a new worksheet
            ExcelWorksheet sheet = xPackage.Workbook.Worksheets.Add("Histogram"); // Worksheet

            for (int i = 0; i < rows / 2; i++) {
                sheet.Cells[i + 1, 1].Value = distribution[i, 0];
                sheet.Cells[i + 1, 2].Value = distribution[i, 1];
            }

            // If there is already a histogram (chart) in the worksheet, delete it
            if (preSheet.Drawings.Count != 0) {
                // The chart is always named "heights", so removing by that name before adding
                // avoids a duplicate name.
                preSheet.Drawings.Remove("heights");
            }

            // Creating the histogram
            ExcelChart histogram = preSheet.Drawings.AddChart("heights", eChartType.ColumnClustered);

            // Chart values
            int rowCount = GetLastRow(sheet, 1);
            var xValues = sheet.Cells[1, 1, rowCount, 1];
            var yValues = sheet.Cells[1, 2, rowCount, 2];
            histogram.Series.Add(yValues, xValues);

            // Chart format
            histogram.Border.Fill.Color = Color.Green;
            histogram.Title.Text = "Tree heights";

            // Chart size and position
            histogram.SetSize(600, 400);
            // Anchors the chart at row 8, column 6 (zero-based), below the statistics block in
            // rows 2 to 7.
            histogram.SetPosition(8, 0, 6, 0);
        }
    }
}
