/*
 * Builds one compiled expression for each TIn/TOut pair that creates a new TOut and assigns every
 * public property with the same name and exactly the same type from the input. After the first use
 * of a pair, Trans only calls the cached delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Common
{
    /// <summary>
    /// 对象转换
    /// </summary>
    public static class ClassHelper
    {
        /// <summary>
        /// 按同名同类型的可读写属性把 TIn 复制为新的 TOut(表达式树编译，按类型缓存)
        /// </summary>
        public static class TransExpV2<TIn, TOut> where TOut : new()
        {
            /// <summary>
            /// This runs on first use of the generic class, and each type pair has its own static
            /// field, so the reflection work happens once per pair.
            /// </summary>
            private static readonly Func<TIn, TOut> _func = Build();

            private static Func<TIn, TOut> Build()
            {
                var parameter = Expression.Parameter(typeof(TIn), "p");
                var bindings = new List<MemberBinding>();
                foreach (var outProp in typeof(TOut).GetProperties().Where(x => x.CanWrite && x.GetSetMethod() != null))
                {
                    var inProp = typeof(TIn).GetProperty(outProp.Name);
                    // Types must match exactly, so int to long or int to int? is skipped rather
                    // than converted.
                    if (inProp == null || !inProp.CanRead || inProp.GetIndexParameters().Length > 0 || inProp.PropertyType != outProp.PropertyType)
                    {
                        continue;
                    }
                    bindings.Add(Expression.Bind(outProp, Expression.Property(parameter, inProp)));
                }
                var init = Expression.MemberInit(Expression.New(typeof(TOut)), bindings);
                return Expression.Lambda<Func<TIn, TOut>>(init, parameter).Compile();
            }

            /// <summary>
            /// 转换；null 返回 null/默认值
            /// </summary>
            public static TOut Trans(TIn tIn)
            {
                // Reference-type property values are assigned directly, so the copy shares lists
                // and nested objects with the source.
                return tIn == null ? default(TOut) : _func(tIn);
            }
        }
    }
}
