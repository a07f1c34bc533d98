/*
 * Tests the XML round trip of change scripts, the rejection of an unknown script step, and the
 * template checksum. The round trip builds a script with one step of each kind, writes it, parses
 * the text and writes it again. Equal text shows that Parse reads everything ToXElement emits.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Converter.Data;
using Converter.ExcelConvert;
using Xunit;

namespace MonitoringInput.Tests
{
    public class ConverterTests
    {
        [Fact]
        public void ScriptWrittenToXmlReadsBackTheSame()
        {
            // The parent has a ParentCode and a child, so both the optional attribute and nesting
            // pass through Organization.Parse.
            var parent = new Organization { Id = Guid.NewGuid(), Code = "P1", Name = "Parent", AppLevel = "Middle", ParentCode = "TOP" };
            parent.Children.Add(new Organization { Id = Guid.NewGuid(), Code = "C1", Name = "Child", AppLevel = "Down" });
            var script = new Script { TargetType = "OrganizationTree" };
            // The collection initializer adds to the list the constructor already made, so
            // OrganizationList is never replaced or null.
            script.OrganizationScriptItemList.Add(new OrganizationAdd { OrganizationList = { parent } });
            script.OrganizationScriptItemList.Add(new OrganizationEdit
                {
                    OrganizationPairList =
                        {
                            new OrganizationPair
                                {
                                    OrganizationFrom = new Organization { Id = Guid.NewGuid(), Code = "E1", Name = "Old", AppLevel = "Down" },
                                    OrganizationTo = new Organization { Id = Guid.NewGuid(), Code = "E2", Name = "New", AppLevel = "Middle" }
                                }
                        }
                });
            // This organisation has only Id and Code; ToXElement omits its null attributes instead
            // of writing them empty, so they parse back as null and the rewritten text matches.
            script.OrganizationScriptItemList.Add(new OrganizationDelete { OrganizationList = { new Organization { Id = Guid.NewGuid(), Code = "D1" } } });

            var text = script.ToXElement().ToString();
            var read = Script.Parse(XElement.Parse(text));

            // Comparing whole text also checks attribute order and the step element names taken
            // from GetType().Name.
            Assert.Equal(text, read.ToXElement().ToString());
            Assert.Equal("OrganizationTree", read.TargetType);
            // Steps are parsed from the child elements in document order, so their order must
            // survive.
            Assert.Equal(new[] { typeof(OrganizationAdd), typeof(OrganizationEdit), typeof(OrganizationDelete) },
                         read.OrganizationScriptItemList.Select(a => a.GetType()).ToArray());
            var added = ((OrganizationAdd)read.OrganizationScriptItemList[0]).OrganizationList.Single();
            Assert.Equal(parent.Id, added.Id);
            Assert.Equal("TOP", added.ParentCode);
            Assert.Equal("C1", added.Children.Single().Code);
            Assert.Equal("E2", ((OrganizationEdit)read.OrganizationScriptItemList[1]).OrganizationPairList.Single().OrganizationTo.Code);
        }

        [Fact]
        public void UnknownScriptStepThrows()
        {
            // OrganizationMove matches no case in OrganizationScriptItem.Parse, so parsing reaches
            // the throw.
            var e = XElement.Parse("<Script TargetType=\"OrganizationTree\"><OrganizationMove /></Script>");
            Assert.Throws<InvalidOperationException>(() => Script.Parse(e));
        }

        [Fact]
        public void ChecksumIsEqualForEqualFilesAndDiffersForAChangedOne()
        {
            using (var temp = new TempFolder())
            {
                string a = temp.Write("a.mrpt", "template");
                string b = temp.Write("b.mrpt", "template");
                string c = temp.Write("c.mrpt", "template changed");

                // Checksums come from the bytes only, so a different file name with equal contents
                // still gives an equal checksum.
                Assert.Equal(MTemplate.GetChecksum(a), MTemplate.GetChecksum(b));
                Assert.NotEqual(MTemplate.GetChecksum(a), MTemplate.GetChecksum(c));
            }
        }
    }
}
