/*
 * Lists the service-ticket standard's activities as public static fields that
 * StandardActivitiesBase discovers by reflection, from case creation (ExpectedOrder 1) to closure
 * (15). GetActivityByName matches incoming event text against Name only, so repeated DisplayName
 * values do not affect lookup, and any unlisted name falls back to ExpectedOrder 0. None of these
 * activities is calculated, mandatory or hidden, so each keeps the empty RequiredAttributes array
 * set by the ValdetorActivity constructor.
 */
using System;

namespace valdetor.Engine.Standards.ServiceTickets
{
    public class ServiceTicketsStandardActivities : StandardActivitiesBase
    {
        public static readonly ValdetorActivity NewCase =
          new ValdetorActivity
          {
              Name = "NewCase",
              ExpectedOrder = 1,
              DisplayName = "New Case"
          };

        public static readonly ValdetorActivity Assign =
           new ValdetorActivity
           {
               Name = "Assign",
               ExpectedOrder = 2,
               DisplayName = "Assign"
           };

        /// <summary>
        /// The generic update sits before the specific priority, type and reason updates, and only
        /// Name, not DisplayName, tells them apart.
        /// </summary>
        public static readonly ValdetorActivity Update = new ValdetorActivity
        {
            Name = "Update",
            ExpectedOrder = 3,
            DisplayName = "Update Priority"
        };

        public static readonly ValdetorActivity UpdatePriority = new ValdetorActivity
        {
            Name = "UpdatePriority",
            ExpectedOrder = 4,
            DisplayName = "Update Priority"
        };

        public static readonly ValdetorActivity UpdateType = new ValdetorActivity
        {
            Name = "UpdateType",
            ExpectedOrder = 5,
            DisplayName = "Update Type"
        };

        public static readonly ValdetorActivity UpdateReason = new ValdetorActivity
        {
            Name = "UpdateReason",
            ExpectedOrder = 6,
            DisplayName = "Update Reason"
        };

        public static readonly ValdetorActivity SendCustomer = new ValdetorActivity
        {
            Name = "SendCustomer",
            ExpectedOrder = 7,
            DisplayName = "Send Customer"
        };

        public static readonly ValdetorActivity SendEngineering = new ValdetorActivity
        {
            Name = "SendEngineering",
            ExpectedOrder = 8,
            DisplayName = "Send Engineering"
        };

        public static readonly ValdetorActivity EngineeringResponds = new ValdetorActivity
        {
            Name = "EngineeringResponds",
            ExpectedOrder = 9,
            DisplayName = "Send Customer"
        };

        public static readonly ValdetorActivity CustomerResponds = new ValdetorActivity
        {
            Name = "CustomerResponds",
            ExpectedOrder = 10,
            DisplayName = "Send Customer"
        };

        /// <summary>
        /// Reassign, Escalate and Deescalate take orders 11 to 13, after the response activities
        /// and before resolution and closure.
        /// </summary>
        public static readonly ValdetorActivity Reassign = new ValdetorActivity
        {
            Name = "Reassign",
            ExpectedOrder = 11,
            DisplayName = "Reassigned"
        };

        public static readonly ValdetorActivity Escalate = new ValdetorActivity
        {
            Name = "Escalate",
            ExpectedOrder = 12,
            DisplayName = "Escalation"
        };

        public static readonly ValdetorActivity Deescalate = new ValdetorActivity
        {
            Name = "Deescalate",
            ExpectedOrder = 13,
            DisplayName = "Deescalate"
        };

        public static readonly ValdetorActivity Resolve = new ValdetorActivity
        {
            Name = "Resolve",
            ExpectedOrder = 14,
            DisplayName = "Resolve"
        };

        /// <summary>
        /// Its ExpectedOrder is higher than every other field here, while unlisted names get 0,
        /// below NewCase's 1.
        /// </summary>
        public static readonly ValdetorActivity ClosedCase = new ValdetorActivity
        {
            Name = "ClosedCase",
            ExpectedOrder = 15,
            DisplayName = "Closed"
        };

        /// <summary>
        /// Searches this type's public ValdetorActivity fields for an exact Name match, as the
        /// procure-to-pay class does.
        /// </summary>
        public override ValdetorActivity GetActivityByName(string activityName)
        {
            return GetActivityByName(GetType(), activityName);
        }
    }
}
