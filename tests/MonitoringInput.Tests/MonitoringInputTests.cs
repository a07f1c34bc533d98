/*
 * Checks, without WPF, how MonitoringInput's settings and storage types behave. Schedules and
 * start-up actions are written with ToXElement, turned to text, parsed back and compared. Org
 * member storage items are merged and reloaded. Each test builds its own objects, so no state is
 * shared.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Converter.Data;
using MonitoringInput.Classes;
using MonitoringInput.Dictionary;
using MonitoringInput.Distribute;
using MonitoringInput.ExternalData;
using Xunit;

namespace MonitoringInput.Tests
{
    /// <summary>
    /// The parts of MonitoringInput that load without WPF.
    /// </summary>
    public class MonitoringInputTests
    {
        /// <summary>
        /// Builds an enabled schedule, writes it to XML text and parses that text back, so the
        /// asserts see only what survives serialization.
        /// </summary>
        private static Schedule roundTrip(ScheduleEnum runAt, int day)
        {
            var schedule = new Schedule { IsOn = true, ScheduleItem = new ScheduleItem { RunAt = runAt, Day = day } };
            return Schedule.Parse(XElement.Parse(schedule.ToXElement().ToString()));
        }

        [Fact]
        public void BackupScheduleReadsBackWithDayKeptOnlyForInterval()
        {
            var interval = roundTrip(ScheduleEnum.Interval, 3);
            Assert.True(interval.IsOn);
            Assert.Equal(ScheduleEnum.Interval, interval.ScheduleItem.RunAt);
            Assert.Equal(3, interval.ScheduleItem.Day);

            // The same day of 3 reads back as 0 here, because only an Interval schedule keeps its
            // day.
            var everyDay = roundTrip(ScheduleEnum.EveryDay, 3);
            Assert.Equal(ScheduleEnum.EveryDay, everyDay.ScheduleItem.RunAt);
            Assert.Equal(0, everyDay.ScheduleItem.Day);
        }

        [Fact]
        public void StartUpActionIsNormalWithoutActionAndUnknownNamesThrow()
        {
            // With no Action attribute, Parse gives Normal. A name outside StartAppActionEnum
            // makes Parse throw rather than fall back to Normal.
            Assert.Equal(StartAppActionEnum.Normal, OnAppStart.Parse(XElement.Parse("<OnAppStart />")).Action);
            var setup = new OnAppStart { Action = StartAppActionEnum.Setup };
            Assert.Equal(StartAppActionEnum.Setup, OnAppStart.Parse(setup.ToXElement()).Action);
            Assert.Throws<ArgumentException>(() => OnAppStart.Parse(XElement.Parse("<OnAppStart Action=\"Restart\" />")));
        }

        [Fact]
        public void StorageItemMergeAddsOnlyNewMembersAndStampsThem()
        {
            var stored = new OrgMember { Id = Guid.NewGuid(), StartedAt = new DateTime(2020, 1, 1) };
            var item = new OrgMembersStorageItem(Guid.NewGuid(), "C1", new[] { stored });
            var added = new OrgMember { Id = Guid.NewGuid() };
            var before = DateTime.Now;

            // The first entry repeats the stored Id and the clone repeats the added Id, yet the
            // asserts expect one member per Id, with stored members first and new ones after.
            item.Merge(new[] { new OrgMember { Id = stored.Id }, added, added.Clone() });

            Assert.Equal(new[] { stored.Id, added.Id }, item.OrgMembers.Select(a => a.Id).ToArray());
            // The stored member keeps its StartedAt, so a repeated Id does not overwrite the
            // stored entry.
            Assert.Equal(new DateTime(2020, 1, 1), item.OrgMembers[0].StartedAt);
            // The new member is stamped with a time between the reading taken before Merge and
            // now.
            Assert.InRange(item.OrgMembers[1].StartedAt.Value, before, DateTime.Now);
        }

        [Fact]
        public void StorageItemSavedWithoutMembersLoadsBackAsTheStorageDoes()
        {
            // OrgMembersStorage loads each parsed item through Clone.
            var saved = new OrgMembersStorageItem(Guid.NewGuid(), "C1", null).ToXElement();
            var loaded = OrgMembersStorageItem.Parse(XElement.Parse(saved.ToString())).Clone();

            // A save with no members must still load with a list that Merge can append to, giving
            // one member here.
            loaded.Merge(new[] { new OrgMember { Id = Guid.NewGuid() } });
            Assert.Single(loaded.OrgMembers);
        }

        [Fact]
        public void SubtreeEditorCodeJoinsPrefixAndCode()
        {
            Assert.Equal("A;7", MemberHelper.GetSubtreeEditorCode("A", "7"));
            // With a null prefix the code comes back alone, with no semicolon.
            Assert.Equal("7", MemberHelper.GetSubtreeEditorCode(null, "7"));
        }
    }
}
