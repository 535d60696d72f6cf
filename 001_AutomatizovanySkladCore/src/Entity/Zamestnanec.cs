/*
 * Holds a warehouse employee. Email is unique through ZamestnanecEmailIndex, and AccountController
 * matches it, among active employees only, when it creates a login account. It then passes
 * TypZamestnance to ZmenTypZamestnance for that account.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AutomatizovanySklad.Core.Entity
{
    /// <summary>
    /// Zaměstnanec skladu; jeho e-mail je zároveň přihlašovací jméno účtu
    /// </summary>
    public class Zamestnanec : ITrackableEntity
    {
        public int Id { get; set; }
        [StringLength(100)]
        public string Jmeno { get; set; }
        [StringLength(100)]
        public string Prijmeni { get; set; }
        [StringLength(255)]
        [Index("ZamestnanecEmailIndex", IsUnique = true)]
        public string Email { get; set; }
        public string Poznamka { get; set; }
        public TypZamestnance TypZamestnance { get; set; }
        public bool JeAktivni { get; set; }
        public DateTime DatumVytvoreni { get; set; }
        public int VytvorilId { get; set; }
        public DateTime? DatumUpravy { get; set; }
        public int UpravilId { get; set; }
    }
}
