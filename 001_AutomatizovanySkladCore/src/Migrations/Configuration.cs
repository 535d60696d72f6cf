/*
 * Configures Entity Framework 6 code-first migrations for AppDbContext and fills the database with
 * sample data. The constructor only switches automatic migrations off. Seed calls AddOrUpdate on
 * three sets in turn: four employees keyed by Email, three stock cards keyed by Nazev (one of them
 * carrying five products), and two subjects keyed by Jmeno. Every seeded employee, card, product
 * and subject stamps DatumVytvoreni and DatumUpravy with DateTime.UtcNow and sets both VytvorilId
 * and UpravilId to 1. No seeded entity sets an id of its own.
 */
namespace AutomatizovanySklad.Core.Migrations
{
    using Entity;
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    /// <summary>
    /// Migration settings for AppDbContext. EF runs Seed below after migrations are applied, so the
    /// sample data is written on every database update: rows found by their e-mail or name are set
    /// back to the sample values, the others are added.
    /// </summary>
    internal sealed class Configuration : DbMigrationsConfiguration<AutomatizovanySklad.Core.AppDbContext>
    {
        public Configuration()
        {
            // Update-Database then applies only explicit migration classes; a model change without
            // one is not turned into schema changes automatically, so after editing the entity
            // classes a new migration has to be added before updating.
            AutomaticMigrationsEnabled = false;
        }

