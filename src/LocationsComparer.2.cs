using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using System.Reactive.Linq;
using VpnSDK.Public.Interfaces;
using System.Reactive;

namespace WPF_Synerex_VPN
{
    /// <summary>
    /// This is both the list of sort keys and the comparer. Keys are tried in insertion order, and
    /// the first non-zero result decides.
    /// </summary>
    public class LocationsComparer : List<SortExpression<ILocation>>, IComparer<ILocation>
    {
        public static LocationsComparer Ascending(Func<ILocation, IComparable> expression)
        {
            var lc = new LocationsComparer
            {
                new SortExpression<ILocation>(expression, SortDirection.Ascending)
            };
            return lc;
        }

        public static LocationsComparer Descending(Func<ILocation, IComparable> expression)
        {
            var lc = new LocationsComparer
            {
                new SortExpression<ILocation>(expression, SortDirection.Descending)
            };
            return lc;
        }

        public int Compare(ILocation x, ILocation y)
        {
            foreach (var sortInfo in this)
            {
                // Null items and null keys always sort first, even for Descending, because only
                // the CompareTo result is negated.
                if (x is null && y is null) continue;
                if (x is null) return -1;
                if (y is null) return 1;

                var xx = sortInfo.Expression(x);
                var yy = sortInfo.Expression(y);

                if (xx is null && yy is null) continue;
                if (xx is null) return -1;
                if (yy is null) return 1;

                var result = xx.CompareTo(yy);

                if (result != 0)
                    return sortInfo.Direction == SortDirection.Ascending
                        ? result
                        : -result;
            }

            // Returns 0 when every key is equal or when no keys were added.
            return 0;
        }

        /// <summary>
        ///     Adds a further ascending sort expression
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns></returns>
        public LocationsComparer ThenByAscending(Func<ILocation, IComparable> expression)
        {
            Add(new SortExpression<ILocation>(expression, SortDirection.Ascending));
            // This adds to and returns the same instance so calls can chain. Anyone holding this
            // comparer sees the new key.
            return this;
        }

        /// <summary>
        ///     Adds a further descending sort expression
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns></returns>
        public LocationsComparer ThenByDescending(Func<ILocation, IComparable> expression)
        {
            Add(new SortExpression<ILocation>(expression, SortDirection.Descending));
            return this;
        }
    }
}
