/*
 * Shared integer error code; as a const, its value is compiled into each caller.
 */
namespace Lorvomex.Detal.Common.Application.Features
{
    public static class ErrorCode
    { 
        public const int NOT_FOUND = 404;
    }
}
