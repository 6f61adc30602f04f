/*
 * Stand-in for the device maker's native motor library (namespace sFnd), which cannot be had. It is
 * a plain simulated device: up to three hub ports, the first two each holding two ClearPath-SC
 * motors and the third one node of each other kind the program knows (an EtherNet/IP hub, an
 * EtherCAT drive, an EtherNet/IP native drive and an EtherNet/IP drive), whose parameters, status
 * and alert registers, outputs, motion, scope data, EtherNet/IP assemblies and EtherCAT object
 * dictionary live in unmanaged memory
 * (NativeMemory), so every object keeps a fixed address and the wrapper reaches it by pointer and
 * at the fixed offsets it uses. Opening the ports fires the network-changed and cache-invalidate
 * callbacks. No serial port is opened: the port names the program gives (from its port provider)
 * are simply accepted and kept. Registers and parameters share one table per node, indexed by the
 * wrapper's parameter numbers, so a section value (e.g. Motion.VelLimit) and the same parameter
 * read by number are the same storage. Each node id has a table of what its nodes report about
 * each parameter (whether they hold it, value type, sign, size, unit, group, write access level
 * and range); status registers carry their bits where the drive has them, the output
 * register's enable request bit enables the drive, and a homing request in the set flags homes it.
 */
using System.Diagnostics;
using System.Numerics;
using System.Runtime.InteropServices;

namespace sFnd
{
    /// <summary>Error codes; the values match the wrapper's cliCNErrCode.</summary>
    public enum _cnErrCode
    {
        MN_OK = 0,
        MN_ERR_FAIL = unchecked((int)0x80040001),
        MN_ERR_TIMEOUT = unchecked((int)0x80040002),
        MN_ERR_OFFLINE = unchecked((int)0x80040008),
        MN_ERR_PARAM_RANGE = unchecked((int)0x80040009),
        MN_ERR_CLOSED = unchecked((int)0x8004000C),
        MN_ERR_DATAACQ_EMPTY = unchecked((int)0x80040026),
        MN_ERR_BADARG = unchecked((int)0x80040027),
        MN_ERR_WRONG_NODE_TYPE = unchecked((int)0x80040028),
        MN_ERR_FILE_OPEN = unchecked((int)0x80040041),
        MN_ERR_FILE_WRONG = unchecked((int)0x80040042),
        MN_ERR_FILE_BAD = unchecked((int)0x80040043),
        MN_ERR_FILE_ENABLED = unchecked((int)0x80040044),
        MN_ERR_CMD_ACCESS_LVL = unchecked((int)0x80040105),
        MN_ERR_CMD_MV_SHUTDOWN = unchecked((int)0x8004010A),
    }

    /// <summary>Link rates; the values match the wrapper's cliNetworkRates.</summary>
    public enum _netRates
    {
        MN_BAUD_1X = 9600,
        MN_BAUD_12X = 115200,
        MN_BAUD_24X = 230400,
        MN_BAUD_48X = 460800,
        MN_BAUD_96X = 921600,
        MN_BAUD_108X = 1036800,
    }

    /// <summary>Simulation constants and the shared parameter store.</summary>
    public static unsafe class Sim
    {
        public const int PortMax = 3;
        public const int NodesPerPort = 2;
        /// <summary>Nodes of the third port, which holds one node of each other kind.</summary>
        public const int NodesOnMixedPort = 4;
        public const int ParamCount = 1100;
        public const int TextLen = 64;
        public const int ScopeDepth = 4096;
        public const int UserBankSize = 13;
        /// <summary>Bytes of the model (part number) text, with its terminating zero.</summary>
        public const int PartNumSize = 32;
        /// <summary>Node types (the wrapper's cliIInfo._nodeTypes): ClearPath-SC, ClearPath-SC advanced, EtherNet/IP.</summary>
        public const int NtSc = 2, NtScAdv = 3, NtIp = 4;
        /// <summary>Node ids (the wrapper's cliNodeIds).</summary>
        public const int IdMicroLoop = 0x0b, IdSc = 0x0c, IdEc = 0x0f, IdIpNative = 0x10, IdIpHub = 0x11, IdIp = 0x12;
        /// <summary>Hardware platforms (the wrapper's cliMNOptionReg._hwPlatforms).</summary>
        public const int HwClearPath = 0, HwMicroLoop = 2, HwEtherCat = 3, HwIpNative = 5, HwIpHub = 6;
        /// <summary>EtherNet/IP assemblies: bytes from the target (run) and to it (idle), read in chunks.</summary>
        public const int AsmT2OSize = 288, AsmO2TSize = 192, AsmChunk = 32;
        /// <summary>EtherCAT object dictionary entry flags.</summary>
        public const byte EcSigned = 1, EcString = 2, EcHex = 4, EcWritePreOp = 8, EcWriteSafeOp = 16, EcWriteOp = 32,
            EcWrite = EcWritePreOp | EcWriteSafeOp | EcWriteOp;
        /// <summary>Parameter flags; a real-time parameter changes on the node by itself.</summary>
        public const byte ReadOnly = 1, Volatile = 2, RealTime = 4;
        /// <summary>Text slots of a node.</summary>
        public const int TxtFirmware = 0, TxtHardware = 1, TxtModel = 2, TxtMotorFile = 3, TxtUserID = 4, TxtUserDesc = 5, TextCount = 6;
        /// <summary>Parameter numbers the simulation acts on (the wrapper's ParameterKeys values).</summary>
        public const int PMonitorAmplitude = 29, PMonitorVariable = 30, PSerialNumber = 59, PHardwareRevision = 64,
            PPositionCmd = 67, PPositionMeas = 68, PVelocityCmd = 69, PVelocityMeas = 70, PRmsLevel = 71,
            PBusVoltageMeas = 74, PTorqueMeas = 75, PTorqueCmd = 76, PTemperature = 77, PTrackingErrorLimit = 23,
            PSpeedLimit = 42, PTorqueLimit = 13, PSampleRate = 14, PMonitorFiltered = 52, PEncoderResolution = 19, PPartNumber = 172,
            PAccelLimit = 159, PDecelLimit = 160, PVelocityLimit = 161, PHeadDx = 162, PTailDx = 163, PHeadTailVel = 164,
            PAlertRegister = 175, PWarnRt = 176, PStatusAccum = 180, PStatusRt = 181, PStatusRise = 185, PStopType = 186,
            PWatchdog = 187, PAAfter = 217, PBBefore = 218, PSoftLimit1 = 414, PSoftLimit2 = 415, PMoveDwell = 227,
            PDelayToDisable = 410, PJogVelocity = 213, PJogAccel = 214, PConfigApp = 171, PConfigHardware = 170, PPowerStatus = 428, POutputRegister = 149,
            PUserOutRegister = 407, PUserRAM = 58, PFirmwareCode = 173, PPosnTracking = 216, PJerkLimit = 43,
            PJerkDelay = 55, PStopDecel = 102, PCapturedPos = 416, PCapturedHiRes = 417, PRmsTc = 25,
            PNegRelaxTc = 83, PNegTrq = 80, PPosRelaxTc = 84, PPosTrq = 81, PStatusFall = 179, PAttnMask = 182,
            PWarnMask = 177, PAlertMask = 184, PAttnMaskDriver = 411, PFirmwareId = 697,
            PEsmState = 523, POptionRegister = 62, PIpAddressDfu = 531, PNetMaskDfu = 532, PGatewayDfu = 533, PDhcpDfu = 558;
        /// <summary>Status register bits, at the places the drive has them.</summary>
        public const ulong StWarning = 1UL << 0, StNotReady = 1UL << 2, StMoveBufAvail = 1UL << 3, StReady = 1UL << 4,
            StAlert = 1UL << 6, StNodeStopped = 1UL << 10, StHoming = 1UL << 12, StEnabled = 1UL << 15, StMoveDone = 1UL << 17,
            StVelAtTarget = 1UL << 21, StTorqueSat = 1UL << 26, StInMotion = 1UL << 32, StAtTarget = 1UL << 38,
            StWasHomed = 1UL << 11, StDisabled = 1UL << 30;
        /// <summary>
        /// Homing: the set flags register and its request bit, the homing velocity, acceleration and
        /// offset, and the application config's bits for the offset move in the homing direction and
        /// homing in the negative direction.
        /// </summary>
        public const int PSetFlags = 285, PHomingVel = 246, PHomingAccel = 344, PHomingOffset = 258;
        public const ulong SfHomingRequest = 1 << 2, AppOffsetInHomeDir = 1UL << 16, AppHomingNeg = 1UL << 19;
        /// <summary>Output register bits of the simulation: the enable request.</summary>
        public const ulong OutEnableReq = 1 << 2;
        /// <summary>Alert register bits of the simulation.</summary>
        public const ulong AlTrackingShutdown = 1 << 0;

        /// <summary>Allocates zeroed unmanaged memory that never moves.</summary>
        public static T* Alloc<T>() where T : unmanaged => (T*)NativeMemory.AllocZeroed((nuint)sizeof(T));

        public static double NowMs => Stopwatch.GetTimestamp() * 1000.0 / Stopwatch.Frequency;

        /// <summary>
        /// Reads a parameter; the motion values are brought up to date first. The status rise
        /// register latches rising edges until it is read: reading it returns them and clears it.
        /// </summary>
        public static double Get(INode* node, int param)
        {
            NodeData* d = node->Data;
            if ((uint)param >= ParamCount) return 0;
            if (param is PPositionMeas or PPositionCmd or PVelocityMeas or PVelocityCmd or PStatusRt or PPosnTracking or PStatusRise) d->Advance();
            double value = d->Params[param];
            if (param == PStatusRise) d->Params[param] = 0;
            return value;
        }

        /// <summary>Writes a parameter as the node would, refusing read-only ones.</summary>
        public static _cnErrCode Set(INode* node, int param, double value)
        {
            if ((uint)param >= ParamCount) return _cnErrCode.MN_ERR_BADARG;
            NodeData* d = node->Data;
            if ((d->Flags[param] & ReadOnly) != 0) return _cnErrCode.MN_ERR_CMD_ACCESS_LVL;
            d->Params[param] = value;
            // The output register's enable request bit enables and disables the drive.
            if (param == POutputRegister && (((ulong)value & OutEnableReq) != 0) != (d->Enabled != 0)) node->Enable(d->Enabled == 0);
            // The node takes a homing request off the set flags and homes.
            if (param == PSetFlags && ((ulong)value & SfHomingRequest) != 0)
            {
                d->Params[param] = (ulong)value & ~SfHomingRequest;
                d->StartHoming();
            }
            // A written parameter is reported to the registered change handler.
            SysManager* mgr = node->Port->Mgr;
            if (mgr->ParamChanged != null)
            {
                _mnParamChg chg = new _mnParamChg { newValue = value, node = (int)node->Index, net = (int)node->Port->NetNumber, paramNum = param };
                mgr->ParamChanged(&chg);
            }
            return _cnErrCode.MN_OK;
        }

        public static ulong Bits(INode* node, int param) => (ulong)Get(node, param);

        /// <summary>Raises alert bits on a node as the drive would on a fault, logging it; it also drops the enable.</summary>
        public static void RaiseAlert(INode* node, ulong alertBits)
        {
            NodeData* d = node->Data;
            d->Advance();
            d->Params[PAlertRegister] = (ulong)d->Params[PAlertRegister] | alertBits;
            d->Params[PStatusAccum] = (ulong)d->Params[PStatusAccum] | StAlert;
            // Each raised alert is logged with the node's time in ms and its lowest bit number.
            if (d->AlertLogCount < 16)
            {
                d->AlertLogTime[d->AlertLogCount] = (uint)NowMs;
                d->AlertLogReason[d->AlertLogCount++] = BitOperations.TrailingZeroCount(alertBits);
            }
            d->Enabled = 0;
            d->Hold();
        }

        public static sbyte* Text(INode* node, int slot) => node->Data->Text + slot * TextLen;

        public static void SetText(INode* node, int slot, string text)
        {
            sbyte* p = Text(node, slot);
            int n = 0;
            foreach (char c in text ?? "")
            {
                if (n == TextLen - 1) break;
                p[n++] = (sbyte)(c < 128 ? c : '?');
            }
            p[n] = 0;
        }

        public static string GetText(INode* node, int slot) => new string(Text(node, slot));
    }

