namespace WebPublico.Tests;

// Issue 4: profile, roles, home and award pages.
public class PerfilTests
{
    [Fact]
    public async Task PaginasDeInicio()
    {
        var sitio = new Sitio();
        Assert.Contains("Hola Mundo", await sitio.Get("/Home/Index?mensaje=Hola&texto=Mundo&tipo=success"));
        Assert.Contains("La Instituci&#243;n con el ID: 7 ya se encuentra postulando", await sitio.Get("/Home/IndexPIMP?mensaje=institucionExiste&param=7"));
        Assert.Contains("Your application description page.", await sitio.Get("/Home/About"));
        Assert.Contains("Your contact page.", await sitio.Get("/Home/Contact"));
        Assert.Contains("<h1>Referencias</h1>", await sitio.Get("/Home/Referencias"));
        Assert.Contains("No se encontr&#243; valor alguno", await sitio.Get("/Home/ErrorPage?ex=" + Uri.EscapeDataString("Object reference not set to an instance of an object.")));
    }

    [Fact]
    public async Task PaginasDePremios()
    {
        var sitio = new Sitio();
        var html = await sitio.Get("/Premios/PremioNacional?siglas=PNC");
        Assert.Contains("data-id=\"1\"", html);
        Assert.Contains("<span>Postularse</span>", html);
        Assert.True(html.IndexOf("Postulaci&#243;n de instituciones") < html.IndexOf("Deliberaci&#243;n del jurado"));
        Assert.Contains("No hay premio activo", await sitio.Get("/Premios/PremioNacional?siglas=NADA"));
        Assert.Contains("premioID=3", await sitio.Get("/Premios/PremioInstitucional?siglas=PIMP"));
        Assert.Contains("premioID=2", await sitio.Get("/Premios/PremioProvincial?siglas=PPC"));
        Assert.Contains("siglas=PNC", await sitio.Get("/Premios"));
        foreach (var p in new[] { "Proceso_seleccion", "Bases", "Pasos-Inscripcion", "Calendario" })
        {
            await sitio.Get("/Premios/PremioNacional/" + p);
            Assert.Equal(System.Net.HttpStatusCode.OK, sitio.Ultima.StatusCode);
        }
    }
}
