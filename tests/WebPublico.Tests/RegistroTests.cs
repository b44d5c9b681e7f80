/*
 * Tests account registration and sign-in through AccountController's forms. Campos builds the
 * registration fields, and RegistrarPostulante and Jurado create users that other files reuse.
 * Ingresar follows the two-step sign-in, where PreLogin takes the e-mail and returns the form that
 * takes the password. RegistrarComo registers a user for a perfil, signs in and opens the same
 * registration page again. The tests then check the stored files and the mails, and the refusals
 * for a duplicate e-mail, a short password, a missing name, a wrong file type and an unknown
 * award.
 */
namespace WebPublico.Tests;

// Registration and sign-in (AccountController).
public class RegistroTests
{
    /// <summary>
    /// The shared password has eight characters, enough for the six-character minimum that
    /// ErroresDeRegistro checks.
    /// </summary>
    public const string Clave = "Clave123";

    // The fields every registration form posts; `mas` adds or overrides fields.
    public static List<KeyValuePair<string, string>> Campos(string email, string role, int premioID, params (string campo, string valor)[] mas)
    {
        // A dictionary, so each name in mas replaces the default instead of adding a second field
        // with the same name.
        var c = new Dictionary<string, string>
        {
            ["Nombre"] = "ana", ["Apellido"] = "pérez", ["NumeroDocumentoIdentidad"] = "00112345678", ["Telefono"] = "8095550000",
            ["Genero"] = "FEMENINO", ["Email"] = email, ["Password"] = Clave, ["ConfirmPassword"] = Clave, ["Role"] = role,
            ["PoliticaUso"] = "true", ["PoliticaPrivacidad"] = "true", ["premioID"] = premioID.ToString()
        };
        foreach (var m in mas) c[m.campo] = m.valor;
        return c.ToList();
    }

    /// <summary>
    /// Twelve hex digits of a new Guid keep addresses distinct. NuevoCorreo("p") gives p followed
    /// by 12 hex characters at prueba.example.
    /// </summary>
    public static string NuevoCorreo(string prefijo = "u") => prefijo + Guid.NewGuid().ToString("N")[..12] + "@prueba.example";

    // Registers a new postulante of the award through /Account/Register; leaves `s` signed in as them on the home page. Returns the e-mail (= user name; password Clave).
    public static async Task<string> RegistrarPostulante(Sitio s, int premioID = 1, int institucionID = 1, bool coordinador = true)
    {
        var email = NuevoCorreo("p");
        // The institution and the coordinator flag are added through mas, with the flag posted as
        // the text true or false.
        await s.Enviar($"/Account/Register?premioID={premioID}&perfil=postulante", "/Account/Register",
            Campos(email, "POSTULANTE", premioID, ("OrganismoID", institucionID.ToString()), ("IsCoordinador", coordinador ? "true" : "false")));
        return email;
    }

    // A new jury member of award 1 (a user with no institution), signed in.
    public static async Task<Sitio> Jurado()
    {
        var (s, email) = (new Sitio(), NuevoCorreo("j"));
        // Unlike a postulante, a jury member is signed in explicitly after registering.
        await s.Enviar("/Account/Register?premioID=1&perfil=jurado", "/Account/Register", Campos(email, "JURADO", 1));
        await Ingresar(s, email);
        return s;
    }

    // Signs `s` in through Login → PreLogin → Login; returns the last page.
    public static async Task<string> Ingresar(Sitio s, string email, string clave = Clave, string inicio = "/Account/Login")
    {
        // The start page is loaded first. Its final URI, including any query it carries after a
        // redirect, becomes the PreLogin address once Login is swapped for PreLogin in the path.
        await s.Get(inicio);
        var pre = await s.Post(s.Ultima.RequestMessage.RequestUri.PathAndQuery.Replace("/Account/Login", "/Account/PreLogin"), new Dictionary<string, string> { ["Email"] = email });
        // Takes the form action containing Login from the PreLogin answer and HTML-decodes it,
        // since it is read from markup.
        var accion = System.Text.RegularExpressions.Regex.Match(pre, @"<form action=""([^""]*Login[^""]*)""").Groups[1].Value;
        // The anti-forgery token is taken from the PreLogin page's Login form, and the password is
        // posted under the lowercase name password.
        return await s.Post(System.Net.WebUtility.HtmlDecode(accion), new Dictionary<string, string> { ["Email"] = email, ["password"] = clave, ["__RequestVerificationToken"] = Sitio.Token(pre, "Login") });
    }

