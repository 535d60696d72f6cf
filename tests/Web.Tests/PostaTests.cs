/*
 * Checks the e-mail the application sends, read from aplikace.Posta(). One test covers an order
 * sent from a card with an attachment, the other the stock warnings that go to the three managers
 * in Vedouci.
 */
using System.Text;
using Xunit;

namespace Web.Tests;

[Collection("Aplikace")]
public class PostaTests(Aplikace aplikace)
{
    private static readonly string[] Vedouci = ["pavel@posta.example", "dvorakstavby@posta.example", "jana@posta.example"];

    [Fact]
    public void ObjednavkaDorazi()
    {
        // A fresh Guid makes the text unique, so Assert.Single finds exactly this message among
        // all collected mail.
        var text = "Objednávám 100 kusů, č. " + Guid.NewGuid();
        var stranka = aplikace.Prihlas("karel@posta.example").PostSoubor("/Karta/Objednat", "fileUploader", "objednavka.txt",
            Encoding.UTF8.GetBytes("příloha objednávky"), ("VybranySubjektId", "2"), ("VybranaKartaId", "1"), ("Text", text));
        Assert.Contains("Email byl úspěšně odeslán.", stranka);
        // Match is empty when no error text is on the page; otherwise that text becomes the
        // assertion message.
        var chyba = System.Text.RegularExpressions.Regex.Match(stranka, "Chyba internetu[^<]*").Value;
        Assert.True(chyba.Length == 0, chyba);
        var zprava = Assert.Single(aplikace.Posta(), z => z.Contains(text));
        Assert.Contains("To: karel@firma.example", zprava);
        Assert.Contains("filename=objednavka.txt", zprava);
        Assert.Contains("příloha objednávky", zprava);
    }

    [Fact]
    public void UpozorneniNaPretizeniAMaleZasoby()
    {
        var id = aplikace.VytvorKartu("Cement", 10);
        var skladnik = aplikace.Prihlas("karel@posta.example");

        // Filling the card to its maximum of 10 mails each manager about overload, but not the
        // warehouse account that made the movement.
        skladnik.PridejProdukt(id, 10, "0");
        var pretizeni = aplikace.Posta().Where(z => z.Contains("Přetížení skladu u skladové karty Cement !")).ToList();
        Assert.All(Vedouci, email => Assert.Contains(pretizeni, z => z.Contains("To: " + email)));
        Assert.DoesNotContain(pretizeni, z => z.Contains("To: karel@posta.example"));

        // Taking out 7 leaves 3 and sends no low-stock mail; taking 1 more leaves 2, which does.
        skladnik.PridejProdukt(id, 7, "1");
        Assert.DoesNotContain(aplikace.Posta(), z => z.Contains("Malé zásoby u skladové karty Cement !"));
        skladnik.PridejProdukt(id, 1, "1");
        var male = aplikace.Posta().Where(z => z.Contains("Malé zásoby u skladové karty Cement !")).ToList();
        Assert.All(Vedouci, email => Assert.Contains(male, z => z.Contains("To: " + email)));
    }
}
