/*
 * Holds the SubjektModel rows a list view shows, in a list that starts empty rather than null,
 * inheriting LayoutModel.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using Web.Models.Zamestnanec;
using AutomatizovanySklad.Core.Entity;

namespace Web.Models.Subjekt
{
    public class SubjektListModel : LayoutModel
    {
        public List<SubjektModel> Subjekty { get; set; } = new List<SubjektModel>();

    }


}
