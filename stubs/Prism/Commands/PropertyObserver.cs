// Stands in for Prism (Prism.Core): the property observer behind DelegateCommand.ObservesProperty, written from this
// code's callers: follows a member chain such as () => this.IsTestRunning.Value through INotifyPropertyChanged owners
// and calls back when any link changes (a changed link is followed anew).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Prism.Commands
{
    internal class PropertyObserver
    {
        private readonly MemberInfo member;
        private readonly PropertyObserver next;
        private readonly Action onChanged;
        private INotifyPropertyChanged owner;

        private PropertyObserver(MemberInfo member, PropertyObserver next, Action onChanged)
        {
            this.member = member;
            this.next = next;
            this.onChanged = onChanged;
        }

        public static void Observes(Expression body, Action onChanged)
        {
            var members = new Stack<MemberInfo>();
            var expression = body is UnaryExpression unary ? unary.Operand : body;
            while (expression is MemberExpression memberExpression)
            {
                members.Push(memberExpression.Member);
                expression = memberExpression.Expression;
            }

            // Unlike Prism, which throws NotSupportedException unless the chain starts at a
            // constant, a chain rooted in a static member (a null root) passes here.
            if (expression != null && !(expression is ConstantExpression))
            {
                throw new NotSupportedException("ObservesProperty needs a member chain such as () => this.Property.Value");
            }

            PropertyObserver first = null;
            var chain = members.ToArray();
            for (var i = chain.Length - 1; i >= 0; i--)
            {
                first = new PropertyObserver(chain[i], first, onChanged);
            }

            first?.Follow((expression as ConstantExpression)?.Value);
        }

        private void Follow(object ownerValue)
        {
            if (this.owner != null)
            {
                this.owner.PropertyChanged -= this.OwnerPropertyChanged;
            }

            // An owner without INotifyPropertyChanged is left unwatched here without error, while
            // Prism throws InvalidOperationException for such an owner (at the root, even for
            // null).
            this.owner = ownerValue as INotifyPropertyChanged;
            if (this.owner != null)
            {
                this.owner.PropertyChanged += this.OwnerPropertyChanged;
            }

            this.next?.Follow(this.GetValue(ownerValue));
        }

        private object GetValue(object ownerValue)
        {
            if (ownerValue == null)
            {
                return null;
            }

            return this.member is PropertyInfo property ? property.GetValue(ownerValue) : ((FieldInfo)this.member).GetValue(ownerValue);
        }

        private void OwnerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == this.member.Name)
            {
                this.next?.Follow(this.GetValue(sender));
                this.onChanged();
            }
        }
    }
}
