/*
 * Works the self-assessment guide through the seeded PNC evaluator and applicant, with regex
 * helpers that GuiaPostulantePPCTests reuses. Entrar signs a visitor in. Fila, Enlace and Campos
 * pull an example's edit link, a named link or the hidden fields out of HTML, and Eliminar posts a
 * line's delete form. The facts check the guide and its memoria, saving and walking examples,
 * assigning and deleting evidence, scoring a sub-criterion, and harmless errors.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace WebPublico.Tests;

// The self-assessment guide (GuiaPostulantes), worked by the seeded evaluator of the PNC application (SeedGuia).
public class GuiaPostulantesTests
{
    /// <summary>
    /// Fixed bytes with a PDF header, compared byte for byte with what the site returns for
    /// uploaded files.
    /// </summary>
    internal static readonly byte[] Pdf = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 evidencia\n");
    const string Guia = "/GuiaPostulantes/";

    // Signs a seeded account in (password Guia.2026) through the login pages.
    internal static async Task<Sitio> Entrar(string email, string clave = "Guia.2026")
    {
        var s = new Sitio();
        await RegistroTests.Ingresar(s, email, clave);
        return s;
    }

    /// <summary>
    /// Digits before &lt;/h1&gt; after a word starting with postulaci, matched with \S+ so that an
    /// encoded ó still fits; empty when absent.
    /// </summary>
    internal static string Postulacion(string html) => Regex.Match(html, @"postulaci\S+ (\d+)</h1>").Groups[1].Value;

    // The EditarEjemplo link of the guide row of example `codigo`.
    internal static string Fila(string html, string codigo) => Decodificar(Regex.Match(html, "<td>" + codigo + @" [^<]*</td>\s*<td><a href=""([^""]+)""").Groups[1].Value);

    // The link named `texto` on the line that shows `antes`.
    internal static string Enlace(string html, string antes, string texto) => Decodificar(Regex.Match(html, Regex.Escape(antes) + @"[^\n]*?<a href=""([^""]+)"">" + texto + "</a>").Groups[1].Value);

    // The hidden fields of the example's form.
    internal static List<KeyValuePair<string, string>> Campos(string html) => Regex.Matches(html, @"<input type=""hidden"" name=""(\w+)""(?: value=""([^""]*)"")? />")
        .Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value))).ToList();

    // Sends the Eliminar form (with its anti-forgery token) of the line that shows `antes`.
    internal static async Task<string> Eliminar(Sitio s, string html, string antes)
    {
        // Group 1 is the whole form, whose token is posted; group 2 is its action.
        var form = Regex.Match(html, Regex.Escape(antes) + @"[^\n]*?(<form action=""([^""]+)"".*?</form>)").Groups;
        return await s.Post(Decodificar(form[2].Value), new Dictionary<string, string> { ["__RequestVerificationToken"] = Sitio.Token(form[1].Value) });
    }

    static string Decodificar(string s) => WebUtility.HtmlDecode(s);
    /// <summary>
    /// A new address on each call, so each evidence link is unique to its test.
    /// </summary>
    static string Nuevo() => "http://evidencias.example/" + Guid.NewGuid();

    [Fact]
    public async Task LaGuiaDelEquipoDelEvaluadorConSuMemoria()
    {
        var s = await Entrar("evaluador.pnc@guia.example");
        var html = await s.Get(Guia + "Index");
        var n = Postulacion(html);
        // The seeded guide shows eight examples, with 1.1.1 listed before 2.2.2.
        Assert.Equal(8, Regex.Matches(html, "Editar ejemplo").Count);
        Assert.True(html.IndexOf("<td>1.1.1 ") < html.IndexOf("<td>2.2.2 "));
        // Stores a memoria PDF for the application, which the index then reports and VerMemoria
        // returns unchanged.
        await s.Post("/Memoria/GuardarMemoria", new Dictionary<string, string> { ["InstitucionPostulanteID"] = n }, ("memoria", "memoria.pdf", Pdf));
        Assert.Contains("Memoria en disco: s&#237;", await s.Get(Guia + "Index"));
        Assert.Equal(Pdf, await s.Cliente.GetByteArrayAsync(Guia + "VerMemoria?InstitucionPostulanteID=" + n));
        Assert.Equal(8, Regex.Matches(await s.Get(Guia + "GuiaInstitucion?InstitucionPostulanteID=" + n), "Editar ejemplo").Count);
        Assert.Contains("1.1.1 Ejemplo 1.1.1</li>", await s.Get(Guia + "VerFortalezas?InstitucionPostulanteID=" + n));
        var postulante = await Entrar("postulante@guia.example");
        // The applicant sees the same eight examples of that application.
        Assert.Equal(8, Regex.Matches(await postulante.Get(Guia + "Index?InstitucionPostulanteID=" + n), "Editar ejemplo").Count);
    }

    [Fact]
    public async Task UnEjemploGuardaSusEvidenciasYSeRecorre()
    {
        var s = await Entrar("evaluador.pnc@guia.example");
        var index = await s.Get(Guia + "Index");
        var pagina = await s.Get(Fila(index, "2.1.1"));
        string nombre = Guid.NewGuid() + ".pdf", enlace = Nuevo();
        // Posts the example's hidden fields plus one link and one PDF as new evidence.
        var html = await s.Post(Guia + "EditarGuiaPostulante", Campos(pagina).Append(new("EvidenciaEnlace", enlace)), ("EvidenciaDocumento", nombre, Pdf));
        Assert.Contains("Ejemplo Actualizado", html);
        Assert.Contains(enlace + " <a", html);
        Assert.Equal(Pdf, await s.Cliente.GetByteArrayAsync(Enlace(html, nombre, "Ver")));
        Assert.Contains("<h1>Ejemplo 2.1.2</h1>", await s.Get(Enlace(html, "", "Siguiente")));
        Assert.Contains("<h1>Ejemplo 1.2.2</h1>", await s.Get(Enlace(html, "", "Anterior")));
        // The trailing digits of 2.2.2's edit link; asking for the next example after the last one
        // stays on 2.2.2.
        var ultimo = Regex.Match(Fila(index, "2.2.2"), @"\d+$").Value;
        Assert.Contains("<h1>Ejemplo 2.2.2</h1>", await s.Get($"{Guia}SiguienteEjemplo?guiaPostulanteID={ultimo}&institucionPostulanteID={Postulacion(index)}"));
        Assert.Contains("<select id=\"EjemploID\"", await s.Get(Guia + "EditarGuiaPostulante/" + ultimo));
        Assert.Contains("<select id=\"EquipoEvaluadorID\"", await s.Get(Guia + "CrearGuiaPostulante"));
        // the shared view's form (no "vista") saves the row's team
        var equipo = Regex.Matches(Regex.Match(await s.Get(Guia + "EditarGuiaPostulante/" + ultimo), @"id=""EquipoEvaluadorID"".*?</select>", RegexOptions.Singleline).Value, @"value=""(\d+)""").Last().Groups[1].Value;
        // Leaving out vista and the page's own team field makes the appended team the only value
        // sent.
        await s.Post(Guia + "EditarGuiaPostulante", Campos(pagina).Where(c => c.Key != "vista" && c.Key != "EquipoEvaluadorID").Append(new("EquipoEvaluadorID", equipo)));
        Assert.Contains("/GuiaPostulantes/GuiaInstitucion", s.Ultima.RequestMessage.RequestUri.ToString());
        Assert.Contains($"<option selected=\"selected\" value=\"{equipo}\">", await s.Get(Guia + "EditarGuiaPostulante/" + Campos(pagina)[0].Value));
    }

    [Fact]
    public async Task LasEvidenciasSeListanAsignanYEliminan()
    {
        var s = await Entrar("evaluador.pnc@guia.example");
        var index = await s.Get(Guia + "Index");
        var pagina = await s.Get(Fila(index, "2.2.1"));
        string uno = Nuevo(), dos = Nuevo();
        var html = await s.Post(Guia + "EditarGuiaPostulante", Campos(pagina).Append(new("EvidenciaEnlace", uno)).Append(new("EvidenciaEnlace", dos)));
        // The EjemploID of example 2.2.2, to which the first link is then assigned.
        var otro = Campos(await s.Get(Fila(index, "2.2.2"))).First(c => c.Key == "EjemploID").Value;
        var lista = await s.Get($"{Guia}listasEvidencias?EjemploID={otro}&guiaPostulanteID={Campos(pagina)[0].Value}");
        Assert.Equal("True", await s.Get(Enlace(lista, uno, "Asignar")));
        Assert.Contains(uno + " <a", await s.Get(Fila(index, "2.2.2")));
        // The second link is deleted and is no longer shown on 2.2.1.
        Assert.Contains("La evdencia fue eliminada", await Eliminar(s, html, dos));
        Assert.DoesNotContain(dos, await s.Get(Fila(index, "2.2.1")));
    }

    [Fact]
    public async Task ElEvaluadorPuntuaUnSubcriterio()
    {
        var s = await Entrar("evaluador.pnc@guia.example");
        var html = await s.Get(Enlace(await s.Get(Guia + "Index"), "", "Puntuar subcriterio"));
        Assert.Contains("Subcriterio 1 1.1", html);
        Assert.Contains("Evaluador Gu&#237;a", html);
    }

    [Fact]
    public async Task ErroresInofensivos()
    {
        var s = await Entrar("evaluador.pnc@guia.example");
        var fila = Fila(await s.Get(Guia + "Index"), "1.2.2");
        var pagina = await s.Get(fila);
        Assert.Contains("El documento no es de tipo PDF.", await s.Post(Guia + "EditarGuiaPostulante", Campos(pagina), ("EvidenciaDocumento", "nota.txt", "texto"u8.ToArray())));
        var html = await s.Post(Guia + "EditarGuiaPostulante", Campos(pagina).Append(new("EvidenciaEnlace", Nuevo())));
        var respuesta = "";
        // Deletes each listed evidence from the same page in turn and keeps only the last reply,
        // which refuses to leave the example empty; one evidence remains.
        foreach (Match m in Regex.Matches(html, @"<li>([^<]+) <a [^\n]*Eliminar</button>")) respuesta = await Eliminar(s, html, m.Groups[1].Value);
        Assert.Contains("El ejemplo no puede quedarse sin evidencias", respuesta);
        Assert.Single(Regex.Matches(await s.Get(fila), "Eliminar</button>"));
        // an example that does not exist; the guides of an evaluator with no team yet
        await s.Get(Guia + "EditarEjemplo?guiaPostulanteID=999999");
        Assert.Equal("/GuiaPostulantes", s.Ultima.RequestMessage.RequestUri.AbsolutePath);
        var nuevo = await Entrar(await EvaluadorTests.Registrar(), RegistroTests.Clave);
        foreach (var guia in new[] { Guia, "/GuiaPostulantePPC/" })
        {
            await nuevo.Get(guia + "Index");
            // Both guide indexes must answer 200 OK for this account.
            Assert.Equal(HttpStatusCode.OK, nuevo.Ultima.StatusCode);
        }
    }
}
