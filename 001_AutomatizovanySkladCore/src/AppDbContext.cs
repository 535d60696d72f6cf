/*
 * Exposes eight Entity Framework tables as queryable, savable sets through one unit-of-work
 * context.
 */
using AutomatizovanySklad.Core.Entity;
using System.Data.Entity;

namespace AutomatizovanySklad.Core
{
    public class AppDbContext : DbContext
    {
        /// <summary>
        /// "SkladDb" resolves to the configured connection string of that name, or otherwise
        /// becomes the database name by convention.
        /// </summary>
        public AppDbContext() : base("SkladDb")
        {

        }

        public DbSet<Adresa> Adresy { get; set; }
        public DbSet<Karta> Karty { get; set; }
        public DbSet<Kontakt> Kontakty { get; set; }
        public DbSet<Produkt> Produkty { get; set; }
        public DbSet<Subjekt> Subjekty { get; set; }
        public DbSet<Zamestnanec> Zamestnanci { get; set; }
        public DbSet<Soubor> Soubory { get; set; }
        public DbSet<DodaciList> DodaciListy { get; set; }
    }
}
