/*
 * Retries a JavaScript interop call after any exception, waiting 50, 100 and then 150 ms. After
 * the fourth failed attempt, the last error is rethrown.
 */
using Microsoft.JSInterop;

using System.Threading.Tasks;

namespace Pelravel.Web.Morema.Client.Extensions;

public static class JSRuntimeExtenstions
{
    public static async Task<T> InvokeWithRetryAsync<T>(this IJSRuntime runtime, string identifier, params object[] args)
    {
        int retries = 0;
        while (true)
        {
            try
            {
                return await runtime.InvokeAsync<T>(identifier, args);
            }
            catch
            {
                retries++;
                if (retries > 3)
                    throw;
                await Task.Delay(retries * 50);
            }
        }
    }
}
