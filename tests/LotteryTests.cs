/*
 * Integration tests drive Form1 against the running lottery service. The Service fixture starts
 * the service once for the test class through the start script and polls until it answers. Before
 * each test, FormTests seeds Tickets.txt with two known tickets and fills in Ann Lee's name. Each
 * test then clicks the form's buttons and checks the file and the form's list. Message boxes are
 * read and closed by a timer, and the file's earlier contents are written back when the test ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ClientApp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LotteryTests
{
    // Starts the service with the README's start script, waits until it answers, and stops it at the end.
    public class Service : IDisposable
    {
        /// <summary>
        /// The script starts as the fixture is built, so the constructor's polling loop can wait on
        /// it.
        /// </summary>
        readonly Process start = Process.Start("bash", FormTests.Lesson2 + "start");

        public Service()
        {
            // The exception filter stops holding at tries 120. That gives 121 attempts with 500 ms
            // between them, about a minute, after which the WebException propagates and fails the
            // fixture.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    // WebClient also throws WebException on an error status, so the loop ends only
                    // on a successful reply.
                    new WebClient().DownloadString("http://localhost:16088/LotteryService/Lottery/A/B");
                    return;
                }
                catch (WebException) when (tries < 120)
                {
                    Thread.Sleep(500);
                }
            }
        }

        public void Dispose()
        {
            // Kills the bash process by its id, then waits on the handle so Dispose returns only
            // after it has exited.
            Process.Start("kill", start.Id.ToString()).WaitForExit();
            start.WaitForExit();
        }
    }

    // Each test clicks Form1's own buttons against the running service, which keeps its tickets in
    // Tickets.txt; the file is put back as it was found.
    public class FormTests : IClassFixture<Service>, IDisposable
    {
        /// <summary>
        /// Four levels up from the test assembly's folder, then into 002_Lesson2, where the start
        /// script and Tickets.txt live.
        /// </summary>
        public static readonly string Lesson2 = Path.GetDirectoryName(new Uri(typeof(FormTests).Assembly.CodeBase).LocalPath) + "/../../../../002_Lesson2/";
        static readonly string Tickets = Lesson2 + "Tickets.txt";
        /// <summary>
        /// Each ticket line starts with a 36-character GUID. Offset 36 is therefore the separator
        /// before the owner. In Ann, the 28 characters from there are "|AnnLee|12/13/2026
        /// 10:00:00|".
        /// </summary>
        const string Ann = "0a7c3bde-8f8e-4a4c-9bde-4bd7b2a0b8a1|AnnLee|12/13/2026 10:00:00|Is New? False";
        const string Bob = "5e0b1e3c-2f4b-4d6a-a2d2-3f0f1c7e9b42|BobRay|12/13/2026 10:00:00|Is New? False";
        readonly string saved = File.ReadAllText(Tickets);
        readonly Form1 form = new Form1();

        public FormTests()
        {
            File.WriteAllLines(Tickets, new[] { Ann, Bob });
            form.Show();
            // The tests expect a search for Ann and Lee to match AnnLee tickets only.
            form.Controls["txtName"].Text = "Ann";
            form.Controls["txtSurname"].Text = "Lee";
        }

        public void Dispose()
        {
            form.Dispose();
            File.WriteAllText(Tickets, saved);
        }

        ListBox List
        {
            get { return (ListBox)form.Controls["lstMyTickets"]; }
        }

        void Click(string button)
        {
            ((Button)form.Controls[button]).PerformClick();
        }

        // Clicks the button, then closes the message box that it shows and returns the box's text.
        string ClickAndCloseBox(string button)
        {
            string shown = null;
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // Any open form other than the test's own is taken to be the message box.
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(open => open != form);
                    if (box != null)
                    {
                        timer.Stop();
                        // Reads the box's text from its non-public msgbox_text field.
                        shown = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                        box.Close();
                    }
                };
                timer.Start();
                // Click blocks until the box is closed, so the timer must already be running. Its
                // ticks fire inside the box's modal loop.
                Click(button);
            }
            // Stays null if no box appeared.
            return shown;
        }

        [Fact]
        public void GetMyTicketsListsThatOwnersTicketsOnly()
        {
            Click("btnGetMyTickets");
            Assert.Equal(new[] { Ann }, List.Items.Cast<string>());
        }

        [Fact]
        public void CreateTicketAppendsALineAndShowsTheReply()
        {
            string shown = ClickAndCloseBox("btnCreateTicket");
            string[] lines = File.ReadAllLines(Tickets);
            Assert.Equal(new[] { Ann, Bob }, lines.Take(2));
            Assert.Equal(3, lines.Length);
            // The new line must keep Ann's owner right after a fresh 36-character number.
            Assert.Equal("|AnnLee|", lines[2].Substring(36, 8));
            // The reply text must contain the new line's number.
            Assert.Contains("<Number>" + lines[2].Substring(0, 36) + "</Number>", shown);
        }

        [Fact]
        public void DeleteTicketRemovesTheSelectedTicket()
        {
            Click("btnGetMyTickets");
            List.SelectedIndex = 0;
            Click("btnDeleteTicket");
            Assert.Equal(new[] { Bob }, File.ReadAllLines(Tickets));
        }

        [Fact]
        public void UpdateTicketReplacesTheLineWithANewNumber()
        {
            Click("btnGetMyTickets");
            List.SelectedIndex = 0;
            string shown = ClickAndCloseBox("btnUpdateTicket");
            string[] lines = File.ReadAllLines(Tickets);
            Assert.Equal(new[] { Bob }, lines.Skip(1));
            // Update gives the ticket a new number but keeps the owner and date, as the
            // 28-character comparison checks.
            Assert.NotEqual(Ann.Substring(0, 36), lines[0].Substring(0, 36));
            Assert.Equal(Ann.Substring(36, 28), lines[0].Substring(36, 28));
            Assert.Contains(lines[0], shown);
        }

        [Fact]
        public void DeleteAndUpdateWithNothingSelectedSendNothing()
        {
            Click("btnGetMyTickets");
            Click("btnDeleteTicket");
            Click("btnUpdateTicket");
            // With no list selection, neither button changes the file.
            Assert.Equal(new[] { Ann, Bob }, File.ReadAllLines(Tickets));
        }

        [Fact]
        public void FailedRequestsThrowAndLeaveTheList()
        {
            Click("btnGetMyTickets");
            List.SelectedIndex = 0;
            // Removes Ann's ticket behind the form's back, so the update of the still-selected
            // item must fail.
            File.WriteAllLines(Tickets, new[] { Bob });
            Assert.Throws<HttpRequestException>(() => ClickAndCloseBox("btnUpdateTicket"));
            form.Controls["txtName"].Text = "";
            // An empty name is also expected to make the request fail.
            Assert.Throws<HttpRequestException>(() => Click("btnGetMyTickets"));
            // Both failures leave the list as the first fetch filled it.
            Assert.Equal(new[] { Ann }, List.Items.Cast<string>());
        }
    }
}
