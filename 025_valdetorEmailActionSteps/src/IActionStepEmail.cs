/*
 * Declares the members an email action step exposes and provides a shared static helper that turns
 * selected user ids into email addresses.
 */
using System.Collections.Generic;
using valdetor.Email.Models;
using System.Threading.Tasks;
using valdetor.Engine.Actions;
using System;
using System.Linq;
using valdetor.Engine.Actions.Models;

namespace valdetor.Email.ActionSteps
{
    public interface IActionStepEmail
    {
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<Guid> EmailUserIds { get; set; }
        public List<EmailAttachment> EmailAttachments { get; set; }

        public Task<ActionStepExecuteResult> Execute(
            ValdetorActionData valdetorActionData,
            string parameterJson
        );

        /// <summary>
        /// Walks userList in order and keeps the email of each user who has a non-blank address and
        /// whose UserId appears in emailUserIds. Either list being null yields an empty list.
        /// Example: users A with an address, B with a blank one and C with an address, with ids {A,
        /// B}, give only A's address. Repeated users are not removed.
        /// </summary>
        public static List<string> GetEmailsFromUserIds(
            IEnumerable<UserDto> userList,
            IEnumerable<Guid> emailUserIds)
        {
            var emailList = new List<string>();

            if (userList == null)
            {
                return emailList;
            }

            if (emailUserIds == null)
            {
                return emailList;
            }

            foreach (var user in
                     userList)
            {
                if (string.IsNullOrWhiteSpace(user.Email))
                {
                    continue;
                }

                if (!emailUserIds.Contains(user.UserId))
                {
                    continue;
                }

                emailList.Add(user.Email);
            }

            return emailList;
        }
    }
}
