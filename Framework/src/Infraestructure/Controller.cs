using System.Configuration;
using log4net.Config;
using Unity;

namespace Renlaza.Common.Infraestructure
{
    /// <summary>
    /// Arranque de la aplicación.
    /// </summary>
    public static class Controller
    {
        private static readonly object Sync = new object();

        private static bool started;

        /// <summary>
        /// Inicia la aplicación una sola vez: configura la bitácora con la sección log4net del archivo de
        /// configuración del programa (si la tiene) y deja el contexto de la aplicación con su contenedor de dependencias,
        /// con los módulos de identidad.
        /// </summary>
        public static void StartApplication()
        {
            lock (Sync)
            {
                if (started)
                {
                    return;
                }

                if (ConfigurationManager.GetSection("log4net") != null)
                {
                    XmlConfigurator.Configure();
                }

                if (!(ApplicationContext.Instance is ApplicationInstance))
                {
                    ApplicationContext.Instance = new ConfigurationInstance();
                }

                ((ApplicationInstance)ApplicationContext.Instance).ApplicationContainer.AddNewExtension<Identity.IdentityExtension>();

                started = true;
            }
        }
    }
}