        /// <summary>
        /// EF calls this after migrating and saves the context once it returns, so the three
        /// AddOrUpdate calls need no SaveChanges of their own. Because AddOrUpdate writes the given
        /// values over a matched row, every run resets DatumVytvoreni to the current time and
        /// VytvorilId to 1 on existing sample rows. Each UtcNow call is evaluated separately, so
        /// the two dates of one entity can differ slightly.
        /// </summary>
        protected override void Seed(AutomatizovanySklad.Core.AppDbContext context)
        {
            // The Email lambda is the match key: a row whose Email equals a sample one gets the
            // sample's values, so changes made to it elsewhere are replaced on the next update.
            // Changing an address here inserts a new employee and leaves the row with the old
            // address as it is. Three of the four samples are Vedouci; Karel is the only Skladnik.
            context.Zamestnanci.AddOrUpdate(z => z.Email,
                new Zamestnanec{
                    Email = "pavel@posta.example",
                    Jmeno = "Pavel",
                    Prijmeni = "Novotný",
                    TypZamestnance = TypZamestnance.Vedouci,
                    DatumUpravy = DateTime.UtcNow,
                    DatumVytvoreni = DateTime.UtcNow,
                    UpravilId = 1,
                    VytvorilId = 1,
                    JeAktivni = true
                },
                new Zamestnanec
                {
                    Email = "karel@posta.example",
                    Jmeno = "Karel",
                    Prijmeni = "Svoboda",
                    TypZamestnance = TypZamestnance.Skladnik,
                    DatumUpravy = DateTime.UtcNow,
                    DatumVytvoreni = DateTime.UtcNow,
                    UpravilId = 1,
                    VytvorilId = 1,
                    JeAktivni = true
                },
                new Zamestnanec
                {
                    Email = "dvorakstavby@posta.example",
                    Jmeno = "Josef",
                    Prijmeni = "Dvořák",
                    TypZamestnance = TypZamestnance.Vedouci,
                    Poznamka = "Bosssssssssss",
                    DatumUpravy = DateTime.UtcNow,
                    DatumVytvoreni = DateTime.UtcNow,
                    UpravilId = 1,
                    VytvorilId = 1,
                    JeAktivni = true
                },
                new Zamestnanec
                {
                    Email = "jana@posta.example",
                    Jmeno = "Jana",
                    Prijmeni = "Černá",
                    TypZamestnance = TypZamestnance.Vedouci,
                    Poznamka = "Example",
                    DatumUpravy = DateTime.UtcNow,
                    DatumVytvoreni = DateTime.UtcNow,
                    UpravilId = 1,
                    VytvorilId = 1,
                    JeAktivni = true
                }
            );

            // Three active stock cards. Only Polystyrén gets a product list, and its Pocet of 1010 equals
            // the sum of its five receipts (10 + 100 + 200 + 300 + 400). Kladiva and Lopaty set
            // only MaxPocet and leave Pocet at its default.
            context.Karty.AddOrUpdate(k => k.Nazev,
                new Karta
                {
                    Nazev = "Polystyrén",
                    JeAktivni = true,
                    Pocet = 1010,
                    MaxPocet = 2000,
                    DatumUpravy = DateTime.UtcNow,
                    DatumVytvoreni = DateTime.UtcNow,
                    UpravilId = 1,
                    VytvorilId = 1,
                    SeznamProduktu = new System.Collections.Generic.List<Produkt>() 
                    {
                        new Produkt()
                        {
                            // Each of the five products is a Prijem with its own Pocet and Cena,
                            // and Cena takes double literals such as 75.90. The card's Pocet is
                            // not computed from them here: 1010 is written by hand, so changing
                            // any product's Pocet needs that figure changed too to keep the two
                            // equal. The products set no reference to their card; the link comes
                            // only from sitting in its SeznamProduktu.
                            Pocet = 10,
                            Cena = 500,
                            DatumUpravy = DateTime.UtcNow,
                            DatumVytvoreni = DateTime.UtcNow,
                            UpravilId = 1,
                            VytvorilId = 1,
                            TypTransakce = TypTransakce.Prijem
                        },
                        new Produkt()
                        {
                            Pocet = 100,
                            Cena = 75.90,
                            DatumUpravy = DateTime.UtcNow,
                            DatumVytvoreni = DateTime.UtcNow,
                            UpravilId = 1,
                            VytvorilId = 1,
                            TypTransakce = TypTransakce.Prijem
                        },
                       new Produkt()
                        {
                            Pocet = 200,
                            Cena = 80,
                            DatumUpravy = DateTime.UtcNow,
                            DatumVytvoreni = DateTime.UtcNow,
                            UpravilId = 1,
                            VytvorilId = 1,
                            TypTransakce = TypTransakce.Prijem
                        },
                        new Produkt()
                        {
                            Pocet = 300,
                            Cena = 20.90,
                            DatumUpravy = DateTime.UtcNow,
                            DatumVytvoreni = DateTime.UtcNow,
                            UpravilId = 1,
                            VytvorilId = 1,
                            TypTransakce = TypTransakce.Prijem
                        },
                        new Produkt()
                        {
                            Pocet = 400,
                            Cena = 40,
                            DatumUpravy = DateTime.UtcNow,
                            DatumVytvoreni = DateTime.UtcNow,
                            UpravilId = 1,
                            VytvorilId = 1,
                            TypTransakce = TypTransakce.Prijem
                        }
                    }
                },
                new Karta
                {
                    Nazev = "Kladiva",
                    JeAktivni = true,
                    MaxPocet = 150,
                    DatumUpravy = DateTime.UtcNow,
                    DatumVytvoreni = DateTime.UtcNow,
                    UpravilId = 1,
                    VytvorilId = 1,
                },
                new Karta
                {
                    Nazev = "Lopaty",
                    JeAktivni = true,
                    MaxPocet = 60,
                    DatumUpravy = DateTime.UtcNow,
                    DatumVytvoreni = DateTime.UtcNow,
                    UpravilId = 1,
                    VytvorilId = 1,
                }
            );

            // Subjects are told apart only by Jmeno, so renaming one here adds a new subject
            // instead of updating the old one. Each carries a nested Adresa and Kontakt built
            // inline, and neither of those has audit stamps of its own. The names Pavel and Karel
            // also appear among the employees, but the two sets are separate and nothing here
            // links them.
            context.Subjekty.AddOrUpdate(s => s.Jmeno,
                new Subjekt
                {
                    DatumUpravy = DateTime.UtcNow,
                    DatumVytvoreni = DateTime.UtcNow,
                    UpravilId = 1,
                    VytvorilId = 1,
                    Adresa = new Adresa
                    {
                        Cislo = "221",
                        Mesto = "Horní Lhota",
                        Ulice = "Lipová"
                    },
                    JeAktivni = true,
                    Jmeno = "Pavel",
                    Poznamka = "Smradlavá noha",
                    Kontakt = new Kontakt
                    {
                        Email = "pavel.novotny@firma.example",
                        Telefon = "700 000 001",
                        Webovky = "www.firma-a.example"
                    }
                },
                new Subjekt
                {
                    DatumUpravy = DateTime.UtcNow,
                    DatumVytvoreni = DateTime.UtcNow,
                    UpravilId = 1,
                    VytvorilId = 1,
                    Adresa = new Adresa
                    {
                        Cislo = "100",
                        Mesto = "Dolní Lhota",
                        Ulice = "Polní",
                    },
                    JeAktivni = true,
                    Jmeno = "Karel",
                    Poznamka = "Bolavá noha",
                    Kontakt = new Kontakt
                    {
                        Email = "karel@firma.example",
                        Telefon = "700 000 002",
                        Webovky = "www.firma-b.example"
                    }
                }
            );
        }
    }
}