    [Fact]
    public async Task RegistroDePostulante()
    {
        var s = new Sitio();
        var email = await RegistrarPostulante(s);
        // Ultima's content may be null; an empty page is then used instead.
        var html = s.Ultima.Content == null ? "" : await s.Ultima.Content.ReadAsStringAsync();
        Assert.Equal("/", s.Ultima.RequestMessage.RequestUri.AbsolutePath);
        Assert.Contains("Usuario Creado", html);
        Assert.Contains(email, html);
        await s.Get("/Account/Perfil");
        // Opening the profile must not bounce to Login, which shows the session is signed in.
        Assert.DoesNotContain("/Account/Login", s.Ultima.RequestMessage.RequestUri.AbsolutePath);
        var correos = Sitio.Correos();
        Assert.Contains("To: " + email, correos);
        Assert.Contains("To: award.national@awards.example", correos);
    }

    [Fact]
    public async Task IngresoConClave()
    {
        var email = await RegistrarPostulante(new Sitio());
        var s = new Sitio();
        await s.Get("/Account/Perfil");
        Assert.Equal("/Account/Login", s.Ultima.RequestMessage.RequestUri.AbsolutePath);
        // Sign-in starts from the Login URI that the profile redirect produced, query included, so
        // it returns to the profile. The profile without an id then shows idNoExiste.
        var html = await Ingresar(s, email, Clave, s.Ultima.RequestMessage.RequestUri.PathAndQuery);
        Assert.Contains("idNoExiste", s.Ultima.RequestMessage.RequestUri.Query);
        Assert.Contains(email, html);
    }

    [Fact]
    public async Task ErroresDeIngreso()
    {
        var email = await RegistrarPostulante(new Sitio());
        var s = new Sitio();
        // PreLogin must not reveal the account's role.
        Assert.DoesNotContain("POSTULANTE", await s.Post("/Account/PreLogin", new Dictionary<string, string> { ["Email"] = email }));
        var html = await Ingresar(s, email, "otraClave");
        Assert.Contains("Inicio de sesión no válido", System.Net.WebUtility.HtmlDecode(html));
        Assert.Contains("/Account/PreLogin", html);
        // an address with no account gets the same password page, and the same refusal
        var otro = NuevoCorreo();
        html = await s.Post("/Account/PreLogin", new Dictionary<string, string> { ["Email"] = otro });
        Assert.DoesNotContain("No Existe", html);
        Assert.Contains("name=\"password\"", html);
        Assert.Contains("Inicio de sesión no válido", System.Net.WebUtility.HtmlDecode(await Ingresar(s, otro)));
    }

    /// <summary>
    /// WEB_ROOT overrides the search; otherwise Raiz climbs up from the base directory.
    /// </summary>
    static readonly string WebRoot = Environment.GetEnvironmentVariable("WEB_ROOT") ?? Raiz(AppContext.BaseDirectory);
    /// <summary>
    /// Recursively climbs the parent directories until one contains src/WebPublico.WebUI, so such a
    /// directory must exist above the base directory.
    /// </summary>
    static string Raiz(string d) => Directory.Exists(Path.Combine(d, "src/WebPublico.WebUI")) ? Path.Combine(d, "src/WebPublico.WebUI") : Raiz(Path.GetDirectoryName(d.TrimEnd('/')));
    /// <summary>
    /// Each call yields a different PDF body, so stored files can be matched to this test.
    /// </summary>
    static byte[] Pdf() => System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 " + Guid.NewGuid());
    static string Texto(string html) => System.Net.WebUtility.HtmlDecode(html);

