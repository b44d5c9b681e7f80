/*
 * Drives the site over HTTP with Sitio visitors and checks the returned HTML and JSON by regex and
 * substring. Helpers register an evaluator through a registration form, sign an account in and
 * read its user id, and follow a list row's awards link. The facts cover the evaluator lists,
 * assigning an evaluator to an award and team, guide details, and harmless error paths.
 */
using System.Text.RegularExpressions;

namespace WebPublico.Tests;

// Evaluators (EvaluadorController) and guide details (GuiaDetalleController), as a signed-in postulante.
public class EvaluadorTests
{
    /// <summary>
    /// A fresh Sitio for each call, registered as a postulante by RegistroTests, so facts do not
    /// share a visitor.
    /// </summary>
    static async Task<Sitio> Postulante()
    {
        var s = new Sitio();
        await RegistroTests.RegistrarPostulante(s);
        return s;
    }

    // Registers an external evaluator of award 1 through /Account/Register?perfil=evaluador, or an internal one through /Account/RegisterPIMP,
    // choosing the role that form offers; returns the e-mail (password RegistroTests.Clave).
    internal static async Task<string> Registrar(bool interno = false)
    {
        // One short byte array with a PDF header serves as both uploads, curriculum and etico.
        var (email, s, pdf) = (RegistroTests.NuevoCorreo("e"), new Sitio(), System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 evaluador"));
        // The GET page and the POST action differ only for the external form, whose page carries
        // premioID=1 and perfil=evaluador.
        var (pagina, accion, role) = interno ? ("/Account/RegisterPIMP", "/Account/RegisterPIMP", "EVALUADOR-INTERNO") : ("/Account/Register?premioID=1&perfil=evaluador", "/Account/Register", "EVALUADOR-EXTERNO");
        var form = await s.Get(pagina);
        // Stops the test before posting if the form does not offer that role as an option.
        Assert.Contains(">" + role + "</option>", form);
        await s.Post(accion, RegistroTests.Campos(email, role, 1, ("IsEmpleado", "true"), ("SectorTrabajo", "Privado"), ("LugarTrabajo", "Empresa"),
            ("__RequestVerificationToken", Sitio.Token(form, accion))), ("curriculum", "cv.pdf", pdf), ("etico", "etico.pdf", pdf));
        return email;
    }

    // Signs a new visitor in and returns it with the user's id (read from the header's link to the profile).
    static async Task<(Sitio, string)> Ingresar(string email, string clave = RegistroTests.Clave)
    {
        var s = new Sitio();
        var html = await RegistroTests.Ingresar(s, email, clave);
        // Group 1 is the id after the first /Account/Perfil/ link; it is an empty string if the
        // page has no such link.
        return (s, Regex.Match(html, @"/Account/Perfil/([\w-]+)").Groups[1].Value);
    }

    // The awards page that a list's "Premios" link opens for the user with that e-mail.
    static async Task<string> Premios(Sitio sitio, string lista, string email)
    {
        // The lazy .*? takes the first PremioEvaluador link after the e-mail cell; without
        // Singleline, that link must be on the same line as the cell.
        var fila = Regex.Match(await sitio.Get(lista), "<td>" + Regex.Escape(email) + @"</td>.*?href=""([^""]+PremioEvaluador[^""]+)""").Groups[1].Value;
        // The href is HTML-encoded in the page, so entities such as &amp; are decoded before the
        // request.
        return await sitio.Get(System.Net.WebUtility.HtmlDecode(fila));
    }

    [Fact]
    public async Task ListasDeEvaluadores()
    {
        var interno = await Registrar(interno: true);
        var externo = await Registrar();
        var (sitio, id) = await Ingresar("evaluador.pnc@guia.example", "Guia.2026");
        Assert.Contains("<li>Premio Nacional a la Calidad", await Premios(sitio, "/Evaluador/EvaluadoresExternos", externo));
        Assert.Contains("<li>Premio Nacional a la Calidad", await Premios(sitio, "/Evaluador/EvaluadoresExternos", "evaluador.pnc@guia.example"));
        var ninguno = await Premios(sitio, "/Evaluador/EvaluadoresInternos", interno);
        // Only the text after the first </h2> is checked for list items; without any </h2>,
        // IndexOf gives -1 and the range throws.
        Assert.DoesNotContain("<li>", ninguno[ninguno.IndexOf("</h2>")..]);
        // The awards page itself answered, not a redirect such as the /Evaluador/Inactivo one that
        // a non-evaluator gets.
        Assert.Equal("/Evaluador/PremioEvaluador", sitio.Ultima.RequestMessage.RequestUri.AbsolutePath);
        Assert.DoesNotContain(externo, await sitio.Get("/Evaluador/EvaluadoresInternos"));
        Assert.Contains("<td>" + id + "</td><td>1</td>", await sitio.Get("/Evaluador/Index"));
    }

    // The option selected in the assignment form's team list ("" when none).
    static string EquipoElegido(string html) =>
        Regex.Match(Regex.Match(html, @"name=""EquipoEvaluadorID"">.*?</select>", RegexOptions.Singleline).Value, @"selected=""selected"" value=""(\d+)""").Groups[1].Value;

    [Fact]
    public async Task AsignacionDeEvaluador()
    {
        var (sitio, id) = await Ingresar(await Registrar());
        // Registration leaves a row with the user's id, 1 and an empty cell; its EditarEvaluador
        // eID is captured.
        var registro = Regex.Match(await sitio.Get("/Evaluador/Index"), "<td>" + id + @"</td><td>1</td><td></td>.*?EditarEvaluador\?eID=(\d+)").Groups[1].Value;
        // That row has no team chosen, so EquipoElegido finds no selected option and returns the
        // empty string.
        Assert.Equal("", EquipoElegido(await sitio.Get("/Evaluador/EditarEvaluador?eID=" + registro)));
        var html = await sitio.Get("/Evaluador/CrearEvaluador?UsuarioID=" + id);
        // Takes the last option value of the team select, whatever team ids the data holds.
        var equipo = Regex.Matches(Regex.Match(html, @"name=""EquipoEvaluadorID"">.*?</select>", RegexOptions.Singleline).Value, @"value=""(\d+)""").Last().Groups[1].Value;
        // A 32-hex-digit value unique to this run, which later locates the new row in Index and in
        // the edit form.
        var compromiso = Guid.NewGuid().ToString("N");
        await sitio.Post("/Evaluador/EditarEvaluador", new Dictionary<string, string>
            { ["EvaluadorPremioID"] = "0", ["UsuarioID"] = id, ["PremioID"] = "2", ["EquipoEvaluadorID"] = equipo, ["compromiso"] = compromiso, ["__RequestVerificationToken"] = Sitio.Token(html, "EditarEvaluador") });
        Assert.Equal("/", sitio.Ultima.RequestMessage.RequestUri.AbsolutePath);
        // The compromiso cell is directly followed by the row's edit link, which yields the new
        // eID.
        var eID = Regex.Match(await sitio.Get("/Evaluador/Index"), compromiso + @"</td><td><a href=""/Evaluador/EditarEvaluador\?eID=(\d+)").Groups[1].Value;
        html = await sitio.Get("/Evaluador/EditarEvaluador?eID=" + eID);
        Assert.Contains("value=\"" + compromiso + "\"", html);
        // Award 2 is the selected option, and the chosen team is still selected on reload.
        Assert.Contains("<option selected=\"selected\" value=\"2\">", html);
        Assert.Equal(equipo, EquipoElegido(html));
        Assert.Contains("<li>Premio Provincial a la Calidad", await sitio.Get("/Evaluador/PremioEvaluador?UsuarioID=" + id));
    }

    [Fact]
    public async Task DetalleDeGuiaSeCreaEditaEInactiva()
    {
        var sitio = await Postulante();
        Assert.Contains("Criterio Liderazgo", await sitio.Get("/GuiaDetalle/Index?guiaID=1"));
        Assert.Contains("name=\"CriterioID\"", await sitio.Get("/GuiaDetalle/CrearGuiaDetalle/1"));
        // the values the edit form's lists take from the partials: sub-criteria of criterion 2, examples of its last sub-criterion
        var subcriterios = await sitio.Get("/GuiaDetalle/GetSubCriterio?criterioid=2");
        Assert.Contains("Subcriterio 2.2</option>", subcriterios);
        // The last option's value is the final sub-criterion of criterion 2, whose examples are
        // then listed.
        var subcriterio = Regex.Matches(subcriterios, @"value=""(\d+)""").Last().Groups[1].Value;
        var ejemplos = await sitio.Get("/GuiaDetalle/GetEjemplos?subcriterioid=" + subcriterio);
        Assert.Contains("Ejemplo 2.2.2</option>", ejemplos);
        var html = await sitio.Post("/GuiaDetalle/EditarGuiaDetalle", new Dictionary<string, string>
            { ["GuiaDetalleID"] = "0", ["GuiaID"] = "1", ["CriterioID"] = "2", ["SubCriterioID"] = subcriterio, ["EjemploID"] = Regex.Matches(ejemplos, @"value=""(\d+)""").Last().Groups[1].Value });
        // The new detail's number comes from the success message.
        var id = Regex.Match(html, @"El (\d+) ha sido actualizado correctamente").Groups[1].Value;
        Assert.Contains("Criterio Liderazgo", html);
        html = await sitio.Get("/GuiaDetalle/EditarGuiaDetalle?guiaDetalleID=" + id);
        Assert.Contains("<option selected=\"selected\" value=\"2\">", html);
        Assert.Contains("Activo: True", html);
        // Enviar is given the edit page and the inactivation address; afterwards the edit page
        // shows Activo: False.
        Assert.Contains("El Estado " + id + " ha sido actualizada", await sitio.Enviar("/GuiaDetalle/EditarGuiaDetalle?guiaDetalleID=" + id, "/GuiaDetalle/InactivarGuiaDetalle?guiadetalleID=" + id, new Dictionary<string, string>()));
        Assert.Contains("Activo: False", await sitio.Get("/GuiaDetalle/EditarGuiaDetalle?guiaDetalleID=" + id));
    }

    [Fact]
    public async Task SubcriteriosYEjemplosDeUnCriterio()
    {
        var sitio = await Postulante();
        Assert.Contains("{\"SubCriterioID\":2,\"Descripcion\":\"Subcriterio 1.2\",\"CriterioID\":1}", await sitio.Get("/GuiaDetalle/GetSubCriterios?criterioid=1"));
        Assert.Contains("{\"EjemploID\":2,\"Descripcion\":\"Ejemplo 1.1.2\",\"SubCriterioID\":1}", await sitio.Get("/GuiaDetalle/GetEjemploJson?subcriterioid=1"));
    }

    [Fact]
    public async Task ErroresInofensivos()
    {
        var sitio = new Sitio();
        await RegistroTests.RegistrarPostulante(sitio);
        var id = Regex.Match(await sitio.Get("/"), @"/Account/Perfil/([\w-]+)").Groups[1].Value;
        Assert.Contains("no es un evaluador activo", await sitio.Get("/Evaluador/PremioEvaluador?UsuarioID=" + id));
        Assert.Equal("/Evaluador/Inactivo", sitio.Ultima.RequestMessage.RequestUri.AbsolutePath);
        // An unknown criterion gives an empty JSON array rather than an error page.
        Assert.Equal("[]", await sitio.Get("/GuiaDetalle/GetSubCriterios?criterioid=9999"));
    }
}
