/*
 * Priority levels; High is 0 and Low is 2, so ascending numeric order runs from highest to lowest.
 */
namespace GarroVia.Core.Models.APIModels
{
    public enum Priority
    {
        High,
        Normal,
        Low
    }
}
