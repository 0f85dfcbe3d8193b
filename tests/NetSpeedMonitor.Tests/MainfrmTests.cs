using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace NetSpeedMonitor
{
    public class MainfrmTests
    {
        /// <summary>
        /// Reads a non-public instance field by name; a missing field makes GetField return null,
        /// so the call then throws.
        /// </summary>
        static object Get(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Invokes a non-public instance method by name with the given arguments and returns its
        /// boxed result.
        /// </summary>
        static object Call(object owner, string name, params object[] args)
        {
            return owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
        }

        // Sends about 24 MB over 127.0.0.1, which the lo adapter counts both ways.
        static void SendOverLoopback()
        {
            // Port 0 lets the system pick a free port, and the sender targets whatever endpoint
            // the receiver got.
            using (UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (UdpClient sender = new UdpClient())
            {
                byte[] data = new byte[60000];
                // 400 datagrams of 60000 bytes each add up to 24,000,000 bytes.
                for (int i = 0; i < 400; i++)
                {
                    sender.Send(data, data.Length, (IPEndPoint)receiver.Client.LocalEndPoint);
                }
            }
        }

        // Answers the next SelectSource dialog from inside its modal loop.
        static void WhenDialogOpens(Action<SelectSource> answer)
        {
            EventHandler idle = null;
            idle = (sender, e) =>
            {
                // Only a visible dialog counts, so idle events before the dialog is shown do
                // nothing.
                SelectSource dialog = Application.OpenForms.OfType<SelectSource>().FirstOrDefault(form => form.Visible);
                if (dialog != null)
                {
                    // Unsubscribing first makes the handler answer a single dialog.
                    Application.Idle -= idle;
                    answer(dialog);
                }
            };
            Application.Idle += idle;
        }

        static int IndexOf(Mainfrm form, string adapterName)
        {
            return ((List<NetworkAdapter>)Get(form, "adapters")).FindIndex(adapter => adapter.name == adapterName);
        }

        [Fact]
        public void StartSetsTheWindowAtTheRightEndOfTheTaskbarAndStartsTheTimer()
        {
            using (Mainfrm form = new Mainfrm())
            {
                form.Show();
                // Expected x is 1024 - 90 = 934, with y at the top edge.
                Assert.Equal(new Point(1024 - 90, 0), form.Location);
                Assert.Equal(40, form.Height);
                Assert.True(((Timer)Get(form, "timer1")).Enabled);
            }
        }

        [Fact]
        public void TickShowsLoopbackTrafficOfTheLoAdapterAndKeepsTheDashesWithoutAnyAdapter()
        {
            using (Mainfrm form = new Mainfrm())
            {
                // The lo adapter must be at index 0, the index a fresh form has selected.
                Assert.Equal(0, IndexOf(form, "lo"));
                SendOverLoopback();
                Call(form, "timer1_Tick", form, EventArgs.Empty);
                string down = ((Label)Get(form, "lblDown")).Text;
                Assert.EndsWith(" MB-D", down);
                // The number before the space must exceed 9, so the reading went through
                // FormatStr's switch from KB to MB.
                Assert.True(double.Parse(down.Split(' ')[0]) > 9);
                Assert.EndsWith(" MB-U", ((Label)Get(form, "lblUp")).Text);
            }
            using (Mainfrm form = new Mainfrm())
            {
                ((List<NetworkAdapter>)Get(form, "adapters")).Clear();
                // With the adapter list emptied, the tick must not fail and must leave the dashes
                // in place.
                Call(form, "timer1_Tick", form, EventArgs.Empty);
                // The two spaces before KB match FormatStr's KB layout, with dashes in place of
                // the number.
                Assert.Equal("--  KB-D", ((Label)Get(form, "lblDown")).Text);
            }
        }

        [Fact]
        public void FormatStrWritesKBUpTo9MBAndMBAbove()
        {
            using (Mainfrm form = new Mainfrm())
            {
                // 12.344 is rounded to two decimals; KB values carry two spaces and MB values one.
                Assert.Equal("12.34  KB", Call(form, "FormatStr", 12.344));
                // 9216 KB is exactly 9 × 1024 and still shows as KB.
                Assert.Equal("9216.00  KB", Call(form, "FormatStr", 9216.0));
                // 10.5 × 1024 = 10752 KB, shown as 10.50 MB.
                Assert.Equal("10.50 MB", Call(form, "FormatStr", 10.5 * 1024));
            }
        }

        [Fact]
        public void PickInSelectSourceSwitchesTheLabelsAndIsKeptForTheNextStartAndClosingWithoutAPickKeepsTheAdapter()
        {
            string settings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.txt");
            // Kept so the finally block can restore the file that the test overwrites.
            string found = File.ReadAllText(settings);
            int other;
            try
            {
                using (Mainfrm form = new Mainfrm())
                {
                    ToolStripItem selectItem = form.ContextMenuStrip.Items[0];
                    // Closing the dialog without a pick must leave the selection at 0.
                    WhenDialogOpens(dialog => dialog.Close());
                    selectItem.PerformClick();
                    Assert.Equal(0, Get(form, "selct"));

                    // other is the last adapter index.
                    other = ((List<NetworkAdapter>)Get(form, "adapters")).Count - 1;
                    WhenDialogOpens(dialog =>
                    {
                        ListBox list = dialog.Controls.OfType<ListBox>().Single();
                        Assert.Equal("lo", list.Items[0]);
                        list.SelectedIndex = other;
                        // AcceptButton is the OK button, so this confirms the picked row.
                        dialog.AcceptButton.PerformClick();
                    });
                    selectItem.PerformClick();
                    Assert.Equal(other, Get(form, "selct"));
                    SendOverLoopback();
                    Call(form, "timer1_Tick", form, EventArgs.Empty);
                    // On the picked adapter the loopback burst must stay in the KB range.
                    Assert.EndsWith(" KB-D", ((Label)Get(form, "lblDown")).Text);
                }
                // Disposing the form has saved the pick to config.txt as selct:<index>.
                Assert.Equal("selct:" + other, File.ReadAllText(settings).Trim());
                using (Mainfrm form = new Mainfrm())
                {
                    // A new form reads the saved index back.
                    Assert.Equal(other, Get(form, "selct"));
                }
            }
            finally
            {
                File.WriteAllText(settings, found);
            }
        }

        [Fact]
        public void ExitAndDoubleClickCloseTheWindow()
        {
            Mainfrm form = new Mainfrm();
            form.Show();
            // Items[1] is the exit entry, and clicking it must dispose the form.
            form.ContextMenuStrip.Items[1].PerformClick();
            Assert.True(form.IsDisposed);

            form = new Mainfrm();
            form.Show();
            // Raises DoubleClick on the upload label through its protected handler; the form must
            // then close and stop its timer.
            Call(Get(form, "lblUp"), "OnDoubleClick", EventArgs.Empty);
            Assert.True(form.IsDisposed);
            Assert.False(((Timer)Get(form, "timer1")).Enabled);
        }
    }
}
