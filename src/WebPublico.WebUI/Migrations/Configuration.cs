/*
 * Configures Entity Framework migrations for EFDbContext and fills an empty database with a linked
 * demo data set. Seed builds it in dependency order: award types, awards, agendas, roles,
 * geography and catalogues, institutions with their officials, then a self-assessment guide linked
 * to every award. It ends with SeedGuia, which adds users, applications, per-application guide
 * rows and evaluator teams. SaveChanges runs between steps because later rows copy generated keys
 * such as TipoPremioID, PremioID and ProvinciaID from rows saved earlier, and some lookups query
 * the database rather than the change tracker. SeedIfEmpty lets other code start the same seeding.
 */
namespace WebPublico.WebUI.Migrations
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Migrations;
    using System.Linq;
    using ProyectoCalidad.Domain.Entities;
    using WebPublico.WebUI.Models;

    internal sealed class Configuration : DbMigrationsConfiguration<ProyectoCalidad.Domain.Concrete.EFDbContext>
    {
        public Configuration()
        {
            // Lets EF apply model changes to the schema without a code-based migration class for
            // each change.
            AutomaticMigrationsEnabled = true;
        }

        /// <summary>
        /// Runs Seed directly, outside a migration update, and only when TipoPremio has no rows.
        /// Seed repeats the same check, so either entry point does nothing on a database that
        /// already has award types.
        /// </summary>
        internal void SeedIfEmpty(ProyectoCalidad.Domain.Concrete.EFDbContext context)
        {
            if (!context.TipoPremio.Any())
            {
                Seed(context);
            }
        }

        protected override void Seed(ProyectoCalidad.Domain.Concrete.EFDbContext context)
        {
            // Las migraciones llaman a Seed en cada actualización: solo se siembra una base vacía.
            if (context.TipoPremio.Any())
            {
                return;
            }
            // Only stages rows with Add, and nothing is written until the next SaveChanges. The
            // lazy Select sequences passed in are enumerated once here, so each row object is
            // created once.
            void Agregar<T>(DbSet<T> set, System.Collections.Generic.IEnumerable<T> filas) where T : class
            {
                foreach (var fila in filas)
                {
                    set.Add(fila);
                }
            }

            // Tipos de premio y un premio activo de cada uno (PremioID 1, 2, 3 = Enums.Premio)
            var tipos = new[]
            {
                new TipoPremio { Siglas = "PNC", Descripcion = "Premio Nacional a la Calidad" },
                new TipoPremio { Siglas = "PPC", Descripcion = "Premio Provincial a la Calidad" },
                new TipoPremio { Siglas = "PIMP", Descripcion = "Premio Institucional a las Mejores Prácticas" }
            };
            Agregar(context.TipoPremio, tipos);
            // Saves the types first so that each TipoPremioID is populated before the awards below
            // copy it.
            context.SaveChanges();
            // Creates one active award per type, described as the type's description plus the
            // current year. The TipoPremio navigation is also set, so premio.TipoPremio.Siglas can
            // be read later from the same object.
            var premios = tipos.Select(t => new Premio { TipoPremioID = t.TipoPremioID, TipoPremio = t, Descripcion = t.Descripcion + " " + DateTime.Now.Year, Estado = true }).ToList();
            Agregar(context.Premios, premios);
            // Gives each award its PremioID, which the agenda rows and the PremioGuia rows use.
            context.SaveChanges();

            // Agenda de cada premio: las fases abiertas y el cierre de postulación
            var hoy = DateTime.Now.Date;
            foreach (var premio in premios)
            {
                // Offsets are days from today. Postulation runs from 10 days ago to 30 days ahead
                // and self-assessment from 5 days ago to 40 days ahead, so both are in progress
                // when seeded. The close is a single day at +30, evaluation runs from +45 to +75
                // and deliberation from +80 to +90.
                context.Agendas.Add(new Agendas { PremioID = premio.PremioID, Actividad = "Postulación de instituciones", EstadoActividad = "POSTULARSE", FechaHoraInicio = hoy.AddDays(-10), FechaHoraFinal = hoy.AddDays(30), IsActive = true });
                context.Agendas.Add(new Agendas { PremioID = premio.PremioID, Actividad = "Autodiagnóstico", EstadoActividad = "AUTODIAGNOSTICO", FechaHoraInicio = hoy.AddDays(-5), FechaHoraFinal = hoy.AddDays(40), IsActive = true });
                context.Agendas.Add(new Agendas { PremioID = premio.PremioID, Actividad = "Cierre de postulación", EstadoActividad = "CIERRE", FechaHoraInicio = hoy.AddDays(30), FechaHoraFinal = hoy.AddDays(30), IsActive = true });
                context.Agendas.Add(new Agendas { PremioID = premio.PremioID, Actividad = "Evaluación", EstadoActividad = "EVALUACION", FechaHoraInicio = hoy.AddDays(45), FechaHoraFinal = hoy.AddDays(75), IsActive = true });
                context.Agendas.Add(new Agendas { PremioID = premio.PremioID, Actividad = "Deliberación del jurado", EstadoActividad = "DELIBERACION", FechaHoraInicio = hoy.AddDays(80), FechaHoraFinal = hoy.AddDays(90), IsActive = true });
            }

            // Roles que nombra el código
            foreach (var rol in new[] { "POSTULANTE", "EVALUADOR-EXTERNO", "COORDINADOR-EVALUADOR-EXTERNO", "EVALUADOR-INTERNO", "JURADO", "SECRETARIA-JURADO", "SECRETARIA COMISION", "ADMIN" })
            {
                // SeedGuia looks roles up by Name, so these strings must match exactly. They are
                // written by the save after the catalogues, before SeedGuia queries them.
                context.Roles.Add(new ApplicationRole { Name = rol });
            }

            // Provincias y municipios, direcciones regionales y distritos, SRS, DPS, cargos del comité
            var provincias = new[] { "Distrito Nacional", "Santiago", "La Vega" }.Select(n => new Provincias { Nombre = n, Provincia = n }).ToList();
            Agregar(context.Provincias, provincias);
            // Regional codes are fixed strings. Districts later link to them by Codigo, not by a
            // generated key.
            var regionales = new[] { "08", "10" }.Select(c => new DireccionRegional { Codigo = c, Nombre = "Regional " + c }).ToList();
            Agregar(context.DireccionesRegionales, regionales);
            Agregar(context.SRS, new[] { "SRS Metropolitano", "SRS Norcentral" }.Select(n => new SRS { NombreEstablecimiento = n }));
            Agregar(context.DPS, new[] { "DPS Santiago", "DPS La Vega" }.Select(n => new DPS { NombreEstablecimiento = n }));
            Agregar(context.CargosComite, new[] { "Coordinador", "Miembro", "Secretario" }.Select(t => new CargoComite { Titulo = t }));
            // Writes agendas, roles and all catalogues in one batch, which gives the provinces
            // their ProvinciaID.
            context.SaveChanges();
            foreach (var provincia in provincias)
            {
                for (int i = 1; i <= 2; i++)
                {
                    // Adds two municipalities per province, for example "Santiago municipio 1" and
                    // "Santiago municipio 2".
                    context.Municipios.Add(new Municipios { ProvinciaID = provincia.ProvinciaID, MunicipioNombre = provincia.Nombre + " municipio " + i });
                }
            }
            foreach (var regional in regionales)
            {
                for (int i = 1; i <= 2; i++)
                {
                    // Adds two districts per regional, named from its code. Regional "08" gives
                    // "Distrito 08-01" and "Distrito 08-02", both with CodigoPadre "08".
                    context.DistritosEducativos.Add(new DistritoEducativo { CodigoPadre = regional.Codigo, Nombre = "Distrito " + regional.Codigo + "-0" + i });
                }
            }
            // Municipalities must be saved here because the institution loop finds one with a
            // database query.
            context.SaveChanges();

            // Instituciones aceptadas (dos del sector interno) y sus funcionarios
            var instituciones = new[]
            {
                new { Nombre = "Ministerio de Salud Pública", Sector = "Central", RNC = "401000011" },
                new { Nombre = "Ayuntamiento de Santiago", Sector = "Municipal", RNC = "401000022" },
                new { Nombre = "Hospital Regional de La Vega", Sector = "Salud", RNC = "401000033" },
                new { Nombre = "Dirección de Recursos Humanos", Sector = "Interno", RNC = "401000044" },
                new { Nombre = "Departamento de Tecnología", Sector = "Interno", RNC = "401000055" }
            };
            // Numbers the officials and institutions from 1 and is also used to pick each
            // institution's province.
            int num = 0;
            foreach (var inst in instituciones)
            {
                num++;
                var funcionario = new Funcionario { Nombre = "Funcionario" + num, Apellidos = "Apellido" + num, Cargo = "Director", FullName = "Funcionario" + num + " Apellido" + num };
                context.Funcionarios.Add(funcionario);
                // Saved per institution so that FuncionarioID exists before the registration row
                // refers to it. This save also writes the RegistroOrganismo from the previous
                // iteration.
                context.SaveChanges();
                // Cycles through the three provinces starting at index 1. num 1 to 5 gives indices
                // 1, 2, 0, 1, 2, that is Santiago, La Vega, Distrito Nacional, Santiago, La Vega.
                var provincia = provincias[num % provincias.Count];
                // The official's name, surname and title are copied onto the registration row as
                // well as linked by ID. The municipality is the first one stored for the chosen
                // province.
                context.RegistroOrganismos.Add(new RegistroOrganismo
                {
                    Nombre = inst.Nombre, Sector = inst.Sector, RNC = inst.RNC, Estado = "ACEPTADA",
                    DireccionFisica = "Calle " + num, Direccion1 = "Calle " + num, TelefonoOrganismo1 = "809-555-000" + num,
                    Email = "institucion" + num + "@instituciones.example", FuncionarioID = funcionario.FuncionarioID,
                    FuncionarioNombre = funcionario.Nombre, FuncionarioApellido = funcionario.Apellidos, FuncionarioCargo = funcionario.Cargo,
                    ProvinciaID = provincia.ProvinciaID, MunicipioId = context.Municipios.First(m => m.ProvinciaID == provincia.ProvinciaID).MunicipioId,
                    FechaCreacion = DateTime.Now
                });
            }
            // Writes the last registration row.
            context.SaveChanges();

            // Una guía con 2 criterios, 2 subcriterios cada uno y 2 ejemplos cada uno, vinculada a cada premio
            var guia = new Guia { Descripcion = "Guía de Autodiagnóstico", Estado = true };
            context.Guias.Add(guia);
            // Saved so that GuiaID is available to the criteria below.
            context.SaveChanges();
            string[] nombres = { "Liderazgo", "Planificación" };
            for (int c = 1; c <= 2; c++)
            {
                // Adds two criteria weighted 50 each, with codes "1" and "2".
                var criterio = new Criterio { GuiaID = guia.GuiaID, Codigo = c.ToString(), Nombre = nombres[c - 1], Descripcion = "Criterio " + nombres[c - 1], Ponderacion = 50, Estado = true };
                context.Criterios.Add(criterio);
                // Saved one at a time so that CriterioID exists for its subcriteria.
                context.SaveChanges();
                for (int s = 1; s <= 2; s++)
                {
                    // Adds two subcriteria per criterion weighted 25 each, so their weights add up
                    // to the parent's 50. Codes look like "1.2".
                    var sub = new SubCriterio { CriterioID = criterio.CriterioID, Codigo = c + "." + s, Descripcion = "Subcriterio " + c + "." + s, Ponderacion = 25, Estado = true };
                    context.SubCriterios.Add(sub);
                    context.SaveChanges();
                    for (int e = 1; e <= 2; e++)
                    {
                        // Adds two examples per subcriterion with codes like "1.2.1", 8 examples
                        // in all. They are written by the save after the PremioGuia rows.
                        context.Ejemplos.Add(new Ejemplo { SubCriterioID = sub.SubCriterioID, Codigo = c + "." + s + "." + e, Descripcion = "Ejemplo " + c + "." + s + "." + e, Estado = true });
                    }
                }
            }
            foreach (var premio in premios)
            {
                // Each award gets its own PremioGuia row for the shared guide, described with its
                // siglas, for example "Guía de Autodiagnóstico PNC".
                context.PremioGuias.Add(new PremioGuia { PremioID = premio.PremioID, GuiaID = guia.GuiaID, Descripcion = guia.Descripcion + " " + premio.TipoPremio.Siglas });
            }
            context.SaveChanges();
            // Runs after everything above is saved, because SeedGuia queries roles, PremioGuias,
            // criteria, subcriteria and examples from the database.
            SeedGuia(context);
        }

        // Un postulante (con su fila Postulante del PNC, como la escribe Register) con una postulación de la institución 1 al PNC (premio 1) y otra al PPC (premio 2), sus filas de guía
        // como las genera InstitucionPostulanteController, y por postulación un equipo evaluador con su evaluador externo.
        // Cuentas (contraseña "Guia.2026"): postulante@guia.example, evaluador.pnc@guia.example, evaluador.ppc@guia.example
        private void SeedGuia(ProyectoCalidad.Domain.Concrete.EFDbContext context)
        {
            // Builds a confirmed, active user with a hashed password and InstitucionPublicaID 1.
            // The role is stored both in Role and as an IdentityUserRole. IsCoordinador is true
            // only for POSTULANTE. The user is only staged, and the caller's later SaveChanges
            // writes it.
            ApplicationUser Usuario(string email, string rol, string nombre)
            {
                var u = new ApplicationUser { UserName = email, Email = email, EmailConfirmed = true, PasswordHash = new Microsoft.AspNet.Identity.PasswordHasher().HashPassword("Guia.2026"), SecurityStamp = Guid.NewGuid().ToString(), Nombre = nombre, Apellido = "Guía", Role = rol, IsActive = true, Estado = true, IsCoordinador = rol == "POSTULANTE", InstitucionPublicaID = 1 };
                // The role must already be saved, or First throws.
                u.Roles.Add(new Microsoft.AspNet.Identity.EntityFramework.IdentityUserRole { UserId = u.Id, RoleId = context.Roles.First(r => r.Name == rol).Id });
                context.Users.Add(u);
                return u;
            }
            var postulante = Usuario("postulante@guia.example", "POSTULANTE", "Postulante");
            // Creates a Postulante row for award 1, marked as manager. It is written by the first
            // save inside the loop.
            context.Postulantes.Add(new Postulante { PremioID = 1, UserID = postulante.Id, IsActive = true, IsManager = true });
            // Both applications below belong to the Organismo with key 1 and copy its name and
            // e-mail.
            var organismo = context.Organismos.Find(1);
            // Selects the PremioGuia rows for awards 1 and 2, one per award, so the loop runs
            // twice. ToList loads them before the loop starts adding and saving.
            foreach (var premioGuia in context.PremioGuias.Where(x => x.PremioID == 1 || x.PremioID == 2).ToList())
            {
                // Each application starts in state PENDIENTE-VALIDACION.
                var ip = new InstitucionPostulante { InstitucionID = organismo.OrganismoID, InstitucionNombre = organismo.Nombre, PremioID = premioGuia.PremioID, PremioGuiaID = premioGuia.PremioGuiaID, UserID = postulante.Id, Estado = "PENDIENTE-VALIDACION", Email = organismo.Email, FechaCreacion = DateTime.Now, UltimaActualizacion = DateTime.Now };
                context.InstitucionPostulantes.Add(ip);
                // Saved so that InstitucionPostulanteID exists for the guide rows and the
                // evaluator team.
                context.SaveChanges();
                // Copies the guide tree into one GuiaPostulantes row per example, with the
                // criterion and subcriterion fields repeated on each row. That gives 2 × 2 × 2 = 8
                // rows per application.
                foreach (var criterio in context.Criterios.Where(x => x.GuiaID == premioGuia.GuiaID).ToList())
                    foreach (var sub in context.SubCriterios.Where(x => x.CriterioID == criterio.CriterioID).ToList())
                        foreach (var ejemplo in context.Ejemplos.Where(x => x.SubCriterioID == sub.SubCriterioID).ToList())
                            context.GuiaPostulantes.Add(new GuiaPostulantes { PremioID = premioGuia.PremioID, InstitucionPostulanteID = ip.InstitucionPostulanteID, GuiaID = premioGuia.GuiaID, CriterioID = criterio.CriterioID, CriterioNombre = criterio.Nombre, CriterioDescripcion = criterio.Descripcion, CriterioPonderacion = criterio.Ponderacion, CriterioCodigo = criterio.Codigo, SubCriterioID = sub.SubCriterioID, SubCriterioDescripcion = sub.Descripcion, SubCriterioPonderacion = sub.Ponderacion, SubCriterioCodigo = sub.Codigo, EjemploID = ejemplo.EjemploID, EmeploCodigo = ejemplo.Codigo, EmeploDescripcion = ejemplo.Descripcion });
                var equipo = new EquipoEvaluador { InstitucionPostulanteID = ip.InstitucionPostulanteID, Estado = true };
                context.EquiposEvaluadores.Add(equipo);
                // Saved so that EquipoEvaluadorID exists for the evaluator assignment.
                context.SaveChanges();
                // Creates a separate external evaluator per award: award 1 gets the PNC account
                // and any other award gets the PPC account.
                var evaluador = Usuario(premioGuia.PremioID == 1 ? "evaluador.pnc@guia.example" : "evaluador.ppc@guia.example", "EVALUADOR-EXTERNO", "Evaluador");
                context.EvaluadoresPremio.Add(new EvaluadorPremio { UsuarioID = evaluador.Id, PremioID = premioGuia.PremioID, EquipoEvaluadorID = equipo.EquipoEvaluadorID, IsActive = true });
            }
            // Writes the second evaluator and its assignment. The first pair was written by the
            // second iteration's saves.
            context.SaveChanges();
        }
    }
}
