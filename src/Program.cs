using OfficeOpenXml;
using System;
using System.IO;
using System.Reflection;

namespace TreeLoc {
    class Program {
        static void Main(string[] args) {
            string txtFilePath = Assembly.GetExecutingAssembly().Location; // *.exe file's directory
            string xlsxFilePath = Assembly.GetExecutingAssembly().Location; // *.exe file's directory

            // The exe's path is cut after its last directory separator, so args[0] is resolved
            // against the executable's folder, not the working directory.
            txtFilePath = txtFilePath.Remove(txtFilePath.LastIndexOf(Path.DirectorySeparatorChar) + 1) + args[0]; // Adding the input txt file's name
            xlsxFilePath = xlsxFilePath.Remove(xlsxFilePath.LastIndexOf(Path.DirectorySeparatorChar) + 1) + args[1]; // Adding the output xlsx file's name

            // Finding the input txt file
            if (!File.Exists(txtFilePath)) { // If doesn't exist
                Console.WriteLine("File " + txtFilePath + " doesn't exist");
                Console.WriteLine("Press any key to exit");
                Console.ReadKey();
                Environment.Exit(-1);
            }

            // Opened before the workbook is touched, so a missing input exits without creating the
            // xlsx.
            StreamReader file = new StreamReader(txtFilePath);

            // Excel file
            if (!File.Exists(xlsxFilePath)) {
                // Creating the header-only sheet first ensures GetLastRow finds row 1 and
                // appending starts at row 2.
                ExcelActions.CreateSheet(new FileInfo(xlsxFilePath), "Trees");
            }

            using (ExcelPackage xPackage = new ExcelPackage(new FileInfo(xlsxFilePath))) {
                xPackage.Compatibility.IsWorksheets1Based = true; // Worksheet positions count from 1, as below and in CreateHistogram
                // First worksheet (default)
                ExcelWorksheet sheet = xPackage.Workbook.Worksheets[1];
                
                // Gets the last row to start writing the insert operations
                int currentRow = ExcelActions.GetLastRow(sheet, 1) + 1; // Getting current row in the Excel file so the insertion begins there

                // Reading and extracting the values in the txt file
                while (!file.EndOfStream) {
                    string line = file.ReadLine(); // Line in the txt file

                    // Each line must hold four values separated by single spaces; a missing space
                    // makes IndexOf return -1 and Remove throw.
                    string xStr = line.Remove(line.IndexOf(' ')); // Easting string

                    string lineAux1 = line.Substring(line.IndexOf(' ') + 1);
                    string yStr = lineAux1.Remove(lineAux1.IndexOf(' ')); // Northing string

                    string lineAux2 = lineAux1.Substring(lineAux1.IndexOf(' ') + 1);
                    string zStr = lineAux2.Remove(lineAux2.IndexOf(' ')); // Elevation string

                    string hStr = lineAux2.Substring(lineAux2.IndexOf(' ') + 1); // Tree height string

                    double x = Convert.ToDouble(xStr);
                    double y = Convert.ToDouble(yStr);
                    double z = Convert.ToDouble(zStr);
                    double h = Convert.ToDouble(hStr);

                    // Negative heights are skipped and currentRow does not advance, keeping data
                    // rows contiguous.
                    if (!(h < 0)) { // Height is written unless the value is less than 0
                        ExcelActions.CreateRecord(sheet, x, y, z, h, currentRow); // Creating a new row and inserting the values
                        currentRow++; // Next row to be written next time it's repeated
                    }
                }                

                file.Close();

                // Calculating the statistics
                ExcelActions.CalculateStatistics(sheet);
                ExcelActions.CreateHistogram(xPackage);
                
                xPackage.Save();
            }

            // The input file is deleted only after the workbook is saved, so a failure earlier
            // leaves it in place.
            File.Delete(txtFilePath);
        }
    }
}
