/*
 * Turns a failed API result or an exception into a message string, using a translation registered
 * for the payload type T. Translations are kept in a dictionary keyed by type. When no translation
 * exists for T, TranslationNotFoundException is thrown.
 */
using Lorvomex.Detal.Common.Application.Exceptions;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Server.Shared.Extensions;

namespace Lorvomex.Detal.Common.Infrastructure.Services
{
    public class Translator : ITranslator
    {
        private readonly Dictionary<Type, ITranslation> translations = [];
        public bool TryAddTranslation(ITranslation translation)
        {
            // If the type is already registered, this returns false and the first translation
            // stays in place.
            return translations.TryAdd(translation.Type, translation);
        }

        public string Translate<T>(ApiResult<T> apiResult)
        {
            if (apiResult is null)
            {
                throw new ArgumentNullException(nameof(apiResult));
            }

            if (apiResult.IsSuccess)
            {
                throw new CannotTranslateSuccessResult();
            }

            // The key is exactly typeof(T), so a translation registered for a base type does not
            // match a derived T.
            if (translations.TryGetValue(typeof(T), out var translation))
            {
                return translation.Translate(apiResult);
            }
            throw new TranslationNotFoundException(typeof(T));
        }

        /// <summary>
        /// This overload has no null or success checks and hands exc to the translation as it is.
        /// </summary>
        public string Translate<T>(Exception exc)
        {
            if (translations.TryGetValue(typeof(T), out var translation))
            {
                return translation.Translate<T>(exc);
            }
            throw new TranslationNotFoundException(typeof(T));
        }
    }
}
