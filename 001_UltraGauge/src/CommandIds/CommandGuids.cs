/*
 * Holds a fixed set of Guid identifiers for the application's commands, window and columns, each
 * parsed from a literal string in the constructor so every instance carries the same values.
 */
namespace CommandIds
{
	using System;

	// this class simply defines the GUID tags used by this application
	internal class CommandGuids
	{
		/// <summary>
		/// The fields are public and writable, so code holding an instance can replace a value
		/// after construction without affecting other instances.
		/// </summary>
		public Guid ProjectWindowGuid;
		public Guid thumbnailBackgroundColorActionTag;
		public Guid ShowWindowGuid;
		public Guid HideWindowGuid;
		public Guid ResetGuid;
		public Guid ValidateGuid;
		public Guid NameColumnGuid;
		public Guid CreatedColumnGuid;
		public Guid ModifiedColumnGuid;

		public CommandGuids()
		{
            // The Guid string constructor throws FormatException on a malformed literal, so an
            // error in any of these strings fails at construction.
            ProjectWindowGuid = new Guid("fe22ba17-c57d-44bb-a375-115109dc3be6");
			thumbnailBackgroundColorActionTag = new Guid("894c2e0f-4d1b-4e59-befd-00bc2effb3c9");
			ShowWindowGuid = new Guid("1B3DBFFE-7F3A-42f6-856A-C3F0F7B05110");
			HideWindowGuid = new Guid("176E4AE2-D12F-4bb2-A2CC-09E545A57F62");
			ResetGuid = new Guid("6333B6C7-987A-4b8b-BF55-EC5DA5803605");
			ValidateGuid = new Guid("9dcaa16d-f6a6-4b46-8a73-0e7cfd058b29");
			NameColumnGuid = new Guid("a16e568c-9e45-4b03-857e-23dc519badf0");
			CreatedColumnGuid = new Guid("5072c58d-7de9-4a4a-9971-55bc2005257f");
			ModifiedColumnGuid = new Guid("82b6ce4f-9dc5-4f83-9a57-32ef25b752cc");
		}
	}

}
