/*
 * Holds a delivery note: its code, whether it is a receipt or an issue (TypTransakce), its
 * partner, the Produkt rows it lists and its attached files. The four audit fields come with
 * ITrackableEntity. Only DatumUpravy is nullable.
 */
using System;
using System.Collections.Generic;

namespace AutomatizovanySklad.Core.Entity
{
    /// <summary>
    /// Dodací list (příjemka / výdejka) s produkty a fakturami
    /// </summary>
    public class DodaciList : ITrackableEntity
    {
        public int Id { get; set; }
        public string KodDodacihoListu { get; set; }
        public TypTransakce TypTransakce { get; set; }
        public bool JeAktivni { get; set; }
        public virtual Subjekt Subjekt { get; set; }
        /// <summary>
        /// The collections start empty, so rows can be added to a new note without a null check.
        /// Being virtual, they can be lazy-loaded by Entity Framework.
        /// </summary>
        public virtual ICollection<Produkt> SeznamProduktu { get; set; } = new List<Produkt>();
        public virtual ICollection<Soubor> Soubory { get; set; } = new List<Soubor>();
        public DateTime DatumVytvoreni { get; set; }
        public int VytvorilId { get; set; }
        public DateTime? DatumUpravy { get; set; }
        public int UpravilId { get; set; }
    }
}
