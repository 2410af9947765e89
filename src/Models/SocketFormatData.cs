/*
 * Declares a model type with no members.
 */
namespace SoundAgent.Models
{
    public class SocketFormatData
    {
    }
}
