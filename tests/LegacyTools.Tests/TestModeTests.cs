/*
 * Drives TestForm on its own STA thread while a copy of sleep named AvesNet is running. The form
 * must list that process. A click on UseSelectedAvesBtn with nothing selected must open a message
 * titled with the app name. Once the process is selected and the button is clicked again, the form
 * must close with OK, that process as SelectedProcess, and SimulateAbalRequest set.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Braranex.SDK;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace Braranex.Aves.RemoteTasks.LegacyTools.ArchiviaDoc.Tests
{
    public class TestModeTests
    {
        [Fact]
        public void TestWindowListsAvesProcessesAsksForASelectionAndTakesTheSelectedOne()
        {
            // The message box must carry the title given here for asked to become true.
            BasicMyApp.Initialize("Aves - Archiviazione");
            using (Process aves = LegacyToolTests.StartAvesNet())
            {
                DialogResult result = DialogResult.None;
                Process selected = null;
                bool simulate = false, listed = false, asked = false;
                Thread ui = new Thread(() =>
                {
                    TestForm form = new TestForm();
                    ListView list = (ListView)form.Controls.Find("ProcsList", true)[0];
                    Button use = (Button)form.Controls.Find("UseSelectedAvesBtn", true)[0];
                    Timer answer = new Timer { Interval = 300 };
                    // Every 300 ms the timer looks for another visible open form. It closes the
                    // message it finds with that form's first button, selects the row whose Tag is
                    // the AvesNet process, and clicks the button again.
                    answer.Tick += (sender, e) =>
                    {
                        Form message = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Visible);
                        if (message != null)
                        {
                            answer.Stop();
                            asked = message.Text == "Aves - Archiviazione";
                            message.Controls.OfType<Button>().First().PerformClick();
                            list.Items.Cast<ListViewItem>().First(i => ((Process)i.Tag).Id == aves.Id).Selected = true;
                            use.PerformClick();
                        }
                    };
                    form.Shown += (sender, e) =>
                    {
                        listed = list.Items.Cast<ListViewItem>().Any(i => i.Text == aves.Id.ToString());
                        // Clearing the selection makes the first click meet an empty selection,
                        // which the test expects to raise the message.
                        list.SelectedItems.Clear();
                        answer.Start();
                        use.PerformClick();
                    };
                    result = form.ShowDialog();
                    selected = form.SelectedProcess;
                    simulate = form.SimulateAbalRequest;
                });
                // The Windows Forms dialog runs on a single-threaded apartment thread.
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                // Join waits up to 30000 ms, so a dialog that never closes fails the test here.
                Assert.True(ui.Join(30000));
                aves.Kill();

                Assert.True(listed);
                Assert.True(asked);
                Assert.Equal(DialogResult.OK, result);
                Assert.Equal(aves.Id, selected.Id);
                Assert.True(simulate);
            }
        }
    }
}
