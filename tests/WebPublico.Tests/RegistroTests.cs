namespace WebPublico.Tests;

// Issue 3: registration and sign-in (AccountController).
public class RegistroTests
{
    public const string Clave = "Clave123";

    // The fields every registration form posts; `mas` adds or overrides fields.
    public static List<KeyValuePair<string, string>> Campos(string email, string role, int premioID, params (string campo, string valor)[] mas)
    {
        var c = new Dictionary<string, string>
        {
            ["Nombre"] = "ana", ["Apellido"] = "pérez", ["NumeroDocumentoIdentidad"] = "00112345678", ["Telefono"] = "8095550000",
            ["Genero"] = "FEMENINO", ["Email"] = email, ["Password"] = Clave, ["ConfirmPassword"] = Clave, ["Role"] = role,
            ["PoliticaUso"] = "true", ["PoliticaPrivacidad"] = "true", ["premioID"] = premioID.ToString()
        };
        foreach (var m in mas) c[m.campo] = m.valor;
        return c.ToList();
    }

    public static string NuevoCorreo(string prefijo = "u") => prefijo + Guid.NewGuid().ToString("N")[..12] + "@prueba.example";

    // Registers a new postulante of the award through /Account/Register; leaves `s` signed in as them on the home page. Returns the e-mail (= user name; password Clave).
    public static async Task<string> RegistrarPostulante(Sitio s, int premioID = 1, int institucionID = 1, bool coordinador = true)
    {
        var email = NuevoCorreo("p");
        await s.Enviar($"/Account/Register?premioID={premioID}&perfil=postulante", "/Account/Register",
            Campos(email, "POSTULANTE", premioID, ("OrganismoID", institucionID.ToString()), ("IsCoordinador", coordinador ? "true" : "false")));
        return email;
    }

    // Signs `s` in through Login → PreLogin → Login; returns the last page.
    public static async Task<string> Ingresar(Sitio s, string email, string clave = Clave, string inicio = "/Account/Login")
    {
        await s.Get(inicio);
        var pre = await s.Post(s.Ultima.RequestMessage.RequestUri.PathAndQuery.Replace("/Account/Login", "/Account/PreLogin"), new Dictionary<string, string> { ["Email"] = email });
        var accion = System.Text.RegularExpressions.Regex.Match(pre, @"<form action=""([^""]*Login[^""]*)""").Groups[1].Value;
        return await s.Post(System.Net.WebUtility.HtmlDecode(accion), new Dictionary<string, string> { ["Email"] = email, ["password"] = clave, ["__RequestVerificationToken"] = Sitio.Token(pre, "Login") });
    }

    [Fact]
    public async Task RegistroDePostulante()
    {
        var s = new Sitio();
        var email = await RegistrarPostulante(s);
        var html = s.Ultima.Content == null ? "" : await s.Ultima.Content.ReadAsStringAsync();
        Assert.Equal("/", s.Ultima.RequestMessage.RequestUri.AbsolutePath);
        Assert.Contains("Usuario Creado", html);
        Assert.Contains(email, html);
        await s.Get("/Account/Perfil");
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
        var html = await Ingresar(s, email, Clave, s.Ultima.RequestMessage.RequestUri.PathAndQuery);
        Assert.Contains("idNoExiste", s.Ultima.RequestMessage.RequestUri.Query);
        Assert.Contains(email, html);
    }

    [Fact]
    public async Task ErroresDeIngreso()
    {
        var email = await RegistrarPostulante(new Sitio());
        var s = new Sitio();
        Assert.Contains("POSTULANTE", await s.Post("/Account/PreLogin", new Dictionary<string, string> { ["Email"] = email }));
        var html = await Ingresar(s, email, "otraClave");
        Assert.Contains("Inicio de sesión no válido", System.Net.WebUtility.HtmlDecode(html));
        Assert.Contains("/Account/PreLogin", html);
        html = await s.Post("/Account/PreLogin", new Dictionary<string, string> { ["Email"] = NuevoCorreo() });
        Assert.Contains("No Existe", html);
    }
}
