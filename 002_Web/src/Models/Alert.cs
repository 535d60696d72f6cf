namespace Web.Models
{
    /// <summary>
    /// Hláška zobrazená v layoutu; AlertStyle je success, info, warning nebo danger
    /// </summary>
    public class Alert
    {
        public string AlertStyle { get; set; }
        public string Message { get; set; }
        public bool Dismissable { get; set; }
    }
}
