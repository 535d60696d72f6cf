namespace Web.Models
{
    /// <summary>
    /// Základ všech modelů stránek: titulek pro layout
    /// </summary>
    public class LayoutModel
    {
        public string Title { get; set; }
    }
}
