/*
 * Covers applying an institution to an award and the documents around it, the signed commitment
 * letter and the memoria. Postulante signs in a member of an institution. Postular scrapes the
 * application form, adds the first guide option, posts the form with a PDF, and reads the new
 * application's id from the page it lands on. Postulada chains a new institution, its coordinator
 * and an application, and most tests start from it. Some checks read uploaded files under the
 * site's web root and the captured outgoing mail.
 */
using System.Text.RegularExpressions;

namespace WebPublico.Tests;

// Applying to an award (InstitucionPostulante) and sending the report (Memoria).
public class PostulacionTests
{
    /// <summary>
    /// A minimal PDF header, which the uploads below accept as a PDF, and a plain-text file for the
    /// refused uploads.
    /// </summary>
    static readonly byte[] Pdf = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4\n%prueba\n");
    static readonly byte[] Txt = System.Text.Encoding.ASCII.GetBytes("no es un pdf");

    // The site's web root, where it writes the uploaded files.
    static readonly string Web = Path.Combine(Enumerable.Range(0, 8).Select(i => Path.Combine(Enumerable.Repeat("..", i).Prepend(AppContext.BaseDirectory).ToArray()))
        .First(d => Directory.Exists(Path.Combine(d, "src/WebPublico.WebUI"))), "src/WebPublico.WebUI");

    // A signed-in postulante of institution `organismo` registered for award `premio`.
    internal static async Task<Sitio> Postulante(int organismo, int premio, bool coordinador = true)
    {
        var s = new Sitio();
        await RegistroTests.RegistrarPostulante(s, premio, organismo, coordinador);
        return s;
    }

