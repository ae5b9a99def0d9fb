/*
 * Numbers the kinds of data items, fixing each member's integer value explicitly.
 */
namespace Parameters
{
	public enum DataToolTypes
	{
		CMN_Numeric				= 6,
		CMN_Text				= 7,
		CMN_Boolean				= 8,
		CMN_DateTime			= 9,
		CMN_Color				= 10,
		CMN_File				= 11,
		CMN_Directory			= 12,
		CMN_IPAddress			= 13,
		CMN_Group				= 14,
		CMN_Register			= 15,
		CMN_Bitmap				= 16,
		CMN_Enumerate			= 17,
		CMN_String				= 18,
		/// <summary>
		/// The DTT_ members take 0 to 5 even though they are listed after the CMN_ members, which
		/// start at 6.
		/// </summary>
		DTT_Item				= 0,
		DTT_Folder				= 1,
		DTT_Link				= 2,
		DTT_Query				= 3,
		DTT_Series				= 4,
		DTT_SeriesItem			= 5,
		External				= 19
	}
}
