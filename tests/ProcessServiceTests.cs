using System.Diagnostics;
using Base;

namespace Tests
{
    public class ProcessServiceTests
    {
        [Fact]
        public void GetSameNamedProcessCount_WhileProcessesEnd_CountsThisOne()
        {
            // Short commands end all the time, some of them while the processes are being counted.
            using (Process shell = Process.Start(new ProcessStartInfo("bash", "-c 'for i in $(seq 3000); do /bin/true; done'") { UseShellExecute = false }))
            {
                while (!shell.HasExited)
                {
                    Assert.True(ProcessService.GetSameNamedProcessCount() >= 1);
                }
            }
        }
    }
}
