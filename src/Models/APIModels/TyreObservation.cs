/*
 * Holds one observation on a tyre and drives a three-level picker. Setting ObservationType clears
 * Observation, which in turn clears ObservationAction, so a lower pick never outlives the one
 * above it. AvailableObservations filters the list given to the constructor by the chosen type's
 * id, and it is announced again whenever the type changes. The type, the observation and the
 * filtered list are left out of JSON, while ObservationAction and ObservationActionId are
 * serialized.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GarroVia.Core.Models.APIModels
{
    /// <summary>
    /// An observation on a tyre, or a row being filled in on the inspection screen: the type picked
    /// narrows AvailableObservations, the observation picked offers its actions, and the action
    /// picked gives ObservationActionId.
    /// </summary>
    public class TyreObservation : INotifyPropertyChanged
    {
        /// <summary>
        /// The full list to pick from; it is null with the parameterless constructor, which makes
        /// AvailableObservations null too.
        /// </summary>
        private readonly IEnumerable<Observation> _observations;
        private ObservationType _observationType;
        private Observation _observation;
        private ObservationAction _observationAction;
        /// <summary>
        /// The id used when no action object is set, such as a value read from JSON.
        /// </summary>
        private int? _observationActionId;

        public TyreObservation() { }

        public TyreObservation(IEnumerable<Observation> observations) => _observations = observations;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get; set; }
        public int? TyreId { get; set; }
        public int? TyreLifeId { get; set; }
        public int? LocationId { get; set; }
        public int? InspectionId { get; set; }
        public bool Resolved { get; set; }
        public TaskItem Task { get; set; }

        /// <summary>
        /// Prefers the chosen action's Id. With action 7 picked and 3 stored, it reads 7; clearing
        /// the action brings back 3. The setter raises no change event.
        /// </summary>
        public int? ObservationActionId
        {
            get => _observationAction?.Id ?? _observationActionId;
            set => _observationActionId = value;
        }

        public ObservationAction ObservationAction
        {
            get => _observationAction;
            // Raises a change for ObservationAction only, although ObservationActionId reads
            // through it.
            set { _observationAction = value; RaisePropertyChanged(); }
        }

        [JsonIgnore]
        public ObservationType ObservationType
        {
            get => _observationType;
            set
            {
                _observationType = value;
                // Going through the Observation setter also clears ObservationAction, so changing
                // the type resets both lower picks and raises their events before this property's.
                Observation = null;
                RaisePropertyChanged();
                // AvailableObservations is computed, so bound views refresh it only on this
                // explicit notice.
                RaisePropertyChanged(nameof(AvailableObservations));
            }
        }

        [JsonIgnore]
        public Observation Observation
        {
            get => _observation;
            // Any assignment, even of the same observation, drops the chosen action.
            set { _observation = value; ObservationAction = null; RaisePropertyChanged(); }
        }

        [JsonIgnore]
        public List<Observation> AvailableObservations => _observations?.Where(x => x.ObservationTypeId == _observationType?.Id).ToList();

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so a call with no argument from a
        /// setter announces that property.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
