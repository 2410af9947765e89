/*
 * Incoming message that SSLSocketClient deserializes; UniqIdMessage is echoed back in
 * acknowledgements.
 */
namespace SoundAgent.Models
{
    public class ResponseSample
    {
        public string? Id { set; get; }
        public string? Queue { set; get; }        
        public string? UniqIdMessage { set; get; }
        public string? Data { set; get; }
    }
}
