/*
 * Integration tests for the Karta pages. Each test drives the running application through a
 * logged-in Prohlizec session from the shared Aplikace fixture and checks the returned HTML or
 * plain-text answers. Most tests create their own card with aplikace.VytvorKartu, so the seeded
 * card 1 and its five products keep the state that the list and detail tests read. Stock shows as
 * "count/max" text, so each expected figure follows from the quantities posted before it.
 */
using System.Text;
using Xunit;

namespace Web.Tests;

[Collection("Aplikace")]
public class KartaTests(Aplikace aplikace)
{
    /// <summary>
    /// Refusal text on the detail page when a stock movement is rejected. It is expected for both
    /// an inbound and an outbound attempt.
    /// </summary>
    private const string Odmitnuti = "Produkt není na skladě nebo byl přesáhnut maximální skladový prostor";

    [Fact]
    public void SeznamUkazeUkazkoveKarty()
    {
        aplikace.AktualizujDatabazi();
        var stranka = aplikace.Prihlas("karel@posta.example").Get("/Karta/Index");
        // Single instead of Contains: the seeded name must appear in exactly one table cell, so a
        // duplicated row fails here.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(stranka, "<td>Polystyrén</td>"));
        Assert.Contains("<td>1010/2000</td>", stranka);
        Assert.Contains("<td>Kladiva</td>", stranka);
        Assert.Contains("<td>Lopaty</td>", stranka);
    }

    [Fact]
    public void VytvoreniKartyAKontrolaNazvu()
    {
        var id = aplikace.VytvorKartu("Hřebíky", 500);
        var vedouci = aplikace.Prihlas("jana@posta.example");
        var detail = vedouci.Get("/Karta/Detail/" + id);
        Assert.Contains("Paleta", detail);
        Assert.Contains("0/500", detail);
        // These endpoints answer "true" when the name is free. A newly created name is "false" for
        // a new card but "true" when checked against its own id. A name held by another card is
        // "false".
        Assert.Equal("false", vedouci.Get("/Karta/ExistujeKartaVytvoreni?nazev=Hřebíky"));
        Assert.Equal("true", vedouci.Get("/Karta/ExistujeKartaVytvoreni?nazev=Šrouby"));
        Assert.Equal("true", vedouci.Get($"/Karta/ExistujeKartaEditace?nazev=Hřebíky&id={id}"));
        Assert.Equal("false", vedouci.Get($"/Karta/ExistujeKartaEditace?nazev=Polystyrén&id={id}"));
    }

    [Fact]
    public void EditaceKartyZachovaAutora()
    {
        var id = aplikace.VytvorKartu("Pilky", 40);
        var vedouci = aplikace.Prihlas("jana@posta.example");
        var formular = vedouci.Get("/Karta/Editovat/" + id);
        // The hidden and read-only fields are copied from the fetched form, so the post keeps the
        // stored values. Only name, unit and maximum are replaced.
        var pole = new[] { "Id", "Pocet", "DatumVytvoreni", "VytvorilId", "DatumUpravy", "UpravilId" }
            .Select(p => (p, Prohlizec.Hodnota(formular, p))).Append(("Nazev", "Pilky")).Append(("MernaJednotka", "1")).Append(("MaxPocet", "45"));
        var seznam = vedouci.Post("/Karta/Editovat", pole.ToArray());
        Assert.Contains("Karta byla úspěšně editována.", seznam);
        var detail = vedouci.Get("/Karta/Detail/" + id);
        Assert.Contains("0/45", detail);
        Assert.Contains("Balík", detail);
        Assert.Contains(" - Jana Černá", detail);
        // The author id on the form after saving must equal the one read before, so editing does
        // not reassign the creator.
        Assert.Equal(Prohlizec.Hodnota(formular, "VytvorilId"), Prohlizec.Hodnota(vedouci.Get("/Karta/Editovat/" + id), "VytvorilId"));
    }

