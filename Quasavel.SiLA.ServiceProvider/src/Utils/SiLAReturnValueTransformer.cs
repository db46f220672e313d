namespace Quasavel.SiLA.ServiceProvider.Utils
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Quasavel.SiLA.Common;
    using Quasavel.SiLA.Common.Utils;

    /// <summary>
    /// Used for transforming object to SiLA return value.
    /// </summary>
    internal sealed class SiLAReturnValueTransformer : ISiLAReturnValueTransformer
    {
        /// <summary>
        /// The target type
        /// </summary>
        private Type targetType;

        /// <summary>
        /// Initializes a new instance of the <see cref="SiLAReturnValueTransformer"/> class.
        /// </summary>
        /// <param name="targetType">Type of the target.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="targetType"/> is <c>null</c></exception>
        /// <exception cref="ArgumentException">If <paramref name="targetType"/> is wrong</exception>
        public SiLAReturnValueTransformer(Type targetType)
        {
            if (targetType == null)
            {
                throw new ArgumentNullException("targetType");
            }
            else if (targetType.Name != typeof(SiLAReturnValue).Name)
            {
                throw new ArgumentException("Wrong type", "targetType");
            }

            this.targetType = targetType;
        }

        /// <summary>
        /// Transforms the specified return value.
        /// </summary>
        /// <param name="returnValue">The return value.</param>
        /// <returns>Return value of transformation</returns>
        public object Transform(SiLAReturnValue returnValue)
        {
            // The method name is taken from a delegate, not a string literal, so renaming
            // CreateFrom keeps this lookup in step.
            string methodName = Utilities.GetMethodName(new Func<object, SiLAReturnValue>(SiLAReturnValue.CreateFrom));

            // Invoke with a null target works only because the method looked up is static; the
            // target type must have a public static method of that name taking one argument.
            return this.targetType.GetMethod(methodName).Invoke(null, new object[] { returnValue });
        }
    }
}
