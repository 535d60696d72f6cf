/*
 * Tests notes end to end through the shared running application: saving, taken codes, stock
 * shortfall, editing, deletion and invoice files. Cards come from the manager account through
 * Aplikace.VytvorKartu, notes are saved by Uloz as a form post that answers in JSON, and stock is
 * read back with Aplikace.Stav as "Pocet/MaxPocet" from the card list. Because every test shares
 * one database, each test makes cards with names of its own, and Stav matches the first row with
 * that name. The expected stock in each test follows from the order of its own posts.
 */
using System.Text;
using System.Text.Json;
using Xunit;

namespace Web.Tests;

[Collection("Aplikace")]
public class DodaciListTests(Aplikace aplikace)
{
    /// <summary>Posts a note as the create page does; typ 0 = receipt, 1 = issue; each line is (card, count).</summary>
    private static JsonElement Uloz(Prohlizec skladnik, string kod, int typ, params (int Karta, int Pocet)[] radky)
    {
        var pole = new List<(string, string)> { ("KodDodacihoListu", kod), ("TypTransakce", typ.ToString()), ("VybranySubjektId", "1") };
        for (var i = 0; i < radky.Length; i++)
        {
            // Indexed names such as Zaznamy[0].VybranaKartaId let the model binder build one line
            // per tuple; each line gets the item code kod-i, e.g. "dl-edit-0", and price 10.
            pole.Add(($"Zaznamy[{i}].VybranaKartaId", radky[i].Karta.ToString()));
            pole.Add(($"Zaznamy[{i}].ProduktModel.Kod", $"{kod}-{i}"));
            pole.Add(($"Zaznamy[{i}].ProduktModel.Cena", "10"));
            pole.Add(($"Zaznamy[{i}].ProduktModel.Pocet", radky[i].Pocet.ToString()));
        }
        // An answer that is not JSON, such as an HTML page, makes Parse throw a JsonException,
        // which VytvoreniSeDvemaRadky relies on.
        return JsonDocument.Parse(skladnik.Post("/DodaciList/UlozDodaciList", pole.ToArray())).RootElement;
    }

    /// <summary>
    /// The Id is the last "/" segment of the answer's Url, e.g. a Url ending in "/7" gives 7.
    /// </summary>
    private static int IdZAdresy(JsonElement odpoved) => int.Parse(odpoved.GetProperty("Url").GetString().Split('/').Last());

    [Fact]
    public void VytvoreniSeDvemaRadky()
    {
        int kladivo = aplikace.VytvorKartu("Palice", 100), lopata = aplikace.VytvorKartu("Rýče", 100);
        var skladnik = aplikace.Prihlas("karel@posta.example");
        var odpoved = Uloz(skladnik, "dl-dva", 0, (kladivo, 30), (lopata, 20));
        Assert.Equal("provedeno", odpoved.GetProperty("Status").GetString());
        var detail = skladnik.Get(odpoved.GetProperty("Url").GetString());
        Assert.Contains("<td>Palice</td>", detail);
        Assert.Contains("<td>Rýče</td>", detail);
        // 500 = 30 × 10 + 20 × 10, since Uloz gives every line the price 10.
        Assert.Contains("Celková cena dodacího listu: 500", detail);
        // Both cards start empty, so the receipt (type 0) leaves each card at its line's count.
        Assert.Equal("30/100", aplikace.Stav("Palice"));
        Assert.Equal("20/100", aplikace.Stav("Rýče"));
        Assert.Contains("<td>dl-dva</td>", skladnik.Get("/DodaciList/Index"));

        var vedouci = aplikace.Prihlas("jana@posta.example");
        // The manager's post must not answer with JSON; unchanged stock and an unchanged list show
        // that nothing was saved.
        Assert.ThrowsAny<JsonException>(() => Uloz(vedouci, "dl-vedouci", 0, (kladivo, 5)));
        Assert.Equal("30/100", aplikace.Stav("Palice"));
        Assert.DoesNotContain("dl-vedouci", skladnik.Get("/DodaciList/Index"));
    }

