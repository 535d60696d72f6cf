using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

namespace Web.Tests;

/// <summary>
/// Starts the built application with scripts/start.sh on free local ports, from a copy of the web root with a
/// database of its own (the update step runs on it), and stops it afterwards.
/// </summary>
public sealed class Aplikace : IDisposable
{
    public string Koren { get; }
    public string Adresar { get; }
    public string Url { get; }
    public string PostaAdresar { get; }
    private readonly Dictionary<string, string> _prostredi;

    public Aplikace()
    {
        Koren = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(Koren, "AutomatizovanySklad.slnx"))) Koren = Path.GetDirectoryName(Koren);
        Adresar = Directory.CreateTempSubdirectory("sklad-test-").FullName;
        var web = Path.Combine(Adresar, "web");
        Kopiruj(Path.Combine(Koren, "002_Web", "src"), web);
        var smtpPort = VolnyPort().ToString();
        File.WriteAllText(Path.Combine(web, "Web.config"), File.ReadAllText(Path.Combine(web, "Web.config")).Replace("port=\"2525\"", $"port=\"{smtpPort}\""));
        PostaAdresar = Path.Combine(Adresar, "run", "posta");
        var port = VolnyPort();
        Url = $"http://127.0.0.1:{port}";
        _prostredi = new Dictionary<string, string>
        {
            ["WEB_ROOT"] = web, ["PORT"] = port.ToString(), ["FCGI_PORT"] = VolnyPort().ToString(),
            ["RUN_DIR"] = Path.Combine(Adresar, "run"), ["SMTP_PORT"] = smtpPort,
        };
        Spust("start.sh");
        using var klient = new HttpClient();
        for (var i = 0; i < 120; i++)
        {
            try { if (klient.GetAsync(Url + "/Account/Prihlasit").Result.StatusCode == HttpStatusCode.OK) return; }
            catch (AggregateException) { }
            Thread.Sleep(500);
        }
        throw new InvalidOperationException("The application did not start.");
    }

    public void Dispose()
    {
        Spust("stop.sh");
        Directory.Delete(Adresar, true);
    }

    private void Spust(string skript)
    {
        var info = new System.Diagnostics.ProcessStartInfo(Path.Combine(Koren, "scripts", skript));
        foreach (var p in _prostredi) info.Environment[p.Key] = p.Value;
        Proved(info, skript + " failed");
    }

    /// <summary>Runs the process to its end; a non-zero exit code throws with <paramref name="chyba"/>.</summary>
    private static void Proved(System.Diagnostics.ProcessStartInfo info, string chyba)
    {
        info.RedirectStandardOutput = true;
        using var proces = System.Diagnostics.Process.Start(info);
        proces.StandardOutput.ReadToEnd();
        proces.WaitForExit();
        if (proces.ExitCode != 0) throw new InvalidOperationException(chyba);
    }

    private static void Kopiruj(string z, string kam)
    {
        foreach (var soubor in Directory.EnumerateFiles(z, "*", SearchOption.AllDirectories))
        {
            var relativni = Path.GetRelativePath(z, soubor);
            if (relativni.StartsWith("App_Data")) continue;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(kam, relativni)));
            File.Copy(soubor, Path.Combine(kam, relativni));
        }
    }

    private static int VolnyPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Runs the database update step once more on the application's database, as README's command does.</summary>
    public void AktualizujDatabazi()
    {
        var exe = Path.Combine(Koren, "003_AktualizaceDatabaze", "bin", "Debug", "net48", "AktualizaceDatabaze.exe");
        Proved(new System.Diagnostics.ProcessStartInfo("mono", [exe, Path.Combine(Adresar, "web")]), "The update step failed.");
    }

    /// <summary>The messages that the SMTP stand-in wrote, each with its base64 parts decoded.</summary>
    public List<string> Posta()
    {
        if (!Directory.Exists(PostaAdresar)) return [];
        return Directory.GetFiles(PostaAdresar, "*.eml").Select(soubor =>
        {
            var text = File.ReadAllText(soubor);
            foreach (var blok in text.Split("\r\n\r\n").Select(b => b.Trim()).Where(b => b.Length > 0 && Regex.IsMatch(b, @"^[A-Za-z0-9+/=\r\n]+$")))
                text += "\n" + System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(blok.Replace("\r\n", "")));
            return text;
        }).ToList();
    }

    /// <summary>A new card made by a manager through the create form; its Id.</summary>
    public int VytvorKartu(string nazev, int maxPocet)
    {
        var stranka = Prihlas("jana@posta.example").Post("/Karta/Vytvor", ("Nazev", nazev), ("MernaJednotka", "2"), ("MaxPocet", maxPocet.ToString()));
        return Prohlizec.Id(stranka, nazev + "</td>", "/Karta/Detail");
    }

    /// <summary>The stock that the card list shows for the card ("Pocet/MaxPocet").</summary>
    public string Stav(string nazev) =>
        Regex.Match(Prihlas("jana@posta.example").Get("/Karta/Index"), Regex.Escape(nazev) + @"</td>\s*<td>[^<]*</td>\s*<td>([^<]*)</td>").Groups[1].Value;

    private readonly HashSet<string> _ucty = new();

    /// <summary>A signed-in browser; the account is registered on first use (password "heslo123").</summary>
    public Prohlizec Prihlas(string email, string heslo = "heslo123")
    {
        var prohlizec = new Prohlizec(Url);
        if (_ucty.Add(email)) prohlizec.Post("/Account/Registrovat", ("Email", email), ("Heslo", heslo), ("PotvrzeniHesla", heslo));
        else prohlizec.Post("/Account/Prihlasit", ("Email", email), ("Heslo", heslo));
        return prohlizec;
    }
}

