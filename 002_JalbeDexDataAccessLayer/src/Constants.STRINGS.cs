/*
 * Supplies a fixed set of strings by decoding slices of one shared UTF-8 byte array on demand and
 * keeping each result for later calls. The pool array holds the bytes of every string back to
 * back. The cache array holds one slot per accessor, and a slot stays null until that string is
 * first requested. Each numbered accessor checks its slot and, when it is empty, calls Decode with
 * its slot index, byte offset and byte length; Decode builds the string, stores it in the slot and
 * returns it. Both arrays must be assigned before the first accessor runs: pool needs at least
 * 8068 bytes and cache at least 343 slots for the last accessor to succeed.
 */
namespace JalbeDex.DataAccessLayer
{
    using System.Runtime.InteropServices;
    using System.Text;

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]

    internal partial class StringPool
    {
        // Constant strings pool
        internal static byte[] pool;
        /// <summary>
        /// Indexed by accessor number, so StringN reads and writes slot N, and a null slot means
        /// that string has not been decoded yet. The highest index used is 342, so the array needs
        /// a length of at least 343 or that accessor throws IndexOutOfRangeException. Slot
        /// boundaries in pool exist only as the offset and length pairs written into the accessors;
        /// the bytes carry no separators or terminators.
        /// </summary>
        internal static string[] cache;
        /// <summary>
        /// Converts length bytes starting at offset in pool into a string, stores it in
        /// cache[index] and returns it. The first call and every later cached call therefore yield
        /// the same instance. The default UTF8 encoding replaces malformed byte sequences with
        /// U+FFFD rather than throwing. Length counts bytes, so a slice containing multibyte
        /// characters yields fewer chars than its length. No lock guards the slot: two threads
        /// decoding the same index at once each store an equal string, and the later write stays.
        /// </summary>
        private static string Decode(int index, int offset, int length)
        {
            // A null pool makes GetString throw ArgumentNullException, and an offset plus length
            // past its end throws ArgumentOutOfRangeException. In both cases this happens before
            // the slot is written, so the next call tries the decode again.
            string value = Encoding.UTF8.GetString(pool, offset, length);
            // Storing before returning is what turns later calls into a plain array read through
            // the ?? in each accessor. The index passed in must equal the slot that accessor
            // reads. Otherwise its own slot would stay null and it would decode on every call
            // while overwriting another accessor's entry.
            cache[index] = value;
            return value;
        }

        /// <summary>
        /// Entries are laid out contiguously: each offset equals the previous offset plus the
        /// previous length. String0 covers bytes 0 through 31, so String1 must start at 32.
        /// Changing any length means shifting the offset of every later accessor by the same
        /// difference.
        /// </summary>
        public static string String0()
        {
            // The null-coalescing check skips Decode once slot 0 holds a string, so in
            // single-threaded use the UTF-8 conversion runs at most once for this slot.
            return cache[0] ?? Decode(0, 0, 32);
        }

        /// <summary>
        /// Bytes 32 to 63, the second 32-byte entry; 32 + 32 = 64 gives the start of String2.
        /// </summary>
        public static string String1()
        {
            return cache[1] ?? Decode(1, 32, 32);
        }

        /// <summary>
        /// First of seventeen 60-byte entries, String2 through String18. Each starts 60 bytes after
        /// the one before, so String18 sits at 64 + 16 × 60 = 1024.
        /// </summary>
        public static string String2()
        {
            return cache[2] ?? Decode(2, 64, 60);
        }

        /// <summary>
        /// 124 = 64 + 60, the end of String2; this entry covers bytes 124 through 183.
        /// </summary>
        public static string String3()
        {
            return cache[3] ?? Decode(3, 124, 60);
        }

        public static string String4()
        {
            return cache[4] ?? Decode(4, 184, 60);
        }

        /// <summary>
        /// Still inside the 60-byte run: 244 = 64 + 3 × 60, three entries after String2.
        /// </summary>
        public static string String5()
        {
            return cache[5] ?? Decode(5, 244, 60);
        }

        public static string String6()
        {
            return cache[6] ?? Decode(6, 304, 60);
        }

        public static string String7()
        {
            return cache[7] ?? Decode(7, 364, 60);
        }

        public static string String8()
        {
            return cache[8] ?? Decode(8, 424, 60);
        }

        /// <summary>
        /// Midpoint of the 60-byte run: 484 = 64 + 7 × 60, matching String9 being seven entries
        /// after String2.
        /// </summary>
        public static string String9()
        {
            return cache[9] ?? Decode(9, 484, 60);
        }

        public static string String10()
        {
            return cache[10] ?? Decode(10, 544, 60);
        }

        public static string String11()
        {
            return cache[11] ?? Decode(11, 604, 60);
        }

        public static string String12()
        {
            return cache[12] ?? Decode(12, 664, 60);
        }

        /// <summary>
        /// 724 = 64 + 11 × 60; the 60 bytes end at byte 783, and String14 starts at 784.
        /// </summary>
        public static string String13()
        {
            return cache[13] ?? Decode(13, 724, 60);
        }

        public static string String14()
        {
            return cache[14] ?? Decode(14, 784, 60);
        }

        public static string String15()
        {
            return cache[15] ?? Decode(15, 844, 60);
        }

        public static string String16()
        {
            return cache[16] ?? Decode(16, 904, 60);
        }

        public static string String17()
        {
            return cache[17] ?? Decode(17, 964, 60);
        }

        /// <summary>
        /// Last 60-byte entry, bytes 1024 through 1083. 1024 + 60 = 1084 is where the 4-byte
        /// String19 begins and the fixed-width run ends.
        /// </summary>
        public static string String18()
        {
            return cache[18] ?? Decode(18, 1024, 60);
        }

        /// <summary>
        /// From here on lengths vary per entry, so each offset can be checked only by summing: 1084
        /// + 4 = 1088 for String20.
        /// </summary>
        public static string String19()
        {
            return cache[19] ?? Decode(19, 1084, 4);
        }

        /// <summary>
        /// 7 bytes at 1088 run to 1094, so String21 reads from 1095.
        /// </summary>
        public static string String20()
        {
            return cache[20] ?? Decode(20, 1088, 7);
        }

        public static string String21()
        {
            return cache[21] ?? Decode(21, 1095, 8);
        }

        public static string String22()
        {
            return cache[22] ?? Decode(22, 1103, 6);
        }

        public static string String23()
        {
            return cache[23] ?? Decode(23, 1109, 9);
        }

        public static string String24()
        {
            return cache[24] ?? Decode(24, 1118, 9);
        }

        /// <summary>
        /// 11 bytes from 1127 end at 1137; String26 starts at 1138.
        /// </summary>
        public static string String25()
        {
            return cache[25] ?? Decode(25, 1127, 11);
        }

        public static string String26()
        {
            return cache[26] ?? Decode(26, 1138, 9);
        }

        /// <summary>
        /// 1147 = 1138 + 9 from String26; its 2 bytes end at 1148, so String28 starts at 1149.
        /// </summary>
        public static string String27()
        {
            return cache[27] ?? Decode(27, 1147, 2);
        }

        public static string String28()
        {
            return cache[28] ?? Decode(28, 1149, 5);
        }

        public static string String29()
        {
            return cache[29] ?? Decode(29, 1154, 3);
        }

        public static string String30()
        {
            return cache[30] ?? Decode(30, 1157, 7);
        }

        public static string String31()
        {
            return cache[31] ?? Decode(31, 1164, 4);
        }

        public static string String32()
        {
            return cache[32] ?? Decode(32, 1168, 6);
        }

        /// <summary>
        /// 1174 = 1168 + 6 from String32; 11 bytes later String34 begins at 1185.
        /// </summary>
        public static string String33()
        {
            return cache[33] ?? Decode(33, 1174, 11);
        }

        public static string String34()
        {
            return cache[34] ?? Decode(34, 1185, 5);
        }

        public static string String35()
        {
            return cache[35] ?? Decode(35, 1190, 6);
        }

        public static string String36()
        {
            return cache[36] ?? Decode(36, 1196, 5);
        }

        public static string String37()
        {
            return cache[37] ?? Decode(37, 1201, 3);
        }

        public static string String38()
        {
            return cache[38] ?? Decode(38, 1204, 7);
        }

        /// <summary>
        /// A 25-byte entry at 1211. 1211 + 25 = 1236 is where String40 starts, so a change to this
        /// length would misalign every later slice.
        /// </summary>
        public static string String39()
        {
            return cache[39] ?? Decode(39, 1211, 25);
        }

        public static string String40()
        {
            return cache[40] ?? Decode(40, 1236, 9);
        }

        /// <summary>
        /// 19 bytes from 1245; 1245 + 19 = 1264, where the 3-byte String42 starts.
        /// </summary>
        public static string String41()
        {
            return cache[41] ?? Decode(41, 1245, 19);
        }

        public static string String42()
        {
            return cache[42] ?? Decode(42, 1264, 3);
        }

        public static string String43()
        {
            return cache[43] ?? Decode(43, 1267, 8);
        }

        public static string String44()
        {
            return cache[44] ?? Decode(44, 1275, 9);
        }

        public static string String45()
        {
            return cache[45] ?? Decode(45, 1284, 12);
        }

        public static string String46()
        {
            return cache[46] ?? Decode(46, 1296, 10);
        }

        /// <summary>
        /// String47 through String49 are 18, 17 and 16 bytes long: 1306 + 18 = 1324, + 17 = 1341, +
        /// 16 = 1357, matching String50's offset.
        /// </summary>
        public static string String47()
        {
            return cache[47] ?? Decode(47, 1306, 18);
        }

        public static string String48()
        {
            return cache[48] ?? Decode(48, 1324, 17);
        }

        public static string String49()
        {
            return cache[49] ?? Decode(49, 1341, 16);
        }

        public static string String50()
        {
            return cache[50] ?? Decode(50, 1357, 14);
        }

        /// <summary>
        /// String51 to String53 are 10 bytes each, so their offsets step 1371, 1381, 1391, and
        /// String54 starts at 1401.
        /// </summary>
        public static string String51()
        {
            return cache[51] ?? Decode(51, 1371, 10);
        }

        public static string String52()
        {
            return cache[52] ?? Decode(52, 1381, 10);
        }

        public static string String53()
        {
            return cache[53] ?? Decode(53, 1391, 10);
        }

        public static string String54()
        {
            return cache[54] ?? Decode(54, 1401, 14);
        }

        public static string String55()
        {
            return cache[55] ?? Decode(55, 1415, 5);
        }

        public static string String56()
        {
            return cache[56] ?? Decode(56, 1420, 4);
        }

        /// <summary>
        /// 1424 = 1420 + 4 from String56; the 11 bytes end at 1434.
        /// </summary>
        public static string String57()
        {
            return cache[57] ?? Decode(57, 1424, 11);
        }

        public static string String58()
        {
            return cache[58] ?? Decode(58, 1435, 15);
        }

        public static string String59()
        {
            return cache[59] ?? Decode(59, 1450, 6);
        }

        public static string String60()
        {
            return cache[60] ?? Decode(60, 1456, 3);
        }

        /// <summary>
        /// 17 bytes at 1459; 1459 + 17 = 1476 is where String62 starts.
        /// </summary>
        public static string String61()
        {
            return cache[61] ?? Decode(61, 1459, 17);
        }

        public static string String62()
        {
            return cache[62] ?? Decode(62, 1476, 11);
        }

        public static string String63()
        {
            return cache[63] ?? Decode(63, 1487, 18);
        }

        public static string String64()
        {
            return cache[64] ?? Decode(64, 1505, 4);
        }

        public static string String65()
        {
            return cache[65] ?? Decode(65, 1509, 10);
        }

        public static string String66()
        {
            return cache[66] ?? Decode(66, 1519, 8);
        }

        /// <summary>
        /// String67 to String70 (6, 3, 4 and 5 bytes) run from 1527 to 1544: 1527 + 6 = 1533, + 3 =
        /// 1536, + 4 = 1540, + 5 = 1545.
        /// </summary>
        public static string String67()
        {
            return cache[67] ?? Decode(67, 1527, 6);
        }

        public static string String68()
        {
            return cache[68] ?? Decode(68, 1533, 3);
        }

        public static string String69()
        {
            return cache[69] ?? Decode(69, 1536, 4);
        }

        public static string String70()
        {
            return cache[70] ?? Decode(70, 1540, 5);
        }

        /// <summary>
        /// 20 bytes from 1545 end at 1564. The next two accessors then take one byte at 1565 and
        /// six bytes at 1566.
        /// </summary>
        public static string String71()
        {
            return cache[71] ?? Decode(71, 1545, 20);
        }

        /// <summary>
        /// A single byte at 1565 decodes to exactly one char. A lone byte is either an ASCII
        /// character or an invalid sequence that UTF8 turns into U+FFFD.
        /// </summary>
        public static string String72()
        {
            return cache[72] ?? Decode(72, 1565, 1);
        }

        public static string String73()
        {
            return cache[73] ?? Decode(73, 1566, 6);
        }

        /// <summary>
        /// One byte at 1572, the byte just before offset 1573, which String75 and String76 share.
        /// </summary>
        public static string String74()
        {
            return cache[74] ?? Decode(74, 1572, 1);
        }

        /// <summary>
        /// Length 0 makes GetString return an empty string, and that non-null result is cached like
        /// any other. The entry consumes no bytes, so String76 starts at the same offset, 1573 + 0
        /// = 1573.
        /// </summary>
        public static string String75()
        {
            return cache[75] ?? Decode(75, 1573, 0);
        }

        public static string String76()
        {
            return cache[76] ?? Decode(76, 1573, 4);
        }

        public static string String77()
        {
            return cache[77] ?? Decode(77, 1577, 5);
        }

        /// <summary>
        /// A 106-byte entry from 1582 through 1687. Long entries like this sit between short ones,
        /// so no fixed stride could replace the explicit offsets; 1582 + 106 = 1688 for String79.
        /// </summary>
        public static string String78()
        {
            return cache[78] ?? Decode(78, 1582, 106);
        }

        public static string String79()
        {
            return cache[79] ?? Decode(79, 1688, 35);
        }

        /// <summary>
        /// 160 bytes at 1723 end at 1882, which puts String81 at 1723 + 160 = 1883.
        /// </summary>
        public static string String80()
        {
            return cache[80] ?? Decode(80, 1723, 160);
        }

        public static string String81()
        {
            return cache[81] ?? Decode(81, 1883, 4);
        }

        public static string String82()
        {
            return cache[82] ?? Decode(82, 1887, 6);
        }

        public static string String83()
        {
            return cache[83] ?? Decode(83, 1893, 26);
        }

        public static string String84()
        {
            return cache[84] ?? Decode(84, 1919, 30);
        }

        /// <summary>
        /// 73 bytes at 1949; 1949 + 73 = 2022, the offset of String86.
        /// </summary>
        public static string String85()
        {
            return cache[85] ?? Decode(85, 1949, 73);
        }

        public static string String86()
        {
            return cache[86] ?? Decode(86, 2022, 5);
        }

        /// <summary>
        /// 54 bytes from 2027 end at 2080; String88 starts at 2081.
        /// </summary>
        public static string String87()
        {
            return cache[87] ?? Decode(87, 2027, 54);
        }

        public static string String88()
        {
            return cache[88] ?? Decode(88, 2081, 27);
        }

        public static string String89()
        {
            return cache[89] ?? Decode(89, 2108, 4);
        }

        public static string String90()
        {
            return cache[90] ?? Decode(90, 2112, 72);
        }

        public static string String91()
        {
            return cache[91] ?? Decode(91, 2184, 56);
        }

        public static string String92()
        {
            return cache[92] ?? Decode(92, 2240, 23);
        }

        /// <summary>
        /// 101 bytes from 2263 end at 2363, and String94 follows at 2364.
        /// </summary>
        public static string String93()
        {
            return cache[93] ?? Decode(93, 2263, 101);
        }

        public static string String94()
        {
            return cache[94] ?? Decode(94, 2364, 56);
        }

        public static string String95()
        {
            return cache[95] ?? Decode(95, 2420, 26);
        }

        public static string String96()
        {
            return cache[96] ?? Decode(96, 2446, 8);
        }

        public static string String97()
        {
            return cache[97] ?? Decode(97, 2454, 17);
        }

        public static string String98()
        {
            return cache[98] ?? Decode(98, 2471, 4);
        }

        public static string String99()
        {
            return cache[99] ?? Decode(99, 2475, 14);
        }

        /// <summary>
        /// 21 bytes at 2489; 2489 + 21 = 2510 for String101, whose 32 bytes lead to 2542 for
        /// String102.
        /// </summary>
        public static string String100()
        {
            return cache[100] ?? Decode(100, 2489, 21);
        }

        public static string String101()
        {
            return cache[101] ?? Decode(101, 2510, 32);
        }

        public static string String102()
        {
            return cache[102] ?? Decode(102, 2542, 47);
        }

        /// <summary>
        /// 51 bytes from 2589 end at 2639; String104 opens at 2640.
        /// </summary>
        public static string String103()
        {
            return cache[103] ?? Decode(103, 2589, 51);
        }

        public static string String104()
        {
            return cache[104] ?? Decode(104, 2640, 10);
        }

        public static string String105()
        {
            return cache[105] ?? Decode(105, 2650, 15);
        }

        public static string String106()
        {
            return cache[106] ?? Decode(106, 2665, 16);
        }

        public static string String107()
        {
            return cache[107] ?? Decode(107, 2681, 6);
        }

        public static string String108()
        {
            return cache[108] ?? Decode(108, 2687, 8);
        }

        /// <summary>
        /// 43 bytes at 2695 end at 2737; String110 then takes 2 bytes at 2738.
        /// </summary>
        public static string String109()
        {
            return cache[109] ?? Decode(109, 2695, 43);
        }

        public static string String110()
        {
            return cache[110] ?? Decode(110, 2738, 2);
        }

        /// <summary>
        /// String111 and String112 are one byte each, at 2740 and 2741, so String113 begins at
        /// 2742.
        /// </summary>
        public static string String111()
        {
            return cache[111] ?? Decode(111, 2740, 1);
        }

        public static string String112()
        {
            return cache[112] ?? Decode(112, 2741, 1);
        }

        public static string String113()
        {
            return cache[113] ?? Decode(113, 2742, 58);
        }

        public static string String114()
        {
            return cache[114] ?? Decode(114, 2800, 11);
        }

        public static string String115()
        {
            return cache[115] ?? Decode(115, 2811, 7);
        }

        public static string String116()
        {
            return cache[116] ?? Decode(116, 2818, 4);
        }

        public static string String117()
        {
            return cache[117] ?? Decode(117, 2822, 2);
        }

        public static string String118()
        {
            return cache[118] ?? Decode(118, 2824, 3);
        }

        /// <summary>
        /// 37 bytes from 2827; 2827 + 37 = 2864 for String120.
        /// </summary>
        public static string String119()
        {
            return cache[119] ?? Decode(119, 2827, 37);
        }

        public static string String120()
        {
            return cache[120] ?? Decode(120, 2864, 3);
        }

        public static string String121()
        {
            return cache[121] ?? Decode(121, 2867, 6);
        }

        public static string String122()
        {
            return cache[122] ?? Decode(122, 2873, 14);
        }

        /// <summary>
        /// 45 bytes at 2887; String124 follows at 2887 + 45 = 2932.
        /// </summary>
        public static string String123()
        {
            return cache[123] ?? Decode(123, 2887, 45);
        }

        public static string String124()
        {
            return cache[124] ?? Decode(124, 2932, 6);
        }

        public static string String125()
        {
            return cache[125] ?? Decode(125, 2938, 6);
        }

        public static string String126()
        {
            return cache[126] ?? Decode(126, 2944, 4);
        }

        public static string String127()
        {
            return cache[127] ?? Decode(127, 2948, 15);
        }

        public static string String128()
        {
            return cache[128] ?? Decode(128, 2963, 4);
        }

        /// <summary>
        /// String129 through String133 hold 67, 50, 89, 47 and 66 bytes. Their offsets run 2967,
        /// 3034, 3084, 3173, 3220, and the last one ends at 3286, where String134 starts.
        /// </summary>
        public static string String129()
        {
            return cache[129] ?? Decode(129, 2967, 67);
        }

        public static string String130()
        {
            return cache[130] ?? Decode(130, 3034, 50);
        }

        public static string String131()
        {
            return cache[131] ?? Decode(131, 3084, 89);
        }

        public static string String132()
        {
            return cache[132] ?? Decode(132, 3173, 47);
        }

        public static string String133()
        {
            return cache[133] ?? Decode(133, 3220, 66);
        }

        public static string String134()
        {
            return cache[134] ?? Decode(134, 3286, 5);
        }

        public static string String135()
        {
            return cache[135] ?? Decode(135, 3291, 29);
        }

        public static string String136()
        {
            return cache[136] ?? Decode(136, 3320, 39);
        }

        public static string String137()
        {
            return cache[137] ?? Decode(137, 3359, 31);
        }

        /// <summary>
        /// 2 bytes at 3390; 3390 + 2 = 3392 for String139.
        /// </summary>
        public static string String138()
        {
            return cache[138] ?? Decode(138, 3390, 2);
        }

        public static string String139()
        {
            return cache[139] ?? Decode(139, 3392, 15);
        }

        public static string String140()
        {
            return cache[140] ?? Decode(140, 3407, 6);
        }

        public static string String141()
        {
            return cache[141] ?? Decode(141, 3413, 5);
        }

        public static string String142()
        {
            return cache[142] ?? Decode(142, 3418, 10);
        }

        public static string String143()
        {
            return cache[143] ?? Decode(143, 3428, 7);
        }

        /// <summary>
        /// 28 bytes from 3435 end at 3462; String145 starts at 3463.
        /// </summary>
        public static string String144()
        {
            return cache[144] ?? Decode(144, 3435, 28);
        }

        public static string String145()
        {
            return cache[145] ?? Decode(145, 3463, 35);
        }

        public static string String146()
        {
            return cache[146] ?? Decode(146, 3498, 26);
        }

        public static string String147()
        {
            return cache[147] ?? Decode(147, 3524, 33);
        }

        public static string String148()
        {
            return cache[148] ?? Decode(148, 3557, 39);
        }

        public static string String149()
        {
            return cache[149] ?? Decode(149, 3596, 29);
        }

        public static string String150()
        {
            return cache[150] ?? Decode(150, 3625, 14);
        }

        /// <summary>
        /// 196 bytes starting at 3639; 3639 + 196 = 3835, the offset String152 uses. Length is a
        /// byte count, so the decoded string may hold fewer than 196 chars.
        /// </summary>
        public static string String151()
        {
            return cache[151] ?? Decode(151, 3639, 196);
        }

        /// <summary>
        /// 40 bytes at 3835, then String153's 43 bytes at 3875, ending at 3917.
        /// </summary>
        public static string String152()
        {
            return cache[152] ?? Decode(152, 3835, 40);
        }

        public static string String153()
        {
            return cache[153] ?? Decode(153, 3875, 43);
        }

        public static string String154()
        {
            return cache[154] ?? Decode(154, 3918, 8);
        }

        public static string String155()
        {
            return cache[155] ?? Decode(155, 3926, 10);
        }

        public static string String156()
        {
            return cache[156] ?? Decode(156, 3936, 5);
        }

        public static string String157()
        {
            return cache[157] ?? Decode(157, 3941, 13);
        }

        public static string String158()
        {
            return cache[158] ?? Decode(158, 3954, 20);
        }

        public static string String159()
        {
            return cache[159] ?? Decode(159, 3974, 11);
        }

        public static string String160()
        {
            return cache[160] ?? Decode(160, 3985, 27);
        }

        /// <summary>
        /// 9 bytes at 4012; 4012 + 9 = 4021 for String162.
        /// </summary>
        public static string String161()
        {
            return cache[161] ?? Decode(161, 4012, 9);
        }

        public static string String162()
        {
            return cache[162] ?? Decode(162, 4021, 14);
        }

        public static string String163()
        {
            return cache[163] ?? Decode(163, 4035, 11);
        }

        public static string String164()
        {
            return cache[164] ?? Decode(164, 4046, 18);
        }

        public static string String165()
        {
            return cache[165] ?? Decode(165, 4064, 20);
        }

        /// <summary>
        /// String166 through String180 are each 32 to 45 bytes long. Each offset is still just the
        /// prior one plus its length, for example 4084 + 32 = 4116 for String167.
        /// </summary>
        public static string String166()
        {
            return cache[166] ?? Decode(166, 4084, 32);
        }

        public static string String167()
        {
            return cache[167] ?? Decode(167, 4116, 35);
        }

        public static string String168()
        {
            return cache[168] ?? Decode(168, 4151, 40);
        }

        public static string String169()
        {
            return cache[169] ?? Decode(169, 4191, 35);
        }

        public static string String170()
        {
            return cache[170] ?? Decode(170, 4226, 37);
        }

        public static string String171()
        {
            return cache[171] ?? Decode(171, 4263, 42);
        }

        public static string String172()
        {
            return cache[172] ?? Decode(172, 4305, 33);
        }

        public static string String173()
        {
            return cache[173] ?? Decode(173, 4338, 35);
        }

        /// <summary>
        /// 4373 = 4338 + 35 from String173; 40 bytes later String175 starts at 4413.
        /// </summary>
        public static string String174()
        {
            return cache[174] ?? Decode(174, 4373, 40);
        }

        public static string String175()
        {
            return cache[175] ?? Decode(175, 4413, 32);
        }

        public static string String176()
        {
            return cache[176] ?? Decode(176, 4445, 34);
        }

        public static string String177()
        {
            return cache[177] ?? Decode(177, 4479, 39);
        }

        public static string String178()
        {
            return cache[178] ?? Decode(178, 4518, 37);
        }

        public static string String179()
        {
            return cache[179] ?? Decode(179, 4555, 40);
        }

        /// <summary>
        /// 45 bytes at 4595 end at 4639; String181 begins at 4640.
        /// </summary>
        public static string String180()
        {
            return cache[180] ?? Decode(180, 4595, 45);
        }

        public static string String181()
        {
            return cache[181] ?? Decode(181, 4640, 29);
        }

        public static string String182()
        {
            return cache[182] ?? Decode(182, 4669, 21);
        }

        public static string String183()
        {
            return cache[183] ?? Decode(183, 4690, 22);
        }

        /// <summary>
        /// String184 and String185 are 4 bytes each, at 4712 and 4716; String186 follows at 4720.
        /// </summary>
        public static string String184()
        {
            return cache[184] ?? Decode(184, 4712, 4);
        }

        public static string String185()
        {
            return cache[185] ?? Decode(185, 4716, 4);
        }

        public static string String186()
        {
            return cache[186] ?? Decode(186, 4720, 3);
        }

        public static string String187()
        {
            return cache[187] ?? Decode(187, 4723, 25);
        }

        public static string String188()
        {
            return cache[188] ?? Decode(188, 4748, 15);
        }

        public static string String189()
        {
            return cache[189] ?? Decode(189, 4763, 14);
        }

        /// <summary>
        /// String190 through String193 are consecutive long entries of 96, 103, 106 and 109 bytes.
        /// The offsets run 4777 + 96 = 4873, + 103 = 4976, + 106 = 5082, + 109 = 5191, where the
        /// one-byte String194 starts.
        /// </summary>
        public static string String190()
        {
            return cache[190] ?? Decode(190, 4777, 96);
        }

        public static string String191()
        {
            return cache[191] ?? Decode(191, 4873, 103);
        }

        public static string String192()
        {
            return cache[192] ?? Decode(192, 4976, 106);
        }

        public static string String193()
        {
            return cache[193] ?? Decode(193, 5082, 109);
        }

        public static string String194()
        {
            return cache[194] ?? Decode(194, 5191, 1);
        }

        /// <summary>
        /// The longest entry, 218 bytes spanning 5192 through 5409; String196 starts at 5410.
        /// </summary>
        public static string String195()
        {
            return cache[195] ?? Decode(195, 5192, 218);
        }

        public static string String196()
        {
            return cache[196] ?? Decode(196, 5410, 4);
        }

        /// <summary>
        /// 133 bytes at 5414 = 5410 + 4; it ends at 5546, one byte before String198 begins at 5547.
        /// </summary>
        public static string String197()
        {
            return cache[197] ?? Decode(197, 5414, 133);
        }

        public static string String198()
        {
            return cache[198] ?? Decode(198, 5547, 117);
        }

        /// <summary>
        /// 2 bytes at 5664; 5664 + 2 = 5666, the offset of String200.
        /// </summary>
        public static string String199()
        {
            return cache[199] ?? Decode(199, 5664, 2);
        }

        public static string String200()
        {
            return cache[200] ?? Decode(200, 5666, 21);
        }

        public static string String201()
        {
            return cache[201] ?? Decode(201, 5687, 10);
        }

        public static string String202()
        {
            return cache[202] ?? Decode(202, 5697, 16);
        }

        public static string String203()
        {
            return cache[203] ?? Decode(203, 5713, 24);
        }

        public static string String204()
        {
            return cache[204] ?? Decode(204, 5737, 10);
        }

        public static string String205()
        {
            return cache[205] ?? Decode(205, 5747, 25);
        }

        public static string String206()
        {
            return cache[206] ?? Decode(206, 5772, 7);
        }

        public static string String207()
        {
            return cache[207] ?? Decode(207, 5779, 11);
        }

        public static string String208()
        {
            return cache[208] ?? Decode(208, 5790, 18);
        }

        /// <summary>
        /// String209 to String211 hold 77, 75 and 62 bytes: 5808 + 77 = 5885, + 75 = 5960, + 62 =
        /// 6022.
        /// </summary>
        public static string String209()
        {
            return cache[209] ?? Decode(209, 5808, 77);
        }

        public static string String210()
        {
            return cache[210] ?? Decode(210, 5885, 75);
        }

        public static string String211()
        {
            return cache[211] ?? Decode(211, 5960, 62);
        }

        /// <summary>
        /// Another single-byte entry, at 6022; 6022 + 1 = 6023 starts String213.
        /// </summary>
        public static string String212()
        {
            return cache[212] ?? Decode(212, 6022, 1);
        }

        public static string String213()
        {
            return cache[213] ?? Decode(213, 6023, 17);
        }

        public static string String214()
        {
            return cache[214] ?? Decode(214, 6040, 10);
        }

        public static string String215()
        {
            return cache[215] ?? Decode(215, 6050, 36);
        }

        public static string String216()
        {
            return cache[216] ?? Decode(216, 6086, 15);
        }

        public static string String217()
        {
            return cache[217] ?? Decode(217, 6101, 12);
        }

        public static string String218()
        {
            return cache[218] ?? Decode(218, 6113, 16);
        }

        public static string String219()
        {
            return cache[219] ?? Decode(219, 6129, 7);
        }

        public static string String220()
        {
            return cache[220] ?? Decode(220, 6136, 9);
        }

        /// <summary>
        /// 2 bytes at 6145, then 4 bytes at 6147 for String222 and 7 bytes at 6151 for String223.
        /// </summary>
        public static string String221()
        {
            return cache[221] ?? Decode(221, 6145, 2);
        }

        public static string String222()
        {
            return cache[222] ?? Decode(222, 6147, 4);
        }

        public static string String223()
        {
            return cache[223] ?? Decode(223, 6151, 7);
        }

        public static string String224()
        {
            return cache[224] ?? Decode(224, 6158, 14);
        }

        public static string String225()
        {
            return cache[225] ?? Decode(225, 6172, 15);
        }

        public static string String226()
        {
            return cache[226] ?? Decode(226, 6187, 15);
        }

        public static string String227()
        {
            return cache[227] ?? Decode(227, 6202, 16);
        }

        public static string String228()
        {
            return cache[228] ?? Decode(228, 6218, 10);
        }

        public static string String229()
        {
            return cache[229] ?? Decode(229, 6228, 16);
        }

        public static string String230()
        {
            return cache[230] ?? Decode(230, 6244, 14);
        }

        public static string String231()
        {
            return cache[231] ?? Decode(231, 6258, 12);
        }

        public static string String232()
        {
            return cache[232] ?? Decode(232, 6270, 18);
        }

        /// <summary>
        /// 13 bytes at 6288; 6288 + 13 = 6301 for String234, whose 46 bytes reach 6346.
        /// </summary>
        public static string String233()
        {
            return cache[233] ?? Decode(233, 6288, 13);
        }

        public static string String234()
        {
            return cache[234] ?? Decode(234, 6301, 46);
        }

        /// <summary>
        /// 114 bytes from 6347 end at 6460, so String236 begins at 6461. The short entries that
        /// follow (3, 1, 6, 6, 8 and 1 bytes) then advance the offset to 6486 by String242.
        /// </summary>
        public static string String235()
        {
            return cache[235] ?? Decode(235, 6347, 114);
        }

        public static string String236()
        {
            return cache[236] ?? Decode(236, 6461, 3);
        }

        public static string String237()
        {
            return cache[237] ?? Decode(237, 6464, 1);
        }

        public static string String238()
        {
            return cache[238] ?? Decode(238, 6465, 6);
        }

        public static string String239()
        {
            return cache[239] ?? Decode(239, 6471, 6);
        }

        public static string String240()
        {
            return cache[240] ?? Decode(240, 6477, 8);
        }

        public static string String241()
        {
            return cache[241] ?? Decode(241, 6485, 1);
        }

        public static string String242()
        {
            return cache[242] ?? Decode(242, 6486, 3);
        }

        public static string String243()
        {
            return cache[243] ?? Decode(243, 6489, 6);
        }

        public static string String244()
        {
            return cache[244] ?? Decode(244, 6495, 6);
        }

        /// <summary>
        /// 3 bytes at 6501; String246 takes 2 bytes at 6504, and String247 takes 7 bytes at 6506.
        /// </summary>
        public static string String245()
        {
            return cache[245] ?? Decode(245, 6501, 3);
        }

        public static string String246()
        {
            return cache[246] ?? Decode(246, 6504, 2);
        }

        public static string String247()
        {
            return cache[247] ?? Decode(247, 6506, 7);
        }

        public static string String248()
        {
            return cache[248] ?? Decode(248, 6513, 3);
        }

        public static string String249()
        {
            return cache[249] ?? Decode(249, 6516, 13);
        }

        public static string String250()
        {
            return cache[250] ?? Decode(250, 6529, 7);
        }

        /// <summary>
        /// 23 bytes from 6536 end at 6558; String252 starts at 6559.
        /// </summary>
        public static string String251()
        {
            return cache[251] ?? Decode(251, 6536, 23);
        }

        public static string String252()
        {
            return cache[252] ?? Decode(252, 6559, 9);
        }

        public static string String253()
        {
            return cache[253] ?? Decode(253, 6568, 18);
        }

        public static string String254()
        {
            return cache[254] ?? Decode(254, 6586, 9);
        }

        public static string String255()
        {
            return cache[255] ?? Decode(255, 6595, 17);
        }

        public static string String256()
        {
            return cache[256] ?? Decode(256, 6612, 18);
        }

        public static string String257()
        {
            return cache[257] ?? Decode(257, 6630, 11);
        }

        public static string String258()
        {
            return cache[258] ?? Decode(258, 6641, 13);
        }

        public static string String259()
        {
            return cache[259] ?? Decode(259, 6654, 12);
        }

        public static string String260()
        {
            return cache[260] ?? Decode(260, 6666, 16);
        }

        public static string String261()
        {
            return cache[261] ?? Decode(261, 6682, 18);
        }

        /// <summary>
        /// 23 bytes at 6700; 6700 + 23 = 6723 for String263.
        /// </summary>
        public static string String262()
        {
            return cache[262] ?? Decode(262, 6700, 23);
        }

        /// <summary>
        /// String263 through String265 are 15 bytes each, so the offsets step 6723, 6738, 6753, and
        /// String266 begins at 6768.
        /// </summary>
        public static string String263()
        {
            return cache[263] ?? Decode(263, 6723, 15);
        }

        public static string String264()
        {
            return cache[264] ?? Decode(264, 6738, 15);
        }

        public static string String265()
        {
            return cache[265] ?? Decode(265, 6753, 15);
        }

        public static string String266()
        {
            return cache[266] ?? Decode(266, 6768, 13);
        }

        public static string String267()
        {
            return cache[267] ?? Decode(267, 6781, 12);
        }

        public static string String268()
        {
            return cache[268] ?? Decode(268, 6793, 19);
        }

        public static string String269()
        {
            return cache[269] ?? Decode(269, 6812, 9);
        }

        public static string String270()
        {
            return cache[270] ?? Decode(270, 6821, 9);
        }

        public static string String271()
        {
            return cache[271] ?? Decode(271, 6830, 8);
        }

        public static string String272()
        {
            return cache[272] ?? Decode(272, 6838, 10);
        }

        public static string String273()
        {
            return cache[273] ?? Decode(273, 6848, 11);
        }

        public static string String274()
        {
            return cache[274] ?? Decode(274, 6859, 18);
        }

        /// <summary>
        /// 20 bytes at 6877; String276 starts at 6897.
        /// </summary>
        public static string String275()
        {
            return cache[275] ?? Decode(275, 6877, 20);
        }

        public static string String276()
        {
            return cache[276] ?? Decode(276, 6897, 9);
        }

        public static string String277()
        {
            return cache[277] ?? Decode(277, 6906, 23);
        }

        public static string String278()
        {
            return cache[278] ?? Decode(278, 6929, 13);
        }

        public static string String279()
        {
            return cache[279] ?? Decode(279, 6942, 20);
        }

        public static string String280()
        {
            return cache[280] ?? Decode(280, 6962, 15);
        }

        public static string String281()
        {
            return cache[281] ?? Decode(281, 6977, 9);
        }

        public static string String282()
        {
            return cache[282] ?? Decode(282, 6986, 8);
        }

        public static string String283()
        {
            return cache[283] ?? Decode(283, 6994, 7);
        }

        public static string String284()
        {
            return cache[284] ?? Decode(284, 7001, 9);
        }

        public static string String285()
        {
            return cache[285] ?? Decode(285, 7010, 6);
        }

        /// <summary>
        /// 19 bytes from 7016 end at 7034; String287 begins at 7035.
        /// </summary>
        public static string String286()
        {
            return cache[286] ?? Decode(286, 7016, 19);
        }

        public static string String287()
        {
            return cache[287] ?? Decode(287, 7035, 10);
        }

        public static string String288()
        {
            return cache[288] ?? Decode(288, 7045, 19);
        }

        /// <summary>
        /// String289 and String290 are 21 bytes each, at 7064 and 7085, and String291 follows at
        /// 7106.
        /// </summary>
        public static string String289()
        {
            return cache[289] ?? Decode(289, 7064, 21);
        }

        public static string String290()
        {
            return cache[290] ?? Decode(290, 7085, 21);
        }

        public static string String291()
        {
            return cache[291] ?? Decode(291, 7106, 23);
        }

        public static string String292()
        {
            return cache[292] ?? Decode(292, 7129, 6);
        }

        public static string String293()
        {
            return cache[293] ?? Decode(293, 7135, 11);
        }

        public static string String294()
        {
            return cache[294] ?? Decode(294, 7146, 13);
        }

        /// <summary>
        /// 3 bytes at 7159; 7159 + 3 = 7162 for String296.
        /// </summary>
        public static string String295()
        {
            return cache[295] ?? Decode(295, 7159, 3);
        }

        public static string String296()
        {
            return cache[296] ?? Decode(296, 7162, 14);
        }

        public static string String297()
        {
            return cache[297] ?? Decode(297, 7176, 6);
        }

        public static string String298()
        {
            return cache[298] ?? Decode(298, 7182, 15);
        }

        /// <summary>
        /// String299 and String300 are both 17 bytes, at 7197 and 7214; String301 starts at 7231.
        /// </summary>
        public static string String299()
        {
            return cache[299] ?? Decode(299, 7197, 17);
        }

        public static string String300()
        {
            return cache[300] ?? Decode(300, 7214, 17);
        }

        public static string String301()
        {
            return cache[301] ?? Decode(301, 7231, 19);
        }

        public static string String302()
        {
            return cache[302] ?? Decode(302, 7250, 6);
        }

        public static string String303()
        {
            return cache[303] ?? Decode(303, 7256, 15);
        }

        public static string String304()
        {
            return cache[304] ?? Decode(304, 7271, 17);
        }

        public static string String305()
        {
            return cache[305] ?? Decode(305, 7288, 17);
        }

        public static string String306()
        {
            return cache[306] ?? Decode(306, 7305, 19);
        }

        /// <summary>
        /// Two 2-byte entries sit back to back at 7324 and 7326; 7326 + 2 = 7328 is String309's
        /// offset.
        /// </summary>
        public static string String307()
        {
            return cache[307] ?? Decode(307, 7324, 2);
        }

        public static string String308()
        {
            return cache[308] ?? Decode(308, 7326, 2);
        }

        public static string String309()
        {
            return cache[309] ?? Decode(309, 7328, 11);
        }

        public static string String310()
        {
            return cache[310] ?? Decode(310, 7339, 4);
        }

        /// <summary>
        /// 4 bytes at 7343, following String310's 4 bytes at 7339; String312 starts at 7347.
        /// </summary>
        public static string String311()
        {
            return cache[311] ?? Decode(311, 7343, 4);
        }

        public static string String312()
        {
            return cache[312] ?? Decode(312, 7347, 13);
        }

        public static string String313()
        {
            return cache[313] ?? Decode(313, 7360, 12);
        }

        public static string String314()
        {
            return cache[314] ?? Decode(314, 7372, 13);
        }

        public static string String315()
        {
            return cache[315] ?? Decode(315, 7385, 14);
        }

        public static string String316()
        {
            return cache[316] ?? Decode(316, 7399, 16);
        }

        public static string String317()
        {
            return cache[317] ?? Decode(317, 7415, 13);
        }

        public static string String318()
        {
            return cache[318] ?? Decode(318, 7428, 12);
        }

        public static string String319()
        {
            return cache[319] ?? Decode(319, 7440, 13);
        }

        /// <summary>
        /// 24 bytes at 7453 end at 7476; String321 begins at 7477.
        /// </summary>
        public static string String320()
        {
            return cache[320] ?? Decode(320, 7453, 24);
        }

        public static string String321()
        {
            return cache[321] ?? Decode(321, 7477, 14);
        }

        public static string String322()
        {
            return cache[322] ?? Decode(322, 7491, 8);
        }

        public static string String323()
        {
            return cache[323] ?? Decode(323, 7499, 10);
        }

        public static string String324()
        {
            return cache[324] ?? Decode(324, 7509, 7);
        }

        public static string String325()
        {
            return cache[325] ?? Decode(325, 7516, 11);
        }

        public static string String326()
        {
            return cache[326] ?? Decode(326, 7527, 15);
        }

        public static string String327()
        {
            return cache[327] ?? Decode(327, 7542, 12);
        }

        /// <summary>
        /// String328 to String330 are 10 bytes each, at 7554, 7564 and 7574, so String331 starts at
        /// 7584.
        /// </summary>
        public static string String328()
        {
            return cache[328] ?? Decode(328, 7554, 10);
        }

        public static string String329()
        {
            return cache[329] ?? Decode(329, 7564, 10);
        }

        public static string String330()
        {
            return cache[330] ?? Decode(330, 7574, 10);
        }

        public static string String331()
        {
            return cache[331] ?? Decode(331, 7584, 8);
        }

        public static string String332()
        {
            return cache[332] ?? Decode(332, 7592, 11);
        }

        /// <summary>
        /// 22 bytes at 7603; 7603 + 22 = 7625 for String334.
        /// </summary>
        public static string String333()
        {
            return cache[333] ?? Decode(333, 7603, 22);
        }

        public static string String334()
        {
            return cache[334] ?? Decode(334, 7625, 9);
        }

        public static string String335()
        {
            return cache[335] ?? Decode(335, 7634, 7);
        }

        /// <summary>
        /// 56 bytes from 7641 reach 7696, and String337's 99 bytes then run from 7697 to 7795.
        /// </summary>
        public static string String336()
        {
            return cache[336] ?? Decode(336, 7641, 56);
        }

        public static string String337()
        {
            return cache[337] ?? Decode(337, 7697, 99);
        }

        /// <summary>
        /// 19 bytes from 7796 end at 7814; String339's 6 bytes at 7815 lead to String340 at 7821.
        /// </summary>
        public static string String338()
        {
            return cache[338] ?? Decode(338, 7796, 19);
        }

        public static string String339()
        {
            return cache[339] ?? Decode(339, 7815, 6);
        }

        /// <summary>
        /// 70 bytes at 7821; 7821 + 70 = 7891 for String341, and 7891 + 85 = 7976 for String342.
        /// </summary>
        public static string String340()
        {
            return cache[340] ?? Decode(340, 7821, 70);
        }

        public static string String341()
        {
            return cache[341] ?? Decode(341, 7891, 85);
        }

        /// <summary>
        /// The last accessor reads cache[342] and decodes bytes 7976 through 8067. Pool therefore
        /// needs at least 7976 + 92 = 8068 bytes, and cache at least 343 slots. A string appended
        /// after this one would start at offset 8068 and use index 343.
        /// </summary>
        public static string String342()
        {
            // If pool is shorter than 8068 bytes, only the accessors whose slices reach past its
            // end throw. Earlier accessors keep working, because each decodes only its own slice.
            return cache[342] ?? Decode(342, 7976, 92);
        }

    }
    // end of constants

}
