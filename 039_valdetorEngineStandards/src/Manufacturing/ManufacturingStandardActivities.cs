/*
 * Holds the names of manufacturing process steps as plain string constants. It has none of the
 * ValdetorActivity objects or the GetActivityByName override that the other activity classes here
 * provide.
 */
using System;

namespace valdetor.Engine.Standards.Manufacturing
{
	public class ManufacturingStandardActivities
	{
		/// <summary>
		/// C# const values are copied into calling assemblies at compile time. A change to any
		/// string here reaches those callers only after they are rebuilt.
		/// </summary>
		public const string Turning_Milling = "Turning & Milling";
		public const string Turning_MillingQC = "Turning & Milling Q.C.";
		public const string LaserMarking = "Laser Marking";
		public const string Lapping = "Lapping";
		public const string RoundGrinding = "Round Grinding";
		public const string FinalInspectionQC = "Final Inspection Q.C.";
		public const string Packing = "Packing";
		public const string TurningQC = "Turning Q.C.";
		public const string FlatGrinding = "Flat Grinding";
		public const string Setup = "Setup";
		public const string Turning = "Turning";
		public const string SETUP_Turning_Milling = "SETUP Turning & Milling";
		public const string FinalInspection = "Final Inspection";
		public const string Deburring = "Deburring";
		public const string WireCut = "Wire Cut";
		public const string Milling = "Milling";
		public const string FixEDM = "Fix EDM";
		public const string MillingQC = "Milling Q.C.";
		public const string Fix = "Fix";
		public const string RoundQC = "Round  Q.C.";
		public const string StressRelief = "Stress Relief";
		public const string ChangeVersion = "Change Version";
		public const string Turn_Mill_ScrewAssem = "Turn & Mill. & Screw Assem";
		public const string NitrationQC = "Nitration Q.C.";
	}
}
