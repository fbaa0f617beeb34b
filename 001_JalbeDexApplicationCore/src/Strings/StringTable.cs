/*
 * Holds a fixed set of strings as UTF-8 bytes in one shared byte array and turns them into .NET
 * strings only when first asked for. Every numbered accessor looks in its own slot of a shared
 * string array. On a miss, it calls Decode with that slot number and a hard-coded byte offset and
 * length. Decode turns the byte range into a string, stores it back in the same slot and returns
 * it, so later calls skip decoding. The ranges sit end to end from byte 0 to byte 2343, so both
 * arrays must be assigned, with room for every range and all 338 slots, before the first accessor
 * runs.
 */
using System.Runtime.InteropServices;
using System.Text;
namespace JalbeDex.ApplicationCore.Strings
{
   [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
   internal partial class StringTable
   {
      /// <summary>
      /// Backing bytes for every string, read only by Decode. The accessors' ranges are packed with
      /// no gaps, covering bytes 0 through 2342, so the array needs at least 2343 elements. A
      /// shorter array makes Encoding.GetString throw ArgumentOutOfRangeException for any range
      /// that runs past its end. A null array makes it throw ArgumentNullException. Both happen on
      /// the first miss for the affected index, not at startup.
      /// </summary>
      internal static byte[] data;
      /// <summary>
      /// Decoded strings indexed by accessor number, from 0 to 337, so it needs at least 338 slots.
      /// A null slot means "not decoded yet". Decode fills a slot the first time it is needed, and
      /// nothing in this class clears it again. If the array itself is null, every accessor throws
      /// NullReferenceException on its first read, before Decode is reached.
      /// </summary>
      internal static string[] cache;
      /// <summary>
      /// Slow path shared by all accessors: decodes bytes [offset, offset + length) of data and
      /// caches the result under index. The index and the byte range are independent parameters, so
      /// nothing here checks that a slot gets the right bytes. Each caller must pass its own number
      /// as index, or two accessors could overwrite each other's cached value.
      /// </summary>
      private static string Decode(int index, int offset, int length)
      {
         // Offset and length are byte counts, not character counts. A range must start and end on
         // UTF-8 character boundaries. If a multi-byte character were cut, Encoding.UTF8's default
         // replacement fallback would put U+FFFD characters into the result instead of throwing.
         // GetString never returns null, so the cached value is always non-null after this line.
         string s = Encoding.UTF8.GetString(StringTable.data, offset, length);
         // Stores the result before returning, so the caller's null-coalescing check hits on every
         // later call. No lock is taken. Two threads missing at the same time both decode and both
         // write, and the last write wins. Because both decode the same bytes, callers get strings
         // with the same content, though not always the same instance.
         StringTable.cache[index] = s;
         // Returns the freshly decoded string. Its content matches the value that later calls read
         // from cache[index].
         return s;
      }
      /// <summary>
      /// First entry, covering bytes 0 to 47. At 48 bytes it is the longest range in the table.
      /// </summary>
      public static string String0()
      {
         // The ?? operator only reaches Decode while cache[0] is null. After one successful
         // decode, this call is a plain array read.
         return StringTable.cache[0] ?? StringTable.Decode(0, 0, 48);
      }
      public static string String1()
      {
         // Starts at byte 48, right where String0's range of 0 + 48 ends. Every later offset
         // follows the same chain: previous offset plus previous length.
         return StringTable.cache[1] ?? StringTable.Decode(1, 48, 1);
      }
      public static string String2()
      {
         // Worked chain: 48 + 1 = 49 for this offset, then 49 + 7 = 56 for String3. If a range
         // length is changed, every following offset in the chain must move by the same amount.
         return StringTable.cache[2] ?? StringTable.Decode(2, 49, 7);
      }
      public static string String3()
      {
         return StringTable.cache[3] ?? StringTable.Decode(3, 56, 2);
      }
      public static string String4()
      {
         return StringTable.cache[4] ?? StringTable.Decode(4, 58, 4);
      }
      public static string String5()
      {
         return StringTable.cache[5] ?? StringTable.Decode(5, 62, 4);
      }
      public static string String6()
      {
         return StringTable.cache[6] ?? StringTable.Decode(6, 66, 4);
      }
      public static string String7()
      {
         return StringTable.cache[7] ?? StringTable.Decode(7, 70, 4);
      }
      public static string String8()
      {
         return StringTable.cache[8] ?? StringTable.Decode(8, 74, 4);
      }
      public static string String9()
      {
         // Five bytes from 78 to 82. The next accessor starts at 78 + 5 = 83.
         return StringTable.cache[9] ?? StringTable.Decode(9, 78, 5);
      }
      public static string String10()
      {
         return StringTable.cache[10] ?? StringTable.Decode(10, 83, 6);
      }
      public static string String11()
      {
         return StringTable.cache[11] ?? StringTable.Decode(11, 89, 7);
      }
      public static string String12()
      {
         return StringTable.cache[12] ?? StringTable.Decode(12, 96, 3);
      }
      public static string String13()
      {
         return StringTable.cache[13] ?? StringTable.Decode(13, 99, 4);
      }
      public static string String14()
      {
         return StringTable.cache[14] ?? StringTable.Decode(14, 103, 4);
      }
      public static string String15()
      {
         return StringTable.cache[15] ?? StringTable.Decode(15, 107, 4);
      }
      public static string String16()
      {
         return StringTable.cache[16] ?? StringTable.Decode(16, 111, 4);
      }
      public static string String17()
      {
         return StringTable.cache[17] ?? StringTable.Decode(17, 115, 5);
      }
      public static string String18()
      {
         return StringTable.cache[18] ?? StringTable.Decode(18, 120, 4);
      }
      public static string String19()
      {
         return StringTable.cache[19] ?? StringTable.Decode(19, 124, 4);
      }
      public static string String20()
      {
         return StringTable.cache[20] ?? StringTable.Decode(20, 128, 5);
      }
      public static string String21()
      {
         return StringTable.cache[21] ?? StringTable.Decode(21, 133, 5);
      }
      public static string String22()
      {
         return StringTable.cache[22] ?? StringTable.Decode(22, 138, 4);
      }
      public static string String23()
      {
         return StringTable.cache[23] ?? StringTable.Decode(23, 142, 4);
      }
      public static string String24()
      {
         return StringTable.cache[24] ?? StringTable.Decode(24, 146, 4);
      }
      public static string String25()
      {
         return StringTable.cache[25] ?? StringTable.Decode(25, 150, 4);
      }
      public static string String26()
      {
         return StringTable.cache[26] ?? StringTable.Decode(26, 154, 3);
      }
      public static string String27()
      {
         return StringTable.cache[27] ?? StringTable.Decode(27, 157, 3);
      }
      public static string String28()
      {
         return StringTable.cache[28] ?? StringTable.Decode(28, 160, 3);
      }
      public static string String29()
      {
         // Nine bytes from 163 end at 171, so String30 starts at 163 + 9 = 172. String30's 11
         // bytes then carry the chain to 183 for String31.
         return StringTable.cache[29] ?? StringTable.Decode(29, 163, 9);
      }
      public static string String30()
      {
         return StringTable.cache[30] ?? StringTable.Decode(30, 172, 11);
      }
      public static string String31()
      {
         return StringTable.cache[31] ?? StringTable.Decode(31, 183, 4);
      }
      public static string String32()
      {
         return StringTable.cache[32] ?? StringTable.Decode(32, 187, 4);
      }
      public static string String33()
      {
         return StringTable.cache[33] ?? StringTable.Decode(33, 191, 6);
      }
      public static string String34()
      {
         return StringTable.cache[34] ?? StringTable.Decode(34, 197, 9);
      }
      public static string String35()
      {
         return StringTable.cache[35] ?? StringTable.Decode(35, 206, 3);
      }
      public static string String36()
      {
         return StringTable.cache[36] ?? StringTable.Decode(36, 209, 8);
      }
      public static string String37()
      {
         return StringTable.cache[37] ?? StringTable.Decode(37, 217, 5);
      }
      public static string String38()
      {
         return StringTable.cache[38] ?? StringTable.Decode(38, 222, 5);
      }
      public static string String39()
      {
         return StringTable.cache[39] ?? StringTable.Decode(39, 227, 5);
      }
      public static string String40()
      {
         return StringTable.cache[40] ?? StringTable.Decode(40, 232, 9);
      }
      public static string String41()
      {
         // Eleven bytes from 241 to 251. String42 picks up at 241 + 11 = 252.
         return StringTable.cache[41] ?? StringTable.Decode(41, 241, 11);
      }
      public static string String42()
      {
         return StringTable.cache[42] ?? StringTable.Decode(42, 252, 10);
      }
      public static string String43()
      {
         return StringTable.cache[43] ?? StringTable.Decode(43, 262, 10);
      }
      public static string String44()
      {
         return StringTable.cache[44] ?? StringTable.Decode(44, 272, 10);
      }
      public static string String45()
      {
         return StringTable.cache[45] ?? StringTable.Decode(45, 282, 6);
      }
      public static string String46()
      {
         return StringTable.cache[46] ?? StringTable.Decode(46, 288, 11);
      }
      public static string String47()
      {
         return StringTable.cache[47] ?? StringTable.Decode(47, 299, 14);
      }
      public static string String48()
      {
         return StringTable.cache[48] ?? StringTable.Decode(48, 313, 10);
      }
      public static string String49()
      {
         // Fifteen bytes from 323 stop at 337, so String50 starts at 338. The length passed here
         // is in bytes, so the decoded string can have fewer characters if any are multi-byte in
         // UTF-8.
         return StringTable.cache[49] ?? StringTable.Decode(49, 323, 15);
      }
      public static string String50()
      {
         return StringTable.cache[50] ?? StringTable.Decode(50, 338, 8);
      }
      public static string String51()
      {
         return StringTable.cache[51] ?? StringTable.Decode(51, 346, 7);
      }
      public static string String52()
      {
         return StringTable.cache[52] ?? StringTable.Decode(52, 353, 9);
      }
      public static string String53()
      {
         return StringTable.cache[53] ?? StringTable.Decode(53, 362, 3);
      }
      public static string String54()
      {
         return StringTable.cache[54] ?? StringTable.Decode(54, 365, 4);
      }
      public static string String55()
      {
         return StringTable.cache[55] ?? StringTable.Decode(55, 369, 10);
      }
      public static string String56()
      {
         return StringTable.cache[56] ?? StringTable.Decode(56, 379, 8);
      }
      public static string String57()
      {
         return StringTable.cache[57] ?? StringTable.Decode(57, 387, 11);
      }
      public static string String58()
      {
         return StringTable.cache[58] ?? StringTable.Decode(58, 398, 10);
      }
      public static string String59()
      {
         return StringTable.cache[59] ?? StringTable.Decode(59, 408, 6);
      }
      public static string String60()
      {
         return StringTable.cache[60] ?? StringTable.Decode(60, 414, 5);
      }
      public static string String61()
      {
         return StringTable.cache[61] ?? StringTable.Decode(61, 419, 7);
      }
      public static string String62()
      {
         return StringTable.cache[62] ?? StringTable.Decode(62, 426, 12);
      }
      public static string String63()
      {
         return StringTable.cache[63] ?? StringTable.Decode(63, 438, 6);
      }
      public static string String64()
      {
         return StringTable.cache[64] ?? StringTable.Decode(64, 444, 6);
      }
      public static string String65()
      {
         // Four bytes from 450 end at 453. The next entry begins at 454, the start of a run of
         // one-byte ranges.
         return StringTable.cache[65] ?? StringTable.Decode(65, 450, 4);
      }
      public static string String66()
      {
         // First of 36 consecutive one-byte ranges, String66 through String101, at offsets 454
         // through 489. Each single byte decodes to one character. A lone byte above 0x7F cannot
         // form valid UTF-8, so it would come back as U+FFFD.
         return StringTable.cache[66] ?? StringTable.Decode(66, 454, 1);
      }
      public static string String67()
      {
         return StringTable.cache[67] ?? StringTable.Decode(67, 455, 1);
      }
      public static string String68()
      {
         return StringTable.cache[68] ?? StringTable.Decode(68, 456, 1);
      }
      public static string String69()
      {
         return StringTable.cache[69] ?? StringTable.Decode(69, 457, 1);
      }
      public static string String70()
      {
         return StringTable.cache[70] ?? StringTable.Decode(70, 458, 1);
      }
      public static string String71()
      {
         return StringTable.cache[71] ?? StringTable.Decode(71, 459, 1);
      }
      public static string String72()
      {
         return StringTable.cache[72] ?? StringTable.Decode(72, 460, 1);
      }
      public static string String73()
      {
         return StringTable.cache[73] ?? StringTable.Decode(73, 461, 1);
      }
      public static string String74()
      {
         return StringTable.cache[74] ?? StringTable.Decode(74, 462, 1);
      }
      public static string String75()
      {
         return StringTable.cache[75] ?? StringTable.Decode(75, 463, 1);
      }
      public static string String76()
      {
         return StringTable.cache[76] ?? StringTable.Decode(76, 464, 1);
      }
      public static string String77()
      {
         return StringTable.cache[77] ?? StringTable.Decode(77, 465, 1);
      }
      public static string String78()
      {
         return StringTable.cache[78] ?? StringTable.Decode(78, 466, 1);
      }
      public static string String79()
      {
         return StringTable.cache[79] ?? StringTable.Decode(79, 467, 1);
      }
      public static string String80()
      {
         // Middle of the one-byte run: offset 468 = 454 + (80 − 66), since each entry in the run
         // advances by exactly one byte.
         return StringTable.cache[80] ?? StringTable.Decode(80, 468, 1);
      }
      public static string String81()
      {
         return StringTable.cache[81] ?? StringTable.Decode(81, 469, 1);
      }
      public static string String82()
      {
         return StringTable.cache[82] ?? StringTable.Decode(82, 470, 1);
      }
      public static string String83()
      {
         return StringTable.cache[83] ?? StringTable.Decode(83, 471, 1);
      }
      public static string String84()
      {
         return StringTable.cache[84] ?? StringTable.Decode(84, 472, 1);
      }
      public static string String85()
      {
         return StringTable.cache[85] ?? StringTable.Decode(85, 473, 1);
      }
      public static string String86()
      {
         return StringTable.cache[86] ?? StringTable.Decode(86, 474, 1);
      }
      public static string String87()
      {
         return StringTable.cache[87] ?? StringTable.Decode(87, 475, 1);
      }
      public static string String88()
      {
         return StringTable.cache[88] ?? StringTable.Decode(88, 476, 1);
      }
      public static string String89()
      {
         return StringTable.cache[89] ?? StringTable.Decode(89, 477, 1);
      }
      public static string String90()
      {
         return StringTable.cache[90] ?? StringTable.Decode(90, 478, 1);
      }
      public static string String91()
      {
         return StringTable.cache[91] ?? StringTable.Decode(91, 479, 1);
      }
      public static string String92()
      {
         return StringTable.cache[92] ?? StringTable.Decode(92, 480, 1);
      }
      public static string String93()
      {
         return StringTable.cache[93] ?? StringTable.Decode(93, 481, 1);
      }
      public static string String94()
      {
         return StringTable.cache[94] ?? StringTable.Decode(94, 482, 1);
      }
      public static string String95()
      {
         return StringTable.cache[95] ?? StringTable.Decode(95, 483, 1);
      }
      public static string String96()
      {
         return StringTable.cache[96] ?? StringTable.Decode(96, 484, 1);
      }
      public static string String97()
      {
         return StringTable.cache[97] ?? StringTable.Decode(97, 485, 1);
      }
      public static string String98()
      {
         return StringTable.cache[98] ?? StringTable.Decode(98, 486, 1);
      }
      public static string String99()
      {
         return StringTable.cache[99] ?? StringTable.Decode(99, 487, 1);
      }
      public static string String100()
      {
         return StringTable.cache[100] ?? StringTable.Decode(100, 488, 1);
      }
      public static string String101()
      {
         // Last one-byte entry, at 489. 454 + 35 = 489 confirms the run has 36 entries.
         return StringTable.cache[101] ?? StringTable.Decode(101, 489, 1);
      }
      public static string String102()
      {
         // The run of single bytes ends at 489 + 1 = 490, where this 12-byte range starts. It ends
         // at 501, and String103 takes 13 bytes from 502.
         return StringTable.cache[102] ?? StringTable.Decode(102, 490, 12);
      }
      public static string String103()
      {
         return StringTable.cache[103] ?? StringTable.Decode(103, 502, 13);
      }
      public static string String104()
      {
         return StringTable.cache[104] ?? StringTable.Decode(104, 515, 12);
      }
      public static string String105()
      {
         return StringTable.cache[105] ?? StringTable.Decode(105, 527, 5);
      }
      public static string String106()
      {
         return StringTable.cache[106] ?? StringTable.Decode(106, 532, 8);
      }
      public static string String107()
      {
         // String107 through String116 form a run of ten 8-byte ranges starting at 540. Their ends
         // add up to 540 + 10 × 8 = 620, which is where String117 begins.
         return StringTable.cache[107] ?? StringTable.Decode(107, 540, 8);
      }
      public static string String108()
      {
         return StringTable.cache[108] ?? StringTable.Decode(108, 548, 8);
      }
      public static string String109()
      {
         return StringTable.cache[109] ?? StringTable.Decode(109, 556, 8);
      }
      public static string String110()
      {
         return StringTable.cache[110] ?? StringTable.Decode(110, 564, 8);
      }
      public static string String111()
      {
         return StringTable.cache[111] ?? StringTable.Decode(111, 572, 8);
      }
      public static string String112()
      {
         return StringTable.cache[112] ?? StringTable.Decode(112, 580, 8);
      }
      public static string String113()
      {
         return StringTable.cache[113] ?? StringTable.Decode(113, 588, 8);
      }
      public static string String114()
      {
         return StringTable.cache[114] ?? StringTable.Decode(114, 596, 8);
      }
      public static string String115()
      {
         return StringTable.cache[115] ?? StringTable.Decode(115, 604, 8);
      }
      public static string String116()
      {
         return StringTable.cache[116] ?? StringTable.Decode(116, 612, 8);
      }
      public static string String117()
      {
         // Three bytes at 620 to 622, right after the 8-byte run. String118 starts at 623.
         return StringTable.cache[117] ?? StringTable.Decode(117, 620, 3);
      }
      public static string String118()
      {
         return StringTable.cache[118] ?? StringTable.Decode(118, 623, 9);
      }
      public static string String119()
      {
         return StringTable.cache[119] ?? StringTable.Decode(119, 632, 8);
      }
      public static string String120()
      {
         return StringTable.cache[120] ?? StringTable.Decode(120, 640, 7);
      }
      public static string String121()
      {
         return StringTable.cache[121] ?? StringTable.Decode(121, 647, 6);
      }
      public static string String122()
      {
         // Start of nine 2-byte ranges, String122 through String130, at offsets 653, 655 and
         // onward up to 669.
         return StringTable.cache[122] ?? StringTable.Decode(122, 653, 2);
      }
      public static string String123()
      {
         return StringTable.cache[123] ?? StringTable.Decode(123, 655, 2);
      }
      public static string String124()
      {
         return StringTable.cache[124] ?? StringTable.Decode(124, 657, 2);
      }
      public static string String125()
      {
         return StringTable.cache[125] ?? StringTable.Decode(125, 659, 2);
      }
      public static string String126()
      {
         return StringTable.cache[126] ?? StringTable.Decode(126, 661, 2);
      }
      public static string String127()
      {
         return StringTable.cache[127] ?? StringTable.Decode(127, 663, 2);
      }
      public static string String128()
      {
         return StringTable.cache[128] ?? StringTable.Decode(128, 665, 2);
      }
      public static string String129()
      {
         return StringTable.cache[129] ?? StringTable.Decode(129, 667, 2);
      }
      public static string String130()
      {
         return StringTable.cache[130] ?? StringTable.Decode(130, 669, 2);
      }
      public static string String131()
      {
         // Start of fifteen 3-byte ranges, String131 through String145. The 2-byte run ended at
         // 653 + 9 × 2 = 671, which is this offset. This run ends at 671 + 15 × 3 = 716.
         return StringTable.cache[131] ?? StringTable.Decode(131, 671, 3);
      }
      public static string String132()
      {
         return StringTable.cache[132] ?? StringTable.Decode(132, 674, 3);
      }
      public static string String133()
      {
         return StringTable.cache[133] ?? StringTable.Decode(133, 677, 3);
      }
      public static string String134()
      {
         return StringTable.cache[134] ?? StringTable.Decode(134, 680, 3);
      }
      public static string String135()
      {
         return StringTable.cache[135] ?? StringTable.Decode(135, 683, 3);
      }
      public static string String136()
      {
         return StringTable.cache[136] ?? StringTable.Decode(136, 686, 3);
      }
      public static string String137()
      {
         return StringTable.cache[137] ?? StringTable.Decode(137, 689, 3);
      }
      public static string String138()
      {
         return StringTable.cache[138] ?? StringTable.Decode(138, 692, 3);
      }
      public static string String139()
      {
         return StringTable.cache[139] ?? StringTable.Decode(139, 695, 3);
      }
      public static string String140()
      {
         return StringTable.cache[140] ?? StringTable.Decode(140, 698, 3);
      }
      public static string String141()
      {
         return StringTable.cache[141] ?? StringTable.Decode(141, 701, 3);
      }
      public static string String142()
      {
         return StringTable.cache[142] ?? StringTable.Decode(142, 704, 3);
      }
      public static string String143()
      {
         return StringTable.cache[143] ?? StringTable.Decode(143, 707, 3);
      }
      public static string String144()
      {
         return StringTable.cache[144] ?? StringTable.Decode(144, 710, 3);
      }
      public static string String145()
      {
         return StringTable.cache[145] ?? StringTable.Decode(145, 713, 3);
      }
      public static string String146()
      {
         // Offset 716 closes the 3-byte run computed above. This 8-byte range covers bytes 716 to
         // 723.
         return StringTable.cache[146] ?? StringTable.Decode(146, 716, 8);
      }
      public static string String147()
      {
         return StringTable.cache[147] ?? StringTable.Decode(147, 724, 11);
      }
      public static string String148()
      {
         return StringTable.cache[148] ?? StringTable.Decode(148, 735, 10);
      }
      public static string String149()
      {
         return StringTable.cache[149] ?? StringTable.Decode(149, 745, 11);
      }
      public static string String150()
      {
         return StringTable.cache[150] ?? StringTable.Decode(150, 756, 9);
      }
      public static string String151()
      {
         return StringTable.cache[151] ?? StringTable.Decode(151, 765, 10);
      }
      public static string String152()
      {
         return StringTable.cache[152] ?? StringTable.Decode(152, 775, 8);
      }
      public static string String153()
      {
         return StringTable.cache[153] ?? StringTable.Decode(153, 783, 9);
      }
      public static string String154()
      {
         return StringTable.cache[154] ?? StringTable.Decode(154, 792, 12);
      }
      public static string String155()
      {
         return StringTable.cache[155] ?? StringTable.Decode(155, 804, 15);
      }
      public static string String156()
      {
         return StringTable.cache[156] ?? StringTable.Decode(156, 819, 15);
      }
      public static string String157()
      {
         return StringTable.cache[157] ?? StringTable.Decode(157, 834, 12);
      }
      public static string String158()
      {
         return StringTable.cache[158] ?? StringTable.Decode(158, 846, 14);
      }
      public static string String159()
      {
         // Seventeen bytes from 860 to 876. String160 begins at 860 + 17 = 877.
         return StringTable.cache[159] ?? StringTable.Decode(159, 860, 17);
      }
      public static string String160()
      {
         return StringTable.cache[160] ?? StringTable.Decode(160, 877, 12);
      }
      public static string String161()
      {
         return StringTable.cache[161] ?? StringTable.Decode(161, 889, 11);
      }
      public static string String162()
      {
         return StringTable.cache[162] ?? StringTable.Decode(162, 900, 11);
      }
      public static string String163()
      {
         return StringTable.cache[163] ?? StringTable.Decode(163, 911, 9);
      }
      public static string String164()
      {
         return StringTable.cache[164] ?? StringTable.Decode(164, 920, 16);
      }
      public static string String165()
      {
         // Twenty bytes from 936 to 955. The next offset is 956.
         return StringTable.cache[165] ?? StringTable.Decode(165, 936, 20);
      }
      public static string String166()
      {
         return StringTable.cache[166] ?? StringTable.Decode(166, 956, 10);
      }
      public static string String167()
      {
         return StringTable.cache[167] ?? StringTable.Decode(167, 966, 16);
      }
      public static string String168()
      {
         return StringTable.cache[168] ?? StringTable.Decode(168, 982, 11);
      }
      public static string String169()
      {
         return StringTable.cache[169] ?? StringTable.Decode(169, 993, 12);
      }
      public static string String170()
      {
         // String170 and String171 both take 20 bytes: 1005 + 20 = 1025, then 1025 + 20 = 1045 for
         // String172.
         return StringTable.cache[170] ?? StringTable.Decode(170, 1005, 20);
      }
      public static string String171()
      {
         return StringTable.cache[171] ?? StringTable.Decode(171, 1025, 20);
      }
      public static string String172()
      {
         return StringTable.cache[172] ?? StringTable.Decode(172, 1045, 5);
      }
      public static string String173()
      {
         // One byte at 1050, between String172's five bytes (1045 to 1049) and String174's nine
         // bytes starting at 1051.
         return StringTable.cache[173] ?? StringTable.Decode(173, 1050, 1);
      }
      public static string String174()
      {
         return StringTable.cache[174] ?? StringTable.Decode(174, 1051, 9);
      }
      public static string String175()
      {
         // Another single byte at 1060. 1051 + 9 = 1060 shows that the ranges on both sides stay
         // contiguous.
         return StringTable.cache[175] ?? StringTable.Decode(175, 1060, 1);
      }
      public static string String176()
      {
         return StringTable.cache[176] ?? StringTable.Decode(176, 1061, 10);
      }
      public static string String177()
      {
         return StringTable.cache[177] ?? StringTable.Decode(177, 1071, 5);
      }
      public static string String178()
      {
         return StringTable.cache[178] ?? StringTable.Decode(178, 1076, 1);
      }
      public static string String179()
      {
         return StringTable.cache[179] ?? StringTable.Decode(179, 1077, 5);
      }
      public static string String180()
      {
         return StringTable.cache[180] ?? StringTable.Decode(180, 1082, 5);
      }
      public static string String181()
      {
         return StringTable.cache[181] ?? StringTable.Decode(181, 1087, 5);
      }
      public static string String182()
      {
         return StringTable.cache[182] ?? StringTable.Decode(182, 1092, 5);
      }
      public static string String183()
      {
         return StringTable.cache[183] ?? StringTable.Decode(183, 1097, 5);
      }
      public static string String184()
      {
         return StringTable.cache[184] ?? StringTable.Decode(184, 1102, 7);
      }
      public static string String185()
      {
         return StringTable.cache[185] ?? StringTable.Decode(185, 1109, 13);
      }
      public static string String186()
      {
         return StringTable.cache[186] ?? StringTable.Decode(186, 1122, 6);
      }
      public static string String187()
      {
         return StringTable.cache[187] ?? StringTable.Decode(187, 1128, 9);
      }
      public static string String188()
      {
         return StringTable.cache[188] ?? StringTable.Decode(188, 1137, 5);
      }
      public static string String189()
      {
         return StringTable.cache[189] ?? StringTable.Decode(189, 1142, 5);
      }
      public static string String190()
      {
         return StringTable.cache[190] ?? StringTable.Decode(190, 1147, 9);
      }
      public static string String191()
      {
         return StringTable.cache[191] ?? StringTable.Decode(191, 1156, 4);
      }
      public static string String192()
      {
         return StringTable.cache[192] ?? StringTable.Decode(192, 1160, 4);
      }
      public static string String193()
      {
         return StringTable.cache[193] ?? StringTable.Decode(193, 1164, 7);
      }
      public static string String194()
      {
         return StringTable.cache[194] ?? StringTable.Decode(194, 1171, 3);
      }
      public static string String195()
      {
         return StringTable.cache[195] ?? StringTable.Decode(195, 1174, 9);
      }
      public static string String196()
      {
         // Twenty-three bytes from 1183 to 1205. String197 starts at 1183 + 23 = 1206.
         return StringTable.cache[196] ?? StringTable.Decode(196, 1183, 23);
      }
      public static string String197()
      {
         return StringTable.cache[197] ?? StringTable.Decode(197, 1206, 3);
      }
      public static string String198()
      {
         return StringTable.cache[198] ?? StringTable.Decode(198, 1209, 12);
      }
      public static string String199()
      {
         return StringTable.cache[199] ?? StringTable.Decode(199, 1221, 12);
      }
      public static string String200()
      {
         return StringTable.cache[200] ?? StringTable.Decode(200, 1233, 11);
      }
      public static string String201()
      {
         return StringTable.cache[201] ?? StringTable.Decode(201, 1244, 8);
      }
      public static string String202()
      {
         return StringTable.cache[202] ?? StringTable.Decode(202, 1252, 15);
      }
      public static string String203()
      {
         // Twenty-two bytes from 1267 end at 1288, so String204 starts at 1289.
         return StringTable.cache[203] ?? StringTable.Decode(203, 1267, 22);
      }
      public static string String204()
      {
         return StringTable.cache[204] ?? StringTable.Decode(204, 1289, 9);
      }
      public static string String205()
      {
         return StringTable.cache[205] ?? StringTable.Decode(205, 1298, 15);
      }
      public static string String206()
      {
         return StringTable.cache[206] ?? StringTable.Decode(206, 1313, 11);
      }
      public static string String207()
      {
         return StringTable.cache[207] ?? StringTable.Decode(207, 1324, 12);
      }
      public static string String208()
      {
         return StringTable.cache[208] ?? StringTable.Decode(208, 1336, 9);
      }
      public static string String209()
      {
         return StringTable.cache[209] ?? StringTable.Decode(209, 1345, 12);
      }
      public static string String210()
      {
         return StringTable.cache[210] ?? StringTable.Decode(210, 1357, 10);
      }
      public static string String211()
      {
         return StringTable.cache[211] ?? StringTable.Decode(211, 1367, 12);
      }
      public static string String212()
      {
         return StringTable.cache[212] ?? StringTable.Decode(212, 1379, 10);
      }
      public static string String213()
      {
         return StringTable.cache[213] ?? StringTable.Decode(213, 1389, 12);
      }
      public static string String214()
      {
         return StringTable.cache[214] ?? StringTable.Decode(214, 1401, 7);
      }
      public static string String215()
      {
         return StringTable.cache[215] ?? StringTable.Decode(215, 1408, 10);
      }
      public static string String216()
      {
         return StringTable.cache[216] ?? StringTable.Decode(216, 1418, 8);
      }
      public static string String217()
      {
         return StringTable.cache[217] ?? StringTable.Decode(217, 1426, 8);
      }
      public static string String218()
      {
         return StringTable.cache[218] ?? StringTable.Decode(218, 1434, 8);
      }
      public static string String219()
      {
         return StringTable.cache[219] ?? StringTable.Decode(219, 1442, 8);
      }
      public static string String220()
      {
         return StringTable.cache[220] ?? StringTable.Decode(220, 1450, 7);
      }
      public static string String221()
      {
         // Eighteen bytes starting at 1457. 1457 + 18 = 1475 is String222's offset.
         return StringTable.cache[221] ?? StringTable.Decode(221, 1457, 18);
      }
      public static string String222()
      {
         return StringTable.cache[222] ?? StringTable.Decode(222, 1475, 9);
      }
      public static string String223()
      {
         return StringTable.cache[223] ?? StringTable.Decode(223, 1484, 10);
      }
      public static string String224()
      {
         return StringTable.cache[224] ?? StringTable.Decode(224, 1494, 9);
      }
      public static string String225()
      {
         return StringTable.cache[225] ?? StringTable.Decode(225, 1503, 10);
      }
      public static string String226()
      {
         return StringTable.cache[226] ?? StringTable.Decode(226, 1513, 11);
      }
      public static string String227()
      {
         return StringTable.cache[227] ?? StringTable.Decode(227, 1524, 12);
      }
      public static string String228()
      {
         return StringTable.cache[228] ?? StringTable.Decode(228, 1536, 11);
      }
      public static string String229()
      {
         return StringTable.cache[229] ?? StringTable.Decode(229, 1547, 16);
      }
      public static string String230()
      {
         return StringTable.cache[230] ?? StringTable.Decode(230, 1563, 8);
      }
      public static string String231()
      {
         return StringTable.cache[231] ?? StringTable.Decode(231, 1571, 8);
      }
      public static string String232()
      {
         return StringTable.cache[232] ?? StringTable.Decode(232, 1579, 4);
      }
      public static string String233()
      {
         // Eleven bytes from 1583 to 1593. String234 then takes 13 bytes from 1594 to 1606.
         return StringTable.cache[233] ?? StringTable.Decode(233, 1583, 11);
      }
      public static string String234()
      {
         return StringTable.cache[234] ?? StringTable.Decode(234, 1594, 13);
      }
      public static string String235()
      {
         return StringTable.cache[235] ?? StringTable.Decode(235, 1607, 10);
      }
      public static string String236()
      {
         // First of 24 consecutive 7-byte ranges, String236 through String259. They run from 1617
         // to 1617 + 24 × 7 = 1785, where the 9-byte String260 begins.
         return StringTable.cache[236] ?? StringTable.Decode(236, 1617, 7);
      }
      public static string String237()
      {
         return StringTable.cache[237] ?? StringTable.Decode(237, 1624, 7);
      }
      public static string String238()
      {
         return StringTable.cache[238] ?? StringTable.Decode(238, 1631, 7);
      }
      public static string String239()
      {
         return StringTable.cache[239] ?? StringTable.Decode(239, 1638, 7);
      }
      public static string String240()
      {
         return StringTable.cache[240] ?? StringTable.Decode(240, 1645, 7);
      }
      public static string String241()
      {
         return StringTable.cache[241] ?? StringTable.Decode(241, 1652, 7);
      }
      public static string String242()
      {
         return StringTable.cache[242] ?? StringTable.Decode(242, 1659, 7);
      }
      public static string String243()
      {
         return StringTable.cache[243] ?? StringTable.Decode(243, 1666, 7);
      }
      public static string String244()
      {
         return StringTable.cache[244] ?? StringTable.Decode(244, 1673, 7);
      }
      public static string String245()
      {
         return StringTable.cache[245] ?? StringTable.Decode(245, 1680, 7);
      }
      public static string String246()
      {
         return StringTable.cache[246] ?? StringTable.Decode(246, 1687, 7);
      }
      public static string String247()
      {
         return StringTable.cache[247] ?? StringTable.Decode(247, 1694, 7);
      }
      public static string String248()
      {
         return StringTable.cache[248] ?? StringTable.Decode(248, 1701, 7);
      }
      public static string String249()
      {
         return StringTable.cache[249] ?? StringTable.Decode(249, 1708, 7);
      }
      public static string String250()
      {
         return StringTable.cache[250] ?? StringTable.Decode(250, 1715, 7);
      }
      public static string String251()
      {
         return StringTable.cache[251] ?? StringTable.Decode(251, 1722, 7);
      }
      public static string String252()
      {
         return StringTable.cache[252] ?? StringTable.Decode(252, 1729, 7);
      }
      public static string String253()
      {
         return StringTable.cache[253] ?? StringTable.Decode(253, 1736, 7);
      }
      public static string String254()
      {
         return StringTable.cache[254] ?? StringTable.Decode(254, 1743, 7);
      }
      public static string String255()
      {
         return StringTable.cache[255] ?? StringTable.Decode(255, 1750, 7);
      }
      public static string String256()
      {
         return StringTable.cache[256] ?? StringTable.Decode(256, 1757, 7);
      }
      public static string String257()
      {
         return StringTable.cache[257] ?? StringTable.Decode(257, 1764, 7);
      }
      public static string String258()
      {
         return StringTable.cache[258] ?? StringTable.Decode(258, 1771, 7);
      }
      public static string String259()
      {
         return StringTable.cache[259] ?? StringTable.Decode(259, 1778, 7);
      }
      public static string String260()
      {
         // Nine bytes at 1785 to 1793 break the 7-byte pattern. String261 resumes 7-byte steps at
         // 1794.
         return StringTable.cache[260] ?? StringTable.Decode(260, 1785, 9);
      }
      public static string String261()
      {
         return StringTable.cache[261] ?? StringTable.Decode(261, 1794, 7);
      }
      public static string String262()
      {
         return StringTable.cache[262] ?? StringTable.Decode(262, 1801, 7);
      }
      public static string String263()
      {
         return StringTable.cache[263] ?? StringTable.Decode(263, 1808, 7);
      }
      public static string String264()
      {
         return StringTable.cache[264] ?? StringTable.Decode(264, 1815, 7);
      }
      public static string String265()
      {
         return StringTable.cache[265] ?? StringTable.Decode(265, 1822, 7);
      }
      public static string String266()
      {
         return StringTable.cache[266] ?? StringTable.Decode(266, 1829, 7);
      }
      public static string String267()
      {
         return StringTable.cache[267] ?? StringTable.Decode(267, 1836, 7);
      }
      public static string String268()
      {
         return StringTable.cache[268] ?? StringTable.Decode(268, 1843, 7);
      }
      public static string String269()
      {
         return StringTable.cache[269] ?? StringTable.Decode(269, 1850, 7);
      }
      public static string String270()
      {
         return StringTable.cache[270] ?? StringTable.Decode(270, 1857, 7);
      }
      public static string String271()
      {
         return StringTable.cache[271] ?? StringTable.Decode(271, 1864, 7);
      }
      public static string String272()
      {
         return StringTable.cache[272] ?? StringTable.Decode(272, 1871, 7);
      }
      public static string String273()
      {
         return StringTable.cache[273] ?? StringTable.Decode(273, 1878, 7);
      }
      public static string String274()
      {
         return StringTable.cache[274] ?? StringTable.Decode(274, 1885, 7);
      }
      public static string String275()
      {
         return StringTable.cache[275] ?? StringTable.Decode(275, 1892, 7);
      }
      public static string String276()
      {
         return StringTable.cache[276] ?? StringTable.Decode(276, 1899, 7);
      }
      public static string String277()
      {
         return StringTable.cache[277] ?? StringTable.Decode(277, 1906, 7);
      }
      public static string String278()
      {
         // Within the 7-byte run that starts at String261, offset = 1794 + 7 × (n − 261). For n =
         // 278, that is 1794 + 119 = 1913.
         return StringTable.cache[278] ?? StringTable.Decode(278, 1913, 7);
      }
      public static string String279()
      {
         return StringTable.cache[279] ?? StringTable.Decode(279, 1920, 7);
      }
      public static string String280()
      {
         return StringTable.cache[280] ?? StringTable.Decode(280, 1927, 7);
      }
      public static string String281()
      {
         return StringTable.cache[281] ?? StringTable.Decode(281, 1934, 7);
      }
      public static string String282()
      {
         return StringTable.cache[282] ?? StringTable.Decode(282, 1941, 7);
      }
      public static string String283()
      {
         return StringTable.cache[283] ?? StringTable.Decode(283, 1948, 7);
      }
      public static string String284()
      {
         return StringTable.cache[284] ?? StringTable.Decode(284, 1955, 7);
      }
      public static string String285()
      {
         return StringTable.cache[285] ?? StringTable.Decode(285, 1962, 7);
      }
      public static string String286()
      {
         return StringTable.cache[286] ?? StringTable.Decode(286, 1969, 7);
      }
      public static string String287()
      {
         return StringTable.cache[287] ?? StringTable.Decode(287, 1976, 7);
      }
      public static string String288()
      {
         return StringTable.cache[288] ?? StringTable.Decode(288, 1983, 7);
      }
      public static string String289()
      {
         return StringTable.cache[289] ?? StringTable.Decode(289, 1990, 7);
      }
      public static string String290()
      {
         return StringTable.cache[290] ?? StringTable.Decode(290, 1997, 7);
      }
      public static string String291()
      {
         return StringTable.cache[291] ?? StringTable.Decode(291, 2004, 7);
      }
      public static string String292()
      {
         return StringTable.cache[292] ?? StringTable.Decode(292, 2011, 7);
      }
      public static string String293()
      {
         return StringTable.cache[293] ?? StringTable.Decode(293, 2018, 7);
      }
      public static string String294()
      {
         // The 33 ranges of 7 bytes from String261 to String293 end at 1794 + 231 = 2025.
         // String294 and String295 then take 9 bytes each, ending at 2043.
         return StringTable.cache[294] ?? StringTable.Decode(294, 2025, 9);
      }
      public static string String295()
      {
         return StringTable.cache[295] ?? StringTable.Decode(295, 2034, 9);
      }
      public static string String296()
      {
         // A 7-byte run restarts here at 2043 and covers String296 through String316. Twenty-one
         // entries carry it to 2043 + 147 = 2190.
         return StringTable.cache[296] ?? StringTable.Decode(296, 2043, 7);
      }
      public static string String297()
      {
         return StringTable.cache[297] ?? StringTable.Decode(297, 2050, 7);
      }
      public static string String298()
      {
         return StringTable.cache[298] ?? StringTable.Decode(298, 2057, 7);
      }
      public static string String299()
      {
         return StringTable.cache[299] ?? StringTable.Decode(299, 2064, 7);
      }
      public static string String300()
      {
         return StringTable.cache[300] ?? StringTable.Decode(300, 2071, 7);
      }
      public static string String301()
      {
         return StringTable.cache[301] ?? StringTable.Decode(301, 2078, 7);
      }
      public static string String302()
      {
         return StringTable.cache[302] ?? StringTable.Decode(302, 2085, 7);
      }
      public static string String303()
      {
         return StringTable.cache[303] ?? StringTable.Decode(303, 2092, 7);
      }
      public static string String304()
      {
         return StringTable.cache[304] ?? StringTable.Decode(304, 2099, 7);
      }
      public static string String305()
      {
         return StringTable.cache[305] ?? StringTable.Decode(305, 2106, 7);
      }
      public static string String306()
      {
         return StringTable.cache[306] ?? StringTable.Decode(306, 2113, 7);
      }
      public static string String307()
      {
         return StringTable.cache[307] ?? StringTable.Decode(307, 2120, 7);
      }
      public static string String308()
      {
         return StringTable.cache[308] ?? StringTable.Decode(308, 2127, 7);
      }
      public static string String309()
      {
         return StringTable.cache[309] ?? StringTable.Decode(309, 2134, 7);
      }
      public static string String310()
      {
         return StringTable.cache[310] ?? StringTable.Decode(310, 2141, 7);
      }
      public static string String311()
      {
         return StringTable.cache[311] ?? StringTable.Decode(311, 2148, 7);
      }
      public static string String312()
      {
         return StringTable.cache[312] ?? StringTable.Decode(312, 2155, 7);
      }
      public static string String313()
      {
         return StringTable.cache[313] ?? StringTable.Decode(313, 2162, 7);
      }
      public static string String314()
      {
         return StringTable.cache[314] ?? StringTable.Decode(314, 2169, 7);
      }
      public static string String315()
      {
         return StringTable.cache[315] ?? StringTable.Decode(315, 2176, 7);
      }
      public static string String316()
      {
         return StringTable.cache[316] ?? StringTable.Decode(316, 2183, 7);
      }
      public static string String317()
      {
         // Three 9-byte ranges in a row, String317 through String319, at 2190, 2199 and 2208. They
         // finish at 2217, where the last 7-byte run starts.
         return StringTable.cache[317] ?? StringTable.Decode(317, 2190, 9);
      }
      public static string String318()
      {
         return StringTable.cache[318] ?? StringTable.Decode(318, 2199, 9);
      }
      public static string String319()
      {
         return StringTable.cache[319] ?? StringTable.Decode(319, 2208, 9);
      }
      public static string String320()
      {
         // The final run is String320 through String337, eighteen 7-byte ranges from 2217. The
         // last range starts at 2217 + 17 × 7 = 2336.
         return StringTable.cache[320] ?? StringTable.Decode(320, 2217, 7);
      }
      public static string String321()
      {
         return StringTable.cache[321] ?? StringTable.Decode(321, 2224, 7);
      }
      public static string String322()
      {
         return StringTable.cache[322] ?? StringTable.Decode(322, 2231, 7);
      }
      public static string String323()
      {
         return StringTable.cache[323] ?? StringTable.Decode(323, 2238, 7);
      }
      public static string String324()
      {
         return StringTable.cache[324] ?? StringTable.Decode(324, 2245, 7);
      }
      public static string String325()
      {
         return StringTable.cache[325] ?? StringTable.Decode(325, 2252, 7);
      }
      public static string String326()
      {
         return StringTable.cache[326] ?? StringTable.Decode(326, 2259, 7);
      }
      public static string String327()
      {
         return StringTable.cache[327] ?? StringTable.Decode(327, 2266, 7);
      }
      public static string String328()
      {
         return StringTable.cache[328] ?? StringTable.Decode(328, 2273, 7);
      }
      public static string String329()
      {
         return StringTable.cache[329] ?? StringTable.Decode(329, 2280, 7);
      }
      public static string String330()
      {
         return StringTable.cache[330] ?? StringTable.Decode(330, 2287, 7);
      }
      public static string String331()
      {
         return StringTable.cache[331] ?? StringTable.Decode(331, 2294, 7);
      }
      public static string String332()
      {
         return StringTable.cache[332] ?? StringTable.Decode(332, 2301, 7);
      }
      public static string String333()
      {
         return StringTable.cache[333] ?? StringTable.Decode(333, 2308, 7);
      }
      public static string String334()
      {
         return StringTable.cache[334] ?? StringTable.Decode(334, 2315, 7);
      }
      public static string String335()
      {
         return StringTable.cache[335] ?? StringTable.Decode(335, 2322, 7);
      }
      public static string String336()
      {
         return StringTable.cache[336] ?? StringTable.Decode(336, 2329, 7);
      }
      /// <summary>
      /// Highest index and last range: bytes 2336 to 2342. Slot 337 and byte 2342 set the minimum
      /// sizes of 338 for cache and 2343 for data. A new entry would take index 338 and offset
      /// 2343, and both arrays would have to grow to match.
      /// </summary>
      public static string String337()
      {
         // Like every accessor, this returns the cached string once slot 337 is filled. It decodes
         // only on the first call, or again when a concurrent first call also missed.
         return StringTable.cache[337] ?? StringTable.Decode(337, 2336, 7);
      }
   }
}
