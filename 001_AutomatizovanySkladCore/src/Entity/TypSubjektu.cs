/*
 * Two subject kinds whose Display attributes give the accented labels Právnická and Fyzická.
 */
using System.ComponentModel.DataAnnotations;
namespace AutomatizovanySklad.Core.Entity
{
    public enum TypSubjektu
    {
        [Display(Name = "Právnická")]
        Pravnicka,
        [Display(Name = "Fyzická")]
        Fyzicka
    }
}
