/*
 * Builds, during static initialization, a catalogue of hub and motor parameters addressed by bank
 * and in-bank number, with case-insensitive name lookup and a per-parameter modification setting.
 * Each public field below is initialized in declaration order by RegisterHub or RegisterMotor.
 * These split a flat number into bank (high byte) and number (low byte), or take one past the
 * previous entry when no number is given. Register then builds the DriveParameter, applies the NVM
 * offset and records it in its kind's name registry and in the shared settings table. So the
 * dictionaries must stay declared above the fields, and each unnumbered entry depends on the one
 * before it.
 */
using System.Collections.Generic;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Parameter
{
	/// <summary>
	/// Contains definitions of all Hub and Motor parameters, as well as lookup methods and metadata.
	/// </summary>
	public static class DriveParams
	{
		/// <summary>
		/// Retrieves a Hub parameter by name (case-insensitive).
		/// </summary>
		public static Utils.IDriveParameter GetHubParameterByName(string name)
		{
			// The key is lowercased with the invariant culture, matching how Register stores it,
			// so "ipaddress", "IPADDRESS" and "IpAddress" all find the same entry. Spaces and
			// hyphens are not normalized, so names such as "Chip Version" or "Kp-out" must be
			// passed with them. A null name throws from ToLowerInvariant before any lookup
			// happens.
			HUB_PARAMETERS.TryGetValue(name.ToLowerInvariant(), out Utils.IDriveParameter parameter);
			// On a miss TryGetValue leaves the out variable at its default, so an unknown name
			// returns null rather than throwing; callers must check for null.
			return parameter;
		}

		/// <summary>
		/// Retrieves a Motor parameter by name (case-insensitive).
		/// </summary>
		public static Utils.IDriveParameter GetMotorParameterByName(string name)
		{
			// Same lowercase-key lookup as the hub version but against the motor registry. The two
			// registries are separate, so names registered in both, such as "Options", "PN", "Chip
			// Version", "UserDesc0" and "UserID0", resolve to different parameter objects
			// depending on which method is called.
			MOTOR_PARAMETERS.TryGetValue(name.ToLowerInvariant(), out Utils.IDriveParameter parameter);
			// Returns null for any name not in the motor registry, including hub-only names such
			// as "IpAddress".
			return parameter;
		}

		/// <summary>
		/// Retrieves the modification restriction for a specific parameter.
		/// </summary>
		public static ModificationSetting GetModificationSetting(Utils.IDriveParameter param)
		{
			// Settings are stored under the DriveParameter instance Register created, so pass an
			// instance taken from this class's fields or lookups. Anything not in the table falls
			// back to Sometimes, which differs from the Allowed default used at registration and
			// cannot be told apart from an entry explicitly registered as Sometimes. A null param
			// throws, since Dictionary does not accept null keys.
			return MODIFICATION_SETTINGS.TryGetValue(param, out var setting) ? setting : ModificationSetting.Sometimes;
		}

		// Internal registration helper for Hub parameters
		private static Utils.DriveParameter<T> RegisterHub<T>(
			string paramName,
			int paramNum,
			ModificationSetting modificationSetting = ModificationSetting.Allowed,
			bool nvm = false)
		{
			// Recording the number here lets the unnumbered overload continue from the latest
			// entry. Because that overload also routes through this method, the counter advances
			// on every hub registration, numbered or not.
			s_currentHubParamNum = paramNum; // Automatically track the last number for sequential registration
			// The flat number carries the bank in bits 8 and up: 282 (0x11A) gives bank 1, 512
			// gives bank 2 and 1024 gives bank 4. Flat numbers must stay below 65536 for the bank
			// to fit in a byte.
			byte bank = (byte)(paramNum >> 8);
			// The low eight bits are the number within the bank: 282 gives 0x1A (26), 375 gives
			// 119 and 512 gives 0. A flat number of -1, as used for UserDesc, becomes 255 here and
			// 255 for the bank under default unchecked conversion.
			byte num = (byte)(paramNum & 0xff);

			// Hub registrations never pass a scale, so every hub parameter gets Register's default
			// of 1.0.
			return Register<T>(HUB_PARAMETERS, paramName, bank, num, modificationSetting, nvm);
		}

		// Internal registration helper for Hub parameters
		private static Utils.DriveParameter<T> RegisterHub<T>(
			string paramName,
			ModificationSetting modificationSetting = ModificationSetting.Allowed,
			bool nvm = false)
		{
			// This overload is chosen when the second argument is a ModificationSetting or is
			// omitted. An enum value does not convert implicitly to int, so
			// RegisterHub<byte>("DhcpUsed", ModificationSetting.Network) lands here rather than in
			// the numbered overload. Pre-increment gives 15 to the entry after an explicit 14, and
			// routing through the numbered overload keeps the counter current. Inserting, removing
			// or reordering an unnumbered field shifts every following unnumbered address up to
			// the next explicit number.
			return RegisterHub<T>(paramName, ++s_currentHubParamNum, modificationSetting, nvm);
		}

		// Internal registration helper for Motor parameters
		private static Utils.DriveParameter<T> RegisterMotor<T>(
			string paramName,
			int paramNum,
			ModificationSetting modificationSetting = ModificationSetting.Allowed,
			bool nvm = false,
			double scale = 1.0)
		{
			// This counter mirrors the hub one but is separate, so hub and motor numbering never
			// affect each other. Without this assignment, unnumbered motor entries would continue
			// from the wrong place after an explicit number.
			s_currentMotorParamNum = paramNum; // Automatically track the last number for sequential registration
			// Same packing as the hub side: ADCMax at 256 is bank 1 number 0, ShutdownMask at 517
			// is bank 2 number 5, and MaxMotorSpeed at 785 is bank 3 number 17.
			byte bank = (byte)(paramNum >> 8);
			byte num = (byte)(paramNum & 0xff);

			// The caller's scale is passed through unchanged; only ClampTrq supplies a value other
			// than 1.0.
			return Register<T>(MOTOR_PARAMETERS, paramName, bank, num, modificationSetting, nvm, scale);
		}

		// Internal registration helper for Motor parameters
		private static Utils.DriveParameter<T> RegisterMotor<T>(
			string paramName,
			ModificationSetting modificationSetting = ModificationSetting.Allowed,
			bool nvm = false,
			double scale = 1.0)
		{
			// Sequential motor counterpart: after ADCMax at 256, Imax gets 257 and RMSmax 258.
			// Because scale comes after nvm, a caller needing a scale must still give nvm
			// positionally or use named arguments.
			return RegisterMotor<T>(paramName, ++s_currentMotorParamNum, modificationSetting, nvm, scale);
		}

		/// <summary>
		///  Generic registration function
		/// </summary>
		private static Utils.DriveParameter<T> Register<T>(
			Dictionary<string, Utils.IDriveParameter> registry,
			string paramName,
			byte bank,
			byte paramNum,
			ModificationSetting modificationSetting = ModificationSetting.Allowed,
			bool nvm = false,
			double scale = 1.0)
		{
			// Names are stored lowercased with the invariant culture, which is what lets both
			// Get...ByName methods match regardless of the caller's casing.
			var key = paramName.ToLowerInvariant();
			// Offset the param num by NVM_OFFSET for NVM parameters
			var driveParameter = new Utils.DriveParameter<T>(paramName, bank, (byte)(paramNum + (nvm? NVM_OFFSET: 0)), scale);

			// This is an indexer assignment, not Add, so a second parameter with the same
			// lowercase name in one registry silently replaces the first for name lookups. The
			// first stays reachable through its field and keeps its entry in the settings table.
			registry[key] = driveParameter; // Store by name
			// One settings table is shared by hub and motor and keyed per instance, so identically
			// named hub and motor parameters can carry different settings. GetModificationSetting
			// reads this table.
			MODIFICATION_SETTINGS[driveParameter] = modificationSetting; // Store by parameter reference

			// Returning the new instance makes each public field hold the same object that sits in
			// the registries, so a field and a name lookup give the same parameter.
			return driveParameter;
		}


		// --- Internal Dictionaries for Lookup ---
		private static readonly Dictionary<string, Utils.IDriveParameter> HUB_PARAMETERS = new Dictionary<string, Utils.IDriveParameter>();
		/// <summary>
		/// These registries and the settings table must be initialized above the public fields,
		/// since static initializers run top to bottom. If they were declared after the fields,
		/// Register would receive null dictionaries and type initialization would fail.
		/// </summary>
		private static readonly Dictionary<string, Utils.IDriveParameter> MOTOR_PARAMETERS = new Dictionary<string, Utils.IDriveParameter>();
		/// <summary>
		/// Filled by Register alongside the name registries, so every parameter reachable from a
		/// field or a lookup has an entry here.
		/// </summary>
		private static readonly Dictionary<Utils.IDriveParameter, ModificationSetting> MODIFICATION_SETTINGS = new Dictionary<Utils.IDriveParameter, ModificationSetting>();
		/// <summary>
		/// When nvm is true, Register adds this to the in-bank number and casts the sum to a byte,
		/// so number 0x10 becomes 0x90, while an in-bank number of 0x80 or more wraps into the low
		/// half. None of the registrations below set nvm.
		/// </summary>
		private const byte NVM_OFFSET = 0x80;

		/// <summary>
		/// The first hub registration, flat number 1, is bank 0, number 1, and it sets the hub
		/// counter to 1. It runs after the three dictionaries already exist.
		/// </summary>
		public static readonly Utils.DriveParameter<string> HUB_CHIP_VERSION = RegisterHub<string>("Chip Version",1,ModificationSetting.Never);
		public static readonly Utils.DriveParameter<BitField4> HUB_OPTIONS = RegisterHub<BitField4>("Options", 5, ModificationSetting.Never);
		/// <summary>
		/// -1 yields bank 255, number 255 (see RegisterHub), a slot no other hub entry uses, and
		/// leaves the counter at -1. The next field supplies 13 explicitly, so no entry inherits
		/// that value.
		/// </summary>
		public static readonly Utils.DriveParameter<string> HUB_USER_DESC = RegisterHub<string>("UserDesc", -1, ModificationSetting.Never);
		public static readonly Utils.DriveParameter<string> HUB_FILE_NAME = RegisterHub<string>("MotorFileName", 13, ModificationSetting.Never);
		/// <summary>
		/// Explicit 14 restarts the sequence, so UserDesc1 to UserDesc4 get 15 to 18, and PN's
		/// explicit 19 follows without a gap.
		/// </summary>
		public static readonly Utils.DriveParameter<string> HUB_USER_DESC0 = RegisterHub<string>("UserDesc0", 14);
		public static readonly Utils.DriveParameter<string> HUB_USER_DESC1 = RegisterHub<string>("UserDesc1");
		public static readonly Utils.DriveParameter<string> HUB_USER_DESC2 = RegisterHub<string>("UserDesc2");
		public static readonly Utils.DriveParameter<string> HUB_USER_DESC3 = RegisterHub<string>("UserDesc3");
		public static readonly Utils.DriveParameter<string> HUB_USER_DESC4 = RegisterHub<string>("UserDesc4");
		public static readonly Utils.DriveParameter<string> HUB_PN = RegisterHub<string>("PN", 19, ModificationSetting.Never);
		public static readonly Utils.DriveParameter<short> HUB_ENCAP_INACTIVITY_TIMEOUT = RegisterHub<short>("EncapInactivityTimeout", 22);
		/// <summary>
		/// DhcpUsed follows EncapInactivityTimeout at 22, so it is 23. The four Network entries
		/// take 23 to 26, then NameServer gets 27, NameServerAlt 28 and HostName 29.
		/// </summary>
		public static readonly Utils.DriveParameter<byte> HUB_DHCP_USED = RegisterHub<byte>("DhcpUsed",ModificationSetting.Network);
		public static readonly Utils.DriveParameter<uint> HUB_IP_ADDRESS = RegisterHub<uint>("IpAddress",ModificationSetting.Network);
		public static readonly Utils.DriveParameter<uint> HUB_NETWORK_MASK = RegisterHub<uint>("NetworkMask",ModificationSetting.Network);
		public static readonly Utils.DriveParameter<uint> HUB_GATEWAY_ADDR = RegisterHub<uint>("GatewayAddr",ModificationSetting.Network);
		public static readonly Utils.DriveParameter<uint> HUB_NAME_SERVER = RegisterHub<uint>("NameServer");
		public static readonly Utils.DriveParameter<uint> HUB_NAME_SERVER_ALT = RegisterHub<uint>("NameServerAlt");
		public static readonly Utils.DriveParameter<string> HUB_HOST_NAME = RegisterHub<string>("HostName");
		/// <summary>
		/// Explicit 33 skips 30 to 32; the two LLDP fields after it get 34 and 35.
		/// </summary>
		public static readonly Utils.DriveParameter<byte> HUB_LLDP_ENABLE = RegisterHub<byte>("LLDPEnable", 33);
		public static readonly Utils.DriveParameter<short> HUB_LLDP_MSG_TX_INTERVAL = RegisterHub<short>("LLDPMsgTxInterval");
		public static readonly Utils.DriveParameter<byte> HUB_LLDP_MSG_TX_HOLD = RegisterHub<byte>("LLDPMsgTxHold");
		/// <summary>
		/// MacAddress is unnumbered, so it takes 36, directly after LLDPMsgTxHold; moving this line
		/// would change its address.
		/// </summary>
		public static readonly Utils.DriveParameter<BitField6> HUB_MAC_ADDRESS = RegisterHub<BitField6>("MacAddress", ModificationSetting.Never);
		/// <summary>
		/// The thirteen filters run from 78, so AIFilter00 is 78 and AIFilter12 is 90.
		/// </summary>
		public static readonly Utils.DriveParameter<bool> HUB_AI_FILTER_00 = RegisterHub<bool>("AIFilter00", 78);
		public static readonly Utils.DriveParameter<bool> HUB_AI_FILTER_01 = RegisterHub<bool>("AIFilter01");
		public static readonly Utils.DriveParameter<bool> HUB_AI_FILTER_02 = RegisterHub<bool>("AIFilter02");
		public static readonly Utils.DriveParameter<bool> HUB_AI_FILTER_03 = RegisterHub<bool>("AIFilter03");
		public static readonly Utils.DriveParameter<bool> HUB_AI_FILTER_04 = RegisterHub<bool>("AIFilter04");
		public static readonly Utils.DriveParameter<bool> HUB_AI_FILTER_05 = RegisterHub<bool>("AIFilter05");
		public static readonly Utils.DriveParameter<bool> HUB_AI_FILTER_06 = RegisterHub<bool>("AIFilter06");
		public static readonly Utils.DriveParameter<bool> HUB_AI_FILTER_07 = RegisterHub<bool>("AIFilter07");
		public static readonly Utils.DriveParameter<bool> HUB_AI_FILTER_08 = RegisterHub<bool>("AIFilter08");
		public static readonly Utils.DriveParameter<bool> HUB_AI_FILTER_09 = RegisterHub<bool>("AIFilter09");
		public static readonly Utils.DriveParameter<bool> HUB_AI_FILTER_10 = RegisterHub<bool>("AIFilter10");
		public static readonly Utils.DriveParameter<bool> HUB_AI_FILTER_11 = RegisterHub<bool>("AIFilter11");
		public static readonly Utils.DriveParameter<bool> HUB_AI_FILTER_12 = RegisterHub<bool>("AIFilter12");
		/// <summary>
		/// The four IoConfig fields sit at 96 to 99 in bank 0.
		/// </summary>
		public static readonly Utils.DriveParameter<BitField4> HUB_M0_IO_CONFIG = RegisterHub<BitField4>("M0IoConfig", 96);
		public static readonly Utils.DriveParameter<BitField4> HUB_M1_IO_CONFIG = RegisterHub<BitField4>("M1IoConfig");
		public static readonly Utils.DriveParameter<BitField4> HUB_M2_IO_CONFIG = RegisterHub<BitField4>("M2IoConfig");
		public static readonly Utils.DriveParameter<BitField4> HUB_M3_IO_CONFIG = RegisterHub<BitField4>("M3IoConfig");
		/// <summary>
		/// Two limits per slot run from 108: M0 at 108 and 109, M1 at 110 and 111, ending with
		/// M3SoftLim1 at 115.
		/// </summary>
		public static readonly Utils.DriveParameter<int> HUB_M0_SOFT_LIM_0 = RegisterHub<int>("M0SoftLim0", 108);
		public static readonly Utils.DriveParameter<int> HUB_M0_SOFT_LIM_1 = RegisterHub<int>("M0SoftLim1");
		public static readonly Utils.DriveParameter<int> HUB_M1_SOFT_LIM_0 = RegisterHub<int>("M1SoftLim0");
		public static readonly Utils.DriveParameter<int> HUB_M1_SOFT_LIM_1 = RegisterHub<int>("M1SoftLim1");
		public static readonly Utils.DriveParameter<int> HUB_M2_SOFT_LIM_0 = RegisterHub<int>("M2SoftLim0");
		public static readonly Utils.DriveParameter<int> HUB_M2_SOFT_LIM_1 = RegisterHub<int>("M2SoftLim1");
		public static readonly Utils.DriveParameter<int> HUB_M3_SOFT_LIM_0 = RegisterHub<int>("M3SoftLim0");
		public static readonly Utils.DriveParameter<int> HUB_M3_SOFT_LIM_1 = RegisterHub<int>("M3SoftLim1");
		/// <summary>
		/// Explicit 121 skips 116 to 120 after M3SoftLim1.
		/// </summary>
		public static readonly Utils.DriveParameter<string> HUB_DOMAIN_NAME = RegisterHub<string>("DomainName", 121);
		/// <summary>
		/// EncVelResolution is at 126 and EncDirection at 127, which is 0x7F, the highest in-bank
		/// number below NVM_OFFSET.
		/// </summary>
		public static readonly Utils.DriveParameter<uint> HUB_ENC_VEL_RESOLUTION = RegisterHub<uint>("EncVelResolution", 126);
		public static readonly Utils.DriveParameter<byte> HUB_ENC_DIRECTION = RegisterHub<byte>("EncDirection");
		/// <summary>
		/// 282 moves into bank 1 at number 26, and the hub counter jumps to match.
		/// </summary>
		public static readonly Utils.DriveParameter<BitField4> HUB_APP_CONFIG_REG = RegisterHub<BitField4>("CfgApp", 282);
		/// <summary>
		/// 309 is bank 1, number 53.
		/// </summary>
		public static readonly Utils.DriveParameter<byte> HUB_KEEP_ALIVE_TIMEOUT = RegisterHub<byte>("KeepAliveTimeout", 309);
		/// <summary>
		/// 375 is bank 1, number 119; IoModeSelectIo6toIo12 and SyncOffset follow at 120 and 121.
		/// </summary>
		public static readonly Utils.DriveParameter<BitField4> HUB_IO_MODE_SELECT_IO_0_TO_IO_5 = RegisterHub<BitField4>("IoModeSelectIo0toIo5", 375);
		public static readonly Utils.DriveParameter<BitField4> HUB_IO_MODE_SELECT_IO_6_TO_IO_12 = RegisterHub<BitField4>("IoModeSelectIo6toIo12");
		public static readonly Utils.DriveParameter<byte> HUB_SYNC_OFFSET = RegisterHub<byte>("SyncOffset");
		/// <summary>
		/// 512 begins bank 2 at number 0. The 26 Low/High entries take 512 to 537, so DigiLog12High
		/// is bank 2, number 25.
		/// </summary>
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_00_LOW = RegisterHub<ushort>("DigiLog00Low", 512);
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_00_HIGH = RegisterHub<ushort>("DigiLog00High");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_01_LOW = RegisterHub<ushort>("DigiLog01Low");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_01_HIGH = RegisterHub<ushort>("DigiLog01High");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_02_LOW = RegisterHub<ushort>("DigiLog02Low");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_02_HIGH = RegisterHub<ushort>("DigiLog02High");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_03_LOW = RegisterHub<ushort>("DigiLog03Low");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_03_HIGH = RegisterHub<ushort>("DigiLog03High");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_04_LOW = RegisterHub<ushort>("DigiLog04Low");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_04_HIGH = RegisterHub<ushort>("DigiLog04High");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_05_LOW = RegisterHub<ushort>("DigiLog05Low");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_05_HIGH = RegisterHub<ushort>("DigiLog05High");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_06_LOW = RegisterHub<ushort>("DigiLog06Low");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_06_HIGH = RegisterHub<ushort>("DigiLog06High");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_07_LOW = RegisterHub<ushort>("DigiLog07Low");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_07_HIGH = RegisterHub<ushort>("DigiLog07High");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_08_LOW = RegisterHub<ushort>("DigiLog08Low");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_08_HIGH = RegisterHub<ushort>("DigiLog08High");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_09_LOW = RegisterHub<ushort>("DigiLog09Low");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_09_HIGH = RegisterHub<ushort>("DigiLog09High");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_10_LOW = RegisterHub<ushort>("DigiLog10Low");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_10_HIGH = RegisterHub<ushort>("DigiLog10High");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_11_LOW = RegisterHub<ushort>("DigiLog11Low");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_11_HIGH = RegisterHub<ushort>("DigiLog11High");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_12_LOW = RegisterHub<ushort>("DigiLog12Low");
		public static readonly Utils.DriveParameter<ushort> HUB_DIGI_LOG_12_HIGH = RegisterHub<ushort>("DigiLog12High");
		/// <summary>
		/// 571 is bank 2, number 59; the four delays run to 574.
		/// </summary>
		public static readonly Utils.DriveParameter<short> HUB_M0_READY_STATUS_DELAY = RegisterHub<short>("M0ReadyStatusDelay", 571);
		public static readonly Utils.DriveParameter<short> HUB_M1_READY_STATUS_DELAY = RegisterHub<short>("M1ReadyStatusDelay");
		public static readonly Utils.DriveParameter<short> HUB_M2_READY_STATUS_DELAY = RegisterHub<short>("M2ReadyStatusDelay");
		public static readonly Utils.DriveParameter<short> HUB_M3_READY_STATUS_DELAY = RegisterHub<short>("M3ReadyStatusDelay");
		/// <summary>
		/// 1024 is bank 4, number 0. As the last hub entry it leaves the hub counter at 1024, and
		/// it keeps the default Allowed setting, unlike the motor UserID0.
		/// </summary>
		public static readonly Utils.DriveParameter<string> HUB_USER_ID = RegisterHub<string>("UserID0",1024);
		/// <summary>
		/// Motor numbering starts from this explicit 1, independent of the hub counter.
		/// </summary>
		public static readonly Utils.DriveParameter<string> MOTOR_CHIP_VERSION = RegisterMotor<string>("Chip Version", 1, ModificationSetting.Never);
		/// <summary>
		/// Shares flat number 5 and the name "Options" with the hub entry, but it is a distinct
		/// object in the motor registry with its own settings entry.
		/// </summary>
		public static readonly Utils.DriveParameter<BitField4> MOTOR_OPTIONS = RegisterMotor<BitField4>("Options", 5, ModificationSetting.Never);
		public static readonly Utils.DriveParameter<double> MOTOR_WATCHDOG_TIME = RegisterMotor<double>("WDogTC", 11);
		public static readonly Utils.DriveParameter<BitField4> MOTOR_VALID_OP_MODES = RegisterMotor<BitField4>("ValidOpModes",15, ModificationSetting.Never);
		public static readonly Utils.DriveParameter<string> MOTOR_PN = RegisterMotor<string>("PN", 19, ModificationSetting.Never);
		/// <summary>
		/// CfgHw is at 23 and the unnumbered CfgApp after it at 24. The hub's CfgApp is a different
		/// object at 282.
		/// </summary>
		public static readonly Utils.DriveParameter<BitField4> MOTOR_CFG_HW = RegisterMotor<BitField4>("CfgHw", 23);
		public static readonly Utils.DriveParameter<BitField4> MOTOR_CFG_APP = RegisterMotor<BitField4>("CfgApp");
		public static readonly Utils.DriveParameter<double> MOTOR_SPD_LIM = RegisterMotor<double>("SpdLim", 53, ModificationSetting.Never);
		public static readonly Utils.DriveParameter<BitField4> MOTOR_CMD_TUNE_REG = RegisterMotor<BitField4>("CmdTuneReg", 63);
		public static readonly Utils.DriveParameter<double> MOTOR_ESTOP_DEC = RegisterMotor<double>("EStopDec", 65);
		public static readonly Utils.DriveParameter<double> MOTOR_STOP_QUAL_TIME = RegisterMotor<double>("StopQualTime", 72);
		public static readonly Utils.DriveParameter<double> MOTOR_STOP_QUAL_VEL = RegisterMotor<double>("StopQualVel", 74);
		public static readonly Utils.DriveParameter<double> MOTOR_RMS_STOPPED_SPEED = RegisterMotor<double>("RMSStoppedSpeed", 79, ModificationSetting.Never);
		public static readonly Utils.DriveParameter<double> MOTOR_IN_RANGE_WIN = RegisterMotor<double>("InRngWin", 91);
		/// <summary>
		/// InRngWin at 91 gives MvDnTime 92.
		/// </summary>
		public static readonly Utils.DriveParameter<double> MOTOR_MOVE_DONE_TIME = RegisterMotor<double>("MvDnTime");
		public static readonly Utils.DriveParameter<double> MOTOR_IN_RANGE_VELOCITY_WIN = RegisterMotor<double>("InRngVelWin", 97);
		public static readonly Utils.DriveParameter<double> MOTOR_IN_A_FILT_TC = RegisterMotor<double>("InAFiltTC", 99);
		public static readonly Utils.DriveParameter<double> MOTOR_IN_B_FILT_TC = RegisterMotor<double>("InBFiltTc", 102);
		/// <summary>
		/// CommAngleLim at 104 starts an unnumbered run: NoCommRamp through NoCommSettle take 105
		/// to 107, the three Induct entries 108 to 110, and VerifyTime 111.
		/// </summary>
		public static readonly Utils.DriveParameter<double> MOTOR_COMM_ANGLE_LIM = RegisterMotor<double>("CommAngleLim", 104);
		public static readonly Utils.DriveParameter<double> MOTOR_NO_COMM_RAMP = RegisterMotor<double>("NoCommRamp");
		public static readonly Utils.DriveParameter<double> MOTOR_NO_COMM_SWEEP = RegisterMotor<double>("NoCommSweep");
		public static readonly Utils.DriveParameter<double> MOTOR_NO_COMM_SETTLE = RegisterMotor<double>("NoCommSettle");
		public static readonly Utils.DriveParameter<double> MOTOR_INDUCT_VOLTS = RegisterMotor<double>("InductVolts", ModificationSetting.Never);
		public static readonly Utils.DriveParameter<double> MOTOR_INDUCT_RDG = RegisterMotor<double>("InductRdg", ModificationSetting.Never);
		public static readonly Utils.DriveParameter<double> MOTOR_INDUCT_SETUP = RegisterMotor<double>("InductSetup", ModificationSetting.Never);
		public static readonly Utils.DriveParameter<double> MOTOR_VERIFY_TIME = RegisterMotor<double>("VerifyTime");
		/// <summary>
		/// Explicit 113 skips 112; VerifyMinMotion and VerifyRampTime get 114 and 115.
		/// </summary>
		public static readonly Utils.DriveParameter<double> MOTOR_VERIFY_MAX_MOTION = RegisterMotor<double>("VerifyMaxMotion", 113);
		public static readonly Utils.DriveParameter<double> MOTOR_VERIFY_MIN_MOTION = RegisterMotor<double>("VerifyMinMotion");
		public static readonly Utils.DriveParameter<double> MOTOR_VERIFY_RAMP_TIME = RegisterMotor<double>("VerifyRampTime");
		/// <summary>
		/// 256 is bank 1, number 0; Imax and RMSmax follow at 257 and 258.
		/// </summary>
		public static readonly Utils.DriveParameter<double> MOTOR_ADC_MAX = RegisterMotor<double>("ADCMax", 256, ModificationSetting.Never);
		public static readonly Utils.DriveParameter<double> MOTOR_I_MAX = RegisterMotor<double>("Imax", ModificationSetting.Never);
		public static readonly Utils.DriveParameter<double> MOTOR_RMS_MAX = RegisterMotor<double>("RMSmax", ModificationSetting.Never);
		public static readonly Utils.DriveParameter<double> MOTOR_NO_COMM_TRQ = RegisterMotor<double>("NoCommTrq",267);
		/// <summary>
		/// RMSlim at 270 is followed by RMStime at 271, TrkErrLim at 272 and RMSinitLvl at 273.
		/// </summary>
		public static readonly Utils.DriveParameter<double> MOTOR_RMS_LIM = RegisterMotor<double>("RMSlim",270);
		public static readonly Utils.DriveParameter<double> MOTOR_RMS_TIME = RegisterMotor<double>("RMStime");
		public static readonly Utils.DriveParameter<double> MOTOR_TRK_ERR_LIM = RegisterMotor<double>("TrkErrLim");
		public static readonly Utils.DriveParameter<double> MOTOR_RMS_INIT_LEVEL = RegisterMotor<double>("RMSinitLvl");
		/// <summary>
		/// This entry is explicitly Sometimes, the same value GetModificationSetting returns for
		/// unregistered parameters.
		/// </summary>
		public static readonly Utils.DriveParameter<double> MOTOR_RMS_SLOW_LIM = RegisterMotor<double>("RMSSlowLim",275, ModificationSetting.Sometimes);
		/// <summary>
		/// 309 is bank 1 number 53, the same address as the hub's KeepAliveTimeout. Each lives in
		/// its own registry with its own instance. EncDens through RO then take 310 to 315.
		/// </summary>
		public static readonly Utils.DriveParameter<double> MOTOR_KIP_ADJ = RegisterMotor<double>("Kip Adj", 309);
		public static readonly Utils.DriveParameter<double> MOTOR_ENC_DENS = RegisterMotor<double>("EncDens", ModificationSetting.Never);
		public static readonly Utils.DriveParameter<double> MOTOR_POLES = RegisterMotor<double>("Poles", ModificationSetting.Never);
		public static readonly Utils.DriveParameter<double> MOTOR_KE = RegisterMotor<double>("Ke", ModificationSetting.Never);
		public static readonly Utils.DriveParameter<double> MOTOR_MTR_OHMS = RegisterMotor<double>("MtrOhms", ModificationSetting.Never);
		public static readonly Utils.DriveParameter<double> MOTOR_MTR_TC = RegisterMotor<double>("MtrTC", ModificationSetting.Never);
		public static readonly Utils.DriveParameter<double> MOTOR_RO = RegisterMotor<double>("RO", ModificationSetting.Never);
		/// <summary>
		/// Kip at 318 starts the longest unnumbered motor run, through Kfj at 331. Inserting a
		/// field anywhere in it shifts every later address up to KNV's explicit 333.
		/// </summary>
		public static readonly Utils.DriveParameter<double> MOTOR_KIP = RegisterMotor<double>("Kip", 318);
		public static readonly Utils.DriveParameter<double> MOTOR_KII = RegisterMotor<double>("Kii");
		public static readonly Utils.DriveParameter<double> MOTOR_CUSTOM_UNIT_STEPS = RegisterMotor<double>("CustomUnitsSteps");
		public static readonly Utils.DriveParameter<double> MOTOR_INDEX_DETECT_SPEED_LIM = RegisterMotor<double>("IndexDetectSpeedLim", ModificationSetting.Never);
		/// <summary>
		/// The space in "Active CmdRes" is part of the lookup key, as are the ones in "Kii Adj" and
		/// "Kip Adj".
		/// </summary>
		public static readonly Utils.DriveParameter<double> MOTOR_ACTIVE_CMD_RES = RegisterMotor<double>("Active CmdRes", ModificationSetting.Never);
		public static readonly Utils.DriveParameter<double> MOTOR_KR = RegisterMotor<double>("Kr");
		public static readonly Utils.DriveParameter<double> MOTOR_KII_ADJ = RegisterMotor<double>("Kii Adj");
		public static readonly Utils.DriveParameter<BitField4> MOTOR_CFG_TUNE = RegisterMotor<BitField4>("CfgTune");
		public static readonly Utils.DriveParameter<double> MOTOR_KV = RegisterMotor<double>("Kv");
		public static readonly Utils.DriveParameter<double> MOTOR_KP_OUT = RegisterMotor<double>("Kp-out");
		public static readonly Utils.DriveParameter<double> MOTOR_KI_OUT = RegisterMotor<double>("Ki-out");
		public static readonly Utils.DriveParameter<double> MOTOR_KFV_OUT = RegisterMotor<double>("Kfv");
		public static readonly Utils.DriveParameter<double> MOTOR_KFA_OUT = RegisterMotor<double>("Kfa");
		public static readonly Utils.DriveParameter<double> MOTOR_KFJ_OUT = RegisterMotor<double>("Kfj");
		/// <summary>
		/// 333 skips 332; the entries through StabWindow get 334 to 342.
		/// </summary>
		public static readonly Utils.DriveParameter<double> MOTOR_KNV_OUT = RegisterMotor<double>("KNV",333);
		public static readonly Utils.DriveParameter<double> MOTOR_AH_FILT_TC = RegisterMotor<double>("AHFiltTC");
		public static readonly Utils.DriveParameter<double> MOTOR_TRQ_BIAS = RegisterMotor<double>("TrqBias");
		public static readonly Utils.DriveParameter<double> MOTOR_AH_FUZZ = RegisterMotor<double>("AHfuzz");
		public static readonly Utils.DriveParameter<double> MOTOR_AH_HYST = RegisterMotor<double>("AHhyst");
		public static readonly Utils.DriveParameter<double> MOTOR_AH_HOLD = RegisterMotor<double>("AHhold");
		public static readonly Utils.DriveParameter<double> MOTOR_KP_ZERO = RegisterMotor<double>("Kp-zero");
		public static readonly Utils.DriveParameter<double> MOTOR_KI_ZERO = RegisterMotor<double>("Ki-zero");
		public static readonly Utils.DriveParameter<double> MOTOR_TGT_WINDOW = RegisterMotor<double>("TgtWindow");
		public static readonly Utils.DriveParameter<double> MOTOR_STAB_WINDOW = RegisterMotor<double>("StabWindow");
		/// <summary>
		/// KpFactor at 346 makes TrqLim 350 and TrqLimPos 351. TrqLimNeg then sets 353 explicitly,
		/// so 352 is unused.
		/// </summary>
		public static readonly Utils.DriveParameter<double> MOTOR_KP_FACTOR = RegisterMotor<double>("KpFactor", 346);
		public static readonly Utils.DriveParameter<double> MOTOR_KP_Z_FACTOR = RegisterMotor<double>("KpZFactor");
		public static readonly Utils.DriveParameter<double> MOTOR_KI_FACTOR = RegisterMotor<double>("KiFactor");
		public static readonly Utils.DriveParameter<double> MOTOR_FINE_TUNE_POSN = RegisterMotor<double>("FineTunePosn");
		public static readonly Utils.DriveParameter<double> MOTOR_TRQ_LIM = RegisterMotor<double>("TrqLim");
		public static readonly Utils.DriveParameter<double> MOTOR_TRQ_LIM_POS = RegisterMotor<double>("TrqLimPos");
		public static readonly Utils.DriveParameter<double> MOTOR_TRQ_LIM_NEG = RegisterMotor<double>("TrqLimNeg", 353);
		/// <summary>
		/// FldBckMvDn is at 355 and FldBckMvDnTC follows at 356.
		/// </summary>
		public static readonly Utils.DriveParameter<double> MOTOR_FLD_BCK_MV_DN = RegisterMotor<double>("FldBckMvDn", 355);
		public static readonly Utils.DriveParameter<double> MOTOR_FLD_BCK_MV_DN_TC = RegisterMotor<double>("FldBckMvDnTC");
		/// <summary>
		/// HrdStpVel to RMSSlowTC run from 359 to 364, mixing default Allowed entries with explicit
		/// Sometimes ones.
		/// </summary>
		public static readonly Utils.DriveParameter<double> MOTOR_HRD_STP_VEL = RegisterMotor<double>("HrdStpVel", 359);
		public static readonly Utils.DriveParameter<double> MOTOR_HRD_STP_TRIP = RegisterMotor<double>("HrdStpTrip");
		public static readonly Utils.DriveParameter<double> MOTOR_HRD_STP_TIME = RegisterMotor<double>("HrdStpTime");
		public static readonly Utils.DriveParameter<double> MOTOR_R_GEN_OFF = RegisterMotor<double>("RGenOff", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_HRD_STP_ALT_TRQ_LIM = RegisterMotor<double>("HrdStpAltTrqLim");
		public static readonly Utils.DriveParameter<double> MOTOR_RMS_SLOW_TC = RegisterMotor<double>("RMSSlowTC", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_DELAY_DISABLE = RegisterMotor<double>("DelayDisable",368);
		/// <summary>
		/// RGenTC is at 370, with RGenOn at 371 and VBusAdjRate at 372.
		/// </summary>
		public static readonly Utils.DriveParameter<double> MOTOR_R_GEN_TC = RegisterMotor<double>("RGenTC", 370, ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_R_GEN_ON = RegisterMotor<double>("RGenOn", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_V_BUS_ADJ_RATE = RegisterMotor<double>("VBusAdjRate", ModificationSetting.Sometimes);
		/// <summary>
		/// 517 is bank 2, number 5. The two Sometimes entries after it take 518 and 519, and the
		/// key for "AC Loss TC" keeps its spaces.
		/// </summary>
		public static readonly Utils.DriveParameter<BitField12> MOTOR_SHUTDOWN_MASK = RegisterMotor<BitField12>("ShutdownMask", 517, ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_AC_LOSS_TC = RegisterMotor<double>("AC Loss TC", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_AC_WIRING_ERROR_TC = RegisterMotor<double>("ACWiringErrorTC", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PWR_UP_HOLDOFF_TIME = RegisterMotor<double>("PwrUpHoldoffTime",521);
		/// <summary>
		/// -1 places this motor entry at bank 255, number 255, like the hub's UserDesc. The next
		/// field resets the counter with 540.
		/// </summary>
		public static readonly Utils.DriveParameter<string> MOTOR_USER_DESC = RegisterMotor<string>("UserDesc", -1, ModificationSetting.Never);
		/// <summary>
		/// 540 is bank 2, number 28; UserDesc1 to UserDesc4 take 541 to 544.
		/// </summary>
		public static readonly Utils.DriveParameter<string> MOTOR_USER_DESC0 = RegisterMotor<string>("UserDesc0", 540);
		public static readonly Utils.DriveParameter<string> MOTOR_USER_DESC1 = RegisterMotor<string>("UserDesc1");
		public static readonly Utils.DriveParameter<string> MOTOR_USER_DESC2 = RegisterMotor<string>("UserDesc2");
		public static readonly Utils.DriveParameter<string> MOTOR_USER_DESC3 = RegisterMotor<string>("UserDesc3");
		public static readonly Utils.DriveParameter<string> MOTOR_USER_DESC4 = RegisterMotor<string>("UserDesc4");
		/// <summary>
		/// 578 is bank 2, number 66; OverTempUser and IBLimUser follow at 579 and 580.
		/// </summary>
		public static readonly Utils.DriveParameter<double> MOTOR_MIN_OPER_V = RegisterMotor<double>("MinOperV", 578,ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_OVER_TEMP_USER = RegisterMotor<double>("OverTempUser", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_IB_LIM_USER = RegisterMotor<double>("IBLimUser", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_IP_HOMING_OFFSET = RegisterMotor<double>("IPHomingOffset",583);
		/// <summary>
		/// 595 is bank 2, number 83.
		/// </summary>
		public static readonly Utils.DriveParameter<double> MOTOR_CUSTOM_UNIT_REVS = RegisterMotor<double>("CustomUnitsRevs", 595, ModificationSetting.Sometimes);
		/// <summary>
		/// 785 is bank 3, number 17. The homing entries take 786 to 790, with PhysHomeClearance,
		/// typed int, at 787.
		/// </summary>
		public static readonly Utils.DriveParameter<double> MOTOR_MAX_MOTOR_SPEED = RegisterMotor<double>("MaxMotorSpeed", 785, ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_HOMING_METHOD = RegisterMotor<double>("HomingMethod");
		public static readonly Utils.DriveParameter<int> MOTOR_PHYS_HOME_CLEARANCE = RegisterMotor<int>("PhysHomeClearance");
		public static readonly Utils.DriveParameter<double> MOTOR_HOMING_ACCEL_2 = RegisterMotor<double>("HomingAccel2");
		public static readonly Utils.DriveParameter<double> MOTOR_HOMING_FAST_VEL = RegisterMotor<double>("HomingFastVel");
		public static readonly Utils.DriveParameter<double> MOTOR_HOMING_SLOW_VEL = RegisterMotor<double>("HomingSlowVel");
		/// <summary>
		/// 826 is bank 3, number 58; CustomUnitStr follows at 827.
		/// </summary>
		public static readonly Utils.DriveParameter<double> MOTOR_OVERSPEED_TIMEOUT = RegisterMotor<double>("OverspeedTimeout",826, ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<BitField6> MOTOR_CUSTOM_UNIT_STR = RegisterMotor<BitField6>("CustomUnitStr", ModificationSetting.Sometimes);
		/// <summary>
		/// Eight preset moves of five entries each run from 828 to 867, so move n's Type is at 828
		/// + 5(n − 1); for example, move 3's Type is at 838. All of them are Sometimes.
		/// </summary>
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE1_TYPE = RegisterMotor<double>("PresetMove1Type", 828, ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE1_POSN = RegisterMotor<double>("PresetMove1Posn", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE1_VEL = RegisterMotor<double>("PresetMove1Vel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE1_ACCEL = RegisterMotor<double>("PresetMove1Accel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE1_DECEL = RegisterMotor<double>("PresetMove1Decel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE2_TYPE = RegisterMotor<double>("PresetMove2Type", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE2_POSN = RegisterMotor<double>("PresetMove2Posn", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE2_VEL = RegisterMotor<double>("PresetMove2Vel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE2_ACCEL = RegisterMotor<double>("PresetMove2Accel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE2_DECEL = RegisterMotor<double>("PresetMove2Decel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE3_TYPE = RegisterMotor<double>("PresetMove3Type", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE3_POSN = RegisterMotor<double>("PresetMove3Posn", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE3_VEL = RegisterMotor<double>("PresetMove3Vel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE3_ACCEL = RegisterMotor<double>("PresetMove3Accel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE3_DECEL = RegisterMotor<double>("PresetMove3Decel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE4_TYPE = RegisterMotor<double>("PresetMove4Type", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE4_POSN = RegisterMotor<double>("PresetMove4Posn", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE4_VEL = RegisterMotor<double>("PresetMove4Vel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE4_ACCEL = RegisterMotor<double>("PresetMove4Accel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE4_DECEL = RegisterMotor<double>("PresetMove4Decel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE5_TYPE = RegisterMotor<double>("PresetMove5Type", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE5_POSN = RegisterMotor<double>("PresetMove5Posn", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE5_VEL = RegisterMotor<double>("PresetMove5Vel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE5_ACCEL = RegisterMotor<double>("PresetMove5Accel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE5_DECEL = RegisterMotor<double>("PresetMove5Decel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE6_TYPE = RegisterMotor<double>("PresetMove6Type", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE6_POSN = RegisterMotor<double>("PresetMove6Posn", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE6_VEL = RegisterMotor<double>("PresetMove6Vel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE6_ACCEL = RegisterMotor<double>("PresetMove6Accel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE6_DECEL = RegisterMotor<double>("PresetMove6Decel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE7_TYPE = RegisterMotor<double>("PresetMove7Type", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE7_POSN = RegisterMotor<double>("PresetMove7Posn", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE7_VEL = RegisterMotor<double>("PresetMove7Vel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE7_ACCEL = RegisterMotor<double>("PresetMove7Accel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE7_DECEL = RegisterMotor<double>("PresetMove7Decel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE8_TYPE = RegisterMotor<double>("PresetMove8Type", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE8_POSN = RegisterMotor<double>("PresetMove8Posn", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE8_VEL = RegisterMotor<double>("PresetMove8Vel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE8_ACCEL = RegisterMotor<double>("PresetMove8Accel", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_PRESET_MOVE8_DECEL = RegisterMotor<double>("PresetMove8Decel", ModificationSetting.Sometimes);
		/// <summary>
		/// This is the only entry with a non-default scale: 32768.0 / 100 is 327.68, passed to
		/// DriveParameter. nvm is given positionally as false only to reach the scale argument. 869
		/// is bank 3, number 101, and ClampQualTime and ClampTC follow at 870 and 871.
		/// </summary>
		public static readonly Utils.DriveParameter<short> MOTOR_CLAMP_TRQ = RegisterMotor<short>("ClampTrq",869, ModificationSetting.Sometimes, false, 32768.0/100);
		public static readonly Utils.DriveParameter<double> MOTOR_CLAMP_QUAL_TIME = RegisterMotor<double>("ClampQualTime", ModificationSetting.Sometimes);
		public static readonly Utils.DriveParameter<double> MOTOR_CLAMP_TC = RegisterMotor<double>("ClampTC", ModificationSetting.Sometimes);
		/// <summary>
		/// 1024 is bank 4, number 0, like the hub's UserID0, but this one is registered as Never
		/// while the hub entry is Allowed; GetModificationSetting tells them apart by instance.
		/// </summary>
		public static readonly Utils.DriveParameter<string> MOTOR_USER_ID = RegisterMotor<string>("UserID0",1024, ModificationSetting.Never);


		#region Parameter numbers specific to the I/O Hub Motor Object
		/// <summary>
		/// The current hub parameter number.
		/// </summary>
		private static int s_currentHubParamNum = 0;
		/// <summary>
		/// The current motor parameter number.
		/// </summary>
		private static int s_currentMotorParamNum = 0;
		#endregion
	}
}
