/*
 * Tests for employee administration and how its changes affect logins. Vytvor and Edituj work
 * through a manager's forms. Prihlaseni uses a new Prohlizec with no session, so a login is judged
 * only by where it ends: "/" means accepted, and an address starting with "/Account/Prihlasit"
 * means refused. New accounts log in with "heslo123" in these tests.
 */
using Xunit;

namespace Web.Tests;

[Collection("Aplikace")]
public class ZamestnanecTests(Aplikace aplikace)
{
    /// <summary>A new employee made by a manager through the create form (typ 0 = Skladnik, 1 = Vedouci); the Id.</summary>
    private int Vytvor(string jmeno, string email, int typ)
    {
        var seznam = aplikace.Prihlas("pavel@posta.example").Post("/Zamestnanec/Vytvor", ("Jmeno", jmeno), ("Prijmeni", "Testová"),
            ("Email", email), ("Poznamka", ""), ("TypZamestnance", typ.ToString()));
        return Prohlizec.Id(seznam, email, "/Zamestnanec/Detail");
    }

    /// <summary>Posts the edit form of the employee back with the given e-mail and type.</summary>
    private static string Edituj(Prohlizec prohlizec, int id, string email, int typ)
    {
        var formular = prohlizec.Get("/Zamestnanec/Editovat/" + id);
        // Fields other than e-mail and type are copied from the fetched form, so the post keeps
        // the stored values.
        var pole = new[] { "Id", "DatumVytvoreni", "VytvorilId", "DatumUpravy", "UpravilId", "Jmeno", "Prijmeni" }
            .Select(p => (p, Prohlizec.Hodnota(formular, p))).Append(("Email", email)).Append(("TypZamestnance", typ.ToString()));
        return prohlizec.Post("/Zamestnanec/Editovat", pole.ToArray());
    }

    private string Prihlaseni(string email, string heslo)
    {
        var prohlizec = new Prohlizec(aplikace.Url);
        prohlizec.Post("/Account/Prihlasit", ("Email", email), ("Heslo", heslo));
        return prohlizec.Adresa;
    }

    [Fact]
    public void VytvoreniZamestnance()
    {
        Vytvor("Eva", "eva@posta.example", 0);
        var vedouci = aplikace.Prihlas("pavel@posta.example");
        Assert.Contains("<td>Eva Testová</td>", vedouci.Get("/Zamestnanec/Index"));
        // The endpoint answers "false" for an e-mail already taken and "true" for a free one.
        Assert.Equal("false", vedouci.Get("/Zamestnanec/ExistujeEmailVytvoreni?email=eva@posta.example"));
        Assert.Equal("true", vedouci.Get("/Zamestnanec/ExistujeEmailVytvoreni?email=nova@posta.example"));
    }

    [Fact]
    public void DetailAOsobniDetail()
    {
        Assert.Contains("<dd>Pavel Novotný</dd>", aplikace.Prihlas("jana@posta.example").Get("/Zamestnanec/Detail/1"));
        var osobni = aplikace.Prihlas("karel@posta.example").Get("/Zamestnanec/OsobniDetail");
        Assert.Contains("<dd>Karel Svoboda</dd>", osobni);
        Assert.Contains("<dd>karel@posta.example</dd>", osobni);
    }

    [Fact]
    public void ZmenaTypuZmeniRoliUctu()
    {
        var id = Vytvor("Petr", "petr@posta.example", 0);
        var skladnik = aplikace.Prihlas("petr@posta.example");
        // A type 0 account opening the employee list ends on the login page. StartsWith allows
        // anything after that path.
        skladnik.Get("/Zamestnanec/Index");
        Assert.StartsWith("/Account/Prihlasit", skladnik.Adresa);
        var vedouci = aplikace.Prihlas("pavel@posta.example");
        // When editing, another employee's e-mail counts as taken. The employee's own e-mail,
        // checked with its own id, counts as free.
        Assert.Equal("false", vedouci.Get($"/Zamestnanec/ExistujeEmailEditace?email=karel@posta.example&id={id}"));
        Assert.Equal("true", vedouci.Get($"/Zamestnanec/ExistujeEmailEditace?email=petr@posta.example&id={id}"));
        Assert.Contains("Zaměstnanec byl editován úspěšně.", Edituj(vedouci, id, "petr@posta.example", 1));
        // After the type changes to 1, a fresh login reaches the list, so the account's access
        // follows the employee type.
        var petr = aplikace.Prihlas("petr@posta.example");
        petr.Get("/Zamestnanec/Index");
        Assert.Equal("/Zamestnanec/Index", petr.Adresa);
    }

    [Fact]
    public void ZmenaVlastnihoEmailuOdhlasi()
    {
        var id = Vytvor("Ota", "ota@posta.example", 1);
        var ota = aplikace.Prihlas("ota@posta.example");
        // Ota edits their own record, so changing the e-mail ends the session. Afterwards only the
        // new address logs in, with the same password.
        var stranka = Edituj(ota, id, "ota.novy@posta.example", 1);
        Assert.StartsWith("/Account/Prihlasit", ota.Adresa);
        Assert.Contains("Pro správné fungování se znovu přihlaš, již pod novým loginem.", stranka);
        Assert.Equal("/", Prihlaseni("ota.novy@posta.example", "heslo123"));
        Assert.StartsWith("/Account/Prihlasit", Prihlaseni("ota@posta.example", "heslo123"));
    }

    [Fact]
    public void DeaktivaceOdebereUcet()
    {
        var id = Vytvor("Iva", "iva@posta.example", 0);
        // This login shows the account worked before deactivation, so the refused login at the end
        // comes from the deactivation.
        aplikace.Prihlas("iva@posta.example");
        var seznam = aplikace.Prihlas("pavel@posta.example").PostZeStranky("/Zamestnanec/Index", "/Zamestnanec/Deaktivovat/" + id);
        Assert.Contains("Zaměstnanec byl úspěšně deaktivován.", seznam);
        Assert.DoesNotContain("iva@posta.example", seznam);
        Assert.StartsWith("/Account/Prihlasit", Prihlaseni("iva@posta.example", "heslo123"));
    }

    [Fact]
    public void ZmenaHesla()
    {
        Vytvor("Ema", "ema@posta.example", 0);
        var ema = aplikace.Prihlas("ema@posta.example");
        // An empty password fails validation. A valid one is saved, the session lands on "/", and
        // only the new password logs in afterwards.
        Assert.Contains("The Nové heslo field is required.", ema.Post("/Zamestnanec/ZmenitHeslo", ("Password", "")));
        Assert.Contains("Heslo změněno!", ema.Post("/Zamestnanec/ZmenitHeslo", ("Password", "noveheslo1")));
        Assert.Equal("/", ema.Adresa);
        Assert.Equal("/", Prihlaseni("ema@posta.example", "noveheslo1"));
        Assert.StartsWith("/Account/Prihlasit", Prihlaseni("ema@posta.example", "heslo123"));
    }
}
