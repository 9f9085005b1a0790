using dalbeLix.Common;
using OfficeOpenXml;
using System.Collections.Generic;
using System.IO;

namespace dalbeLix.Helpers
{
    public class ExcelHelpers
    {
        public static List<ListSignatureForExcel> DataForExcels = new List<ListSignatureForExcel>();
        /// <summary>
        /// The workbook must already exist at testfolder/test.xlsx beside the program with at least one sheet.
        /// </summary>
        public static void AddRowToExcel(List<ListSignatureForExcel> listSignatureForExcels)
        {
            // EPPlus requires the license context to be set before a package is created.
            ExcelPackage.LicenseContext = LicenseContext.Commercial;
            string excelPath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "testfolder", "test.xlsx");

            using (ExcelPackage package = new ExcelPackage(new FileInfo(excelPath)))
            {
                // Chọn sheet mà bạn muốn thêm dữ liệu vào
                ExcelWorksheet worksheet = package.Workbook.Worksheets[0];

                // Xác định số dòng hiện tại trong sheet
                int rowCount = worksheet.Dimension?.Rows ?? 0;

                // Xác định dòng kế tiếp mà bạn muốn thêm dữ liệu vào
                int newRow = rowCount + 1;
                for (int i = 0; i < listSignatureForExcels.Count; i++)
                {
                    // Thêm dữ liệu vào các ô cụ thể trong dòng kế tiếp
                    worksheet.Cells[newRow, 1].Value = newRow - 1;
                    worksheet.Cells[newRow, 2].Value = listSignatureForExcels[i].FileName;
                    worksheet.Cells[newRow, 3].Value = listSignatureForExcels[i].FileSignature;
                    worksheet.Cells[newRow, 4].Value = listSignatureForExcels[i].NumberSignature;
                    int t = 4;
                    // Info values fill columns 5, 6 and onward in list order.
                    foreach (string item in listSignatureForExcels[i].InfoSignature)
                    {
                        t = t + 1;
                        worksheet.Cells[newRow, t].Value = item;
                    }
                    newRow++;
                }

                // Lưu thay đổi vào file Excel
                File.WriteAllBytes(excelPath, package.GetAsByteArray());
            }
        }
    }
}
