/*
 * Serves a tenant list for a search request. The request carries the shared BasicSearchInfo fields
 * and is validated. It is then passed whole to the query repository, whose Count and Data are
 * copied into a ListDataInfo response.
 */
using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.Common.Util;
using Renlaza.MultiTenant.Tenants.Models;
using Renlaza.MultiTenant.Tenants.Repositories;
using MediatR;
using System;
using System.Threading.Tasks;

namespace Renlaza.MultiTenant.Tenants.Queries
{
    public static class TenantListQuery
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
                // Stays null when validation or the search throws and CommandExceptionHandler
                // returns, so callers receive null rather than an empty list.
                Response response = null;

                try
                {
                    Validator.Validate(message);

                    var results = await TenantQuery.Search(message);

                    response = new Response
                    {
                        Count = results.Count,
                        Data = results.Data
                    };
                }
                catch (Exception ex)
                {
                    CommandExceptionHandler.Handle(message, ex);
                }

                return response;
            }
        }

        /// <summary>
        /// Has no members beyond BasicSearchInfo, so the whole request object is what
        /// TenantQuery.Search receives.
        /// </summary>
        public class Request : BasicSearchInfo, IRequest<Response>
        {
        }

        public class Response : ListDataInfo<TenantListModel>
        {
        }
    }
}
