/*
 * Checks the AvesClipboard Manager against content that xclip, a separate X11 program, offers on
 * the clipboard. Each check runs the manager on the FormHost interface thread and puts every
 * DroppedByteArrayAvailable event into a list. It then compares that list with the count
 * GetClipboard returns. A file URI list must raise the file's path and bytes once, plain text or
 * an empty clipboard must raise nothing, and both clear calls must leave xclip nothing to read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aves.Tests;
using BraraNex.Aves.AvesClipboard;
using Xunit;

namespace BraraNex.Aves.ArchiviaDoc.Tests
{
    public class ClipboardTests
    {
        private static int GetClipboard(List<Tuple<string, byte[]>> raised)
        {
            return FormHost.OnUi(() =>
            {
                Manager manager = new Manager();
                manager.DroppedByteArrayAvailable += (sender, filename, bytes) => raised.Add(Tuple.Create(filename, bytes));
                return manager.GetClipboard();
            });
        }

        [Fact]
        public void AFileCopiedByAFileManagerIsRaisedWithItsNameAndBytes()
        {
            string path = Path.Combine(Programs.NewWorkDir(), "mio file.bin");
            byte[] content = { 1, 2, 3, 250 };
            File.WriteAllBytes(path, content);
            List<Tuple<string, byte[]>> raised = new List<Tuple<string, byte[]>>();
            // The space in the name is sent as %20 with a CRLF ending, yet the raised name must be
            // the plain path.
            using (Programs.Offer("file://" + path.Replace(" ", "%20") + "\r\n", "text/uri-list"))
            {
                Assert.Equal(1, GetClipboard(raised));
            }
            Assert.Equal(path, raised.Single().Item1);
            Assert.Equal(content, raised.Single().Item2);
        }

        [Fact]
        public void TextOrAnEmptyClipboardGivesZeroWithoutRaising()
        {
            List<Tuple<string, byte[]>> raised = new List<Tuple<string, byte[]>>();
            using (Programs.Offer("solo testo"))
            {
                Assert.Equal(0, GetClipboard(raised));
            }
            FormHost.OnUi(() => Manager.Clear());
            Assert.Equal(0, GetClipboard(raised));
            Assert.Empty(raised);
        }

        [Fact]
        public void ManagerClearAndClipboardErrorClearLeaveTheClipboardEmpty()
        {
            using (Programs.Offer("da cancellare"))
            {
                Assert.True(FormHost.OnUi(() => Manager.Clear()));
                Assert.Null(Programs.ReadClipboard());
            }
            using (Programs.Offer("da cancellare"))
            {
                // ClipboardError.Clear returns nothing, so the lambda returns 0 to fit OnUi;
                // ReleaseClipboard follows so the clear made here takes effect now.
                FormHost.OnUi(() => { ClipboardError.Clear(); return 0; });
                Assert.Null(Programs.ReadClipboard());
                FormHost.ReleaseClipboard();
            }
        }
    }
}
