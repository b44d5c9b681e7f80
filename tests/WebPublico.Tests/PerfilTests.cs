/*
 * Exercises the public home and award pages and a signed-in user's profile: viewing it, editing it
 * with file uploads, and adding or switching roles. Postulante registers a fresh user through
 * RegistroTests and reads the user id from the profile link in the page header. Datos builds the
 * profile edit fields for that id. The error cases cover a missing or unknown id, a missing award,
 * and a user joining a team that already has three members.
 */
namespace WebPublico.Tests;

// Profile, roles, home and award pages.
public class PerfilTests
{
    [Fact]
    public async Task PaginasDeInicio()
    {
        var sitio = new Sitio();
        // The home page echoes mensaje and texto joined by a space.
        Assert.Contains("Hola Mundo", await sitio.Get("/Home/Index?mensaje=Hola&texto=Mundo&tipo=success"));
        // The institucionExiste code expands to a sentence built around param.
        Assert.Contains("La Instituci&#243;n con el ID: 7 ya se encuentra postulando", await sitio.Get("/Home/IndexPIMP?mensaje=institucionExiste&param=7"));
        Assert.Contains("Your application description page.", await sitio.Get("/Home/About"));
        Assert.Contains("Your contact page.", await sitio.Get("/Home/Contact"));
        Assert.Contains("<h1>Referencias</h1>", await sitio.Get("/Home/Referencias"));
        // An ErrorPage given a null-reference message shows the friendly not-found text.
        Assert.Contains("No se encontr&#243; valor alguno", await sitio.Get("/Home/ErrorPage?ex=" + Uri.EscapeDataString("Object reference not set to an instance of an object.")));
    }

    [Fact]
    public async Task PaginasDePremios()
    {
        var sitio = new Sitio();
        var html = await sitio.Get("/Premios/PremioNacional?siglas=PNC");
        Assert.Contains("data-id=\"1\"", html);
        Assert.Contains("<span>Postularse</span>", html);
        // On the award's timeline, the postulation step must come before the jury's deliberation.
        Assert.True(html.IndexOf("Postulaci&#243;n de instituciones") < html.IndexOf("Deliberaci&#243;n del jurado"));
        // The anonymous page has no user panel, while the same page for a signed-in postulante
        // does.
        Assert.DoesNotContain("premioUsuario", html);
        Assert.Contains("id=\"premioUsuario\"", await (await Postulante()).sitio.Get("/Premios/PremioNacional?siglas=PNC"));
        // Unknown siglas show the no-active-award message.
        Assert.Contains("No hay premio activo", await sitio.Get("/Premios/PremioNacional?siglas=NADA"));
        Assert.Contains("premioID=3", await sitio.Get("/Premios/PremioInstitucional?siglas=PIMP"));
        Assert.Contains("premioID=2", await sitio.Get("/Premios/PremioProvincial?siglas=PPC"));
        Assert.Contains("siglas=PNC", await sitio.Get("/Premios"));
        // Each sub-page of the national award must answer 200.
        foreach (var p in new[] { "Proceso_seleccion", "Bases", "Pasos-Inscripcion", "Calendario" })
        {
            await sitio.Get("/Premios/PremioNacional/" + p);
            Assert.Equal(System.Net.HttpStatusCode.OK, sitio.Ultima.StatusCode);
        }
    }

    // A new postulante of institution `inst` (team coordinator when `coord`) for award 1, signed in: the visitor and the user's id (from the header's profile link).
    static async Task<(Sitio sitio, string id)> Postulante(int inst = 1, bool coord = false)
    {
        var sitio = new Sitio();
        await RegistroTests.RegistrarPostulante(sitio, 1, inst, coord);
        return (sitio, Id(await sitio.Get("/")));
    }

    /// <summary>
    /// Returns the first run of word characters and hyphens after /Account/Perfil/, or an empty
    /// string when the page has no such link.
    /// </summary>
    static string Id(string html) => System.Text.RegularExpressions.Regex.Match(html, @"/Account/Perfil/([\w-]+)").Groups[1].Value;

    /// <summary>
    /// Builds profile edit fields for user id with role rol and institution inst. The e-mail is new
    /// on every call, so an edit never reuses an address.
    /// </summary>
    static Dictionary<string, string> Datos(string id, string rol, string inst = "1") => new()
    {
        ["Id"] = id, ["premioID"] = "1", ["Nombre"] = "Luisa", ["Apellido"] = "Gómez", ["NumeroDocumentoIdentidad"] = "001-0000001-1", ["Telefono"] = "809-555-0101",
        ["TelefonoSecundario"] = "", ["Email"] = Guid.NewGuid().ToString("N") + "@prueba.example", ["IsCoordinador"] = "false", ["Role"] = rol, ["InstitucionPublicaID"] = inst
    };

