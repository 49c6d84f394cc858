/*
 * Warehouse-document creation error that carries a numeric error code alongside its message.
 */
using Lorvomex.Detal.Server.Shared.Exceptions;

namespace Lorvomex.Detal.Server.Domain.Warehouse.Exceptions;

public class CannotCreateWarehouseDocumentException(string message, int errorCode)
    : DetalErrorCodeException(message, errorCode);
