namespace AutomatizovanySklad.Core.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class Aktualizace : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Aktualizace));
        
        string IMigrationMetadata.Id
        {
            get { return "202612131753552_Aktualizace"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
