/*
 * Integer codes for paper sizes and print layouts, grouped into numeric ranges by paper family.
 * The class holds only constants, and the gaps between ranges are unassigned.
 */
namespace JALNENIX.Services.Printer
{
	public class PaperTypes
	{
		/// <summary>
		/// Codes 1 to 14 cover the small print sizes, with multi-up and REWIND variants.
		/// </summary>
		public const int CSP_L = 1;
		public const int CSP_2L = 2;
		public const int CSP_PC = 3;
		public const int CSP_A5 = 4;
		public const int CSP_A5W = 5;
		public const int CSP_PCx2 = 6;
		public const int CSP_Lx2 = 7;
		public const int CSP_PC_REWIND = 8;
		public const int CSP_L_REWIND = 9;
		public const int CSP_6x4P5 = 12;
		public const int CSP_6x4P5x2 = 13;
		public const int CSP_6x4P5_REWIND = 14;

		/// <summary>
		/// Codes 31 to 50 are the 8-inch-wide sizes. The codes from 40 to 44 combine several cuts
		/// from one sheet.
		/// </summary>
		public const int CSP_8X10 = 31;
		public const int CSP_8X12 = 32;

		public const int CSP_8X4 = 33;
		public const int CSP_8X5 = 34;
		public const int CSP_8X6 = 35;
		public const int CSP_8X8 = 36;
		public const int CSP_8X4X2 = 37;
		public const int CSP_8X5X2 = 38;
		public const int CSP_8X6X2 = 39;
		public const int CSP_8X5_8X4 = 40; // 先切出一個 8X5 , 再沖出兩個 8x4
		public const int CSP_8X6_8X4 = 41; // 先切出一個 8X6 , 再沖出兩個 8x4
		public const int CSP_8X6_8X5 = 42; // 先切出一個 8X6 , 再沖出兩個 8x5
		public const int CSP_8X8_8X4 = 43; // 先切出一個 8X8 , 再沖出兩個 8x4
		public const int CSP_8X4_X3 = 44; // 沖卯四刀8X4平切三刀共八張
		public const int CSP_8x4_REWIND = 48;
		public const int CSP_8x5_REWIND = 49;
		public const int CSP_8x6_REWIND = 50;

		/// <summary>
		/// Codes 54 to 59 are the 4-inch and 4.5-inch-wide sizes.
		/// </summary>
		public const int CSP_4x4 = 54;
		public const int CSP_4x6 = 55;
		public const int CSP_4x8 = 56;
		public const int CSP_4P5x4P5 = 57;
		public const int CSP_4P5x6 = 58;
		public const int CSP_4P5x8 = 59;

		public const int CSP_A5FORMAT = 71;
		public const int CSP_A5X2 = 72;
		public const int CSP_A5_REWIND = 73;

		public const int CSP_A4X5 = 74;		// 卷紙  版面 a5(橫)
		public const int CSP_A4X6 = 75;		// 卷紙  版面 a5(直)
		public const int CSP_A4X8 = 76;		// 卷紙  版面 a5(直) x 2
		public const int CSP_A4X10 = 77;	// 卷紙  版面 a5(橫) x 2
		public const int CSP_A4FORMAT = 78; // 卷紙  版面 a4 x 2
		public const int CSP_A4X5X2 = 79; // 卷紙  版面 a5 x 4
		public const int CSP_A4X5_REWIND = 80; // 卷紙  版面 a5 纏繞

		/// <summary>
		/// Cut-paper codes sit 100 above the matching roll codes where one exists, e.g. CSP_8X10 31
		/// becomes 131.
		/// </summary>
		public const int CSP_8x10_CutPaper = 131;
		public const int CSP_8x12_CutPaper = 132;
		public const int CSP_8x6x2_CutPaper = 139;
		public const int CSP_8x10_50_CutPaper = 151;
		public const int CSP_8x10_75_CutPaper = 152;
		public const int CSP_8x4x3_CutPaper = 153;

		/// <summary>
		/// Duplex front codes add a further 100 to the cut-paper codes, e.g. 131 becomes 231.
		/// </summary>
		public const int CSP_8x10_DuplexCutPaper_F = 231;
		public const int CSP_8x12_DuplexCutPaper_F = 232;
		public const int CSP_8x6x2_DuplexCutPaper_F = 239;
		public const int CSP_8x10_50_DuplexCutPaper_F = 251;
		public const int CSP_8x10_75_DuplexCutPaper_F = 252;
		public const int CSP_8x4x3_DuplexCutPaper_F = 253;

		/// <summary>
		/// Duplex rear codes add another 100 again, e.g. 231 becomes 331.
		/// </summary>
		public const int CSP_8x10_DuplexCutPape_R = 331;
		public const int CSP_8x12_DuplexCutPaper_R = 332;
		public const int CSP_8x6x2_DuplexCutPaper_R = 339;
		public const int CSP_8x10_50_DuplexCutPaper_R = 351;
		public const int CSP_8x10_75_DuplexCutPaper_R = 352;
		public const int CSP_8x4x3_DuplexCutPaper_R = 353;

		/// <summary>
		/// The 4x4 layout follows the same pattern of adding 100: 154, 254 and 354.
		/// </summary>
		public const int CSP_4x4x2x3_CutPaper = 154;
		public const int CSP_4x4x2x3_DuplexCutPaper_F = 254;
		public const int CSP_4x4x2x3_DuplexCutPaper_R = 354;

		/// <summary>
		/// At 360, this is larger than every other code defined in the class.
		/// </summary>
		public const int CSP_MAXPAPER = 360;

	}
}
