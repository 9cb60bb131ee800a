/*
 * Adds a typed RaisePropertyChanged that takes a lambda such as () => IsBusy and raises
 * OnPropertyChanged with the name of the member it reads.
 */
using System;
using System.Linq.Expressions;
using Xamarin.Forms;

namespace GarroVia.Core.ViewModels.Base
{
    public abstract class ExtendedBindableObject : BindableObject
    {
        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var name = GetMemberInfo(property).Member.Name;
            OnPropertyChanged(name);
        }

        private MemberExpression GetMemberInfo(Expression expression)
        {
            var lambda = (LambdaExpression)expression;
            // A body wrapped in a conversion is unwrapped to reach the member inside it.
            if (lambda.Body is UnaryExpression unary)
                return (MemberExpression)unary.Operand;
            return (MemberExpression)lambda.Body;
        }
    }
}
