using System;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http.Filters;
using MelraDex.Core;

namespace MelraDex.InternalApi.Filters
{
    /// <summary>
    /// This is a global exception handler
    /// </summary>
    public class CustomExceptionFilter : ExceptionFilterAttribute
    {
        public override void OnException(HttpActionExecutedContext actionExecutedContext)
        {
            // The client sees only the inner exception's message when there is one, while the log
            // keeps the whole exception.
            string innerMessage;
            if (actionExecutedContext.Exception.InnerException == null)
                innerMessage = actionExecutedContext.Exception.Message;  //if there is no inner exception we capture exceptions message itself
            else
                innerMessage = actionExecutedContext.Exception.InnerException.Message;

            Log.Error(actionExecutedContext.Exception, "Rapid Api Error occurred : " + actionExecutedContext.Request.RequestUri.AbsoluteUri);

            // Create an http response message
            var response = new HttpResponseMessage(HttpStatusCode.InternalServerError)
            {
                Content = new StringContent(innerMessage),
                ReasonPhrase = "An unhandled exception was thrown by service."
            };

            // Return server error code
            actionExecutedContext.Response = response;
        }
    }
}