    /// <summary>The simulated drive's memory: parameters, texts, motion and scope state.</summary>
    public unsafe struct NodeData
    {
        public fixed double Params[Sim.ParamCount];
        public fixed byte Flags[Sim.ParamCount];
        public fixed sbyte Text[Sim.TextCount * Sim.TextLen];
        public int Enabled;
        public int Moving;
        public int VelMove;
        public int Stopped;
        /// <summary>Bits 0-1 net source (1: diagnostic net), 2-3 application access, 4-5 diagnostic access.</summary>
        public _mnNetStatus NetStatus;
        public double MoveStartMs, MoveFrom, MoveTo, MoveMs, MoveVel, MoveAcc, MoveDec, DwellMs;
        /// <summary>Repeat the move (1), or go back and forth (1), until stopped.</summary>
        public int Repeat, Reciprocate;
        /// <summary>A triggered move waits here until its trigger.</summary>
        public int Pending, PendingVelMove;
        public double PendingTarget, PendingVel;
        public uint Group;
        public int Homing, Homed, HomingValid, PosFoldback, NegFoldback;
        public int StimMode;
        public double StimAmplitude, StimPeriod;
        public int AlertLogCount;
        public fixed uint AlertLogTime[16];
        public fixed int AlertLogReason[16];
        public int AlertLogRead;
        public int MoveCount;
        // Scope: two channels of monitor state and a capture started at ScopeStartMs.
        public fixed ushort MonVar[2];
        public fixed double MonGain[2];
        public fixed double MonTc[2];
        public int ScopeRunning, ScopeMode;
        public double ScopeStartMs, ScopePeriodMs;
        public uint ScopeTaken, ScopeEnd;
        public fixed byte EcEeprom[256];
        /// <summary>User data: four banks of UserBankSize bytes.</summary>
        public fixed byte UserData[4 * Sim.UserBankSize];
        /// <summary>EtherNet/IP assemblies: the live ones and the run assembly taken by the last prepare.</summary>
        public fixed byte AsmT2O[Sim.AsmT2OSize];
        public fixed byte AsmO2T[Sim.AsmO2TSize];
        public fixed byte AsmT2OTaken[Sim.AsmT2OSize];
        /// <summary>An IP hub's network settings in force: address, gateway, mask and DHCP (the stored ones are parameters).</summary>
        public uint NetAddress, NetGateway, NetMask, NetDhcp;

        /// <summary>Duration in ms of a trapezoidal move (accel acc, decel dec) of the given length.</summary>
        public static double MoveDuration(double dist, double vel, double acc, double dec)
        {
            dist = Math.Abs(dist);
            if (vel <= 0 || acc <= 0 || dec <= 0 || dist == 0) return 0;
            double vPeak = Math.Min(vel, Math.Sqrt(2 * dist * acc * dec / (acc + dec)));
            double ramps = vPeak * vPeak / (2 * acc) + vPeak * vPeak / (2 * dec);
            return 1000.0 * (vPeak / acc + vPeak / dec + (dist - ramps) / vPeak);
        }

        /// <summary>Brings position, velocity and status up to the present time.</summary>
        public void Advance()
        {
            if (Moving != 0)
            {
                // Repeated and reciprocating moves chain their segments end to end.
                double seg = MoveMs + DwellMs;
                while (VelMove == 0 && (Repeat != 0 || Reciprocate != 0) && seg > 0 && Sim.NowMs - MoveStartMs >= seg)
                {
                    double d = MoveTo - MoveFrom;
                    MoveFrom = MoveTo;
                    MoveTo = Reciprocate != 0 ? MoveFrom - d : MoveFrom + d;
                    MoveStartMs += seg;
                }
                StateAt(Sim.NowMs, out double pos, out double vel, out bool moving);
                Params[Sim.PPositionCmd] = Params[Sim.PPositionMeas] = pos;
                Params[Sim.PVelocityCmd] = Params[Sim.PVelocityMeas] = vel;
                if (!moving) Moving = 0;
            }
            // Homing ends with its offset move: where that ends is home, position 0.
            if (Homing != 0 && Moving == 0)
            {
                Params[Sim.PPositionCmd] = Params[Sim.PPositionMeas] = MoveFrom = MoveTo = 0;
                Homing = 0;
                Homed = HomingValid = 1;
            }
            UpdateStatus();
        }

        /// <summary>
        /// Position and velocity at a time on the present move (before it started: its start point;
        /// after it ended: its end point), and whether it is still running then.
        /// </summary>
        public void StateAt(double ms, out double pos, out double vel, out bool moving)
        {
            double el = ms - MoveStartMs;
            if (el < 0)
            {
                pos = MoveFrom;
                vel = 0;
                moving = false;
                return;
            }
            if (VelMove != 0)
            {
                pos = MoveFrom + MoveVel * el / 1000.0;
                vel = MoveVel;
                moving = true;
                return;
            }
            double from = MoveFrom, to = MoveTo, seg = MoveMs + DwellMs;
            while ((Repeat != 0 || Reciprocate != 0) && seg > 0 && el >= seg)
            {
                double d = to - from;
                from = to;
                to = Reciprocate != 0 ? from - d : from + d;
                el -= seg;
            }
            moving = Repeat != 0 || Reciprocate != 0 ? seg > 0 : el < seg;
            // Trapezoid (or triangle) profile from 'from' to 'to'.
            double t = el / 1000.0, dist = Math.Abs(to - from), sign = Math.Sign(to - from), s, v;
            double vPeak = dist == 0 ? 0 : Math.Min(MoveVel, Math.Sqrt(2 * dist * MoveAcc * MoveDec / (MoveAcc + MoveDec)));
            double ta = vPeak / MoveAcc, td = vPeak / MoveDec, T = MoveMs / 1000.0;
            if (t >= T || dist == 0) { s = dist; v = 0; }
            else if (t < ta) { s = 0.5 * MoveAcc * t * t; v = MoveAcc * t; }
            else if (t < T - td) { s = 0.5 * MoveAcc * ta * ta + vPeak * (t - ta); v = vPeak; }
            else { double r = T - t; s = dist - 0.5 * MoveDec * r * r; v = MoveDec * r; }
            pos = from + sign * s;
            vel = sign * v;
        }

        /// <summary>Holds the node where it is now (a stop or a disable).</summary>
        public void Hold()
        {
            Advance();
            MoveFrom = MoveTo = Params[Sim.PPositionCmd];
            MoveStartMs = Sim.NowMs;
            MoveMs = DwellMs = 0;
            Moving = VelMove = Pending = Repeat = Reciprocate = Homing = 0;
            Params[Sim.PVelocityCmd] = Params[Sim.PVelocityMeas] = 0;
            UpdateStatus();
        }

        /// <summary>Starts a positional move now; asymmetric moves decelerate at the decel limit.</summary>
        public void StartPosn(double target, bool absolute, bool dwell, bool asym, bool repeat, bool reciprocate)
        {
            MoveFrom = Params[Sim.PPositionCmd];
            MoveTo = absolute ? target : MoveFrom + target;
            MoveVel = Params[Sim.PVelocityLimit];
            MoveAcc = Params[Sim.PAccelLimit];
            MoveDec = asym ? Params[Sim.PDecelLimit] : MoveAcc;
            MoveMs = MoveDuration(MoveTo - MoveFrom, MoveVel, MoveAcc, MoveDec);
            DwellMs = dwell ? Params[Sim.PMoveDwell] : 0;
            Repeat = repeat ? 1 : 0;
            Reciprocate = reciprocate ? 1 : 0;
            MoveStartMs = Sim.NowMs;
            VelMove = 0;
            Moving = 1;
            Params[Sim.PStatusRise] = (ulong)Params[Sim.PStatusRise] & ~Sim.StMoveDone;
            UpdateStatus();
        }

        /// <summary>
        /// Homes the node if it may move: the home (hard stop or switch) is found where the node
        /// stands, then the offset move runs at the homing velocity and acceleration, away from
        /// home or in the homing direction as the application config says; Advance ends it.
        /// </summary>
        public void StartHoming()
        {
            Advance();
            if (Enabled == 0 || (ulong)Params[Sim.PAlertRegister] != 0 || Stopped != 0) return;
            ulong app = (ulong)Params[Sim.PConfigApp];
            double homeDir = (app & Sim.AppHomingNeg) != 0 ? -1 : 1;
            double offsetDir = (app & Sim.AppOffsetInHomeDir) != 0 ? homeDir : -homeDir;
            StartPosn(offsetDir * Params[Sim.PHomingOffset], false, false, false, false, false);
            MoveVel = Params[Sim.PHomingVel];
            MoveAcc = MoveDec = Params[Sim.PHomingAccel];
            MoveMs = MoveDuration(MoveTo - MoveFrom, MoveVel, MoveAcc, MoveDec);
            Homing = 1;
            Homed = 0;
            UpdateStatus();
        }

        public void StartVel(double velocity)
        {
            MoveFrom = Params[Sim.PPositionCmd];
            MoveVel = velocity;
            MoveStartMs = Sim.NowMs;
            VelMove = 1;
            Moving = 1;
            Repeat = Reciprocate = 0;
            UpdateStatus();
        }

        public void UpdateStatus()
        {
            ulong rt = 0;
            if (Enabled != 0) rt |= Sim.StEnabled; else rt |= Sim.StNotReady | Sim.StDisabled;
            if ((ulong)Params[Sim.PAlertRegister] != 0) rt |= Sim.StAlert | Sim.StNotReady;
            if ((rt & Sim.StNotReady) == 0) rt |= Sim.StReady;
            if (Pending == 0) rt |= Sim.StMoveBufAvail;
            if (Homing != 0) rt |= Sim.StHoming;
            if (Homed != 0) rt |= Sim.StWasHomed;
            if ((ulong)Params[Sim.PWarnRt] != 0) rt |= Sim.StWarning;
            if (Moving != 0) rt |= Sim.StInMotion; else rt |= Sim.StMoveDone;
            if (Moving == 0 && VelMove == 0 && Params[Sim.PPositionCmd] == MoveTo) rt |= Sim.StAtTarget;
            if (Stopped != 0) rt |= Sim.StNodeStopped;
            if (Moving != 0 && VelMove != 0) rt |= Sim.StVelAtTarget;   // velocity moves reach their speed at once
            ulong old = (ulong)Params[Sim.PStatusRt];
            Params[Sim.PStatusRise] = (ulong)Params[Sim.PStatusRise] | (rt & ~old);
            Params[Sim.PStatusFall] = (ulong)Params[Sim.PStatusFall] | (old & ~rt);
            Params[Sim.PStatusAccum] = (ulong)Params[Sim.PStatusAccum] | rt;
            Params[Sim.PStatusRt] = rt;
        }
    }

    #region Root, ports and nodes
    /// <summary>The system manager: three port slots and the registered callbacks.</summary>
    public unsafe struct SysManager
    {
        /// <summary>The manager made by the last CreateSysManager; data acquisition finds nodes through it.</summary>
        public static SysManager* Current;
        public IPort* Port0, Port1, Port2;
        public uint PortsOpened;
        public int UserSettingsLoaded;
        public delegate* unmanaged<ushort, ushort, void> NetworkChanged;
        public delegate* unmanaged<ushort, ushort, void> InvalidateCache;
        public delegate* unmanaged<_mnParamChg*, void> ParamChanged;

        public static SysManager* Create()
        {
            SysManager* m = Sim.Alloc<SysManager>();
            m->Port0 = IPort.Create(m, 0);
            m->Port1 = IPort.Create(m, 1);
            m->Port2 = IPort.Create(m, 2);
            // The user settings file is looked for beside the program, as the library does.
            m->UserSettingsLoaded = LoadUserSettings() ? 1 : 0;
            Current = m;
            return m;
        }

        public const string UserSettingsFile = "Syraren User Settings.xml";

        /// <summary>True if the user settings file is beside the program and reads as XML.</summary>
        private static bool LoadUserSettings()
        {
            try
            {
                System.Xml.Linq.XDocument.Load(Path.Combine(AppContext.BaseDirectory, UserSettingsFile));
                return true;
            }
            catch (Exception ex) when (ex is IOException or System.Xml.XmlException or UnauthorizedAccessException)
            {
                return false;
            }
        }

        public double TimeStampMsec() => Sim.NowMs;

        /// <summary>The names the ports were given.</summary>
        public void PortNames(List<string> names)
        {
            for (int i = 0; i < Sim.PortMax; i++)
            {
                string name = new string(Ports(i)->Spec.PortName);
                if (name.Length > 0) names.Add(name);
            }
        }

        public IPort* Ports(int index) => index switch { 0 => Port0, 1 => Port1, 2 => Port2, _ => null };

        /// <summary>Keeps the name given for a port; any name is accepted (no serial port is touched).</summary>
        public _cnErrCode ComPortHub(uint netNumber, string portPath, _netRates rate)
        {
            IPort* p = Ports((int)netNumber);
            if (p == null) return _cnErrCode.MN_ERR_BADARG;
            p->SetName(portPath);
            p->Spec.PortRate = rate;
            return _cnErrCode.MN_OK;
        }

        /// <summary>Opens the first portCount ports and reports each port and node as found.</summary>
        public _cnErrCode PortsOpen(uint portCount)
        {
            if (portCount > Sim.PortMax) return _cnErrCode.MN_ERR_BADARG;
            PortsOpened = portCount;
            for (int i = 0; i < portCount; i++) Ports(i)->Open();
            for (int i = 0; i < portCount; i++)
            {
                IPort* p = Ports(i);
                for (int n = 0; n < p->NodeCount; n++)
                    if (InvalidateCache != null) InvalidateCache((ushort)i, (ushort)n);
                if (NetworkChanged != null) NetworkChanged((ushort)i, 1);
            }
            return _cnErrCode.MN_OK;
        }

        public void PortsClose()
        {
            for (int i = 0; i < Sim.PortMax; i++) Ports(i)->Close();
            PortsOpened = 0;
        }

