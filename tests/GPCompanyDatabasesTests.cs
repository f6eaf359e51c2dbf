/*
 * Checks the company list in memory, with no database involved: lookup by name, and how the
 * indexer, Add and Clear treat bounds and null.
 */
using System;
using OBDAVIO.SQL.GP;
using Xunit;

namespace OBDAVIO.Tests
{
    public class GPCompanyDatabasesTests
    {
        [Fact]
        public void GetInterIDFromNameFindsTheFirstCompanyOfThatName()
        {
            GPCompanyDatabases Companies = new GPCompanyDatabases();
            Companies.Add(new GPCompanyDB("TWO", 2, "Fabrikam, Inc."));
            Companies.Add(new GPCompanyDB("THREE", 3, "Contoso Ltd."));
            Companies.Add(new GPCompanyDB("FOUR", 4, "Contoso Ltd."));

            // Two companies share this name, so the expected THREE rather than FOUR shows that the
            // first match in insertion order wins.
            Assert.Equal("THREE", Companies.GetInterIDFromName("Contoso Ltd."));
            // A name that differs only in case finds nothing.
            Assert.Null(Companies.GetInterIDFromName("contoso ltd."));
        }

        [Fact]
        public void IndexerAndAddRefuseWhatIsOutOfRange()
        {
            GPCompanyDatabases Companies = new GPCompanyDatabases();
            Companies.Add(new GPCompanyDB("TWO", 2, "Fabrikam, Inc."));

            Assert.Equal("TWO", Companies[0].InterCompanyID);
            Assert.Throws<ArgumentOutOfRangeException>(() => Companies[1]);
            Assert.Throws<ArgumentOutOfRangeException>(() => Companies[-1]);
            Assert.Throws<ArgumentNullException>(() => Companies.Add(null));

            Companies.Clear();
            Assert.Equal(0, Companies.Count);
            // After Clear, index 0 is out of range again, so the bound follows Count.
            Assert.Throws<ArgumentOutOfRangeException>(() => Companies[0]);
        }
    }
}
