/*
 * An empty ApiController subclass from which JobsController derives.
 */
using System.Web.Http;
using MelraDex.InternalApi.Handlers;

namespace MelraDex.InternalApi.Controllers
{
    public class ApiControllerBase : ApiController
    {
    }
}
