/*
 * Holds a business partner: name, ICO and DIC (the last two up to 100 characters), a note, its
 * type, an active flag, one Adresa and one Kontakt by reference, and the audit fields. Jmeno and
 * Poznamka have no length limit.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace AutomatizovanySklad.Core.Entity
{
    /// <summary>
    /// Obchodní partner s adresou a kontaktem
    /// </summary>
    public class Subjekt : ITrackableEntity
    {
        public int Id { get; set; }
        public string Jmeno { get; set; }
        [StringLength(100)]
        public string ICO { get; set; }
        [StringLength(100)]
        public string DIC { get; set; }
        public string Poznamka { get; set; }
        public TypSubjektu TypSubjektu { get; set; }
        public bool JeAktivni { get; set; }
        public virtual Adresa Adresa { get; set; }
        public virtual Kontakt Kontakt { get; set; }
        public DateTime DatumVytvoreni { get; set; }
        public int VytvorilId { get; set; }
        public DateTime? DatumUpravy { get; set; }
        public int UpravilId { get; set; }
    }
}
