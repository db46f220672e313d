using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Quasavel.SiLA.Common.ServiceContracts;

namespace Quasavel.SiLA.Common.Utils
{
    /// <summary>
    /// Reflection helpers that read contract members by name from objects of any type.
    /// </summary>
    public static class Utilities
    {
        /// <summary> Gets a member value from the raw data object, by using its deepest correct static type as known by lambda args. </summary>
        /// <typeparam name="T"> Generic type parameter. </typeparam>
        /// <param name="rawData">     			The object to read the member from. </param>
        /// <param name="memberLambda">			A lambda of the form '() => x.Member' that names the member. </param>
        /// <returns> The member value. </returns>
        public static object GetMemberValue<T>(this object rawData, Expression<Func<T>> memberLambda)
        {
            // Fields are tried before properties, so a generated type may expose a member either
            // way.
            string memberName = GetMemberName(memberLambda);
            FieldInfo memberField = rawData.GetType().GetField(memberName);
            if(memberField != null) return memberField.GetValue(rawData);
            else return rawData.GetType().GetProperty(memberName).GetValue(rawData, null);
        }

        private static string GetMemberName<T>(Expression<Func<T>> memberLambda)
        {
            // Only a direct member access qualifies; a lambda with a conversion, such as a boxed
            // int member, has a UnaryExpression body and is rejected.
            var body = memberLambda.Body as MemberExpression;
            if (body == null)
            {
                throw new ArgumentException("You must pass a lambda of the form: '() => Class.Member' or '() => object.Member'");
            }

            return body.Member.Name;
        }

        public static string GetMethodName(Func<object, SiLAReturnValue> method)
        {
            return method.Method.Name;
        }

        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, System.Func<TSource, TKey> keySelector)
        {
            // Keeps the first element for each key and stays lazy; a null key throws only when
            // that element is reached.
            var seenKeys = new HashSet<TKey>();
            foreach (var element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }
}
