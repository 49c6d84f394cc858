/*
 * Parser contract the scale services use to check, decode and log frames.
 */
namespace zaltelin.Scale.Services
{
    public interface IMessageParserService
    {
        bool IsValid(byte[] msg);

        WeightResult ReadWeight(byte[] msg);
        
        string ParseUnknownMessage(byte[] msg);
    }
}
