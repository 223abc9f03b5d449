/*
 * Keeps lottery tickets as pipe-separated lines in a text file and serves them over REST routes.
 * Create appends a line, get filters lines by owner, update swaps a ticket's number and delete
 * drops its lines. The writing methods read and rewrite the file under one shared lock. At
 * application start the service is mapped to a route prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.IO;

using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;

using System.Web;
namespace Lesson2
{
 

    /// <summary>
    /// Its ToString output is the stored line format, Number|Owner|Date|Is New? flag, which
    /// HasNumber and the update step split on '|' by position.
    /// </summary>
    public class Ticket
    {
        string ticketNumber;

        public string Number
        {
            get { return ticketNumber; }
            set { ticketNumber = value; }
        }

        string _owner;

        public string Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        DateTime _ticketDate;

        public DateTime TicketDate
        {
            get { return _ticketDate; }
            set { _ticketDate = value; }
        }

        bool _newOrUpdated;

        public bool NewOrUpdated
        {
            get { return _newOrUpdated; }
            set { _newOrUpdated = value; }
        }

        public override string ToString()
        {
            return string.Format("{0}|{1}|{2}|Is New? {3}", Number, Owner, TicketDate.ToString(), NewOrUpdated.ToString());
        }
    }

    [ServiceContract]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class LotteryService
    {
        // Each call runs on a new instance, so the lock that keeps one writer at a time on the file is static.
        static readonly object ticketsLock = new object();

        /// <summary>
        /// Because each call gets a new instance, this path is resolved on every request through
        /// the current HTTP context.
        /// </summary>
        string filePath = HttpContext.Current.Server.MapPath("~/Tickets.txt");

        [WebGet(UriTemplate = "Lottery/{Name}/{LastName}")]
        public List<string> GetMyTickets(string Name, string LastName)
        {
            // The owner field holds first and last name joined, so Name "John" and LastName
            // "Smith" match lines containing "|JohnSmith|".
            return File.ReadAllLines(filePath).Where(line => line.Contains("|" + Name + LastName + "|")).ToList();
        }
        
        [WebInvoke(UriTemplate = "Lottery/Create/{Name}/{Surname}", Method = "POST")]
        public Ticket CreateTicket(string Name, string Surname)
        {
            // NewOrUpdated keeps its default false, so new lines end with "Is New? False".
            Ticket ticket = new Ticket
            {
                Number = Guid.NewGuid().ToString(),
                Owner = string.Format("{0}{1}", Name, Surname),
                TicketDate = DateTime.Now
            };

            lock (ticketsLock)
            {
                File.AppendAllLines(filePath, new[] { ticket.ToString()});
            }

            return ticket;
        }

        [WebInvoke(UriTemplate = "Lottery/Update/{TicketNumber}", Method = "PUT")]
        public string UpdateMyTicketNumber(string TicketNumber)
        {
            lock (ticketsLock)
            {
                string[] lines = File.ReadAllLines(filePath);
                // First throws when no line has this number, so an unknown number fails the
                // request without changing the file.
                string oldTicket = lines.Where(line => HasNumber(line, TicketNumber)).First();
                string[] ticketItemsArray = oldTicket.Split(new[] { '|' });

                // Keeps the owner and date fields, gives a fresh GUID and sets the flag text to
                // True.
                string newTicket = string.Join(
                            "|", 
                            Guid.NewGuid().ToString(),
                            ticketItemsArray[1],
                            ticketItemsArray[2],
                            "Is New? " + true.ToString()
                            );
                // The whole file is rewritten inside the lock so an append from CreateTicket
                // cannot land between the read and the write.
                File.WriteAllLines(filePath, lines.Select(line => line == oldTicket ? newTicket : line));
                return newTicket;
            }
        }

        [WebInvoke(UriTemplate = "Lottery/Delete/{TicketNumber}", Method = "DELETE")]
        public void DeleteMyTicket(string TicketNumber)
        {
            lock (ticketsLock)
            {
                // Every line with this number is removed; an unknown number rewrites the file
                // unchanged.
                string[] lines = File.ReadAllLines(filePath).Where(line => !HasNumber(line, TicketNumber)).ToArray();
                File.WriteAllLines(filePath, lines);
            }
        }

        /// <summary>
        /// Matches the first field exactly and by ordinal comparison; a line with no '|' never
        /// matches.
        /// </summary>
        private static bool HasNumber(string line, string ticketNumber)
        {
            int separator = line.IndexOf('|');
            return separator >= 0 && string.Equals(line.Substring(0, separator), ticketNumber, StringComparison.Ordinal);
        }

    }


        public class Global : System.Web.HttpApplication
    {
        void Application_Start(object sender, EventArgs e)
        {
            RegisterRoutes();
        }
        void RegisterRoutes()
        {
            // With the prefix, a create call goes to LotteryService/Lottery/Create/John/Smith.
            System.Web.Routing.RouteTable.Routes.Add(

                new ServiceRoute("LotteryService",

                new WebServiceHostFactory(), typeof(LotteryService)));

        }
    }

}
