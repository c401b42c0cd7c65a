/*
 * Checks the CRC helpers on the nine ASCII digits, whose expected CRC is 0x4B37, and checks that
 * the file form gives 0 for a missing file.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace ProcDCP.Tests
{
    public class CRCTests
    {
        [Fact]
        public void ComputesModbusCrcAndZeroForMissingFile()
        {
            byte[] check = Encoding.ASCII.GetBytes("123456789");

            Assert.Equal(0x4B37, CRCUtils.CalculateMemoryCRC(check, 0, check.Length));
            Assert.Equal(0, CRCUtils.CalculateCRC(Path.Combine(AppContext.BaseDirectory, "missing.xcp")));

            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, check);
            // This handle shares only reading, so CalculateCRC must open the file read-only to get
            // the same CRC while it is held.
            using (FileStream held = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.Equal(0x4B37, CRCUtils.CalculateCRC(file));
            }
            File.Delete(file);
        }
    }
}
