/*
 * Stock take states; Display attributes give the two multi-word states spaced labels for
 * DataAnnotations readers, while Rejected and Completed carry none.
 */
using System.ComponentModel.DataAnnotations;

namespace GarroVia.Core.Models.APIModels
{
    public enum StockTakeStatus
    {
        [Display(Name = "In Progress")]
        InProgress,
        [Display(Name = "Awaiting Approval")]
        AwaitingApproval,
        Rejected,
        Completed
    }

}
