/*
 * Wraps the DodaciListModel rows for a listing view; the list starts empty rather than null, so a
 * view can enumerate it even when nothing was loaded.
 */
using Web.Models.Karta.Produkt;
using Web.Models.Subjekt;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;
using AutomatizovanySklad.Core.Entity;

namespace Web.Models.DodaciList
{
	//--------------------------------------------------------------------------------------
	/// <summary>
	/// Model dodacího listu
	/// </summary>
	public class DodaciListListModel : LayoutModel
    {
        public List<DodaciListModel> DodaciListy { get; set; }= new List<DodaciListModel>();
    }
}
