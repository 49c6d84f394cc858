/*
 * Defines a MediatR request that asks for one label by Id and expects a wrapped Response carrying
 * its print layout and ZPL code.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Application.Features.Common.Queries;

public record RetrieveLabelQuery(int Id) : IRequest<IResult<RetrieveLabelQuery.Response>>
{
    public record Response(int Id, AppEnums.LabelType TypeOfLabel, string Name, int Dpi, int Height, int Width, string CodeZPL);
}
