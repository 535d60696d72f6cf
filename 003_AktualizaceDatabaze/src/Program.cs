using System;
using System.Data.Entity.Migrations.Design;
using System.IO;

namespace AktualizaceDatabaze
{
    /// <summary>
    /// Aktualizace databáze, jak ji dělá Update-Database: použije čekající migrace a spustí Configuration.Seed,
    /// s připojením z Web.config webové aplikace. Argument: kořen webu (002_Web/src) po sestavení.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var koren = Path.GetFullPath(args.Length > 0 ? args[0] : "002_Web/src");
            using (var facade = new ToolingFacade("AutomatizovanySklad.Core", "AutomatizovanySklad.Core",
                "AutomatizovanySklad.Core.Migrations.Configuration", Path.Combine(koren, "bin"),
                Path.Combine(koren, "Web.config"), Path.Combine(koren, "App_Data"), null))
            {
                facade.LogInfoDelegate = Console.WriteLine;
                facade.LogWarningDelegate = Console.WriteLine;
                facade.Update(null, false);
            }
            return 0;
        }
    }
}