    [Fact]
    public void SmazaniKarty()
    {
        var id = aplikace.VytvorKartu("Kolečka", 10);
        var seznam = aplikace.Prihlas("jana@posta.example").PostZeStranky("/Karta/Index", "/Karta/Smazat/" + id);
        Assert.Contains("Karta byla úspěšně smazána.", seznam);
        Assert.DoesNotContain("Kolečka", seznam);
    }

    [Fact]
    public void DetailUkazeProduktyKarty()
    {
        var detail = aplikace.Prihlas("karel@posta.example").Get("/Karta/Detail/1");
        Assert.Contains("<td>75.9</td>", detail);
        Assert.Contains("<td>7590</td>", detail);
        // Split yields one more piece than there are separators, so subtracting 1 counts the edit
        // links: card 1 must list exactly five products.
        Assert.Equal(5, detail.Split("EditovatProdukt?idKarty=1&idProduktu=").Length - 1);
    }

    [Fact]
    public void PridaniProduktuSPrilohouAHranice()
    {
        var id = aplikace.VytvorKartu("Hadice", 10);
        var skladnik = aplikace.Prihlas("karel@posta.example");
        var obsah = Encoding.UTF8.GetBytes("dodací podmínky");
        var detail = skladnik.PostSoubor("/Karta/VytvorProdukt", "upload", "podminky.txt", obsah, ("KartaId", id.ToString()), ("Kod", "H-1"),
            ("Cena", "25"), ("Pocet", "12"), ("TypTransakce", "0"));
        Assert.Contains("Produkt byl úspěšně vytvořen.", detail);
        // The first inbound 12 is accepted even though the card maximum is 10, giving 12/10.
        Assert.Contains("12/10", detail);
        var produkt = Prohlizec.Id(detail, "Stáhnout podminky.txt", "idProduktu");
        Assert.Equal(obsah, skladnik.Stahni($"/Karta/Stahnout?idKarty={id}&idProduktu={produkt}"));

        // With 12 stored, one more inbound unit is refused. An outbound 13 would go below zero and
        // is refused too, so the count stays 12/10 with a single product row.
        detail = skladnik.PridejProdukt(id, 1, "0");
        Assert.Contains(Odmitnuti, detail);
        detail = skladnik.PridejProdukt(id, 13, "1");
        Assert.Contains(Odmitnuti, detail);
        Assert.Contains("12/10", detail);
        Assert.Equal(1, detail.Split("EditovatProdukt?").Length - 1);
    }

    [Fact]
    public void EditaceASmazaniProduktu()
    {
        var id = aplikace.VytvorKartu("Lana", 100);
        var skladnik = aplikace.Prihlas("karel@posta.example");
        var detail = skladnik.PridejProdukt(id, 50, "0");
        var produkt = Prohlizec.Id(detail, "<td>K50</td>", "idProduktu");
        var formular = skladnik.Get($"/Karta/EditovatProdukt?idKarty={id}&idProduktu={produkt}");
        var pole = new[] { "Id", "KartaId", "DatumVytvoreni", "VytvorilId", "DatumUpravy", "UpravilId", "Kod", "Cena" }
            .Select(p => (p, Prohlizec.Hodnota(formular, p))).Append(("Pocet", "70")).Append(("TypTransakce", "0"));
        detail = skladnik.Post("/Karta/EditovatProdukt", pole.ToArray());
        Assert.Contains("Produkt byl úspěšně editován.", detail);
        Assert.Contains("70/100", detail);

        // Deleting the product takes its 70 units back off the card, returning the count to 0/100.
        detail = skladnik.PostZeStranky("/Karta/Detail/" + id, $"/Karta/SmazatProdukt?idKarty={id}&idProduktu={produkt}");
        Assert.Contains("Produkt byl úspěšně smazán.", detail);
        Assert.Contains("0/100", detail);
    }
}
