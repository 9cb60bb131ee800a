/*
 * A user by id, with the DisplayName that tasks show for their creator and assignee.
 */
namespace GarroVia.Core.Models.APIModels
{
    public class User
    {
        public string Id { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public string DisplayName { get; set; }
    }
}
