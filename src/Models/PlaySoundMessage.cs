/*
 * Maps a JSON object with keys synthesize, fileName and type onto string properties that default
 * to empty rather than null.
 */
using Newtonsoft.Json;

namespace SoundAgent.Models
{
    public class PlaySoundMessage
    {
        [JsonProperty("synthesize")]
        public string Synthesize { get; set; } = string.Empty;
        [JsonProperty("fileName")]
        public string FileName { get; set; } = string.Empty;
        [JsonProperty("type")]
        public string Type { get; set; } = string.Empty;
    }
}
