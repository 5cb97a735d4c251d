namespace EvraVel
{
    /// <summary>
    /// Receives each destination parsed by HPDestinationXMLBuilder.CreateDestinationsFromXML.
    /// </summary>
    public interface IParsedDestination
    {
        void ParsedDestination(HPDestination dest);
    }

    /// <summary>
    /// Receives the image of a parsed destination; imagePath, dest and dllResId may be null.
    /// </summary>
    public interface IParsedDestinationImage
    {
        void AddImageToImageList(string imagePath, HPDestination dest, string dllResId);
    }
}
