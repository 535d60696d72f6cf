/*
 * Carries employees for a list page. The list starts empty rather than null.
 */
using System.Collections.Generic;

namespace Web.Models.Zamestnanec
{
    public class ZamestnanecListModel : LayoutModel
    {
        public List<ZamestnanecModel> Zamestnanci { get; set; } = new List<ZamestnanecModel>();
    }
}
