/*
 * Forwards property-change notifications from a wrapped model to this view model under the same
 * property names, so that bindings refresh when the model changes. Names on an ignore list are
 * filtered out. HandleSetModel moves the weak handler from the previous model to the new one. It
 * uses a private field to remember the previous model because Model already refers to the new one
 * when the method runs. Subclasses extend the ignore list and may override the handler to raise
 * extra notifications.
 */
namespace PrisaDex.Zenneria.ViewModels
{
	using System.Collections.Generic;
	using System.ComponentModel;

	using MLInfrastructure;
	using MLInfrastructure.Models;
	using MLInfrastructure.ViewModels;

	public class LiveSettingsViewModelBase<T> : ModelBaseViewModel<T> where T : ModelBase
    {
        /// <summary>
        /// Property names whose model notifications are not re-raised; the list starts with three
        /// names and grows through AddPropertiesToIgnoreChanges.
        /// </summary>
        private readonly List<string> propertiesToIgnore;
        /// <summary>
        /// The model that currently holds the handler, kept so it can be detached after Model has
        /// been replaced.
        /// </summary>
        private T model;

        public LiveSettingsViewModelBase()
        {
            propertiesToIgnore = new List<string> { nameof(HasErrors), nameof(DisplayErrors), nameof(Model) };
        }

        public void AddPropertiesToIgnoreChanges(params string[] propertyNames)
        {
            // Duplicates are allowed and harmless, because the list is only searched with
            // Contains.
            propertiesToIgnore.AddRange(propertyNames);
        }

        protected override void HandleSetModel()
        {
            void RemoveEventMappingsFromPreviousModel()
            {
                if (model == null)
                {
                    return;
                }

                model.RemoveWeakPropertyChangedHandler(Model_PropertyChanged);
            }

            void AddEventMappingsToNewModel()
            {
                if (Model == null)
                {
                    return;
                }

                Model.AddWeakPropertyChangedHandler(Model_PropertyChanged);
                // The field is updated only when the new Model is non-null; setting Model to null
                // detaches the handler but leaves the field unchanged.
                model = Model;
            }

            RemoveEventMappingsFromPreviousModel();
            AddEventMappingsToNewModel();
        }

        protected virtual void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (propertiesToIgnore.Contains(e.PropertyName))
            {
                return;
            }

            RaisePropertyChanged(e.PropertyName);
        }
    }
}
