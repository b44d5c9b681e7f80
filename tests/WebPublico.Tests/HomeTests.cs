/*
 * Checks that the anonymous home page answers 200 and links to the national, provincial and
 * institutional award pages, each selected by its siglas.
 */
namespace WebPublico.Tests;

public class HomeTests
{
    [Fact]
    public async Task InicioMuestraLosTiposDePremio()
    {
        var sitio = new Sitio();
        var html = await sitio.Get("/");
        Assert.Equal(System.Net.HttpStatusCode.OK, sitio.Ultima.StatusCode);
        Assert.Contains("/Premios/PremioNacional?siglas=PNC", html);
        Assert.Contains("/Premios/PremioProvincial?siglas=PPC", html);
        Assert.Contains("/Premios/PremioInstitucional?siglas=PIMP", html);
    }
}
