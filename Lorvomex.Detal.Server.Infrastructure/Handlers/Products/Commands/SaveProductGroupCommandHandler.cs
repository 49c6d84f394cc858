/*
 * Creates or updates a product group, which is stored as a dictionary element plus a ProductGroup
 * record that holds its photos. Handle needs a signed-in user and opens a repository scope. It
 * then either updates an existing element's name, description, active flag and order, or creates a
 * new element and uses its id for a new record. The scope is committed after every write succeeds
 * and is disposed in finally in either case.
 */
using MediatR;
using Lorvomex.Detal.DataAccess.Abstractions;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Products.Commands;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Products.Entities;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Data;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Products.Commands;

public class SaveProductGroupCommandHandler : IRequestHandler<SaveProductGroupCommand, IResult>
{
    private readonly DapperRepository dapperRepository;
    private readonly ICurrentAppUserService currentAppUserService;

    public SaveProductGroupCommandHandler(DapperRepository dapperRepository, ICurrentAppUserService currentPrincipalService)
    {
        this.dapperRepository = dapperRepository;
        this.currentAppUserService = currentPrincipalService;
    }

    public async Task<IResult> Handle(SaveProductGroupCommand request, CancellationToken cancellationToken)
    {
        var user = this.currentAppUserService.User();

        if (user == null)
        {
            return Result.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);
        }

        // The scope is disposed in finally whether or not Commit ran, so an exception in any step
        // skips Commit.
        var tran = await this.dapperRepository.BeginScope();
        try
        {
            if (!request.IsNew)
            {
                // An existing group must have ElementId set; if it is null, Value throws
                // InvalidOperationException before anything is written.
                await UpdateGroup(request.ElementId!.Value, request.Name, request.Description, request.IsActive);
                await UpdateOrder(request.ElementId!.Value, request.Order);

                // On update, the ProductGroup record is touched only when a photo is sent. Without
                // one, only the element and its order change.
                if (request.Photo is not null)
                {
                    // If no ProductGroup row exists yet for the element, a new one is built with
                    // that element id so the photo can still be saved.
                    var product = await RetrieveProductGroupByElementId(request.ElementId!.Value)
                        ?? new ProductGroup { ElementId = request.ElementId!.Value };

                    product.Photo = request.Photo;
                    product.SmallPhoto = request.SmallPhoto;
                    // Each photo write gets a new PhotoStamp, so the stamp changes whenever the
                    // photo is replaced.
                    product.PhotoStamp = Guid.NewGuid();
                    product.ModifiedBy = user?.Id;

                    await SaveProductGroup(product);
                }
            }
            else
            {
                var product = new ProductGroup
                {
                    CreatedBy = user?.Id,
                    ModifiedBy = user?.Id,

                    Photo = request.Photo,
                    SmallPhoto = request.SmallPhoto,
                    PhotoStamp = Guid.NewGuid()
                };

                // The element id is known only once CreateElement returns, so the order attribute
                // and the ProductGroup record have to be written after it.
                product.ElementId = await CreateElement(request.Name, request.Description, request.IsActive);
                await UpdateOrder(product.ElementId, request.Order);
                await SaveProductGroup(product);
            }

            tran.Commit();
            return Result.Success();
        }
        finally
        {
            tran?.Dispose();
        }
    }

    /// <summary>
    /// Order is stored as a string attribute of the dictionary element. For example, an order of 3
    /// is sent as "3".
    /// </summary>
    private async Task UpdateOrder(int elementId, int order)
    {
        await this.dapperRepository.ExecuteProcedureAsync("pos.Dictionaries_UpdateDictionaryElementAttribute",
            new List<SqlParameter>()
                .AddParameter("@StringValue", SqlDbType.NVarChar, order.ToString())
                .AddParameter("@AttributeName", SqlDbType.NVarChar, Dictionary.Attribute.PRODUCT_GROUP_ORDER)
                .AddParameter("@ElementId", SqlDbType.Int, elementId));
    }

    /// <summary>
    /// A null description is sent as an empty string, not as a database null.
    /// </summary>
    private async Task UpdateGroup(int elementId, string name, string? description, bool isActive)
    {
        await this.dapperRepository.ExecuteProcedureAsync("pos.Dictionaries_UpdateDictionaryElement",
            new List<SqlParameter>()
                .AddParameter("@Name", SqlDbType.NVarChar, name)
                .AddParameter("@IsActive", SqlDbType.Bit, isActive)
                .AddParameter("@Description", SqlDbType.NVarChar, description ?? string.Empty)
                .AddParameter("@ElementId", SqlDbType.Int, elementId));
    }

    private async Task<int> CreateElement(string name, string? description, bool isActive)
    {
        // The procedure's int result becomes the new ProductGroup's ElementId. The
        // Dictionary.PRODUCT_GROUP guid picks the dictionary the element is added to.
        return await this.dapperRepository.ExecuteProcedureAsync<int>("pos.Dictionaries_AddDictionaryElement",
            new List<SqlParameter>()
                .AddParameter("@Guid", SqlDbType.UniqueIdentifier, Dictionary.PRODUCT_GROUP)
                .AddParameter("@Name", SqlDbType.NVarChar, name)
                .AddParameter("@IsActive", SqlDbType.Bit, isActive)
                .AddParameter("@Description", SqlDbType.NVarChar, description ?? string.Empty));
    }

    /// <summary>
    /// Handle treats a null result as meaning no record yet and builds a new ProductGroup in its
    /// place.
    /// </summary>
    private Task<ProductGroup?> RetrieveProductGroupByElementId(int elementId)
    {
        return this.dapperRepository.RetrieveAsync<ProductGroup>("pos.ProductGroups_RetrieveByElementId",
            new List<SqlParameter>()
                .AddParameter("@ElementId", SqlDbType.Int, elementId));
    }

    private async Task SaveProductGroup(ProductGroup productGroup)
    {
        await this.dapperRepository.InsertOrUpdateAsync(productGroup);
    }
}
