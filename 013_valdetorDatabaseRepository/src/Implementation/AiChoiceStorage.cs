using System;

namespace valdetor.DatabaseRepository.Implementation
{
    /// <summary>
    /// How the DatabaseRepository layer reads and writes a tenant's <see cref="AiChoice"/> — as text, and in
    /// exactly one place. The strings, not the enum's member names, are what the column stores: if the enum's members
    /// are ever renamed, the database still holds <see cref="ValdetorAi"/> and <see cref="OwnModels"/> and must be
    /// migrated.
    /// </summary>
    public static class AiChoiceText
    {
        /// <summary>
        /// The <c>SettingName</c> the choice is stored under.
        /// </summary>
        public const string SettingKey = "AiChoice";

        // The literal stored values. Do not use the enum's ToString().
        public const string ValdetorAi = "ValdetorAi";
        /// <summary>
        /// These strings are what the database holds; changing any of them makes rows already
        /// stored unreadable to Parse.
        /// </summary>
        public const string OwnModels = "OwnModels";
        public const string Off = "Off";

        /// <summary>
        /// Has to stay in step with Parse, so a value written here can always be read back. A value
        /// outside the three defined members throws instead of writing some text Parse cannot read.
        /// </summary>
        public static string Of(AiChoice choice) => choice switch
        {
            AiChoice.ValdetorAi => ValdetorAi,
            AiChoice.OwnModels => OwnModels,
            AiChoice.Off => Off,
            _ => throw new ArgumentOutOfRangeException(nameof(choice), choice, "Not an AI choice."),
        };

        /// <summary>
        /// Reads a stored value back. Deliberately unforgiving: a value that is present and unrecognised is refused,
        /// because this setting drives an access decision, so one written by a newer release must not be quietly
        /// read as something else.
        /// </summary>
        public static AiChoice Parse(string stored, string whose) => stored switch
        {
            ValdetorAi => AiChoice.ValdetorAi,
            OwnModels => AiChoice.OwnModels,
            Off => AiChoice.Off,
            _ => throw new InvalidOperationException(
                $"The stored AI choice of {whose} is '{stored}', which is not one of {ValdetorAi}, {OwnModels}, {Off}. " +
                $"Choose again on the AI settings page, or correct the '{SettingKey}' setting row."),
        };
    }

    /// <summary>
    /// Whether this server is the hosted SaaS offering; set once at deployment.
    /// </summary>
    public static class AiServerHosting
    {
        /// <summary>
        /// True when this server is the valdetor-hosted SaaS offering; false for a self-hosted enterprise central.
        /// </summary>
        public static bool IsSaas { get; set; }
    }
}
