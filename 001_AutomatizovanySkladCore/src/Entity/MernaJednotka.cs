/*
 * Three stock units valued 0, 1 and 2; Balik displays as Balík.
 */
using System.ComponentModel.DataAnnotations;

namespace AutomatizovanySklad.Core.Entity
{
    public enum MernaJednotka
    {
        Kus,
        [Display(Name = "Balík")]
        Balik,
        Paleta = 2
    }
}