[CollectionDefinition("Aplikace")]
public class AplikaceKolekce : ICollectionFixture<Aplikace> { }

/// <summary>An HTTP client with a cookie jar that follows redirects; Adresa is the page it ended on.</summary>
public sealed class Prohlizec
{
    private readonly HttpClient _klient;
    public string Adresa { get; private set; }

    public Prohlizec(string url)
    {
        _klient = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() })
            { BaseAddress = new Uri(url) };
    }

    public HttpResponseMessage Odeslat(HttpRequestMessage pozadavek)
    {
        var odpoved = _klient.Send(pozadavek);
        Adresa = odpoved.RequestMessage.RequestUri.PathAndQuery;
        return odpoved;
    }

    public string Get(string url) => Text(Odeslat(new HttpRequestMessage(HttpMethod.Get, url)));

    public byte[] Stahni(string url) => Odeslat(new HttpRequestMessage(HttpMethod.Get, url)).Content.ReadAsByteArrayAsync().Result;

    public string Post(string url, params (string, string)[] pole) =>
        Text(Odeslat(new HttpRequestMessage(HttpMethod.Post, url) { Content = Formular(pole) }));

    private static FormUrlEncodedContent Formular(IEnumerable<(string, string)> pole) =>
        new(pole.Select(p => new KeyValuePair<string, string>(p.Item1, p.Item2)));

    /// <summary>Posts a form of the page <paramref name="stranka"/> as a browser does: with the page's anti-forgery token and the page as Referer.</summary>
    public string PostZeStranky(string stranka, string url, params (string, string)[] pole)
    {
        var token = ("__RequestVerificationToken", Hodnota(Get(stranka), "__RequestVerificationToken"));
        var pozadavek = new HttpRequestMessage(HttpMethod.Post, url) { Content = Formular(pole.Append(token)) };
        pozadavek.Headers.Referrer = new Uri(_klient.BaseAddress, stranka);
        return Text(Odeslat(pozadavek));
    }

    /// <summary>Adds an item (Kod "K" + pocet, Cena 10) to the card through the item form; typ "0" receipt, "1" issue.</summary>
    public string PridejProdukt(int karta, int pocet, string typ) =>
        Post("/Karta/VytvorProdukt", ("KartaId", karta.ToString()), ("Kod", "K" + pocet),
            ("Cena", "10"), ("Pocet", pocet.ToString()), ("TypTransakce", typ));

    /// <summary>A multipart form with one file field.</summary>
    public string PostSoubor(string url, string poleSouboru, string nazev, byte[] obsah, params (string, string)[] pole)
    {
        var formular = new MultipartFormDataContent();
        foreach (var p in pole) formular.Add(new StringContent(p.Item2), p.Item1);
        var soubor = new ByteArrayContent(obsah);
        soubor.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");
        formular.Add(soubor, poleSouboru, nazev);
        return Text(Odeslat(new HttpRequestMessage(HttpMethod.Post, url) { Content = formular }));
    }

    private static string Text(HttpResponseMessage odpoved)
    {
        var text = WebUtility.HtmlDecode(odpoved.Content.ReadAsStringAsync().Result);
        if (odpoved.StatusCode == HttpStatusCode.InternalServerError) throw new InvalidOperationException(text);
        return text;
    }

    /// <summary>The Id in the first link to <paramref name="akce"/> after <paramref name="text"/> in the page.</summary>
    public static int Id(string stranka, string text, string akce) =>
        int.Parse(Regex.Match(stranka, Regex.Escape(text) + "[\\s\\S]*?" + Regex.Escape(akce) + "[/=](\\d+)").Groups[1].Value);

    /// <summary>The first value of a hidden or text input in the page.</summary>
    public static string Hodnota(string stranka, string jmeno) =>
        Regex.Match(stranka, $"name=\"{Regex.Escape(jmeno)}\"[^>]*value=\"([^\"]*)\"").Groups[1].Value;
}
