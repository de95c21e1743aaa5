/*
 * A source of serial numbers, each returned as a string.
 */
namespace Belsarel.Utilities.SerialNumber
{
    public interface ISerialNumber
    {
        string Generate();
    }
}
