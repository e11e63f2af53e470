/*
 * Tests PDF concatenation and the reference fixer facade. Pages are checked by width, since
 * MakePdf gives each page its own width in points. The facade test expects the fixer to be found
 * beside the tests and to fail on a Windows-only runtime path.
 */
using System.Reflection;
using DorleTix.Pdf;
using NorraBex;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Helpers.Tests
{
    public class PdfAndFixerTests
    {
        private static string MakePdf(string dir, string name, params double[] widths)
        {
            var path = Path.Combine(dir, name);
            using var doc = new PdfDocument();
            foreach (var w in widths)
            {
                // Each width in points becomes one page, so page order can be read back from the
                // widths.
                doc.AddPage().Width = PdfSharp.Drawing.XUnit.FromPoint(w);
            }
            doc.Save(path);
            return path;
        }

        [Fact]
        public void ConcatenateFilesJoinsThePagesInListOrder()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var a = MakePdf(dir, "a.pdf", 100, 200);
            var b = MakePdf(dir, "b.pdf", 300);
            var dest = Path.Combine(dir, "joined.pdf");

            // b comes first in the list, so the pages should read 300, 100, 200.
            PdfTools.ConcatenateFiles(new List<string> { b, a }, dest);

            using var joined = PdfReader.Open(dest, PdfDocumentOpenMode.Import);
            // Widths are rounded because they are read back as floating-point values.
            Assert.Equal(new[] { 300.0, 100.0, 200.0 }, joined.Pages.Cast<PdfPage>().Select(p => Math.Round(p.Width.Point)));
        }

        [Fact]
        public void TheFacadeFindsTheFixerBesideItAndStopsAtTheWindowsPath()
        {
            Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, "QuabevikReferenceFixer.dll")));
            // The fixer's failure arrives wrapped in TargetInvocationException, so its inner
            // exception carries the missing file.
            var e = Assert.Throws<TargetInvocationException>(() => ReferenceFixerFacade.FixReferences(typeof(PdfAndFixerTests)));
            Assert.IsType<FileNotFoundException>(e.InnerException);
            // The path uses Windows separators, which is why the lookup fails on this platform.
            Assert.Contains(@"runtimes\win\lib\net8.0\Microsoft.Data.SqlClient.dll", e.InnerException.Message);
        }
    }
}