        public INode* NodeGet(ushort multiAddr)
        {
            IPort* p = Ports(multiAddr >> 4);
            return p == null || (multiAddr & 15) >= p->NodeCount ? null : p->Nodes(multiAddr & 15);
        }

        public void Restart(bool cold)
        {
            for (int i = 0; i < PortsOpened; i++) Ports(i)->Restart(cold);
        }
    }

    /// <summary>A hub port with its nodes.</summary>
    public unsafe struct IPort
    {
        public IGrpShutdown* GrpShutdown;
        public IBrakeControl* BrakeControl;
        public IPortAdv* Adv;
        public SysManager* Mgr;
        public uint NetNumber;
        public int OpenState;   // 1 closed, 5 online (the wrapper's cliPortOpenStates)
        public _portSpec Spec;
        public ushort NodeCount;
        public INode* Node0, Node1, Node2, Node3;
        public int BackgroundPolling;
        /// <summary>Raw link access: bypass or serial mode, and the characters waiting to be read.</summary>
        public int Bypass, SerialMode, BootNode;
        public fixed byte Rx[256];
        public int RxCount;
        public fixed ushort NetChanges[8];
        public int NetChangeCount;

        public static IPort* Create(SysManager* mgr, uint net)
        {
            IPort* p = Sim.Alloc<IPort>();
            p->Mgr = mgr;
            p->NetNumber = net;
            p->Spec.PortNumber = net;
            p->OpenState = 1;
            p->GrpShutdown = Sim.Alloc<IGrpShutdown>();
            p->GrpShutdown->Port = p;
            p->BrakeControl = Sim.Alloc<IBrakeControl>();
            p->BrakeControl->Port = p;
            p->Adv = Sim.Alloc<IPortAdv>();
            p->Adv->Port = p;
            p->Adv->Attn = Sim.Alloc<IAttnPort>();
            return p;
        }

        public void SetName(string name)
        {
            fixed (sbyte* n = Spec.PortName)
            {
                int i = 0;
                foreach (char c in name ?? "") { if (i == Sim.TextLen - 1) break; n[i++] = (sbyte)c; }
                n[i] = 0;
            }
        }

        public INode* Nodes(int index) => index switch { 0 => Node0, 1 => Node1, 2 => Node2, 3 => Node3, _ => null };

        public void Open()
        {
            fixed (IPort* self = &this)
            {
                if (Node0 == null && NetNumber == 2)
                {
                    // The third port: one node of each other kind.
                    Node0 = INode.Create(self, 0, Sim.NtIp, Sim.IdIpHub, Sim.HwIpHub);
                    Node1 = INode.Create(self, 1, Sim.NtScAdv, Sim.IdEc, Sim.HwEtherCat);
                    Node2 = INode.Create(self, 2, Sim.NtIp, Sim.IdIpNative, Sim.HwIpNative);
                    Node3 = INode.Create(self, 3, Sim.NtIp, Sim.IdIp, Sim.HwClearPath);
                }
                else if (Node0 == null)
                {
                    // The second port's second motor is a MicroLoop.
                    Node0 = INode.Create(self, 0, Sim.NtScAdv, Sim.IdSc, Sim.HwClearPath);
                    Node1 = NetNumber == 1 ? INode.Create(self, 1, Sim.NtSc, Sim.IdMicroLoop, Sim.HwMicroLoop)
                        : INode.Create(self, 1, Sim.NtSc, Sim.IdSc, Sim.HwClearPath);
                }
            }
            NodeCount = NetNumber == 2 ? (ushort)Sim.NodesOnMixedPort : (ushort)Sim.NodesPerPort;
            OpenState = 5;
            BootNode = 0;
            PostNetChange(NetOnline);
        }

        public void Close()
        {
            if (OpenState != 1) PostNetChange(NetOffline);
            OpenState = 1;
            NodeCount = 0;
        }

        /// <summary>Network change codes: the port went offline, or came online with its nodes found.</summary>
        public const ushort NetOffline = 0, NetOnline = 1;

        /// <summary>Queues a network change for GetNextNetChange; the oldest is dropped when full.</summary>
        public void PostNetChange(ushort change)
        {
            ushort dropped;
            if (NetChangeCount == 8) NextNetChange(&dropped);
            NetChanges[NetChangeCount++] = change;
        }

        public void Restart(bool cold)
        {
            for (int i = 0; i < NodeCount; i++) Nodes(i)->Reset(cold);
        }

        public bool NextNetChange(ushort* change)
        {
            if (NetChangeCount == 0) return false;
            *change = NetChanges[0];
            for (int i = 1; i < NetChangeCount; i++) NetChanges[i - 1] = NetChanges[i];
            NetChangeCount--;
            return true;
        }

        /// <summary>Sends raw characters; the simulated link loops them back, as a wire with no node answering.</summary>
        public _cnErrCode SendChars(byte[] data)
        {
            if (Bypass == 0 && SerialMode == 0) return _cnErrCode.MN_ERR_CLOSED;
            foreach (byte b in data) { if (RxCount == 256) return _cnErrCode.MN_ERR_FAIL; Rx[RxCount++] = b; }
            return _cnErrCode.MN_OK;
        }

        public int GetChar()
        {
            if (RxCount == 0) return -1;
            int c = Rx[0];
            for (int i = 1; i < RxCount; i++) Rx[i - 1] = Rx[i];
            RxCount--;
            return c;
        }

        /// <summary>Puts a node in its boot loader: it leaves the net until the port reopens.</summary>
        public _cnErrCode StartBootLoader(int node)
        {
            if (node >= NodeCount) return _cnErrCode.MN_ERR_OFFLINE;
            BootNode = node + 1;
            OpenState = 2;   // flashing
            return _cnErrCode.MN_OK;
        }

        /// <summary>The port is a hub: it reaches its nodes over the application net (the wrapper's cliNodeNetSource 0).</summary>
        public int NetworkSource => 0;

        /// <summary>
        /// Runs one raw node command: [0x80 | node, length, command, arguments...]. The node answers
        /// [0x10 | node, length, data...], or [0x20 | node, 1, error] for a command it does not know.
        /// The one command it knows is the net access command (5): with an argument byte it sets the
        /// access levels, and it always answers with the access byte.
        /// </summary>
        public _cnErrCode RunCommand(byte[] command, out byte[] response)
        {
            response = null;
            if (command.Length < 3 || (command[0] & 0x80) == 0) return _cnErrCode.MN_ERR_BADARG;
            int node = command[0] & 0x0F;
            if (node >= NodeCount) return _cnErrCode.MN_ERR_OFFLINE;
            NodeData* d = Nodes(node)->Data;
            if (command[2] != 5)
            {
                response = new byte[] { (byte)(0x20 | node), 1, 1 };
                return _cnErrCode.MN_OK;
            }
            if (command.Length > 3) d->NetStatus.Bits = (d->NetStatus.Bits & ~0x3Cu) | (uint)(command[3] & 0x3C);
            response = new byte[] { (byte)(0x10 | node), 1, (byte)(d->NetStatus.Bits & 0x3C) };
            return _cnErrCode.MN_OK;
        }

        /// <summary>Writes the port's trace: its name and the nodes found on it.</summary>
        public _cnErrCode TraceSave(string filePath, string kind)
        {
            try
            {
                using StreamWriter w = new StreamWriter(filePath);
                fixed (sbyte* name = Spec.PortName) w.WriteLine($"{kind} net {NetNumber} port {new string(name)} state {OpenState}");
                for (int i = 0; i < NodeCount; i++) w.WriteLine($"node {i} address {Nodes(i)->Address} serial {Nodes(i)->Data->Params[Sim.PSerialNumber]}");
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                return _cnErrCode.MN_ERR_FILE_OPEN;
            }
            return _cnErrCode.MN_OK;
        }

        /// <summary>Stops every node on the port.</summary>
        public void NodeStop(int stopType)
        {
            for (int i = 0; i < NodeCount; i++) Nodes(i)->Motion->NodeStop(stopType);
        }
    }

