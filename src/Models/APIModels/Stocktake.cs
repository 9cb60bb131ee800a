/*
 * A stock take at one site with its status, who created and submitted it, and counts of tyres
 * found, misplaced, not added and not found.
 */
using System;

namespace GarroVia.Core.Models.APIModels
{
    public class Stocktake
    {
        public Guid Id { get; set; }
        public int SiteId { get; set; }
        public StockTakeStatus Status { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        /// <summary>
        /// Nullable, so a stock take may have no submission date or submitter.
        /// </summary>
        public DateTime? SubmittedDate { get; set; }
        public string SubmittedBy { get; set; }
        public int TyresFound { get; set; }
        public int TyresFoundRightLocation { get; set; }
        public int TyresFoundWrongLocation { get; set; }
        public int TyresNotAdded { get; set; }
        public int TyresNotFound { get; set; }
        /// <summary>
        /// Carries the unknown tyres to create.
        /// </summary>
        public StocktakeAdditionalData AdditionalData { get; set; }
    }
}
