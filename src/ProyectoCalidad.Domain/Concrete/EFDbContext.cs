/*
 * Maps the application's entities onto one Entity Framework context that also carries the ASP.NET
 * Identity tables for ApplicationUser. That is why repositories can query Users next to domain
 * data. The repositories that use it each create their own instance, so tracked entities and
 * pending changes are not shared between them. Each DbSet becomes a queryable table, and
 * repositories reach the sets by these exact property names, so renaming one means updating every
 * repository that uses it.
 */
using System.Data.Entity;
using Microsoft.AspNet.Identity.EntityFramework;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Concrete
{
    public class EFDbContext : IdentityDbContext<ApplicationUser>
    {
        public EFDbContext()
        {
        }

        /// <summary>
        /// Returns a brand-new context on every call; nothing is cached or shared, so the caller
        /// owns the instance it receives.
        /// </summary>
        public static EFDbContext Create()
        {
            return new EFDbContext();
        }

        public DbSet<TipoPremio> TipoPremio { get; set; }
        public DbSet<Premio> Premios { get; set; }
        public DbSet<Agendas> Agendas { get; set; }
        public DbSet<Organismo> Organismos { get; set; }
        public DbSet<RegistroOrganismo> RegistroOrganismos { get; set; }
        public DbSet<Funcionario> Funcionarios { get; set; }
        public DbSet<InstitucionPostulante> InstitucionPostulantes { get; set; }
        public DbSet<Postulante> Postulantes { get; set; }
        public DbSet<PremioGuia> PremioGuias { get; set; }
        public DbSet<Guia> Guias { get; set; }
        public DbSet<Criterio> Criterios { get; set; }
        public DbSet<SubCriterio> SubCriterios { get; set; }
        public DbSet<Ejemplo> Ejemplos { get; set; }
        public DbSet<GuiaDetalle> GuiaDetalles { get; set; }
        public DbSet<GuiaPostulantes> GuiaPostulantes { get; set; }
        public DbSet<GuiaPostulantePuntuacionPPC> GuiaPostulantePuntuacionesPPC { get; set; }
        public DbSet<EvaluadorPremio> EvaluadoresPremio { get; set; }
        public DbSet<EquipoEvaluador> EquiposEvaluadores { get; set; }
        public DbSet<Jurado> Jurados { get; set; }
        public DbSet<Secretaria> Secretarias { get; set; }
        public DbSet<Provincias> Provincias { get; set; }
        public DbSet<Municipios> Municipios { get; set; }
        public DbSet<DireccionRegional> DireccionesRegionales { get; set; }
        public DbSet<DistritoEducativo> DistritosEducativos { get; set; }
        public DbSet<SRS> SRS { get; set; }
        public DbSet<DPS> DPS { get; set; }
        public DbSet<CargoComite> CargosComite { get; set; }
        public DbSet<MemoriaGuiaPostulante> Memorias { get; set; }
        public DbSet<Evidencia> Evidencias { get; set; }
        public DbSet<FilePath> FilePaths { get; set; }
        public DbSet<PremioPersonas> PremioPersonas { get; set; }
    }
}