    /// <summary>
    /// A node. Slots 0 to 13 are pointer-sized, as in the library's object: slots 5 to 13 hold the
    /// port and the section objects, which the wrapper reads by slot.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct INode
    {
        public void* VTable;
        public nint Index;
        public nint NodeType;
        public nint Reserved;
        public NodeData* Data;
        public IPort* Port;
        public IInfo* Info;
        public IMotion* Motion;
        public IStatus* Status;
        public ILimits* Limits;
        public IOuts* Outs;
        public ISetup* Setup;
        public INodeEx* Ex;
        public INodeAdv* Adv;
        public int VelUnit, AccUnit, TrqUnit;
        /// <summary>Node id (the wrapper's cliNodeIds), e.g. 0x0c a ClearPath-SC, 0x11 an IP hub.</summary>
        public int NodeId;
        /// <summary>Hardware platform (the wrapper's cliMNOptionReg._hwPlatforms).</summary>
        public int HwPlatform;
        /// <summary>What the node reports about each parameter: the table of its node id.</summary>
        public ParamDesc* Desc;

        public bool IsIp => NodeId is Sim.IdIpNative or Sim.IdIpHub or Sim.IdIp;

        public ushort Address => (ushort)(Port->NetNumber * 16 + (uint)Index);

        public static INode* Create(IPort* port, int index, int nodeType, int nodeId, int hwPlatform)
        {
            INode* n = Sim.Alloc<INode>();
            n->Index = index;
            n->NodeType = nodeType;
            n->NodeId = nodeId;
            n->HwPlatform = hwPlatform;
            n->Desc = ParamDesc.For(nodeId);
            n->Port = port;
            n->Data = Sim.Alloc<NodeData>();
            n->Info = Sim.Alloc<IInfo>();
            n->Motion = Sim.Alloc<IMotion>();
            n->Status = Sim.Alloc<IStatus>();
            n->Limits = Sim.Alloc<ILimits>();
            n->Outs = Sim.Alloc<IOuts>();
            n->Setup = Sim.Alloc<ISetup>();
            n->Ex = Sim.Alloc<INodeEx>();
            n->Adv = Sim.Alloc<INodeAdv>();
            n->Ex->Node = n;
            n->Adv->Node = n;
            n->Adv->Attn = Sim.Alloc<IAttnNode>();
            n->Adv->MotionAudit = Sim.Alloc<IMotionAudit>();
            n->Adv->Attn->Node = n;
            n->Adv->MotionAudit->Node = n;
            n->Adv->Attn->Mask.Bind(n, Sim.PAttnMask);
            n->Adv->Attn->WarnMask.Bind(n, Sim.PWarnMask);
            n->Adv->Attn->AlertMask.Bind(n, Sim.PAlertMask);
            n->Adv->Attn->StatusMask.Bind(n, Sim.PAttnMaskDriver);
            IInfo* i = n->Info;
            i->Node = n;
            i->SerialNumber.Bind(n, Sim.PSerialNumber);
            i->FirmwareVersionCode.Bind(n, Sim.PFirmwareCode);
            i->PositioningResolution.Bind(n, Sim.PEncoderResolution);
            i->UserRAM.Bind(n, Sim.PUserRAM);
            i->FirmwareVersion = ValueString.Create(n, Sim.TxtFirmware);
            i->HardwareVersion = ValueString.Create(n, Sim.TxtHardware);
            i->Model = ValueString.Create(n, Sim.TxtModel);
            i->MotorFilename = ValueString.Create(n, Sim.TxtMotorFile);
            i->UserID = ValueString.Create(n, Sim.TxtUserID);
            i->UserDesc = ValueString.Create(n, Sim.TxtUserDesc);
            i->Ex = Sim.Alloc<IInfoEx>();
            i->Ex->Node = n;
            if (nodeId == Sim.IdEc) i->Ex->EcDict = (EcEntry*)NativeMemory.AllocZeroed((nuint)(EcEntry.DefaultCount * sizeof(EcEntry)));
            i->Adv = Sim.Alloc<IInfoAdv>();
            i->Adv->Node = n;
            IMotion* m = n->Motion;
            m->Node = n;
            m->AccLimit.Bind(n, Sim.PAccelLimit);
            m->VelLimit.Bind(n, Sim.PVelocityLimit);
            m->JrkLimit.Bind(n, Sim.PJerkLimit);
            m->JrkLimitDelay.Bind(n, Sim.PJerkDelay);
            m->DwellMs.Bind(n, Sim.PMoveDwell);
            m->NodeStopDecelLim.Bind(n, Sim.PStopDecel);
            m->PosnMeasured.Bind(n, Sim.PPositionMeas);
            m->PosnCommanded.Bind(n, Sim.PPositionCmd);
            m->PosnTracking.Bind(n, Sim.PPosnTracking);
            m->VelMeasured.Bind(n, Sim.PVelocityMeas);
            m->VelCommanded.Bind(n, Sim.PVelocityCmd);
            m->TrqMeasured.Bind(n, Sim.PTorqueMeas);
            m->TrqCommanded.Bind(n, Sim.PTorqueCmd);
            m->Adv = Sim.Alloc<IMotionAdv>();
            m->Adv->Node = n;
            m->Adv->AAfterStartDistance.Bind(n, Sim.PAAfter);
            m->Adv->BeforeEndDistance.Bind(n, Sim.PBBefore);
            m->Adv->HeadDistance.Bind(n, Sim.PHeadDx);
            m->Adv->TailDistance.Bind(n, Sim.PTailDx);
            m->Adv->DecelLimit.Bind(n, Sim.PDecelLimit);
            m->Adv->HeadTailVelLimit.Bind(n, Sim.PHeadTailVel);
            m->Homing = Sim.Alloc<IHoming>();
            m->Homing->Node = n;
            IStatus* s = n->Status;
            s->Node = n;
            s->RT.Bind(n, Sim.PStatusRt);
            s->Rise.Bind(n, Sim.PStatusRise);
            s->Fall.Bind(n, Sim.PStatusFall);
            s->Accum.Bind(n, Sim.PStatusAccum);
            s->Warnings.Bind(n, Sim.PWarnRt);
            s->Alerts.Bind(n, Sim.PAlertRegister);
            s->RMSLevel.Bind(n, Sim.PRmsLevel);
            s->Temperature.Bind(n, Sim.PTemperature);
            s->Power.Bind(n, Sim.PPowerStatus);
            s->Adv = Sim.Alloc<IStatusAdv>();
            s->Adv->Node = n;
            s->Adv->CapturedHiResPosn.Bind(n, Sim.PCapturedHiRes);
            s->Adv->CapturedPos.Bind(n, Sim.PCapturedPos);
            ILimits* l = n->Limits;
            l->Node = n;
            l->TrqGlobal.Bind(n, Sim.PTorqueLimit);
            l->MotorSpeedLimit.Bind(n, Sim.PSpeedLimit);
            l->SoftLimit1.Bind(n, Sim.PSoftLimit1);
            l->SoftLimit2.Bind(n, Sim.PSoftLimit2);
            l->PosnTrackingLimit.Bind(n, Sim.PTrackingErrorLimit);
            l->Adv = Sim.Alloc<ILimitsAdv>();
            l->Adv->Node = n;
            l->Adv->NegativeRelaxTCmsec.Bind(n, Sim.PNegRelaxTc);
            l->Adv->NegativeTrq.Bind(n, Sim.PNegTrq);
            l->Adv->PositiveRelaxTCmsec.Bind(n, Sim.PPosRelaxTc);
            l->Adv->PositiveTrq.Bind(n, Sim.PPosTrq);
            n->Outs->Node = n;
            n->Outs->User.Bind(n, Sim.PUserOutRegister);
            n->Outs->Out.Bind(n, Sim.POutputRegister);
            n->Setup->Node = n;
            n->Setup->DelayToDisableMsecs.Bind(n, Sim.PDelayToDisable);
            n->Setup->Ex.Node = n;
            n->Setup->Ex.NetWatchdogMsec.Bind(n, Sim.PWatchdog);
            n->Setup->Ex.App.Bind(n, Sim.PConfigApp);
            n->Setup->Ex.HW.Bind(n, Sim.PConfigHardware);
            n->Reset(true);
            return n;
        }

        public void Enable(bool on)
        {
            Data->Advance();
            Data->Enabled = on ? 1 : 0;
            ulong outs = (ulong)Data->Params[Sim.POutputRegister];
            Data->Params[Sim.POutputRegister] = on ? outs | Sim.OutEnableReq : outs & ~Sim.OutEnableReq;
            if (!on) Data->Hold();
            Data->UpdateStatus();
        }

        /// <summary>
        /// EtherNet/IP assemblies, held by IP nodes only (node id 0x10 to 0x12). A prepare takes the
        /// run (target to originator) assembly as it is now and returns no data; a get returns one
        /// chunk: of the run assembly taken by the last prepare, or of the live idle assembly.
        /// </summary>
        public _cnErrCode AsmGet(bool getT2O, bool prep, uint chunk, out byte[] data)
        {
            data = null;
            if (!IsIp) return _cnErrCode.MN_ERR_WRONG_NODE_TYPE;
            NodeData* d = Data;
            if (prep)
            {
                for (int i = 0; i < Sim.AsmT2OSize; i++) d->AsmT2OTaken[i] = d->AsmT2O[i];
                data = Array.Empty<byte>();
                return _cnErrCode.MN_OK;
            }
            int size = getT2O ? Sim.AsmT2OSize : Sim.AsmO2TSize;
            if ((chunk + 1) * Sim.AsmChunk > size) return _cnErrCode.MN_ERR_BADARG;
            byte* src = (getT2O ? d->AsmT2OTaken : d->AsmO2T) + chunk * Sim.AsmChunk;
            data = new byte[Sim.AsmChunk];
            for (int i = 0; i < Sim.AsmChunk; i++) data[i] = src[i];
            return _cnErrCode.MN_OK;
        }

        /// <summary>An IP hub puts its stored network settings (parameters) in force; other nodes hold none.</summary>
        public _cnErrCode ApplyNetSettings()
        {
            if (NodeId != Sim.IdIpHub) return _cnErrCode.MN_ERR_WRONG_NODE_TYPE;
            NodeData* d = Data;
            d->NetAddress = (uint)d->Params[Sim.PIpAddressDfu];
            d->NetGateway = (uint)d->Params[Sim.PGatewayDfu];
            d->NetMask = (uint)d->Params[Sim.PNetMaskDfu];
            d->NetDhcp = (uint)d->Params[Sim.PDhcpDfu];
            return _cnErrCode.MN_OK;
        }

        /// <summary>Reads the alert log: restart goes back to the oldest entry; false when no entry is left.</summary>
        public bool AlertLogGet(bool restart, uint* timestamp, int* reason)
        {
            if (restart) Data->AlertLogRead = 0;
            if (Data->AlertLogRead >= Data->AlertLogCount) return false;
            *timestamp = Data->AlertLogTime[Data->AlertLogRead];
            *reason = Data->AlertLogReason[Data->AlertLogRead++];
            return true;
        }

        public void AlertLogClear() => Data->AlertLogCount = Data->AlertLogRead = 0;

        /// <summary>The factory tuning: gains (parameters 1 to 12) back to their shipped values.</summary>
        public void RestoreTuning()
        {
            for (int p = 1; p <= 12; p++) Data->Params[p] = 100 * p;
        }

        /// <summary>Restores the power-up state; a cold reset also restores the factory values.</summary>
        public void Reset(bool cold)
        {
            NodeData* d = Data;
            d->Enabled = d->Moving = d->VelMove = d->Stopped = d->ScopeRunning = d->Pending = d->Repeat = d->Reciprocate = d->Homing = d->Homed = 0;
            d->Params[Sim.PAlertRegister] = d->Params[Sim.PStatusAccum] = d->Params[Sim.PStatusRise] = d->Params[Sim.PStatusFall] = 0;
            d->Params[Sim.PVelocityCmd] = d->Params[Sim.PVelocityMeas] = 0;
            d->Params[Sim.PPositionCmd] = d->Params[Sim.PPositionMeas] = d->MoveFrom = d->MoveTo = d->MoveMs = d->DwellMs = 0;
            if (cold)
            {
                for (int p = 0; p < Sim.ParamCount; p++) { d->Params[p] = 0; d->Flags[p] = 0; }
                foreach (int p in new[] { Sim.PFirmwareId, Sim.PEsmState, Sim.PSerialNumber, Sim.PHardwareRevision, Sim.PPartNumber, Sim.PFirmwareCode, Sim.PPositionMeas,
                    Sim.PVelocityMeas, Sim.PTorqueMeas, Sim.PTemperature, Sim.PRmsLevel, Sim.PBusVoltageMeas, Sim.PStatusRt, Sim.PPosnTracking })
                    d->Flags[p] = Sim.ReadOnly | Sim.Volatile;
                foreach (int p in new[] { Sim.POutputRegister, Sim.PUserOutRegister, Sim.PAlertRegister, Sim.PWarnRt, Sim.PStatusAccum, Sim.PStatusRise, Sim.PStatusFall })
                    d->Flags[p] = Sim.Volatile;
                // The registers and measurements that change by themselves, as the program polls them.
                foreach (int p in new[] { Sim.PStatusRt, Sim.PStatusAccum, Sim.PAlertRegister, Sim.PWarnRt, Sim.POutputRegister, Sim.PPowerStatus,
                    Sim.PPositionMeas, Sim.PPositionCmd, Sim.PPosnTracking, Sim.PVelocityMeas, Sim.PVelocityCmd, Sim.PTorqueMeas, Sim.PTorqueCmd,
                    Sim.PBusVoltageMeas, Sim.PTemperature, Sim.PRmsLevel })
                    d->Flags[p] |= Sim.RealTime;
                d->Params[Sim.PFirmwareId] = (NodeId << 8) | 1;   // device id and firmware model
                d->Params[Sim.PSerialNumber] = 1000 + Port->NetNumber * 16 + (uint)Index;
                d->Params[Sim.PFirmwareCode] = d->Params[516] = 0x5C10;   // firmware version code, and the version itself
                d->Params[Sim.PEncoderResolution] = 6400;
                // The motor: encoder density, poles, the active step resolution (counts per revolution)
                // and the velocity scale (VELOCITY_MAX).
                d->Params[18] = 6400;
                d->Params[20] = 8;
                d->Params[267] = 6400;
                d->Params[1099] = 6;
                d->Params[Sim.PAccelLimit] = d->Params[Sim.PDecelLimit] = 100000;
                d->Params[Sim.PVelocityLimit] = 10000;
                d->Params[Sim.PJogVelocity] = 1000;
                d->Params[Sim.PJogAccel] = 100000;
                d->Params[Sim.PHomingVel] = 1000;
                d->Params[Sim.PHomingAccel] = 100000;
                d->Params[Sim.PSpeedLimit] = 20000;
                d->Params[529] = 6000;   // user speed limit, the max motor speed of an IP native drive
                d->Params[Sim.PTorqueLimit] = 100;
                d->Params[Sim.PTrackingErrorLimit] = 1000;
                d->Params[Sim.PTemperature] = 35;
                d->Params[Sim.PBusVoltageMeas] = 75;
                d->Params[Sim.PMonitorAmplitude] = 1;
                d->Params[Sim.PSampleRate] = 1000;
                RestoreTuning();
                d->Params[Sim.PDelayToDisable] = 0;
                d->Params[Sim.PWatchdog] = 0;
                fixed (INode* self = &this)
                {
                    Sim.SetText(self, Sim.TxtFirmware, "5.92");
                    Sim.SetText(self, Sim.TxtHardware, "A1");
                    Sim.SetText(self, Sim.TxtModel, NodeId switch
                    {
                        Sim.IdIpHub => "HUB-IP4",
                        Sim.IdEc => "CPM-ECSK-2311S-EQNA",
                        Sim.IdIpNative => "CPM-IPSK-2311S-EQNA",
                        Sim.IdIp => "CPM-IPSK-2311S-EQNB",
                        _ => "CPM-SCSK-2311S-EQNA",
                    });
                    Sim.SetText(self, Sim.TxtMotorFile, "");
                    Sim.SetText(self, Sim.TxtUserID, $"Axis {Index}");
                    Sim.SetText(self, Sim.TxtUserDesc, "");
                }
                d->NetStatus.Bits = 1 | (2 << 2) | (2 << 4);   // diagnostic net, full access on both nets
                for (int i = 0; i < Sim.AsmT2OSize; i++) d->AsmT2O[i] = d->AsmT2OTaken[i] = 0;
                for (int i = 0; i < Sim.AsmO2TSize; i++) d->AsmO2T[i] = 0;
                // An IP hub ships taking its address by DHCP; nothing else is set until the user stores it.
                d->Params[Sim.PDhcpDfu] = NodeId == Sim.IdIpHub ? 1 : 0;
                // The IP hub is the restricted-I/O model (option register bit 6, RestrictedIO): digital
                // I/O only, without the analog and PWM parameters the wrapper does not name.
                d->Params[Sim.POptionRegister] = NodeId == Sim.IdIpHub ? 1 << 6 : 0;
                // The EtherCAT drive reports pre-operational (2), where its dictionary can be written.
                d->Params[Sim.PEsmState] = NodeId == Sim.IdEc ? 2 : 0;
                d->NetAddress = d->NetGateway = d->NetMask = 0;
                d->NetDhcp = (uint)d->Params[Sim.PDhcpDfu];
                if (Info->Ex->EcDict != null) Info->Ex->EcReset();
            }
            d->UpdateStatus();
        }
    }

    public unsafe struct IPortAdv { public IAttnPort* Attn; public IPort* Port; public uint GroupTriggered; }
    /// <summary>Attention requests of a port, raised by its nodes (IAttnNode.SignalAttn).</summary>
    public unsafe struct IAttnPort
    {
        public int Enabled;
        public delegate* unmanaged<_mnAttnReqReg*, void> Handler;
        public int Pending;
        public _mnAttnReqReg Last;

        /// <summary>Takes a node's request: a handler gets it at once, otherwise it waits for WaitForAttn.</summary>
        public void Raise(ushort multiAddr, ulong bits)
        {
            if (Enabled == 0) return;
            Last = new _mnAttnReqReg { MultiAddr = multiAddr, Bits = bits };
            fixed (_mnAttnReqReg* req = &Last)
            {
                if (Handler != null) Handler(req);
                else Pending = 1;
            }
        }

