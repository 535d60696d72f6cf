namespace AutomatizovanySklad.Core.Entity
{
    /// <summary>
    /// Soubor uložený v databázi (příloha produktu nebo faktura dodacího listu)
    /// </summary>
    public class Soubor
    {
        public int Id { get; set; }
        public string NazevSouboru { get; set; }
        public string TypSouboru { get; set; }
        public byte[] Obsah { get; set; }
    }
}
