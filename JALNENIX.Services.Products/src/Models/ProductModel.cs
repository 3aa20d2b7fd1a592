namespace JALNENIX.Services.Products.Models
{
    /// <summary>
    /// Newtonsoft maps these from their names or numbers by default, so reordering members changes
    /// meaning of numeric JSON values.
    /// </summary>
    public enum ProductType
    {
        Passport,
        Visa,
        Generic,
        Resident,
        Citizenship,
        State,
        Custom
    }

    /// <summary>
    /// One catalogue entry, deserialized from the bundled products JSON; any layout left out of the
    /// entry stays null.
    /// </summary>
    public class ProductModel
    {
        /// <summary>
        /// the product identifier, like PASSPORT, VISA, etc
        /// </summary>
        public string Id { get; set; }

        public ProductType ProductTypeValue { get; set; }

        public int Copies { get; set; }

        // biometric layout
        public BiometricsLayout BiometricsLayoutValue { get; set; }

        // preview layout
        public PreviewLayout PreviewLayoutValue { get; set; }

        // output layout
        public OutputLayout OutputLayoutValue { get; set; }

        public string IconFile { get; set; }
    }
}
