/*
 * Talks to a content server over HTTP. It lists templates, fetches or creates a content item, adds
 * components to it and uploads files with PUT. Every request goes through Send, which builds the
 * URL from ServerBaseUrl and adds basic authentication. On failure Send sets Success to false and
 * an ErrorMessage on the output args the caller passes along. Because Send returns null at once
 * when Success is already false, the first failure turns every later request in the same sequence
 * into a no-op, and callers can check Success once at the end. Bodies go to and from JSON through
 * the data contract classes below.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public partial class MBEWebFormat
    {
        /// <summary>
        /// The client of the Collaborate server: JSON over HTTP(S) to ServerBaseUrl, with the user
        /// name and password as basic authentication.
        /// </summary>
        public class MBEWebServices : IMBEWebServices
        {
            public IEnumerable<MBEWebTemplateItem> GetListOfTemplates(IMBEWebExportPreferences preferences, IOutputArgs outputArgs)
            {
                // A failed call or an empty answer gives an empty list rather than null.
                var templates = Call<TemplateData[]>(preferences, "GET", "api/templates", null, outputArgs);
                return (templates ?? new TemplateData[0]).Select(t => new MBEWebTemplateItem { TemplateId = t.Id, Name = t.Name }).ToList();
            }

            /// <summary>
            /// The content item DocumentId names (its components removed unless
            /// AppendWhenRepublishing), or a new one named DocumentName, else defaultName, on the
            /// template TemplateId names.
            /// </summary>
            public MbeWebContentItem GetOrCreateContentItem(MBEWebExportPreferences preferences, string defaultName, IOutputArgs args)
            {
                ContentData content;
                if (!string.IsNullOrEmpty(preferences.DocumentId))
                {
                    // The id is escaped as a single path segment.
                    content = Call<ContentData>(preferences, "GET", "api/content/" + Uri.EscapeDataString(preferences.DocumentId), null, args);
                    // A failed fetch leaves content null and skips the delete. Unless appending,
                    // the item's components are deleted so the republish starts empty, and the
                    // DELETE answer is not used.
                    if (content != null && !preferences.AppendWhenRepublishing)
                    {
                        Call<ContentData>(preferences, "DELETE", "api/content/" + Uri.EscapeDataString(content.Id) + "/components", null, args);
                    }
                }
                else
                {
                    // An empty DocumentName falls back to defaultName. An empty TemplateId becomes
                    // null, which EmitDefaultValue=false then leaves out of the JSON.
                    content = Call<ContentData>(preferences, "POST", "api/content", new ContentData
                    {
                        Name = string.IsNullOrEmpty(preferences.DocumentName) ? defaultName : preferences.DocumentName,
                        Description = preferences.DocumentDescription,
                        TemplateId = string.IsNullOrEmpty(preferences.TemplateId) ? null : preferences.TemplateId,
                        Properties = (preferences.DocumentProperties ?? new NameValuePairs()).Select(p => new PropertyData { Name = p.Key, Value = p.Value }).ToArray(),
                    }, args);
                }
                // Any failure along the way gives null. The parent component id comes from the
                // preferences, not from the server.
                return args.Success ? new MbeWebContentItem { Id = content.Id, Name = content.Name, ParentComponentId = preferences.ParentComponentId } : null;
            }

            public Task<MbeWebComponent> AddComponent(ICoreApplicationSettings preferences, MbeWebContentItem contentItem, string name, MbeWebComponentType type, int actionId, IOutputArgs args)
            {
                // The request runs synchronously, and the returned Task is already complete.
                var component = Call<MbeWebComponent>((IMBEWebExportPreferences)preferences, "POST", "api/content/" + Uri.EscapeDataString(contentItem.Id) + "/components",
                    new ComponentData { Name = name, Type = type.ToString(), ActionId = actionId, ParentComponentId = contentItem.ParentComponentId }, args);
                if (component != null)
                {
                    // Type is set to the requested value whatever the answer held.
                    component.Type = type;
                }
                return Task.FromResult(component);
            }

            public void QueueDataComponentUpload(MbeWebContentItem contentItem, MbeWebComponent component, string fileName)
            {
                // Nothing is sent here; UploadComponents sends it later. A second queue call for
                // the same component id replaces the first.
                contentItem.QueuedDataComponents[component.Id] = (fileName, component.Json);
            }

            /// <summary>
            /// Uploads the files of each component's folder in the working folder, then the queued
            /// data components, then the working folder's other files to the content item itself;
            /// the first failure stops the upload.
            /// </summary>
            public void UploadComponents(IMBEWebExportPreferences preferences, MbeWebContentItem contentItem, string workingDirectory, IOutputArgs args)
            {
                string contentPath = "api/content/" + Uri.EscapeDataString(contentItem.Id) + "/";
                foreach (string componentId in contentItem.ComponentIds)
                {
                    // Each component's files sit in a subfolder named after its id; a missing
                    // folder uploads nothing.
                    UploadFiles(preferences, Path.Combine(workingDirectory, componentId), contentPath + "components/" + Uri.EscapeDataString(componentId) + "/files/", file => true, args);
                }
                foreach (var queued in contentItem.QueuedDataComponents)
                {
                    // The queued JSON text is uploaded as UTF-8 bytes under the queued file name.
                    Upload(preferences, contentPath + "components/" + Uri.EscapeDataString(queued.Key) + "/files/", queued.Value.FileName, Encoding.UTF8.GetBytes(queued.Value.Json), args);
                }
                // Skips any path whose first segment is a component id. For example, with
                // component id abc, abc/mesh.bin is skipped and index.html goes to the content
                // item.
                UploadFiles(preferences, workingDirectory, contentPath + "files/", file => !contentItem.ComponentIds.Contains(file.Split('/')[0]), args);
            }

            /// <summary>
            /// Uploads to filesPath the files under directory whose paths relative to it pass take.
            /// </summary>
            private void UploadFiles(IMBEWebExportPreferences preferences, string directory, string filesPath, Func<string, bool> take, IOutputArgs args)
            {
                // Searches recursively; a missing directory gives no files.
                var files = Directory.Exists(directory) ? Directory.GetFiles(directory, "*", SearchOption.AllDirectories) : new string[0];
                foreach (string file in files)
                {
                    // Makes the path relative to the directory with forward slashes: work\a\b.bin
                    // under work becomes a/b.bin.
                    string relativePath = file.Substring(directory.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
                    // Success is checked per file, so after a failure the remaining files are
                    // enumerated but not read or sent.
                    if (args.Success && take(relativePath))
                    {
                        Upload(preferences, filesPath, relativePath, File.ReadAllBytes(file), args);
                    }
                }
            }

            private void Upload(IMBEWebExportPreferences preferences, string filesPath, string relativePath, byte[] bytes, IOutputArgs args)
            {
                // Each segment is escaped separately so the slashes stay separators; a space in a
                // file name becomes %20.
                Send(preferences, "PUT", filesPath + string.Join("/", relativePath.Split('/').Select(Uri.EscapeDataString)), bytes, "application/octet-stream", args);
            }

            /// <summary>
            /// A JSON call; a failure (no answer, or an error status with the server's message)
            /// is reported in args and gives default(T).
            /// </summary>
            private static T Call<T>(IMBEWebExportPreferences preferences, string method, string path, object body, IOutputArgs args)
            {
                // A null body sends no content at all.
                byte[] request = body == null ? null : ToJson(body);
                byte[] response = Send(preferences, method, path, request, "application/json", args);
                // A missing or empty answer gives default(T), which is null for the classes used
                // here.
                return response == null || response.Length == 0 ? default(T) : FromJson<T>(response);
            }

            private static byte[] Send(IMBEWebExportPreferences preferences, string method, string path, byte[] body, string contentType, IOutputArgs args)
            {
                // Once an earlier call has failed, no request is made.
                if (!args.Success)
                {
                    return null;
                }
                try
                {
                    // The trailing slash makes Uri append the path: with a base ending in /app,
                    // api/templates goes under /app instead of replacing it.
                    var request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(preferences.ServerBaseUrl.TrimEnd('/') + "/"), path));
                    request.Method = method;
                    // ServerTimeout is in seconds and sets both the response and the read/write
                    // timeouts.
                    request.Timeout = request.ReadWriteTimeout = preferences.ServerTimeout * 1000;
                    // Basic authentication: user:password, UTF-8 encoded, then Base64.
                    request.Headers[HttpRequestHeader.Authorization] = "Basic " +
                        Convert.ToBase64String(Encoding.UTF8.GetBytes(preferences.ServerUsername + ":" + preferences.ServerPassword));
                    if (!preferences.EnableFullCertificateValidation)
                    {
                        request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
                    }
                    // Content type and length are set only when there is a body.
                    if (body != null)
                    {
                        request.ContentType = contentType;
                        request.ContentLength = body.Length;
                        using (var stream = request.GetRequestStream())
                        {
                            stream.Write(body, 0, body.Length);
                        }
                    }
                    // GetResponse throws a WebException for an error status, and the first catch
                    // below handles it.
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        return ReadAll(response);
                    }
                }
                catch (WebException e) when (e.Response is HttpWebResponse response)
                {
                    // For an error status, the body is read for a JSON message field. Without one,
                    // the status description is reported.
                    byte[] answer = ReadAll(response);
                    string message = answer.Length > 0 ? FromJson<MessageData>(answer)?.Message : null;
                    args.Success = false;
                    args.ErrorMessage = $"The Collaborate server at {preferences.ServerBaseUrl} answered {(int)response.StatusCode}: {message ?? response.StatusDescription}";
                }
                catch (Exception e) when (e is WebException || e is UriFormatException || e is SerializationException)
                {
                    // Covers no answer at all, a malformed ServerBaseUrl, and a response body that
                    // could not be read as the expected JSON.
                    args.Success = false;
                    args.ErrorMessage = $"The Collaborate server at {preferences.ServerBaseUrl} could not be reached: {e.Message}";
                }
                return null;
            }

            private static byte[] ReadAll(WebResponse response)
            {
                using (var stream = response.GetResponseStream())
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }

            private static byte[] ToJson(object value)
            {
                using (var memory = new MemoryStream())
                {
                    // The serializer uses the runtime type of the value, so the derived type's
                    // data members are written.
                    new DataContractJsonSerializer(value.GetType()).WriteObject(memory, value);
                    return memory.ToArray();
                }
            }

            private static T FromJson<T>(byte[] json)
            {
                using (var memory = new MemoryStream(json))
                {
                    return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(memory);
                }
            }
        }

        /// <summary>
        /// These classes fix the JSON field names that requests and answers use.
        /// </summary>
        [DataContract]
        internal class TemplateData
        {
            [DataMember(Name = "id")]
            public string Id { get; set; }

            [DataMember(Name = "name")]
            public string Name { get; set; }
        }

        [DataContract]
        internal class ContentData
        {
            /// <summary>
            /// A null id is omitted, so a POST body for a new item carries no id.
            /// </summary>
            [DataMember(Name = "id", EmitDefaultValue = false)]
            public string Id { get; set; }

            [DataMember(Name = "name")]
            public string Name { get; set; }

            [DataMember(Name = "description", EmitDefaultValue = false)]
            public string Description { get; set; }

            [DataMember(Name = "properties", EmitDefaultValue = false)]
            public PropertyData[] Properties { get; set; }

            [DataMember(Name = "templateId", EmitDefaultValue = false)]
            public string TemplateId { get; set; }
        }

        [DataContract]
        internal class PropertyData
        {
            [DataMember(Name = "name")]
            public string Name { get; set; }

            [DataMember(Name = "value")]
            public string Value { get; set; }
        }

        [DataContract]
        internal class ComponentData
        {
            [DataMember(Name = "name")]
            public string Name { get; set; }

            [DataMember(Name = "type")]
            public string Type { get; set; }

            /// <summary>
            /// An int is always written, including 0.
            /// </summary>
            [DataMember(Name = "actionId")]
            public int ActionId { get; set; }

            /// <summary>
            /// Omitted from the JSON when null.
            /// </summary>
            [DataMember(Name = "parentComponentId", EmitDefaultValue = false)]
            public string ParentComponentId { get; set; }
        }

        [DataContract]
        internal class MessageData
        {
            /// <summary>
            /// The message field of an error response, used in the error text Send builds.
            /// </summary>
            [DataMember(Name = "message")]
            public string Message { get; set; }
        }
    }
}
