/*
 * Compares items of T by one key taken from each item with the selector given to the constructor,
 * so a HashSet or Distinct treats items with equal keys as duplicates.
 */
using System;
using System.Collections.Generic;

namespace Prirarel.RalriVex.Core.Helpers
{
    public class GenericPropertyComparer<T, TKey> : IEqualityComparer<T>
    {
        public GenericPropertyComparer(Func<T, TKey> expr) => this.Expr = expr;

        private Func<T, TKey> Expr { get; set; }

        /// <summary>
        /// Two null keys are equal and exactly one null key is unequal; otherwise the key's own
        /// Equals decides.
        /// </summary>
        public bool Equals(T left, T right)
        {
            var leftProp = this.Expr.Invoke(left);
            var rightProp = this.Expr.Invoke(right);

            if (leftProp == null && rightProp == null)
            {
                return true;
            }
            else if (leftProp == null ^ rightProp == null)
            {
                return false;
            }
            else if (leftProp.Equals(rightProp))
            {
                return true;
            }
            return false;
        }

        public int GetHashCode(T obj)
        {
            var prop = this.Expr.Invoke(obj);
            // A null key hashes to 0, which keeps two items with null keys consistent with Equals
            // calling them equal.
            return (prop == null) ? 0 : prop.GetHashCode();
        }
    }
}
