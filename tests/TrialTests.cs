/*
 * xUnit tests for Reg.CheckTrial, which keeps its trial state as values under one key in the
 * current user's registry. xUnit builds a new instance for each test, so the constructor deletes
 * that key first and every case starts as a first run. SetValue then overwrites the stored values
 * to simulate elapsed days, a clock turned back or unreadable data.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace VMon
{
    //All cases share the current user's registry, so they stay in this one class
    public class TrialTests
    {
        private const string sKEY = "Software\\LORLEDOR";

        private readonly Reg oReg = new Reg();

        public TrialTests()
        {
            // Passing false makes a missing key no error, so a clean machine also works.
            Registry.CurrentUser.DeleteSubKeyTree(sKEY, false);
        }

        private static void SetValue(string sName, object oValue)
        {
            // The key has to exist already, which is why each caller runs CheckTrial once before
            // calling this.
            using (RegistryKey rkH = Registry.CurrentUser.OpenSubKey(sKEY, true))
                rkH.SetValue(sName, oValue);
        }

        [Fact]
        public void FirstCheckStartsTrialOfThirtyDays()
        {
            Assert.Equal(30, oReg.CheckTrial(""));

            using (RegistryKey rkH = Registry.CurrentUser.OpenSubKey(sKEY))
                Assert.NotNull(rkH.GetValue("vid"));
        }

        [Theory]
        [InlineData(10, 20)]
        [InlineData(31, 0)]
        public void DaysLeftCountFromStoredStart(int iDaysAgo, int iDaysLeft)
        {
            oReg.CheckTrial("");
            // The start is stored as a file time in text form. For example, 10 days ago gives 30 -
            // 10 = 20 days left, and 31 days ago gives 0 rather than -1.
            SetValue("vid", "" + DateTime.Now.AddDays(-iDaysAgo).ToFileTime());

            Assert.Equal(iDaysLeft, oReg.CheckTrial(""));
        }

        [Fact]
        public void ClockTurnedBackEndsTrial()
        {
            oReg.CheckTrial("");
            // A vad value one day ahead of now stands for a clock turned back, and the second call
            // checks that the trial stays ended.
            SetValue("vad", "" + DateTime.Now.AddDays(1).ToFileTime());

            Assert.Equal(0, oReg.CheckTrial(""));
            Assert.Equal(0, oReg.CheckTrial(""));
        }

        [Fact]
        public void UnreadableStartEndsTrial()
        {
            oReg.CheckTrial("");
            SetValue("vid", "not a date");

            Assert.Equal(0, oReg.CheckTrial(""));
        }
    }
}