    [Fact]
    public void ObsazenyKodANedostatekSeNeulozi()
    {
        var karta = aplikace.VytvorKartu("Trubky", 50);
        var skladnik = aplikace.Prihlas("karel@posta.example");
        Assert.Equal("provedeno", Uloz(skladnik, "dl-kod", 0, (karta, 10)).GetProperty("Status").GetString());
        // The same code again, and also in upper case, gives "neplatnyNazev", so codes are
        // compared ignoring case.
        Assert.Equal("neplatnyNazev", Uloz(skladnik, "dl-kod", 0, (karta, 10)).GetProperty("Status").GetString());
        Assert.Equal("neplatnyNazev", Uloz(skladnik, "DL-KOD", 0, (karta, 10)).GetProperty("Status").GetString());
        // An issue of 5 + 11 = 16 from a card holding 10 is refused as a whole, even though the 5
        // alone would fit: stock stays 10/50 and the note is not listed.
        Assert.Equal("nedostatek", Uloz(skladnik, "dl-moc", 1, (karta, 5), (karta, 11)).GetProperty("Status").GetString());
        Assert.Equal("10/50", aplikace.Stav("Trubky"));
        Assert.DoesNotContain("dl-moc", skladnik.Get("/DodaciList/Index"));
        // The check answers "true" only for a free code; the taken code gives "false" in either
        // case.
        Assert.Equal("false", skladnik.Get("/DodaciList/ExistujeDodaciListVytvor?kodDodacihoListu=dl-kod"));
        Assert.Equal("false", skladnik.Get("/DodaciList/ExistujeDodaciListVytvor?kodDodacihoListu=DL-KOD"));
        Assert.Equal("true", skladnik.Get("/DodaciList/ExistujeDodaciListVytvor?kodDodacihoListu=dl-volny"));
    }

    [Fact]
    public void EditaceTypuAProduktu()
    {
        var karta = aplikace.VytvorKartu("Dlaždice", 100);
        var skladnik = aplikace.Prihlas("karel@posta.example");
        // Receipts of 50 and 20 leave the card at 70/100 before the edit.
        Uloz(skladnik, "dl-zaklad", 0, (karta, 50));
        var id = IdZAdresy(Uloz(skladnik, "dl-edit", 0, (karta, 20)));
        var formular = skladnik.Get("/DodaciList/Editovat/" + id);
        // The edit check leaves out the note's own Id: another note's code counts as taken, while
        // its own code counts as free.
        Assert.Equal("false", skladnik.Get($"/DodaciList/ExistujeDodaciListEditace?kodDodacihoListu=dl-zaklad&id={id}"));
        Assert.Equal("true", skladnik.Get($"/DodaciList/ExistujeDodaciListEditace?kodDodacihoListu=dl-edit&id={id}"));
        // The edit form's hidden values go back unchanged, with the type turned to issue (1) and
        // the subject to 2.
        var pole = new[] { "Id", "DatumVytvoreni", "VytvorilId", "DatumUpravy", "UpravilId" }.Select(p => (p, Prohlizec.Hodnota(formular, p)))
            .Append(("TypTransakce", "1")).Append(("VybranySubjektId", "2"));
        var vedouci = aplikace.Prihlas("jana@posta.example");
        // The manager's edit must be ignored, so the code "dl-vedouci" never appears.
        vedouci.Post("/DodaciList/Editovat", pole.Append(("KodDodacihoListu", "dl-vedouci")).ToArray());
        Assert.DoesNotContain("dl-vedouci", skladnik.Get("/DodaciList/Index"));
        // Turning the receipt of 20 into an issue changes stock from 50 + 20 = 70 to 50 − 20 = 30.
        Assert.Contains("Dodací list byl úspěšně editován.", skladnik.Post("/DodaciList/Editovat", pole.Append(("KodDodacihoListu", "dl-edit")).ToArray()));
        Assert.Equal("30/100", aplikace.Stav("Dlaždice"));
        Assert.Matches(@"typ transakce:\s+Prodej", skladnik.Get("/DodaciList/Detail/" + id));
        Assert.Contains("selected=\"selected\" value=\"2\"", skladnik.Get("/DodaciList/Editovat/" + id));

        // Takes the digits after "idProduktu=" or "idProduktu/" in the first such link following
        // the item code "dl-edit-0".
        var produkt = Prohlizec.Id(skladnik.Get("/DodaciList/Detail/" + id), "dl-edit-0", "idProduktu");
        var polozka = skladnik.Get($"/DodaciList/EditovatProdukt?idKarty={karta}&idProduktu={produkt}");
        // The item form's values go back unchanged, except for the type, which is set to receipt
        // (0).
        var polePolozky = new[] { "Id", "KartaId", "DatumVytvoreni", "VytvorilId", "DatumUpravy", "UpravilId", "Kod", "Cena", "Pocet" }
            .Select(p => (p, Prohlizec.Hodnota(polozka, p))).Append(("TypTransakce", "0"));
        vedouci.Post("/DodaciList/EditovatProdukt", polePolozky.ToArray());
        Assert.Equal("30/100", aplikace.Stav("Dlaždice"));
        // Only the storekeeper's post takes effect: the item becomes a receipt again, so 50 + 20 =
        // 70.
        Assert.Contains("Produkt byl úspěšně editován.", skladnik.Post("/DodaciList/EditovatProdukt", polePolozky.ToArray()));
        Assert.Equal("70/100", aplikace.Stav("Dlaždice"));
    }

