/*
 * Compares VPN locations by an ordered list of key selectors, each ascending or descending, so
 * that sorted location lists can be ordered by several criteria. Ascending or Descending creates a
 * comparer with one key, and ThenByAscending or ThenByDescending append further keys to that same
 * instance. Compare walks the keys in order and lets the first key that tells the two locations
 * apart decide. Null locations and null key values sort before non-null ones.
 */
using DynamicData.Binding;
using System;
using System.Collections.Generic;
using VpnSDK.Public.Interfaces;

namespace WPF_Synerex_VPN
{
    /// <summary>
    /// The class is both the list of sort keys and the comparer, so the collection initializers in
    /// the factories add the first key directly.
    /// </summary>
    public class LocationsComparer : List<SortExpression<ILocation>>, IComparer<ILocation>
    {
        public static LocationsComparer Ascending(Func<ILocation, IComparable> expression)
        {
            return new LocationsComparer
            {
                new SortExpression<ILocation>(expression, SortDirection.Ascending)
            };
        }

        public static LocationsComparer Descending(Func<ILocation, IComparable> expression)
        {
            return new LocationsComparer
            {
                new SortExpression<ILocation>(expression, SortDirection.Descending)
            };
        }

        /// <summary>
        /// Keys are tried in insertion order and the first non-zero result wins. For example, with
        /// Ascending(country) and then ThenByDescending(name), "France" before "Germany" decides at
        /// once; for two "France" entries the name comparison decides, with its sign flipped.
        /// </summary>
        public int Compare(ILocation x, ILocation y)
        {
            foreach (var expression in this)
            {
                // The null checks sit inside the loop, so with no keys at all Compare returns 0
                // even when one argument is null.
                if (x == null && y == null)
                {
                    continue;
                }

                if (x == null)
                {
                    return -1;
                }

                if (y == null)
                {
                    return 1;
                }

                var xValue = expression.Expression(x);
                var yValue = expression.Expression(y);

                // Two null keys count as equal and the next key is tried; one null key sorts that
                // location first, whatever the direction.
                if (xValue == null && yValue == null)
                {
                    continue;
                }

                if (xValue == null)
                {
                    return -1;
                }

                if (yValue == null)
                {
                    return 1;
                }

                var comparisonResult = xValue.CompareTo(yValue);
                if (comparisonResult == 0)
                {
                    continue;
                }

                // Descending only negates the CompareTo result; the null ordering above is not
                // affected by direction.
                return expression.Direction == SortDirection.Ascending ? comparisonResult : -comparisonResult;
            }

            return 0;
        }

        /// <summary>
        /// Mutates and returns this same comparer rather than a copy, so chained calls build up one
        /// key list.
        /// </summary>
        public LocationsComparer ThenByAscending(Func<ILocation, IComparable> expression)
        {
            this.Add(new SortExpression<ILocation>(expression, SortDirection.Ascending));
            return this;
        }

        public LocationsComparer ThenByDescending(Func<ILocation, IComparable> expression)
        {
            this.Add(new SortExpression<ILocation>(expression, SortDirection.Descending));
            return this;
        }
    }
}
