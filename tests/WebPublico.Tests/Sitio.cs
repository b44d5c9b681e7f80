using System.Net;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;

namespace WebPublico.Tests;

// A browser-like visitor of the started site: keeps cookies, follows redirects, fills forms with their anti-forgery token.
public class Sitio
{
    /// <summary>
    /// The trailing slash is trimmed so that Url + "/" ends in exactly one slash. A BaseAddress
    /// ending in "/" makes relative paths extend it rather than replace its last segment.
    /// </summary>
    public static readonly string Url = (Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080").TrimEnd('/');
    public static readonly string MailLog = Environment.GetEnvironmentVariable("MAIL_LOG")
        ?? Path.Combine(Environment.GetEnvironmentVariable("RUN_DIR") ?? "/tmp/sgp-run", "mail.log");

    /// <summary>
    /// Each Sitio has its own cookies, and so its own session. Redirects are followed, so Ultima
    /// reports the final address.
    /// </summary>
    public readonly HttpClient Cliente = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true })
    { BaseAddress = new Uri(Url + "/"), Timeout = TimeSpan.FromMinutes(3) };

    // The last response: its status and, after redirects, its address (Ultima.RequestMessage.RequestUri).
    public HttpResponseMessage Ultima { get; private set; }

    /// <summary>
    /// A leading slash would resolve from the host root and drop any path in SITE_URL.
    /// </summary>
    public async Task<string> Get(string ruta) => await Leer(await Cliente.GetAsync(ruta.TrimStart('/')));

    // The __RequestVerificationToken of the first form whose action contains `accion` (of the first token when null).
    public static string Token(string html, string accion = null)
    {
        // Singleline lets a form span lines. The lazy match ends each form at its first </form>.
        foreach (Match f in Regex.Matches(html, @"<form\b[^>]*>.*?</form>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
        {
            var t = Regex.Match(f.Value, @"name=""__RequestVerificationToken""[^>]*value=""([^""]*)""");
            // The action is read from the form's opening tag only and compared case-insensitively.
            // A form with no action yields "".
            if (t.Success && (accion == null || Regex.Match(f.Value, @"^<form\b[^>]*action=""([^""]*)""", RegexOptions.IgnoreCase).Groups[1].Value.Contains(accion, StringComparison.OrdinalIgnoreCase)))
                return WebUtility.HtmlDecode(t.Groups[1].Value);
        }
        // Throwing makes a missing form fail at once instead of posting an empty token.
        throw new InvalidOperationException("No anti-forgery token" + (accion == null ? "" : " in a form posting to " + accion));
    }

    // POSTs the fields url-encoded, or as multipart/form-data when files are given (field name, file name, content).
    public async Task<string> Post(string ruta, IEnumerable<KeyValuePair<string, string>> campos, params (string campo, string nombre, byte[] datos)[] archivos)
    {
        HttpContent cuerpo;
        if (archivos.Length == 0) cuerpo = new FormUrlEncodedContent(campos);
        else
        {
            var m = new MultipartFormDataContent();
            // Null values are sent as empty strings, since StringContent rejects null.
            foreach (var c in campos) m.Add(new StringContent(c.Value ?? ""), c.Key);
            foreach (var a in archivos)
            {
                var f = new ByteArrayContent(a.datos);
                // Every file goes as octet-stream, so the site cannot tell a PDF by this header.
                f.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                m.Add(f, a.campo, a.nombre);
            }
            cuerpo = m;
        }
        return await Leer(await Cliente.PostAsync(ruta.TrimStart('/'), cuerpo));
    }

    // Opens `pagina`, takes the token of its form posting to `accion` and POSTs the fields (and files) there.
    public async Task<string> Enviar(string pagina, string accion, IEnumerable<KeyValuePair<string, string>> campos, params (string campo, string nombre, byte[] datos)[] archivos)
    {
        // The GET sets the anti-forgery cookie. The shared cookie container sends it with the POST
        // that carries the matching token.
        var token = Token(await Get(pagina), accion);
        return await Post(accion, campos.Append(new("__RequestVerificationToken", token)), archivos);
    }

    // Every message the mail stand-in has received so far: headers as sent (To: ..., Subject: ...), bodies decoded from base64.
    public static string Correos()
    {
        var todo = new System.Text.StringBuilder();
        // No log file yet means no mail has been sent.
        if (!File.Exists(MailLog)) return "";
        bool base64 = false, cuerpo = false;
        var texto = new System.Text.StringBuilder();
        foreach (var linea in File.ReadLines(MailLog))
        {
            // Strips a b'...' or b"..." wrapper around a logged line.
            var l = Regex.Replace(linea, @"^b(['""])(.*)\1$", "$2");
            // Headers run until the first empty line and the body until this marker. The base64
            // flag comes from that message's own headers.
            if (l.StartsWith("------------ END MESSAGE"))
            {
                // Base64 bodies are joined without line breaks before decoding; plain bodies keep
                // theirs.
                todo.AppendLine(base64 ? System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(texto.ToString())) : texto.ToString());
                base64 = cuerpo = false; texto.Clear();
            }
            else if (cuerpo) texto.Append(base64 ? l : l + "\n");
            else if (l == "") cuerpo = true;
            else { base64 |= l == "Content-Transfer-Encoding: base64"; todo.AppendLine(l); }
        }
        return todo.ToString();
    }

    async Task<string> Leer(HttpResponseMessage r)
    {
        // Set before reading the body, so Ultima reflects this response even if reading fails.
        Ultima = r;
        return await r.Content.ReadAsStringAsync();
    }
}
