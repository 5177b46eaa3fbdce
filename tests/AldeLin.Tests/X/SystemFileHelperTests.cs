/*
 * Writes a longer text and then a shorter one to the same file, through a platform whose files sit
 * in a fresh temp folder, and checks that only the shorter text is read back.
 */
using System.Text;
using AldeLin.Utils;
using Xunit;

namespace AldeLin.Tests.X
{
    public class SystemFileHelperTests
    {
        [Fact]
        public void AShorterWriteOverAFile_LeavesOnlyTheNewContent()
        {
            ISystemFileHelper files = PlatformX.Create();
            files.Write("template.xml", Encoding.UTF8.GetBytes("<doc>a longer first text</doc>"));

            // Any bytes left over from the first, longer text would follow "<doc/>" in the file,
            // so the read below would no longer equal it.
            files.Write("template.xml", Encoding.UTF8.GetBytes("<doc/>"));

            Assert.Equal("<doc/>", files.ReadFileContentInUTF8("template.xml"));
        }
    }
}