    [Fact]
    public async Task VerPerfil()
    {
        // A coordinator of institution 2.
        var (sitio, _) = await Postulante(2, coord: true);
        // The header link with id perfil is read from the markup and HTML-decoded before it is
        // requested.
        var enlace = System.Text.RegularExpressions.Regex.Match(await sitio.Get("/"), @"<a id=""perfil"" href=""([^""]+)""").Groups[1].Value;
        var html = await sitio.Get(System.Net.WebUtility.HtmlDecode(enlace));
        // ANA P is the upper-cased start of the name ana and surname pérez that
        // RegistroTests.Campos posts.
        Assert.Contains("ANA P", html);
        Assert.Contains("POSTULANTE", html);
        Assert.Contains("id=\"coordinador\"", html);
        // Only the text after the coordinator marker is searched, so at least one list item must
        // follow it.
        Assert.Contains("<li>", html.Substring(html.IndexOf("id=\"coordinador\"")));
        // the same profile opened without an award
        Assert.Contains("id=\"coordinador\"", await sitio.Get(System.Net.WebUtility.HtmlDecode(enlace).Split('?')[0]));
    }

    [Fact]
    public async Task EditarPerfil()
    {
        var (sitio, id) = await Postulante();
        // The fake PDF starts with a PDF header and includes the id, so its bytes are unique to
        // this run and can be compared after download.
        var pdf = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 cv " + id);
        var datos = Datos(id, "EVALUADOR-EXTERNO");
        var foto = System.Text.Encoding.ASCII.GetBytes("foto " + id);
        // The edit is sent from the profile page with two files, curriculum and imagen, and it
        // switches the role to EVALUADOR-EXTERNO.
        var html = await sitio.Enviar($"/Account/Perfil?id={id}&premioID=1", "/Account/EditUsuario", datos, ("curriculum", "cv.pdf", pdf), ("imagen", "foto.png", foto));
        Assert.Contains("Actualizaci&#243;n exitosa", html);
        Assert.Contains("Luisa", html);
        var cv = System.Text.RegularExpressions.Regex.Match(html, @"id=""cv"" href=""([^""]+)""").Groups[1].Value;
        // The link is site-relative. Trimming the leading slash makes GetByteArrayAsync resolve it
        // against the client's base address, and the served bytes must equal the upload.
        Assert.Equal(pdf, await sitio.Cliente.GetByteArrayAsync(cv.TrimStart('/')));
        var imagen = System.Text.RegularExpressions.Regex.Match(html, @"id=""imagen"" src=""([^""]+)""").Groups[1].Value;
        Assert.Equal(foto, await sitio.Cliente.GetByteArrayAsync(imagen.TrimStart('/')));
        // Carriage returns are removed so that the To line and the Subject line match as separated
        // by a single newline.
        Assert.Contains("To: " + datos["Email"] + "\nSubject: Nuevo aspirante a evaluador inscrito", Sitio.Correos().Replace("\r", ""));
    }

    [Fact]
    public async Task AgregarYCambiarRol()
    {
        var (sitio, id) = await Postulante();
        // The add-role form for JURADO must ask for an institution.
        var form = await sitio.Get($"/Account/AgregarRol?id={id}&rolSeleccionado=JURADO&premioID=1");
        Assert.Contains("OrganismoID", form);
        // Posts the role request for award 1 and institution 1, with both the usage and privacy
        // policies accepted.
        var html = await sitio.Post("/Account/AgregarRol", new Dictionary<string, string>
            { ["UsuarioID"] = id, ["RoleSeleccionado"] = "JURADO", ["Premio.PremioID"] = "1", ["OrganismoID"] = "1", ["PoliticaUso"] = "true", ["PoliticaPrivacidad"] = "true" });
        Assert.Contains("Rol Asignado", html);
        // The role switch is posted from the profile page, and the profile opened without an award
        // must then show JURADO.
        html = await sitio.Enviar($"/Account/Perfil?id={id}&premioID=1", "/Account/CambiarRolPost", new Dictionary<string, string> { ["UserId"] = id, ["RoleToAssign"] = "JURADO" });
        Assert.Contains("Ahora tiene el rol de: JURADO", html);
        Assert.Contains("<span id=\"rol\">JURADO</span>", await sitio.Get($"/Account/Perfil?id={id}"));
    }

    [Fact]
    public async Task ErroresInofensivos()
    {
        var (sitio, id) = await Postulante();
        // With no id, or with an unknown one, the profile shows an error code instead of failing.
        Assert.Contains("idNoExiste", await sitio.Get("/Account/Perfil"));
        Assert.Contains("userNoExiste", await sitio.Get("/Account/Perfil?id=nadie"));
        Assert.Contains("Premio No encontrado", await sitio.Get($"/Account/AgregarRol?id={id}&rolSeleccionado=JURADO&premioID=0"));
        // a team of three active members at institution 3, then one more asks to join it
        for (int i = 0; i < 3; i++) await Postulante(3);
        var (otro, correo) = (new Sitio(), RegistroTests.NuevoCorreo("j"));
        await otro.Enviar("/Account/Register?premioID=1&perfil=jurado", "/Account/Register", RegistroTests.Campos(correo, "JURADO", 1));
        var otroId = Id(await RegistroTests.Ingresar(otro, correo));
        // Datos with role POSTULANTE and institution 3 asks the site to place this jury user in
        // the already full team.
        var html = await otro.Enviar($"/Account/Perfil?id={otroId}&premioID=1", "/Account/EditUsuario", Datos(otroId, "POSTULANTE", "3"));
        Assert.Contains("Equipo Completo!", html);
    }
}
