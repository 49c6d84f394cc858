/*
 * Immutable MediatR request bundling a label's type, name, Dpi, Height, Width and CodeZPL; the
 * dispatched handler replies with IResult.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Shared.WellKnown;
namespace Lorvomex.Detal.Server.Application.Features.Common.Commands
{
    public record CreateLabelCommand(AppEnums.LabelType TypeOfLabel, 
        string Name, 
        int Dpi, 
        int Height, 
        int Width, 
        string CodeZPL) : IRequest<IResult>
    {
    }
}
