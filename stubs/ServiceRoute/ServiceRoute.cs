// Stand-in for System.ServiceModel.Activation.ServiceRoute, which Mono's runtime lacks, and for the WCF
// host behind it, which under Mono finds no operation in this service: the route serves each request
// itself. It calls the service method whose WebGet or WebInvoke template matches the request, on a new
// instance, and writes the return value as XML with DataContractSerializer, as WCF does by default.
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel.Web;
using System.Web;
using System.Web.Routing;

namespace System.ServiceModel.Activation
{
    public class ServiceRoute : Route
    {
        public ServiceRoute(string routePrefix, ServiceHostFactoryBase serviceHostFactory, Type serviceType)
            : base(routePrefix + "/{*pathInfo}", new ServiceHandler(routePrefix, serviceType))
        {
        }

        class ServiceHandler : IRouteHandler, IHttpHandler
        {
            readonly string routePrefix;
            readonly Type serviceType;

            public ServiceHandler(string routePrefix, Type serviceType)
            {
                this.routePrefix = routePrefix;
                this.serviceType = serviceType;
            }

            public bool IsReusable
            {
                get { return true; }
            }

            public IHttpHandler GetHttpHandler(RequestContext requestContext)
            {
                return this;
            }

            // No matching method replies 404; a void one, 200 with no body; an exception, ASP.NET's 500.
            public void ProcessRequest(HttpContext context)
            {
                var baseAddress = new Uri(context.Request.Url, VirtualPathUtility.ToAbsolute("~/" + routePrefix + "/"));
                foreach (MethodInfo method in serviceType.GetMethods())
                {
                    var get = method.GetCustomAttribute<WebGetAttribute>();
                    var invoke = method.GetCustomAttribute<WebInvokeAttribute>();
                    string template = get != null ? get.UriTemplate : invoke != null ? invoke.UriTemplate : null;
                    string verb = get != null ? "GET" : invoke != null ? invoke.Method ?? "POST" : null;
                    if (template == null || verb != context.Request.HttpMethod)
                    {
                        continue;
                    }
                    UriTemplateMatch match = new UriTemplate(template).Match(baseAddress, context.Request.Url);
                    if (match == null)
                    {
                        continue;
                    }
                    object[] arguments = method.GetParameters().Select(p => (object)match.BoundVariables[p.Name]).ToArray();
                    object result = method.Invoke(Activator.CreateInstance(serviceType), arguments);
                    if (method.ReturnType != typeof(void))
                    {
                        context.Response.ContentType = "application/xml; charset=utf-8";
                        new DataContractSerializer(method.ReturnType).WriteObject(context.Response.OutputStream, result);
                    }
                    return;
                }
                context.Response.StatusCode = 404;
            }
        }
    }
}
