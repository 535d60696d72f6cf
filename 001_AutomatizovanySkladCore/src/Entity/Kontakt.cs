/*
 * Holds a partner's e-mail, phone and web address. The unique EmailIndex stops two Kontakt rows
 * from sharing one e-mail, so the database refuses the save of a duplicate.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AutomatizovanySklad.Core.Entity
{
    /// <summary>
    /// Kontakt subjektu
    /// </summary>
    public class Kontakt
    {
        public int Id { get; set; }
        [StringLength(100)]
        [Index("EmailIndex", IsUnique = true)]
        public string Email { get; set; }
        [StringLength(20)]
        public string Telefon { get; set; }
        public string Webovky { get; set; }
    }
}
