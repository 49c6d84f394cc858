namespace Lorvomex.Detal.Server.Shared.Extensions
{
    using System;
    using System.Net.Http;
    using System.Net.Http.Json;
    using System.Text.Json;
    using System.Threading.Tasks;
    using Lorvomex.Detal.Server.Shared.Wrappers;

    public static class HttpClientExt
    {
        public static async Task<ApiResult> ApiResponseAsync(this HttpClient httpClient, Func<HttpClient, Task<HttpResponseMessage>> send)
        {
            using var response = await send(httpClient);
            if (response.IsSuccessStatusCode)
                return new ApiResult { IsSuccess = true, StatusCode = response.StatusCode };
            var (failed, text) = await ReadFailureAsync(response);
            return new ApiResult { StatusCode = response.StatusCode, FailedResponse = failed, FailureResult = text };
        }

        public static async Task<ApiResult<T>> ApiResponseAsync<T>(this HttpClient httpClient, Func<HttpClient, Task<HttpResponseMessage>> send)
        {
            using var response = await send(httpClient);
            if (response.IsSuccessStatusCode)
                return new ApiResult<T> { IsSuccess = true, StatusCode = response.StatusCode, Result = await response.Content.ReadFromJsonAsync<T>() };
            var (failed, text) = await ReadFailureAsync(response);
            return new ApiResult<T> { StatusCode = response.StatusCode, FailedResponse = failed, FailureResult = text };
        }

        // Serwer zwraca błędy jako FailedResponse; gdy treść nim nie jest, błąd opisuje kod HTTP.
        private static async Task<(FailedResponse, string)> ReadFailureAsync(HttpResponseMessage response)
        {
            var text = await response.Content.ReadAsStringAsync();
            FailedResponse? failed = null;
            try
            {
                failed = JsonSerializer.Deserialize<FailedResponse>(text, new JsonSerializerOptions(JsonSerializerDefaults.Web));
            }
            catch (JsonException)
            {
            }
            if (string.IsNullOrWhiteSpace(text))
                text = response.ReasonPhrase ?? response.StatusCode.ToString();
            if (failed?.Messages is null)
                failed = new FailedResponse((int)response.StatusCode, new[] { text });
            return (failed, text);
        }
    }
}
