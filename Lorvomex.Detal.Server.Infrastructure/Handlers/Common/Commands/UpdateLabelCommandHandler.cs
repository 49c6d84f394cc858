/*
 * Overwrites a print label from an UpdateLabelCommand. Once a current user is present, a new Label
 * built from the request, Id included, is saved through InsertOrUpdateAsync.
 */
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.DataAccess.Abstractions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Common.Commands;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Common.Commands
{
    internal class UpdateLabelCommandHandler : IRequestHandler<UpdateLabelCommand, IResult>
    {
        private DapperRepository dapperRepository { get; }

        private ICurrentAppUserService CurrentPrincipalService { get; }
        public UpdateLabelCommandHandler(
            DapperRepository
                dapperRepository,
    
            ICurrentAppUserService currentPrincipalService)
        {
            this.dapperRepository = dapperRepository;
            this.CurrentPrincipalService = currentPrincipalService;
        }

        public async Task<IResult> Handle(UpdateLabelCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // With no current user nothing is written and UNAUTHORIZED is returned.
                if (CurrentPrincipalService.User() is null)
                {
                    return Result.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);
                }
                // The entity is built from the request alone rather than loaded first, so every
                // listed field takes the request's value, null or empty values included.
                var model = new Label
                {
                    Id=request.Id,
                    TypeOfLabel = request.TypeOfLabel,
                    Name = request.Name,
                    Dpi = request.Dpi,
                    Height = request.Height,
                    Width = request.Width,
                    CodeZPL = request.CodeZPL,
                };

                // The request's Id is the only difference from the entity the create handler
                // saves.
                await dapperRepository.InsertOrUpdateAsync(model);

                return Result.Success();
            }
            catch 
            {
                // The bare catch turns any exception into a failure with no message or error code.
                return Result.Fail();
            }
        }
    }
}
