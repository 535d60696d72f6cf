/*
 * Holds a stock card: a name of up to 100 characters, a unit of measure, the count Pocet, an
 * optional MaxPocet, and the Produkt movements booked on it. The active flag and audit fields are
 * shared with the other tracked entities.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace AutomatizovanySklad.Core.Entity
{
    /// <summary>
    /// Skladová karta se seznamem příjmů a výdejů
    /// </summary>
    public class Karta : ITrackableEntity
    {
        public int Id { get; set; }
        [StringLength(100)]
        public string Nazev { get; set; }
        public MernaJednotka MernaJednotka { get; set; }
        public int Pocet { get; set; }
        /// <summary>
        /// Nullable, so a card may have no maximum at all.
        /// </summary>
        public int? MaxPocet { get; set; }
        public bool JeAktivni { get; set; }
        public virtual ICollection<Produkt> SeznamProduktu { get; set; } = new List<Produkt>();
        public DateTime DatumVytvoreni { get; set; }
        public int VytvorilId { get; set; }
        public DateTime? DatumUpravy { get; set; }
        public int UpravilId { get; set; }
    }
}
