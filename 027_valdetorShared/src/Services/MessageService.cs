/*
 * Forwards user-facing messages to whatever handlers are set on the Action properties, and writes
 * errors and warnings to the logger with extra context properties. Each Show method calls its
 * handler only if one is set and swallows any exception the handler throws. ShowError and
 * ShowWarning also log first, while the information, success, toast and error-list variants only
 * forward. Logging failures are swallowed as well.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using valdetor.Shared.Exceptions;
using valdetor.Shared.Utils;
using valdetor.Super.Components.Toast;
using Serilog.Context;

namespace valdetor.Shared.Services
{
    public class MessageService : ComponentBase
    {
        private readonly ILogger<MessageService> logger;

        /// <summary>
        /// Constructor for the message service.
        /// </summary>
        public MessageService(ILogger<MessageService> logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Receives both the message and the exception, which may be null.
        /// </summary>
        public Action<(string text, Exception ex)> OnShowError { get; set; }

        public Action<List<string>> OnShowErrors { get; set; }

        /// <summary>
        /// This action is triggered when a success message is sent to the message service.
        /// </summary>
        public Action<string> OnShowSuccess { get; set; }

        public Action<ToastMessage> OnShowToast { get; set; }

        public Action<string> OnShowWarning { get; set; }

        /// <summary>
        /// Pushed as the ValdetorSession property onto error and warning log entries.
        /// </summary>
        public object SessionData { get; set; }

        public Action<string> OnShowInformation { get; set; }

        public void ShowError(string msg, Exception ex = null)
        {
            LogError(msg, ex);

            try
            {
                OnShowError?.Invoke((msg, ex));
            }
            catch
            {
            }
        }

        public void LogError(string msg, Exception ex = null)
        {
            try
            {
                // An error whose text is exactly the standard cancellation message is logged as
                // information, without the context properties, and reported as a user
                // cancellation.
                if (msg == "The operation was canceled.")
                {
                    logger.LogInformation(ex, "User cancelled.");
                    return;
                }

                if (string.IsNullOrWhiteSpace(msg))
                {
                    msg = "Error";
                }

                var pushed = new List<IDisposable>();
                // The properties are pushed under the lock, and their handles are kept so the same
                // properties can be removed once the entry is written.
                using (GlobalLogContext.Lock())
                {
                    pushed.Add(GlobalLogContext.PushProperty("VisibleError", true));
                    pushed.Add(GlobalLogContext.PushProperty("ValdetorSession", SessionData));

                    if (ex != null)
                    {
                        pushed.Add(GlobalLogContext.PushProperty("ExceptionType", ex.GetType().Name));
                        pushed.Add(GlobalLogContext.PushProperty("StackTrace", ex.StackTrace));
                        pushed.Add(GlobalLogContext.PushProperty("InnerException", ex.InnerException?.Message));
                    }
                }

                if (ex != null)
                {
                    logger.LogError(ex, "{ErrorMessage}", msg);
                }
                else
                {
                    // With no exception, the current stack trace is logged instead so the call
                    // site can still be traced.
                    logger.LogError("{ErrorMessage} (No exception provided - Stack trace: {StackTrace})", msg, Environment.StackTrace);
                }

                using (GlobalLogContext.Lock())
                {
                    // Disposing newest first unwinds the pushes in the reverse of the order they
                    // were stacked.
                    for (int i = pushed.Count - 1; i >= 0; i--)
                    {
                        pushed[i].Dispose();
                    }
                }
            }
            catch
            {
            }
        }

        public void LogWarning(string msg, Exception ex = null)
        {
            try
            {
                if (msg == "The operation was canceled.")
                {
                    logger.LogInformation(ex, "User cancelled.");
                    return;
                }

                if (string.IsNullOrWhiteSpace(msg))
                {
                    msg = "Warning";
                }

                // Warnings carry VisibleError as false, where LogError pushes true.
                using (GlobalLogContext.Lock())
                {
                    GlobalLogContext.PushProperty("VisibleError", false);
                    GlobalLogContext.PushProperty("ValdetorSession", SessionData);
                }

                logger.LogWarning(ex, msg);

                // After the entry is written, ValdetorSession is pushed again as null, so later
                // entries do not carry this session's data.
                using (GlobalLogContext.Lock())
                {
                    GlobalLogContext.PushProperty("VisibleError", false);
                    GlobalLogContext.PushProperty("ValdetorSession", null);
                }
            }
            catch
            {
            }
        }

        public void ShowInformation(string msg)
        {
            try
            {
                OnShowInformation?.Invoke(msg);
            }
            catch
            {
            }
        }

        public void ShowWarning(string msg)
        {
            LogWarning(msg);

            try
            {
                OnShowWarning?.Invoke(msg);
            }
            catch
            {
            }
        }

        public void ShowErrors(List<string> errors)
        {
            try
            {
                OnShowErrors?.Invoke(errors);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Valdetor exceptions keep their own message, even a blank one. Other exceptions with a
        /// blank message get the generic text.
        /// </summary>
        public void ShowError(Exception ex)
        {
            string msg = ex is ValdetorException ? ex.Message : (string.IsNullOrWhiteSpace(ex.Message) ? ValdetorConstants.GENERIC_ERROR_MESSAGE : ex.Message ?? "");
            ShowError(msg, ex);
        }

        public void ShowToast(ToastMessage toast)
        {
            // A toast without a title gets one from its type, written onto the passed object, and
            // an unlisted type gets "Notification".
            if (string.IsNullOrWhiteSpace(toast.Title))
            {
                toast.Title = toast.Type switch
                {
                    EToastType.Success => "Success",
                    EToastType.Information => "Information",
                    EToastType.Warning => "Warning",
                    EToastType.Error => "Error",
                    _ => "Notification"
                };
            }

            try
            {
                OnShowToast?.Invoke(toast);
            }
            catch
            {
            }
        }

        public void ShowSuccess(string msg)
        {
            try
            {
                OnShowSuccess?.Invoke(msg);
            }
            catch
            {
            }
        }
    }
}
