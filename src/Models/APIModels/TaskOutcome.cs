/*
 * Outcomes a task action can take; SaveAndKeep is 0 and the default.
 */
namespace GarroVia.Core.Models.APIModels
{
    public enum TaskOutcome
    {
        SaveAndKeep,
        Reassign,
        Complete,
        Cancel,
        Claim
    }
}
