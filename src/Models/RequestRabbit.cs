/*
 * Carries an exchange name, a route and an untyped data payload.
 */
namespace SoundAgent.Models
{
    public class RequestRabbit
    {
        public string? Exchange { set; get; }
        public string? Route { set; get; }
        public object? Data { set; get; }
    }
}
