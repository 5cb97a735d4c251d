/*
 * Wraps a print driver's name as an IPrintObject; the constructor rejects a null or empty name,
 * which then stays fixed.
 */
namespace IXVEVO.Models.Print
{
    using Core;
    using Interfaces;

    /// <seealso cref="IXVEVO.Models.Print.Interfaces.IPrintObject" />
    public class PrintDriver : IPrintObject
    {
        public PrintDriver(string name)
        {
            Validator.ThrowIfNullOrEmpty(name, nameof(name));

            Name = name;
        }

        public string Name { get; private set; }
    }
}
