/*
 * Builds the database schema step of the Migrace migration. Up creates eight tables with identity
 * keys, links them through nullable foreign-key columns that each get an index, and adds two
 * unique email indexes. Down removes all of this in reverse dependency order. Entity Framework's
 * migrator runs Up when it applies this migration and Down when it rolls it back. Both methods use
 * only schema operations, so no row data is copied or converted. The migration Id and target model
 * come from the partial half of the class in the designer file.
 */
namespace AutomatizovanySklad.Core.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Migrace : DbMigration
    {
        /// <summary>
        /// Each CreateTable call chains PrimaryKey, ForeignKey and Index calls, which queue more
        /// operations for the same table. A column builder without nullable: false gives a column
        /// that allows NULL. A string builder without maxLength gives an unbounded text column.
        /// </summary>
        public override void Up()
        {
            // Adresas has no outgoing links and is referenced only by Subjekts.Adresa_Id. PSC
            // allows at most 5 characters, so the database rejects a longer value when it is
            // saved.
            CreateTable(
                "dbo.Adresas",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Stat = c.String(maxLength: 100),
                        Mesto = c.String(maxLength: 100),
                        Ulice = c.String(maxLength: 100),
                        PSC = c.String(maxLength: 5),
                    })
                .PrimaryKey(t => t.Id);
            
            // Subjekt_Id is nullable, so a delivery note can exist without a subject. VydalId is a
            // plain required int with no foreign key, so the database never checks its value
            // against another table. Cislo has no length limit.
            CreateTable(
                "dbo.DodaciLists",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Cislo = c.String(),
                        Typ = c.Int(nullable: false),
                        Datum = c.DateTime(nullable: false),
                        PocetPolozek = c.Int(nullable: false),
                        ZadatelCas = c.DateTime(),
                        VydalId = c.Int(nullable: false),
                        Subjekt_Id = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Subjekts", t => t.Subjekt_Id)
                .Index(t => t.Subjekt_Id);
            
            // Produkts has three optional links, Soubor_Id, DodaciList_Id and Karta_Id, and each
            // has its own foreign key and index. DodaciListUvolnil and DodaciListVydal are plain
            // ints with no constraint. DatumVydani is the only date in this table that may be
            // NULL.
            CreateTable(
                "dbo.Produkts",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Nazev = c.String(maxLength: 100),
                        Cena = c.Double(nullable: false),
                        DodaciListUvolnil = c.Int(nullable: false),
                        DodaciListVydal = c.Int(nullable: false),
                        DodaciListCas = c.DateTime(nullable: false),
                        MnozstviPozadovano = c.Int(nullable: false),
                        DatumVydani = c.DateTime(),
                        MnozstviVydano = c.Int(nullable: false),
                        Sarze = c.Int(nullable: false),
                        Verze = c.Int(nullable: false),
                        DodaciList_Id = c.Int(),
                        Karta_Id = c.Int(),
                        Soubor_Id = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Soubors", t => t.Soubor_Id)
                .ForeignKey("dbo.DodaciLists", t => t.DodaciList_Id)
                .ForeignKey("dbo.Kartas", t => t.Karta_Id)
                .Index(t => t.Soubor_Id)
                .Index(t => t.DodaciList_Id)
                .Index(t => t.Karta_Id);
            
            // Soubor is a Binary column with no length, so file content is stored inline in the
            // row without a size cap. DodaciList_Id ties a file to at most one delivery note.
            CreateTable(
                "dbo.Soubors",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Nazev = c.String(maxLength: 255),
                        Typ = c.String(maxLength: 100),
                        Soubor = c.Binary(),
                        DodaciList_Id = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.DodaciLists", t => t.DodaciList_Id)
                .Index(t => t.DodaciList_Id);
            
            // Subjekts points to Adresas, Kontakts and Kartas through three nullable keys. Upravil
            // and Vytvoril are required ints with no foreign key, while Vytvoreno may be NULL even
            // though Upraveno may not.
            CreateTable(
                "dbo.Subjekts",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Nazev = c.String(maxLength: 100),
                        ICO = c.String(maxLength: 100),
                        DIC = c.String(maxLength: 100),
                        FIleName = c.String(maxLength: 255),
                        Upravil = c.Int(nullable: false),
                        Upraveno = c.DateTime(nullable: false),
                        Vytvoril = c.Int(nullable: false),
                        Vytvoreno = c.DateTime(),
                        Verze = c.Int(nullable: false),
                        Aktivni = c.Boolean(nullable: false),
                        Adresa_Id = c.Int(),
                        Kontakt_Id = c.Int(),
                        Karta_Id = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Adresas", t => t.Adresa_Id)
                .ForeignKey("dbo.Kontakts", t => t.Kontakt_Id)
                .ForeignKey("dbo.Kartas", t => t.Karta_Id)
                .Index(t => t.Adresa_Id)
                .Index(t => t.Kontakt_Id)
                .Index(t => t.Karta_Id);
            
            // EmailIndex is unique, so inserting or updating a second contact with the same Email
            // fails with a database error. On SQL Server a NULL also counts as a value in a unique
            // index, so only one contact may have no email.
            CreateTable(
                "dbo.Kontakts",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ObchodniJmeno = c.String(maxLength: 100),
                        Telefon = c.String(maxLength: 20),
                        Email = c.String(maxLength: 100),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Email, unique: true, name: "EmailIndex");
            
            // Kartas is the target of both Produkts.Karta_Id and Subjekts.Karta_Id.
            // MinimalniPocetProduktu is optional, whereas CelkovyPocetProduktu must always have a
            // value.
            CreateTable(
                "dbo.Kartas",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Nazev = c.String(maxLength: 100),
                        CelkovyPocetProduktu = c.Int(nullable: false),
                        MinimalniPocetProduktu = c.Int(),
                        Upraveno = c.DateTime(nullable: false),
                        UpRavidId = c.Int(nullable: false),
                        Vytvroeno = c.DateTime(),
                        VytvoridId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // Zamestnanecs has no foreign keys in either direction. ZamestnanecEmailIndex makes
            // Email unique among employees, with emails up to 255 characters.
            CreateTable(
                "dbo.Zamestnanecs",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Jmeno = c.String(maxLength: 100),
                        Prijmeni = c.String(maxLength: 100),
                        Email = c.String(maxLength: 255),
                        Heslo = c.String(maxLength: 100),
                        Upravil = c.Int(nullable: false),
                        Upraveno = c.DateTime(nullable: false),
                        Vytvoril = c.Int(nullable: false),
                        Vytvoreno = c.DateTime(),
                        Verze = c.Int(nullable: false),
                        Aktivni = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Email, unique: true, name: "ZamestnanecEmailIndex");
            
        }
        
        /// <summary>
        /// Down runs in three stages: foreign keys first, then indexes, then tables. SQL Server
        /// refuses to drop a table while a foreign key in another table still references it.
        /// </summary>
        public override void Down()
        {
            // Each foreign key is identified by its dependent table, its column and its principal
            // table, which matches how Up declared it. All eight keys from Up are dropped here.
            DropForeignKey("dbo.Subjekts", "Karta_Id", "dbo.Kartas");
            DropForeignKey("dbo.Produkts", "Karta_Id", "dbo.Kartas");
            DropForeignKey("dbo.DodaciLists", "Subjekt_Id", "dbo.Subjekts");
            DropForeignKey("dbo.Subjekts", "Kontakt_Id", "dbo.Kontakts");
            DropForeignKey("dbo.Subjekts", "Adresa_Id", "dbo.Adresas");
            DropForeignKey("dbo.Soubors", "DodaciList_Id", "dbo.DodaciLists");
            DropForeignKey("dbo.Produkts", "DodaciList_Id", "dbo.DodaciLists");
            DropForeignKey("dbo.Produkts", "Soubor_Id", "dbo.Soubors");
            // The two unique indexes are dropped by the names given in Up. The remaining indexes
            // are dropped by column list, from which Entity Framework derives the same default
            // names it used when creating them.
            DropIndex("dbo.Zamestnanecs", "ZamestnanecEmailIndex");
            DropIndex("dbo.Kontakts", "EmailIndex");
            DropIndex("dbo.Subjekts", new[] { "Karta_Id" });
            DropIndex("dbo.Subjekts", new[] { "Kontakt_Id" });
            DropIndex("dbo.Subjekts", new[] { "Adresa_Id" });
            DropIndex("dbo.Soubors", new[] { "DodaciList_Id" });
            DropIndex("dbo.Produkts", new[] { "Karta_Id" });
            DropIndex("dbo.Produkts", new[] { "DodaciList_Id" });
            DropIndex("dbo.Produkts", new[] { "Soubor_Id" });
            DropIndex("dbo.DodaciLists", new[] { "Subjekt_Id" });
            // Once every constraint is gone, the order of the table drops no longer matters. Each
            // of the eight tables is dropped together with all of its rows.
            DropTable("dbo.Zamestnanecs");
            DropTable("dbo.Kartas");
            DropTable("dbo.Kontakts");
            DropTable("dbo.Subjekts");
            DropTable("dbo.Soubors");
            DropTable("dbo.Produkts");
            DropTable("dbo.DodaciLists");
            DropTable("dbo.Adresas");
        }
    }
}
