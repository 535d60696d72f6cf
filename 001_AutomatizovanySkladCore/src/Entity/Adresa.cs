/*
 * Holds a postal address that a Subjekt links to through its Adresa property. Mesto and Ulice are
 * capped at 100 characters, and Cislo has no limit.
 */
using System.ComponentModel.DataAnnotations;

namespace AutomatizovanySklad.Core.Entity
{
    /// <summary>
    /// Adresa subjektu
    /// </summary>
    public class Adresa
    {
        public int Id { get; set; }
        [StringLength(100)]
        public string Mesto { get; set; }
        [StringLength(100)]
        public string Ulice { get; set; }
        public string Cislo { get; set; }
    }
}
