namespace AutomatizovanySklad.Core.Entity
{
    /// <summary>
    /// Typ kontaktu
    /// </summary>
    public enum TypKontaktu
    {
        /// <summary>
        /// Hlavní kontaktní listina organizace
        /// </summary>
        Hlavní = 0,

        /// <summary>
        /// Vedlejší - ostatní kontaktní listiny
        /// </summary>
        Vedlejší = 1
    }
}
