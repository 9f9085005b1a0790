/*
 * Prints a PDF file through a PDF library loaded from the application's startup folder, sending it
 * either to a printer picked in a dialog or to a named printer. Both overloads load the library,
 * unlock it, load the file, build print options titled with the file name minus its extension, and
 * print pages 1 through the page count. Any failed step returns false, and only a print result of
 * 1 returns true.
 */
using System;
using DebenuPDFLibraryDLL1016;
using Microsoft.Win32;

namespace Common
{
	public class PrintUtility
	{
		/// <summary>
		/// Print document
		/// </summary>
		/// <param name="sDocName">The name of document.</param>
		/// <returns>Result</returns>
		public static bool PrintDocument(string sDocName)
		{
			// Stays 0 if the dialog is not confirmed, so cancelling returns false without
			// printing.
			int iRetVal = 0;
			using SelectPrinterForm dialog = new SelectPrinterForm();
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				string appPath = System.Windows.Forms.Application.StartupPath;

				string libName = appPath + "\\DebenuPDFLibraryDLL1016.dll";
				DebenuPDFLibraryDLL1016.PDFLibrary pdfLibrary = new DebenuPDFLibraryDLL1016.PDFLibrary(libName);
				if (!pdfLibrary.LibraryLoaded())
				{
					return false;
				}

				int nRet = pdfLibrary.UnlockKey("YOUR_PDF_LIBRARY_LICENSE_KEY");
				// The unlock call's own result is not checked; success is judged only by
				// Unlocked() returning non-zero.
				int nUnlocked = pdfLibrary.Unlocked();
				if (nUnlocked == 0)
				{
					return false;
				}
				if (pdfLibrary.LoadFromFile(sDocName, "") == 0)
				{
					return false;
				}

				int iPageCount = pdfLibrary.PageCount();
				// Both option flags are 0 here, whereas the named-printer overload passes 1 for
				// each.
				int iResHandle = pdfLibrary.PrintOptions(0, 0, System.IO.Path.GetFileNameWithoutExtension(sDocName));
				iRetVal = pdfLibrary.PrintDocument(dialog.PrinterName, 1, iPageCount, iResHandle);
			}
			return (iRetVal == 1) ? true : false;
		}

		/// <summary>
		/// Print document
		/// </summary>
		/// <param name="sDocName">The name of document.</param>
		/// <param name="sPrinterName">The name of Printer.</param>
		/// <returns>Result</returns>
		public static bool PrintDocument(string sDocName, string sPrinterName)
		{
			int iRetVal = 0;

			string appPath = System.Windows.Forms.Application.StartupPath;

			string libName = appPath + "\\DebenuPDFLibraryDLL1016.dll";
			DebenuPDFLibraryDLL1016.PDFLibrary pdfLibrary = new DebenuPDFLibraryDLL1016.PDFLibrary(libName);
			if (!pdfLibrary.LibraryLoaded())
			{
				return false;
			}

			int nRet = pdfLibrary.UnlockKey("YOUR_PDF_LIBRARY_LICENSE_KEY");
			int nUnlocked = pdfLibrary.Unlocked();
			if (nUnlocked == 0)
			{
				return false;
			}
			if (pdfLibrary.LoadFromFile(sDocName, "") == 0)
			{
				return false;
			}

			// Convert.ToInt16(true) evaluates to 1, so both option flags are 1.
			int iResHandle = pdfLibrary.PrintOptions(Convert.ToInt16(true), Convert.ToInt16(true), System.IO.Path.GetFileNameWithoutExtension(sDocName));
			int iPageCount = pdfLibrary.PageCount();
			
			iRetVal = pdfLibrary.PrintDocument(sPrinterName, 1, iPageCount, iResHandle);
			
			return (iRetVal == 1) ? true : false;
		}
	}
}
