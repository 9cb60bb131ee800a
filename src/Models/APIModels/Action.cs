/*
 * An action, by id and name, that an observation can offer.
 */
namespace GarroVia.Core.Models.APIModels
{
    public class Action
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
