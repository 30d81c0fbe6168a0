/*
 * OFDReader on small packages that the tests write: pages, their sizes and IDs, the signature
 * list, and the errors of a bad page number or a missing signature list.
 */
using BouncyCastle.PRINERA.Core.Signs;
using BouncyCastle.PRINERA.Reader;
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

namespace Security.Tests
{
    public class OFDReaderTests
    {
        /// <summary>
        /// Declares the ofd prefix on each root element written below.
        /// </summary>
        private const string Ns = "xmlns:ofd=\"http://www.ofdspec.org/2016\"";

        /// <summary>
        /// Writes an .ofd with two pages, the second with its own Area; the DocBody names a
        /// signature list only when withSignatures is set.
        /// </summary>
        public static string WriteOfd(bool withSignatures)
        {
            // A new GUID name in the temp folder keeps packages from different tests apart.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ofd");
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // UTF-8 without a BOM makes the XML declaration the entry's first bytes. The using
                // closes each entry's stream before the next CreateEntry, because a ZipArchive in
                // Create mode allows only one open entry at a time.
                void Add(string name, string xml)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
                    {
                        writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + xml);
                    }
                }
                Add("OFD.xml", $"<ofd:OFD {Ns} Version=\"1.1\" DocType=\"OFD\"><ofd:DocBody><ofd:DocInfo><ofd:DocID>1</ofd:DocID></ofd:DocInfo>"
                    + "<ofd:DocRoot>Doc_0/Document.xml</ofd:DocRoot>"
                    + (withSignatures ? "<ofd:Signatures>Doc_0/Signs/Signatures.xml</ofd:Signatures>" : "") + "</ofd:DocBody></ofd:OFD>");
                // The common PageArea applies to pages without their own Area. The second page has
                // ID 5, so its object ID differs from its page number 2.
                Add("Doc_0/Document.xml", $"<ofd:Document {Ns}><ofd:CommonData><ofd:MaxUnitID>9</ofd:MaxUnitID>"
                    + "<ofd:PageArea><ofd:PhysicalBox>0 0 210 297</ofd:PhysicalBox></ofd:PageArea></ofd:CommonData>"
                    + "<ofd:Pages><ofd:Page ID=\"1\" BaseLoc=\"Pages/Page_0/Content.xml\"/><ofd:Page ID=\"5\" BaseLoc=\"Pages/Page_1/Content.xml\"/></ofd:Pages></ofd:Document>");
                Add("Doc_0/Pages/Page_0/Content.xml", $"<ofd:Page {Ns}><ofd:Content/></ofd:Page>");
                Add("Doc_0/Pages/Page_1/Content.xml", $"<ofd:Page {Ns}><ofd:Area><ofd:PhysicalBox>0 0 297.5 210</ofd:PhysicalBox></ofd:Area></ofd:Page>");
                // The first Signature has an absolute BaseLoc and no Type, and the second has Type
                // Sign and a relative BaseLoc, so both forms are read.
                Add("Doc_0/Signs/Signatures.xml", $"<ofd:Signatures {Ns}><ofd:MaxSignId>2</ofd:MaxSignId>"
                    + "<ofd:Signature ID=\"1\" BaseLoc=\"/Doc_0/Signs/Sign_0/Signature.xml\"/>"
                    + "<ofd:Signature ID=\"2\" Type=\"Sign\" BaseLoc=\"Sign_1/Signature.xml\"/></ofd:Signatures>");
            }
            return path;
        }

        [Fact]
        public void ReadsPagesAndSignatures()
        {
            var reader = new OFDReader(WriteOfd(true));

            Assert.Equal(2, reader.GetNumberOfPages());
            PageInfo first = reader.GetPageInfo(1);
            // Page 1 has no Area, so its size comes from the document's common PageArea.
            Assert.Equal("0 0 210 297", first.Size.ToString());
            // The page's relative BaseLoc is resolved against Doc_0 into an absolute path.
            Assert.Equal("/Doc_0/Pages/Page_0/Content.xml", first.PageAbsLoc.ToString());
            Assert.Equal(297.5, reader.GetPageInfo(2).Size.Width);
            Assert.Equal("5", reader.GetPageObjectId(2).ToString());
            Assert.NotNull(reader.GetPage(2).Area);
            Assert.Equal("/Doc_0/Signs/Signatures.xml", reader.GetDefaultDocSignaturesPath().ToString());
            Signatures signatures = reader.GetDefaultSignatures();
            Assert.Equal(2, signatures.Signature.Count);
            // A Signature with no Type attribute reads as Seal.
            Assert.Equal(SignType.Seal, signatures.Signature[0].Type);
            Assert.Equal("2", signatures.Signature[1].ID);
            Assert.Equal(SignType.Sign, signatures.Signature[1].Type);
            // BaseLoc is returned exactly as written, still relative.
            Assert.Equal("Sign_1/Signature.xml", signatures.Signature[1].BaseLoc);

            reader.Close();
            // Close deletes the work directory that the reader unpacked the package into.
            Assert.False(Directory.Exists(reader.WorkDir.FullName));
        }

        [Fact]
        public void BadPageNumbersAndMissingPartsThrow()
        {
            var reader = new OFDReader(WriteOfd(false));
            try
            {
                // Page numbers start at 1, so 0 is rejected as an argument, while 3 is past the
                // two pages and is reported as a bad document.
                Assert.Throws<ArgumentException>(() => reader.GetPageInfo(0));
                Assert.Throws<BadOFDException>(() => reader.GetPageInfo(3));
                // With no Signatures element, the path is null, but asking for the signatures
                // throws.
                Assert.Null(reader.GetDefaultDocSignaturesPath());
                Assert.Throws<BadOFDException>(() => reader.GetDefaultSignatures());
                // The reader still answers after the exceptions above.
                Assert.Equal(2, reader.GetNumberOfPages());
            }
            finally
            {
                // Closing in finally removes the work directory even when an assertion fails.
                reader.Close();
            }
            // A path to a file that does not exist fails in the constructor.
            Assert.Throws<ArgumentNullException>(() => new OFDReader(Path.Combine(Path.GetTempPath(), "missing.ofd")));
        }
    }
}
