/*
 * The body sent to add a notification token for one device.
 */
namespace GarroVia.Core.Models.APIModels
{
    public class AddNotificationToken
    {
        public string Token { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
    }
}
