// Stand-in for MicroMvvm's ObservableObject (the MicroMvvm library is not served here):
// a base class raising INotifyPropertyChanged, with only the members the code reader calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace MicroMvvm
{
    /// <summary>
    /// Base class for objects that notify listeners of property changes.
    /// </summary>
    [Serializable]
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [NonSerialized]
        private Dictionary<string, List<string>> _dependencies;

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the property, then for the properties depending on it.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            List<string> dependents;
            if (_dependencies != null && _dependencies.TryGetValue(propertyName, out dependents))
            {
                foreach (var dependent in dependents)
                    RaisePropertyChanged(dependent);
            }
        }

        /// <summary>
        /// Stores the value and raises the change if it differs from the field.
        /// </summary>
        /// <returns>True if the value changed.</returns>
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Stores the value and raises the change of the property the expression names if it differs.
        /// </summary>
        /// <returns>True if the value changed.</returns>
        protected bool SetField<T>(ref T field, T value, Expression<Func<T>> property)
        {
            return SetField(ref field, value, GetPropertyName(property));
        }

        /// <summary>
        /// Raises the change of <paramref name="dependent"/> whenever <paramref name="source"/> changes.
        /// </summary>
        protected void AddDependency<TSource, TDependent>(Expression<Func<TSource>> source, Expression<Func<TDependent>> dependent)
        {
            if (_dependencies == null)
                _dependencies = new Dictionary<string, List<string>>();
            var sourceName = GetPropertyName(source);
            List<string> dependents;
            if (!_dependencies.TryGetValue(sourceName, out dependents))
                _dependencies[sourceName] = dependents = new List<string>();
            var dependentName = GetPropertyName(dependent);
            if (!dependents.Contains(dependentName))
                dependents.Add(dependentName);
        }

        private static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            var body = property.Body as MemberExpression;
            if (body == null && property.Body is UnaryExpression unary)
                body = unary.Operand as MemberExpression;
            if (body == null)
                throw new ArgumentException("The expression must name a property.", nameof(property));
            return body.Member.Name;
        }
    }
}
