// Stand-in for System.Printing.PrintTicket from the framework's ReachFramework assembly, which Mono
// does not have. It reads a Print Schema print ticket for the settings EvraVel uses: copies, duplex,
// pages per sheet, output colour and page orientation.
using System.IO;
using System.Xml;

namespace System.Printing
{
    public enum Duplexing
    {
        Unknown,
        OneSided,
        TwoSidedShortEdge,
        TwoSidedLongEdge
    }

    public enum OutputColor
    {
        Unknown,
        Color,
        Grayscale,
        Monochrome
    }

    public enum PageOrientation
    {
        Unknown,
        Landscape,
        Portrait,
        ReverseLandscape,
        ReversePortrait
    }

    public sealed class PrintTicket
    {
        private const string PrintSchemaFramework = "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework";

        public PrintTicket(Stream xmlStream)
        {
            var document = new XmlDocument();
            document.Load(xmlStream);
            var ns = new XmlNamespaceManager(document.NameTable);
            ns.AddNamespace("psf", PrintSchemaFramework);

            var copies = document.SelectSingleNode("//psf:ParameterInit[substring-after(@name, ':') = 'JobCopiesAllDocuments']/psf:Value", ns);
            CopyCount = copies == null ? (int?)null : int.Parse(copies.InnerText.Trim());
            var pagesPerSheet = document.SelectSingleNode("//psf:Feature[contains(@name, 'NUp')]/psf:Option/psf:ScoredProperty[substring-after(@name, ':') = 'PagesPerSheet']/psf:Value", ns);
            PagesPerSheet = pagesPerSheet == null ? (int?)null : int.Parse(pagesPerSheet.InnerText.Trim());
            Duplexing = Option<Duplexing>(document, ns, "Duplex");
            OutputColor = Option<OutputColor>(document, ns, "PageOutputColor");
            PageOrientation = Option<PageOrientation>(document, ns, "PageOrientation");
        }

        public int? CopyCount { get; set; }

        public Duplexing? Duplexing { get; set; }

        public int? PagesPerSheet { get; set; }

        public OutputColor? OutputColor { get; set; }

        public PageOrientation? PageOrientation { get; set; }

        // The option chosen for the first feature whose name contains the given part, by its
        // name without prefix (psk:TwoSidedLongEdge -> TwoSidedLongEdge).
        private static T? Option<T>(XmlDocument document, XmlNamespaceManager ns, string featurePart) where T : struct
        {
            var option = document.SelectSingleNode("//psf:Feature[contains(@name, '" + featurePart + "')]/psf:Option/@name", ns);
            T value;
            if (option == null || !Enum.TryParse(option.Value.Substring(option.Value.IndexOf(':') + 1), out value))
            {
                return null;
            }
            return value;
        }
    }
}