    // The coordinator applies with the award's guide and a signed commitment (or sends the form of `pagina`); returns the application's id (0 when it lands elsewhere).
    internal static async Task<int> Postular(Sitio s, int premio, string pagina = null)
    {
        // pagina lets the same steps post the edit form instead of the create form.
        var form = await s.Get(pagina ?? "/InstitucionPostulante/CrearInstitucionPostulante?premioID=" + premio);
        // Copies each input named InstitucionPostulante.* whose name comes before its value,
        // HTML-decoding the value, so that hidden ids on the edit form are posted back.
        var campos = Regex.Matches(form, @"<input[^>]*name=""(InstitucionPostulante\.[^""]+)""[^>]*value=""([^""]*)""").Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, System.Net.WebUtility.HtmlDecode(m.Groups[2].Value)))
            .Append(new("InstitucionPostulante.PremioGuiaID", Regex.Match(form, @"PremioGuiaID""><option[^>]*value=""(\d+)""").Groups[1].Value));
        // The commitment letter goes up as the uploads file.
        await s.Post("/InstitucionPostulante/EditarInstitucionPostulante", campos, ("uploads", "compromiso.pdf", Pdf));
        // Prefixing 0 makes a missing match parse as 0, while a match such as 42 parses as 042,
        // which is 42.
        return int.Parse("0" + Regex.Match(s.Ultima.RequestMessage.RequestUri.AbsolutePath, @"/InstitucionPostulante/Perfil/(\d+)$").Groups[1].Value);
    }

    [Fact]
    public async Task PostularGeneraLaGuiaYAvisa()
    {
        var (id, nombre) = await InstitucionesTests.NuevaInstitucion();
        var s = new Sitio();
        var email = await RegistroTests.RegistrarPostulante(s, 1, id);
        // Counts the captured mails addressed to a. Comparing the count before and after isolates
        // the mail this application sends.
        int Cuenta(string a) => Regex.Matches(Sitio.Correos(), "To: " + a).Count;
        var alUsuario = Cuenta(email);
        // The create form shows the institution of the signed-in member.
        Assert.Contains(nombre, await s.Get("/InstitucionPostulante/CrearInstitucionPostulante?premioID=1"));
        var ip = await Postular(s, 1);
        var perfil = await s.Get("/InstitucionPostulante/Perfil/" + ip);
        // A new application starts as PENDIENTE-VALIDACION, with the address Calle 1 shown in
        // upper case.
        Assert.Contains("<span id=\"estado\">PENDIENTE-VALIDACION</span> · CALLE 1 ·", perfil);
        // The application holds eight guide examples for the chosen guide.
        Assert.Contains("ejemplos de la guía: <span id=\"guia\">8</span>", perfil);
        var carta = await s.Cliente.GetAsync("InstitucionPostulante/VerCompromiso?InstitucionPostulanteID=" + ip);
        Assert.Equal("application/pdf", carta.Content.Headers.ContentType.MediaType);
        // Content-Disposition is read through NonValidated so that the raw header can be tested
        // for inline.
        Assert.StartsWith("inline;", carta.Content.Headers.NonValidated["Content-Disposition"].ToString());
        Assert.Equal(Pdf, await carta.Content.ReadAsByteArrayAsync());
        // Exactly one new mail goes to the applicant, and another goes to the national award
        // address.
        Assert.Equal(alUsuario + 1, Cuenta(email));
        Assert.Contains("To: award.national@awards.example", Sitio.Correos());
    }

    // A new institution whose signed-in coordinator has applied to the PNC.
    static async Task<(Sitio s, int ip, string nombre)> Postulada()
    {
        var (id, nombre) = await InstitucionesTests.NuevaInstitucion();
        var s = await Postulante(id, 1);
        return (s, await Postular(s, 1), nombre);
    }

    [Fact]
    public async Task VerLaPostulacion()
    {
        var (s, ip, nombre) = await Postulada();
        var perfil = await s.Get("/InstitucionPostulante/Perfil/" + ip);
        Assert.Contains("<li>Liderazgo: 0 %</li>", perfil);
        Assert.Contains("Total: <span id=\"total\">0</span>", perfil);
        // The closing date expected is 30 days after today, formatted as MM/dd/yyyy.
        Assert.Contains("Cierre de postulación: " + DateTime.Now.Date.AddDays(30).ToString("MM/dd/yyyy"), perfil);
        Assert.Contains("<h1>" + nombre + "</h1>", await s.Get("/InstitucionPostulante/PerfilById/" + ip));
        await s.Get("/InstitucionPostulante/InstitucionesPostulantesPorUsuario?premioID=1");
        // With a single application, the per-user list redirects straight to its profile and keeps
        // premioID.
        Assert.EndsWith("/InstitucionPostulante/Perfil/" + ip + "?premioID=1", s.Ultima.RequestMessage.RequestUri.ToString());
        Assert.Contains($"/InstitucionPostulante/Perfil/{ip}\">{nombre}</a>", await s.Get("/InstitucionPostulante/Index"));
        // InsticionID is the parameter name that the edit page reads.
        var edicion = await s.Get("/InstitucionPostulante/EditarInstitucionPostulante?InsticionID=" + ip);
        Assert.Contains($"name=\"InstitucionPostulante.InstitucionPostulanteID\" type=\"hidden\" value=\"{ip}\"", edicion);
        Assert.Contains("selected=\"selected\" value=\"1\">Gu&#237;a de Autodiagn&#243;stico PNC", edicion);
        // saving the edited application keeps one guide row per example
        Assert.Equal(ip, await Postular(s, 1, "/InstitucionPostulante/EditarInstitucionPostulante?InsticionID=" + ip));
        Assert.Contains("ejemplos de la guía: <span id=\"guia\">8</span>", await s.Get("/InstitucionPostulante/Perfil/" + ip));
    }

    [Fact]
    public async Task CartaCompromiso()
    {
        var (s, ip, _) = await Postulada();
        var campos = new Dictionary<string, string> { ["InstitucionPostulanteID"] = ip.ToString() };
        // Replacing the letter sends the corrected-commitment mail, and the new bytes are then
        // served.
        Assert.Contains("Documento cargado correctamente", await s.Post("/InstitucionPostulante/CargarCompromiso", campos, ("upload", "nuevo.pdf", Pdf)));
        Assert.Contains("Subject: Compromiso Corregido!", Sitio.Correos());
        Assert.Equal(Pdf, await s.Cliente.GetByteArrayAsync("InstitucionPostulante/VerCompromiso?InstitucionPostulanteID=" + ip));
        // Deleting the letter redirects to the profile with compromisoEliminado in the query.
        Assert.Contains("compromisoEliminado", await s.Get("/InstitucionPostulante/EliminarCompromiso?InstitucionPostulanteID=" + ip));
        Assert.EndsWith($"/InstitucionPostulante/Perfil/{ip}?mensaje=compromisoEliminado", s.Ultima.RequestMessage.RequestUri.ToString());
    }

    [Fact]
    public async Task RemitirMemoria()
    {
        var (s, ip, nombre) = await Postulada();
        Assert.Contains("Memoria de postulación", await s.Get("/Memoria/Index"));
        // Counts the files in Memorias before the upload; the folder may not exist yet.
        var antes = Directory.Exists(Path.Combine(Web, "Memorias")) ? Directory.GetFiles(Path.Combine(Web, "Memorias")).Length : 0;
        // Saving the memoria returns the profile page, with the state moved to
        // PENDIENTE-VALIDACION-MEMORIA.
        var perfil = await s.Post("/Memoria/GuardarMemoria", new Dictionary<string, string> { ["InstitucionPostulanteID"] = ip.ToString() }, ("memoria", "memoria.pdf", Pdf));
        Assert.Contains("Su memoria ha sido remitida", perfil);
        Assert.Contains("<span id=\"estado\">PENDIENTE-VALIDACION-MEMORIA</span>", perfil);
        Assert.True(Directory.GetFiles(Path.Combine(Web, "Memorias")).Length > antes);
        var correos = Sitio.Correos();
        // Mails go both to the award's address and to the institution.
        Assert.Contains("To: nacional@premios.example", correos);
        Assert.Contains("La institución: " + nombre + " ha cargado su memoria", correos);
        Assert.Contains("Señores " + nombre + ", les informamos", correos);
        // The memoria id is taken from the profile's view link and used to fetch the file and then
        // delete it.
        var memoria = Regex.Match(perfil, @"VerMemoria\?memoriaID=(\d+)").Groups[1].Value;
        Assert.Equal(Pdf, await s.Cliente.GetByteArrayAsync($"InstitucionPostulante/VerMemoria?memoriaID={memoria}&institucionPostulanteID={ip}"));
        Assert.Contains("memoria.pdf eliminado", await s.Get($"/InstitucionPostulante/EliminarMemoria?memoriaID={memoria}&InstitucionPostulanteID={ip}"));
        // Asking for the final return report at this stage redirects to the profile with
        // mensaje=2.
        await s.Get("/InstitucionPostulante/VerinformeRetornoFinal?InstitucionPostulanteID=" + ip);
        Assert.EndsWith($"/InstitucionPostulante/Perfil/{ip}?mensaje=2", s.Ultima.RequestMessage.RequestUri.ToString());
    }

    [Fact]
    public async Task Parciales()
    {
        // The guide partial needs no sign-in.
        Assert.Contains("Gu&#237;a de Autodiagn&#243;stico PPC", await new Sitio().Get("/InstitucionPostulante/GetPremioGuia?premioID=2"));
        var (id, nombre) = await InstitucionesTests.NuevaInstitucion();
        var s = await Postulante(id, 1);
        // The institution info partial finds an institution by its name.
        Assert.Contains("Ayuntamiento de Santiago · RNC 401000022", await s.Get("/InstitucionPostulante/GetInstitucionInfo?institucion=Ayuntamiento de Santiago"));
    }

    [Fact]
    public async Task ErroresInofensivos()
    {
        var (s, ip, nombre) = await Postulada();
        // A second application from the same institution while one is active is refused.
        Assert.Contains("actualmente está postulando en un premio activo", System.Net.WebUtility.HtmlDecode(await s.Get("/InstitucionPostulante/CrearInstitucionPostulante?premioID=1")));
        var campos = new Dictionary<string, string> { ["InstitucionPostulanteID"] = ip.ToString() };
        // A text file is refused as the commitment with documentoInvalido, and as the memoria with
        // the .pdf message.
        Assert.Contains("documentoInvalido", await s.Post("/InstitucionPostulante/CargarCompromiso", campos, ("upload", "carta.txt", Txt)));
        Assert.Contains("El tipo de documento permitido es .pdf", await s.Post("/Memoria/GuardarMemoria", campos, ("memoria", "memoria.txt", Txt)));

        // The institution's id is read from the organismoId link on its profile.
        var id = int.Parse(Regex.Match(await s.Get("/Organismo/Perfil?siglas=PNC"), @"organismoId=(\d+)").Groups[1].Value);
        // A member who is not the coordinator tries to apply to award 2. The post lands off the
        // application profile, so Postular returns 0, and the reason arrives in the redirect
        // query.
        var otro = await Postulante(id, 1, coordinador: false);
        Assert.Equal(0, await Postular(otro, 2));
        Assert.Contains("Solo el coordinador puede autorizar la postulación", Uri.UnescapeDataString(otro.Ultima.RequestMessage.RequestUri.Query));

        // a commitment of an application that does not exist; the applications of a user with no institution (a jury member)
        await s.Get("/InstitucionPostulante/EliminarCompromiso?InstitucionPostulanteID=999999");
        Assert.Equal(System.Net.HttpStatusCode.OK, s.Ultima.StatusCode);
        var jurado = await RegistroTests.Jurado();
        await jurado.Get("/InstitucionPostulante/InstitucionesPostulantesPorUsuario?premioID=1");
        Assert.Equal(System.Net.HttpStatusCode.OK, jurado.Ultima.StatusCode);
        // Having no institution, the jury member is sent to the home page.
        Assert.Equal("/", jurado.Ultima.RequestMessage.RequestUri.AbsolutePath);
    }
}