        /// <summary>Waits for an attention request; 0 got one, 1 timed out, 2 attention is off.</summary>
        public int WaitForAttn(_mnAttnReqReg* got, int timeoutMs)
        {
            long end = Environment.TickCount64 + timeoutMs;
            while (Pending == 0)
            {
                if (Enabled == 0) return 2;
                if (Environment.TickCount64 >= end) return 1;
                Thread.Sleep(1);
            }
            Pending = 0;
            *got = Last;
            return 0;
        }
    }

    /// <summary>Two brake outputs of a port; settings are the wrapper's _BrakeControls values.</summary>
    public unsafe struct IBrakeControl
    {
        public IPort* Port;
        public fixed int Setting[2];

        /// <summary>A brake holds when told to, or under auto control while its node is not enabled.</summary>
        public bool Engaged(uint brake)
        {
            if (brake > 1) return false;
            int setting = Setting[brake];
            bool enabled = brake < Port->NodeCount && Port->Nodes((int)brake)->Data->Enabled != 0;
            return setting == 1 || setting == 4 || (setting == 0 && !enabled);
        }
    }

    /// <summary>Group shutdown: per node, when to stop all the port's nodes.</summary>
    public unsafe struct IGrpShutdown
    {
        public IPort* Port;
        public int GlobalStop;
        public _ShutdownInfo Info0, Info1, Info2, Info3;

        public _ShutdownInfo* Info(uint node) { fixed (_ShutdownInfo* p = &Info0) return node < Sim.NodesOnMixedPort ? p + node : null; }

        /// <summary>Stops every node of the port with the stop type of each node's entry.</summary>
        public void Initiate()
        {
            GlobalStop = 1;
            for (uint i = 0; i < Port->NodeCount; i++) Port->Nodes((int)i)->Motion->NodeStop(Info(i)->StopType.Bits == 0 ? 0x11 : Info(i)->StopType.Bits);
        }
    }
    public unsafe struct IHoming
    {
        public INode* Node;

        /// <summary>The simulated node homes where it stands: homing starts and completes at once.</summary>
        public void Initiate()
        {
            Node->Data->Homing = 0;
            Node->Data->Homed = 1;
            Node->Data->HomingValid = 1;
        }
    }
    public unsafe struct IInfoAdv { public INode* Node; }
    public unsafe struct INodeEx { public INode* Node; }
    #endregion

    #region Sections
    public unsafe struct IInfo
    {
        public INode* Node;
        public ValueUnsigned SerialNumber, FirmwareVersionCode, PositioningResolution, UserRAM;
        public ValueString* FirmwareVersion, HardwareVersion, Model, MotorFilename, UserID, UserDesc;
        public IInfoEx* Ex;
        public IInfoAdv* Adv;
    }

    public unsafe struct IInfoEx
    {
        public INode* Node;
        public int EcEepromAccess;

        public double Parameter(uint index) => Sim.Get(Node, (int)index);
        public _cnErrCode Parameter(uint index, double value) => Sim.Set(Node, (int)index, value);

        /// <summary>The factory value of a parameter is the one a cold reset restores: zero unless set there.</summary>
        public _cnErrCode ParameterReloadDefault(uint index)
        {
            if (index >= Sim.ParamCount) return _cnErrCode.MN_ERR_BADARG;
            if ((Node->Data->Flags[index] & Sim.ReadOnly) == 0) Node->Data->Params[index] = 0;
            return _cnErrCode.MN_OK;
        }

        public bool ParameterIsValid(uint index) => index < Sim.ParamCount;

        /// <summary>What the node reports about a parameter, or null past the table.</summary>
        public ParamDesc* ParameterDesc(uint index) => index < Sim.ParamCount ? Node->Desc + index : null;

        /// <summary>The EtherCAT object dictionary: EtherCAT drives (node id 0x0f) hold one, other nodes none.</summary>
        public EcEntry* EcDict;
        public uint EcCount;

        public uint EtherCatParamCount() => EcCount;

        /// <summary>The entry at a position of the dictionary (entries run by index, then subindex), or null.</summary>
        public EcEntry* EtherCatEntry(uint position) => position < EcCount ? EcDict + position : null;

        private EcEntry* Find(ushort index, byte subindex)
        {
            for (uint i = 0; i < EcCount; i++)
                if (EcDict[i].Index == index && EcDict[i].Subindex == subindex) return EcDict + i;
            return null;
        }

        public _cnErrCode EtherCatParamValue(ushort index, byte subindex, uint* value)
        {
            *value = 0;
            if (EcDict == null) return _cnErrCode.MN_ERR_WRONG_NODE_TYPE;
            EcEntry* e = Find(index, subindex);
            if (e == null) return _cnErrCode.MN_ERR_BADARG;
            *value = e->Value;
            return _cnErrCode.MN_OK;
        }

        /// <summary>Writes an entry, cut to its size; read-only entries refuse.</summary>
        public _cnErrCode EtherCatParamSet(ushort index, byte subindex, uint value)
        {
            if (EcDict == null) return _cnErrCode.MN_ERR_WRONG_NODE_TYPE;
            EcEntry* e = Find(index, subindex);
            if (e == null) return _cnErrCode.MN_ERR_BADARG;
            if ((e->Flags & Sim.EcWrite) == 0) return _cnErrCode.MN_ERR_CMD_ACCESS_LVL;
            e->Value = e->Size >= 4 ? value : value & ((1u << (8 * e->Size)) - 1);
            return _cnErrCode.MN_OK;
        }

        /// <summary>Puts the dictionary back to its factory values.</summary>
        public void EcReset()
        {
            uint serial = (uint)Node->Data->Params[Sim.PSerialNumber];
            EcEntry[] entries = EcEntry.Defaults(serial);
            for (int i = 0; i < entries.Length; i++) EcDict[i] = entries[i];
            EcCount = (uint)entries.Length;
        }
    }

    /// <summary>One entry of an EtherCAT object dictionary: its address, size in bytes, flags (Sim.Ec*) and value.</summary>
    public struct EcEntry
    {
        public ushort Index;
        public byte Subindex, Size, Flags;
        public uint Value;

        private static EcEntry E(ushort index, byte sub, byte size, byte flags, uint value) =>
            new EcEntry { Index = index, Subindex = sub, Size = size, Flags = flags, Value = value };

        public static readonly int DefaultCount = Defaults(0).Length;

        /// <summary>
        /// The simulated drive's dictionary: identity, one receive PDO (0x1600, assigned in 0x1C12)
        /// mapping the control word, and a few drive profile objects. Each object's subindex 0 comes first.
        /// </summary>
        public static EcEntry[] Defaults(uint serial) => new[]
        {
            E(0x1000, 0, 4, Sim.EcHex, 0x00020192),                         // device type: servo drive profile
            E(0x1018, 0, 1, 0, 4),                                           // identity: entries
            E(0x1018, 1, 4, Sim.EcHex, 1),                                   // vendor id
            E(0x1018, 2, 4, Sim.EcHex, 1),                                   // product code
            E(0x1018, 3, 4, Sim.EcHex, 1),                                   // revision
            E(0x1018, 4, 4, 0, serial),                                      // serial number
            E(0x1600, 0, 1, Sim.EcWritePreOp, 1),                            // receive PDO mapping: entries
            E(0x1600, 1, 4, Sim.EcHex | Sim.EcWritePreOp, 0x60400010),       // control word, 16 bits
            E(0x1C12, 0, 1, Sim.EcWritePreOp, 1),                            // receive PDO assignment: entries
            E(0x1C12, 1, 2, Sim.EcHex | Sim.EcWritePreOp, 0x1600),
            E(0x2170, 0, 2, Sim.EcWrite, 0),                                 // delay to disable
            E(0x6007, 0, 2, Sim.EcSigned | Sim.EcWrite, 1),                  // abort connection option code
            E(0x6040, 0, 2, Sim.EcWrite, 0),                                 // control word
            E(0x6041, 0, 2, 0, 0x0250),                                      // status word: switch on disabled
            E(0x605A, 0, 2, Sim.EcSigned | Sim.EcWrite, 2),                  // quick stop option code
            E(0x605C, 0, 2, Sim.EcSigned | Sim.EcWrite, 1),                  // disable operation option code
            E(0x605D, 0, 2, Sim.EcSigned | Sim.EcWrite, 1),                  // halt option code
            E(0x605E, 0, 2, Sim.EcSigned | Sim.EcWrite, 2),                  // fault reaction option code
            E(0x6060, 0, 1, Sim.EcSigned | Sim.EcWrite, 8),                  // mode of operation: cyclic position
            E(0x6061, 0, 1, Sim.EcSigned, 8),                                // mode of operation display
            E(0x6062, 0, 4, Sim.EcSigned, 0),                                // position demand
            E(0x6065, 0, 4, Sim.EcWrite, 10000),                             // following error window
            E(0x6066, 0, 2, Sim.EcWrite, 10),                                // following error time out
            E(0x6067, 0, 4, Sim.EcWrite, 100),                               // position window
            E(0x6068, 0, 2, Sim.EcWrite, 10),                                // position window time
            E(0x606D, 0, 2, Sim.EcWrite, 100),                               // velocity window
            E(0x606E, 0, 2, Sim.EcWrite, 10),                                // velocity window time
            E(0x6072, 0, 2, Sim.EcWrite, 1000),                              // max torque
            E(0x607A, 0, 4, Sim.EcSigned | Sim.EcWrite, 0),                  // target position
            E(0x607C, 0, 4, Sim.EcSigned | Sim.EcWrite, 0),                  // home offset
            E(0x607D, 0, 1, 0, 2),                                           // software position limits: entries
            E(0x607D, 1, 4, Sim.EcSigned | Sim.EcWrite, 0),                  // min position limit
            E(0x607D, 2, 4, Sim.EcSigned | Sim.EcWrite, 0),                  // max position limit
            E(0x6080, 0, 4, Sim.EcWrite, 20000),                             // max motor speed
            E(0x6085, 0, 4, Sim.EcWrite, 100000),                            // quick stop deceleration
            E(0x6098, 0, 1, Sim.EcSigned | Sim.EcWritePreOp | Sim.EcWriteSafeOp, 0),  // homing method
            E(0x6099, 0, 1, 0, 2),                                           // homing speeds: entries
            E(0x6099, 1, 4, Sim.EcWrite, 5000),                              // speed during search for switch
            E(0x6099, 2, 4, Sim.EcWrite, 1000),                              // speed during search for zero
            E(0x609A, 0, 4, Sim.EcWrite, 100000),                            // homing acceleration
            E(0x60B8, 0, 2, Sim.EcWrite, 0),                                 // touch probe function
            E(0x60B9, 0, 2, 0, 0),                                           // touch probe status
            E(0x60BA, 0, 4, Sim.EcSigned, 0),                                // touch probe 1 positive edge position
            E(0x60BB, 0, 4, Sim.EcSigned, 0),                                // touch probe 1 negative edge position
            E(0x60BC, 0, 4, Sim.EcSigned, 0),                                // touch probe 2 positive edge position
            E(0x60BD, 0, 4, Sim.EcSigned, 0),                                // touch probe 2 negative edge position
            E(0x60D5, 0, 2, 0, 0),                                           // touch probe 1 positive edge counter
            E(0x60D6, 0, 2, 0, 0),                                           // touch probe 1 negative edge counter
            E(0x60D7, 0, 2, 0, 0),                                           // touch probe 2 positive edge counter
            E(0x60D8, 0, 2, 0, 0),                                           // touch probe 2 negative edge counter
            E(0x60E0, 0, 2, Sim.EcWrite, 1000),                              // positive torque limit
            E(0x60E1, 0, 2, Sim.EcWrite, 1000),                              // negative torque limit
            E(0x60FD, 0, 4, Sim.EcHex, 0),                                   // digital inputs
            E(0x60FE, 0, 1, 0, 2),                                           // digital outputs: entries
            E(0x60FE, 1, 4, Sim.EcHex | Sim.EcWrite, 0),                     // physical outputs
            E(0x60FE, 2, 4, Sim.EcHex | Sim.EcWrite, 0),                     // bit mask
        };
    }

    public unsafe struct IMotion
    {
        public INode* Node;
        public ValueDouble AccLimit, VelLimit, JrkLimitDelay, NodeStopDecelLim, PosnMeasured, PosnCommanded, PosnTracking,
            VelMeasured, VelCommanded, TrqMeasured, TrqCommanded;
        public ValueUnsigned JrkLimit, DwellMs;
        public IMotionAdv* Adv;
        public IHoming* Homing;

