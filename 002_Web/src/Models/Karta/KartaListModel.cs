/*
 * Holds the KartaModel rows a list view shows, in a list that starts empty rather than null.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using AutomatizovanySklad.Core.Entity;

namespace Web.Models.Karta
{
    public class KartaListModel : LayoutModel
    {
        public List<KartaModel> Karty { get; set; } = new List<KartaModel>();
    }
}
