/*
 * Lets an action parameter take its value from the request header that has the same name as the
 * parameter. GetBinding gives Web API a HeaderBinding for the parameter. When the action is bound,
 * the binding's ExecuteBindingAsync reads that header from the current request, stores it as the
 * parameter's value and finishes at once with a completed task.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Metadata;

namespace DiamondAccountWeb
{
    /// <summary>
    /// Binds a parameter to the request header of the same name.
    /// </summary>
    public class FromHeaderAttribute : ParameterBindingAttribute
    {
        public override HttpParameterBinding GetBinding(HttpParameterDescriptor parameter)
        {
            return new HeaderBinding(parameter);
        }

        class HeaderBinding : HttpParameterBinding
        {
            public HeaderBinding(HttpParameterDescriptor parameter) : base(parameter)
            {
            }

            public override Task ExecuteBindingAsync(ModelMetadataProvider metadataProvider, HttpActionContext actionContext, CancellationToken cancellationToken)
            {
                var headers = actionContext.Request.Headers;
                string name = Descriptor.ParameterName;
                // A missing header binds null. A repeated header binds only its first value.
                SetValue(actionContext, headers.Contains(name) ? headers.GetValues(name).FirstOrDefault() : null);
                return Task.FromResult(0);
            }
        }
    }
}
