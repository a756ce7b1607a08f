// SQL Server stand-in (a replacement for the SQL Server that can't run here):
// the TDS 7.4 side — packets, MARS (SMP) sessions, PRELOGIN, LOGIN7, batches, RPC, transaction requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Collects the tokens of one response.</summary>
    public sealed class TokenWriter
    {
        readonly MemoryStream ms = new MemoryStream();
        public readonly BinaryWriter W;
        public TokenWriter() { W = new BinaryWriter(ms, Encoding.Unicode); }
        public byte[] ToArray() => ms.ToArray();

        public void BVarChar(string s) { s ??= ""; W.Write((byte)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }
        public void USVarChar(string s) { s ??= ""; W.Write((ushort)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            W.Write((byte)0xE3); W.Write((ushort)(3 + 2 * ((newValue ?? "").Length + (oldValue ?? "").Length)));
            W.Write(type); BVarChar(newValue); BVarChar(oldValue);
        }

        public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
        {
            W.Write((byte)0xE3); W.Write((ushort)(3 + newValue.Length + oldValue.Length));
            W.Write(type); W.Write((byte)newValue.Length); W.Write(newValue); W.Write((byte)oldValue.Length); W.Write(oldValue);
        }

        public void Done(ushort status, ushort curCmd, long count, byte token = 0xFD)
        {
            W.Write(token); W.Write(status); W.Write(curCmd); W.Write(count);
        }

        public void Error(int number, string message, byte cls, string proc = "", int line = 1)
        {
            var body = new TokenWriter();
            body.W.Write(number); body.W.Write((byte)1); body.W.Write(cls);
            // The server name in every error token is the fixed text "standin", where SQL Server
            // sends the name of its own instance.
            body.USVarChar(message); body.BVarChar("standin"); body.BVarChar(proc); body.W.Write(line);
            var b = body.ToArray();
            W.Write((byte)(cls > 10 ? 0xAA : 0xAB)); W.Write((ushort)b.Length); W.Write(b);
        }

        /// <summary>COLMETADATA and ROW tokens of a result set, then a DONE with its row count.</summary>
        public void Result(ResultSet rs, bool inProc)
        {
            W.Write((byte)0x81); W.Write((ushort)rs.Names.Length);
            for (int i = 0; i < rs.Names.Length; i++)
            {
                W.Write(0); W.Write((ushort)0x0009);
                rs.Types[i].WriteTypeInfo(W); BVarChar(rs.Names[i]);
            }
            foreach (var row in rs.Rows)
            {
                W.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++) rs.Types[i].WriteValue(W, SqlType.FromStorage(row[i], rs.Types[i]));
            }
            Done(0x11, 0xC1, rs.Rows.Count, inProc ? (byte)0xFF : (byte)0xFD);
        }

        public void ReturnValue(int ordinal, string name, SqlType type, object storageValue)
        {
            W.Write((byte)0xAC); W.Write((ushort)ordinal); BVarChar(name.StartsWith("@") ? name : "@" + name);
            W.Write((byte)0x01); W.Write(0); W.Write((ushort)0);
            type.WriteTypeInfo(W); type.WriteValue(W, SqlType.FromStorage(storageValue, type));
        }
    }

    /// <summary>One client connection: TDS packets, optionally multiplexed by SMP (MARS).</summary>
    public sealed class TdsConnection
    {
        sealed class Chan { public ushort Sid; public bool Smp; public MemoryStream Msg = new MemoryStream(); public byte Type, Status; public uint Recv, Seq; public byte PacketId; }

        readonly TcpClient client;
        readonly NetworkStream ns;
        readonly object writeLock = new object();
        readonly Dictionary<ushort, Chan> chans = new Dictionary<ushort, Chan>();
        readonly ushort spid;
        int packetSize = 4096;
        Session session;
        static int nextSpid = 51;

        public TdsConnection(TcpClient c) { client = c; ns = c.GetStream(); spid = (ushort)System.Threading.Interlocked.Increment(ref nextSpid); }

        public void Run()
        {
            var plain = new Chan();
            try
            {
                while (true)
                {
                    var first = ReadExact(1);
                    if (first == null) break;
                    if (first[0] == 0x53)
                    {
                        var h = ReadExact(15);
                        byte flags = h[0]; ushort sid = BitConverter.ToUInt16(h, 1); uint len = BitConverter.ToUInt32(h, 3);
                        var payload = len > 16 ? ReadExact((int)len - 16) : Array.Empty<byte>();
                        if ((flags & 0x01) != 0) { chans[sid] = new Chan { Sid = sid, Smp = true }; continue; }
                        if ((flags & 0x04) != 0) { chans.Remove(sid); continue; }
                        if ((flags & 0x08) == 0 || !chans.TryGetValue(sid, out var ch)) continue;
                        ch.Recv++;
                        SendSmp(ch, 0x02, null);
                        OnPacket(ch, payload);
                    }
                    else
                    {
                        var h = ReadExact(7);
                        int len = (h[1] << 8) | h[2];
                        var pkt = new byte[len];
                        pkt[0] = first[0]; Array.Copy(h, 0, pkt, 1, 7);
                        var rest = ReadExact(len - 8); Array.Copy(rest, 0, pkt, 8, rest.Length);
                        OnPacket(plain, pkt);
                    }
                }
            }
            catch (IOException) { }
            catch (Exception e) { Console.Error.WriteLine("standin: connection error: " + e); }
            finally { session?.Dispose(); client.Close(); }
        }

        byte[] ReadExact(int n)
        {
            var b = new byte[n]; int got = 0;
            while (got < n) { int r = ns.Read(b, got, n - got); if (r <= 0) { if (got == 0 && n == 1) return null; throw new IOException("closed"); } got += r; }
            return b;
        }

        void OnPacket(Chan ch, byte[] pkt)
        {
            if (ch.Msg.Length == 0) { ch.Type = pkt[0]; ch.Status = pkt[1]; }
            ch.Msg.Write(pkt, 8, pkt.Length - 8);
            if ((pkt[1] & 0x01) == 0) return;
            var body = ch.Msg.ToArray(); ch.Msg.SetLength(0);
            var tw = new TokenWriter();
            byte respType = 0x04;
            try
            {
                if ((ch.Status & 0x18) != 0) session?.Reset((ch.Status & 0x08) != 0);
                switch (ch.Type)
                {
                    case 0x12: body = PreLogin(body); tw = null; break;
                    case 0x10: Login(body, tw); break;
                    case 0x01: Batch(body, tw); break;
                    case 0x03: Rpc(body, tw); break;
                    case 0x0E: TransactionRequest(body, tw); break;
                    case 0x06: tw.Done(0x20, 0, 0); break;
                    default: tw.Error(50000, $"The stand-in does not take TDS packets of type {ch.Type}.", 16); tw.Done(0x02, 0, 0); break;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("standin: request failed: " + e);
                tw = new TokenWriter(); tw.Error(50000, e.Message, 16); tw.Done(0x02, 0, 0);
            }
            Send(ch, respType, tw == null ? body : tw.ToArray());
        }

        void Send(Chan ch, byte type, byte[] data)
        {
            int max = packetSize - 8, off = 0;
            lock (writeLock)
            {
                do
                {
                    int n = Math.Min(max, data.Length - off);
                    var pkt = new byte[n + 8];
                    pkt[0] = type; pkt[1] = (byte)(off + n >= data.Length ? 1 : 0);
                    pkt[2] = (byte)((n + 8) >> 8); pkt[3] = (byte)(n + 8); pkt[4] = (byte)(spid >> 8); pkt[5] = (byte)spid;
                    pkt[6] = ++ch.PacketId; pkt[7] = 0;
                    Array.Copy(data, off, pkt, 8, n);
                    if (ch.Smp) SendSmp(ch, 0x08, pkt); else ns.Write(pkt, 0, pkt.Length);
                    off += n;
                } while (off < data.Length);
            }
        }

        void SendSmp(Chan ch, byte flags, byte[] payload)
        {
            lock (writeLock)
            {
                int len = 16 + (payload?.Length ?? 0);
                var h = new byte[len];
                h[0] = 0x53; h[1] = flags;
                BitConverter.GetBytes(ch.Sid).CopyTo(h, 2); BitConverter.GetBytes((uint)len).CopyTo(h, 4);
                BitConverter.GetBytes(flags == 0x08 ? ++ch.Seq : ch.Seq).CopyTo(h, 8);
                BitConverter.GetBytes(ch.Recv + 4).CopyTo(h, 12);
                payload?.CopyTo(h, 16);
                ns.Write(h, 0, h.Length);
            }
        }

        // ------------------------------------------------------------ PRELOGIN / LOGIN7
        byte[] PreLogin(byte[] req)
        {
            byte mars = 0;
            for (int i = 0; i < req.Length && req[i] != 0xFF; i += 5)
                if (req[i] == 4) mars = req[(req[i + 1] << 8) | req[i + 2]];
            // The PRELOGIN answer always reports a fixed version and encryption as not supported,
            // so the link never moves to TLS; SQL Server can offer or require encryption at this
            // step.
            var opts = new List<(byte, byte[])> { (0, new byte[] { 16, 0, 0x0F, 0xA0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[0]), (4, new byte[] { mars }) };
            var ms = new MemoryStream();
            int off = opts.Count * 5 + 1;
            foreach (var (tok, val) in opts) { ms.WriteByte(tok); ms.WriteByte((byte)(off >> 8)); ms.WriteByte((byte)off); ms.WriteByte((byte)(val.Length >> 8)); ms.WriteByte((byte)val.Length); off += val.Length; }
            ms.WriteByte(0xFF);
            foreach (var (_, val) in opts) ms.Write(val);
            return ms.ToArray();
        }

        void Login(byte[] b, TokenWriter tw)
        {
            string Str(int pos) { int o = BitConverter.ToUInt16(b, pos), n = BitConverter.ToUInt16(b, pos + 2); return Encoding.Unicode.GetString(b, o, n * 2); }
            // Of LOGIN7 only the requested packet size and the database name are read: user name
            // and password are never checked, while SQL Server authenticates the login and refuses
            // bad credentials.
            int requested = BitConverter.ToInt32(b, 8);
            string db = Str(68);
            if (string.IsNullOrEmpty(db)) db = "master";
            var cat = Catalog.Get(db);
            session = new Session(cat);
            if (requested >= 512 && requested <= 32767) packetSize = requested;
            tw.EnvChange(1, cat.Name, "master");
            tw.EnvChangeBytes(7, SqlType.Collation, Array.Empty<byte>());
            tw.EnvChange(2, "us_english", "");
            tw.EnvChange(4, packetSize.ToString(), "4096");
            const string prog = "Microsoft SQL Server";
            tw.W.Write((byte)0xAD); tw.W.Write((ushort)(1 + 4 + 1 + prog.Length * 2 + 4));
            tw.W.Write((byte)1); tw.W.Write(new byte[] { 0x74, 0, 0, 4 }); tw.BVarChar(prog);
            tw.W.Write(new byte[] { 16, 0, 0x0F, 0xA0 });
            tw.Done(0, 0, 0);
        }

        /// <summary>
        /// Only the total length of ALL_HEADERS is used, to step over them; the transaction
        /// descriptor they carry is ignored, while SQL Server reads it to tie the request to a
        /// transaction.
        /// </summary>
        static int SkipHeaders(byte[] b) => BitConverter.ToInt32(b, 0);

        // ------------------------------------------------------------ requests
        void Batch(byte[] b, TokenWriter tw)
        {
            int off = SkipHeaders(b);
            string sql = Encoding.Unicode.GetString(b, off, b.Length - off);
            session.Out = tw;
            bool ok = session.RunBatch(sql, null, false, out _);
            tw.Done((ushort)(ok ? 0 : 0x02), 0, 0);
        }

        sealed class RpcParam { public string Name; public bool Output; public SqlType Type; public object Value; public int Ordinal; }

        void Rpc(byte[] data, TokenWriter tw)
        {
            var r = new BinaryReader(new MemoryStream(data), Encoding.Unicode);
            r.BaseStream.Position = SkipHeaders(data);
            session.Out = tw;
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                ushort nl = r.ReadUInt16();
                string proc; int procId = 0;
                if (nl == 0xFFFF) { procId = r.ReadUInt16(); proc = procId switch { 10 => "sp_executesql", 11 => "sp_prepare", 12 => "sp_execute", 13 => "sp_prepexec", 15 => "sp_unprepare", _ => "sp_" + procId }; }
                else proc = Encoding.Unicode.GetString(r.ReadBytes(nl * 2));
                // The RPC option flags are read and dropped, so options such as returning no
                // metadata have no effect here, unlike SQL Server.
                r.ReadUInt16();
                var ps = new List<RpcParam>();
                while (r.BaseStream.Position < r.BaseStream.Length)
                {
                    byte pn = r.ReadByte();
                    if (pn == 0xFF || pn == 0xFE) break;
                    var p = new RpcParam { Ordinal = ps.Count, Name = Encoding.Unicode.GetString(r.ReadBytes(pn * 2)) };
                    byte status = r.ReadByte(); p.Output = (status & 1) != 0;
                    p.Value = SqlType.ReadTypeAndValue(r, out p.Type);
                    ps.Add(p);
                }
                bool more = r.BaseStream.Position < r.BaseStream.Length;
                RunRpc(proc, ps, tw, more);
            }
        }

        readonly Dictionary<int, (string sql, string decl)> prepared = new Dictionary<int, (string, string)>();

        void RunRpc(string proc, List<RpcParam> ps, TokenWriter tw, bool more)
        {
            string name = proc.Split('.').Last().Trim('[', ']');
            bool ok; int status = 0;
            var outputs = new List<(RpcParam p, SqlType t, object v)>();
            try
            {
                string lname = name.ToLowerInvariant();
                if (lname == "sp_executesql" || lname == "sp_prepexec" || lname == "sp_execute" || lname == "sp_prepare")
                {
                    string sql, decl; int skip;
                    RpcParam handle = null;
                    if (lname == "sp_executesql") { sql = (string)ps[0].Value; decl = ps.Count > 1 ? ps[1].Value as string : null; skip = 2; }
                    else if (lname == "sp_execute") { (sql, decl) = prepared[Convert.ToInt32(ps[0].Value)]; skip = 1; }
                    else
                    {
                        handle = ps[0]; decl = ps[1].Value as string; sql = (string)ps[2].Value; skip = 3;
                        // Handles count up from the number already prepared and are never freed,
                        // because sp_unprepare only reports success here; SQL Server releases the
                        // handle on sp_unprepare.
                        int h = prepared.Count + 1; prepared[h] = (sql, decl);
                        outputs.Add((handle, SqlType.Int, (long)h));
                    }
                    var args = new Dictionary<string, Session.Var>(StringComparer.OrdinalIgnoreCase);
                    var declared = session.ParseParamDecl(decl);
                    foreach (var d in declared) args[d.Name] = new Session.Var { Type = d.Type, Value = null };
                    foreach (var p in ps.Skip(skip).Where(p => p.Name.Length > 0))
                        args[p.Name] = new Session.Var { Type = args.TryGetValue(p.Name, out var dv) ? dv.Type : p.Type, Value = Session.Coerce(SqlType.ToStorage(p.Value), args.TryGetValue(p.Name, out var dv2) ? dv2.Type : p.Type) };
                    if (lname == "sp_prepare") ok = true;
                    else ok = session.RunBatch(sql, args, true, out _);
                    foreach (var p in ps.Skip(skip).Where(p => p.Output)) outputs.Add((p, args[p.Name].Type, args[p.Name].Value));
                }
                else if (lname == "sp_unprepare") ok = true;
                else
                {
                    var args = ps.Select(p => new Session.Arg { Name = p.Name, Value = SqlType.ToStorage(p.Value), Type = p.Type, Output = p.Output }).ToList();
                    ok = session.CallFromRpc(proc, args, out status);
                    for (int i = 0; i < ps.Count; i++) if (ps[i].Output) outputs.Add((ps[i], args[i].Type, args[i].Value));
                }
            }
            catch (Exception e) { session.WriteError(e); ok = false; }
            if (ok)
            {
                tw.W.Write((byte)0x79); tw.W.Write(status);
                foreach (var (p, t, v) in outputs) tw.ReturnValue(p.Ordinal, p.Name, t.IsUnknown ? p.Type : t, v);
            }
            tw.Done((ushort)((ok ? 0 : 0x02) | (more ? 0x01 : 0)), 0xE0, 0, 0xFE);
        }

        static readonly byte[] NoBytes = new byte[0];

        void TransactionRequest(byte[] b, TokenWriter tw)
        {
            var r = new BinaryReader(new MemoryStream(b), Encoding.Unicode);
            r.BaseStream.Position = SkipHeaders(b);
            ushort type = r.ReadUInt16();
            session.Out = tw;
            try
            {
                switch (type)
                {
                    case 5: { r.ReadByte(); string n = ReadB(r); session.BeginTran(n); break; }
                    case 7: { string n = ReadB(r); session.CommitTran(); break; }
                    case 8: { string n = ReadB(r); session.RollbackTran(n); break; }
                    case 9: { string n = ReadB(r); session.SaveTran(n); break; }
                    // Transaction manager requests other than begin, commit, rollback and save do
                    // nothing here yet still answer with a successful DONE, whereas SQL Server
                    // acts on them.
                    default: break;
                }
                tw.Done(0, 0, 0);
            }
            catch (Exception e) { session.WriteError(e); tw.Done(0x02, 0, 0); }
        }

        static string ReadB(BinaryReader r)
        {
            if (r.BaseStream.Position >= r.BaseStream.Length) return "";
            int n = r.ReadByte(); return Encoding.Unicode.GetString(r.ReadBytes(n * 2));
        }
    }
}