    [Fact]
    public void SmazaniVratiZasobyNeboSeOdmitne()
    {
        var karta = aplikace.VytvorKartu("Cihly", 100);
        var skladnik = aplikace.Prihlas("karel@posta.example");
        // Receipt 40, then issue 30, leaves 10.
        var prijem = IdZAdresy(Uloz(skladnik, "dl-prijem", 0, (karta, 40)));
        var vydej = IdZAdresy(Uloz(skladnik, "dl-vydej", 1, (karta, 30)));
        // PostZeStranky sends the list page's anti-forgery token and Referer. Deleting the receipt
        // would take 40 from 10, so it is refused and the note stays listed.
        var seznam = skladnik.PostZeStranky("/DodaciList/Index", "/DodaciList/Smazat/" + prijem);
        Assert.Contains("Nemůžeš smazat dodací list, sklad nemůže jít do mínusu nebo přes maximum!", seznam);
        Assert.Contains("<td>dl-prijem</td>", seznam);
        Assert.Equal("10/100", aplikace.Stav("Cihly"));

        // A plain GET to the delete address must not delete: stock stays 10.
        skladnik.Get("/DodaciList/Smazat/" + vydej);
        Assert.Equal("10/100", aplikace.Stav("Cihly"));
        // Deleting the issue returns its 30: 10 + 30 = 40.
        seznam = skladnik.PostZeStranky("/DodaciList/Index", "/DodaciList/Smazat/" + vydej);
        Assert.Contains("Dodací list byl úspěšně smazán.", seznam);
        Assert.DoesNotContain("dl-vydej", seznam);
        Assert.Equal("40/100", aplikace.Stav("Cihly"));
    }

    [Fact]
    public void FakturyNahratNacistStahnoutSmazat()
    {
        var karta = aplikace.VytvorKartu("Okna", 10);
        var skladnik = aplikace.Prihlas("karel@posta.example");
        var id = IdZAdresy(Uloz(skladnik, "dl-faktury", 0, (karta, 1)));
        var stranka = aplikace.Url + "/DodaciList/PridatFaktury?idListu=" + id;
        // The invoice page must contain "SaveUploadedFile", the address that the upload below
        // posts to.
        Assert.Contains("SaveUploadedFile", skladnik.Get(stranka));
        var obsah = Encoding.UTF8.GetBytes("faktura č. 1");
        // The upload is built by hand: a single part named "file" with a text/plain content type,
        // sent with this note's invoice page as Referer, as a browser sending the form from that
        // page would.
        var nahrani = new HttpRequestMessage(HttpMethod.Post, "/DodaciList/SaveUploadedFile") { Content = new MultipartFormDataContent { { new ByteArrayContent(obsah), "file", "faktura.txt" } } };
        ((MultipartFormDataContent)nahrani.Content).First().Headers.ContentType = new("text/plain");
        nahrani.Headers.Referrer = new Uri(stranka);
        Assert.Contains("faktura.txt", skladnik.Odeslat(nahrani).Content.ReadAsStringAsync().Result);

        // Single requires exactly one invoice on the note.
        var soubor = JsonDocument.Parse(skladnik.Get("/DodaciList/NactiFaktury/" + id)).RootElement.EnumerateArray().Single();
        Assert.Equal("faktura.txt", soubor.GetProperty("NazevSouboru").GetString());
        // The download must return exactly the uploaded bytes.
        Assert.Equal(obsah, skladnik.Stahni("/DodaciList/StahnoutFakturu/" + soubor.GetProperty("Id").GetInt32()));

        var smazat = "/DodaciList/VymazatFakturu/" + soubor.GetProperty("Id").GetInt32();
        // A GET to the delete address with the right Referer comes first; the check after the next
        // post shows that the invoice survives it.
        var smazani = new HttpRequestMessage(HttpMethod.Get, smazat);
        smazani.Headers.Referrer = new Uri(stranka);
        skladnik.Odeslat(smazani);
        // Posting the delete from another note's invoice page sends that page's token and Referer,
        // and the invoice must remain.
        var jinyList = "/DodaciList/PridatFaktury?idListu=" + IdZAdresy(Uloz(skladnik, "dl-jine", 0, (karta, 1)));
        skladnik.PostZeStranky(jinyList, smazat);
        Assert.Contains("faktura.txt", skladnik.Get("/DodaciList/NactiFaktury/" + id));
        // Only a post from this note's own page deletes; it redirects to the invoice page with
        // "IdListu" in its query, and the list becomes "[]".
        skladnik.PostZeStranky(stranka, smazat);
        Assert.Equal("/DodaciList/PridatFaktury?IdListu=" + id, skladnik.Adresa);
        Assert.Equal("[]", skladnik.Get("/DodaciList/NactiFaktury/" + id));
    }
}
