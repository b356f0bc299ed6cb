/*
 * Configures the web host and its request handling. The static constructor runs once per
 * AppDomain: it starts the shared controller and sets the OpenID issuer settings.
 * Application_Start then registers the REST configuration and the MediatR handler interfaces in
 * the shared Unity container, and maps each web service class to a route under one version prefix.
 * For each request, browser pre-flight OPTIONS calls are ended early. Unhandled errors go to the
 * shared exception handler and are then cleared so the request still completes.
 */
using System;
using System.Diagnostics;
using System.ServiceModel.Activation;
using System.Web;
using System.Web.Http;
using System.Web.Routing;
using Renlaza.Common.Extensions;
using Renlaza.Common.Infraestructure;
using Renlaza.Common.Web;
using Renlaza.Common.Web.Services;
using Renlaza.Configuration.Ws;
using Renlaza.Common.Exceptions;
using Renlaza.Common.SSO;
using Unity;
using Unity.Lifetime;
using Renlaza.MultiTenant;
using MediatR;

namespace Renlaza.Configuration
{
    /// <summary>
    /// Represents the global settings
    /// </summary>
    public class Global : HttpApplication
    {
        /// <summary>
        /// Starts the application
        /// </summary>
        static Global()
        {
            // A static constructor runs before the first Global instance exists, so this runs
            // before Application_Start or any request handler.
            Controller.StartApplication();

            // Stored in a static setting, so every OpenIdClient use in this AppDomain shares this
            // issuer, key and header name.
            OpenIdClient.IssuerConfiguration = new IssuerConfiguration
            {
                Issuer = "www.sso-issuer.example",
                IssuerKey = "ISS",
                Header = "X-Authorization"
            };
        }

        /// <summary>
        /// Manages the application request
        /// </summary>
        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            // Example: a request to "v9/user/x" has no ".aspx" in its lowercased path, so
            // redirects are suppressed and a 401 reaches the caller as is; "Login.ASPX" lowercases
            // to a match and keeps the redirect.
            var context = (HttpApplication)sender;
            // The pre-flight request gets an empty response without reaching any service.
            if (context.Request.HttpMethod == "OPTIONS")
            {
                //Ends the "pre-flight" OPTIONS call sent by the browser
                context.Response.End();
            }

            //Proceso para diferenciar los tipos de request a nuestros servicios wcf
            context.Response.SuppressFormsAuthenticationRedirect = !context.Request.Path.ToLower().Contains(".aspx");
        }

        /// <summary>
        /// Method called when there's a error in the application
        /// </summary>
        protected void Application_Error(object sender, EventArgs e)
        {
            // The exception must be read before ClearError below, which discards it.
            ExceptionHandler.HandleException(Server.GetLastError(), PolicyType.Presentation, true);
            // Clearing the error stops ASP.NET from rendering its default error page.
            Server.ClearError();

            // Skips the remaining pipeline events and goes straight to the end of the request.
            Context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Method that executes when application starts
        /// </summary>
        protected void Application_Start(object sender, EventArgs e)
        {
            Trace.WriteLine("Application_Start");

            var configuration = RestConfiguration.Instance;
            // The cast fails at startup if the shared context is not an ApplicationInstance;
            // RegisterInstance returns the container, so the chain below extends the same one.
            var container = ((ApplicationInstance)ApplicationContext.Instance).ApplicationContainer.RegisterInstance(configuration);

            // PerResolveLifetimeManager shares one handler instance within a single Resolve call;
            // registration happens here, before any route below can serve a request.
            container
                .AddNewExtension<MultiTenantExtension>()
                .RegisterGenericInterface(typeof(IAsyncRequestHandler<,>), () => new PerResolveLifetimeManager())
                .RegisterGenericInterface(typeof(IAsyncRequestHandler<>), () => new PerResolveLifetimeManager());

            // Each route is the prefix plus a name, e.g. "v9/" + "tenant" gives "v9/tenant".
            const string Version = "v9/";
            RouteTable.Routes.Add(new ServiceRoute(string.Format("{0}application", Version), new UnityServiceHostFactory(), typeof(Application)));
            RouteTable.Routes.Add(new ServiceRoute(string.Format("{0}authentication", Version), new UnityServiceHostFactory(), typeof(Authentication)));
            RouteTable.Routes.Add(new ServiceRoute(string.Format("{0}database", Version), new UnityServiceHostFactory(), typeof(Database)));
            RouteTable.Routes.Add(new ServiceRoute(string.Format("{0}session", Version), new UnityServiceHostFactory(), typeof(Session)));
            RouteTable.Routes.Add(new ServiceRoute(string.Format("{0}license", Version), new UnityServiceHostFactory(), typeof(License)));
            RouteTable.Routes.Add(new ServiceRoute(string.Format("{0}server", Version), new UnityServiceHostFactory(), typeof(Server)));
            RouteTable.Routes.Add(new ServiceRoute(string.Format("{0}tenant", Version), new UnityServiceHostFactory(), typeof(Tenant)));
            RouteTable.Routes.Add(new ServiceRoute(string.Format("{0}user", Version), new UnityServiceHostFactory(), typeof(User)));
            RouteTable.Routes.Add(new ServiceRoute(string.Format("{0}authProvider", Version), new UnityServiceHostFactory(), typeof(AuthProvider)));
        }

        /// <summary>
        /// Method that executes when session begins
        /// </summary>
        protected void Session_Start(object sender, EventArgs e)
        {
            var sessionId = Session.SessionID;

            // Only non-empty session IDs are written to the trace.
            if (!string.IsNullOrEmpty(sessionId))
            {
                Trace.WriteLine(sessionId);
            }
        }
    }
}
