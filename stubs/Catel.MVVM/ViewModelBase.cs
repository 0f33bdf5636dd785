// Stand-in for Catel.MVVM 4 (not served), without WPF: ViewModelBase.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Catel.Data;

namespace Catel.MVVM
{
    public abstract class ViewModelBase : ModelBase, IViewModel, IRelationalViewModel
    {
        private sealed class Mapping
        {
            public string ViewModelProperty, Model, ModelProperty;
            public ViewModelToModelMode Mode;
        }

        private readonly List<Mapping> _mappings = new List<Mapping>();
        private readonly HashSet<string> _models = new HashSet<string>();
        private readonly Dictionary<string, INotifyPropertyChanged> _subscribedModels = new Dictionary<string, INotifyPropertyChanged>();
        private readonly List<IViewModel> _childViewModels = new List<IViewModel>();
        private bool _loadingFromModel;

        protected ViewModelBase()
            : this(true, false, false)
        {
        }

        /// <summary>
        /// supportIEditableObject and ignoreMultipleModelsWarning are ignored in this stub. With
        /// Catel, models that implement IEditableObject get BeginEdit when loaded and CancelEdit
        /// when the view model is canceled. Here CancelViewModelAsync never calls CancelEdit, so
        /// edits already written to a model through TwoWay or OneWayToSource mappings stay in the
        /// model.
        /// </summary>
        protected ViewModelBase(bool supportIEditableObject, bool ignoreMultipleModelsWarning, bool skipViewModelAttributesInitialization)
        {
            if (skipViewModelAttributesInitialization) return;
            foreach (var property in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (property.IsDefined(typeof(ModelAttribute), true)) _models.Add(property.Name);
                var attribute = property.GetCustomAttribute<ViewModelToModelAttribute>(true);
                if (attribute != null)
                    _mappings.Add(new Mapping
                    {
                        ViewModelProperty = property.Name, Model = attribute.Model, Mode = attribute.Mode,
                        ModelProperty = string.IsNullOrEmpty(attribute.Property) ? property.Name : attribute.Property
                    });
            }
        }

        public virtual string Title { get; protected set; }

        /// <summary>Commands re-evaluate CanExecute after each property change.</summary>
        protected bool InvalidateCommandsOnPropertyChanged { get; set; }

        void IRelationalViewModel.RegisterChildViewModel(IViewModel childViewModel) => _childViewModels.Add(childViewModel);

        public event AsyncEventHandler<ViewModelClosedEventArgs> ClosedAsync;

        /// <summary>Writes the Explicit-mode view-model properties to their models.</summary>
        protected void UpdateExplicitViewModelToModelMappings()
        {
            var explicitMappings = _mappings.Where(m => m.Mode == ViewModelToModelMode.Explicit).ToList();
            var values = explicitMappings.Select(m => GetValue<object>(m.ViewModelProperty)).ToList();
            for (var i = 0; i < explicitMappings.Count; i++) WriteToModel(explicitMappings[i], values[i]);
        }

        public async Task<bool> SaveViewModelAsync()
        {
            Validate(true);
            if (GetValidationContext().HasErrors || !await SaveAsync()) return false;
            return true;
        }

        public async Task<bool> CancelViewModelAsync()
        {
            if (!await CancelAsync()) return false;
            return true;
        }

        public async Task CloseViewModelAsync(bool? result)
        {
            await OnClosingAsync();
            foreach (var child in _childViewModels.ToList()) await child.CloseViewModelAsync(result);
            _childViewModels.Clear();
            var handlers = ClosedAsync?.GetInvocationList() ?? new Delegate[0];
            foreach (AsyncEventHandler<ViewModelClosedEventArgs> handler in handlers)
                await handler(this, new ViewModelClosedEventArgs(this, result));
        }

        protected virtual Task<bool> SaveAsync() => Task.FromResult(true);

        protected virtual Task<bool> CancelAsync() => Task.FromResult(true);

        protected virtual Task OnClosingAsync() => Task.FromResult(0);

        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (InvalidateCommandsOnPropertyChanged)
                foreach (var property in GetType().GetProperties().Where(p => typeof(ICatelCommand).IsAssignableFrom(p.PropertyType)))
                    (property.GetValue(this) as ICatelCommand)?.RaiseCanExecuteChanged();
            if (_models.Contains(e.PropertyName))
            {
                OnModelChanged(e.PropertyName);
                return;
            }

            if (_loadingFromModel) return;
            foreach (var mapping in _mappings.Where(m => m.ViewModelProperty == e.PropertyName
                         && (m.Mode == ViewModelToModelMode.TwoWay || m.Mode == ViewModelToModelMode.OneWayToSource)))
                WriteToModel(mapping, GetValue<object>(mapping.ViewModelProperty));
        }

        private void OnModelChanged(string modelName)
        {
            if (_subscribedModels.TryGetValue(modelName, out var oldModel)) oldModel.PropertyChanged -= OnModelPropertyChanged;
            _subscribedModels.Remove(modelName);
            var model = GetValue<object>(modelName);
            if (model is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged += OnModelPropertyChanged;
                _subscribedModels[modelName] = notifying;
            }

            LoadFromModel(modelName, null);
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (var modelName in _subscribedModels.Where(p => ReferenceEquals(p.Value, sender)).Select(p => p.Key).ToList())
                LoadFromModel(modelName, e.PropertyName);
        }

        private void LoadFromModel(string modelName, string modelProperty)
        {
            var model = GetValue<object>(modelName);
            if (model == null) return;
            _loadingFromModel = true;
            try
            {
                foreach (var mapping in _mappings.Where(m => m.Model == modelName && m.Mode != ViewModelToModelMode.OneWayToSource
                             && (modelProperty == null || m.ModelProperty == modelProperty)))
                {
                    var property = model.GetType().GetProperty(mapping.ModelProperty);
                    if (property != null) SetValue(mapping.ViewModelProperty, property.GetValue(model));
                }
            }
            finally
            {
                _loadingFromModel = false;
            }
        }

        private void WriteToModel(Mapping mapping, object value)
        {
            var model = GetValue<object>(mapping.Model);
            var property = model?.GetType().GetProperty(mapping.ModelProperty);
            if (property != null && property.CanWrite) property.SetValue(model, value);
        }
    }
}
