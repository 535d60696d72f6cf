/*
 * Tests sign-up, sign-in, sign-out and access by role against the one running application that the
 * "Aplikace" collection fixture starts. Each test drives a Prohlizec, which keeps cookies and
 * follows redirects, and checks both the page text and Adresa, the address the last redirect ended
 * on.
 */
using Xunit;

namespace Web.Tests;

/// <summary>
/// Every class in this collection shares one Aplikace, so one server and one database; xUnit runs
/// the tests of one collection one after another, not in parallel.
/// </summary>
[Collection("Aplikace")]
public class AccountTests(Aplikace aplikace)
{
    [Fact]
    public void RegistraceVedoucihoPrihlasiNaDomovskouStranku()
    {
        // Prihlas registers jana on first use in the fixture and signs in afterwards; either way
        // the test expects the redirect to end on "/".
        var prohlizec = aplikace.Prihlas("jana@posta.example");
        Assert.Equal("/", prohlizec.Adresa);
        var stranka = prohlizec.Get("/Home/Index");
        Assert.Contains("Přihlášen: jana@posta.example", stranka);
        Assert.Contains("Zaměstnanci", stranka);
    }

    [Fact]
    public void RegistraceBezZamestnanceSOdmitne()
    {
        // A fresh Prohlizec posts the form itself, so the email is not added to the fixture's set
        // of accounts; with no active employee for it, the refusal must show.
        var stranka = new Prohlizec(aplikace.Url).Post("/Account/Registrovat", ("Email", "nikdo@posta.example"), ("Heslo", "heslo123"), ("PotvrzeniHesla", "heslo123"));
        Assert.Contains("Žádný aktivní zaměstnanec nemá tento email.", stranka);
    }

    [Fact]
    public void PrihlaseniSeSpatnymHeslemSOdmitne()
    {
        // Makes sure the account exists before a new browser with no cookies tries the wrong
        // password.
        aplikace.Prihlas("dvorakstavby@posta.example");
        var prohlizec = new Prohlizec(aplikace.Url);
        var stranka = prohlizec.Post("/Account/Prihlasit", ("Email", "dvorakstavby@posta.example"), ("Heslo", "spatne-heslo"));
        Assert.Contains("Neplatný email nebo heslo.", stranka);
        // Without a sign-in cookie the home page redirects to sign-in; StartsWith leaves any query
        // after the path unchecked.
        prohlizec.Get("/Home/Index");
        Assert.StartsWith("/Account/Prihlasit", prohlizec.Adresa);
    }

    [Fact]
    public void OdhlaseniUkazeZpravuNaPrihlaseni()
    {
        var prohlizec = aplikace.Prihlas("dvorakstavby@posta.example");
        // Sign-out ends on the sign-in page showing the Message value, and the next Get proves the
        // cookie no longer signs in.
        var stranka = prohlizec.Get("/Account/Odlasit?Message=Znovu+se+prihlas");
        Assert.StartsWith("/Account/Prihlasit", prohlizec.Adresa);
        Assert.Contains("Znovu se prihlas", stranka);
        prohlizec.Get("/Home/Index");
        Assert.StartsWith("/Account/Prihlasit", prohlizec.Adresa);
    }

    [Fact]
    public void SkladnikNemaPristupKZamestnancum()
    {
        // A signed-in user without access to the employee list is sent to sign-in, the same as an
        // anonymous one.
        var prohlizec = aplikace.Prihlas("karel@posta.example");
        prohlizec.Get("/Zamestnanec/Index");
        Assert.StartsWith("/Account/Prihlasit", prohlizec.Adresa);
    }
}
