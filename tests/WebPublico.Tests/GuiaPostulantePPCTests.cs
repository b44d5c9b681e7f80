/*
 * Works the PPC guide as the seeded PPC evaluator and applicant, reusing the regex helpers of
 * GuiaPostulantesTests. The facts save and read back a row's Pre and Post scores. They walk an
 * example and store, show and remove its evidence. They check that a bad score request and a
 * non-PDF file change nothing, and that scores stay with one application.
 */
using System.Net;
using System.Text.RegularExpressions;
using static WebPublico.Tests.GuiaPostulantesTests;

namespace WebPublico.Tests;

// The PPC guide with the applicant's scores (seeded PPC application, its evaluator and applicant: SeedGuia).
public class GuiaPostulantePPCTests
{
    const string Guia = "/GuiaPostulantePPC/";

    // The seeded PPC application (the PPC evaluator's) and its applicant signed in.
    static async Task<(string, Sitio)> Postulante()
    {
        // The application number is read from the evaluator's Index heading; that visitor is then
        // dropped and the applicant signs in anew.
        var n = Postulacion(await (await Entrar("evaluador.ppc@guia.example")).Get(Guia + "Index"));
        return (n, await Entrar("postulante@guia.example"));
    }

    // The address the score form (Pre or Post) of example `codigo`'s row sends with score `valor`.
    static string Puntuar(string html, string codigo, string fase, string valor)
    {
        var fila = Regex.Match(html, "<td>" + codigo + " .*?</tr>", RegexOptions.Singleline).Value;
        // The code is followed by a space in the row match, and the form's action must end with
        // PPCPostulante plus the phase, Pre or Post.
        var form = Regex.Match(fila, @"<form action=""([^""]*PPCPostulante" + fase + @")"".*?</form>", RegexOptions.Singleline);
        // Every name and value pair is kept except puntuacionPre, which takes valor; the Post form
        // names its score field the same way, as the first fact shows.
        var campos = Regex.Matches(form.Value, @"name=""(\w+)"" value=""([^""]*)""").Select(m => m.Groups[1].Value + "=" + (m.Groups[1].Value == "puntuacionPre" ? valor : m.Groups[2].Value));
        return form.Groups[1].Value + "?" + string.Join("&", campos);
    }

    [Fact]
    public async Task LaGuiaPPCGuardaLasPuntuacionesDelPostulante()
    {
        var (n, s) = await Postulante();
        var html = await s.Get(Puntuar(await s.Get(Guia + "Index?InstitucionPostulanteID=" + n), "1.2.1", "Pre", "60"));
        // After a Pre score of 60, criterion 1's summary shows both totals and that post scoring
        // is enabled; the ó appears encoded.
        Assert.Matches(@"Criterio 1 Liderazgo: TotalPre \d+, TotalPost \d+, puntuaci&#243;n posterior habilitada", html);
        html = await s.Get(Puntuar(html, "1.2.1", "Post", "40"));
        var fila = Regex.Match(html, "<td>1.2.1 .*?</tr>", RegexOptions.Singleline).Value;
        Assert.Contains("name=\"puntuacionPre\" value=\"60\"", fila);
        // Both of the row's forms now carry puntuacionPre: 60 in the Pre form, 40 in the Post
        // form.
        Assert.Contains("name=\"puntuacionPre\" value=\"40\"", fila);
    }

    [Fact]
    public async Task UnEjemploPPCSeRecorreYGuardaSusEvidencias()
    {
        var s = await Entrar("evaluador.ppc@guia.example");
        var index = await s.Get(Guia + "Index");
        var pagina = await s.Get(Fila(index, "1.1.2"));
        Assert.Contains("<h1>Ejemplo 1.2.1</h1>", await s.Get(Enlace(pagina, "", "Siguiente")));
        Assert.Contains("<h1>Ejemplo 1.1.1</h1>", await s.Get(Enlace(pagina, "", "Anterior")));
        var nombre = Guid.NewGuid() + ".pdf";
        var html = await s.Post(Guia + "EditarGuiaPostulante", Campos(pagina), ("EvidenciaDocumento", nombre, Pdf));
        Assert.Contains("Ejemplo Actualizado", html);
        Assert.Equal(Pdf, await s.Cliente.GetByteArrayAsync(Enlace(html, nombre, "Ver")));
        Assert.Equal("True", await s.Get(Enlace(await s.Get(Enlace(html, "", "Lista de evidencias")), nombre, "Asignar")));
        Assert.Contains("La evdencia fue eliminada", await Eliminar(s, await s.Get(Fila(index, "1.1.2")), nombre));
        Assert.Contains("Evaluador Gu&#237;a", await s.Get(Enlace(index, "", "Puntuar subcriterio")));
    }

    [Fact]
    public async Task ErroresInofensivosPPC()
    {
        var (n, s) = await Postulante();
        var antes = await s.Get(Guia + "Index?InstitucionPostulanteID=" + n);
        // A score of 99 with guiaPpcId 0 and scId 3 must leave the application number and every
        // TotalPre text as they were.
        var despues = await s.Get($"{Guia}GuardarPuntuacionPPCPostulantePre?puntuacionPre=99&guiaPpcId=0&ipId={n}&scId=3");
        Assert.Equal(Postulacion(antes), Postulacion(despues));
        Assert.Equal(Regex.Matches(antes, "TotalPre[^<]*").Select(m => m.Value), Regex.Matches(despues, "TotalPre[^<]*").Select(m => m.Value));
        var pagina = await s.Get(Fila(antes, "2.1.2"));
        Assert.Contains("El documento no es de tipo PDF.", await s.Post(Guia + "EditarGuiaPostulante", Campos(pagina), ("EvidenciaDocumento", "nota.txt", "texto"u8.ToArray())));
        await s.Get(Guia + "EditarEjemplo?guiaPostulanteID=999999");
        // An unknown guide row ends back at the guide's index.
        Assert.Equal("/GuiaPostulantePPC", s.Ultima.RequestMessage.RequestUri.AbsolutePath);
    }

    [Fact]
    public async Task LasPuntuacionesSonDeCadaPostulacion()
    {
        var (n, s) = await Postulante();
        await s.Get(Puntuar(await s.Get(Guia + "Index?InstitucionPostulanteID=" + n), "1.1.1", "Pre", "30"));
        var (id, _) = await InstitucionesTests.NuevaInstitucion();
        var otro = await PostulacionTests.Postulante(id, 2);
        var ip = await PostulacionTests.Postular(otro, 2);
        // A second institution's application, made after this one was scored, shows no totals at
        // all.
        Assert.DoesNotContain("TotalPre", await otro.Get(Guia + "Index?InstitucionPostulanteID=" + ip));
    }
}
