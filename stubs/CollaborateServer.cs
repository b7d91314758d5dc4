// Replacement for the Collaborate server: an HttpListener on 127.0.0.1 that keeps templates,
// content items and their components, and stores the files uploaded to them. It answers the calls
// that the program's client (MBEWebFormat.MBEWebServices) makes, with basic authentication.
// Start it alone with: mono Stubs.exe PORT USER PASSWORD [TEMPLATE NAME]...
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;

namespace CollaborateServerReplacement
{
    public sealed class CollaborateServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string authorization;
        private int lastId;

        public CollaborateServer(int port, string userName, string password)
        {
            BaseUrl = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(BaseUrl);
            authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
        }

        public string BaseUrl { get; }

        public List<Template> Templates { get; } = new List<Template>();

        public ConcurrentDictionary<string, ContentItem> ContentItems { get; } = new ConcurrentDictionary<string, ContentItem>();

        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: Stubs.exe PORT USER PASSWORD [TEMPLATE NAME]...");
                return 2;
            }
            using (var server = new CollaborateServer(int.Parse(args[0]), args[1], args[2]))
            {
                foreach (string name in args.Skip(3))
                {
                    server.Templates.Add(new Template { Id = server.NewId(), Name = name });
                }
                server.Start();
                Console.WriteLine("Collaborate server replacement at " + server.BaseUrl + " (Enter stops it)");
                Console.ReadLine();
            }
            return 0;
        }

        public string NewId() => "c" + Interlocked.Increment(ref lastId);

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Reply(context.Response, 500, new Message { Text = e.Message });
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            if (request.Headers["Authorization"] != authorization)
            {
                Reply(response, 401, new Message { Text = "Invalid user name or password." });
                return;
            }
            var path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            string method = request.HttpMethod;
            if (method == "GET" && path.SequenceEqual(new[] { "api", "templates" }))
            {
                Reply(response, 200, Templates.ToArray());
            }
            else if (method == "POST" && path.SequenceEqual(new[] { "api", "content" }))
            {
                var item = Read<ContentItem>(request);
                item.Id = NewId();
                ContentItems[item.Id] = item;
                Reply(response, 201, item);
            }
            else if (path.Length >= 3 && path[0] == "api" && path[1] == "content")
            {
                if (!ContentItems.TryGetValue(path[2], out ContentItem item))
                {
                    Reply(response, 404, new Message { Text = $"Content item '{path[2]}' not found." });
                }
                else if (method == "GET" && path.Length == 3)
                {
                    Reply(response, 200, item);
                }
                else if (method == "DELETE" && path.Length == 4 && path[3] == "components")
                {
                    item.Components.Clear();
                    Reply(response, 204, null);
                }
                else if (method == "POST" && path.Length == 4 && path[3] == "components")
                {
                    var component = Read<Component>(request);
                    component.Id = NewId();
                    lock (item.Components)
                    {
                        item.Components.Add(component);
                    }
                    Reply(response, 201, component);
                }
                else if (method == "PUT" && path.Length > 4 && path[3] == "files")
                {
                    Store(request, item.Files, path.Skip(4));
                    Reply(response, 204, null);
                }
                else if (method == "PUT" && path.Length > 6 && path[3] == "components" && path[5] == "files")
                {
                    var component = item.Components.FirstOrDefault(c => c.Id == path[4]);
                    if (component == null)
                    {
                        Reply(response, 404, new Message { Text = $"Component '{path[4]}' not found." });
                        return;
                    }
                    Store(request, component.Files, path.Skip(6));
                    Reply(response, 204, null);
                }
                else
                {
                    Reply(response, 404, new Message { Text = "No such call." });
                }
            }
            else
            {
                Reply(response, 404, new Message { Text = "No such call." });
            }
        }

        private static void Store(HttpListenerRequest request, ConcurrentDictionary<string, byte[]> files, IEnumerable<string> path)
        {
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                files[string.Join("/", path)] = memory.ToArray();
            }
        }

        private static T Read<T>(HttpListenerRequest request)
        {
            return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(request.InputStream);
        }

        private static void Reply(HttpListenerResponse response, int status, object body)
        {
            response.StatusCode = status;
            if (body != null)
            {
                using (var memory = new MemoryStream())
                {
                    new DataContractJsonSerializer(body.GetType()).WriteObject(memory, body);
                    response.ContentType = "application/json";
                    response.ContentLength64 = memory.Length;
                    response.OutputStream.Write(memory.ToArray(), 0, (int)memory.Length);
                }
            }
            response.Close();
        }

        [DataContract]
        public class Template
        {
            [DataMember(Name = "id")]
            public string Id { get; set; }

            [DataMember(Name = "name")]
            public string Name { get; set; }
        }

        [DataContract]
        public class Property
        {
            [DataMember(Name = "name")]
            public string Name { get; set; }

            [DataMember(Name = "value")]
            public string Value { get; set; }
        }

        [DataContract]
        public class ContentItem
        {
            [DataMember(Name = "id")]
            public string Id { get; set; }

            [DataMember(Name = "name")]
            public string Name { get; set; }

            [DataMember(Name = "description", EmitDefaultValue = false)]
            public string Description { get; set; }

            [DataMember(Name = "properties", EmitDefaultValue = false)]
            public Property[] Properties { get; set; }

            [DataMember(Name = "templateId", EmitDefaultValue = false)]
            public string TemplateId { get; set; }

            public List<Component> Components { get; private set; } = new List<Component>();

            /// <summary>
            /// The files uploaded to the content item itself (the page and what it loads).
            /// </summary>
            public ConcurrentDictionary<string, byte[]> Files { get; private set; } = new ConcurrentDictionary<string, byte[]>();

            [OnDeserializing]
            private void OnDeserializing(StreamingContext context)
            {
                Components = new List<Component>();
                Files = new ConcurrentDictionary<string, byte[]>();
            }
        }

        [DataContract]
        public class Component
        {
            [DataMember(Name = "id")]
            public string Id { get; set; }

            [DataMember(Name = "name")]
            public string Name { get; set; }

            [DataMember(Name = "type", EmitDefaultValue = false)]
            public string Type { get; set; }

            [DataMember(Name = "actionId", EmitDefaultValue = false)]
            public int ActionId { get; set; }

            [DataMember(Name = "parentComponentId", EmitDefaultValue = false)]
            public string ParentComponentId { get; set; }

            public ConcurrentDictionary<string, byte[]> Files { get; private set; } = new ConcurrentDictionary<string, byte[]>();

            [OnDeserializing]
            private void OnDeserializing(StreamingContext context) => Files = new ConcurrentDictionary<string, byte[]>();
        }

        [DataContract]
        public class Message
        {
            [DataMember(Name = "message")]
            public string Text { get; set; }
        }
    }
}
