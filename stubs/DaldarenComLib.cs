// Stand-in for DaldarenComLib, the COM client of the Daldaren CTI server, together with an
// in-process stand-in of the server and its PBX (Pbx) that the example drives. The licence side
// of the server is not here: IsRegistered always refuses.
using System;
using System.Collections.Generic;
using System.Text;

namespace DaldarenComLib
{
    public enum CallState { Incoming, Dialing, Connected, Closed }

    public delegate void _IRanComEvents_NewCallEventHandler(int call_id);
    public delegate void _IRanComEvents_CallStateChangedEventHandler(int call_id, CallState call_state);
    public delegate void _IRanComEvents_CallInfoChangedEventHandler(int call_id);
    public delegate void _IRanComEvents_PbxConnectionStatusChangedEventHandler(bool status);
    public delegate void _IRanComEvents_ServerConnectionStatusChangedEventHandler(bool status);

    public class CallInfo
    {
        public string Phone { get; internal set; }
        public string CO { get; internal set; }
        public int IsIncoming { get; internal set; }
        public int IsInternal { get; internal set; }
        public string CallerId { get; internal set; }
        public string CalledId { get; internal set; }
        public string ConnectedId { get; internal set; }
    }

    public class DialPlan
    {
        /// <summary>Keeps digits, * and #; a trunk name such as CO1 stays as it is.</summary>
        public string ToDialable(string phone)
        {
            if (phone == null || phone.StartsWith("CO"))
                return phone;
            StringBuilder sb = new StringBuilder();
            foreach (char c in phone)
                if (char.IsDigit(c) || c == '*' || c == '#')
                    sb.Append(c);
            return sb.ToString();
        }
    }

    public class RanCom
    {
        private readonly DialPlan dialPlan = new DialPlan();
        private bool connected;

        public event _IRanComEvents_NewCallEventHandler NewCall;
        public event _IRanComEvents_CallStateChangedEventHandler CallStateChanged;
        public event _IRanComEvents_CallInfoChangedEventHandler CallInfoChanged;
        public event _IRanComEvents_PbxConnectionStatusChangedEventHandler PbxConnectionStatusChanged;
        public event _IRanComEvents_ServerConnectionStatusChangedEventHandler ServerConnectionStatusChanged;

        public void Connect()
        {
            SetConnected(true);
        }

        public void Disconnect()
        {
            SetConnected(false);
        }

        private void SetConnected(bool status)
        {
            connected = status;
            if (status)
                Pbx.Clients.Add(this);
            else
                Pbx.Clients.Remove(this);
            ServerConnectionStatusChanged?.Invoke(status);
            PbxConnectionStatusChanged?.Invoke(status);
        }

        public bool IsConnectedToPbx()
        {
            return connected;
        }

        /// <summary>The licence side refuses every copy.</summary>
        public bool IsRegistered()
        {
            return false;
        }

        public string ToDialable(string phone)
        {
            return dialPlan.ToDialable(phone);
        }

        public CallInfo GetCallInfo(int call_id)
        {
            return Pbx.Calls[call_id];
        }

        public void Dial(string phone)
        {
            if (!connected)
                throw new InvalidOperationException("Not connected to the Daldaren server");
            Pbx.Place(phone, false);
        }

        internal void Report(int call_id, CallState state, bool isNew)
        {
            if (isNew)
                NewCall?.Invoke(call_id);
            CallStateChanged?.Invoke(call_id, state);
            if (isNew)
                CallInfoChanged?.Invoke(call_id);
        }
    }

    /// <summary>
    /// The Daldaren server and its PBX: rings the connected clients' extension, places their
    /// calls and ends them, reporting each to every connected RanCom.
    /// </summary>
    public static class Pbx
    {
        internal static readonly List<RanCom> Clients = new List<RanCom>();
        internal static readonly Dictionary<int, CallInfo> Calls = new Dictionary<int, CallInfo>();
        private static int lastCallId;

        /// <summary>An incoming call; a withheld number (null or empty) comes as the trunk, CO1.</summary>
        public static int Ring(string phone)
        {
            return Place(string.IsNullOrEmpty(phone) ? null : phone, true);
        }

        internal static int Place(string phone, bool incoming)
        {
            int call_id = ++lastCallId;
            CallInfo info = new CallInfo
            {
                Phone = phone ?? "CO1",
                CO = "CO1",
                IsIncoming = incoming ? 1 : 0,
                IsInternal = phone != null && phone.Length <= 4 ? 1 : 0,
                CallerId = incoming ? phone ?? "" : "",
                CalledId = incoming ? "" : phone,
                ConnectedId = "",
            };
            Calls[call_id] = info;
            Console.WriteLine("Pbx: call " + call_id + (incoming ? " rings from " : " placed to ") + info.Phone);
            foreach (RanCom client in Clients.ToArray())
                client.Report(call_id, incoming ? CallState.Incoming : CallState.Dialing, true);
            return call_id;
        }

        /// <summary>Ends the call; 0 ends the newest.</summary>
        public static void HangUp(int call_id)
        {
            if (call_id == 0)
                call_id = lastCallId;
            if (!Calls.Remove(call_id))
                return;
            Console.WriteLine("Pbx: call " + call_id + " ended");
            foreach (RanCom client in Clients.ToArray())
                client.Report(call_id, CallState.Closed, false);
        }
    }
}
