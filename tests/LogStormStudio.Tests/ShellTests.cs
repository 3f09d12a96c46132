using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using LogStormStudio.Ctrl.NamedPipes.MsgDisp;
using Xunit;

namespace LogStormStudio.Tests
{
    /// <summary>
    /// The GUI's NamedPipes and MsgDisp, as MainCtrl joins them, against the core's ends of the two
    /// pipes held by the test (gaps.md E1); the core sends nothing.
    /// </summary>
    public class ShellTests
    {
        [Fact]
        public void StopMsgThread_ReaderStillWaiting_ReturnsFalseWithoutAbort()
        {
            uint ticks = (uint)new Random().Next();
            LogStormStudio.Ctrl.NamedPipes.NamedPipes gui = new LogStormStudio.Ctrl.NamedPipes.NamedPipes();
            using (NamedPipeServerStream guiToApp = new NamedPipeServerStream("LogStormPipeGuiToApp_" + ticks, PipeDirection.In))
            using (NamedPipeServerStream appToGui = new NamedPipeServerStream("LogStormPipeAppToGui_" + ticks, PipeDirection.Out))
            {
                Task<int> init = Task.Run(() => gui.Init(ticks));
                guiToApp.WaitForConnection();
                appToGui.WaitForConnection();
                Assert.Equal(0, init.Result);

                MsgDisp msgDisp = new MsgDisp(ref gui);

                Assert.False(msgDisp.StopMsgThread());
            }
            gui.DeInit();
        }
    }
}
