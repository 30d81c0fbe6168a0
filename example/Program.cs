/*
 * The library's example: opens the .ofd file named on the command line with OFDReader and prints
 * its pages (ID and physical box) and its signature list.
 */
using BouncyCastle.PRINERA.Core.Signs;
using BouncyCastle.PRINERA.Reader;
using System;

namespace Example
{
    public class Program
    {
        /// <summary>
        /// Returns 1 when there is not exactly one argument and 0 after printing; exceptions from
        /// the reader are not caught here.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- doc.ofd");
                return 1;
            }
            // The constructor unzips the package into a new temporary folder, which Close in the
            // finally below deletes even when a read throws.
            OFDReader reader = new OFDReader(args[0]);
            try
            {
                int pages = reader.GetNumberOfPages();
                Console.WriteLine("Pages: " + pages);
                // GetPageInfo counts pages from 1 and rejects 0, so a two-page document is read as
                // pages 1 and 2.
                for (int i = 1; i <= pages; i++)
                {
                    PageInfo page = reader.GetPageInfo(i);
                    Console.WriteLine($"  page {i}: ID {page.ID}, size {page.Size}");
                }
                // A missing signature list gives null here, whereas GetDefaultSignatures would
                // throw BadOFDException for it.
                if (reader.GetDefaultDocSignaturesPath() == null)
                {
                    Console.WriteLine("The document has no signatures.");
                    return 0;
                }
                Signatures signatures = reader.GetDefaultSignatures();
                Console.WriteLine("Signatures: " + signatures.Signature.Count);
                foreach (Signature signature in signatures.Signature)
                {
                    Console.WriteLine($"  ID {signature.ID}, Type {signature.Type}, BaseLoc {signature.BaseLoc}");
                }
                return 0;
            }
            finally
            {
                reader.Close();
            }
        }
    }
}
