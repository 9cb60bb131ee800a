/*
 * A stored notification token: the AddNotificationToken fields plus its own Id and the owning
 * UserId.
 */
namespace GarroVia.Core.Models.APIModels
{
    public class NotificationToken
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public string Token { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
    }
}
