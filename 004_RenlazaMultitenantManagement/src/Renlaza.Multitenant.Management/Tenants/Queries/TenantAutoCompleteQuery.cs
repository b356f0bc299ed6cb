/*
 * Returns tenants that match a search text as key-value pairs for an autocomplete list. The
 * handler passes Search to the query repository and maps each tenant to its id, as a decimal
 * string, and its Alias. If an exception reaches CommandExceptionHandler and control returns, the
 * response created at the start is returned. It holds whatever was added, possibly nothing.
 */
using Renlaza.Common.Exceptions;
using Renlaza.MultiTenant.Entities;
using Renlaza.MultiTenant.Tenants.Models;
using Renlaza.MultiTenant.Tenants.Repositories;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Renlaza.MultiTenant.Tenants.Queries
{
    public static class TenantAutoCompleteQuery
    {
        public class Handler : IAsyncRequestHandler<Request, Response>
        {
            private readonly ITenantQueryRepository TenantQuery;

            public Handler(ITenantQueryRepository tenantQuery)
            {
                TenantQuery = tenantQuery;
            }

            public async Task<Response> Handle(Request message)
            {
                Response response = new Response();

                try
                {
                    var tenants = await TenantQuery.AutoComplete(message.Search);

                    response.AddRange(tenants.Select(x => new KeyValuePairDto { Key = x.Id.ToString(), Value = x.Alias }));
                }
                catch (Exception ex)
                {
                    CommandExceptionHandler.Handle(message, ex);
                }

                return response;
            }
        }

        public class Request : IRequest<Response>
        {
            /// <summary>
            /// Criterio de coincidencia de búsqueda.
            /// </summary>
            public string Search { get; set; }
        }

        /// <summary>
        /// A list subclass with no members of its own, so the handler's result is never null.
        /// </summary>
        public class Response : List<KeyValuePairDto>
        {
        }
    }
}
