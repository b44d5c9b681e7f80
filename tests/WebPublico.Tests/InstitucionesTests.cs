/*
 * Drives the institution pages of the running site as an anonymous visitor or as a signed-in
 * postulante, posting real forms and reading values back out of the returned HTML. Registrar fills
 * a complete registration form with a random RNC, so each call creates a distinct institution.
 * NuevaInstitucion then recovers that institution's numeric id from the shared reader's list. The
 * tests combine these helpers with PostulacionTests and RegistroTests to sign in users of the new
 * institution and apply to award 1. They then check accepted and refused edits, the dependent
 * drop-downs and the error pages.
 */
using System.Text.RegularExpressions;

namespace WebPublico.Tests;

// Registering, listing, viewing and editing institutions (RegistroOrganismo, Organismo).
public class InstitucionesTests
{
    /// <summary>
    /// Pairs a flat name, value, name, value list into form fields. A trailing odd item is dropped
    /// because Range stops at Length / 2, so Campos("a", "1", "b") yields only a=1. Repeated names
    /// are kept as separate pairs.
    /// </summary>
    static List<KeyValuePair<string, string>> Campos(params string[] nv) =>
        Enumerable.Range(0, nv.Length / 2).Select(i => new KeyValuePair<string, string>(nv[2 * i], nv[2 * i + 1])).ToList();

    // Registers a new institution through the site's form (`mas` adds or overrides fields); returns its name and RNC.
    internal static async Task<(string nombre, string rnc)> Registrar(Sitio s, string sector = "Externo", int premioID = 1, params string[] mas)
    {
        // The RNC is nine digits from 100000000 up to 999999998, since the upper bound is
        // exclusive. It also seeds the name, the surname and the e-mail, so these differ from one
        // call to the next.
        var rnc = Random.Shared.NextInt64(100000000, 999999999).ToString();
        var nombre = "UNIDAD " + rnc;
        // The form page is loaded on the same visitor with the same premioID as the post that
        // follows.
        await s.Get("/RegistroOrganismo/CrearRegistroOrganismo?premioID=" + premioID);
        // Chunk(2) splits the defaults into name, value pairs. Any pair whose name appears at an
        // even index of mas is dropped, and mas is appended, so overrides replace a default
        // instead of duplicating it. With mas = Nombre, "" the default Nombre is removed and an
        // empty Nombre is posted; names in mas that are not defaults are simply added.
        await s.Post("/RegistroOrganismo/EditarRegistroOrganismo", Campos(new[] { "OrganismoID", "0", "premioID", premioID.ToString(), "Nombre", nombre,
            "RNC", rnc, "DireccionFisica", "Calle 1", "Sector", sector, "TelefonoOrganismo1", "809-555-1234", "Email", rnc + "@unidad.example",
            "FuncionarioNombre", "Ana", "FuncionarioApellido", "Perez " + rnc, "FuncionarioCargo", "Directora", "ProvinciaID", "1", "MunicipioID", "1" }
            .Chunk(2).Where(c => !mas.Where((_, i) => i % 2 == 0).Contains(c[0])).SelectMany(c => c).Concat(mas).ToArray()));
        return (nombre, rnc);
    }

    // A signed-in postulante (of a seeded institution) who reads the institution lists.
    static readonly Lazy<Task<Sitio>> lector = new(() => PostulacionTests.Postulante(1, 1));

    // A new institution: registered, then found by name in the institution list.
    internal static async Task<(int id, string nombre)> NuevaInstitucion()
    {
        // The institution is registered from a throwaway anonymous visitor, and its RNC is not
        // needed here.
        var (nombre, _) = await Registrar(new Sitio());
        var html = await (await lector.Value).Get("/RegistroOrganismo/Index");
        // Looks for the row whose first cell is a number directly followed by the name cell. If no
        // row matches, the empty group makes int.Parse throw. The name goes into the pattern as
        // is; it holds only letters, a space and digits.
        return (int.Parse(Regex.Match(html, @"<td>(\d+)</td><td>" + nombre + "<").Groups[1].Value), nombre);
    }

    [Fact]
    public async Task RegistrarInstitucionLlevaAlRegistroDelPostulante()
    {
        var s = new Sitio();
        var form = await s.Get("/RegistroOrganismo/CrearRegistroOrganismo?premioID=1");
        // The fresh registration form must carry a DPSID field.
        Assert.Contains("name=\"DPSID\"", form);
        // Registrar reloads the form and posts on the same visitor, so Ultima is then the response
        // to that post, and the next lines inspect its request URI to see where the site sent the
        // visitor.
        var (nombre, _) = await Registrar(s);
        Assert.Contains("/Account/Register", s.Ultima.RequestMessage.RequestUri.ToString());
        Assert.Contains("premioId=1", s.Ultima.RequestMessage.RequestUri.Query);
        // The page reached is fetched again by its path and query to read its notice, whose
        // accents arrive as numeric HTML entities.
        Assert.Contains("La coordinaci&#243;n estar&#225; revisando", await s.Get(s.Ultima.RequestMessage.RequestUri.PathAndQuery));
        // The captured mail text must name the new institution; the match ignores case.
        Assert.Contains("Nuevo registro de Organismo con el nombre de: " + nombre, Sitio.Correos(), StringComparison.OrdinalIgnoreCase);
    }

