using System.Text.RegularExpressions;

namespace WebPublico.Tests;

// Issue 9: evaluators (EvaluadorController) and guide details (GuiaDetalleController), as a signed-in postulante.
public class EvaluadorTests
{
    static async Task<Sitio> Postulante()
    {
        var s = new Sitio();
        await RegistroTests.RegistrarPostulante(s);
        return s;
    }

    // Registers a user of award 1 with the role through the evaluators' registration form; returns the e-mail (password RegistroTests.Clave).
    static async Task<string> Registrar(string role)
    {
        var email = RegistroTests.NuevoCorreo("e");
        await new Sitio().Enviar("/Account/Register?premioID=1&perfil=evaluador", "/Account/Register",
            RegistroTests.Campos(email, role, 1, ("IsEmpleado", "true"), ("SectorTrabajo", "Privado"), ("LugarTrabajo", "Empresa")));
        return email;
    }

    // Signs a new visitor in and returns it with the user's id (read from the header's link to the profile).
    static async Task<(Sitio, string)> Ingresar(string email, string clave = RegistroTests.Clave)
    {
        var s = new Sitio();
        var html = await RegistroTests.Ingresar(s, email, clave);
        return (s, Regex.Match(html, @"/Account/Perfil/([\w-]+)").Groups[1].Value);
    }

    [Fact]
    public async Task ListasDeEvaluadores()
    {
        var interno = await Registrar("EVALUADORES-INTERNOS");
        var externo = await Registrar("EVALUADORES-EXTERNOS");
        var (sitio, id) = await Ingresar("evaluador.pnc@guia.example", "Guia.2026");
        Assert.Contains(interno, await sitio.Get("/Evaluador/EvaluadoresInternos"));
        Assert.Contains(externo, await sitio.Get("/Evaluador/EvaluadoresExternos"));
        Assert.Contains("<td>" + id + "</td><td>1</td>", await sitio.Get("/Evaluador/Index"));
    }

    [Fact]
    public async Task PremiosDeUnEvaluador()
    {
        var (sitio, id) = await Ingresar("evaluador.pnc@guia.example", "Guia.2026");
        Assert.Contains("<li>Premio Nacional a la Calidad", await sitio.Get("/Evaluador/PremioEvaluador?UsuarioID=" + id));
    }

    [Fact]
    public async Task AsignacionDeEvaluador()
    {
        var (sitio, id) = await Ingresar(await Registrar("EVALUADOR-INTERNO"));
        var html = await sitio.Get("/Evaluador/CrearEvaluador?UsuarioID=" + id);
        var equipo = Regex.Match(html, @"name=""EquipoEvaluadorID"">.*?<option value=""(\d+)""", RegexOptions.Singleline).Groups[1].Value;
        var compromiso = Guid.NewGuid().ToString("N");
        await sitio.Post("/Evaluador/EditarEvaluador", new Dictionary<string, string>
            { ["EvaluadorPremioID"] = "0", ["UsuarioID"] = id, ["PremioID"] = "2", ["EquipoEvaluadorID"] = equipo, ["compromiso"] = compromiso });
        Assert.Equal("/", sitio.Ultima.RequestMessage.RequestUri.AbsolutePath);
        var eID = Regex.Match(await sitio.Get("/Evaluador/Index"), compromiso + @"</td><td><a href=""/Evaluador/EditarEvaluador\?eID=(\d+)").Groups[1].Value;
        html = await sitio.Get("/Evaluador/EditarEvaluador?eID=" + eID);
        Assert.Contains("value=\"" + compromiso + "\"", html);
        Assert.Contains("<option selected=\"selected\" value=\"2\">", html);
        Assert.Contains("<li>Premio Provincial a la Calidad", await sitio.Get("/Evaluador/PremioEvaluador?UsuarioID=" + id));
    }

    [Fact]
    public async Task DetalleDeGuiaSeCreaEditaEInactiva()
    {
        var sitio = await Postulante();
        Assert.Contains("Criterio Liderazgo", await sitio.Get("/GuiaDetalle/Index?guiaID=1"));
        Assert.Contains("name=\"CriterioID\"", await sitio.Get("/GuiaDetalle/CrearGuiaDetalle/1"));
        var html = await sitio.Post("/GuiaDetalle/EditarGuiaDetalle", new Dictionary<string, string>
            { ["GuiaDetalleID"] = "0", ["GuiaID"] = "1", ["CriterioID"] = "2", ["SubCriterioID"] = "3", ["EjemploID"] = "5" });
        var id = Regex.Match(html, @"El (\d+) ha sido actualizado correctamente").Groups[1].Value;
        Assert.Contains("Criterio Liderazgo", html);
        html = await sitio.Get("/GuiaDetalle/EditarGuiaDetalle?guiaDetalleID=" + id);
        Assert.Contains("<option selected=\"selected\" value=\"2\">", html);
        Assert.Contains("Activo: True", html);
        Assert.Contains("El Estado " + id + " ha sido actualizada", await sitio.Get("/GuiaDetalle/InactivarGuiaDetalle?guiadetalleID=" + id));
        Assert.Contains("Activo: False", await sitio.Get("/GuiaDetalle/EditarGuiaDetalle?guiaDetalleID=" + id));
    }

    [Fact]
    public async Task SubcriteriosYEjemplosDeUnCriterio()
    {
        var sitio = await Postulante();
        Assert.Contains("Subcriterio 1.2</option>", await sitio.Get("/GuiaDetalle/GetSubCriterio?criterioid=1"));
        Assert.Contains("Ejemplo 1.1.2</option>", await sitio.Get("/GuiaDetalle/GetEjemplos?subcriterioid=1"));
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
        Assert.Equal("[]", await sitio.Get("/GuiaDetalle/GetSubCriterios?criterioid=9999"));
    }
}
