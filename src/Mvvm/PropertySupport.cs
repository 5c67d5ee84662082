using System;
using System.Linq.Expressions;

namespace SetupLib.Mvvm
{
    public static class PropertySupport
    {
        /// <summary>
        /// The name of the property that the lambda reads, as in () => PropTitle.
        /// </summary>
        public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (!(propertyExpression?.Body is MemberExpression memberExpression))
            {
                throw new ArgumentException("The expression must read a property.", "propertyExpression");
            }
            return memberExpression.Member.Name;
        }
    }
}
