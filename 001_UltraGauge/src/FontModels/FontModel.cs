namespace FontModels
{
    /// <summary>
    /// The font section of the settings file. It holds no values yet, so it writes an empty
    /// element and loads whether or not that element is there.
    /// </summary>
    internal class FontModel : ComponentModels.ComponentModel2
    {
        public FontModel() : base("FontSettings")
        {
        }
    }
}
