/*
 * Checks the client's connection layer: the headers and HMAC signature each kind of service sends,
 * and how request fields become a GET query string or a POST JSON body. It also checks which
 * result codes reach a service's callback and which raise the common error dialog, how an
 * unparseable reply is logged back to the server, and how saved user data reads back. Most tests
 * use the GameHost stub server and its request log. The signing test instead points the API base
 * URL at CapturingServer, a local HttpListener that keeps raw headers and always answers result 0.
 * Manager builds the connection object with a fixed signed-in user, so expected signatures can be
 * rebuilt from known values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Data.User;
using Garberex.UI;
using Garberex.Utility;
using UnityEngine;
using Xunit;

namespace Garberex.Tests
{
    public class RequestLayerTests
    {
        /// <summary>The boot scene's ServerConnectionManager (placeholder prefabs), holding a signed-in user.</summary>
        static ServerConnectionManager Manager()
        {
            GameObject go = PlayerLoop.CreateSceneObject(nameof(ServerConnectionManager), typeof(ServerConnectionManager));
            // Kept across scene loads, as the boot scene's manager would be.
            UnityEngine.Object.DontDestroyOnLoad(go);
            var manager = go.GetComponent<ServerConnectionManager>();
            // These three values reappear in the signed text and the User-id header that the
            // signing test rebuilds.
            manager.user_id = 1001;
            manager.user_token = "utoken";
            manager.access_token = "atoken";
            return manager;
        }

        [Theory]
        [InlineData(typeof(RegistService), "App-auth,timestamp", "YOUR_RELEASE_APP_SECRET", "")]
        [InlineData(typeof(LoginService), "Login-auth,User-id,App-version,timestamp", "YOUR_RELEASE_APP_SECRET", "user_id=1001&user_token=utoken&")]
        [InlineData(typeof(HomeService), "User-auth,User-id,timestamp", "atoken", "user_id=1001&user_token=utoken&access_token=atoken&")]
        public void EachAuthTypeSignsItsTextWithItsKeyAndSendsItsHeaders(Type serviceType, string headers, string key, string userPart)
        {
            using (var host = new GameHost())
            using (var server = new CapturingServer())
            {
                // A static setting, so every request from here on goes to the capturing server
                // rather than the stub; it is set before the service is built.
                Garberex.Const.ConstConfig.API_SERVER_BASE_URL = server.BaseUrl;
                // Each service type in the rows needs a public parameterless constructor.
                var service = (ServiceBase)Activator.CreateInstance(serviceType);
                bool called = false;
                service.ServiceCallBack += (s, e) => called = true;
                Manager().Request<object>(service);
                GameHost.Until(() => called, "the callback");

                NameValueCollection got = server.Headers.Single();
                string[] authNames = { "App-auth", "Login-auth", "User-auth", "User-id", "App-version", "timestamp" };
                // Keeps the known auth names that were sent, in this fixed order, so each row must
                // list its headers in the same order; for example, LoginService must send exactly
                // Login-auth, User-id, App-version and timestamp and none of the other two.
                Assert.Equal(headers.Split(','), authNames.Where(h => got[h] != null));
                Assert.Equal("session_id=", got["Cookie"]);
                string timestamp = got["timestamp"];
                DateTime sent = DateTime.ParseExact(timestamp, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                // The timestamp is local time in yyyyMMddHHmmss and must lie within one minute of
                // now either way.
                Assert.InRange((DateTime.Now - sent).TotalMinutes, -1, 1);
                // User fields come first, then the app token, the method and the sent timestamp;
                // for HomeService the text begins
                // user_id=1001&user_token=utoken&access_token=atoken& and is keyed with atoken.
                string signed = userPart + "app_token=YOUR_RELEASE_APP_TOKEN&signature_method=HMAC-SHA256&timestamp=" + timestamp;
                // The first name in the row is the auth header, whose value must equal
                // createAuthKey of that text with the row's key.
                Assert.Equal(AuthUtility.createAuthKey(signed, key), got[headers.Split(',')[0]]);
                if (got["User-id"] != null) Assert.Equal("1001", got["User-id"]);
            }
        }

        [Fact]
        public void GetSendsTheIntAndStringFieldsAsTheQueryAndPostSendsTheJsonBody()
        {
            using (var host = new GameHost())
            {
                var manager = Manager();
                var poser = new PoserListService();
                poser.request.count = 20; poser.request.offset = 40; poser.request.sort = 1;
                var search = new FriendSearchService();
                search.request.code = "AB12";
                var version = new SystemVersionService();
                version.request.version = "1.0.0"; // platform stays null and is left out of the body
                manager.Request<PoserList>(poser);
                manager.Request<FriendSearch>(search);
                manager.Request<SystemVersion>(version);
                // All three requests are in flight together, so this waits on the server's log
                // count rather than on callbacks.
                GameHost.Until(() => host.Server.Requests.Length == 3, "three requests");

                GameServer.RequestLogEntry get = host.Requests("/api/poser/list").Single();
                // GET puts the int fields into the query in field order and sends an empty body.
                Assert.Equal(("GET", "count=20&offset=40&sort=1", ""), (get.Method, get.Query, get.Body));
                Assert.Equal("code=AB12", host.Requests("/api/friend/search").Single().Query);
                GameServer.RequestLogEntry post = host.Requests("/api/system/version").Single();
                // POST leaves the query empty and writes only fields that are not null into the
                // JSON.
                Assert.Equal(("POST", "", "{\"version\":\"1.0.0\"}"), (post.Method, post.Query, post.Body));
            }
        }

        [Theory]
        [InlineData(79, true)]
        [InlineData(98, true)]
        [InlineData(99, true)]
        [InlineData(80, false)]
        [InlineData(100, false)]
        public void OnlySuccessResultsReachTheCallbackAndOthersShowTheAlert(int result, bool success)
        {
            using (var host = new GameHost())
            {
                // The reply carries the row's result code with an empty data object.
                host.Reply("api/startup/home", result, "{}");
                var manager = Manager();
                var home = new HomeService();
                bool called = false;
                home.ServiceCallBack += (s, e) => called = true;
                manager.Request<Home>(home);
                // Stops on whichever comes first, the callback or an error dialog under the
                // manager.
                GameHost.Until(() => called || manager.GetComponentInChildren<ConnectionCommonDialog>() != null, "the reply");
                // A further second lets a late callback or dialog appear, so the outcome that must
                // not happen is really absent.
                PlayerLoop.RunFor(1f);

                Assert.Equal(success, called);
                ConnectionCommonDialog dialog = manager.GetComponentInChildren<ConnectionCommonDialog>();
                Assert.Equal(success, dialog == null);
                if (!success)
                    Assert.Contains(dialog.GetComponentsInChildren<UILabel>(true), l => l.text == "エラーコード：" + result + "\nalert " + result);
            }
        }

        [Fact]
        public void AnUnreadableReplyIsReportedToTheServerAndShowsTheDataError()
        {
            using (var host = new GameHost())
            {
                // A body that is not JSON at all.
                host.Reply("api/startup/home", "<html>maintenance</html>");
                var manager = Manager();
                var home = new HomeService();
                bool called = false;
                home.ServiceCallBack += (s, e) => called = true;
                manager.Request<Home>(home);
                GameHost.Until(() => manager.GetComponentInChildren<ConnectionCommonDialog>() != null, "the dialog");

                Assert.False(called);
                // The parse failure is reported by posting a client_log whose JSON carries this
                // tag.
                Assert.Contains("\"tag\":\"api.response.json_parse_error\"", host.Requests("/api/system/client_log").Single().Body);
                // The dialog shows the fixed code 100-107 rather than a server result.
                Assert.Contains(manager.GetComponentInChildren<ConnectionCommonDialog>().GetComponentsInChildren<UILabel>(true),
                    l => l.text == "エラーコード：100-107\nデータ取得に失敗しました");
            }
        }

        [Fact]
        public void SavedUserDataLoadsBackButACopyUnderAnotherNameDoesNot()
        {
            using (var host = new GameHost())
            {
                PersistentData.Save(new UserData { id = 1001, token = "utoken", isReadedRegulation = true }, UserData.SAVE_FILENAME);
                UserData loaded = PersistentData.Load<UserData>(UserData.SAVE_FILENAME);
                // isSetBirthday was never set, so it loads as false.
                Assert.Equal((1001, "utoken", true, false), (loaded.id, loaded.token, loaded.isReadedRegulation, loaded.isSetBirthday));

                File.Copy(Path.Combine(host.SaveDir, UserData.SAVE_FILENAME), Path.Combine(host.SaveDir, "otherData.dat"));
                // The same bytes under another file name load as null, so Load accepts data only
                // under the name it was saved with.
                Assert.Null(PersistentData.Load<UserData>("otherData.dat"));
            }
        }

        /// <summary>A server on 127.0.0.1 that keeps each request's headers and answers result 0.</summary>
        sealed class CapturingServer : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            readonly List<NameValueCollection> headers = new List<NameValueCollection>();
            public readonly string BaseUrl;

            public CapturingServer()
            {
                // Binding port 0 lets the OS choose a free loopback port; the probe is stopped so
                // the HttpListener can take that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                listener.Prefixes.Add(BaseUrl + "/");
                listener.Start();
                Serve();
            }

            /// <summary>
            /// Returns a copy taken under the lock, since Serve adds entries from another thread.
            /// </summary>
            public NameValueCollection[] Headers { get { lock (headers) return headers.ToArray(); } }

            /// <summary>
            /// Started from the constructor without being awaited; it loops until the listener
            /// closes.
            /// </summary>
            async void Serve()
            {
                // Every request gets this same success reply with null data.
                byte[] reply = Encoding.UTF8.GetBytes("{\"status\":0,\"result\":0,\"message\":\"\",\"alert\":null,\"data\":null}");
                try
                {
                    while (true)
                    {
                        HttpListenerContext ctx = await listener.GetContextAsync();
                        // The headers are copied into a new collection before the context is
                        // closed.
                        lock (headers) headers.Add(new NameValueCollection(ctx.Request.Headers));
                        ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { } // closed
            }

            public void Dispose() { listener.Close(); }
        }
    }
}
