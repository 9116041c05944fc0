// Stand-in for a MongoDB server (none can be had here): listens on 127.0.0.1 and answers MongoDB's
// wire protocol (OP_MSG, and OP_QUERY for the legacy handshake) with what MongoDB.Driver sends for
// EvnoTia.Dao.MongoDBHelper: hello/isMaster, ping, buildInfo, insert, find with equality filters,
// delete, endSessions. Documents are kept in memory, per "db.collection". The tests start it in-process
// on a free port; `dotnet run --project stubs/MongoServer [-- port]` runs it by itself (port 27017 by default).
using System.Net;
using System.Net.Sockets;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace Stubs
{
    public sealed class MongoServer : IDisposable
    {
        private const int OpReply = 1, OpQuery = 2004, OpMsg = 2013;
        private readonly TcpListener listener;
        private readonly Dictionary<string, List<BsonDocument>> collections = new Dictionary<string, List<BsonDocument>>();
        private int lastId;

        /// <summary>Port it listens on (a free one unless given).</summary>
        public int Port { get; }

        public MongoServer(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            _ = AcceptAsync();
        }

        public void Dispose() => listener.Stop();

        // Runs by itself on 127.0.0.1, at 27017 (the program's default mongoDB setting) or the port given, until stopped.
        public static void Main(string[] args)
        {
            using var server = new MongoServer(args.Length == 1 ? int.Parse(args[0]) : 27017);
            Console.WriteLine($"MongoDB stand-in listening on 127.0.0.1:{server.Port} (documents in memory only); Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient c;
                try { c = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(c));
            }
        }

        private void Serve(TcpClient c)
        {
            using (c)
            using (NetworkStream s = c.GetStream())
            {
                try
                {
                    while (true)
                    {
                        byte[] header = ReadExactly(s, 16);
                        int length = BitConverter.ToInt32(header, 0), requestId = BitConverter.ToInt32(header, 4);
                        int opCode = BitConverter.ToInt32(header, 12);
                        byte[] body = ReadExactly(s, length - 16);
                        byte[] reply = opCode switch
                        {
                            OpMsg => ReplyMsg(requestId, Run(ReadMsg(body))),
                            OpQuery => ReplyQuery(requestId, Run(ReadQuery(body))),
                            _ => throw new InvalidDataException("opCode " + opCode)
                        };
                        // Every request gets a reply here. MongoDB sends none to an OP_MSG whose
                        // moreToCome flag is set, but this server ignores that flag.
                        s.Write(reply);
                    }
                }
                catch (Exception e) when (e is IOException or EndOfStreamException or InvalidDataException or ObjectDisposedException) { }
            }
        }

        private static byte[] ReadExactly(Stream s, int n)
        {
            byte[] b = new byte[n];
            s.ReadExactly(b);
            return b;
        }

        // OP_MSG: flagBits, then sections: kind 0 is the command, kind 1 an array of documents under an identifier.
        private static BsonDocument ReadMsg(byte[] body)
        {
            int flags = BitConverter.ToInt32(body, 0), end = body.Length - ((flags & 1) != 0 ? 4 : 0), i = 4;
            BsonDocument command = null;
            var sequences = new List<(string, BsonArray)>();
            while (i < end)
            {
                byte kind = body[i++];
                if (kind == 0)
                {
                    command = ReadDoc(body, ref i);
                    continue;
                }
                int stop = i + BitConverter.ToInt32(body, i);
                i += 4;
                int nul = Array.IndexOf(body, (byte)0, i);
                string id = System.Text.Encoding.UTF8.GetString(body, i, nul - i);
                var docs = new BsonArray();
                for (i = nul + 1; i < stop;)
                    docs.Add(ReadDoc(body, ref i));
                sequences.Add((id, docs));
            }
            foreach (var (id, docs) in sequences)
                command[id] = docs;
            return command;
        }

        // OP_QUERY: flags, fullCollectionName, numberToSkip, numberToReturn, query.
        private static BsonDocument ReadQuery(byte[] body)
        {
            int nameEnd = Array.IndexOf(body, (byte)0, 4), i = nameEnd + 9;
            BsonDocument query = ReadDoc(body, ref i);
            string ns = System.Text.Encoding.UTF8.GetString(body, 4, nameEnd - 4);
            if (query.Contains("$query"))
                query = query["$query"].AsBsonDocument;
            query["$db"] = ns.Substring(0, ns.IndexOf('.'));
            return query;
        }

        private static BsonDocument ReadDoc(byte[] b, ref int i)
        {
            int n = BitConverter.ToInt32(b, i);
            BsonDocument d = BsonSerializer.Deserialize<BsonDocument>(new ReadOnlyMemory<byte>(b, i, n).ToArray());
            i += n;
            return d;
        }

        private byte[] ReplyMsg(int responseTo, BsonDocument doc)
        {
            byte[] bson = doc.ToBson();
            using var m = new MemoryStream();
            using var w = new BinaryWriter(m);
            w.Write(16 + 4 + 1 + bson.Length); w.Write(Interlocked.Increment(ref lastId)); w.Write(responseTo); w.Write(OpMsg);
            w.Write(0); w.Write((byte)0); w.Write(bson);
            return m.ToArray();
        }

        private byte[] ReplyQuery(int responseTo, BsonDocument doc)
        {
            byte[] bson = doc.ToBson();
            using var m = new MemoryStream();
            using var w = new BinaryWriter(m);
            w.Write(16 + 20 + bson.Length); w.Write(Interlocked.Increment(ref lastId)); w.Write(responseTo); w.Write(OpReply);
            w.Write(0); w.Write(0L); w.Write(0); w.Write(1); w.Write(bson);
            return m.ToArray();
        }

        private BsonDocument Run(BsonDocument cmd)
        {
            string name = cmd.GetElement(0).Name;
            string ns = cmd.GetValue("$db", "admin").AsString + "." + cmd[0];
            lock (collections)
            {
                List<BsonDocument> docs = null;
                if (name is "insert" or "find" or "delete" && !collections.TryGetValue(ns, out docs))
                    collections[ns] = docs = new List<BsonDocument>();
                switch (name)
                {
                    case "hello":
                    case "isMaster":
                    case "ismaster":
                        return new BsonDocument
                        {
                            { "helloOk", true }, { "ismaster", true }, { "isWritablePrimary", true },
                            { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "maxMessageSizeBytes", 48000000 }, { "maxWriteBatchSize", 100000 },
                            { "localTime", DateTime.UtcNow }, { "logicalSessionTimeoutMinutes", 30 }, { "connectionId", 1 },
                            { "minWireVersion", 0 }, { "maxWireVersion", 21 }, { "readOnly", false }, { "ok", 1.0 }
                        };
                    case "ping":
                    case "endSessions":
                        return new BsonDocument("ok", 1.0);
                    case "buildInfo":
                    case "buildinfo":
                        return new BsonDocument { { "version", "7.0.0" }, { "versionArray", new BsonArray { 7, 0, 0, 0 } }, { "ok", 1.0 } };
                    case "insert":
                        // Documents are appended as given. MongoDB rejects a document whose _id is
                        // already in the collection; here a repeated _id is stored again and
                        // counted in n.
                        foreach (BsonDocument d in cmd["documents"].AsBsonArray.Cast<BsonDocument>())
                        {
                            if (!d.Contains("_id"))
                                d.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
                            docs.Add(d);
                        }
                        return new BsonDocument { { "n", cmd["documents"].AsBsonArray.Count }, { "ok", 1.0 } };
                    case "find":
                        {
                            BsonDocument filter = cmd.GetValue("filter", new BsonDocument()).AsBsonDocument;
                            // Only equality is understood. MongoDB also accepts operators such as
                            // $gt, $in or $and, which this server answers with an error instead.
                            if (!Supported(filter))
                                return Error("only equality filters are supported", 2);
                            IEnumerable<BsonDocument> found = docs.Where(d => Matches(d, filter)).Skip(cmd.GetValue("skip", 0).ToInt32());
                            int limit = Math.Abs(cmd.GetValue("limit", 0).ToInt32());
                            if (limit > 0)
                                found = found.Take(limit);
                            // All matches go back in firstBatch with cursor id 0, so the driver
                            // never asks for more. MongoDB may split a large result into batches
                            // fetched with getMore, a command this server does not know.
                            return new BsonDocument
                            {
                                { "cursor", new BsonDocument { { "firstBatch", new BsonArray(found) }, { "id", 0L }, { "ns", ns } } },
                                { "ok", 1.0 }
                            };
                        }
                    case "delete":
                        {
                            int n = 0;
                            foreach (BsonDocument del in cmd["deletes"].AsBsonArray.Cast<BsonDocument>())
                            {
                                BsonDocument q = del["q"].AsBsonDocument;
                                if (!Supported(q))
                                    return Error("only equality filters are supported", 2);
                                List<BsonDocument> hit = docs.Where(d => Matches(d, q)).ToList();
                                if (del.GetValue("limit", 0).ToInt32() == 1)
                                    hit = hit.Take(1).ToList();
                                hit.ForEach(d => docs.Remove(d));
                                n += hit.Count;
                            }
                            return new BsonDocument { { "n", n }, { "ok", 1.0 } };
                        }
                    default:
                        return Error("no such command: '" + name + "'", 59);
                }
            }
        }

        private static BsonDocument Error(string message, int code) =>
            new BsonDocument { { "ok", 0.0 }, { "errmsg", message }, { "code", code } };

        // Equality on top-level fields, written either as { f: v } or { f: { $eq: v } }.
        private static bool Supported(BsonDocument filter) =>
            filter.All(e => !e.Name.StartsWith('$') && (!e.Value.IsBsonDocument || e.Value.AsBsonDocument.Names.All(n => n == "$eq" || !n.StartsWith('$'))));

        /// <summary>
        /// Fields are looked up only at the top level and compared whole. MongoDB also matches
        /// dotted paths into embedded documents and an array field that holds the value; neither
        /// matches here.
        /// </summary>
        private static bool Matches(BsonDocument d, BsonDocument filter) =>
            filter.All(e => d.TryGetValue(e.Name, out BsonValue v) &&
                v.Equals(e.Value.IsBsonDocument && e.Value.AsBsonDocument.Contains("$eq") ? e.Value["$eq"] : e.Value));
    }
}
