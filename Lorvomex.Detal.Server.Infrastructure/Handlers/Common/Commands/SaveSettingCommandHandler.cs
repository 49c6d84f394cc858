/*
 * Saves the settings screen inside one serializable scope. Every submitted setting is upserted by
 * Guid. Unless the request is an initial save, the stored additional payment methods and gift
 * cards are made to match the submitted lists: missing ones are deleted and the rest are upserted.
 * Existing rows are loaded first so that Mapper.Map copies request values onto them, which keeps
 * CreatedBy and any field the mapping leaves alone. The scope is committed only after all writes
 * succeed, and the common settings cache is refreshed after that.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.DataAccess.Abstractions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Common.Commands;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Data;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Common.Commands
{
    public class SaveSettingCommandHandler : IRequestHandler<SaveSettingCommand, IResult>
    {
        private DapperRepository DapperRepository { get; }
        private IMapper Mapper { get; }
        private ICurrentAppUserService CurrentPrincipalService { get; }
        private ICommonCache CommonCache { get; }
        private ILogger<SaveSettingCommandHandler> Logger { get; }


        public SaveSettingCommandHandler(
            DapperRepository dapperRepository,
            IMapper mapper,
            ICurrentAppUserService currentPrincipalService,
            ICommonCache commonCache,
            ILogger<SaveSettingCommandHandler> logger)
        {
            DapperRepository = dapperRepository;
            Mapper = mapper;
            CurrentPrincipalService = currentPrincipalService;
            CommonCache = commonCache;
            Logger = logger;
        }

        public async Task<IResult> Handle(SaveSettingCommand request,
            CancellationToken cancellationToken)
        {
            try
            {
                // This user may be null, in which case CreatedBy and ModifiedBy are written as
                // null.
                var currentUser = CurrentPrincipalService.User();

                // Serializable isolation keeps the read-then-write steps below from interleaving
                // with another save over the same rows.
                using (var scope = await DapperRepository.BeginScope(IsolationLevel.Serializable))
                {
                    foreach (var requestSetting in request.Settings)
                    {
                        // Settings are matched by Guid. A Guid with no stored row gets a new
                        // Setting whose CreatedBy is the current user.
                        var setting = await GetSetting(requestSetting.Guid);

                        if (setting is null)
                        {
                            setting = new Setting
                            {
                                CreatedBy = currentUser?.Id
                            };
                        }

                        setting.ModifiedBy = currentUser?.Id;

                        setting = Mapper.Map(requestSetting, setting);

                        await DapperRepository.InsertOrUpdateAsync(setting);
                    }

                    // On an initial save only settings are written; payment methods and gift cards
                    // are left as they are stored.
                    if (!request.IsInit)
                    {
                        // Both lists are read once, before any change, and the same snapshots
                        // serve both the deletion pass and the matching pass.
                        var currentAdditionalPaymentMethods = await GetAdditionalPaymentMethods();
                        var currentGiftCards = await GetGiftCards();


                        // Example: with stored methods 1, 2 and 3 and a request holding 2, 3 and
                        // one item without an Id, method 1 is deleted, methods 2 and 3 are
                        // updated, and the item without an Id is created as new.
                        foreach (var currentAdditionalPaymentMethod in currentAdditionalPaymentMethods.Where(x =>
                                     !request.AdditionalPaymentMethods.Any(y => y.Id == x.Id)))
                        {
                            // Workstation settings that point at the method are deleted first, so
                            // no rows still refer to it when the method itself is removed.
                            await DapperRepository.ExecuteProcedureAsync(
                                "pos.WorkstationAdditionalPaymentMethodSettings_DeleteByAdditionalPaymentMethodId",
                                new SqlParameter("@AdditionalPaymentMethodId", SqlDbType.Int)
                                {
                                    Value = currentAdditionalPaymentMethod.Id
                                });
                            await DapperRepository.DeleteAsync<AdditionalPaymentMethod>(currentAdditionalPaymentMethod.Id!
                                .Value);
                        }

                        foreach (var giftCard in currentGiftCards.Where(x =>
                                     !request.GiftCards.Any(y => y.Id == x.Id)))
                        {
                            try
                            {
                                await DapperRepository.DeleteAsync<GiftCard>(giftCard.Id!.Value);
                            }
                            catch (SqlException ex) when (ex.Number == 547)
                            {
                                // Error 547, which the code treats as the card being in use, ends
                                // the whole save here with GIFT_CARD_DELETION_ALREADY_IN_USE,
                                // before scope.Commit() is reached. Any other exception goes to
                                // the outer catch.
                                return Result.Fail("Gift gard already in use", ErrorCode.GIFT_CARD_DELETION_ALREADY_IN_USE);
                            }
                        }

                        // Each submitted method is matched to the snapshot by Id. A match is
                        // updated in place; no match creates a new entity stamped with the current
                        // user as CreatedBy.
                        foreach (var requestAdditionalPaymentMethod in request.AdditionalPaymentMethods)
                        {
                            var additionalPaymentMethod =
                                currentAdditionalPaymentMethods.FirstOrDefault(x =>
                                    x.Id == requestAdditionalPaymentMethod.Id);

                            if (additionalPaymentMethod is null)
                            {
                                additionalPaymentMethod = new()
                                {
                                    CreatedBy = currentUser?.Id
                                };
                            }

                            additionalPaymentMethod.ModifiedBy = currentUser?.Id;

                            additionalPaymentMethod =
                                Mapper.Map(requestAdditionalPaymentMethod, additionalPaymentMethod);
                            await DapperRepository.InsertOrUpdateAsync(additionalPaymentMethod);
                        }

                        // Gift cards follow the same match-by-Id rule as the payment methods
                        // above.
                        foreach (var requestGiftCard in request.GiftCards)
                        {
                            var giftCard =
                                currentGiftCards.FirstOrDefault(x =>
                                    x.Id == requestGiftCard.Id);

                            if (giftCard is null)
                            {
                                giftCard = new()
                                {
                                    CreatedBy = currentUser?.Id
                                };
                            }

                            giftCard.ModifiedBy = currentUser?.Id;

                            giftCard = Mapper.Map(requestGiftCard, giftCard);
                            await DapperRepository.InsertOrUpdateAsync(giftCard);
                        }
                    }

                    // This line runs only after every write above has succeeded; an exception or
                    // the gift-card early return skips it.
                    scope.Commit();

                    // The cache refresh runs after the commit and a failure is only logged, so the
                    // saved data still yields success.
                    try
                    {
                        await CommonCache.RefreshSettings();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, "Failed to refresh common settings cache");
                    }
                    
                    return Result.Success();
                }
            }
            catch (Exception ex)
            {
                // Any other exception returns a failure carrying the exception message, and the
                // scope is not committed.
                return Result.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Returns the setting stored under the given Guid, or null when none exists, which the
        /// loop above treats as a new setting.
        /// </summary>
        private Task<Setting?> GetSetting(Guid guid)
            => DapperRepository.RetrieveAsync<Setting>("pos.Settings_RetrieveByGuid",
                [new SqlParameter("@Guid", SqlDbType.UniqueIdentifier)
                {
                    Value = guid
                }]);


        private Task<List<AdditionalPaymentMethod>> GetAdditionalPaymentMethods()
            => DapperRepository.RetrieveListAsync<AdditionalPaymentMethod>("pos.AdditionalPaymentMethods_RetrieveAll");

        private Task<List<GiftCard>> GetGiftCards()
            => DapperRepository.RetrieveListAsync<GiftCard>("pos.GiftCards_RetrieveAll");
    }
}
