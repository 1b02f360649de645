namespace valdetor.DatabaseRepository.Models
{
	/// <summary>
	/// A chat persona whose Instructions text and MetaDataLevel shape how questions are answered.
	/// </summary>
	public class TblChatPersona
	{
		public int Id { get; set; }

		public string Name { get; set; }

		public string Category { get; set; }

		public string Description { get; set; }

		/// <summary>
		/// the full instructions of the persona 
		/// </summary>
		public string Instructions { get; set; }

		/// <summary>
		/// the level of metadata that is needed for this persona to answer questions
		/// </summary>
		public int MetaDataLevel { get; set; }
	}
}