    [Fact]
    public async Task ListasMuestranLaInstitucionRegistrada()
    {
        var (id, nombre) = await NuevaInstitucion();
        var s = await lector.Value;
        // The same id and name row must appear in both the registration list and the institution
        // list.
        Assert.Contains($"<td>{id}</td><td>{nombre}</td>", await s.Get("/RegistroOrganismo/Index"));
        Assert.Contains($"<td>{id}</td><td>{nombre}</td>", await s.Get("/Organismo/Index"));
    }

    [Fact]
    public async Task PerfilDeLaInstitucion()
    {
        var (id, nombre) = await NuevaInstitucion();
        // A coordinator linked to the new institution. Perfil with only siglas shows the signed-in
        // user's own institution.
        var s = await PostulacionTests.Postulante(id, 1);
        var html = await s.Get("/Organismo/Perfil?siglas=PNC");
        Assert.Contains("<h1>" + nombre + "</h1>", html);
        Assert.Contains("Premio Nacional a la Calidad", html);
    }

    [Fact]
    public async Task EditarInstitucion()
    {
        var (id, nombre) = await NuevaInstitucion();
        var s = await PostulacionTests.Postulante(id, 1);
        // Applying to award 1 returns the InstitucionPostulante id that the edit pages take.
        var ip = await PostulacionTests.Postular(s, 1);
        var form = await s.Get("/Organismo/EditarOrganismo?InstitucionPostulanteID=" + ip);
        Assert.Contains($"value=\"{nombre}\"", form);
        // Registrar posted ProvinciaID 1, which the edit form must show selected as Distrito
        // Nacional.
        Assert.Contains("<option selected=\"selected\" value=\"1\">Distrito Nacional</option>", form);
        Assert.Contains($"value=\"{nombre}\"", await s.Get($"/Organismo/EditarOrganismoByOrganismoId?organismoId={id}&siglas=PNC"));
        Assert.Contains($"value=\"{nombre}\"", await s.Get("/RegistroOrganismo/EditarRegistroOrganismo?InstitucionPostulanteID=" + ip));
        // The edit page is given first and the post action second. The edit sends a new name,
        // province 2, a new e-mail and an RNC of x plus the id, which cannot equal a numeric RNC.
        await s.Enviar("/Organismo/EditarOrganismo?InstitucionPostulanteID=" + ip, "/Organismo/EditarOrganismo", Edicion(id, nombre + " EDITADA", "x" + id));
        var perfil = await s.Get("/Organismo/Perfil?siglas=PNC");
        Assert.Contains("<h1>" + nombre + " EDITADA</h1>", perfil);
        Assert.Contains("nuevo@unidad.example", perfil);
        Assert.Contains("<h1>" + nombre + " EDITADA</h1>", await s.Get("/InstitucionPostulante/Perfil/" + ip));
    }

    /// <summary>
    /// Builds the fields for an institution edit. Unlike Registrar it sends no premioID, telephone
    /// or MunicipioID, and callers append premioID when posting to the registration form's action.
    /// </summary>
    static List<KeyValuePair<string, string>> Edicion(int id, string nombre, string rnc) => Campos("OrganismoID", id.ToString(), "Nombre", nombre, "RNC", rnc, "DireccionFisica", "Calle 2",
        "Sector", "EXTERNO", "Email", "nuevo@unidad.example", "FuncionarioNombre", "Luis", "FuncionarioApellido", "Gomez " + id, "FuncionarioCargo", "Jefe", "ProvinciaID", "2");

    [Fact]
    public async Task RegistrosRechazados()
    {
        // a required field left empty
        var s = new Sitio();
        // Nombre is overridden with an empty value. The validation message then arrives in the
        // redirect's query, which is unescaped before matching.
        await Registrar(s, "Externo", 1, "Nombre", "");
        Assert.Contains("Uno de los valores está incorrecto", Uri.UnescapeDataString(s.Ultima.RequestMessage.RequestUri.Query));
        // a school's code already registered
        var codigo = "C" + Guid.NewGuid().ToString("N")[..8];
        await Registrar(new Sitio(), "Externo", 1, "CodigoCentroEducativo", codigo);
        await Registrar(s, "Externo", 1, "CodigoCentroEducativo", codigo);
        // The refusal page is fetched again and HTML-decoded so that the accented word matches.
        Assert.Contains("código: " + codigo + " ya existe", System.Net.WebUtility.HtmlDecode(await s.Get(s.Ultima.RequestMessage.RequestUri.PathAndQuery)));
    }

