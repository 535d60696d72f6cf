/*
 * Holds one movement on a stock card: a code, a price Cena, a quantity Pocet, whether it is a
 * receipt or an issue, and an optional attached Soubor. It also carries the audit fields of
 * ITrackableEntity.
 */
using System;

namespace AutomatizovanySklad.Core.Entity
{
    /// <summary>
    /// Příjem nebo výdej na skladové kartě, případně s přílohou
    /// </summary>
    public class Produkt : ITrackableEntity
    {
        public int Id { get; set; }
        public string Kod { get; set; }
        public double Cena { get; set; }
        public int Pocet { get; set; }
        public TypTransakce TypTransakce { get; set; }
        public virtual Soubor Soubor { get; set; }
        public DateTime DatumVytvoreni { get; set; }
        public int VytvorilId { get; set; }
        public DateTime? DatumUpravy { get; set; }
        public int UpravilId { get; set; }
    }
}
