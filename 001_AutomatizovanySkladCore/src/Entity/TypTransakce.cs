/*
 * Transaction kind whose Display labels read Nákup for Prijem and Prodej for Vydej.
 */
using System.ComponentModel.DataAnnotations;

namespace AutomatizovanySklad.Core.Entity
{
    public enum TypTransakce
    {
        [Display(Name = "Nákup")]
        Prijem,
        [Display(Name = "Prodej")]
        Vydej
    }
}