        /// <summary>
        /// Starts (or, when triggered, queues) a positional move at the velocity and acceleration
        /// limits; returns the move's number. A disabled node or one with alerts refuses it.
        /// </summary>
        public _cnErrCode MovePosnStart(int target, bool absolute, bool dwell, bool triggered, bool asym, bool repeat, bool reciprocate, uint* moveNum)
        {
            NodeData* d = Node->Data;
            d->Advance();
            if (d->Enabled == 0 || (ulong)d->Params[Sim.PAlertRegister] != 0 || d->Stopped != 0) return _cnErrCode.MN_ERR_CMD_MV_SHUTDOWN;
            if (triggered)
            {
                d->Pending = 1;
                d->PendingVelMove = 0;
                d->PendingTarget = absolute ? target : d->Params[Sim.PPositionCmd] + target;
            }
            else
            {
                d->StartPosn(target, absolute, dwell, asym, repeat, reciprocate);
            }
            *moveNum = (uint)++d->MoveCount;
            return _cnErrCode.MN_OK;
        }

        public _cnErrCode MoveVelStart(double velocity, bool triggered, uint* moveNum)
        {
            NodeData* d = Node->Data;
            d->Advance();
            if (d->Enabled == 0 || (ulong)d->Params[Sim.PAlertRegister] != 0 || d->Stopped != 0) return _cnErrCode.MN_ERR_CMD_MV_SHUTDOWN;
            if (triggered)
            {
                d->Pending = 1;
                d->PendingVelMove = 1;
                d->PendingVel = velocity;
            }
            else
            {
                d->StartVel(velocity);
            }
            *moveNum = (uint)++d->MoveCount;
            return _cnErrCode.MN_OK;
        }

        /// <summary>Starts the queued move, if any.</summary>
        public void Trigger()
        {
            NodeData* d = Node->Data;
            if (d->Pending == 0) return;
            d->Pending = 0;
            if (d->PendingVelMove != 0) d->StartVel(d->PendingVel);
            else d->StartPosn(d->PendingTarget, true, false, false, false, false);
        }

        /// <summary>Triggers the queued moves of every node of the port in the given group.</summary>
        public void TriggerGroup(uint group)
        {
            IPort* port = Node->Port;
            for (int i = 0; i < port->NodeCount; i++)
                if (port->Nodes(i)->Data->Group == group) port->Nodes(i)->Motion->Trigger();
        }

        public double MovePosnDurationMsec(int target, bool absolute, bool asym)
        {
            NodeData* d = Node->Data;
            d->Advance();
            double from = d->Params[Sim.PPositionCmd];
            double acc = d->Params[Sim.PAccelLimit];
            return NodeData.MoveDuration((absolute ? target : from + target) - from, d->Params[Sim.PVelocityLimit], acc, asym ? d->Params[Sim.PDecelLimit] : acc);
        }

        /// <summary>Time to reach the target velocity from the present one.</summary>
        public double MoveVelDurationMsec(double target)
        {
            NodeData* d = Node->Data;
            d->Advance();
            return 1000.0 * Math.Abs(target - d->Params[Sim.PVelocityCmd]) / Math.Max(1, d->Params[Sim.PAccelLimit]);
        }

        public bool MoveIsDone() { Node->Data->Advance(); return Node->Data->Moving == 0; }

        /// <summary>Reports a finished move once: the rising move-done bit is consumed.</summary>
        public bool MoveWentDone()
        {
            NodeData* d = Node->Data;
            d->Advance();
            bool done = ((ulong)d->Params[Sim.PStatusRise] & Sim.StMoveDone) != 0;
            d->Params[Sim.PStatusRise] = (ulong)d->Params[Sim.PStatusRise] & ~Sim.StMoveDone;
            return done;
        }

        /// <summary>Stops the motion; the disable codes (0x80 bit) also drop the enable.</summary>
        public void NodeStop(int stopType)
        {
            NodeData* d = Node->Data;
            d->Advance();
            if ((stopType & 0x08) != 0) { d->Stopped = 0; d->UpdateStatus(); return; }   // the clear codes
            if (stopType == 0x03) return;
            d->Hold();
            if ((stopType & 0x10) != 0) d->Stopped = 1;
            if ((stopType & 0x80) != 0) d->Enabled = 0;
            d->UpdateStatus();
        }

        public void AddToPosition(double amount)
        {
            NodeData* d = Node->Data;
            d->Advance();
            d->Params[Sim.PPositionCmd] += amount;
            d->Params[Sim.PPositionMeas] += amount;
            d->MoveTo += amount;
            d->MoveFrom += amount;
        }

        public void SyncPosition()
        {
            NodeData* d = Node->Data;
            d->Advance();
            d->Params[Sim.PPositionCmd] = d->Params[Sim.PPositionMeas];
        }

        public void SetStimulus(int mode, double amplitude, double period)
        {
            NodeData* d = Node->Data;
            d->StimMode = mode;
            d->StimAmplitude = amplitude;
            d->StimPeriod = period;
        }
    }

    public unsafe struct IMotionAdv
    {
        public INode* Node;
        public ValueUnsigned AAfterStartDistance, BeforeEndDistance, HeadDistance, TailDistance;
        public ValueDouble DecelLimit, HeadTailVelLimit;
    }

    public unsafe struct IStatus
    {
        public INode* Node;
        public ValueStatus RT, Rise, Fall, Accum;
        public ValueAlert Warnings, Alerts;
        public ValueDouble RMSLevel, Temperature;
        public ValuePowerReg Power;
        public IStatusAdv* Adv;

        /// <summary>Clears the alerts and the accumulated status; the node is then ready again once enabled.</summary>
        public void AlertsClear()
        {
            NodeData* d = Node->Data;
            d->Params[Sim.PAlertRegister] = 0;
            d->Params[Sim.PWarnRt] = 0;
            d->Params[Sim.PStatusAccum] = 0;
            d->Params[Sim.PStatusRise] = d->Params[Sim.PStatusFall] = 0;
            d->Advance();
        }

        public bool IsReady() { Node->Data->Advance(); return ((ulong)Node->Data->Params[Sim.PStatusRt] & Sim.StNotReady) == 0; }
    }

    public unsafe struct IStatusAdv { public INode* Node; public ValueSigned CapturedHiResPosn, CapturedPos; }

    public unsafe struct ILimits
    {
        public INode* Node;
        public ValueDouble TrqGlobal, MotorSpeedLimit;
        public ValueSigned SoftLimit1, SoftLimit2;
        public ValueUnsigned PosnTrackingLimit;
        public ILimitsAdv* Adv;
    }

    public unsafe struct ILimitsAdv { public INode* Node; public ValueDouble NegativeRelaxTCmsec, NegativeTrq, PositiveRelaxTCmsec, PositiveTrq; }

    /// <summary>Outputs; the wrapper reads User at +0x10 and Out at +0x38.</summary>
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct IOuts
    {
        [FieldOffset(0)] public INode* Node;
        [FieldOffset(0x10)] public ValueOutReg User;
        [FieldOffset(0x38)] public ValueOutReg Out;
    }