    [Fact]
    public async Task EdicionesRechazadas()
    {
        var (id, nombre) = await NuevaInstitucion();
        // A second institution whose RNC the last edit below tries to take.
        var (_, otroRnc) = await Registrar(new Sitio());
        var s = await PostulacionTests.Postulante(id, 1);
        var ip = await PostulacionTests.Postular(s, 1);
        // the anonymous registration form opened for this institution
        var visitante = new Sitio();
        var form = await visitante.Get("/RegistroOrganismo/EditarRegistroOrganismo?InstitucionPostulanteID=" + ip);
        Assert.Contains($"value=\"{nombre}\"", form);
        // An anonymous visitor posts a rename through the registration form, and the profile
        // checked next must still show the original name.
        await visitante.Post("/RegistroOrganismo/EditarRegistroOrganismo", Edicion(id, "AJENA " + id, "1").Append(new("premioID", "1")));
        Assert.Contains("<h1>" + nombre + "</h1>", await s.Get("/Organismo/Perfil?siglas=PNC"));
        // its coordinator leaves the name empty, in either form, or takes another institution's RNC
        var html = await s.Post("/RegistroOrganismo/EditarRegistroOrganismo", Edicion(id, "", "1").Append(new("premioID", "1")));
        Assert.Contains("Uno de los valores está incorrecto", System.Net.WebUtility.HtmlDecode(html));
        html = await s.Enviar("/Organismo/EditarOrganismo?InstitucionPostulanteID=" + ip, "/Organismo/EditarOrganismo", Edicion(id, "", "1"));
        Assert.Contains("Uno de los valores está incorrecto", System.Net.WebUtility.HtmlDecode(html));
        // Taking the other institution's RNC must leave both the name and the RNC unchanged on the
        // profile.
        await s.Enviar("/Organismo/EditarOrganismo?InstitucionPostulanteID=" + ip, "/Organismo/EditarOrganismo", Edicion(id, nombre, otroRnc));
        var perfil = await s.Get("/Organismo/Perfil?siglas=PNC");
        Assert.Contains("<h1>" + nombre + "</h1>", perfil);
        Assert.DoesNotContain(otroRnc, perfil);
    }

    [Fact]
    public async Task ListasDependientes()
    {
        var s = new Sitio();
        // Both controllers serve the same dependent lists for province 1 and regional direction 1.
        foreach (var c in new[] { "RegistroOrganismo", "Organismo" })
        {
            Assert.Contains("Distrito Nacional municipio 1", await s.Get($"/{c}/GetMunicipioList?provinciaId=1"));
            Assert.Contains("Distrito 08-01", await s.Get($"/{c}/GetDistritosEducativosList?DireccionRegionalID=1"));
        }
    }

    [Fact]
    public async Task ErroresInofensivos()
    {
        var s = new Sitio();
        // Posts a registration with RNC 401000011, which the assertions show already exists, and
        // with no e-mail or telephone. The visitor still ends on the account registration page,
        // with the duplicate error carried in its query.
        await s.Post("/RegistroOrganismo/EditarRegistroOrganismo", Campos("OrganismoID", "0", "premioID", "1", "Nombre", "Copia", "RNC", "401000011",
            "DireccionFisica", "c", "Sector", "Externo", "FuncionarioNombre", "a", "FuncionarioApellido", "b", "FuncionarioCargo", "c"));
        Assert.Contains("/Account/Register", s.Ultima.RequestMessage.RequestUri.ToString());
        Assert.Contains("RNC: 401000011 ya existe", Uri.UnescapeDataString(s.Ultima.RequestMessage.RequestUri.Query));

        var (id, nombre) = await NuevaInstitucion();
        var p = await PostulacionTests.Postulante(id, 1);
        // Without organismoId, the edit page sends the user back to their institution's profile
        // for the award.
        await p.Get("/Organismo/EditarOrganismoByOrganismoId?siglas=PNC");
        Assert.EndsWith("/Organismo/Perfil?siglas=PNC", p.Ultima.RequestMessage.RequestUri.ToString());
        // a user with no institution (a jury member) opens the institution's profile
        Assert.Contains("No está vinculado a una institución", System.Net.WebUtility.HtmlDecode(await (await RegistroTests.Jurado()).Get("/Organismo/Perfil?siglas=PNC")));
    }
}
