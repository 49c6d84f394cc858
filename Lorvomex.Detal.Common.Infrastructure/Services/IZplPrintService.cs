/*
 * Contract for sending ZPL code asynchronously to the given URL.
 */
namespace Lorvomex.Detal.Common.Infrastructure.Services
{
    public interface IZplPrintService
    {
        public Task PrintAsync(string url, string zpl);

    }
}