    /// <summary>Setup; the wrapper reads DelayToDisableMsecs at +0x10 and the extended setup at +0x48.</summary>
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct ISetup
    {
        [FieldOffset(0)] public INode* Node;
        [FieldOffset(0x10)] public ValueDouble DelayToDisableMsecs;
        [FieldOffset(0x48)] public ISetupEx Ex;

        /// <summary>Saves the node's writable parameters, one "number=value" line each.</summary>
        public _cnErrCode ConfigSave(string filePath)
        {
            NodeData* d = Node->Data;
            try
            {
                using StreamWriter w = new StreamWriter(filePath);
                w.WriteLine("[sFnd config]");
                for (int p = 0; p < Sim.ParamCount; p++)
                    if ((d->Flags[p] & Sim.ReadOnly) == 0) w.WriteLine(p + "=" + d->Params[p].ToString("R", System.Globalization.CultureInfo.InvariantCulture));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                return _cnErrCode.MN_ERR_FILE_OPEN;
            }
            return _cnErrCode.MN_OK;
        }

        /// <summary>Loads a file written by ConfigSave; the node must be disabled.</summary>
        public _cnErrCode ConfigLoad(string filePath, bool doReset)
        {
            NodeData* d = Node->Data;
            if (d->Enabled != 0) return _cnErrCode.MN_ERR_FILE_ENABLED;
            string[] lines;
            try { lines = File.ReadAllLines(filePath); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return _cnErrCode.MN_ERR_FILE_OPEN; }
            if (lines.Length == 0 || lines[0] != "[sFnd config]") return _cnErrCode.MN_ERR_FILE_WRONG;
            for (int i = 1; i < lines.Length; i++)
            {
                string[] kv = lines[i].Split('=');
                if (kv.Length != 2 || !int.TryParse(kv[0], out int p) || (uint)p >= Sim.ParamCount
                    || !double.TryParse(kv[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double v))
                    return _cnErrCode.MN_ERR_FILE_BAD;
                if ((d->Flags[p] & Sim.ReadOnly) == 0) d->Params[p] = v;
            }
            if (doReset) Node->Reset(false);
            return _cnErrCode.MN_OK;
        }
    }

    /// <summary>Extended setup; the wrapper reads +0x10, +0x48 and +0x88.</summary>
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct ISetupEx
    {
        [FieldOffset(0)] public INode* Node;
        [FieldOffset(0x10)] public ValueDouble NetWatchdogMsec;
        [FieldOffset(0x48)] public ValueAppConfigReg App;
        [FieldOffset(0x88)] public ValueHwConfigReg HW;
    }

    /// <summary>Advanced node: slot 3 holds the attention object and slot 4 the motion audit.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct INodeAdv
    {
        public void* VTable;
        public INode* Node;
        public void* Reserved;
        public IAttnNode* Attn;
        public IMotionAudit* MotionAudit;
    }

    /// <summary>Attention masks at the offsets the wrapper reads them.</summary>
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct IAttnNode
    {
        [FieldOffset(0)] public INode* Node;
        [FieldOffset(16)] public ValueStatus Mask;
        [FieldOffset(80)] public ValueAlert WarnMask;
        [FieldOffset(152)] public ValueAlert AlertMask;
        [FieldOffset(224)] public ValueStatus StatusMask;

        /// <summary>Clears pending attention bits (of the rise register).</summary>
        public void ClearAttn(ulong bits) => Node->Data->Params[Sim.PStatusRise] = (ulong)Node->Data->Params[Sim.PStatusRise] & ~bits;

        /// <summary>Raises attention bits as the node would, and requests attention of its port.</summary>
        public void SignalAttn(ulong bits)
        {
            Node->Data->Params[Sim.PStatusRise] = (ulong)Node->Data->Params[Sim.PStatusRise] | bits;
            Node->Port->Adv->Attn->Raise(Node->Address, bits);
        }

        /// <summary>Waits until one of the masked attention bits is pending; returns them (0 on timeout).</summary>
        public ulong WaitForAttn(ulong mask, int timeoutMs, bool autoClear)
        {
            long end = Environment.TickCount64 + timeoutMs;
            while (true)
            {
                Node->Data->Advance();
                ulong got = (ulong)Node->Data->Params[Sim.PStatusRise] & mask;
                if (got != 0)
                {
                    if (autoClear) ClearAttn(got);
                    return got;
                }
                if (Environment.TickCount64 >= end) return 0;
                Thread.Sleep(1);
            }
        }
    }

    /// <summary>Motion audit; its results sit at +12.</summary>
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct IMotionAudit
    {
        [FieldOffset(0)] public INode* Node;
        [FieldOffset(8)] public int TestPoint;
        [FieldOffset(12)] public _mnAuditData Results;

        /// <summary>Takes one audit of the last move from the simulated tracking (always on target).</summary>
        public void Refresh()
        {
            NodeData* d = Node->Data;
            d->Advance();
            Results = default;
            Results.DurationMS = d->MoveMs;
        }
    }
    #endregion

    #region Parameter descriptions
    /// <summary>
    /// What a node reports about one parameter number: whether it holds it, its value type (the
    /// wrapper's cliParamValueTypes), sign (cliSignTypes), size in bytes, unit (cliUnitTypes),
    /// group (ParamGroups), the access level needed to write it (cliNodeAccessLevel), the scale
    /// from base units and the base range. One table per node id, built once and shared by the
    /// nodes of that kind.
    /// </summary>
    public unsafe struct ParamDesc
    {
        public byte Held, ValueType, Sign, Size, WriteAccess, UseMinMax;
        public ushort Units, Group;
        public double Scale, Min, Max;

        /// <summary>Value types (the wrapper's cliParamValueTypes).</summary>
        public const byte VtDouble = 0, VtInt = 1, VtUint = 2, VtString = 3, VtBitField = 4, VtHwVersion = 5, VtFwVersion = 6, VtShipout = 7;
        /// <summary>Signs (cliSignTypes), access levels (cliNodeAccessLevel) and groups (ParamGroups) used here.</summary>
        public const byte Unsigned = 0, Signed = 1, AccessTune = 1, AccessFull = 2;
        public const ushort GrpTuning = 3, GrpMotion = 12, GrpConfig = 13, GrpIo = 14, GrpStatus = 15, GrpHoming = 17, GrpNetwork = 19;
        /// <summary>Units (cliUnitTypes) used here.</summary>
        public const ushort UBitField = 1, UTick = 2, UVolt = 6, UAmp = 7, UMsec = 9, URpm = 16, UTicksS2 = 33, UString = 30, UDegC = 27,
            UFwVers = 22, UHwVers = 23, UShipoutVers = 38;

        /// <summary>Registers: read and written as bits.</summary>
        private static readonly int[] BitFields =
        {
            15, 35, 62, 72, 88, 99, 148, 149, 150, 168, 169, 170, 171, 175, 176, 177, 178, 179, 180, 181, 182, 184,
            185, 186, 188, 191, 192, 193, 194, 195, 196, 198, 199, 200, 207, 265, 285, 286, 389, 390, 391, 392, 393,
            394, 395, 396, 397, 398, 399, 400, 401, 402, 403, 404, 405, 406, 407, 408, 409, 411, 412, 428, 434, 436,
            462, 511, 514, 518, 519, 527, 548, 549, 567, 568, 573, 587, 588, 592, 606, 647, 648, 649, 650, 651, 652,
            653, 654, 658, 659, 660, 661, 662, 663, 664, 665, 666, 667, 668, 669, 670, 671, 672, 673, 674, 689, 690,
            691, 692, 693, 694, 695, 696, 771, 772, 805, 818, 845, 846, 902, 1040, 1065, 1066, 1067, 1068, 1069, 1070,
            1071, 1072, 1073, 1074, 1075, 1076, 1077, 1078, 1079, 1080, 1081, 1082, 1083, 1084, 1085, 1086, 1087, 1088,
            1089, 1090, 1091, 1092, 1097, 1098,
        };
        /// <summary>Whole numbers: gains, counts, positions and distances.</summary>
        private static readonly int[] Integers =
        {
            1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 17, 18, 19, 20, 23, 31, 59, 67, 68, 112, 165, 216, 217, 218, 224,
            225, 226, 230, 267, 289, 295, 296, 297, 298, 300, 340, 362, 363, 368, 373, 374, 375, 376, 377, 378, 379,
            380, 414, 415, 416, 417, 539, 899, 962, 963, 1033, 1099,
        };
        private static readonly int[] Unsigneds = { 21, 58, 174, 352, 522, 523, 531, 532, 533, 534, 535, 543, 558 };
        /// <summary>Texts, each held in one of the node's text slots.</summary>
        private static readonly int[] Strings = { 172, 388, 515, 517, 536, 537 };
        /// <summary>Gains, writable at tuning level.</summary>
        private static readonly int[] Gains = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 49, 295, 297 };
        private static readonly int[] Positions = { 67, 68, 112, 165, 216, 217, 218, 224, 225, 414, 415, 416, 417, 347 };
        private static readonly int[] Velocities = { 42, 69, 70, 161, 164, 213, 367 };
        private static readonly int[] Accels = { 159, 160, 214, 344, 346 };
        private static readonly int[] Times = { 25, 55, 83, 84, 187, 212, 227, 410 };
        /// <summary>
        /// Numbers the program computes itself from the node's other parameters (status accumulation,
        /// input actions, tuning attack and g-stop, RMS peak, filtered velocity, homing distance,
        /// application and effective gain values, recommended speed limit); a drive with a motor holds none of them.
        /// </summary>
        private static readonly int[] AppComputed =
        {
            29, 30, 52, 103, 209, 210, 347, 367, 375, 376, 377, 378, 379, 380, 413, 501, 502, 503, 513, 553, 977, 1040,
        };

        private static readonly ParamDesc*[] s_tables = new ParamDesc*[256];

        /// <summary>The table of a node id, built on first use.</summary>
        public static ParamDesc* For(int nodeId)
        {
            lock (s_tables)
            {
                if (s_tables[nodeId & 255] == null) s_tables[nodeId & 255] = Build(nodeId);
                return s_tables[nodeId & 255];
            }
        }

        private static ParamDesc* Build(int nodeId)
        {
            ParamDesc* t = (ParamDesc*)NativeMemory.AllocZeroed((nuint)(Sim.ParamCount * sizeof(ParamDesc)));
            for (int p = 0; p < Sim.ParamCount; p++)
                t[p] = new ParamDesc { Held = 1, ValueType = VtDouble, Sign = Signed, Size = 8, WriteAccess = AccessFull, Scale = 1 };
            foreach (int p in Integers) { t[p].ValueType = VtInt; t[p].Size = 4; }
            foreach (int p in Unsigneds) { t[p].ValueType = VtUint; t[p].Size = 4; t[p].Sign = Unsigned; }
            foreach (int p in BitFields) { t[p].ValueType = VtBitField; t[p].Size = 8; t[p].Sign = Unsigned; t[p].Units = UBitField; t[p].Group = GrpStatus; }
            // The alert and warning registers run past 64 bits.
            foreach (int p in new[] { 175, 176, 177, 178, 184, 434, 658, 659, 660, 661 }) t[p].Size = 16;
            foreach (int p in Strings) { t[p].ValueType = VtString; t[p].Size = Sim.TextLen; t[p].Units = UString; }
            t[Sim.PHardwareRevision] = t[Sim.PHardwareRevision] with { ValueType = VtHwVersion, Size = 4, Sign = Unsigned, Units = UHwVers };
            t[516] = t[516] with { ValueType = VtFwVersion, Size = 4, Sign = Unsigned, Units = UFwVers };
            t[504] = t[504] with { ValueType = VtShipout, Size = 4, Sign = Unsigned, Units = UShipoutVers };
            foreach (int p in Gains) { t[p].WriteAccess = AccessTune; t[p].Group = GrpTuning; t[p].UseMinMax = 1; t[p].Min = -32768; t[p].Max = 32767; }
            foreach (int p in Positions) { t[p].Units = UTick; t[p].Group = GrpMotion; }
            foreach (int p in Velocities) { t[p].Units = URpm; t[p].Group = GrpMotion; }
            foreach (int p in Accels) { t[p].Units = UTicksS2; t[p].Group = GrpMotion; }
            foreach (int p in Times) t[p].Units = UMsec;
            t[Sim.PTorqueLimit] = t[Sim.PTorqueLimit] with { UseMinMax = 1, Min = 0, Max = 100 };
            // The auto-tune velocity ceiling (291) reports its range, up to the fastest velocity limit.
            t[291] = t[291] with { UseMinMax = 1, Min = 0, Max = 13_000_000 };
            t[Sim.PBusVoltageMeas].Units = UVolt;
            t[Sim.PRmsLevel].Units = UAmp;
            t[Sim.PTemperature].Units = UDegC;
            // The node ids the program builds a motor drive for compute these themselves.
            if (nodeId is Sim.IdSc or Sim.IdMicroLoop or Sim.IdEc or Sim.IdIpNative or Sim.IdIp)
                foreach (int p in AppComputed) t[p].Held = 0;
            // EtherCAT and EtherNet/IP drives: the home sensor sense is the program's; an EtherCAT
            // drive's commanded position and velocity, tracking error and velocity limit come from
            // its object dictionary.
            if (nodeId is Sim.IdEc or Sim.IdIpNative or Sim.IdIp) t[528].Held = 0;
            if (nodeId == Sim.IdEc) foreach (int p in new[] { Sim.PPositionCmd, Sim.PVelocityCmd, Sim.PVelocityLimit, Sim.PPosnTracking }) t[p].Held = 0;
            // An I/O hub has no motor: its status accumulation is the program's.
            if (nodeId == Sim.IdIpHub) t[1040].Held = 0;
            return t;
        }
    }
    #endregion

    #region Plain data records
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct _mnAuditData { public double LowPassRMS, LowPassMaxPos, LowPassMaxNeg, HighPassRMS, DurationMS; public int MaxTrackingPos, MaxTrackingNeg; }
    [StructLayout(LayoutKind.Sequential)]
    public struct _mnParamChg { public double newValue; public int node, net, paramNum; }
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct _mnErr { public ushort TheAddr; public int ErrCode; public fixed sbyte ErrorMsg[256]; }
    public struct _mnNetStatus { public uint Bits; }
    [StructLayout(LayoutKind.Explicit)]
    public struct _ShutdownInfo { [FieldOffset(0)] public ushort Enabled; [FieldOffset(2)] public _mgNodeStopReg StopType; [FieldOffset(6)] public _mnStatusReg StatusMask; }
    public struct _mgNodeStopReg { public ushort Bits; public struct _nodeStopFlds { public ushort Bits; } }
    /// <summary>Register images: the bits of one register, read as 16-bit field groups by the wrapper.</summary>
    public struct _mnStatusReg { public ulong Bits; }
    public struct _alertReg { public ulong Bits; }
    public struct _mnAttnReqReg { public ulong Bits; public ushort MultiAddr; }
    public struct _mnOutReg { public ulong Bits; }
    public struct _mnPowerReg { public ulong Bits; }
    public struct _mnAppConfigReg { public ulong Bits; }
    public struct _mnHwConfigReg { public ulong Bits; }
    public struct _optionReg { public ulong Bits; }
    public struct _commonStatusFlds { public ushort LowAttn, PlaIn, NonAttn; }
    public struct _iscStatusRegFlds { public ushort LowAttn, PlaIn, NonAttn; }
    public struct _cpmStatusRegFlds { public ulong Bits; }
    public struct _lowAttnCommonFlds { public ushort Bits; }
    public struct _plaInCommonFlds { public ushort Bits; }
    public struct _nonAttnCommonFlds { public ushort Bits; }
    public struct _iscLowAttnFlds { public ushort Bits; }
    public struct _iscPlaInFlds { public ushort Bits; }
    public struct _drvNonAttnFlds { public ushort Bits; }
    public struct _commonAlertFlds { public ulong Bits; }
    public struct _cpmAlertFlds { public _commonAlertFlds Common; }
    public struct _iscAlertFlds { public _commonAlertFlds Common; }
    public struct _cpmNodeStopFlds { public ushort Bits; }
    public struct _iscStopFlds { public ushort Bits; }
    public struct _cpmAppConfigFlds { public ulong Bits; }
    public struct _cpmHwConfigFlds { public ulong Bits; }
    public struct _cpmOutFlds { public ulong Bits; }
    public struct _iscAppConfigFlds { public ulong Bits; }
    public struct _iscHwConfigFlds { public ulong Bits; }
    public struct _mnPowerFlds { public ulong Bits; }
    public unsafe struct _portSpec { public uint PortNumber; public _netRates PortRate; public fixed sbyte PortName[Sim.TextLen]; }
    #endregion

    #region Values
    /// <summary>
    /// The part every value object shares: the node, the parameter it stands for and its cache.
    /// Copying a value object (as the wrapper does for output registers) keeps it bound to the node.
    /// It must stay within 40 bytes: the wrapper reaches value objects at fixed offsets (IOuts +0x10
    /// and +0x38).
    /// </summary>
    public unsafe struct ValueCore
    {
        public INode* Node;
        public int Param;
        public int AutoRefresh;
        public int Loaded;
        public double Cache;

        public void Bind(INode* node, int param) { Node = node; Param = param; }
        /// <summary>The cached value; the first read, and every read with auto refresh, reads the node.</summary>
        public double Get() { if (AutoRefresh != 0 || Loaded == 0) Refresh(); return Cache; }
        public _cnErrCode Set(double v) { _cnErrCode e = Sim.Set(Node, Param, v); if (e == 0) { Cache = v; Loaded = 1; } return e; }
        public void Refresh() { Cache = Sim.Get(Node, Param); Loaded = 1; }
        public bool Exists() => Node != null && (uint)Param < Sim.ParamCount;
        public bool IsVolatile() => (Node->Data->Flags[Param] & Sim.Volatile) != 0;
    }

