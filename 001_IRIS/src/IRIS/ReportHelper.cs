/*
 * Renders WPF content to PDF in two stages: the content is serialized into an XPS package held in
 * a memory stream, and PdfSharp's XPS converter then writes that package to the target file. The
 * XPS document and package must be finished before the stream is read back, because the converter
 * parses the completed package. A separate routine picks a printer queue by name and prints a flow
 * document in landscape. Only the flow-document export is public.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using System.IO;
using System.IO.Packaging;
using System.Windows.Xps.Serialization;
using System.Windows.Documents;
using PdfSharp.Xps;
using PdfSharp.Pdf.IO;
using Microsoft.Win32;
using System.Printing;
using System.Windows.Controls;

namespace IRIS
{
    public class ReportHelper
    {
        /// <summary>
        /// Сохраняем визуальные данные как pdf
        /// </summary>
        /// <param name="visual"></param>
        /// <param name="filePath"></param>
        private static void SaveVisualAsPdf(Visual visual, string filePath)
        {
            // The XPS package exists only in this stream. Closing the document and then the
            // package flushes its parts into the stream before the converter opens it.
            using (MemoryStream stream = new MemoryStream())
            {
                Package package = System.IO.Packaging.Package.Open(
                stream, FileMode.Create);
                XpsDocument doc = new XpsDocument(package);
                System.Windows.Xps.XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(doc);
                writer.Write(visual);

                doc.Close();
                package.Close();

                MemoryStream inMemory = stream;
                PdfSharp.Xps.XpsModel.XpsDocument xpsOpened =
                    PdfSharp.Xps.XpsModel.XpsDocument.Open(inMemory);

                XpsConverter.Convert(xpsOpened, filePath, 0);
            }
        }

        /// <summary>
        /// Paginates the flow document and serializes its pages into a maximally compressed XPS
        /// package. The using blocks dispose the document and package, which completes the stream
        /// contents, before the stream is rewound.
        /// </summary>
        public static void SaveFlowDocumentAsPdf(FlowDocument fd, string filePath)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (Package package = System.IO.Packaging.Package.Open(
                stream, FileMode.Create, FileAccess.ReadWrite))
                    using (XpsDocument doc = new XpsDocument(package, System.IO.Packaging.CompressionOption.Maximum))
                    {
                        // Add XPS Document to package.
                        XpsSerializationManager rsm = new XpsSerializationManager(new XpsPackagingPolicy(doc), false);
                        DocumentPaginator idp = ((IDocumentPaginatorSource)fd).DocumentPaginator;
                        rsm.SaveAsXaml(idp);
                        rsm.Commit();
                    }
                // Rewinds to the start so the converter reads the package from its first byte
                // rather than from where the writer stopped.
                stream.Position = 0;

                XpsConverter.Convert(PdfSharp.Xps.XpsModel.XpsDocument.Open(stream), filePath, 0);
            }
        }

        /// <summary>
        /// The queue starts as the first one whose name contains "PDF". An exact "Microsoft Print
        /// to PDF" replaces it if present, and only when no PDF queue was found is an "XPS" queue
        /// tried.
        /// </summary>
        private static void PrintWithDialog(FlowDocument document, string description)
        {
            using (LocalPrintServer defaultPS = new LocalPrintServer())
            {
                System.Windows.Controls.PrintDialog pd = new System.Windows.Controls.PrintDialog();
                PrintQueueCollection queues = defaultPS.GetPrintQueues();
                // With the queues "Office PDF" and "Microsoft Print to PDF", this picks "Office
                // PDF", but the loop below then switches to the exact name.
                PrintQueue printQueue = queues.FirstOrDefault(q => q.Name.Contains("PDF"));
                foreach (PrintQueue queue in queues)
                {
                    if (queue.Name == "Microsoft Print to PDF")
                    {
                        printQueue = queue;
                        break;
                    }
                }
                if (printQueue == null)
                {
                    printQueue = queues.FirstOrDefault(q => q.Name.Contains("XPS"));
                }
                pd.PrintTicket.PageOrientation =System.Printing.PageOrientation.Landscape;
                pd.PrintQueue = printQueue;
                pd.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, description);
            }
        }
    }
}
