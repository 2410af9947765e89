/*
 * Outgoing message that SSLSocketClient serializes: a type tag, an integer code and string and
 * object payloads.
 */
namespace SoundAgent.Models
{
    public class RequestSample
    {
        public string Type { set; get; }   
        public int Info { set; get; }
        public string DataString { set; get; } = "";
        public object? DataObject { set; get; }
    }
}