    public unsafe struct ValueDouble
    {
        public ValueCore Core;
        public bool AutoRefresh() => Core.AutoRefresh != 0;
        public void AutoRefresh(bool on) => Core.AutoRefresh = on ? 1 : 0;
        public void Refresh() => Core.Refresh();
        public bool Exists() => Core.Exists();
        public bool IsVolatile() => Core.IsVolatile();
        public void Bind(INode* n, int p) => Core.Bind(n, p);
        public double Value() => Core.Get();
        public _cnErrCode Value(double v) => Core.Set(v);
    }
    public unsafe struct ValueUnsigned
    {
        public ValueCore Core;
        public bool AutoRefresh() => Core.AutoRefresh != 0;
        public void AutoRefresh(bool on) => Core.AutoRefresh = on ? 1 : 0;
        public void Refresh() => Core.Refresh();
        public bool Exists() => Core.Exists();
        public bool IsVolatile() => Core.IsVolatile();
        public void Bind(INode* n, int p) => Core.Bind(n, p);
        public uint Value() => (uint)Core.Get();
        public _cnErrCode Value(uint v) => Core.Set(v);
    }
    public unsafe struct ValueSigned
    {
        public ValueCore Core;
        public bool AutoRefresh() => Core.AutoRefresh != 0;
        public void AutoRefresh(bool on) => Core.AutoRefresh = on ? 1 : 0;
        public void Refresh() => Core.Refresh();
        public bool Exists() => Core.Exists();
        public bool IsVolatile() => Core.IsVolatile();
        public void Bind(INode* n, int p) => Core.Bind(n, p);
        public int Value() => (int)Core.Get();
        public _cnErrCode Value(int v) => Core.Set(v);
    }
    /// <summary>A text held in one of the node's text slots.</summary>
    public unsafe struct ValueString
    {
        public ValueCore Core;
        public bool AutoRefresh() => Core.AutoRefresh != 0;
        public void AutoRefresh(bool on) => Core.AutoRefresh = on ? 1 : 0;
        public void Refresh() => Core.Refresh();
        public bool Exists() => Core.Exists();
        public bool IsVolatile() => Core.IsVolatile();
        public static ValueString* Create(INode* n, int slot) { ValueString* v = Sim.Alloc<ValueString>(); v->Core.Node = n; v->Core.Param = slot; return v; }
        public string Value() => Sim.GetText(Core.Node, Core.Param);
        public _cnErrCode Value(string v) { Sim.SetText(Core.Node, Core.Param, v); return 0; }
    }
    public unsafe struct ValueStatus
    {
        public ValueCore Core;
        public bool AutoRefresh() => Core.AutoRefresh != 0;
        public void AutoRefresh(bool on) => Core.AutoRefresh = on ? 1 : 0;
        public void Refresh() => Core.Refresh();
        public bool Exists() => Core.Exists();
        public bool IsVolatile() => Core.IsVolatile();
        public void Bind(INode* n, int p) => Core.Bind(n, p);
        public _mnStatusReg Value() => new _mnStatusReg { Bits = (ulong)Core.Get() };
        public _cnErrCode Value(_mnStatusReg v) => Core.Set(v.Bits);
    }
    public unsafe struct ValueAlert
    {
        public ValueCore Core;
        public bool AutoRefresh() => Core.AutoRefresh != 0;
        public void AutoRefresh(bool on) => Core.AutoRefresh = on ? 1 : 0;
        public void Refresh() => Core.Refresh();
        public bool Exists() => Core.Exists();
        public bool IsVolatile() => Core.IsVolatile();
        public void Bind(INode* n, int p) => Core.Bind(n, p);
        public _alertReg Value() => new _alertReg { Bits = (ulong)Core.Get() };
        public _cnErrCode Value(_alertReg v) => Core.Set(v.Bits);
    }
    public unsafe struct ValuePowerReg
    {
        public ValueCore Core;
        public bool AutoRefresh() => Core.AutoRefresh != 0;
        public void AutoRefresh(bool on) => Core.AutoRefresh = on ? 1 : 0;
        public void Refresh() => Core.Refresh();
        public bool Exists() => Core.Exists();
        public bool IsVolatile() => Core.IsVolatile();
        public void Bind(INode* n, int p) => Core.Bind(n, p);
        public _mnPowerReg Value() => new _mnPowerReg { Bits = (ulong)Core.Get() };
        public _cnErrCode Value(_mnPowerReg v) => Core.Set(v.Bits);
    }
    public unsafe struct ValueAppConfigReg
    {
        public ValueCore Core;
        public bool AutoRefresh() => Core.AutoRefresh != 0;
        public void AutoRefresh(bool on) => Core.AutoRefresh = on ? 1 : 0;
        public void Refresh() => Core.Refresh();
        public bool Exists() => Core.Exists();
        public bool IsVolatile() => Core.IsVolatile();
        public void Bind(INode* n, int p) => Core.Bind(n, p);
        public _mnAppConfigReg Value() => new _mnAppConfigReg { Bits = (ulong)Core.Get() };
        public _cnErrCode Value(_mnAppConfigReg v) => Core.Set(v.Bits);
    }
    public unsafe struct ValueHwConfigReg
    {
        public ValueCore Core;
        public bool AutoRefresh() => Core.AutoRefresh != 0;
        public void AutoRefresh(bool on) => Core.AutoRefresh = on ? 1 : 0;
        public void Refresh() => Core.Refresh();
        public bool Exists() => Core.Exists();
        public bool IsVolatile() => Core.IsVolatile();
        public void Bind(INode* n, int p) => Core.Bind(n, p);
        public _mnHwConfigReg Value() => new _mnHwConfigReg { Bits = (ulong)Core.Get() };
        public _cnErrCode Value(_mnHwConfigReg v) => Core.Set(v.Bits);
    }
    public unsafe struct ValueOutReg
    {
        public ValueCore Core;
        public bool AutoRefresh() => Core.AutoRefresh != 0;
        public void AutoRefresh(bool on) => Core.AutoRefresh = on ? 1 : 0;
        public void Refresh() => Core.Refresh();
        public bool Exists() => Core.Exists();
        public bool IsVolatile() => Core.IsVolatile();
        public void Bind(INode* n, int p) => Core.Bind(n, p);
        public _mnOutReg Value() => new _mnOutReg { Bits = (ulong)Core.Get() };
        public _cnErrCode Value(_mnOutReg v) => Core.Set(v.Bits);
    }
    #endregion

    /// <summary>Library functions reached without an object.</summary>
    public static unsafe class Globals
    {
        public static INode* NodeOf(IInfoEx* infoEx) => infoEx->Node;

        /// <summary>Loads the EtherCAT EEPROM image from a byte file.</summary>
        public static _cnErrCode infcLoadECatEepromFromFile(INode* node, sbyte* path)
        {
            string file = new string(path);
            if (!File.Exists(file)) return _cnErrCode.MN_ERR_FILE_OPEN;
            byte[] data = File.ReadAllBytes(file);
            if (data.Length > 256) return _cnErrCode.MN_ERR_FILE_WRONG;
            for (int i = 0; i < 256; i++) node->Data->EcEeprom[i] = i < data.Length ? data[i] : (byte)0;
            return _cnErrCode.MN_OK;
        }

        public static _cnErrCode infcSaveECatEepromToFile(INode* node, sbyte* path)
        {
            byte[] data = new byte[256];
            for (int i = 0; i < 256; i++) data[i] = node->Data->EcEeprom[i];
            try { File.WriteAllBytes(new string(path), data); } catch (IOException) { return _cnErrCode.MN_ERR_FILE_OPEN; }
            return _cnErrCode.MN_OK;
        }

        /// <summary>Reads an EtherCAT object dictionary entry of the node at the address.</summary>
        public static _cnErrCode infcEtherCatParamValue(ushort addr, ushort index, byte subindex, uint* value)
        {
            INode* n = SysManager.Current == null ? null : SysManager.Current->NodeGet(addr);
            if (n == null) return _cnErrCode.MN_ERR_OFFLINE;
            return n->Info->Ex->EtherCatParamValue(index, subindex, value);
        }

        /// <summary>Writes an EtherCAT object dictionary entry of the node at the address.</summary>
        public static _cnErrCode infcEtherCatParamSet(ushort addr, ushort index, byte subindex, uint value)
        {
            INode* n = SysManager.Current == null ? null : SysManager.Current->NodeGet(addr);
            if (n == null) return _cnErrCode.MN_ERR_OFFLINE;
            return n->Info->Ex->EtherCatParamSet(index, subindex, value);
        }

        /// <summary>Copies the entry at a position of the dictionary of the node at the address.</summary>
        public static _cnErrCode infcEtherCatParamEntry(ushort addr, uint position, EcEntry* entry)
        {
            INode* n = SysManager.Current == null ? null : SysManager.Current->NodeGet(addr);
            if (n == null) return _cnErrCode.MN_ERR_OFFLINE;
            if (n->Info->Ex->EcDict == null) return _cnErrCode.MN_ERR_WRONG_NODE_TYPE;
            EcEntry* e = n->Info->Ex->EtherCatEntry(position);
            if (e == null) return _cnErrCode.MN_ERR_BADARG;
            *entry = *e;
            return _cnErrCode.MN_OK;
        }

        #region Data acquisition (scope), by node multi-address
        private static NodeData* ScopeNode(ushort addr)
        {
            INode* n = SysManager.Current == null ? null : SysManager.Current->NodeGet(addr);
            return n == null ? null : n->Data;
        }

        public static _cnErrCode infcGetMonitorState(ushort addr, ushort channel, ushort* variable, double* gain, double* filterTc)
        {
            NodeData* d = ScopeNode(addr);
            if (d == null) return _cnErrCode.MN_ERR_OFFLINE;
            if (channel > 1) return _cnErrCode.MN_ERR_BADARG;
            *variable = d->MonVar[channel];
            *gain = d->MonGain[channel];
            *filterTc = d->MonTc[channel];
            return _cnErrCode.MN_OK;
        }

        /// <summary>Sets a channel's monitor; writeEE also keeps the first channel's in the node's monitor parameters.</summary>
        public static _cnErrCode infcSetMonitorState(ushort addr, ushort channel, ushort variable, double gain, double filterTc, bool writeEE)
        {
            NodeData* d = ScopeNode(addr);
            if (d == null) return _cnErrCode.MN_ERR_OFFLINE;
            if (channel > 1) return _cnErrCode.MN_ERR_BADARG;
            d->MonVar[channel] = variable;
            d->MonGain[channel] = gain;
            d->MonTc[channel] = filterTc;
            if (writeEE && channel == 0)
            {
                d->Params[Sim.PMonitorVariable] = variable;
                d->Params[Sim.PMonitorAmplitude] = gain;
            }
            return _cnErrCode.MN_OK;
        }

        /// <summary>Starts a capture: one sample per millisecond, or four per millisecond in the oversampled mode (5).</summary>
        public static _cnErrCode infcStartDataAcq(ushort addr, int mode)
        {
            NodeData* d = ScopeNode(addr);
            if (d == null) return _cnErrCode.MN_ERR_OFFLINE;
            d->ScopeMode = mode;
            d->ScopePeriodMs = mode == 5 ? 0.25 : 1.0;
            d->ScopeStartMs = Sim.NowMs;
            d->ScopeTaken = d->ScopeEnd = 0;
            d->ScopeRunning = 1;
            return _cnErrCode.MN_OK;
        }

        public static _cnErrCode infcStopDataAcq(ushort addr)
        {
            NodeData* d = ScopeNode(addr);
            if (d == null) return _cnErrCode.MN_ERR_OFFLINE;
            d->ScopeEnd = SamplesSinceStart(d);   // the samples taken so far stay readable
            d->ScopeRunning = 0;
            return _cnErrCode.MN_OK;
        }

        /// <summary>Drops the samples taken so far.</summary>
        public static _cnErrCode infcFlushDataAcq(ushort addr)
        {
            NodeData* d = ScopeNode(addr);
            if (d == null) return _cnErrCode.MN_ERR_OFFLINE;
            d->ScopeTaken = SamplesSinceStart(d);
            return _cnErrCode.MN_OK;
        }

        private static uint SamplesSinceStart(NodeData* d) => d->ScopeRunning == 0 ? d->ScopeEnd : (uint)((Sim.NowMs - d->ScopeStartMs) / d->ScopePeriodMs);

        public static uint infcDataAcqPointsAvailable(ushort addr)
        {
            NodeData* d = ScopeNode(addr);
            return d == null ? 0 : Math.Min(SamplesSinceStart(d) - d->ScopeTaken, Sim.ScopeDepth);
        }

        /// <summary>
        /// Takes the oldest sample: its time in ms from the start, the move state (0 idle, 7 moving
        /// positive, 5 moving negative), the exception state (0 enabled, 14 disabled), and for both
        /// channels the monitored quantity times the gain, as they were at the sample's time.
        /// </summary>
        public static _cnErrCode infcGetDataAcqPoint(ushort addr, double* timeStamp, uint* moveState, uint* exception, ushort* sequence, float* values)
        {
            NodeData* d = ScopeNode(addr);
            if (d == null) return _cnErrCode.MN_ERR_OFFLINE;
            if (infcDataAcqPointsAvailable(addr) == 0) return _cnErrCode.MN_ERR_DATAACQ_EMPTY;
            uint total = SamplesSinceStart(d);
            if (total - d->ScopeTaken > Sim.ScopeDepth) d->ScopeTaken = total - Sim.ScopeDepth;   // the oldest were overwritten
            uint seq = d->ScopeTaken++;
            d->Advance();
            *timeStamp = seq * d->ScopePeriodMs;
            d->StateAt(d->ScopeStartMs + *timeStamp, out double pos, out double vel, out bool moving);
            *moveState = !moving ? 0u : vel < 0 ? 5u : 7u;
            *exception = d->Enabled != 0 ? 0u : 14u;
            *sequence = (ushort)seq;
            for (int ch = 0; ch < 2; ch++)
                values[ch] = (float)(MonitorValue(d, d->MonVar[ch], pos, vel) * d->MonGain[ch]);
            return _cnErrCode.MN_OK;
        }

        /// <summary>
        /// The quantity a monitor variable names: 2 measured and 3 commanded velocity, 5 velocity
        /// error, 8 commanded torque, 18 measured position, 36 bus volts; the others read 0 here.
        /// </summary>
        private static double MonitorValue(NodeData* d, ushort variable, double pos, double vel)
        {
            return variable switch
            {
                2 or 3 => vel,
                5 => 0,   // the simulated motor follows its command exactly
                8 => d->Params[Sim.PTorqueCmd],
                18 => pos,
                36 => d->Params[Sim.PBusVoltageMeas],
                _ => 0,
            };
        }
        #endregion
    }

    /// <summary>Dialog helpers of the library; the wrapper uses none.</summary>
    public static class Dialogs { }
}
