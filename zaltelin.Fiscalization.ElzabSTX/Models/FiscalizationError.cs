/*
 * Wraps a printer error number and uses the Description text of the matching ElzabError value as
 * both Code and Description; an undefined number yields empty strings.
 */
using zaltelin.Fiscalization.Abstractions.Interfaces;
using zaltelin.Fiscalization.ElzabSTX.Extensions;

namespace zaltelin.Fiscalization.ElzabSTX.Models
{
    public sealed class FiscalizationError : IFiscalizationError
    {
        public string Code { get; }
        public string Description { get; }
        public int Number { get; }

        public FiscalizationError(int number)
        {
            Number = number;
            Code = Description = ((Enums.ElzabError)number).GetDescription();
        }
    }
}
