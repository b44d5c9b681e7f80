/*
 * Builds MVC controllers through a Ninject kernel, so their constructor parameters are filled from
 * a fixed table that maps interfaces to implementations. The constructor creates one kernel and
 * registers every binding before any controller is requested. GetControllerInstance then asks the
 * kernel for the requested controller type, and Ninject resolves each repository interface that
 * the controller's constructor declares, such as the four EvaluadorController takes. No binding
 * here names a scope, so under Ninject's default transient scope every resolution creates a new
 * repository instance.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using Ninject;
using ProyectoCalidad.Domain.Abstract;
using ProyectoCalidad.Domain.Concrete;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.WebUI.Infrastructure
{
    public class NinjectControllerFactory : DefaultControllerFactory
    {
        /// <summary>
        /// Lives as long as this factory instance and holds all the bindings registered in
        /// AddBindings.
        /// </summary>
        private IKernel ninjectKernel;
        public NinjectControllerFactory()
        {
            ninjectKernel = new StandardKernel();
            // Bindings must exist before the first request; resolving a controller whose
            // constructor needs an unbound interface throws an ActivationException.
            AddBindings();
        }

        protected override IController GetControllerInstance(
                RequestContext requestContext, Type controllerType)
        {

            // A null type yields null instead of a kernel lookup. Concrete controller classes need
            // no binding of their own, because Ninject can create unbound concrete types directly.
            return controllerType == null ? null : (IController)ninjectKernel.Get(controllerType);
        }
        /// <summary>
        /// Each interface must be bound once; binding the same interface twice makes resolution
        /// fail with an ActivationException for ambiguous bindings. Swapping an implementation
        /// means changing only the To type here.
        /// </summary>
        private void AddBindings()
        {
            ninjectKernel.Bind<IAgendasRepository>().To<EFAgendasRepository>();                                     
            ninjectKernel.Bind<ICriteriosRepository>().To<EFCriteriosRepository>();                                 
            ninjectKernel.Bind<IEjemplosRepository>().To<EFEjemplosRepository>();                                   
            ninjectKernel.Bind<IEquiposRepository>().To<EFEquiposRepository>();                                     
            // Supplies the team repository that EvaluadorController stores and uses for its
            // evaluator-team dropdown.
            ninjectKernel.Bind<IEquipoEvaluadorRepository>().To<EFEquipoEvaluadorRepository>();                     
            ninjectKernel.Bind<IGuiaDetalleRepository>().To<EFGuiaDetalleRepository>();                             
            ninjectKernel.Bind<IGuiaPostulantesRepository>().To<EFGuiaPostulantesRepository>();                     
            // Binds a concrete class to itself, so each request for GuiaPostulantePuntuacion gets
            // a new instance built through its own constructor.
            ninjectKernel.Bind<GuiaPostulantePuntuacion>().To<GuiaPostulantePuntuacion>();                          
            ninjectKernel.Bind<IGuiaRepository>().To<EFGuiaRepository>();                                           
            ninjectKernel.Bind<IPersonasRepository>().To<EFPersonasRepository>();                                   
            ninjectKernel.Bind<IInstitucionPostulanteRepository>().To<EFInstitucionPostulanteRepository>();         
            ninjectKernel.Bind<IPostulanteAgendaRepository>().To<EFPostulanteAgendaRepository>();                   
            ninjectKernel.Bind<IPostulanteDocumentosRepository>().To<EFPostulanteDocumentosRepository>();           
            ninjectKernel.Bind<IPremioPersonasRepository>().To<EFPremioPersonasRepository>();                       
            // EvaluadorController uses this to list active awards.
            ninjectKernel.Bind<IPremioRepository>().To<EFPremioRepository>();                                       
            ninjectKernel.Bind<ISubCriterioRepository>().To<EFSubCriterioRepository>();                             
            ninjectKernel.Bind<ITipoDocumentoRepository>().To<EFTipoDocumentoRepository>();                         
            ninjectKernel.Bind<ITipoPremioRepository>().To<EFTipoPremioRepository>();                               
            ninjectKernel.Bind<IEstadoActividadRepository>().To<EFEstadoActividadRepository>();                     
            // EvaluadorController uses this to look up users by ID and filter them by role.
            ninjectKernel.Bind<IUsuariosRepository>().To<EFUsuariosRepository>();                                   
            ninjectKernel.Bind<ICalendarioRepository>().To<EFCalendarioRepository>();                               
            ninjectKernel.Bind<IInstitucionPremioRepository>().To<EFInstitucionPremioRepository>();                 
            ninjectKernel.Bind<ITipoIdentificacionRepository>().To<EFTipoIdentificacionRepository>();               
            ninjectKernel.Bind<ICargoComiteRepository>().To<EFCargoComiteRepository>();                             
            ninjectKernel.Bind<IInstitucionPublicaRepository>().To<EFInstitucionPublicaRepository>();               
            // EvaluadorController uses this for evaluator-award records and for each user's
            // awards.
            ninjectKernel.Bind<IEvaluadorPremioRepository>().To<EFEvaluadorPremioRepository>();                     
            ninjectKernel.Bind<IInstitucionNRepository>().To<EFInstitucionNRepository>();                           
            ninjectKernel.Bind<IMemoriaGuiaPostulanteRepository>().To<EFMemoriaGuiaPostulanteRepository>();         
            ninjectKernel.Bind<IEvidenciasRepository>().To<EFEvidenciaRepository>();                                
            ninjectKernel.Bind<IFuncionariosRepository>().To<EFFuncionarioRepository>();                            
            ninjectKernel.Bind<IProvinciaRepository>().To<EFProvinciaRepository>();                                 
            ninjectKernel.Bind<IMunicipioRepository>().To<EFMunicipioRepository>();                                 
            ninjectKernel.Bind<ISRSRepository>().To<EFSRSRepository>();                                             
            ninjectKernel.Bind<IDPSRepository>().To<EFDPSRepository>();                                             
            ninjectKernel.Bind<IDireccionRegionalRepository>().To<EFDireccionRegionalRepository>();                 
            ninjectKernel.Bind<IDistritoEducativoRepository>().To<EFDistritoEducativoRespository>();                 
            ninjectKernel.Bind<IPremioGuiaRepository>().To<EFPremioGuiaRepository>();                               
            ninjectKernel.Bind<IRegistroOrganismoRepository>().To<EFRegistroOrganismoRepository>();                 
            ninjectKernel.Bind<IInstitucionPostulanteEstadoRepository>().To<EFInstitucionPostulanteEstadoRepository>();
            ninjectKernel.Bind<IUsuarioDocumentoRepository>().To<EFUsuarioDocumentoRepository>();
            ninjectKernel.Bind<IEquipoJuradoRepository>().To<EFEquipoJuradoRepository>();
            ninjectKernel.Bind<IJuradoRepository>().To<EFJuradoRepository>();
            ninjectKernel.Bind<IJuradoInstitucionRepository>().To<EFJuradoInstitucionRepository>();
            ninjectKernel.Bind<ISecretariaRepository>().To<EFSecretariaRepository>();
            ninjectKernel.Bind<IJuradoComentarioGeneralRepository>().To<EFJuradoComentarioGeneralRepository>();
            ninjectKernel.Bind<IGuiaPostulantePuntuacionPPCRepository>().To<EFGuiaPostulantePuntuacionPPCRepository>();
            // A new repository needs its own Bind line in this method; the order of the lines has
            // no effect, because each lookup is keyed by the requested type.
            ninjectKernel.Bind<IPostulanteRepository>().To<EFPostulanteRepository>();

        }
    }
}