    // Registers through the perfil's form (a fresh client), then signs in and asks to register again for the same award: the site answers "Rol ya Asignado" when the row for the award exists.
    static async Task<(string html, string email, string otraVez)> RegistrarComo(string perfil, string role, int premioID, (string, string)[] mas, params (string, string, byte[])[] archivos)
    {
        // The e-mail prefix is the perfil's first letter, for example e for evaluador.
        var s = new Sitio(); var email = NuevoCorreo(perfil[..1]);
        var html = await s.Enviar($"/Account/Register?premioID={premioID}&perfil={perfil}", "/Account/Register", Campos(email, role, premioID, mas), archivos);
        await Ingresar(s, email);
        // Both pages are HTML-decoded so that accented messages match plain text.
        return (Texto(html), email, Texto(await s.Get($"/Account/Register?premioID={premioID}&perfil={perfil}")));
    }

    [Fact]
    public async Task RegistroDeEvaluador()
    {
        // cv and etico come from separate calls to Pdf, so their bytes differ.
        byte[] cv = Pdf(), etico = Pdf();
        var (html, email, otraVez) = await RegistrarComo("evaluador", "EVALUADOR-EXTERNO", 1, new[] { ("IsEmpleado", "true"), ("LugarTrabajo", "MAP"), ("SectorTrabajo", "Público") },
            ("curriculum", "cv.pdf", cv), ("etico", "etico.pdf", etico));
        Assert.Contains("Usuario Creado", html);
        Assert.Contains("Rol ya Asignado", otraVez);
        // Both uploaded documents must be among the files stored in the cv folder under the web
        // root.
        var guardados = Directory.GetFiles(Path.Combine(WebRoot, "Usuarios/Documentos/cv")).Select(File.ReadAllBytes).ToList();
        Assert.Contains(guardados, b => b.SequenceEqual(cv));
        Assert.Contains(guardados, b => b.SequenceEqual(etico));
        // Matches the mail header with any whitespace between the To line and the Subject line.
        Assert.Matches("To: " + email + "\\s+Subject: Nuevo aspirante a evaluador inscrito", Sitio.Correos());
    }

    [Fact]
    public async Task RegistroDeJurado()
    {
        // Registers a jury president for award 2. A new visitor's jury form for that award must
        // then say it already has a president.
        var (html, _, otraVez) = await RegistrarComo("jurado", "JURADO", 2, new[] { ("Presidente", "true") });
        Assert.Contains("Usuario Creado", html);
        Assert.Contains("Rol ya Asignado", otraVez);
        Assert.Contains("ya tiene presidente", await new Sitio().Get("/Account/Register?premioID=2&perfil=jurado"));
    }

    [Fact]
    public async Task RegistroDeSecretaria()
    {
        // A secretary registers with no extra fields.
        var (html, _, otraVez) = await RegistrarComo("secretaria", "SECRETARIA-JURADO", 1, new (string, string)[0]);
        Assert.Contains("Su usuario SECRETARIA-JURADO se ha registrado", html);
        Assert.Contains("Rol ya Asignado", otraVez);
    }

    [Fact]
    public async Task PostulanteQuePideOtroPerfilVaAAgregarRol()
    {
        var s = new Sitio();
        await RegistrarPostulante(s);
        await s.Get("/Account/Register?premioID=1&perfil=jurado");
        // A signed-in postulante asking for the jury registration is redirected to AgregarRol,
        // with their user id in the path and the requested role and award in the query.
        Assert.Matches("^/Account/AgregarRol/[-0-9a-f]+\\?rolSeleccionado=JURADO&premioID=1$", s.Ultima.RequestMessage.RequestUri.PathAndQuery);
    }

