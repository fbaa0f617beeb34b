namespace d {
    internal partial class bs {
        /// <summary>
        /// Each accessor in this file returns entry N of the table by reading slot N of bxe first.
        /// It calls bxf only when that slot is null. This file covers entries 668 through 997, and
        /// every method has the same shape.
        /// </summary>
        public static string GetString668()
        {
            // The first argument to bxf is the same number as the bxe slot being tested. A
            // mismatch would make a lookup test one slot and fetch for another. The second and
            // third arguments are a start offset and a length. Entry 668 starts at 5962 and runs
            // for 4, so the next entry begins at 5962 + 4 = 5966.
            return bxe[668] ?? bxf(668, 5962, 4);
        }

        public static string GetString669()
        {
            // Entries sit back to back with no gaps. Each start equals the previous start plus the
            // previous length: 5966 + 39 = 6005 is where entry 670 begins. If one length here
            // changes, every later start in the sequence has to shift by the same amount.
            return bxe[669] ?? bxf(669, 5966, 39);
        }

        public static string GetString670()
        {
            return bxe[670] ?? bxf(670, 6005, 41);
        }

        public static string GetString671()
        {
            return bxe[671] ?? bxf(671, 6046, 51);
        }

        public static string GetString672()
        {
            return bxe[672] ?? bxf(672, 6097, 32);
        }

        public static string GetString673()
        {
            return bxe[673] ?? bxf(673, 6129, 5);
        }

        public static string GetString674()
        {
            return bxe[674] ?? bxf(674, 6134, 12);
        }

        public static string GetString675()
        {
            return bxe[675] ?? bxf(675, 6146, 13);
        }

        public static string GetString676()
        {
            return bxe[676] ?? bxf(676, 6159, 21);
        }

        public static string GetString677()
        {
            return bxe[677] ?? bxf(677, 6180, 19);
        }

        public static string GetString678()
        {
            return bxe[678] ?? bxf(678, 6199, 16);
        }

        public static string GetString679()
        {
            return bxe[679] ?? bxf(679, 6215, 5);
        }

        public static string GetString680()
        {
            return bxe[680] ?? bxf(680, 6220, 6);
        }

        public static string GetString681()
        {
            return bxe[681] ?? bxf(681, 6226, 3);
        }

        public static string GetString682()
        {
            return bxe[682] ?? bxf(682, 6229, 9);
        }

        public static string GetString683()
        {
            // A length of 1 is allowed. Entry 683 covers only offset 6238, and entry 684 starts
            // right after it at 6239.
            return bxe[683] ?? bxf(683, 6238, 1);
        }

        public static string GetString684()
        {
            return bxe[684] ?? bxf(684, 6239, 10);
        }

        public static string GetString685()
        {
            return bxe[685] ?? bxf(685, 6249, 3);
        }

        public static string GetString686()
        {
            // Short entries still follow the running sum. 6252 + 2 = 6254 is the start of entry
            // 687.
            return bxe[686] ?? bxf(686, 6252, 2);
        }

        public static string GetString687()
        {
            return bxe[687] ?? bxf(687, 6254, 31);
        }

        public static string GetString688()
        {
            return bxe[688] ?? bxf(688, 6285, 22);
        }

        public static string GetString689()
        {
            return bxe[689] ?? bxf(689, 6307, 20);
        }

        public static string GetString690()
        {
            return bxe[690] ?? bxf(690, 6327, 2);
        }

        public static string GetString691()
        {
            return bxe[691] ?? bxf(691, 6329, 15);
        }

        public static string GetString692()
        {
            return bxe[692] ?? bxf(692, 6344, 20);
        }

        public static string GetString693()
        {
            return bxe[693] ?? bxf(693, 6364, 28);
        }

        public static string GetString694()
        {
            return bxe[694] ?? bxf(694, 6392, 14);
        }

        public static string GetString695()
        {
            return bxe[695] ?? bxf(695, 6406, 9);
        }

        public static string GetString696()
        {
            return bxe[696] ?? bxf(696, 6415, 7);
        }

        public static string GetString697()
        {
            return bxe[697] ?? bxf(697, 6422, 9);
        }

        public static string GetString698()
        {
            return bxe[698] ?? bxf(698, 6431, 21);
        }

        public static string GetString699()
        {
            return bxe[699] ?? bxf(699, 6452, 32);
        }

        public static string GetString700()
        {
            return bxe[700] ?? bxf(700, 6484, 22);
        }

        public static string GetString701()
        {
            return bxe[701] ?? bxf(701, 6506, 10);
        }

        public static string GetString702()
        {
            return bxe[702] ?? bxf(702, 6516, 2);
        }

        public static string GetString703()
        {
            // Entry 703 has length 1 at 6518, so entry 704 starts at 6519.
            return bxe[703] ?? bxf(703, 6518, 1);
        }

        public static string GetString704()
        {
            return bxe[704] ?? bxf(704, 6519, 11);
        }

        public static string GetString705()
        {
            return bxe[705] ?? bxf(705, 6530, 11);
        }

        public static string GetString706()
        {
            return bxe[706] ?? bxf(706, 6541, 9);
        }

        public static string GetString707()
        {
            return bxe[707] ?? bxf(707, 6550, 16);
        }

        public static string GetString708()
        {
            return bxe[708] ?? bxf(708, 6566, 18);
        }

        public static string GetString709()
        {
            return bxe[709] ?? bxf(709, 6584, 13);
        }

        public static string GetString710()
        {
            return bxe[710] ?? bxf(710, 6597, 13);
        }

        public static string GetString711()
        {
            return bxe[711] ?? bxf(711, 6610, 8);
        }

        public static string GetString712()
        {
            return bxe[712] ?? bxf(712, 6618, 11);
        }

        public static string GetString713()
        {
            return bxe[713] ?? bxf(713, 6629, 11);
        }

        public static string GetString714()
        {
            return bxe[714] ?? bxf(714, 6640, 5);
        }

        public static string GetString715()
        {
            return bxe[715] ?? bxf(715, 6645, 12);
        }

        public static string GetString716()
        {
            return bxe[716] ?? bxf(716, 6657, 8);
        }

        public static string GetString717()
        {
            return bxe[717] ?? bxf(717, 6665, 10);
        }

        public static string GetString718()
        {
            return bxe[718] ?? bxf(718, 6675, 16);
        }

        public static string GetString719()
        {
            return bxe[719] ?? bxf(719, 6691, 4);
        }

        public static string GetString720()
        {
            return bxe[720] ?? bxf(720, 6695, 10);
        }

        public static string GetString721()
        {
            return bxe[721] ?? bxf(721, 6705, 11);
        }

        public static string GetString722()
        {
            return bxe[722] ?? bxf(722, 6716, 8);
        }

        public static string GetString723()
        {
            return bxe[723] ?? bxf(723, 6724, 8);
        }

        public static string GetString724()
        {
            return bxe[724] ?? bxf(724, 6732, 12);
        }

        public static string GetString725()
        {
            return bxe[725] ?? bxf(725, 6744, 11);
        }

        public static string GetString726()
        {
            return bxe[726] ?? bxf(726, 6755, 14);
        }

        public static string GetString727()
        {
            return bxe[727] ?? bxf(727, 6769, 16);
        }

        public static string GetString728()
        {
            return bxe[728] ?? bxf(728, 6785, 3);
        }

        public static string GetString729()
        {
            return bxe[729] ?? bxf(729, 6788, 14);
        }

        public static string GetString730()
        {
            return bxe[730] ?? bxf(730, 6802, 9);
        }

        public static string GetString731()
        {
            return bxe[731] ?? bxf(731, 6811, 10);
        }

        public static string GetString732()
        {
            return bxe[732] ?? bxf(732, 6821, 3);
        }

        public static string GetString733()
        {
            return bxe[733] ?? bxf(733, 6824, 3);
        }

        public static string GetString734()
        {
            return bxe[734] ?? bxf(734, 6827, 11);
        }

        public static string GetString735()
        {
            return bxe[735] ?? bxf(735, 6838, 23);
        }

        public static string GetString736()
        {
            return bxe[736] ?? bxf(736, 6861, 11);
        }

        public static string GetString737()
        {
            return bxe[737] ?? bxf(737, 6872, 11);
        }

        public static string GetString738()
        {
            return bxe[738] ?? bxf(738, 6883, 5);
        }

        public static string GetString739()
        {
            return bxe[739] ?? bxf(739, 6888, 3);
        }

        public static string GetString740()
        {
            return bxe[740] ?? bxf(740, 6891, 9);
        }

        public static string GetString741()
        {
            return bxe[741] ?? bxf(741, 6900, 7);
        }

        public static string GetString742()
        {
            return bxe[742] ?? bxf(742, 6907, 4);
        }

        public static string GetString743()
        {
            // Entry 743 also has length 1 (6911), and entry 744 picks up at 6912.
            return bxe[743] ?? bxf(743, 6911, 1);
        }

        public static string GetString744()
        {
            return bxe[744] ?? bxf(744, 6912, 5);
        }

        public static string GetString745()
        {
            return bxe[745] ?? bxf(745, 6917, 8);
        }

        public static string GetString746()
        {
            return bxe[746] ?? bxf(746, 6925, 4);
        }

        public static string GetString747()
        {
            return bxe[747] ?? bxf(747, 6929, 12);
        }

        public static string GetString748()
        {
            return bxe[748] ?? bxf(748, 6941, 4);
        }

        public static string GetString749()
        {
            return bxe[749] ?? bxf(749, 6945, 9);
        }

        public static string GetString750()
        {
            return bxe[750] ?? bxf(750, 6954, 3);
        }

        public static string GetString751()
        {
            return bxe[751] ?? bxf(751, 6957, 7);
        }

        public static string GetString752()
        {
            return bxe[752] ?? bxf(752, 6964, 9);
        }

        public static string GetString753()
        {
            return bxe[753] ?? bxf(753, 6973, 7);
        }

        public static string GetString754()
        {
            return bxe[754] ?? bxf(754, 6980, 6);
        }

        public static string GetString755()
        {
            return bxe[755] ?? bxf(755, 6986, 3);
        }

        public static string GetString756()
        {
            return bxe[756] ?? bxf(756, 6989, 16);
        }

        public static string GetString757()
        {
            return bxe[757] ?? bxf(757, 7005, 15);
        }

        public static string GetString758()
        {
            return bxe[758] ?? bxf(758, 7020, 12);
        }

        public static string GetString759()
        {
            return bxe[759] ?? bxf(759, 7032, 15);
        }

        public static string GetString760()
        {
            return bxe[760] ?? bxf(760, 7047, 16);
        }

        public static string GetString761()
        {
            return bxe[761] ?? bxf(761, 7063, 12);
        }

        public static string GetString762()
        {
            return bxe[762] ?? bxf(762, 7075, 9);
        }

        public static string GetString763()
        {
            return bxe[763] ?? bxf(763, 7084, 9);
        }

        public static string GetString764()
        {
            return bxe[764] ?? bxf(764, 7093, 16);
        }

        public static string GetString765()
        {
            return bxe[765] ?? bxf(765, 7109, 21);
        }

        public static string GetString766()
        {
            return bxe[766] ?? bxf(766, 7130, 17);
        }

        public static string GetString767()
        {
            return bxe[767] ?? bxf(767, 7147, 18);
        }

        public static string GetString768()
        {
            return bxe[768] ?? bxf(768, 7165, 13);
        }

        public static string GetString769()
        {
            return bxe[769] ?? bxf(769, 7178, 16);
        }

        public static string GetString770()
        {
            return bxe[770] ?? bxf(770, 7194, 19);
        }

        public static string GetString771()
        {
            return bxe[771] ?? bxf(771, 7213, 26);
        }

        public static string GetString772()
        {
            return bxe[772] ?? bxf(772, 7239, 26);
        }

        public static string GetString773()
        {
            return bxe[773] ?? bxf(773, 7265, 13);
        }

        public static string GetString774()
        {
            return bxe[774] ?? bxf(774, 7278, 10);
        }

        public static string GetString775()
        {
            return bxe[775] ?? bxf(775, 7288, 11);
        }

        public static string GetString776()
        {
            return bxe[776] ?? bxf(776, 7299, 3);
        }

        public static string GetString777()
        {
            return bxe[777] ?? bxf(777, 7302, 6);
        }

        public static string GetString778()
        {
            return bxe[778] ?? bxf(778, 7308, 9);
        }

        public static string GetString779()
        {
            return bxe[779] ?? bxf(779, 7317, 12);
        }

        public static string GetString780()
        {
            return bxe[780] ?? bxf(780, 7329, 8);
        }

        public static string GetString781()
        {
            return bxe[781] ?? bxf(781, 7337, 23);
        }

        public static string GetString782()
        {
            return bxe[782] ?? bxf(782, 7360, 5);
        }

        public static string GetString783()
        {
            return bxe[783] ?? bxf(783, 7365, 5);
        }

        public static string GetString784()
        {
            return bxe[784] ?? bxf(784, 7370, 4);
        }

        public static string GetString785()
        {
            return bxe[785] ?? bxf(785, 7374, 6);
        }

        public static string GetString786()
        {
            return bxe[786] ?? bxf(786, 7380, 31);
        }

        public static string GetString787()
        {
            return bxe[787] ?? bxf(787, 7411, 5);
        }

        public static string GetString788()
        {
            return bxe[788] ?? bxf(788, 7416, 5);
        }

        public static string GetString789()
        {
            return bxe[789] ?? bxf(789, 7421, 6);
        }

        public static string GetString790()
        {
            return bxe[790] ?? bxf(790, 7427, 6);
        }

        public static string GetString791()
        {
            return bxe[791] ?? bxf(791, 7433, 11);
        }

        public static string GetString792()
        {
            return bxe[792] ?? bxf(792, 7444, 8);
        }

        public static string GetString793()
        {
            return bxe[793] ?? bxf(793, 7452, 16);
        }

        public static string GetString794()
        {
            return bxe[794] ?? bxf(794, 7468, 15);
        }

        public static string GetString795()
        {
            return bxe[795] ?? bxf(795, 7483, 4);
        }

        public static string GetString796()
        {
            return bxe[796] ?? bxf(796, 7487, 5);
        }

        public static string GetString797()
        {
            return bxe[797] ?? bxf(797, 7492, 6);
        }

        public static string GetString798()
        {
            return bxe[798] ?? bxf(798, 7498, 5);
        }

        public static string GetString799()
        {
            return bxe[799] ?? bxf(799, 7503, 5);
        }

        public static string GetString800()
        {
            return bxe[800] ?? bxf(800, 7508, 4);
        }

        public static string GetString801()
        {
            return bxe[801] ?? bxf(801, 7512, 3);
        }

        public static string GetString802()
        {
            return bxe[802] ?? bxf(802, 7515, 6);
        }

        public static string GetString803()
        {
            return bxe[803] ?? bxf(803, 7521, 6);
        }

        public static string GetString804()
        {
            return bxe[804] ?? bxf(804, 7527, 17);
        }

        public static string GetString805()
        {
            return bxe[805] ?? bxf(805, 7544, 12);
        }

        public static string GetString806()
        {
            return bxe[806] ?? bxf(806, 7556, 13);
        }

        public static string GetString807()
        {
            return bxe[807] ?? bxf(807, 7569, 42);
        }

        public static string GetString808()
        {
            return bxe[808] ?? bxf(808, 7611, 16);
        }

        public static string GetString809()
        {
            return bxe[809] ?? bxf(809, 7627, 15);
        }

        public static string GetString810()
        {
            return bxe[810] ?? bxf(810, 7642, 15);
        }

        public static string GetString811()
        {
            return bxe[811] ?? bxf(811, 7657, 13);
        }

        public static string GetString812()
        {
            return bxe[812] ?? bxf(812, 7670, 13);
        }

        public static string GetString813()
        {
            return bxe[813] ?? bxf(813, 7683, 6);
        }

        public static string GetString814()
        {
            return bxe[814] ?? bxf(814, 7689, 8);
        }

        public static string GetString815()
        {
            return bxe[815] ?? bxf(815, 7697, 4);
        }

        public static string GetString816()
        {
            return bxe[816] ?? bxf(816, 7701, 9);
        }

        public static string GetString817()
        {
            return bxe[817] ?? bxf(817, 7710, 12);
        }

        public static string GetString818()
        {
            return bxe[818] ?? bxf(818, 7722, 14);
        }

        public static string GetString819()
        {
            return bxe[819] ?? bxf(819, 7736, 5);
        }

        public static string GetString820()
        {
            return bxe[820] ?? bxf(820, 7741, 10);
        }

        public static string GetString821()
        {
            return bxe[821] ?? bxf(821, 7751, 9);
        }

        public static string GetString822()
        {
            return bxe[822] ?? bxf(822, 7760, 6);
        }

        public static string GetString823()
        {
            return bxe[823] ?? bxf(823, 7766, 9);
        }

        public static string GetString824()
        {
            return bxe[824] ?? bxf(824, 7775, 13);
        }

        public static string GetString825()
        {
            return bxe[825] ?? bxf(825, 7788, 8);
        }

        public static string GetString826()
        {
            return bxe[826] ?? bxf(826, 7796, 9);
        }

        public static string GetString827()
        {
            return bxe[827] ?? bxf(827, 7805, 6);
        }

        public static string GetString828()
        {
            return bxe[828] ?? bxf(828, 7811, 6);
        }

        public static string GetString829()
        {
            return bxe[829] ?? bxf(829, 7817, 7);
        }

        public static string GetString830()
        {
            return bxe[830] ?? bxf(830, 7824, 13);
        }

        public static string GetString831()
        {
            return bxe[831] ?? bxf(831, 7837, 8);
        }

        public static string GetString832()
        {
            return bxe[832] ?? bxf(832, 7845, 20);
        }

        public static string GetString833()
        {
            return bxe[833] ?? bxf(833, 7865, 24);
        }

        public static string GetString834()
        {
            // Lengths vary widely across the table. This entry spans 78 positions, from 7889 up to
            // 7967, where entry 835 begins.
            return bxe[834] ?? bxf(834, 7889, 78);
        }

        public static string GetString835()
        {
            // At 132 long, this entry ends at 7967 + 132 = 8099, which is exactly the start passed
            // for entry 836.
            return bxe[835] ?? bxf(835, 7967, 132);
        }

        public static string GetString836()
        {
            return bxe[836] ?? bxf(836, 8099, 25);
        }

        public static string GetString837()
        {
            return bxe[837] ?? bxf(837, 8124, 34);
        }

        public static string GetString838()
        {
            // 8158 + 168 = 8326 gives the start of entry 839.
            return bxe[838] ?? bxf(838, 8158, 168);
        }

        public static string GetString839()
        {
            return bxe[839] ?? bxf(839, 8326, 125);
        }

        public static string GetString840()
        {
            return bxe[840] ?? bxf(840, 8451, 12);
        }

        public static string GetString841()
        {
            return bxe[841] ?? bxf(841, 8463, 11);
        }

        public static string GetString842()
        {
            return bxe[842] ?? bxf(842, 8474, 18);
        }

        public static string GetString843()
        {
            return bxe[843] ?? bxf(843, 8492, 7);
        }

        public static string GetString844()
        {
            return bxe[844] ?? bxf(844, 8499, 8);
        }

        public static string GetString845()
        {
            return bxe[845] ?? bxf(845, 8507, 7);
        }

        public static string GetString846()
        {
            return bxe[846] ?? bxf(846, 8514, 7);
        }

        public static string GetString847()
        {
            return bxe[847] ?? bxf(847, 8521, 8);
        }

        public static string GetString848()
        {
            return bxe[848] ?? bxf(848, 8529, 7);
        }

        public static string GetString849()
        {
            return bxe[849] ?? bxf(849, 8536, 7);
        }

        public static string GetString850()
        {
            return bxe[850] ?? bxf(850, 8543, 9);
        }

        public static string GetString851()
        {
            return bxe[851] ?? bxf(851, 8552, 5);
        }

        public static string GetString852()
        {
            return bxe[852] ?? bxf(852, 8557, 11);
        }

        public static string GetString853()
        {
            return bxe[853] ?? bxf(853, 8568, 11);
        }

        public static string GetString854()
        {
            return bxe[854] ?? bxf(854, 8579, 13);
        }

        public static string GetString855()
        {
            return bxe[855] ?? bxf(855, 8592, 20);
        }

        public static string GetString856()
        {
            return bxe[856] ?? bxf(856, 8612, 22);
        }

        public static string GetString857()
        {
            return bxe[857] ?? bxf(857, 8634, 12);
        }

        public static string GetString858()
        {
            return bxe[858] ?? bxf(858, 8646, 7);
        }

        public static string GetString859()
        {
            // This is one of the longest entries in the file. 8653 + 383 = 9036, which is where
            // entry 860 starts. An off-by-one in this length would misalign every entry after it.
            return bxe[859] ?? bxf(859, 8653, 383);
        }

        public static string GetString860()
        {
            return bxe[860] ?? bxf(860, 9036, 8);
        }

        public static string GetString861()
        {
            // 9044 + 124 = 9168 gives the start of entry 862.
            return bxe[861] ?? bxf(861, 9044, 124);
        }

        public static string GetString862()
        {
            return bxe[862] ?? bxf(862, 9168, 18);
        }

        public static string GetString863()
        {
            return bxe[863] ?? bxf(863, 9186, 16);
        }

        public static string GetString864()
        {
            return bxe[864] ?? bxf(864, 9202, 10);
        }

        public static string GetString865()
        {
            return bxe[865] ?? bxf(865, 9212, 9);
        }

        public static string GetString866()
        {
            return bxe[866] ?? bxf(866, 9221, 37);
        }

        public static string GetString867()
        {
            // 9258 + 67 = 9325 is the start of entry 868.
            return bxe[867] ?? bxf(867, 9258, 67);
        }

        public static string GetString868()
        {
            return bxe[868] ?? bxf(868, 9325, 26);
        }

        public static string GetString869()
        {
            return bxe[869] ?? bxf(869, 9351, 10);
        }

        public static string GetString870()
        {
            return bxe[870] ?? bxf(870, 9361, 7);
        }

        public static string GetString871()
        {
            return bxe[871] ?? bxf(871, 9368, 7);
        }

        public static string GetString872()
        {
            return bxe[872] ?? bxf(872, 9375, 10);
        }

        public static string GetString873()
        {
            return bxe[873] ?? bxf(873, 9385, 6);
        }

        public static string GetString874()
        {
            return bxe[874] ?? bxf(874, 9391, 7);
        }

        public static string GetString875()
        {
            return bxe[875] ?? bxf(875, 9398, 19);
        }

        public static string GetString876()
        {
            return bxe[876] ?? bxf(876, 9417, 23);
        }

        public static string GetString877()
        {
            return bxe[877] ?? bxf(877, 9440, 12);
        }

        public static string GetString878()
        {
            return bxe[878] ?? bxf(878, 9452, 13);
        }

        public static string GetString879()
        {
            return bxe[879] ?? bxf(879, 9465, 11);
        }

        public static string GetString880()
        {
            return bxe[880] ?? bxf(880, 9476, 6);
        }

        public static string GetString881()
        {
            return bxe[881] ?? bxf(881, 9482, 5);
        }

        public static string GetString882()
        {
            return bxe[882] ?? bxf(882, 9487, 10);
        }

        public static string GetString883()
        {
            return bxe[883] ?? bxf(883, 9497, 18);
        }

        public static string GetString884()
        {
            return bxe[884] ?? bxf(884, 9515, 28);
        }

        public static string GetString885()
        {
            return bxe[885] ?? bxf(885, 9543, 7);
        }

        public static string GetString886()
        {
            return bxe[886] ?? bxf(886, 9550, 5);
        }

        public static string GetString887()
        {
            return bxe[887] ?? bxf(887, 9555, 8);
        }

        public static string GetString888()
        {
            return bxe[888] ?? bxf(888, 9563, 5);
        }

        public static string GetString889()
        {
            return bxe[889] ?? bxf(889, 9568, 9);
        }

        public static string GetString890()
        {
            return bxe[890] ?? bxf(890, 9577, 16);
        }

        public static string GetString891()
        {
            return bxe[891] ?? bxf(891, 9593, 15);
        }

        public static string GetString892()
        {
            return bxe[892] ?? bxf(892, 9608, 12);
        }

        public static string GetString893()
        {
            return bxe[893] ?? bxf(893, 9620, 7);
        }

        public static string GetString894()
        {
            return bxe[894] ?? bxf(894, 9627, 7);
        }

        public static string GetString895()
        {
            return bxe[895] ?? bxf(895, 9634, 7);
        }

        public static string GetString896()
        {
            return bxe[896] ?? bxf(896, 9641, 10);
        }

        public static string GetString897()
        {
            return bxe[897] ?? bxf(897, 9651, 10);
        }

        public static string GetString898()
        {
            return bxe[898] ?? bxf(898, 9661, 14);
        }

        public static string GetString899()
        {
            return bxe[899] ?? bxf(899, 9675, 5);
        }

        public static string GetString900()
        {
            return bxe[900] ?? bxf(900, 9680, 9);
        }

        public static string GetString901()
        {
            return bxe[901] ?? bxf(901, 9689, 20);
        }

        public static string GetString902()
        {
            return bxe[902] ?? bxf(902, 9709, 21);
        }

        public static string GetString903()
        {
            return bxe[903] ?? bxf(903, 9730, 21);
        }

        public static string GetString904()
        {
            return bxe[904] ?? bxf(904, 9751, 11);
        }

        public static string GetString905()
        {
            return bxe[905] ?? bxf(905, 9762, 11);
        }

        public static string GetString906()
        {
            return bxe[906] ?? bxf(906, 9773, 19);
        }

        public static string GetString907()
        {
            return bxe[907] ?? bxf(907, 9792, 21);
        }

        public static string GetString908()
        {
            return bxe[908] ?? bxf(908, 9813, 19);
        }

        public static string GetString909()
        {
            return bxe[909] ?? bxf(909, 9832, 18);
        }

        public static string GetString910()
        {
            return bxe[910] ?? bxf(910, 9850, 20);
        }

        public static string GetString911()
        {
            return bxe[911] ?? bxf(911, 9870, 18);
        }

        public static string GetString912()
        {
            return bxe[912] ?? bxf(912, 9888, 25);
        }

        public static string GetString913()
        {
            return bxe[913] ?? bxf(913, 9913, 31);
        }

        public static string GetString914()
        {
            return bxe[914] ?? bxf(914, 9944, 26);
        }

        public static string GetString915()
        {
            return bxe[915] ?? bxf(915, 9970, 32);
        }

        public static string GetString916()
        {
            // Offsets pass 10000 here without any change in form. They are plain int values, and
            // the running sum stays far below int's range.
            return bxe[916] ?? bxf(916, 10002, 24);
        }

        public static string GetString917()
        {
            return bxe[917] ?? bxf(917, 10026, 30);
        }

        public static string GetString918()
        {
            return bxe[918] ?? bxf(918, 10056, 25);
        }

        public static string GetString919()
        {
            return bxe[919] ?? bxf(919, 10081, 31);
        }

        public static string GetString920()
        {
            return bxe[920] ?? bxf(920, 10112, 25);
        }

        public static string GetString921()
        {
            return bxe[921] ?? bxf(921, 10137, 31);
        }

        public static string GetString922()
        {
            return bxe[922] ?? bxf(922, 10168, 16);
        }

        public static string GetString923()
        {
            return bxe[923] ?? bxf(923, 10184, 22);
        }

        public static string GetString924()
        {
            return bxe[924] ?? bxf(924, 10206, 23);
        }

        public static string GetString925()
        {
            return bxe[925] ?? bxf(925, 10229, 24);
        }

        public static string GetString926()
        {
            return bxe[926] ?? bxf(926, 10253, 17);
        }

        public static string GetString927()
        {
            return bxe[927] ?? bxf(927, 10270, 18);
        }

        public static string GetString928()
        {
            return bxe[928] ?? bxf(928, 10288, 10);
        }

        public static string GetString929()
        {
            return bxe[929] ?? bxf(929, 10298, 11);
        }

        public static string GetString930()
        {
            return bxe[930] ?? bxf(930, 10309, 17);
        }

        public static string GetString931()
        {
            return bxe[931] ?? bxf(931, 10326, 23);
        }

        public static string GetString932()
        {
            return bxe[932] ?? bxf(932, 10349, 23);
        }

        public static string GetString933()
        {
            return bxe[933] ?? bxf(933, 10372, 26);
        }

        public static string GetString934()
        {
            return bxe[934] ?? bxf(934, 10398, 32);
        }

        public static string GetString935()
        {
            return bxe[935] ?? bxf(935, 10430, 10);
        }

        public static string GetString936()
        {
            return bxe[936] ?? bxf(936, 10440, 10);
        }

        public static string GetString937()
        {
            return bxe[937] ?? bxf(937, 10450, 13);
        }

        public static string GetString938()
        {
            return bxe[938] ?? bxf(938, 10463, 14);
        }

        public static string GetString939()
        {
            return bxe[939] ?? bxf(939, 10477, 20);
        }

        public static string GetString940()
        {
            return bxe[940] ?? bxf(940, 10497, 21);
        }

        public static string GetString941()
        {
            return bxe[941] ?? bxf(941, 10518, 24);
        }

        public static string GetString942()
        {
            return bxe[942] ?? bxf(942, 10542, 25);
        }

        public static string GetString943()
        {
            return bxe[943] ?? bxf(943, 10567, 36);
        }

        public static string GetString944()
        {
            return bxe[944] ?? bxf(944, 10603, 29);
        }

        public static string GetString945()
        {
            return bxe[945] ?? bxf(945, 10632, 37);
        }

        public static string GetString946()
        {
            return bxe[946] ?? bxf(946, 10669, 30);
        }

        public static string GetString947()
        {
            return bxe[947] ?? bxf(947, 10699, 30);
        }

        public static string GetString948()
        {
            return bxe[948] ?? bxf(948, 10729, 21);
        }

        public static string GetString949()
        {
            return bxe[949] ?? bxf(949, 10750, 27);
        }

        public static string GetString950()
        {
            return bxe[950] ?? bxf(950, 10777, 20);
        }

        public static string GetString951()
        {
            return bxe[951] ?? bxf(951, 10797, 20);
        }

        public static string GetString952()
        {
            return bxe[952] ?? bxf(952, 10817, 16);
        }

        public static string GetString953()
        {
            return bxe[953] ?? bxf(953, 10833, 8);
        }

        public static string GetString954()
        {
            return bxe[954] ?? bxf(954, 10841, 4);
        }

        public static string GetString955()
        {
            return bxe[955] ?? bxf(955, 10845, 9);
        }

        public static string GetString956()
        {
            return bxe[956] ?? bxf(956, 10854, 6);
        }

        public static string GetString957()
        {
            return bxe[957] ?? bxf(957, 10860, 7);
        }

        public static string GetString958()
        {
            return bxe[958] ?? bxf(958, 10867, 5);
        }

        public static string GetString959()
        {
            return bxe[959] ?? bxf(959, 10872, 7);
        }

        public static string GetString960()
        {
            return bxe[960] ?? bxf(960, 10879, 16);
        }

        public static string GetString961()
        {
            return bxe[961] ?? bxf(961, 10895, 20);
        }

        public static string GetString962()
        {
            return bxe[962] ?? bxf(962, 10915, 30);
        }

        public static string GetString963()
        {
            return bxe[963] ?? bxf(963, 10945, 22);
        }

        public static string GetString964()
        {
            return bxe[964] ?? bxf(964, 10967, 26);
        }

        public static string GetString965()
        {
            return bxe[965] ?? bxf(965, 10993, 25);
        }

        public static string GetString966()
        {
            return bxe[966] ?? bxf(966, 11018, 16);
        }

        public static string GetString967()
        {
            return bxe[967] ?? bxf(967, 11034, 19);
        }

        public static string GetString968()
        {
            return bxe[968] ?? bxf(968, 11053, 28);
        }

        public static string GetString969()
        {
            return bxe[969] ?? bxf(969, 11081, 24);
        }

        public static string GetString970()
        {
            return bxe[970] ?? bxf(970, 11105, 22);
        }

        public static string GetString971()
        {
            return bxe[971] ?? bxf(971, 11127, 20);
        }

        public static string GetString972()
        {
            return bxe[972] ?? bxf(972, 11147, 14);
        }

        public static string GetString973()
        {
            return bxe[973] ?? bxf(973, 11161, 21);
        }

        public static string GetString974()
        {
            return bxe[974] ?? bxf(974, 11182, 13);
        }

        public static string GetString975()
        {
            return bxe[975] ?? bxf(975, 11195, 28);
        }

        public static string GetString976()
        {
            return bxe[976] ?? bxf(976, 11223, 25);
        }

        public static string GetString977()
        {
            return bxe[977] ?? bxf(977, 11248, 25);
        }

        public static string GetString978()
        {
            return bxe[978] ?? bxf(978, 11273, 27);
        }

        public static string GetString979()
        {
            return bxe[979] ?? bxf(979, 11300, 27);
        }

        public static string GetString980()
        {
            return bxe[980] ?? bxf(980, 11327, 28);
        }

        public static string GetString981()
        {
            return bxe[981] ?? bxf(981, 11355, 20);
        }

        public static string GetString982()
        {
            return bxe[982] ?? bxf(982, 11375, 30);
        }

        public static string GetString983()
        {
            return bxe[983] ?? bxf(983, 11405, 25);
        }

        public static string GetString984()
        {
            // The long entries start here. 11430 + 110 = 11540 feeds entry 985.
            return bxe[984] ?? bxf(984, 11430, 110);
        }

        public static string GetString985()
        {
            // 11540 + 192 = 11732 gives the start of entry 986.
            return bxe[985] ?? bxf(985, 11540, 192);
        }

        public static string GetString986()
        {
            return bxe[986] ?? bxf(986, 11732, 142);
        }

        public static string GetString987()
        {
            return bxe[987] ?? bxf(987, 11874, 182);
        }

        public static string GetString988()
        {
            return bxe[988] ?? bxf(988, 12056, 188);
        }

        public static string GetString989()
        {
            return bxe[989] ?? bxf(989, 12244, 119);
        }

        public static string GetString990()
        {
            return bxe[990] ?? bxf(990, 12363, 120);
        }

        public static string GetString991()
        {
            return bxe[991] ?? bxf(991, 12483, 121);
        }

        public static string GetString992()
        {
            // 12604 + 359 = 12963 gives the start of entry 993.
            return bxe[992] ?? bxf(992, 12604, 359);
        }

        public static string GetString993()
        {
            return bxe[993] ?? bxf(993, 12963, 347);
        }

        public static string GetString994()
        {
            return bxe[994] ?? bxf(994, 13310, 266);
        }

        public static string GetString995()
        {
            // This is the longest entry in this range. 13576 + 513 = 14089 is where entry 996
            // begins.
            return bxe[995] ?? bxf(995, 13576, 513);
        }

        public static string GetString996()
        {
            return bxe[996] ?? bxf(996, 14089, 14);
        }

        public static string GetString997()
        {
            // This is the last entry in the file. It covers 14103 through 14106, so any entry
            // added after it would start at 14103 + 4 = 14107.
            return bxe[997] ?? bxf(997, 14103, 4);
        }
    }
}
