// Stand-in for the real SMTP server (the application's mail goes here instead): EHLO, STARTTLS, AUTH (any
// credentials), MAIL, RCPT, DATA, QUIT. Each message is written as an .eml file into the folder.
// Arguments: port, folder, certificate (PEM), its key (PEM). Mono's SmtpClient speaks TLS 1.0 only, so start it
// with OPENSSL_CONF=stubs/SmtpServer/openssl.cnf.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;

var port = int.Parse(args[0]);
var slozka = args[1];
var certifikat = X509Certificate2.CreateFromPemFile(args[2], args[3]);
Directory.CreateDirectory(slozka);
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
while (true)
{
    var klient = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Obsluz(klient));
}

async Task Obsluz(TcpClient klient)
{
    using var _ = klient;
    Stream proud = klient.GetStream();
    var (cteni, zapis) = Otevri(proud);
    await zapis.WriteLineAsync("220 localhost SMTP stand-in");
    var zprava = new StringBuilder();
    try
    {
        string radek;
        while ((radek = await cteni.ReadLineAsync()) != null)
        {
            var prikaz = radek.Split(' ')[0].ToUpperInvariant();
            switch (prikaz)
            {
                case "EHLO":
                case "HELO":
                    if (proud is not SslStream) await zapis.WriteLineAsync("250-localhost\r\n250-STARTTLS");
                    await zapis.WriteLineAsync("250-AUTH LOGIN PLAIN\r\n250 OK");
                    break;
                case "STARTTLS":
                    await zapis.WriteLineAsync("220 Ready to start TLS");
                    var ssl = new SslStream(proud);
                    await ssl.AuthenticateAsServerAsync(certifikat, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
                    proud = ssl;
                    (cteni, zapis) = Otevri(proud);
                    break;
                case "AUTH":
                    if (radek.Split(' ').Length == 2 && radek.EndsWith("LOGIN", StringComparison.OrdinalIgnoreCase))
                    {
                        await zapis.WriteLineAsync("334 VXNlcm5hbWU6");
                        await cteni.ReadLineAsync();
                        await zapis.WriteLineAsync("334 UGFzc3dvcmQ6");
                        await cteni.ReadLineAsync();
                    }
                    await zapis.WriteLineAsync("235 Authenticated");
                    break;
                case "DATA":
                    await zapis.WriteLineAsync("354 End data with <CR><LF>.<CR><LF>");
                    while ((radek = await cteni.ReadLineAsync()) != null && radek != ".")
                        zprava.Append(radek.StartsWith('.') ? radek[1..] : radek).Append("\r\n");
                    var soubor = Path.Combine(slozka, DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-") + Guid.NewGuid().ToString("N") + ".eml");
                    await File.WriteAllTextAsync(soubor, zprava.ToString(), Encoding.Latin1);
                    zprava.Clear();
                    await zapis.WriteLineAsync("250 Queued");
                    break;
                case "QUIT":
                    await zapis.WriteLineAsync("221 Bye");
                    return;
                default:
                    // MAIL and RCPT get 250 without the addresses being checked or recorded. The
                    // .eml file therefore holds only the DATA text, and recipients given only in
                    // RCPT, as with Bcc, appear nowhere.
                    await zapis.WriteLineAsync(prikaz is "MAIL" or "RCPT" or "RSET" or "NOOP" ? "250 OK" : "502 Command not implemented");
                    break;
            }
        }
    }
    catch (Exception ex) when (ex is IOException or AuthenticationException)
    {
        Console.Error.WriteLine(ex.Message);
    }
}

static (StreamReader, StreamWriter) Otevri(Stream proud) =>
    (new StreamReader(proud, Encoding.Latin1, false, 1024, true),
     new StreamWriter(proud, Encoding.Latin1, 1024, true) { NewLine = "\r\n", AutoFlush = true });
