/*
 * Two ways to combine conditions: And (0, the default) or Or (1).
 */
namespace GarroVia.Core.Models.APIModels
{
    public enum LogicOperators
    {
        And,
        Or
    }
}
