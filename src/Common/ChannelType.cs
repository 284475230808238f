/*
 * The distribution channel sent as "pf" with every analytics event.
 */
namespace Common
{
    public enum ChannelType
    {
        Braterel = 1,
    }
}
