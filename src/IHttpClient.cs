/*
 * The common shape of the HTTP clients here. Each verb takes a URL, optional headers and, except
 * GET, a body, and returns the response body as a string. The authenticated client wraps another
 * client of this type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fidelity.Authentication
{
    public interface IHttpClient
    {
        Task<string> DoPatch(string url, string patchData, List<RequestHeader> requestHeaders = null);
        Task<string> DoPut(string url, string putData, List<RequestHeader> requestHeaders = null);
        Task<string> DoPost(string url, string postData, List<RequestHeader> requestHeaders = null);
        Task<string> DoDelete(string url, string bodyData = null, List<RequestHeader> requestHeaders = null);
        Task<string> DoGet(string url, List<RequestHeader> requestHeaders = null);
    }
}
