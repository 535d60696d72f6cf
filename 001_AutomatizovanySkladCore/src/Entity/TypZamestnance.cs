/*
 * Employee kind, Skladnik or Vedouci, with accented Display labels Skladník and Vedoućí.
 */
using System.ComponentModel.DataAnnotations;
namespace AutomatizovanySklad.Core.Entity
{
    public enum TypZamestnance
    {
        [Display(Name = "Skladník")]
        Skladnik,
        [Display(Name = "Vedoucí")]
        Vedouci 
    }
}
