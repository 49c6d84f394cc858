/*
 * Declares IncomingMessageDelegate, the callback type for a handler that takes one PepTerminalData
 * message and returns nothing.
 */
using zaltelin.Payments.PePUDP.Enums;
using zaltelin.Payments.PePUDP.Exceptions;
using zaltelin.Payments.PePUDP.Services;
using zaltelin.Payments.PePUDP.Utils;
using zaltelin.PoC.PePPOS.Models;

namespace zaltelin.Payments.PePUDP
{
    public delegate void IncomingMessageDelegate(PepTerminalData msg);
}
