/*
 * Checks the order that LocationsComparer gives under List.Sort. Ascending and Descending sort by
 * a key, but null locations and then null keys come first in both directions, and ThenByDescending
 * decides only among locations whose first keys tie.
 */
using System.Collections.Generic;
using System.Linq;
using VpnSDK.Public.Interfaces;
using WPF_Synerex_VPN;
using Xunit;

namespace WPF_Synerex_VPN.Tests
{
    public class LocationsComparerTests
    {
        /// <summary>
        /// A minimal IRegion, so the tests can set Country and CountryCode without the SDK.
        /// </summary>
        private class Region : IRegion
        {
            public string CountryCode { get; set; }
            public string SearchName { get; set; }
            public string Country { get; set; }
        }

        private static List<string> Sorted(LocationsComparer comparer, params ILocation[] locations)
        {
            // Sorting a copy leaves the shared Locations array in its given order for the next
            // test.
            var list = locations.ToList();
            list.Sort(comparer);
            // Null locations show as "null", so the expected lists can place them.
            return list.Select(l => l == null ? "null" : l.SearchName).ToList();
        }

        private static readonly ILocation[] Locations =
        {
            new Region { SearchName = "Japan", Country = "Japan" },
            null,
            new Region { SearchName = "Canada", Country = "Canada" },
            new Region { SearchName = "No country", Country = null },
            new Region { SearchName = "Germany", Country = "Germany" },
        };

        [Fact]
        public void Ascending_SortsByKey_WithNullLocationsAndKeysFirst()
        {
            var comparer = LocationsComparer.Ascending(l => ((IRegion)l).Country);

            Assert.Equal(new[] { "null", "No country", "Canada", "Germany", "Japan" }, Sorted(comparer, Locations));
        }

        [Fact]
        public void Descending_ReversesKeys_ButNullLocationsAndKeysStayFirst()
        {
            var comparer = LocationsComparer.Descending(l => ((IRegion)l).Country);

            Assert.Equal(new[] { "null", "No country", "Japan", "Germany", "Canada" }, Sorted(comparer, Locations));
        }

        [Fact]
        public void SecondKey_BreaksATieOfTheFirst()
        {
            var comparer = LocationsComparer.Ascending(l => l.CountryCode).ThenByDescending(l => l.SearchName);

            // CA sorts before US by code; the two US entries tie, so SearchName descending puts
            // "US East" before "New York".
            Assert.Equal(new[] { "Toronto", "US East", "New York" }, Sorted(comparer,
                new Region { SearchName = "New York", CountryCode = "US" },
                new Region { SearchName = "Toronto", CountryCode = "CA" },
                new Region { SearchName = "US East", CountryCode = "US" }));
        }
    }
}
