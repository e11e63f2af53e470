using System.Collections.Generic;

using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace DorleTix.Pdf
{
    public class PdfTools
	{
		/// <summary>
		/// Csatlakoztatja egymáshoz a pdfFiles lista fájljait,
		/// az összekapcsolt fájlok útvonalával (pdfDestinationFile) létrehoz egy pdf-et,
		/// amire menti a csatlakoztatott eredményt.
		/// Csatlakoztatja és elkészíti a pdf-et.
		/// A mentésig az eredményt memóriában tárolja.
		/// </summary>
		public static void ConcatenateFiles(List<string> pdfFiles, string pdfDestinationFile)
		{
			using (PdfDocument outputDocument = new PdfDocument())
			{
				foreach (var pdfFileToConcatenate in pdfFiles)
				{
					// Import mode is required so pages can be added to another document. Each
					// input is closed once its pages are copied.
					using (PdfDocument inputDocument = PdfReader.Open(pdfFileToConcatenate, PdfDocumentOpenMode.Import))
					{
						foreach (var page in inputDocument.Pages)
						{
							outputDocument.AddPage(page);
						}
					}
				}
				// Pages appear in list order.
				outputDocument.Save(pdfDestinationFile);
			}
		}
	}
}
