using System;
using System.Collections.Generic;

namespace Infrastructure.Common.OnlinePortal.Models
{
    public class ReservationModel
    {
        /// <summary>
        /// Gets or sets the reservation identifier.
        /// </summary>
        /// <value>
        /// The reservation identifier.
        /// </value>
        public int ReservationID { get; set; }

        /// <summary>
        /// Gets or sets the venue identifier.
        /// </summary>
        /// <value>
        /// The venue identifier.
        /// </value>
        public int VenueID { get; set; }

        /// <summary>
        /// Gets or sets the channel identifier.
        /// </summary>
        /// <value>
        /// The channel identifier.
        /// </value>
        public int ChannelID { get; set; }

        /// <summary>
        /// Gets or sets the name of the venue.
        /// </summary>
        /// <value>
        /// The name of the venue.
        /// </value>
        public string VenueName { get; set; }

        /// <summary>
        /// Gets or sets the date arrival.
        /// </summary>
        /// <value>
        /// The date arrival.
        /// </value>
        public DateTime DateArrival { get; set; }

        /// <summary>
        /// Gets or sets the date created.
        /// </summary>
        /// <value>
        /// The date created.
        /// </value>
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public int Status { get; set; }

        /// <summary>
        /// Gets or sets the date depart.
        /// </summary>
        /// <value>
        /// The date depart.
        /// </value>
        public DateTime DateDepart { get; set; }

        /// <summary>
        /// Gets or sets the nights.
        /// </summary>
        /// <value>
        /// The nights.
        /// </value>
        public int Nights { get; set; }

        /// <summary>
        /// Gets or sets the name of the guest.
        /// </summary>
        /// <value>
        /// The name of the guest.
        /// </value>
        public string GuestName { get; set; }

        /// <summary>
        /// Gets or sets the name of the rate.
        /// </summary>
        /// <value>
        /// The name of the rate.
        /// </value>
        public string RateName { get; set; }

        /// <summary>
        /// Gets or sets the rate name identifier.
        /// </summary>
        /// <value>
        /// The rate name identifier.
        /// </value>
        public int RateNameID { get; set; }

        /// <summary>
        /// Gets or sets the amount.
        /// </summary>
        /// <value>
        /// The amount.
        /// </value>
        public decimal Amount { get; set; }

        /// <summary>
        /// Gets or sets the extras amount.
        /// </summary>
        /// <value>
        /// The extras amount.
        /// </value>
        public decimal ExtrasAmount { get; set; }

        /// <summary>
        /// Gets or sets the name of the room type.
        /// </summary>
        /// <value>
        /// The name of the room type.
        /// </value>
        public string RoomTypeName { get; set; }

        /// <summary>
        /// Gets or sets the type of the product.
        /// </summary>
        /// <value>
        /// The type of the product.
        /// </value>
        public int ProductTypeID { get; set; }

        /// <summary>
        /// Gets or sets the adults.
        /// </summary>
        /// <value>
        /// The adults.
        /// </value>
        public int Adults { get; set; }

        /// <summary>
        /// Gets or sets the child1.
        /// </summary>
        /// <value>
        /// The child1.
        /// </value>
        public int Child1 { get; set; }

        /// <summary>
        /// Gets or sets the child2.
        /// </summary>
        /// <value>
        /// The child2.
        /// </value>
        public int Child2 { get; set; }

        /// <summary>
        /// Gets or sets the child3.
        /// </summary>
        /// <value>
        /// The child3.
        /// </value>
        public int Child3 { get; set; }

        /// <summary>
        /// Gets or sets the name of the group.
        /// </summary>
        /// <value>
        /// The name of the group.
        /// </value>
        public string GroupName { get; set; }

        /// <summary>
        /// Gets or sets the row reservation identifier.
        /// </summary>
        /// <value>
        /// The row reservation identifier.
        /// </value>
        public int RowReservationID { get; set; }

        /// <summary>
        /// Gets or sets the reference web.
        /// </summary>
        /// <value>
        /// The reference web.
        /// </value>
        public string ReferenceWeb { get; set; }

        /// <summary>
        /// Gets or sets the name of the agent.
        /// </summary>
        /// <value>
        /// The name of the agent.
        /// </value>
        public string AgentName { get; set; }

        /// <summary>
        /// Gets or sets the currency symbol.
        /// </summary>
        /// <value>
        /// The currency symbol.
        /// </value>
        public string CurrencySymbol { get; set; }

        /// <summary>
        /// Gets or sets the agent identifier.
        /// </summary>
        /// <value>
        /// The agent identifier.
        /// </value>
        public int AgentID { get; set; }

        /// <summary>
        /// Gets or sets the created by online portal user identifier.
        /// </summary>
        /// <value>
        /// The created by online portal user identifier.
        /// </value>
        public int CreatedByOnlinePortalUserID { get; set; }

        /// <summary>
        /// Gets or sets the contacts.
        /// </summary>
        /// <value>
        /// The contacts.
        /// </value>
        public List<ContactModel> Contacts { get; set; }

        /// <summary>
        /// Gets or sets the days to cancel.
        /// </summary>
        /// <value>
        /// The days to cancel.
        /// </value>
        public int DaysToCancel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has outstanding note.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has outstanding note; otherwise, <c>false</c>.
        /// </value>
        public bool HasOutstandingNote { get; set; }

        /// <summary>
        /// Gets or sets the automatic cancel date.
        /// </summary>
        /// <value>
        /// The automatic cancel date.
        /// </value>
        public DateTime AutoCancelDate { get; set; }

        /// <summary>
        /// Gets or sets the group folio.
        /// </summary>
        /// <value>
        /// The group folio.
        /// </value>
        public int GroupFolio { get; set; }

        /// <summary>
        /// Gets or sets the global group folio.
        /// </summary>
        /// <value>
        /// The global group folio.
        /// </value>
        public int GlobalGroupFolio { get; set; }

        /// <summary>
        /// Gets or sets the created by.
        /// </summary>
        /// <value>
        /// The created by.
        /// </value>
        public string CreatedBy { get; set; }

        /// <summary>
        /// Whether the venue allows an agent to confirm their own reservations
        /// </summary>
        /// <value>
        ///   <c>true</c> if [op agent may confirm folio]; otherwise, <c>false</c>.
        /// </value>
        public bool OPAgentMayConfirmFolio { get; set; }
    }
}
