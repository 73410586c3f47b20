using System;
using System.IO;
using IxmeZo.Utility.SANConfig.MxClientConfigExample;
using Xunit;

namespace IxmeZo.Utility.SANConfig.MxClientInterface.Tests
{
    public class WriteFilterMgrTests : RegistryTest
    {
        [Fact]
        public void EnableAndDisableSetTheNextSessionState()
        {
            WriteFilterMgr filter = new WriteFilterMgr();
            bool enabled = true;

            Assert.True(filter.GetState(ref enabled));
            Assert.False(enabled);

            Assert.True(filter.Enable());
            Assert.True(filter.GetState(ref enabled));
            Assert.True(enabled);

            Assert.True(filter.Disable());
            Assert.True(filter.GetState(ref enabled));
            Assert.False(enabled);
        }

        [Fact]
        public void EnableLeavesAFilterAlreadyEnabledForTheNextSession()
        {
            SetValue(m_FBWFKey, "NextSession", 1);

            Assert.True(new WriteFilterMgr().Enable());
            Assert.Equal(1, Value(m_FBWFKey, "NextSession"));
        }

        [Fact]
        public void DisableLeavesAFilterLockedNowButNotForTheNextSession()
        {
            SetValue(m_FBWFKey, "Current", 1);
            SetValue(m_FBWFKey, "NextSession", 0);
            WriteFilterMgr filter = new WriteFilterMgr();
            bool enabled = false;

            Assert.True(filter.Disable());
            Assert.True(filter.GetState(ref enabled));
            Assert.True(enabled);
            Assert.Equal(0, Value(m_FBWFKey, "NextSession"));
        }

        [Fact]
        public void TheHostRefusesAFilterOptionOtherThanEnableOrDisable()
        {
            SetValue(m_FBWFKey, "NextSession", 1);

            Assert.Equal(1, Program.Main(new string[] { "filter", "status" }));
            Assert.Equal(1, Value(m_FBWFKey, "NextSession"));
        }

        [Fact]
        public void WithoutTheInteropStateAndEnableFailAndDisableHasNothingToDo()
        {
            string workingDirectory = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Path.GetTempPath();
            try
            {
                WriteFilterMgr filter = new WriteFilterMgr();
                bool enabled = false;

                Assert.False(filter.GetState(ref enabled));
                Assert.False(filter.Enable());
                Assert.True(filter.Disable());
            }
            finally
            {
                Environment.CurrentDirectory = workingDirectory;
            }
        }
    }
}
