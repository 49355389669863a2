/*
 * Aggregates a set of child models into one. Fetching activates each child, the parent's Progress
 * and MaxProgress are sums over the children, and its CurrentModelState is derived from theirs.
 * Child property changes reach the parent through OnPropertyChangedInChildModel. During
 * deactivation the parent reads Invalid while a store deactivates each child.
 */
namespace BelnoNix.ViewModel {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml.Serialization;
    using AbCommons.Models;
    using LordaNia.ViewModels;

    public class AbstractMainModel : AbstractModel {
        private bool _isDeactivating;

        protected readonly List<AbstractModel> Models;

        public AbstractMainModel() {
            Models = new List<AbstractModel>();
        }

        protected override bool FetchModel() {
            MinProgress = 0.0;
            // With two children that both span the default 0 to 100, MaxProgress becomes 200,
            // which matches the sum of the child Progress values once both finish.
            MaxProgress = Models.Sum(model => model.MaxProgress - model.MinProgress);

            // Handlers are attached before Activate so a child's first Fetching change is seen;
            // each fetch replaces them, so a child has one.
            foreach(var model in Models) {
                model.PropertyChanged -= OnPropertyChangedInChildModel;
                model.PropertyChanged += OnPropertyChangedInChildModel;
                model.Activate();
            }

            return true;
        }

        protected virtual void OnPropertyChangedInChildModel(object sender, PropertyChangedEventArgs propertyChangedEventArgs) {
            if(propertyChangedEventArgs.PropertyName == "Progress") {
                // Progress is rebuilt as a full sum rather than adjusted by a delta, so it stays
                // correct whichever child reports the change.
                Progress = Models.Sum(model => model.Progress);
            }
            else if(propertyChangedEventArgs.PropertyName == "CurrentModelState") {
                OnPropertyChanged("CurrentModelState");
            }
        }

        [XmlIgnore]
        public ModelState CurrentModelState {
            get {
                // Invalid outranks Fetching, which outranks Storing, and Valid needs every child
                // to be Valid. With no children the All check is true, so an empty parent reads
                // Valid unless it is deactivating.
                if(_isDeactivating) {
                    return ModelState.Invalid;
                }

                if(Models.Any(model => model.CurrentModelState == ModelState.Invalid)) {
                    return ModelState.Invalid;
                }

                if(Models.Any(model => model.CurrentModelState == ModelState.Fetching)) {
                    return ModelState.Fetching;
                }

                if(Models.Any(model => model.CurrentModelState == ModelState.Storing)) {
                    return ModelState.Storing;
                }

                if(Models.All(model => model.CurrentModelState == ModelState.Valid)) {
                    return ModelState.Valid;
                }

                return ModelState.Invalid;
            }
        }

        public void Deactivate() {
            if(!IsActive) {
                return;
            }

            IsActive     = false;
            // This is set before the store so that CurrentModelState reads Invalid for the store's
            // whole duration. StoreModel clears it.
            _isDeactivating = true;

            // The store runs directly on the calling thread and is not chained behind the base
            // class's queued work.
            RunStoreModel();
        }

        protected override bool StoreModel() {
            foreach(var model in Models) {
                // Each child queues its own store, so those stores may still be running when this
                // method returns.
                model.Deactivate();
            }

            _isDeactivating = false;

            return true;
        }
    }
}
