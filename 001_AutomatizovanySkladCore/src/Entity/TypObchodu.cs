/*
 * Trade kind, Prodej or Nakup; Display shows Nakup as Nákup.
 */
using System.ComponentModel.DataAnnotations;
namespace AutomatizovanySklad.Core.Entity
{
    public enum TypObchodu
    {
        Prodej,
        [Display(Name = "Nákup")]
        Nakup
    }
}
