/*
 * Filters and paging for a task search. The nullable fields can be left unset, while Page,
 * PageSize and Latest always send a value, which is zero or false when not set.
 */
using System;
using System.Collections.Generic;

namespace GarroVia.Core.Models.APIModels
{
    public class TaskSearchBinding
    {
        public int Page { get; set; }
        public int PageSize { get; set; }
        public bool? Active { get; set; }
        public bool? Assigned { get; set; }
        public string AssignedTo { get; set; }
        public bool Latest { get; set; }
        public Priority? Priority { get; set; }
        public Guid? ProcessId { get; set; }
        public string Search { get; set; }
        public LogicOperators? SearchOperator { get; set; }
        public string StartedBy { get; set; }
        public TaskStatus? TaskStatus { get; set; }
        /// <summary>
        /// Limits the search to tasks on these tyre ids.
        /// </summary>
        public List<int> TyreIds { get; set; }
    }
}
