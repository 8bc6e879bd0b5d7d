using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace DorreTor.Data
{
    /// <summary>
    /// Property setters of the view models: the property is named by a lambda (p => p.Busy), so a
    /// rename cannot leave a stale string behind.
    /// </summary>
    public static class PropertyChangedBaseEx
    {
        /// <summary>
        /// Stores value and raises PropertyChanged when it differs from the field; true when it did.
        /// </summary>
        public static bool Set<T, V>(this T o, ref V field, V value, Expression<Func<T, V>> p) where T : NotifyBaseClass
        {
            if (EqualityComparer<V>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            o.Notify(p);
            return true;
        }

        public static void Notify<T, V>(this T o, Expression<Func<T, V>> p) where T : NotifyBaseClass
        {
            o.Notify(GetName(p));
        }

        private static string GetName<T, V>(Expression<Func<T, V>> p)
        {
            Expression body = p.Body;
            // A value-type property boxed to object arrives wrapped in a Convert.
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }
            return ((MemberExpression)body).Member.Name;
        }
    }
}