    [Fact]
    public async Task RegistroPIMP()
    {
        var s = new Sitio(); var email = NuevoCorreo("i");
        // RegisterPIMP for award 3 with institution 4 lands on the home page showing the e-mail.
        var html = await s.Enviar("/Account/RegisterPIMP?role=postulante", "/Account/RegisterPIMP", Campos(email, "POSTULANTE", 3, ("OrganismoID", "4")));
        Assert.Equal("/", s.Ultima.RequestMessage.RequestUri.AbsolutePath);
        Assert.Contains(email, html);
        // the form without a role lists every role; ADMIN is not one a visitor may take, and the name is required
        var otro = new Sitio();
        Assert.Contains(">ADMIN</option>", await otro.Get("/Account/RegisterPIMP"));
        html = Texto(await otro.Enviar("/Account/RegisterPIMP", "/Account/RegisterPIMP", Campos(NuevoCorreo("i"), "ADMIN", 3, ("OrganismoID", "4"))));
        Assert.Contains("El rol ADMIN no se puede solicitar al registrarse", html);
        Assert.Contains("Es obligatorio suplir su nombre", await otro.Enviar("/Account/RegisterPIMP", "/Account/RegisterPIMP", Campos(NuevoCorreo("i"), "POSTULANTE", 3, ("Nombre", ""))));
        // The missing-name refusal keeps the visitor on RegisterPIMP.
        Assert.Equal("/Account/RegisterPIMP", otro.Ultima.RequestMessage.RequestUri.AbsolutePath);
    }

    [Fact]
    public async Task ListasDependientes()
    {
        var s = new Sitio();
        Assert.Contains("Distrito Nacional municipio 1", await s.Get("/Account/GetMunicipioList?provinciaId=1"));
        Assert.Contains("Distrito 08-01", await s.Get("/Account/GetDistritosEducativosList?DireccionRegionalID=1"));
    }

    // No page of the site issues an e-mail confirmation token, so only the missing-argument path can be tried.
    [Fact]
    public async Task ConfirmarCorreoSinArgumentos()
    {
        Assert.Contains("<h1>Error</h1>", await new Sitio().Get("/Account/ConfirmEmail"));
    }

    [Fact]
    public async Task ErroresDeRegistro()
    {
        var email = await RegistrarPostulante(new Sitio());
        var s = new Sitio();
        // Reusing an e-mail that already has an account is refused.
        var html = Texto(await s.Enviar("/Account/Register?premioID=1&perfil=postulante", "/Account/Register", Campos(email, "POSTULANTE", 1, ("OrganismoID", "1"))));
        Assert.Contains("Ya existe un usuario registrado con ese correo electrónico", html);
        // A five-character password is refused with the minimum-length message.
        html = await s.Enviar("/Account/Register?premioID=1&perfil=postulante", "/Account/Register", Campos(NuevoCorreo(), "POSTULANTE", 1, ("OrganismoID", "1"), ("Password", "abcde"), ("ConfirmPassword", "abcde")));
        Assert.Contains("La contraseña Password debe ser al menos de 6 caracteres.", Texto(html));
        html = await s.Enviar("/Account/Register?premioID=1&perfil=postulante", "/Account/Register", Campos(NuevoCorreo(), "POSTULANTE", 1, ("OrganismoID", "1"), ("Nombre", "")));
        Assert.Contains("Es obligatorio suplir su nombre", html);
        var evaluador = Campos(NuevoCorreo(), "EVALUADOR-EXTERNO", 1);
        // A curriculum named cv.doc is refused even though its bytes are a PDF.
        Assert.Contains("El tipo de documento permitido es .pdf", Texto(await s.Enviar("/Account/Register?premioID=1&perfil=evaluador", "/Account/Register", evaluador, ("curriculum", "cv.doc", Pdf()))));
        // With a valid curriculum but no signed ethics code, the form asks for the code.
        Assert.Contains("Debe de subir su código ético firmado", Texto(await s.Enviar("/Account/Register?premioID=1&perfil=evaluador", "/Account/Register", evaluador, ("curriculum", "cv.pdf", Pdf()))));
        // An unknown award id shows Premio No encontrado.
        Assert.Contains("Premio No encontrado", Texto(await s.Get("/Account/Register?premioID=999&perfil=postulante")));
    }
}
