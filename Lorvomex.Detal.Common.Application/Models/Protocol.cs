/*
 * Fiscal printer protocols; PosnetOnline and ElzabSTX share the values of Posnet and Elzab, so the
 * pairs are indistinguishable at run time.
 */
namespace Lorvomex.Detal.Common.Application.Models;
public enum Protocol
{
    Posnet,
    Novitus,
    Elzab,
    ZS,

    PosnetOnline = Posnet,
    ElzabSTX = Elzab,
}
