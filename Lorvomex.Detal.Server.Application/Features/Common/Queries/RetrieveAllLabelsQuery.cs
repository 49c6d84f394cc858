/*
 * A parameterless MediatR request whose nested Response carries the label list back inside an
 * IResult. Each Label record holds an id, a label type, a name, and its dpi, height and width.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Shared.WellKnown;
using System.Collections.Generic;

namespace Lorvomex.Detal.Server.Application.Features.Common.Queries;
public record RetrieveAllLabelsQuery : IRequest<IResult<RetrieveAllLabelsQuery.Response>>
{
    public record Response
    {
        public Response(IReadOnlyList<Label> Labels)
        {
            // A null list is replaced by an empty one, so callers can enumerate Labels without a
            // null check.
            this.Labels = Labels ?? [];
        }

        public IReadOnlyList<Label> Labels { get; init; }

        /// <summary>
        /// Allows positional deconstruction such as var (labels) = response.
        /// </summary>
        public void Deconstruct(out IReadOnlyList<Label> Labels) => Labels = this.Labels;

        public record Label(int Id, AppEnums.LabelType TypeOfLabel, string Name, int Dpi, int Height, int Width);
    }
}
