using System;
using WaywardExtensions;
using Xunit;

namespace CoOpSpRpG.Tests
{
    public class DepositTests
    {
        /// <summary>
        /// A sector names its deposits in its data ("deposit_" and a DepositeType name); each name
        /// reaches its own template, not the iron fallback that unknown types get.
        /// </summary>
        [Fact]
        public void DepositNamesFromSectorDataReachTheirOwnTemplates()
        {
            DEPOSITE_BAG.Init();
            DepositeTemplate fallback = DEPOSITE_BAG.GetTemplate(DepositeType.gold_starter);
            foreach (string name in new[] { "iron_medium", "mo_iron_pirates_small", "mo_titanium_goliath_large", "mo_gold_free_small" })
            {
                DepositeType type = (DepositeType)Enum.Parse(typeof(DepositeType), name);
                DepositeTemplate template = DEPOSITE_BAG.GetTemplate(type);
                Assert.Equal(type, template.type);
                Assert.NotSame(fallback, template);
            }
            Assert.Equal(4u, DEPOSITE_BAG.GetTemplate(DepositeType.mo_iron_pirates_small).defendersFaction);
            Assert.Equal(5u, DEPOSITE_BAG.GetTemplate(DepositeType.mo_gold_free_small).defendersFaction);
        }
    }
}
