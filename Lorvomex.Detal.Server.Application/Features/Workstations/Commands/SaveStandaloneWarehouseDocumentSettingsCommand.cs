/*
 * Immutable MediatR request that bundles a workstation id with the six ids of its warehouse
 * document settings and is answered with an IResult.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Workstations.Commands;

public record SaveStandaloneWarehouseDocumentSettingsCommand(
    int WorkstationId,
    int DocumentTypeId,
    int DocumentSerieId,
    int DepartmentId,
    int KindId,
    int CatalogId,
    int MarkerId) : IRequest<IResult>;
