using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace mmCore.Common
{
    /// <summary>
    /// Base of the bound classes; RaisePropertyChanged(() => Prop) raises PropertyChanged with the
    /// name of Prop.
    /// </summary>
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(((MemberExpression)property.Body).Member.Name));
        }
    }
}
